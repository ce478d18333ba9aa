using System;

namespace TorvavoEdit.Utils
{
    /// <summary>
    /// Sent when an in-place editor finishes. Oked is true when the edit is to be kept (Enter, a
    /// released slider) and false when it was cancelled (Escape).
    /// </summary>
    public class InplaceEditFinishedEventArgs : EventArgs
    {
        private bool m_oked;

        public InplaceEditFinishedEventArgs(bool oked)
        {
            m_oked = oked;
        }

        public bool Oked
        {
            get { return m_oked; }
        }
    }
}
