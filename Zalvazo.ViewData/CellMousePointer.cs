using System.Drawing;

using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Grid cell for a mouse pointer. The pointer moves the mouse and takes no programming, so
    /// the cell only shows its name.
    /// </summary>
    public sealed class CellMousePointer : CellBase
    {
        private ControlMousePointer m_pointer;

        public CellMousePointer(ControlMousePointer pointer)
        {
            m_pointer = pointer;
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            DrawString(graphics, new Rectangle(rectangle.X + 2, rectangle.Y, rectangle.Width - 4, CellHeight), m_pointer.Name);
            if (Highlighted)
            {
                HighlightRectangle(graphics, rectangle);
            }
        }
    }
}
