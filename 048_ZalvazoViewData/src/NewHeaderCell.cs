using System.Drawing;

using TorvavoPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Header of the column a new shift is added from: a plus sign.
    /// </summary>
    public sealed class NewHeaderCell : CellBase
    {
        public NewHeaderCell()
        {
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            int size = EditHeight;
            Rectangle plus = new Rectangle(rectangle.X + 4, rectangle.Y + (CellHeight - size) / 2, size, size);
            using (Pen pen = new Pen(SystemColors.ControlText, 2))
            {
                graphics.DrawLine(pen, plus.X + 3, plus.Y + size / 2, plus.Right - 3, plus.Y + size / 2);
                graphics.DrawLine(pen, plus.X + size / 2, plus.Y + 3, plus.X + size / 2, plus.Bottom - 3);
            }
        }
    }
}
