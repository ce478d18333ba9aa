using System.Drawing;
using System.Windows.Forms;

using TorvavoPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Base of the shift column headers. The header is the area a column is dragged by: it
    /// hit-tests as token 0, which the grid turns into a column drag.
    /// </summary>
    public abstract class HeaderCellBase : CellBase
    {
        private bool m_allowDelete = true;
        private bool m_showShiftName = true;

        public bool AllowDelete
        {
            get { return m_allowDelete; }
            set { m_allowDelete = value; }
        }

        public bool ShowShiftName
        {
            get { return m_showShiftName; }
            set { m_showShiftName = value; }
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAll, Cursors.SizeWE);
        }
    }
}
