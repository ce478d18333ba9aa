using System.Drawing;
using System.Windows.Forms;

using BraveRia.Schema.SD;
using Pr0fileEditorForms;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Header of a shift column: the shift's name, centred.
    /// </summary>
    public sealed class HeaderCell : HeaderCellBase
    {
        public HeaderCell()
        {
        }

        public Shift Shift
        {
            get { return CellShift; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            if (ShowShiftName)
            {
                string name = string.IsNullOrEmpty(Shift.Name) ? Localize.ShiftstateUnnamed : Shift.Name;
                TextRenderer.DrawText(graphics, name, SystemFonts.DefaultFont, HeaderRectangle(rectangle), SystemColors.WindowText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }
}
