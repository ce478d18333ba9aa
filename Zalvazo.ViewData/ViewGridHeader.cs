using System;
using System.Drawing;
using System.Windows.Forms;

using NorvaDor;
using TorvavoPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// The row of column headers above the grid: each shift column's header cell, then the new
    /// shift column's, side by side with a one-pixel line between them and one below. The grid
    /// moves it to minus its horizontal scroll position, so it is as wide as the data. The grid
    /// does the hit testing and the dragging; the header passes its mouse on to it.
    /// </summary>
    public class ViewGridHeader : Control
    {
        private IDragColumns m_columnDragger;
        private Grid m_grid;

        public ViewGridHeader()
        {
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public IDragColumns ColumnDragger
        {
            set { m_columnDragger = value; }
        }

        public Grid Grid
        {
            set { m_grid = value; }
        }

        /// <summary>
        /// A hidden header takes no room: the grid's header height becomes -1 and its rows start
        /// at the top.
        /// </summary>
        public bool ShowHeader
        {
            set
            {
                m_grid.ShowHeaders = value;
                this.Visible = value;
            }
        }

        /// <summary>
        /// One pixel taller than the tallest header cell, for the line below, and as wide as the
        /// columns or the grid's client area, whichever is wider.
        /// </summary>
        public void FitData(int clientWidth)
        {
            this.Height = m_grid.MaxHeaderCellHeight + 1;
            this.Width = Math.Max(clientWidth, m_grid.BodySize.Width);
        }

        /// <summary>
        /// Fits the header to the grid again and puts it at the grid's horizontal scroll position.
        /// </summary>
        public void LayoutControls()
        {
            FitData(this.Parent.ClientRectangle.Width);
            this.Location = new Point(-PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Parent.Handle), 0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics gr = e.Graphics;
            int height = m_grid.MaxHeaderCellHeight;
            Rectangle rect = new Rectangle(0, 0, 0, height);

            using (Pen pen = new Pen(UIColors.CellFrame))
            {
                foreach (Column column in m_grid.Columns)
                {
                    PaintHeader(gr, pen, column, ref rect);
                }

                if (m_grid.NewShiftColumn != null)
                {
                    PaintHeader(gr, pen, m_grid.NewShiftColumn, ref rect);
                }

                gr.DrawLine(pen, 0, height, rect.X - 1, height);
            }
        }

        /// <summary>
        /// Paints the column's header at rect.X with the line on its right, and moves rect.X past
        /// that line.
        /// </summary>
        private static void PaintHeader(Graphics gr, Pen pen, Column column, ref Rectangle rect)
        {
            rect.Width = column.Width;
            column.Header.Paint(gr, rect);
            gr.DrawLine(pen, rect.Right, rect.Top, rect.Right, rect.Bottom);
            rect.X += column.Width + 1;
        }

        /// <summary>
        /// As on the grid itself: open in-place edits are saved, and the captured press starts a
        /// column drag or clicks a header cell.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            InplaceEditManager.Instance.Close(false);

            if (this.Capture)
            {
                m_columnDragger.StartDragColumns(e);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// While captured, the drag follows the pointer; otherwise the grid hot-tracks the header
        /// cell under it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.Capture)
            {
                m_columnDragger.MoveDragColumns();
            }
            else
            {
                m_columnDragger.SetCursor();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_columnDragger.EndDragColumns(true);
        }

        /// <summary>
        /// Losing the capture without a mouse-up cancels the drag.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (!this.Capture)
            {
                m_columnDragger.EndDragColumns(false);
            }

            base.OnMouseCaptureChanged(e);
        }
    }
}
