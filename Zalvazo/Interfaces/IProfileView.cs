using System;
using System.Drawing;
using BraveRia.Schema.SD;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// Marked non-CLS-compliant because members use types from BraveRia.Schema.SD, so CLS-only
    /// languages may not consume this contract.
    /// </summary>
    [CLSCompliant(false)]
    public interface IProfileView
    {
        /// <summary>
        /// Events are supplied separately from data, before or after InitData as callers choose.
        /// </summary>
        void InitEvents(IProfileEvents events);
        void InitData(Profile profile, Controller controller);

        string ViewName { get; set; }
        Icon ViewIcon { get; set; }
        Size Size { get; set; }
        Color BackColor { get; set; }

        void Invalidate();
        void Close();

        bool Visible { get; set; }
        string Id { get; }
    }

    public interface IWPFSettingsPage
    {
        void ApplyLocalisationStrings();
    }
}
