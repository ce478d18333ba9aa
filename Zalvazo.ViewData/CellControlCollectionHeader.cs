using System.Drawing;

using TorvavoPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// The header row of a group of cells: the name of the control the parts belong to.
    /// </summary>
    public sealed class CellControlCollectionHeader : CellBase
    {
        public CellControlCollectionHeader()
        {
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            DrawString(graphics, new Rectangle(rectangle.X + 2, rectangle.Y, rectangle.Width - 4, CellHeight), TemplateName);
        }
    }
}
