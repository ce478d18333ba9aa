using System.Drawing;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Grid cell for a ministick: its header cell on the first row, its axes and buttons below.
    /// </summary>
    public sealed class CellMiniStick : CellGroup
    {
        private CellControlCollectionHeader m_header;

        public CellMiniStick()
        {
        }

        public void SetHeaderCell(CellControlCollectionHeader header)
        {
            m_header = header;
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            Rectangle header = HeaderRectangle(rectangle);
            m_header.Paint(graphics, header);
            if (Highlighted)
            {
                HighlightRectangle(graphics, header);
            }
        }
    }
}
