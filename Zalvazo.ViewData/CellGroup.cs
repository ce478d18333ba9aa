using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TorvavoPaint;
using Zalvazo.Hid;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// A cell holding the cells of a control's parts: a header row, then each child cell in
    /// turn, 6 pixels narrower than the group. Hit tests, clicks and hover go to the child under
    /// the mouse.
    /// </summary>
    public abstract class CellGroup : CellBase
    {
        private const int StripWidth = 6;

        private List<ICell> m_children = new List<ICell>();

        public IEnumerable<ICell> ChildCells
        {
            get { return m_children; }
        }

        public void AddChild(ICell cell)
        {
            m_children.Add(cell);
        }

        public override bool ContainsChildren
        {
            get { return true; }
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        /// <summary>
        /// The header row plus the rows of every child.
        /// </summary>
        public override int NCellUnitsHigh
        {
            get
            {
                int result = 1;
                foreach (ICell child in m_children)
                {
                    result += child.NCellUnitsHigh;
                }
                return result;
            }
        }

        public override bool ContainsHid(uint hid)
        {
            if (base.ContainsHid(hid))
            {
                return true;
            }
            foreach (ICell child in m_children)
            {
                if (child.ContainsHid(hid))
                {
                    return true;
                }
            }
            return false;
        }

        public override void SetCellControlReference(uint hid, HidControl control)
        {
            base.SetCellControlReference(hid, control);
            foreach (ICell child in m_children)
            {
                child.SetCellControlReference(hid, control);
            }
        }

        public override void MarkAsShiftButton()
        {
            base.MarkAsShiftButton();
            foreach (ICell child in m_children)
            {
                child.MarkAsShiftButton();
            }
        }

        /// <summary>
        /// Paints the children below the header row, a separator line above each, and the strip
        /// to their right.
        /// </summary>
        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            using (Pen pen = new Pen(UIColors.CellFrame))
            {
                int index = 0;
                foreach (ICell child in m_children)
                {
                    Rectangle childRectangle = ChildRectangle(rectangle, index++);
                    graphics.DrawLine(pen, childRectangle.Left, childRectangle.Top - 1, childRectangle.Right, childRectangle.Top - 1);
                    child.Paint(graphics, childRectangle);
                }
            }
        }

        /// <summary>
        /// The enabled child under the cursor takes the hit; elsewhere the group is hit as a
        /// whole (token 0).
        /// </summary>
        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            int index = 0;
            foreach (ICell child in m_children)
            {
                Rectangle childRectangle = ChildRectangle(rectangle, index++);
                if (!child.Disabled && childRectangle.Contains(hitTestCells.CursorPosition) && child.HitTest(childRectangle, hitTestCells))
                {
                    return true;
                }
            }
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAll, Cursors.Arrow);
        }

        /// <summary>
        /// Child i starts below the header row and the children before it.
        /// </summary>
        private Rectangle ChildRectangle(Rectangle rectangle, int index)
        {
            int y = rectangle.Y + CellHeight + 1;
            for (int i = 0; i < index; i++)
            {
                y += m_children[i].Height;
            }
            return new Rectangle(rectangle.X, y, rectangle.Width - StripWidth, m_children[index].Height - 1);
        }
    }
}
