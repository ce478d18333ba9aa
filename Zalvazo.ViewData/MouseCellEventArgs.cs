/*
 * Event data that carries the cell under the mouse and that cell's bounding rectangle, both fixed
 * at construction and exposed read-only.
 */
using System;
using System.Drawing;

namespace Zalvazo.ViewData
{
    public class MouseCellEventArgs : EventArgs
    {
        ICell icCell;
        Rectangle rCellRectangle;

        public MouseCellEventArgs(ICell cell, Rectangle cellRectangle)
        {
            icCell = cell;
            rCellRectangle = cellRectangle;
        }

        public ICell Cell
        {
            get { return icCell; }
        }

        public Rectangle CellRectangle
        {
            get { return rCellRectangle; }
        }
    }
}
