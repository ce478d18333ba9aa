/*
 * Shows a scrollable grid of cells in columns, one column per shift state taken from a
 * controller's shift list, with a separate header control above it that is moved sideways to
 * follow horizontal scrolling. The mouse position becomes a hit record by walking column widths
 * and row heights with the native scroll positions added. One record drives hover hot-tracking,
 * the cursor shape and the MouseEnterCell/MouseLeaveCell events; the other drives clicks, column
 * resizing and column reordering. Keyboard, wheel and scroll-to-cell requests all go through
 * OnScroll, which drops hot-tracking and the selection before moving the window contents. Shift
 * additions, deletions and data changes are rebroadcast through ProfileEvents, and the protected
 * handlers rebuild or adjust the columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

using Zalvazo.Hid;

using PInvoke;

using Zalvazo.CustomArgs;

using NorvaDor;
using Zalvazo.Interfaces;
using TorvavoPaint;


namespace Zalvazo.ViewData
{
    public partial class ViewGrid : UserControl, IDragColumns
    {
        #region Support_Utility_Classes_and_Enumerations

        /// <summary>
        /// Windows message numbers and the dialog code used by WndProc; WM_MOUSEWHEEL and
        /// WM_GETDLGCODE are the messages it handles.
        /// </summary>
        private const int WM_GETDLGCODE = 135;
        private const int WM_SETCURSOR = 32;
        private const int WM_MOUSEWHEEL = 522;
        private const int DLGC_WANTALLKEYS = 4;

        /// <summary>
        /// Sink for the PR trace messages, each written with a ViewGrid prefix.
        /// </summary>
        private Zalvazo.OutputWindow.DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();

        /// <summary>
        /// Result of one hit test of the mouse against the header, the column dividers and the body
        /// cells. HitTest resets it through PrepareToHit. HitTestColumn then fills in what was hit,
        /// the column, and its full-height column and divider rectangles. Subclasses decide where
        /// the per-cell detail from HitTestCell is stored.
        /// </summary>
        private abstract class HitRecord
        {
            /// <summary>
            /// NOTHING when no target is found; HEADER for the header area outside a matching
            /// header-cell region; HEADERCELL for a matching header-cell region; COLUMNDIVIDER
            /// within one pixel of a column's right edge; CELL for a matching body cell.
            /// </summary>
            public enum WhatHit
            {
                NOTHING,
                HEADER,
                HEADERCELL,
                COLUMNDIVIDER,
                CELL
            };

            private WhatHit m_hitResult;
            /// <summary>
            /// Column and divider rectangles in grid client coordinates, with their height clipped
            /// to the data bottom; DragHitRecord reads the divider one back while resizing.
            /// </summary>
            private Rectangle m_rectColumn = new Rectangle();
            private Rectangle m_rectColumnDivider = new Rectangle();
            private Point m_pt = new Point();
            private Column m_column = null;

            /// <summary>
            /// Tests one cell, placed at the given rectangle, against the mouse point xPos,yPos and
            /// stores the result where the subclass keeps it; control is the window whose
            /// coordinates the rectangle uses, the grid or the header.
            /// </summary>
            public abstract bool HitTestCell(int xPos, int yPos, Control control, int scrollH, int scrollV, ICell cell, int x, int y, int width, int height);

            protected HitRecord()
            {

            }

            /// <summary>
            /// Called at the start of every HitTest so that a result from the previous mouse
            /// position does not leak into this one; subclasses extend it to reset their cell data.
            /// </summary>
            public virtual void PrepareToHit()
            {
                m_hitResult = WhatHit.NOTHING;
            }

            /// <summary>
            /// The base record keeps no cell data, so there is nothing to drop here.
            /// </summary>
            public virtual void ClearHitRecords()
            {

            }

            public WhatHit HitResult
            {
                get { return m_hitResult; }
                set { m_hitResult = value; }
            }

            public Point Pt
            {
                get { return m_pt; }
                set { m_pt = value; }
            }

            public Column Col
            {
                get { return m_column; }
                set { m_column = value; }
            }

            public void SetRectColumn(int x, int y, int width, int height)
            {
                m_rectColumn.X = x;
                m_rectColumn.Y = y;
                m_rectColumn.Width = width;
                m_rectColumn.Height = height;
            }

            public void SetRectColumnDivider(int x, int y, int width, int height)
            {
                m_rectColumnDivider.X = x;
                m_rectColumnDivider.Y = y;
                m_rectColumnDivider.Width = width;
                m_rectColumnDivider.Height = height;
            }

            /// <summary>
            /// Read by DragHitRecord to place and size the resize bar.
            /// </summary>
            protected Rectangle RectColumnDivider
            {
                get { return m_rectColumnDivider; }
            }

            
        }




        /// <summary>
        /// Records which part of a cell is under the mouse. HitTestCell stores the mouse point, the
        /// owning control and the scroll positions, then hands this object to cell.HitTest;
        /// HitTestRectangle is the member through which a matching sub-rectangle is stored with its
        /// token and cursor. Apart from the hit rectangle, fields change only on a match, so Token,
        /// Cursor and CellRectangle can still hold an earlier hit's values while Cell is null.
        /// </summary>
        public class HitTestCells : IHitTestCells
        {
            private ICell m_cell = null;
            /// <summary>
            /// Tells which part of the cell was hit. It is passed back to the cell's HotTrack and
            /// Clicked, and StartDragColumns treats a HEADERCELL hit with token 0 as a header drag.
            /// </summary>
            private Int32 m_token;
            private Cursor m_cursor;
            private Int32 m_x;
            private Int32 m_y;
            private Control m_control;
            /// <summary>
            /// Scroll positions at the time of the hit; SetCursor compares them with the current
            /// ones to tell whether CellRectangle still matches the screen.
            /// </summary>
            private Int32 m_scrollH;
            private Int32 m_scrollV;
            private Rectangle m_hitRectangle;
            private Rectangle m_cellRectangle;

            /// <summary>
            /// The candidate rectangle is stored as HitRectangle before cell.HitTest runs, so it
            /// holds the whole cell area unless a match replaces it with the matched sub-rectangle.
            /// </summary>
            public Boolean HitTestCell(Int32 xPos, Int32 yPos, Control control, Int32 scrollH, Int32 scrollV, ICell cell, Int32 x, Int32 y, Int32 width, Int32 height)
            {
                m_x = xPos;
                m_y = yPos;
                m_control = control;
                m_scrollH = scrollH;
                m_scrollV = scrollV;
                m_hitRectangle.X = x;
                m_hitRectangle.Y = y;
                m_hitRectangle.Width = width;
                m_hitRectangle.Height = height;
                return cell.HitTest(m_hitRectangle, this);
            }

            /// <summary>
            /// The mouse point of the latest HitTestCell call, in the same coordinates as the
            /// rectangles passed to it.
            /// </summary>
            public Point CursorPosition
            {
                get { return new Point(m_x, m_y); }
            }

            /// <summary>
            /// A plain containment test in which the right and bottom edges are excluded, as with
            /// Rectangle.Contains. A miss changes nothing, and each matching call overwrites the
            /// stored values, so when a cell tries several sub-rectangles the last match is kept.
            /// </summary>
            public Boolean HitTestRectangle(Rectangle hitRectangle, ICell cell, Rectangle cellRectangle, Int32 token, Cursor cursor)
            {
                if (hitRectangle.Contains(m_x, m_y))
                {
                    m_cell = cell;
                    m_token = token;
                    m_cursor = cursor;
                    m_hitRectangle = hitRectangle;
                    m_cellRectangle = cellRectangle;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// HotTrackHitRecord and UNHighlightControl set this to null to mark that no cell is
            /// hit, so the next SetCursor sees a change.
            /// </summary>
            public ICell Cell
            {
                get { return m_cell; }
                set { m_cell = value; }
            }

            public Int32 Token
            {
                get { return m_token; }
            }

            public Cursor Cursor
            {
                get { return m_cursor; }
            }

            public Control Control
            {
                get { return m_control; }
            }

            public Int32 ScrollH
            {
                get { return m_scrollH; }
            }

            public Int32 ScrollV
            {
                get { return m_scrollV; }
            }

            public Rectangle HitRectangle
            {
                get { return m_hitRectangle; }
            }

            public Rectangle CellRectangle
            {
                get { return m_cellRectangle; }
            }
            

            
        }

        /// <summary>
        /// Hover record that keeps a current and a previous HitTestCells. SetCursor compares the
        /// cell and token under the mouse now with those from the last test, and sends the leave
        /// and enter hot-track calls only when they differ.
        /// </summary>
        private class HotTrackHitRecord : HitRecord
        {
            private HitTestCells m_hitTestCellsCur;
            private HitTestCells m_hitTestCellsPrev;

            public override void PrepareToHit()
            {
                base.PrepareToHit();

                // The first call after construction or ClearHitRecords just assigns the two
                // buffers. Later calls swap them, so the last result becomes the previous one, and
                // clear only the cell of the new current buffer. For example, after hits on cells
                // A and then B, Prev holds B's data and Cur starts with no cell before the next
                // test.
                if (m_hitTestCellsCur == null)
                {
                    m_hitTestCellsCur = m_hitTestCells0;
                    m_hitTestCellsPrev = m_hitTestCells1;
                }
                else
                {
                    HitTestCells tmp = m_hitTestCellsCur;
                    m_hitTestCellsCur = m_hitTestCellsPrev;
                    m_hitTestCellsPrev = tmp;
                    m_hitTestCellsCur.Cell = null;
                }
            }

            /// <summary>
            /// Delegates to the current buffer; PrepareToHit must have run first, because Cur is
            /// null until then.
            /// </summary>
            public override Boolean HitTestCell(Int32 xPos, Int32 yPos, Control control, Int32 scrollH, Int32 scrollV, ICell cell, Int32 x, Int32 y, Int32 width, Int32 height)
            {
                return m_hitTestCellsCur.HitTestCell(xPos, yPos, control, scrollH, scrollV, cell, x, y, width, height);
            }

            /// <summary>
            /// Both references are dropped; the next PrepareToHit takes up the same two buffers
            /// again in their initial order.
            /// </summary>
            public override void ClearHitRecords()
            {
                m_hitTestCellsCur = null;
                m_hitTestCellsPrev = null;
            }

            public HitTestCells HitTestCellsCur
            {
                get { return m_hitTestCellsCur; }
            }

            public HitTestCells HitTestCellsPrev
            {
                get { return m_hitTestCellsPrev; }
            }

            /// <summary>
            /// The two buffers swapped by PrepareToHit. They live as long as this record, so
            /// replacing the record, as OnScroll and ControlDataChanged do, drops any earlier hit.
            /// </summary>
            private HitTestCells m_hitTestCells0 = new HitTestCells();
            private HitTestCells m_hitTestCells1 = new HitTestCells();
        }

        /// <summary>
        /// Click record that also runs a drag started from it. A divider drag draws a translucent
        /// bar on the grid and the header and resizes the column on commit; a header drag draws a
        /// framed outline of the column in the header. A non-null m_gridControl marks a drag in
        /// progress, and EndDrag clears it.
        /// </summary>
        private class DragHitRecord : HitRecord
        {
            HitTestCells m_hitTestCells = new HitTestCells();
            Control m_gridControl;
            ViewGridHeader m_headerControl;
            /// <summary>
            /// m_dragOffset is the distance from the mouse to the dragged edge, so the outline
            /// moves with the mouse without jumping. m_dragPosStart, m_dragPosPrev and
            /// m_dragPosNext are x positions of the outline at the start, at the last step and now.
            /// </summary>
            int m_dragOffset;
            int m_dragPosStart;
            int m_dragPosPrev;
            int m_dragPosNext;

            public override Boolean HitTestCell(Int32 xPos, Int32 yPos, Control control, Int32 scrollH, Int32 scrollV, ICell cell, Int32 x, Int32 y, Int32 width, Int32 height)
            {
                return m_hitTestCells.HitTestCell(xPos, yPos, control, scrollH, scrollV, cell, x, y, width, height);
            }

            public ICell Cell
            {
                get { return m_hitTestCells.Cell; }
            }

            public Rectangle HitRectangle
            {
                get { return m_hitTestCells.HitRectangle; }
            }

            public Rectangle CellRectangle
            {
                get { return m_hitTestCells.CellRectangle; }
            }

            public HitTestCells HitTestCells
            {
                get { return m_hitTestCells; }
            }

            /// <summary>
            /// Only divider and header hits start a drag. Any other HitResult leaves m_gridControl
            /// null, so Move and EndDrag do nothing.
            /// </summary>
            public void StartDrag(Control gridControl, ViewGridHeader headerControl)
            {
                if (HitResult == HitRecord.WhatHit.COLUMNDIVIDER)
                {
                    m_gridControl = gridControl;
                    m_headerControl = headerControl;
                    // The cursor position is read again here instead of using the hit point, and
                    // the offset is taken from the divider's left edge so that the start position
                    // equals that edge. A mouse at 301 over a divider starting at 299 gives an
                    // offset of 2 and a start of 299.
                    Point pt = m_gridControl.PointToClient(Cursor.Position);
                    int x = pt.X;
                    m_dragOffset = x - RectColumnDivider.Left;
                    m_dragPosPrev = m_dragPosStart = x - m_dragOffset;

                    DragRect(RectColumnDivider, false, true);
                }
                else if (HitResult == HitRecord.WhatHit.HEADER)
                {
                    m_gridControl = gridControl;
                    m_headerControl = headerControl;
                    int x = m_gridControl.PointToClient(Cursor.Position).X;
                    // For a header drag the offset is measured from the hit rectangle recorded by
                    // the hit test.
                    m_dragOffset = x - m_hitTestCells.HitRectangle.Left;
                    m_dragPosPrev = m_dragPosStart = x - m_dragOffset;

                    FrameDragRect(m_hitTestCells.HitRectangle, false, true);
                }
            }

            /// <summary>
            /// Runs on mouse moves while the mouse is captured; each step erases the old outline
            /// and draws a new one at the mouse.
            /// </summary>
            public void Move()
            {
                if (m_gridControl == null)
                {
                    return;
                }

                if (HitResult == HitRecord.WhatHit.COLUMNDIVIDER)
                {
                    DragRect(RectColumnDivider, true, true);
                }
                else if (HitResult == HitRecord.WhatHit.HEADER)
                {
                    FrameDragRect(HitRectangle, true, true);
                }
            }

            public void EndDrag(bool commit)
            {
                if (m_gridControl == null)
                {
                    return;
                }

                if (HitResult == HitRecord.WhatHit.COLUMNDIVIDER)
                {
                    DragRect(RectColumnDivider, true, false);
                    if (commit)
                    {
                        // The width changes by the distance the bar moved: a start of 300 and a
                        // final position of 340 widen the column by 40. The DragRect call just
                        // above takes the final, clamped position from the mouse, and its clamp
                        // keeps the result at 160 or more.
                        Col.Width += m_dragPosNext - m_dragPosStart;
                        if (m_headerControl != null)
                        {
                            // The header lays out its cells again for the new width.
                            m_headerControl.FitData(m_gridControl.ClientRectangle.Width);
                        }
                    }
                }
                else if (HitResult == HitRecord.WhatHit.HEADER)
                {
                    FrameDragRect(HitRectangle, true, false);
                }

                // Full repaints clear any outline left behind. Nulling m_gridControl ends the
                // drag, so a second EndDrag, such as the one from the capture change, returns at
                // once.
                m_gridControl.Invalidate();
                m_headerControl.Invalidate();
                m_gridControl = null;
            }


            /// <summary>
            /// Draws the header-drag outline as a 3-pixel frame of the column rectangle at the x
            /// taken from the mouse. The clip region is the rectangle minus its inner part shrunk
            /// by 3 on every side, so filling the whole rectangle paints only the frame. Erasing
            /// invalidates the header at m_dragPosPrev, and Update repaints it at once before the
            /// new frame is drawn.
            /// </summary>
            private void FrameDragRect(Rectangle rect, bool erase, bool draw)
            {
                if (m_headerControl == null)
                {
                    return;
                }

                if (erase)
                {
                    rect.X = m_dragPosPrev;
                    m_headerControl.Invalidate(rect);
                    m_headerControl.Update();
                }

                m_dragPosPrev = m_dragPosNext;
                // New outline x in header coordinates, keeping the offset taken at the start.
                m_dragPosNext = m_headerControl.PointToClient(Cursor.Position).X - m_dragOffset;

                if (draw)
                {
                    rect.X = m_dragPosNext;
                    using (Graphics headerGraphics = m_headerControl.CreateGraphics())
                    {
                        int width = 3;
                        using (Region save = new Region(rect))
                        {
                            rect.Inflate(-width, -width);
                            save.Exclude(rect);
                            rect.Inflate(width, width);
                            Region oldClip = headerGraphics.Clip = save;

                            // Alpha 127 makes the frame half transparent over the header contents.
                            using (Brush brush = new SolidBrush(Color.FromArgb(127,
                                SystemColors.HotTrack.R,
                                SystemColors.Highlight.G,
                                SystemColors.Highlight.B)))
                            {
                                headerGraphics.FillRectangle(brush, rect);
                            }

                            headerGraphics.Clip = oldClip;
                        }
                    }
                }
            }

            /// <summary>
            /// Draws the resize bar as the divider rectangle at the new x, on the grid and also on
            /// the header. The header copy is shifted right by the horizontal scroll position,
            /// because after scrolling the header's client origin sits that far left of the grid's.
            /// Erasing invalidates the grid and its children at m_dragPosPrev and repaints at once.
            /// </summary>
            private void DragRect(Rectangle rect, bool erase, bool draw)
            {
                if (m_gridControl == null)
                {
                    return;
                }

                if (erase)
                {
                    rect.X = m_dragPosPrev;
                    m_gridControl.Invalidate(rect, true);
                    m_gridControl.Update();
                }

                m_dragPosPrev = m_dragPosNext;
                m_dragPosNext = m_gridControl.PointToClient(Cursor.Position).X - m_dragOffset;
                // Clamps the bar so the committed width cannot fall below 160: with a width of 200
                // and a start of 500 the bar stops at 460, which EndDrag turns into 200 + (460 -
                // 500) = 160.
                if (m_dragPosNext < m_dragPosStart - Col.Width + 160)
                {
                    m_dragPosNext = m_dragPosStart - Col.Width + 160;
                }

                if (draw)
                {
                    rect.X = m_dragPosNext;
                    using (Brush brush = new SolidBrush(Color.FromArgb(127,
                        SystemColors.HotTrack.R,
                        SystemColors.Highlight.G,
                        SystemColors.Highlight.B)))
                    {
                        using (Graphics gridGraphics = m_gridControl.CreateGraphics())
                        {
                            gridGraphics.FillRectangle(brush, rect);
                        }

                        using (Graphics headerGraphics = m_headerControl.CreateGraphics())
                        {
                            int H = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(m_gridControl.Handle);
                            rect.Offset(H, 0);
                            headerGraphics.FillRectangle(brush, rect);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Source of the data-changed, new-shift and deleted-shift notifications; it is created in
        /// the constructor and handed to each shift column as it is added.
        /// </summary>
        private Notifications notifications;

        protected Notifications Notifications
        {
            get { return notifications; }
            set { notifications = value; }
        }

        /// <summary>
        /// Broadcast channel for the same changes; ChangeHandler, NewShift and DelShift use it
        /// directly, so it has to be set before any notification fires.
        /// </summary>
        private Zalvazo.Interfaces.IProfileEvents profileEvents;

        protected Zalvazo.Interfaces.IProfileEvents ProfileEvents
        {
            get { return profileEvents; }
            set { profileEvents = value; }
        }

        /// <summary>
        /// Column model painted by this control; the constructor gives the header the same
        /// instance.
        /// </summary>
        private Grid grid = new Grid();

        protected Grid DataGrid
        {
            get { return grid; }
            set { grid = value; }
        }

        public Grid Grid
        {
            get { return grid; }
        }

        private ViewGridHeader gridHeader = new ViewGridHeader();

        protected ViewGridHeader GridHeader
        {
            get { return gridHeader; }
            set { gridHeader = value; }
        }

        /// <summary>
        /// When false, UpdateHorizontalScrollbar leaves the native horizontal scrollbar untouched.
        /// </summary>
        private bool useHScroll = true;

        public bool UseHScroll
        {
            get { return useHScroll; }
            set { useHScroll = value; }
        }

        /// <summary>
        /// Gates divider hits (resizing), header reordering and the custom cursor over header
        /// cells.
        /// </summary>
        private bool columnDraggingEnabled = true;

        public bool ColumnDraggingEnabled
        {
            get { return columnDraggingEnabled; }
            set { columnDraggingEnabled = value; }
        }

        #region Local_Data_and_Properties

        /// <summary>
        /// m_setcursorHitRecord follows the hover position for hot-tracking and cursors, and
        /// m_mouseclickHitRecord holds the last click and any drag started from it. Because they
        /// are separate, hover tests during a drag leave the drag's column and rectangles alone.
        /// </summary>
        private HotTrackHitRecord m_setcursorHitRecord = new HotTrackHitRecord();
        private DragHitRecord m_mouseclickHitRecord = new DragHitRecord();

        /// <summary>
        /// Set during a divider drag so that painting skips SetCursor while the bar is drawn;
        /// cleared when the drag ends or is cancelled.
        /// </summary>
        private bool resizingColumn = false;
        private BraveRia.Schema.SD.Profile profile = null;

        protected BraveRia.Schema.SD.Profile Profile
        {
            get { return profile; }
            set { profile = value; }
        }
        
        
        private BraveRia.Schema.SD.Controller controller = null;

        protected BraveRia.Schema.SD.Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Raised by SetCursor when the hovered cell or its token changes, leave before enter. The
        /// control subscribes to both itself to track the selection.
        /// </summary>
        public event EventHandler<MouseCellEventArgs> MouseEnterCell;
        public event EventHandler<MouseCellEventArgs> MouseLeaveCell;

        /// <summary>
        /// The cell last flagged Selected by the enter handler, kept so that the flag can be
        /// cleared when another cell is entered or this one is left.
        /// </summary>
        private ICell MouseOverCell;

        /// <summary>
        /// Cell chosen by hover or by ScrollToHid, with its rectangle in grid client coordinates.
        /// HighlightControl paints it and HitTest tries it first; both values must be set for
        /// either to act.
        /// </summary>
        private ICell selectedCell = null;
        private Rectangle selectedRectangle = Rectangle.Empty;

        public ICell SelectedCell
        {
            get { return selectedCell; }
            set 
            {
                // Assigning the same cell does nothing. The old cell is unhighlighted before the
                // field changes, because UNHighlightControl works on the current SelectedCell and
                // SelectedRectangle.
                if (selectedCell == value)
                {
                    return;
                }

                if (value == null)
                {
                    if (MouseOverCell != null)
                    {
                        MouseOverCell.Selected = false;
                    }
                }

                UNHighlightControl();
                selectedCell = value; 
            }
        }

        public Rectangle SelectedRectangle
        {
            get { return selectedRectangle; }
            set { selectedRectangle = value; }
        }

        /// <summary>
        /// Index of the column found by the last column walk in HitTest. It is reset to -1 when
        /// that walk starts, and HitTest's early returns leave the old value in place.
        /// ICellCallbackHandler uses it to choose the column for ScrollToControl.
        /// </summary>
        private int overColumnIndex;

        public int OverColumnIndex
        {
            get { return overColumnIndex; }
            set 
            { 
                // Each assignment is traced, including the reset to -1 at the start of every
                // column walk.
                overColumnIndex = value;
                PR("Over Column index = " + overColumnIndex);
            }
        }


        #endregion

        #region Ctor_and_Dtor_Methods

        /// <summary>
        /// The header is linked to the grid model and to this control as its column dragger before
        /// it is added as a child. Its height is the tallest header cell plus one pixel for the
        /// separator line below it. The cell callback registered here is removed in Dispose.
        /// </summary>
        public ViewGrid()
        {
            this.InitializeComponent();

            this.DoubleBuffered = true;

            GridHeader.ColumnDragger = this;

            this.Font = SystemFonts.DefaultFont;

            Notifications = new Notifications();

            Dock = DockStyle.Fill;

            GridHeader.Grid = this.DataGrid;

            this.Controls.Add(GridHeader);
            GridHeader.Height = DataGrid.MaxHeaderCellHeight + 1;

            Notifications.DataChanged += new Notifications.DataChangeNotification(ChangeHandler);
            Notifications.NewShift += new Notifications.ShiftNotification(NewShift);
            Notifications.DelShift += new Notifications.ShiftNotification(DelShift);
            CellBase.ICellCallback.Register(ICellCallbackHandler);

            this.Paint += new PaintEventHandler(ViewGrid_Paint);
            this.VisibleChanged += new EventHandler(ViewGrid_VisibleChanged);

            MouseEnterCell += new System.EventHandler<MouseCellEventArgs>(ViewGrid_MouseEnterCell);
            MouseLeaveCell += new System.EventHandler<MouseCellEventArgs>(ViewGrid_MouseLeaveCell);

            // Leaving the header also reruns the hover test, so the header cell hot-tracked last
            // gets its leave call.
            GridHeader.MouseLeave += new EventHandler(ViewGrid_MouseLeave);
        }

        /// <summary>
        /// Hides the base parameterless Invalidate, so calls to it on this class also repaint the
        /// header, which is a separate child window; Invalidate(true) calls go to the base
        /// overload.
        /// </summary>
        public void Invalidate()
        {
            base.Invalidate();
            GridHeader.Invalidate();
        }

        #region Mouse_Events

        /// <summary>
        /// Selects the entered cell with its rectangle and moves the Selected flag from the
        /// previous cell to it. A null argument is ignored; SetCursor raises this event only for a
        /// non-null cell.
        /// </summary>
        private void ViewGrid_MouseEnterCell(Object sender, MouseCellEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            this.SelectedCell = e.Cell;
            this.SelectedRectangle = e.CellRectangle;

            if (MouseOverCell != null)
            {
                MouseOverCell.Selected = false;
            }

            MouseOverCell = e.Cell;
            MouseOverCell.Selected = true;
        }

        /// <summary>
        /// Clears the selection, which unhighlights the old cell through the SelectedCell setter,
        /// and clears the Selected flag. ControlDataChanged raises this with a null cell, which
        /// this handler does not read.
        /// </summary>
        private void ViewGrid_MouseLeaveCell(Object sender, MouseCellEventArgs e)
        {
            this.SelectedCell = null;
            this.SelectedRectangle = Rectangle.Empty;
            if (MouseOverCell != null)
            {
                MouseOverCell.Selected = false;
            }
        }


        #endregion

        #endregion


        #region Functional_Methods

        /// <summary>
        /// Callbacks from cells arrive here and are dropped while the control is hidden.
        /// ScrollToControl brings the calling cell into view in the column last under the mouse,
        /// going down to a child inside a group. HotTrack repeats the hover test so the cell's
        /// hot-track state is redrawn.
        /// </summary>
        private void ICellCallbackHandler(ICellCallbackArgs args)
        {
            if (!Visible)
            {
                return;
            }

            switch (args.Message)
            {
                case CallbackMessage.ScrollToControl:
                    ScrollToHid(args.Cell.Hid, OverColumnIndex, true);
                    break;

                case CallbackMessage.HotTrack:
                    this.SetCursor();
                    break;

            }
        }

        /// <summary>
        /// Recomputes the scroll ranges before fitting the header to the width, then repaints the
        /// control and its children.
        /// </summary>
        protected virtual void ProfileChanged()
        {
            UpdateScrollbarMetrics();
            GridHeader.FitData(ClientRectangle.Width);
            this.Invalidate(true);
        }

        /// <summary>
        /// Does not act on the change itself; it rebroadcasts the change through ProfileEvents.
        /// </summary>
        private void ChangeHandler(Object obj)
        {
            ProfileEvents.ControlDataChange.Broadcast(new Zalvazo.CustomArgs.ControlDataChangeArgs(obj));
        }

        /// <summary>
        /// Drops hover and selection state before redrawing. MouseLeaveCell is raised directly; the
        /// constructor's subscription makes it non-null. A record holding a hot-tracked cell is
        /// replaced, so the next SetCursor has no previous cell to un-hot-track at an old
        /// rectangle. Shift-button marks, header fit, scroll ranges and a full repaint follow.
        /// </summary>
        protected void ControlDataChanged(Zalvazo.CustomArgs.ControlDataChangeArgs args)
        {            
            MouseLeaveCell(this, new MouseCellEventArgs(null, Rectangle.Empty));

            if (m_setcursorHitRecord.HitTestCellsCur != null && m_setcursorHitRecord.HitTestCellsCur.Cell != null)
            {
                m_setcursorHitRecord = new HotTrackHitRecord();
            }

            SetCellEnabledStates();
            DoResize();
            Invalidate(true);
        }


        /// <summary>
        /// Rebuilds every shift column from scratch. The control and shift lists come from the
        /// controller and the command list from the profile, and one column is added per entry of
        /// the shift list. Without a shift list the columns stay as they were; a null argument
        /// returns before anything changes.
        /// </summary>
        protected void LoadColumns(BraveRia.Schema.SD.Profile profile, BraveRia.Schema.SD.Controller controller)
        {
            if (controller == null || profile == null)
            {
                return;
            }

            BraveRia.Schema.SD.ControlList controlList =
                controller.FindChildRecursive(BraveRia.Schema.SD.ControlList.StaticTag) as BraveRia.Schema.SD.ControlList;

            BraveRia.Schema.SD.ShiftList shiftList =
                controller.FindChildRecursive(BraveRia.Schema.SD.ShiftList.StaticTag) as BraveRia.Schema.SD.ShiftList;

            BraveRia.Schema.SD.CommandList commandList =
                profile.FindChildRecursive(BraveRia.Schema.SD.CommandList.StaticTag) as BraveRia.Schema.SD.CommandList;

            if (shiftList != null)
            {
                DataGrid.Columns.Clear();
                BraveRia.Schema.SD.Shift shift;

                foreach (BraveRia.Base child in shiftList)
                {
                    // A child that is not a Shift is passed on to AddShiftColumn as null.
                    shift = child as BraveRia.Schema.SD.Shift;	// Cast to shift

                    // Add for each shift
                    DataGrid.AddShiftColumn(shift, profile, commandList, controlList, shiftList, Notifications);
                }

                UpdateGrid(profile, commandList, controlList, shiftList);
            }

            // better do a resize to trigger updates in the scrolling area...
            OnSizeChanged(new EventArgs());

            this.Invalidate(true);
        }


        /// <summary>
        /// Appends one column for newShift without clearing the others, using the same lookups as
        /// LoadColumns; Controller and the profile field must both be set.
        /// </summary>
        protected void AddShiftStateColumn(BraveRia.Schema.SD.Shift newShift)
        {
            if ((Controller == null) || (profile == null))
            {
                return;
            }

            BraveRia.Schema.SD.ControlList controlList =
                Controller.FindChildRecursive(BraveRia.Schema.SD.ControlList.StaticTag)
                    as BraveRia.Schema.SD.ControlList;

            BraveRia.Schema.SD.ShiftList shiftList =
                Controller.FindChildRecursive(BraveRia.Schema.SD.ShiftList.StaticTag)
                    as BraveRia.Schema.SD.ShiftList;

            BraveRia.Schema.SD.CommandList commandList =
                profile.FindChildRecursive(BraveRia.Schema.SD.CommandList.StaticTag)
                    as BraveRia.Schema.SD.CommandList;		// Find the commandlists

            DataGrid.AddShiftColumn(newShift, profile, commandList, controlList, shiftList, Notifications);
            UpdateGrid(profile, commandList, controlList, shiftList);
        }

        /// <summary>
        /// Clears the selection, points the header of the new-shift column at the shift held by
        /// each unsaved node in the list, and marks the shift-button cells again. With several
        /// unsaved nodes, the last one found is the one left in the header.
        /// </summary>
        protected void UpdateGrid(BraveRia.Schema.SD.Profile profile,
            BraveRia.Schema.SD.CommandList commandList, BraveRia.Schema.SD.ControlList controlList,
            BraveRia.Schema.SD.ShiftList shiftList)
        {
            SelectedCell = null;
            SelectedRectangle = Rectangle.Empty;

            if (DataGrid != null && DataGrid.NewShiftColumn != null)
            {
                // Get the newest shift
                foreach (BraveRia.Base b in shiftList) // Use BraveRia.Base because we may get a NotSaveNode
                {
                    BraveRia.NotSavedNode not = b as BraveRia.NotSavedNode; // Cast to a not saved node

                    if (not != null)
                    {
                        // Get it's child (always a shift)
                        BraveRia.Schema.SD.Shift shift = not.FindChild(BraveRia.Schema.SD.Shift.StaticTag) as BraveRia.Schema.SD.Shift;

                        if (shift != null)	// check we found the child shift
                        {
                            DataGrid.NewShiftColumn.Header.SetReferences(profile, controlList, commandList, shiftList, shift, null, null, this.Notifications);
                        }
                    }
                }
            }

            SetCellEnabledStates();
        }

        /// <summary>
        /// The private overloads receive Notifications and only rebroadcast through ProfileEvents;
        /// the protected overloads that take event arguments change the columns.
        /// </summary>
        private void NewShift(BraveRia.Schema.SD.Shift shift)
        {
            ProfileEvents.ShiftStateAdded.Broadcast(new Zalvazo.CustomArgs.ShiftStateAddedArgs(shift));
        }

        protected void NewShift(ShiftStateAddedArgs args)
        {
            AddShiftStateColumn(args.ShiftState);
        }

        private void DelShift(BraveRia.Schema.SD.Shift shift)
        {
            ProfileEvents.ShiftStateDeleted.Broadcast(new Zalvazo.CustomArgs.ShiftStateDeletedArgs(shift.Guid));
        }

        /// <summary>
        /// Removes the first column whose header cell refers to the shift with the given Guid,
        /// skipping headers that are not a HeaderCell. OnResize raises Resize, whose handler here
        /// fits the header and the scroll ranges; this runs even when no column matched.
        /// </summary>
        protected void DelShift(ShiftStateDeletedArgs args)
        {
            Guid toDelete = args.ShiftState;

            Column col = null;
            foreach (Column child in DataGrid.Columns)
            {
                HeaderCell header = child.Header as HeaderCell;
                if ((header != null) && (toDelete == header.Shift.Guid))
                {
                    col = child;
                    break;
                }
            }

            if (col != null)
            {
                DataGrid.Columns.Remove(col);
            }

            OnResize(null);
            this.Invalidate(true);
        }

        protected void AddNewShiftColumn()
        {
            DataGrid.AddNewShiftColumn();
        }


        /// <summary>
        /// Attaches control to the first cell in the column that contains hid; later cells with the
        /// same hid are left alone.
        /// </summary>
        public void SetCellControl(uint hid, HidControl control, int columnIndex)
        {
            for (int i = 0; i < DataGrid.Columns[columnIndex].CellCount; i++)
            {
                if (DataGrid.Columns[columnIndex].Cells[i].ContainsHid(hid))
                {
                    DataGrid.Columns[columnIndex].Cells[i].SetCellControlReference(hid, control);
                    break;
                }
            }
        }

        /// <summary>
        /// Turns a position in the column's shift-state control list into that control's hid and
        /// selects by hid. A column without a shift state, an index at or past the count, or an
        /// entry that is not a NodeControl ends the call with nothing changed.
        /// </summary>
        public void SelectControl(Int32 index, Int32 columnIndex)
        {
            if (DataGrid.Columns[columnIndex].ShiftState == null)
            {
                return;
            }

            if (index >= DataGrid.Columns[columnIndex].ShiftState.Controls.Count)
            {
                PR("SelectControl index out of range");
                return;
            }

            BraveRia.Schema.SD.NodeControl control =
                DataGrid.Columns[columnIndex].ShiftState.Controls[index] as BraveRia.Schema.SD.NodeControl;

            if (control == null)
            {
                PR("NodeControl invalid");
                return;
            }

            SelectControl(control.Hid, columnIndex);
        }

        /// <summary>
        /// A selected cell that already contains hid and is highlighted is left as it is, so it is
        /// neither scrolled to nor repainted again.
        /// </summary>
        public void SelectControl(UInt32 hid, Int32 columnIndex)    // highlight the control and scroll into view
        {
            // Locally selected control matches one in controller
            if (SelectedCell != null && SelectedCell.ContainsHid(hid))
            {
                if (SelectedCell.Highlighted)
                {
                    return;
                }
            }

            if (DataGrid.Columns[columnIndex].ShiftState == null)
            {
                return;
            }

            if (DataGrid.Columns.Count <= 0)
            {
                return;
            }

            // call an internal version to do the scrolling, this
            // allows scrollToChild to be switched off if required.
            ScrollToHid(hid, columnIndex);
        }

        /// <summary>
        /// With scrollToChild false the search stops at the top-level cell containing hid;
        /// ICellCallbackHandler uses the three-argument form to reach a child inside a group.
        /// </summary>
        private ICell ScrollToHid(uint hid, int column)
        {
            return ScrollToHid(hid, column, false);
        }

        /// <summary>
        /// Finds the cell containing hid in the column, scrolls it into view on both axes and makes
        /// it the selected cell, with a rectangle in client coordinates. scrollPos starts at 1 and
        /// adds the full MaxRowHeight of each row passed, which includes its separator. With rows
        /// of 21, a cell in the second row gets scrollPos 22 and height 20.
        /// </summary>
        private ICell ScrollToHid(uint hid, int column, bool scrollToChild)
        {
            if (column < 0 || column >= Grid.Columns.Count)
                return null;

            int height = 0;
            int scrollPos = 1;
            ICell cell = null;
            bool bCellIsChild = false;

            PR("Looking for " + hid.ToString("x"));
            for (int i = 0; i < DataGrid.Columns[column].CellCount; i++)
            {
                ICell tmp = DataGrid.Columns[column].Cells[i];
                if (tmp.ContainsHid(hid))
                {
                    cell = tmp;
                    height = DataGrid.MaxRowHeight(i) - 1;

                    // Inside a group, the position moves past the heights of the children ahead of
                    // the match, plus one row of Grid.CellHeight + 1, and the child becomes the
                    // target. A child sharing the group's hid leaves the group itself as the
                    // target, and so does a cell that reports children but is not a CellGroup.
                    if (scrollToChild && cell.ContainsChildren)
                    {
                        CellGroup group = cell as CellGroup;
                        if (group == null)
                            break;

                        foreach (ICell child in group.ChildCells)
                        {
                            if (child.Hid != hid)
                            {
                                scrollPos += child.Height;
                            }
                            else
                            {
                                if (group.Hid == child.Hid)
                                    break;

                                cell = child;
                                scrollPos += Grid.CellHeight + 1;
                                height = child.Height;
                                bCellIsChild = true;
                                break;
                            }
                        }
                    }
                    break;
                }

                scrollPos += DataGrid.MaxRowHeight(i);
            }

            // No match clears the selection. Disabled cells and shift buttons return null without
            // scrolling and leave the selection as it was.
            if (cell == null)
            {
                PR("Could not find NodeControl: " + hid.ToString("x"));
                this.SelectedCell = null;
                this.SelectedRectangle = Rectangle.Empty;
                return null;
            }

            if (cell.Disabled)
            {
                PR("NodeControl disabled");
                return null;
            }

            if (cell.IsShiftButton)
            {
                PR("NodeControl is a shiftbutton");
                return null;
            }

            // Horizontal start of the column: one pixel per separator plus the widths before it.
            // Column 2, after widths 100 and 120, starts at 2 + 220 = 222.
            int leftScrollPos = column;
            int width = DataGrid.Columns[column].Width;
            for (int i = 0; i < column; leftScrollPos += DataGrid.Columns[i++].Width) ;

            // A result of -1 means no scrolling on that axis. Any other value goes through
            // OnScroll as a thumb move, which also drops hot-tracking and the old selection.
            int newNewTop = GetNewScrollPosition(this.Handle, scrollPos, height, ScrollOrientation.VerticalScroll);
            int newLeft = GetNewScrollPosition(this.Handle, leftScrollPos, width, ScrollOrientation.HorizontalScroll);

            if (newNewTop >= 0)
            {
                ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.ThumbPosition, newNewTop, ScrollOrientation.VerticalScroll);
                OnScroll(arg);
            }

            if (newLeft >= 0)
            {
                ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.ThumbPosition, newLeft, ScrollOrientation.HorizontalScroll);
                OnScroll(arg);
            }

            // Now get the new values for the vertical and horizontal since the scroll
            PInvoke.ScrollApi.SCROLLINFO scrollInfoH = new PInvoke.ScrollApi.SCROLLINFO(this.Handle, PInvoke.UnsafeNativeMethods.SB_HORZ, (uint)(PInvoke.UnsafeNativeMethods.SIF_RANGE | PInvoke.UnsafeNativeMethods.SIF_PAGE | PInvoke.UnsafeNativeMethods.SIF_POS));
            // Positions are read back after scrolling because the native bar can clamp the
            // requested value; the same structure is reused for the vertical read.
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, PInvoke.UnsafeNativeMethods.SB_HORZ, ref scrollInfoH);
            int viewLeft = scrollInfoH.nPos;

            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, PInvoke.UnsafeNativeMethods.SB_VERT, ref scrollInfoH);
            int viewTop = scrollInfoH.nPos;

            this.SelectedCell = cell;
            // Converts to client coordinates below the header; a child cell is 6 pixels narrower
            // than its column.
            this.SelectedRectangle = new Rectangle(leftScrollPos - viewLeft, this.Grid.MaxHeaderCellHeight + (scrollPos - viewTop), DataGrid.Columns[column].Width - (bCellIsChild ? 6 : 0), height);

            // CellBase cells also keep the rectangle as ControlRectangle.
            CellBase thecell = cell as CellBase;
            if (thecell != null)
                thecell.ControlRectangle = this.SelectedRectangle;

            return cell;
        }

        /// <summary>
        /// Returns the scroll position that brings the span from startPos to startPos + controlSize
        /// into view, or -1 when it is already in view or the position would not change. A span as
        /// large as the view, or one starting above it, is aligned to its start. A span ending past
        /// the view is scrolled just far enough, plus one Grid.CellHeight vertically. With position
        /// 0, view 300, start 280, size 40 and CellHeight 20, the result is 0 + 20 + 20 = 40.
        /// </summary>
        private int GetNewScrollPosition(IntPtr handle, int startPos, int controlSize, ScrollOrientation orientation)
        {
            PInvoke.ScrollApi.SCROLLINFO scrollInfo = new PInvoke.ScrollApi.SCROLLINFO(handle, PInvoke.UnsafeNativeMethods.SB_HORZ, (uint)(PInvoke.UnsafeNativeMethods.SIF_RANGE | PInvoke.UnsafeNativeMethods.SIF_PAGE | PInvoke.UnsafeNativeMethods.SIF_POS));
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(handle, (orientation == ScrollOrientation.VerticalScroll) ? PInvoke.UnsafeNativeMethods.SB_VERT : PInvoke.UnsafeNativeMethods.SB_HORZ, ref scrollInfo);

            // The vertical view excludes the header.
            int viewSize = (orientation == ScrollOrientation.VerticalScroll) ? this.ClientSize.Height - Grid.MaxHeaderCellHeight : this.ClientSize.Width;

            int viewStart = startPos;
            int viewEnd = startPos + controlSize;
            int viewPos = scrollInfo.nPos;
            int viewBottom = scrollInfo.nPos + viewSize;

            int newPos = -1;
            if (controlSize >= viewSize)
            {
                newPos = viewStart;
            }
            else if (viewStart < viewPos)
            {
                newPos = viewStart;
            }
            else if (viewEnd > viewBottom)
            {
                if (ScrollOrientation.VerticalScroll == orientation)
                    newPos = viewPos + (viewEnd - viewBottom + Grid.CellHeight);
                else
                    newPos = viewPos + (viewEnd - viewBottom);
            }
            
            if (newPos == viewPos)
            {
                newPos = -1;
            }

            return newPos;
        }

        /// <summary>
        /// Refreshes the shift list's shift-button data, then calls MarkAsShiftButton on every
        /// cell. The row count comes from the first column, and every column is indexed with it.
        /// </summary>
        private void SetCellEnabledStates()
        {
            if (Controller != null && DataGrid != null)
            {
                BraveRia.Schema.SD.ShiftList shiftList =
                    Controller.FindChildRecursive(BraveRia.Schema.SD.ShiftList.StaticTag)
                        as BraveRia.Schema.SD.ShiftList;

                if (shiftList != null)
                {
                    shiftList.UpdateShiftButtonList();

                    if (DataGrid.Columns.Count > 0)
                    {
                        int numCells = DataGrid.Columns[0].CellCount;
                        for (int i = 0; i < numCells; i++)
                        {
                            foreach (Column column in DataGrid.Columns)
                            {
                                column.Cells[i].MarkAsShiftButton();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region OnPaint

        /// <summary>
        /// Paints the body only; the header is its own child control. The transforms move the
        /// origin by the scroll positions and the header height so that PaintData works in body
        /// coordinates, and the clip rectangle is converted the same way for its intersection test.
        /// SetCursor also runs here, except during a divider drag.
        /// </summary>
        private void ViewGrid_Paint(object sender, PaintEventArgs e)
        {
            if (!this.Visible)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            if (!this.resizingColumn)
            {
                SetCursor();
            }

            Graphics gr = e.Graphics;
            Rectangle clipRect = e.ClipRectangle;

            // Set the pen colour
            using (Pen pen = new Pen(UIColors.CellFrame))
            {
                int HScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(Handle);
                gr.TranslateTransform(-HScroll, 0);

                int headerHeight = 0;

                if (GridHeader != null && GridHeader.Visible)
                {
                    headerHeight = GridHeader.Height;
                }

                // Only paint the client area below the header
                if (clipRect.Bottom > headerHeight && DataGrid.Columns.Count > 0)
                {
                    // Nothing is painted when there are no columns, because PaintData reads the
                    // row count from column 0.
                    int VScroll = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(Handle);
                    gr.TranslateTransform(0, headerHeight - VScroll);
                    Rectangle scrolledClipRect = new Rectangle(clipRect.X + HScroll, clipRect.Y + VScroll - headerHeight, clipRect.Width, clipRect.Height);

                    PaintData(gr, pen, scrolledClipRect);
                }
            }
        }

        /// <summary>
        /// Lays out rows top to bottom and columns left to right, with a one-pixel line after each:
        /// a cell is MaxRowHeight(row) - 1 high and as wide as its column. Only cells meeting the
        /// clip rectangle are painted, but every separator is drawn and the positions advance
        /// either way, so skipping a cell never shifts the others.
        /// </summary>
        private void PaintData(Graphics graphics, Pen pen, Rectangle rScrolled)
        {

            Rectangle rect = new Rectangle(0, 0, 0, 0);
            // numShifts is the row count, taken from the first column.
            int numShifts = DataGrid.Columns[0].CellCount;

            if (numShifts > 0)
            {
                Point start = new Point();
                Point end = new Point();

                for (int c = 0; c < numShifts; ++c)
                {
                    rect.Height = DataGrid.MaxRowHeight(c) - 1;

                    foreach (Column col in DataGrid.Columns)
                    {
                        rect.Width = col.Width;
                        if (rScrolled.IntersectsWith(rect))
                        {
                            ICell thecell = col.Cells[c];
                            thecell.Paint(graphics, rect);
                        }
                        start.X = rect.Right;
                        start.Y = rect.Top;
                        end.X = rect.Right;
                        end.Y = rect.Bottom;
                        graphics.DrawLine(pen, start, end);

                        rect.X = rect.X + col.Width + 1;
                    }

                    // After the last column, rect.Right - rect.Width equals rect.X, the total
                    // width including separators, so the underline ends one pixel short of it:
                    // widths 100 and 120 give rect.X 222 and a line up to x 221.
                    rect.Y += rect.Height;

                    // Paint the underline
                    graphics.DrawLine(pen, 0, rect.Y, rect.Right - rect.Width - 1, rect.Y);

                    rect.X = 0;
                    rect.Y = rect.Y + 1;
                }
            }

        }


        #endregion


        #region Scrollbars

        /// <summary>
        /// Sets the horizontal range to the data width and the page to the visible width, redrawing
        /// the bar. When the new range forces the position lower, the header is moved to minus the
        /// new position so it stays lined up with the body, and both are repainted.
        /// </summary>
        private void UpdateHorizontalScrollbar(int clientWidth, int dataWidth)
        {
            if (!UseHScroll)
                return;

            ScrollApi.SCROLLINFO si = new ScrollApi.SCROLLINFO(this.Handle, UnsafeNativeMethods.SB_HORZ, (uint)(UnsafeNativeMethods.SIF_RANGE | UnsafeNativeMethods.SIF_PAGE | UnsafeNativeMethods.SIF_POS));
            si.nMin = 0;
            si.nMax = dataWidth - 1;
            si.nPage = (uint)clientWidth;
            int oldPosition = si.nPos;
            ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref si, 1);
            ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref si);

            if (oldPosition > si.nPos)
            {
                if (GridHeader != null)
                {
                    SafeNativeMethods.SetWindowPos(GridHeader.Handle, (IntPtr)0, -si.nPos, 0, 0, 0, PInvoke.UnsafeNativeMethods.SWP_NOSIZE | PInvoke.UnsafeNativeMethods.SWP_NOZORDER | PInvoke.UnsafeNativeMethods.SWP_NOACTIVATE);
                }

                Invalidate();
            }
        }

        private void UpdateVerticalScrollbar(int clientHeight, int dataHeight)
        {
            // Our scroll info struct
            ScrollApi.SCROLLINFO si = new ScrollApi.SCROLLINFO(this.Handle, UnsafeNativeMethods.SB_VERT, (uint)(UnsafeNativeMethods.SIF_RANGE | UnsafeNativeMethods.SIF_PAGE | UnsafeNativeMethods.SIF_POS));

            // Enfore minimum scroll (1 cell high to avoid clipping)
            int rowHeight = Grid.CellHeight + 1;
            // The page is the number of whole rows that fit, minus one row, but never less than
            // one row. With CellHeight 20 (rows of 21) and 200 pixels, 9 rows fit, so 189 becomes
            // 168. The range stops one row short of the data height.
            int numRows = clientHeight / rowHeight;
            int pageHeight = ((numRows) * rowHeight);
            if(pageHeight > rowHeight)
                pageHeight -= rowHeight;
            else
                pageHeight = rowHeight;

            si.nMin = 0;
            si.nMax = dataHeight - rowHeight - 1;
            si.nPage = (uint)pageHeight;

            // Store the old position
            int OldPos = si.nPos;

            ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_VERT, ref si, 1);
            ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_VERT, ref si);

            // Repaints only when clamping moved the position up.
            if (OldPos > si.nPos)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// The visible body height excludes the header, its separator and, when the horizontal
        /// scrollbar is shown, that bar's height.
        /// </summary>
        private void UpdateScrollbarMetrics()
        {
            Size clientSize;
            Size dataSize;

            clientSize = new Size(ClientRectangle.Width, this.ClientRectangle.Height - DataGrid.MaxHeaderCellHeight - 1);

            if (HScroll)
            {
                clientSize = new Size(clientSize.Width, clientSize.Height - SystemInformation.HorizontalScrollBarHeight);
            }

            dataSize = DataGrid.BodySize;

            UpdateVerticalScrollbar(clientSize.Height, dataSize.Height);
            UpdateHorizontalScrollbar(clientSize.Width, dataSize.Width);
        }

        /// <summary>
        /// The header is fitted before the scroll ranges are updated.
        /// </summary>
        void DoResize()
        {
            if (GridHeader != null)
            {
                GridHeader.FitData(ClientRectangle.Width);
            }
            
            UpdateScrollbarMetrics();
        }

        /// <summary>
        /// Scrolls horizontally in fixed 161-pixel steps for both small and large moves; with one
        /// column or none, nothing moves.
        /// </summary>
        private void OnHScroll(ScrollEventArgs se)
        {
            InplaceEditManager.Instance.Close(true);

            if (DataGrid.Columns.Count <= 1)
            {
                return;
            }

            ScrollApi.SCROLLINFO si = new ScrollApi.SCROLLINFO(this.Handle, se);

            int OldPos = si.nPos;
            int lineSize = 161;

            switch (se.Type)
            {
                case ScrollEventType.First: si.nPos = si.nMin;
                    break;
                case ScrollEventType.Last: si.nPos = si.nMax;
                    break;
                case ScrollEventType.SmallDecrement:
                case ScrollEventType.LargeDecrement: si.nPos -= lineSize;
                    break;
                case ScrollEventType.SmallIncrement:
                case ScrollEventType.LargeIncrement: si.nPos += lineSize;
                    break;
                case ScrollEventType.ThumbPosition: si.nPos = se.NewValue;
                    break;
                case ScrollEventType.ThumbTrack: si.nPos = si.nTrackPos;
                    break;
            }

            // The native bar can clamp the new position, so it is read back and that value is used
            // for the shift.
            if (si.nPos != OldPos)
            {
                si.fMask = (uint)UnsafeNativeMethods.SIF_POS;
                ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref si, 1);
                ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref si);

                // ScrollWindowEx has the whole client area repainted at the new position.
                // The header is a separate window, so it is moved to -nPos to follow horizontally.
                // Update() paints it before the next scroll step.
                ScrollApi.ScrollApiClass.ScrollWindowEx(
                    this.Handle,
                    OldPos - si.nPos,
                    0,
                    null,
                    null,
                    (IntPtr)0,
                    null,
                    (uint)(UnsafeNativeMethods.SW_INVALIDATE | UnsafeNativeMethods.SW_ERASE));

                SafeNativeMethods.SetWindowPos(GridHeader.Handle, (IntPtr)0, -si.nPos, 0, 0, 0, PInvoke.UnsafeNativeMethods.SWP_NOSIZE | PInvoke.UnsafeNativeMethods.SWP_NOZORDER | PInvoke.UnsafeNativeMethods.SWP_NOACTIVATE);
                this.Update();
            }
        }

        /// <summary>
        /// Scrolls vertically by one row for small moves and one page for large ones, then snaps
        /// the result so the top of the body lines up with a row boundary.
        /// </summary>
        private void OnVScroll(ScrollEventArgs se)
        {
            InplaceEditManager.Instance.Close(true);

            ScrollApi.SCROLLINFO si = new ScrollApi.SCROLLINFO(this.Handle, se);

            // A requested value at or past nMax is pulled back to nMax - 1.
            if (se.NewValue >= si.nMax)
            {
                se.NewValue = si.nMax - 1;
            }

            int OldPos = si.nPos;
            int lineSize = Grid.CellHeight + 1;

            switch (se.Type)
            {
                case ScrollEventType.First: si.nPos = si.nMin;
                    break;
                case ScrollEventType.Last: si.nPos = si.nMax;
                    break;
                case ScrollEventType.SmallDecrement: si.nPos -= lineSize;
                    break;
                case ScrollEventType.SmallIncrement: si.nPos += lineSize;
                    break;
                case ScrollEventType.LargeDecrement: si.nPos -= (int)si.nPage;
                    break;
                case ScrollEventType.LargeIncrement: si.nPos += (int)si.nPage;
                    break;
                case ScrollEventType.ThumbPosition: si.nPos = se.NewValue;
                    break;
                case ScrollEventType.ThumbTrack:

                    // A track position at or past nMax leaves the position unchanged.
                    if (si.nTrackPos < si.nMax)
                    {
                        si.nPos = si.nTrackPos - (si.nTrackPos % lineSize);
                    }

                    break;
            }

            // snap to whole rows
            si.nPos = (si.nPos / lineSize) * lineSize;

            // The snap above uses integer division, which truncates toward zero: with rows of 21
            // pixels, 50 becomes 42 and -10 becomes 0.
            if (si.nPos != OldPos)
            {
                si.fMask = (uint)UnsafeNativeMethods.SIF_POS;
                ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_VERT, ref si, 1);
                ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_VERT, ref si);

                ScrollApi.ScrollApiClass.ScrollWindowEx(
                    this.Handle,
                    0,
                    OldPos - si.nPos,
                    null,
                    null,
                    (IntPtr)0,
                    null,
                    (uint)(UnsafeNativeMethods.SW_INVALIDATE | UnsafeNativeMethods.SW_ERASE));

                this.Update();
            }
        }

        /// <summary>
        /// Central scroll entry for keys, the wheel and ScrollToHid. Before moving, it removes
        /// highlighting and un-hot-tracks the current cell at its old rectangle with token 0. It
        /// then replaces the hover record, so the next SetCursor has no previous cell to erase, and
        /// clears the selection. SetCursor runs again afterwards to hot-track whatever is under the
        /// mouse at the new position.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);

            UNHighlightControl();
            SetCursor();

            if (m_setcursorHitRecord.HitTestCellsCur != null && m_setcursorHitRecord.HitTestCellsCur.Cell != null)
            {
                Graphics gr = CreateGraphics();
                m_setcursorHitRecord.HitTestCellsCur.Cell.HotTrack(gr, m_setcursorHitRecord.HitTestCellsCur.CellRectangle, 0, false);

                m_setcursorHitRecord = new HotTrackHitRecord();
                gr.Dispose();
            }

            if (SelectedCell != null)
            {
                SelectedCell = null;
            }

            if (se.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                OnHScroll(se);
            }
            else
            {
                OnVScroll(se);
            }

            SetCursor();
        }


        #endregion

        #region Keyboard_Events

        /// <summary>
        /// Maps navigation keys to scroll events while no in-place edit is active. Home and End
        /// jump, the Page keys move a page, Up and Down move a row, and Left and Right take a
        /// horizontal step. The key is always passed on to the base afterwards, whether or not it
        /// scrolled.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
        {
            ScrollEventArgs se = null;
            if (!NorvaDor.InplaceEditManager.Instance.Active)
            {
                switch (keyData)
                {
                    case Keys.Escape:
                        NorvaDor.InplaceEditManager.Instance.Close(true);
                        break;

                    case Keys.Home:
                        se = new ScrollEventArgs(ScrollEventType.First, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.End:
                        se = new ScrollEventArgs(ScrollEventType.Last, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Prior:
                        se = new ScrollEventArgs(ScrollEventType.LargeDecrement, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Next:
                        se = new ScrollEventArgs(ScrollEventType.LargeIncrement, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Up:
                        se = new ScrollEventArgs(ScrollEventType.SmallDecrement, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Down:
                        se = new ScrollEventArgs(ScrollEventType.SmallIncrement, 0, ScrollOrientation.VerticalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Left:
                        se = new ScrollEventArgs(ScrollEventType.LargeDecrement, 0, ScrollOrientation.HorizontalScroll);
                        OnScroll(se);
                        break;

                    case Keys.Right:
                        se = new ScrollEventArgs(ScrollEventType.LargeIncrement, 0, ScrollOrientation.HorizontalScroll);
                        OnScroll(se);
                        break;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Mono never asks for the dialog code (WM_GETDLGCODE in WndProc), so the arrow keys are
        /// claimed here. Otherwise dialog navigation takes them after ProcessCmdKey and moves the
        /// focus on, and the keys and the wheel no longer reach the grid.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }

            return base.IsInputKey(keyData);
        }


        #endregion


        #region Column Dragging

        /// <summary>
        /// Click handling and drag start happen only while the control holds the mouse capture.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            InplaceEditManager.Instance.Close(false);

            if (this.Capture)
            {
                StartDragColumns(e);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Mouse up commits any drag; EndDragColumns then reorders columns or refreshes the scroll
        /// range based on the last click record.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            EndDragColumns(true);
        }

        /// <summary>
        /// Losing capture without a mouse up cancels the drag without changing the column.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (!this.Capture)
            {
                EndDragColumns(false);
            }
            base.OnMouseCaptureChanged(e);
        }

        private Point CursorPosClient
        {
            get { return PointToClient(Cursor.Position); }
        }

        /// <summary>
        /// Mouse position with the horizontal scroll added, which lines it up with header cells
        /// laid out at scroll zero.
        /// </summary>
        private Point CursorPosHeader
        {
            get 
            {
                Point pt = this.PointToClient(Cursor.Position);
                int scrollPosH = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                pt.Offset(scrollPosH, 0);
                return pt;
           }
        }

        /// <summary>
        /// Mouse position with both scroll positions added; the header height is not subtracted.
        /// </summary>
        private Point CursorPosData
        {
            get 
            {
                Point pt = this.PointToClient(Cursor.Position);
                int scrollPosH = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int scrollPosV = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);
                pt.Offset(scrollPosH, scrollPosV);
                return pt;
            }
        }

        /// <summary>
        /// Client y of the line just below the last row.
        /// </summary>
        private int DataBottom
        {
            get 
            {
                return DataGrid.MaxHeaderCellHeight + 1 + DataGrid.BodySize.Height - PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);
            }
        }

        private static void SetRect(ref Rectangle rect, int left, int top, int width, int height)
        {
            rect.X = left;
            rect.Y = top;
            rect.Width = width;
            rect.Height = height;
        }

        /// <summary>
        /// Distance on each side of a column's right edge that counts as a divider hit; column
        /// positions also add one separator pixel after each column.
        /// </summary>
        private static int ColumnSeparatorPadding
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns the first column whose right edge, separator included, is past the mouse x in
        /// scrolled coordinates, or null past the last column. With widths 100 and 120 the bounds
        /// are 101 and 222, so x 150 finds the second column.
        /// </summary>
        private Column DataColumnUnderMouse()
        {
            Column column = null;
            if (DataGrid.Columns != null && DataGrid.Columns.Count > 0)
            {
                Point pt = this.PointToClient(Cursor.Position);

                int HScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                pt.X += HScroll;
                int left = 0;
                foreach (Column child in DataGrid.Columns)
                {
                    left += child.Width + ColumnSeparatorPadding;
                    if (pt.X < left)
                    {
                        column = child;
                        break;
                    }
                }
            }
            return column;
        }

        /// <summary>
        /// Sum of the widths and separators before column; a column not in the list gives 0, the
        /// same as the first column.
        /// </summary>
        private int LeftEdge(Column column)
        {
            int leftEdge = 0;

            if (DataGrid.Columns != null)
            {
                int left = 0;
                foreach (Column child in DataGrid.Columns)
                {
                    if (column == child)
                    {
                        leftEdge = left;
                        break;
                    }
                    left += child.Width + ColumnSeparatorPadding;
                }
            }
            return leftEdge;
        }

        /// <summary>
        /// Tests one column whose left edge is x, and advances x past the column and its separator
        /// so the caller can walk columns in order. A point within ColumnSeparatorPadding of the
        /// right edge is a divider hit when dragging is enabled; a point left of that is inside the
        /// column, whose header or rows are then tested. For example, x 0 and width 100 give a
        /// divider from 99 to 101, and the next column starts at 101.
        /// </summary>
        private bool HitTestColumn(HitRecord hitRecord,
                                   Point pt,
                                   Column column,
                                   ref int x,
                                   int headerHeight,
                                   int bottom,
                                   int scrollH,
                                   int scrollV)
        {
            bool columnFound = false;

            int left = x;               // Set start of column
            x = x + column.Width;   // End of column

            if (pt.X >= x - ColumnSeparatorPadding && pt.X <= x + ColumnSeparatorPadding)
            {   // mouse is over the column divider    
                if (ColumnDraggingEnabled)
                {
                    hitRecord.HitResult = HitRecord.WhatHit.COLUMNDIVIDER;
                    columnFound = true;
                }
            }
            else if (pt.X < x)
            {   // mouse is over the data column, not it's divider
                columnFound = true;
                // Header points outside any matching header-cell region, or on a disabled header,
                // count as HEADER hits, which can start a column drag.
                if (pt.Y < headerHeight)
                {   // in the header area
                    if (column.Header != null)
                    {
                        if (!column.Header.Disabled && hitRecord.HitTestCell(pt.X, pt.Y, GridHeader, scrollH, scrollV, column.Header, left, 0, column.Width, headerHeight))
                        {
                            hitRecord.HitResult = HitRecord.WhatHit.HEADERCELL;
                        }
                        else
                        {
                            hitRecord.HitResult = HitRecord.WhatHit.HEADER;
                        }
                    }
                }
                else if (column.CellCount > 0)
                {   // in one of the cells
                    // Rows are walked in client coordinates, starting one pixel below the header
                    // and shifted up by the vertical scroll; each row is MaxRowHeight(row) - 1
                    // high and followed by a one-pixel separator. A point on a separator, on a
                    // disabled cell or on a miss inside the cell ends the walk with no cell hit,
                    // yet the column still counts as found.
                    int top;
                    int cellTop = headerHeight + 1 - scrollV;
                    for (int row = 0; row < column.CellCount; row++)
                    {
                        top = cellTop;
                        int cellheight = DataGrid.MaxRowHeight(row) - 1;
                        cellTop = cellTop + cellheight;

                        if (pt.Y < cellTop)
                        {
                            ICell cell = column.Cells[row];
                            if (cell.Disabled || !hitRecord.HitTestCell(pt.X, pt.Y, this, scrollH, scrollV, cell, left, top, column.Width, cellheight))
                            {
                                break;
                            }

                            hitRecord.HitResult = HitRecord.WhatHit.CELL;
                            break;
                        }
                        else if (pt.Y == cellTop)
                        {   // do not draw the last cell divider
                            break;
                        }
                        ++cellTop;
                    }
                }
            }

            // The rectangles run from the top of the client area down to the data bottom, clipped
            // to the client height. The divider rectangle is three pixels wide and centred on the
            // column's right edge.
            if (HitRecord.WhatHit.NOTHING != hitRecord.HitResult)
            {
                hitRecord.Col = column;

                if (bottom > this.ClientRectangle.Height)
                {
                    bottom = this.ClientRectangle.Height;
                }
                else
                {
                    --bottom;
                }
                hitRecord.SetRectColumn(left, 0, column.Width, bottom);
                hitRecord.SetRectColumnDivider(x - ColumnSeparatorPadding, 0, 1 + 2 * ColumnSeparatorPadding, bottom);
            }

            x = x + 1;      // skip over separator
            return columnFound;
        }


        /// <summary>
        /// Fills hitRecord for the current cursor position. PrepareToHit runs before any early
        /// return, so the record is reset even when nothing is tested. The selected cell is tried
        /// first at its stored rectangle. Points outside the client area, right of the data, below
        /// it, or on the header separator line then return with nothing hit. Otherwise the columns
        /// are walked from minus the horizontal scroll, with the new-shift column tested last.
        /// </summary>
        private void HitTest(HitRecord hitRecord)
        {
            hitRecord.PrepareToHit();
            if ((DataGrid.Columns != null && DataGrid.Columns.Count > 0) || DataGrid.NewShiftColumn != null)
            {
                Point pt = this.PointToClient(Cursor.Position);
                if (!ClientRectangle.Contains(pt))
                {
                    return;
                }

                hitRecord.Pt = pt;

                int scrollPosH = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int scrollPosV = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);
                Size bodySize = DataGrid.BodySize;
                int headerHeight = DataGrid.MaxHeaderCellHeight;
                int bottom = headerHeight + 1 + bodySize.Height - scrollPosV;

                if (SelectedCell != null && SelectedRectangle != Rectangle.Empty)
                {
                    if (pt.Y > headerHeight && !SelectedCell.Disabled)
                    {
                        if (hitRecord.HitTestCell(pt.X, pt.Y, this, scrollPosH, scrollPosV, SelectedCell,
                            SelectedRectangle.X, SelectedRectangle.Y, SelectedRectangle.Width, SelectedRectangle.Height))
                        {
                            hitRecord.HitResult = HitRecord.WhatHit.CELL;
                            return;
                        }
                    }
                }

                int dataWidth = bodySize.Width;
                if ((pt.X + scrollPosH) > dataWidth)
                {
                    return;
                }

                if (pt.Y > bottom)
                {
                    return;
                }

                if (pt.Y == headerHeight)
                {
                    return;         // separator at top between header and rest of cells
                }

                int x = -scrollPosH;
                Column column = null;
                OverColumnIndex = -1;

                if (DataGrid.Columns != null)
                {
                    for (int c = 0; c < this.Grid.Columns.Count; c++)
                    {
                        column = this.Grid.Columns[c];
                        if (HitTestColumn(hitRecord, pt, column, ref x, headerHeight, bottom, scrollPosH, scrollPosV))
                        {
                            OverColumnIndex = c;
                            return;
                        }
                    }
                }

                if (DataGrid.NewShiftColumn != null)
                {   // now try for new shift column
                    HitTestColumn(hitRecord, pt, DataGrid.NewShiftColumn, ref x, headerHeight, bottom, scrollPosH, scrollPosV);
                }
            }
        }

        /// <summary>
        /// Drops both hover buffers; the next hover test takes them up again in their initial
        /// order.
        /// </summary>
        private void ClearHotRecords()
        {
            m_setcursorHitRecord.ClearHitRecords();
        }

        /// <summary>
        /// Runs the hover test and compares the cell and token now under the mouse with those of
        /// the previous test. On a change, the previous cell is un-hot-tracked and the new one
        /// hot-tracked, each only if the scroll position still equals the one recorded with it,
        /// since otherwise its rectangle no longer matches the screen. MouseLeaveCell and
        /// MouseEnterCell follow, and the cursor is then set from the kind of hit.
        /// </summary>
        public void SetCursor()
        {
            if (!Visible)
            {
                return;
            }

            HitTest(m_setcursorHitRecord);

            ICell thecell = m_setcursorHitRecord.HitTestCellsCur.Cell;
            ICell prevcell = m_setcursorHitRecord.HitTestCellsPrev.Cell;

            int thetoken = m_setcursorHitRecord.HitTestCellsCur.Token;
            int prevtoken = m_setcursorHitRecord.HitTestCellsPrev.Token;

            if (!Object.ReferenceEquals(thecell, prevcell) || thetoken != prevtoken)
            {
                int scrollPosH = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int scrollPosV = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);
                if (prevcell != null)
                {
                    PR("Leaving - " + prevcell.Hid.ToString("x"));
                    if (scrollPosH == m_setcursorHitRecord.HitTestCellsPrev.ScrollH && scrollPosV == m_setcursorHitRecord.HitTestCellsPrev.ScrollV)
                    {
                        using (Graphics gr = m_setcursorHitRecord.HitTestCellsPrev.Control.CreateGraphics())
                        {
                            Rectangle rectangle = m_setcursorHitRecord.HitTestCellsPrev.CellRectangle;

                            // if in the headerzone, offet the x as it does not move when scrolling
                            if (Object.ReferenceEquals(GridHeader, m_setcursorHitRecord.HitTestCellsPrev.Control))
                            {
                                // The header window sits at minus the scroll position, so adding
                                // the scroll turns the stored rectangle into header coordinates: a
                                // header cell at x 100 with scroll 100 is drawn at 200 in the
                                // header, which the moved window shows at 100.
                                rectangle.Offset(scrollPosH, 0);
                            }

                            prevcell.HotTrack(gr, rectangle, prevtoken, false);
                        }
                    }

                    if (MouseLeaveCell != null)
                    {
                        MouseLeaveCell(this, new MouseCellEventArgs(prevcell, m_setcursorHitRecord.HitTestCellsPrev.CellRectangle));
                    }
                }

                if (thecell != null)
                {
                    PR("Entering - " + thecell.Hid.ToString("x"));
                    if (scrollPosH == m_setcursorHitRecord.HitTestCellsCur.ScrollH && scrollPosV == m_setcursorHitRecord.HitTestCellsCur.ScrollV)
                    {
                        using (Graphics gr = m_setcursorHitRecord.HitTestCellsCur.Control.CreateGraphics())
                        {
                            Rectangle rectangle = m_setcursorHitRecord.HitTestCellsCur.CellRectangle;

                            // if in the headerzone, offet the x as it does not move when scrolling
                            if (Object.ReferenceEquals(GridHeader, m_setcursorHitRecord.HitTestCellsCur.Control))
                            {
                                rectangle.Offset(scrollPosH, 0);
                            }

                            thecell.HotTrack(gr, rectangle, thetoken, true);
                        }
                    }

                    if (MouseEnterCell != null)
                    {
                        MouseEnterCell(this, new MouseCellEventArgs(thecell, m_setcursorHitRecord.HitTestCellsCur.CellRectangle));
                    }
                }
            }

            // A header hit shows SizeWE for regular columns and the plain arrow for the new-shift
            // column, which StartDragColumns never drags. Header-cell cursors are applied only
            // when dragging is enabled.
            switch (m_setcursorHitRecord.HitResult)
            {
                case HitRecord.WhatHit.COLUMNDIVIDER:
                    Cursor = Cursors.VSplit;
                    break;

                case HitRecord.WhatHit.HEADERCELL:
                    if (ColumnDraggingEnabled)
                    {
                        Cursor = m_setcursorHitRecord.HitTestCellsCur.Cursor;
                    }
                    break;

                case HitRecord.WhatHit.CELL:
                {
                    Cursor = m_setcursorHitRecord.HitTestCellsCur.Cursor;
                    break;
                }

                case HitRecord.WhatHit.HEADER:
                    Cursor = (DataGrid.NewShiftColumn == m_setcursorHitRecord.Col) ? Cursors.Arrow : Cursors.SizeWE;
                    break;

                default:
                    Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Splits a message parameter into its low and high signed 16-bit halves on little-endian
        /// machines; WndProc takes the high half of a wheel message's WParam as the wheel delta.
        /// When the pointer value does not fit in an Int32, the cast throws OverflowException and
        /// both halves come out as 0.
        /// </summary>
        private static void GetXY(IntPtr Param, out Int32 X, out Int32 Y)
        {
            try
            {
                Byte[] Buffer = BitConverter.GetBytes((Int32)Param);

                X = BitConverter.ToInt16(Buffer, 0);
                Y = BitConverter.ToInt16(Buffer, 2);
            }
            catch (System.OverflowException)
            {
                X = 0;
                Y = 0;
            }
        }

        /// <summary>
        /// Tests the click, then acts on the kind of hit. A divider starts a resize drag, and a
        /// regular column's header starts a reorder drag when dragging is enabled. A header cell or
        /// body cell gets Clicked with the click point, its rectangles, its owning control and the
        /// token, and a miss closes any in-place edit.
        /// </summary>
        public void StartDragColumns(MouseEventArgs e)
        {
            HitTest(m_mouseclickHitRecord);

            if (m_mouseclickHitRecord.HitResult == HitRecord.WhatHit.HEADERCELL &&
                m_mouseclickHitRecord.HitTestCells.Token == 0)
            {   // allow dragging of shift button
                m_mouseclickHitRecord.HitResult = HitRecord.WhatHit.HEADER;
            }

            switch (m_mouseclickHitRecord.HitResult)
            {
                case HitRecord.WhatHit.COLUMNDIVIDER:
                    NorvaDor.InplaceEditManager.Instance.Close(true);
                    resizingColumn = true;
                    m_mouseclickHitRecord.StartDrag(this, GridHeader);
                    break;

                case HitRecord.WhatHit.HEADER:
                    if (ColumnDraggingEnabled)
                    {
                        if (m_mouseclickHitRecord.Col != DataGrid.NewShiftColumn)
                        {
                            NorvaDor.InplaceEditManager.Instance.Close(true);
                            m_mouseclickHitRecord.StartDrag(this, GridHeader);
                        }
                    }
                    break;

                case HitRecord.WhatHit.HEADERCELL:
                    {
                        ICell cell = m_mouseclickHitRecord.Cell;
                        if (cell != null)
                        {
                            cell.Clicked(m_mouseclickHitRecord.Pt.X, m_mouseclickHitRecord.Pt.Y, m_mouseclickHitRecord.CellRectangle, m_mouseclickHitRecord.HitRectangle, GridHeader, e, m_mouseclickHitRecord.HitTestCells.Token);
                        }
                    }
                    break;

                case HitRecord.WhatHit.CELL:
                    {
                        ICell cell = m_mouseclickHitRecord.Cell;
                        if (cell != null)
                        {
                            cell.Clicked(m_mouseclickHitRecord.Pt.X, m_mouseclickHitRecord.Pt.Y, m_mouseclickHitRecord.CellRectangle, m_mouseclickHitRecord.HitRectangle, this, e, m_mouseclickHitRecord.HitTestCells.Token);
                        }
                    }
                    break;

                case HitRecord.WhatHit.NOTHING:
                default:
                    NorvaDor.InplaceEditManager.Instance.Close(true);
                    break;
            }
        }

        /// <summary>
        /// Called from MouseMove while the mouse is captured; it does nothing unless a drag was
        /// started.
        /// </summary>
        public void MoveDragColumns()
        {
            m_mouseclickHitRecord.Move();
        }

        /// <summary>
        /// Ends the drag in the click record. On commit, a resize is finished by recomputing the
        /// horizontal range, and a reorder by moving the dragged column to the position under the
        /// mouse. A cancel only clears the resize flag.
        /// </summary>
        public void EndDragColumns(bool commit)
        {
            m_mouseclickHitRecord.EndDrag(commit);

            if (!commit)
            {
                resizingColumn = false;
                return;
            }

            if (m_mouseclickHitRecord.HitResult == HitRecord.WhatHit.COLUMNDIVIDER)
            {
                Size clientSize = new Size(ClientRectangle.Width, this.ClientRectangle.Height - DataGrid.MaxHeaderCellHeight - 1);
                Size dataSize = DataGrid.BodySize;

                resizingColumn = false;

                // Space left for the body, once the scrollbars are taken into account, is
                // recomputed from the new data width before the range is set.
                Size availableSpace = PInvoke.ScrollApi.ScrollApiClass.AvailableSpaceAccountingForScrollbars(this.Handle, clientSize, dataSize);
                UpdateHorizontalScrollbar(availableSpace.Width, dataSize.Width);
            }
            else if (m_mouseclickHitRecord.HitResult == HitRecord.WhatHit.HEADER && ColumnDraggingEnabled)
            {
                // The dragged column is saved before HitTest runs again, because that test
                // overwrites Col with the column under the mouse.
                Column dragCol = m_mouseclickHitRecord.Col;

                if (dragCol != null && dragCol != DataGrid.NewShiftColumn)
                {
                    HitTest(m_mouseclickHitRecord);
                    Column colUnderMouse = DataColumnUnderMouse();
                    if (colUnderMouse != dragCol)
                    {
                        // The target index is taken before the removal. With columns A, B and C:
                        // dropping A on B gives B, A, C. Dropping A on C gives an index equal to
                        // the shortened count, so A is appended to give B, C, A. Dropping C on A
                        // gives C, A, B, and dropping past the last column appends.
                        int newIndex = colUnderMouse != null ? DataGrid.Columns.IndexOf(colUnderMouse) : -1;
                        DataGrid.Columns.Remove(dragCol);
                        if (-1 == newIndex || newIndex >= DataGrid.Columns.Count)
                        {
                            DataGrid.Columns.Add(dragCol);
                        }
                        else
                        {
                            DataGrid.Columns.Insert(newIndex, dragCol);
                        }
                        int left = LeftEdge(dragCol);
                        int scrollH = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                        int right = this.ClientRectangle.Right + scrollH;
                        // Keep the moved column in view. If its right edge is past the visible
                        // right edge, scroll so the right edges line up, but never below 0. If its
                        // left edge is left of the view, scroll to that edge. For example, left
                        // 600 and width 200, with client right 500 and scroll 100, give a visible
                        // right of 600, so the new position is 800 - 500 = 300.
                        if (left + dragCol.Width > right)
                        {
                            left = left + dragCol.Width - this.ClientRectangle.Right;
                            if (left < 0)
                            {
                                left = 0;
                            }

                            PInvoke.ScrollApi.SCROLLINFO scrollH1 = new PInvoke.ScrollApi.SCROLLINFO(this.Handle, ScrollOrientation.HorizontalScroll);

                            scrollH1.nPos = left;
                            PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref scrollH1, 1);
                            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref scrollH1);
                            SafeNativeMethods.SetWindowPos(GridHeader.Handle, (IntPtr)0, -scrollH1.nPos, 0, 0, 0, PInvoke.UnsafeNativeMethods.SWP_NOSIZE | PInvoke.UnsafeNativeMethods.SWP_NOZORDER | PInvoke.UnsafeNativeMethods.SWP_NOACTIVATE);
                        }
                        else if (left < scrollH)
                        {
                            // The left edge is before the view, so the view scrolls until that
                            // edge is at the left border and the header is moved to match.
                            PInvoke.ScrollApi.SCROLLINFO scrollH1 = new PInvoke.ScrollApi.SCROLLINFO(this.Handle, ScrollOrientation.HorizontalScroll);

                            scrollH1.nPos = left;
                            PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref scrollH1, 1);
                            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, UnsafeNativeMethods.SB_HORZ, ref scrollH1);
                            SafeNativeMethods.SetWindowPos(GridHeader.Handle, (IntPtr)0, -scrollH1.nPos, 0, 0, 0, PInvoke.UnsafeNativeMethods.SWP_NOSIZE | PInvoke.UnsafeNativeMethods.SWP_NOZORDER | PInvoke.UnsafeNativeMethods.SWP_NOACTIVATE);
                        }
                        // The header lays out its cells again for the new column order.
                        GridHeader.LayoutControls();
                        Invalidate();
                    }
                }
            }
        }


        #endregion Column Dragging

        #region Access_To_Controls

        /// <summary>
        /// Ignored while the control is hidden; VisibleChanged repeats the layout work when it is
        /// shown. Highlighting and any in-place edit are dropped before the header and the scroll
        /// ranges are refitted.
        /// </summary>
        private void ViewGrid_Resize(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            
            Control c = sender as Control;
            if (c == null)
            {
                return;
            }

            if (!c.Visible)
            {
                return;
            }

            UNHighlightControl();
            InplaceEditManager.Instance.Close(false);
            DoResize();
        }

        /// <summary>
        /// While the mouse is captured it drives the active drag; otherwise the hover test runs.
        /// Any highlight is removed on every move.
        /// </summary>
        private void ViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            Control c = sender as Control;
            if (c == null)
            {
                return;
            }

            if(!c.Visible)
            {
                return;
            }

            if (this.Capture)
            {
                MoveDragColumns();
            }
            else
            {
                SetCursor();
            }
            UNHighlightControl();
        }

        /// <summary>
        /// Also receives the header's MouseLeave; it reruns the hover test so that a cell left
        /// behind loses its hot-tracking.
        /// </summary>
        private void ViewGrid_MouseLeave(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            Control c = sender as Control;
            if (c == null)
            {
                return;
            }

            if (!c.Visible)
            {
                return;
            }

            SetCursor();
        }
        

        /// <summary>
        /// Scroll ranges and the header fit are refreshed when the control becomes visible, because
        /// the resize handler skips that work while the control is hidden.
        /// </summary>
        private void ViewGrid_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                DoResize();
            }
        }



        #endregion

        /// <summary>
        /// Context menus, their items and an image list, created by InitializeComponent and owned
        /// by components.
        /// </summary>
        private ContextMenuStrip m_buttonCellMenu;
        private ToolStripMenuItem m_buttonMenuItemKeyPresses;
        private ToolStripMenuItem m_buttonMenuItemMacro;
        private ToolStripMenuItem m_buttonMenuItemAdvanced;
        private IContainer components;
        private ContextMenuStrip m_shiftCommandMenu;
        private ToolStripMenuItem m_shiftMenuItemKeyPresses;
        private ToolStripMenuItem m_shiftMenuItemMacro;
        private ToolStripMenuItem m_shiftMenuItemAdvanced;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem m_buttonMenuItemFallBack;
        private ToolStripMenuItem m_buttonMenuItemDefaultBehaviour;
        private ToolStripMenuItem m_buttonMenuItemSuppress;
        private ImageList m_imagelist;

        //
        // designer object
        //
        #region Component_Designer_generated_code

        protected override void Dispose(bool disposing)
        {
            // The cell callback is unregistered on every Dispose call, whatever the value of
            // disposing, so the grid no longer receives cell callbacks.
            CellBase.ICellCallback.Unregister(ICellCallbackHandler);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: two context menus with their items, an image list, and the Hand cursor
        /// as the default until SetCursor sets another. MouseLeave, MouseMove and Resize are wired
        /// here; the constructor wires the other handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewGrid));
            this.m_buttonCellMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_buttonMenuItemKeyPresses = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemMacro = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_buttonMenuItemFallBack = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemDefaultBehaviour = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemSuppress = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftCommandMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_shiftMenuItemKeyPresses = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftMenuItemMacro = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftMenuItemAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.m_imagelist = new System.Windows.Forms.ImageList(this.components);
            this.m_buttonCellMenu.SuspendLayout();
            this.m_shiftCommandMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonCellMenu
            // 
            this.m_buttonCellMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_buttonMenuItemKeyPresses,
            this.m_buttonMenuItemMacro,
            this.m_buttonMenuItemAdvanced,
            this.toolStripMenuItem1,
            this.m_buttonMenuItemFallBack,
            this.m_buttonMenuItemDefaultBehaviour,
            this.m_buttonMenuItemSuppress});
            this.m_buttonCellMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.m_buttonCellMenu, "m_buttonCellMenu");
            // 
            // m_buttonMenuItemKeyPresses
            // 
            this.m_buttonMenuItemKeyPresses.Name = "m_buttonMenuItemKeyPresses";
            resources.ApplyResources(this.m_buttonMenuItemKeyPresses, "m_buttonMenuItemKeyPresses");
            // 
            // m_buttonMenuItemMacro
            // 
            this.m_buttonMenuItemMacro.Name = "m_buttonMenuItemMacro";
            resources.ApplyResources(this.m_buttonMenuItemMacro, "m_buttonMenuItemMacro");
            // 
            // m_buttonMenuItemAdvanced
            // 
            this.m_buttonMenuItemAdvanced.Name = "m_buttonMenuItemAdvanced";
            resources.ApplyResources(this.m_buttonMenuItemAdvanced, "m_buttonMenuItemAdvanced");
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // m_buttonMenuItemFallBack
            // 
            this.m_buttonMenuItemFallBack.Name = "m_buttonMenuItemFallBack";
            resources.ApplyResources(this.m_buttonMenuItemFallBack, "m_buttonMenuItemFallBack");
            // 
            // m_buttonMenuItemDefaultBehaviour
            // 
            this.m_buttonMenuItemDefaultBehaviour.Name = "m_buttonMenuItemDefaultBehaviour";
            resources.ApplyResources(this.m_buttonMenuItemDefaultBehaviour, "m_buttonMenuItemDefaultBehaviour");
            // 
            // m_buttonMenuItemSuppress
            // 
            this.m_buttonMenuItemSuppress.Name = "m_buttonMenuItemSuppress";
            resources.ApplyResources(this.m_buttonMenuItemSuppress, "m_buttonMenuItemSuppress");
            // 
            // m_shiftCommandMenu
            // 
            this.m_shiftCommandMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_shiftMenuItemKeyPresses,
            this.m_shiftMenuItemMacro,
            this.m_shiftMenuItemAdvanced});
            this.m_shiftCommandMenu.Name = "m_shiftCommandMenu";
            resources.ApplyResources(this.m_shiftCommandMenu, "m_shiftCommandMenu");
            // 
            // m_shiftMenuItemKeyPresses
            // 
            this.m_shiftMenuItemKeyPresses.Name = "m_shiftMenuItemKeyPresses";
            resources.ApplyResources(this.m_shiftMenuItemKeyPresses, "m_shiftMenuItemKeyPresses");
            // 
            // m_shiftMenuItemMacro
            // 
            this.m_shiftMenuItemMacro.Name = "m_shiftMenuItemMacro";
            resources.ApplyResources(this.m_shiftMenuItemMacro, "m_shiftMenuItemMacro");
            // 
            // m_shiftMenuItemAdvanced
            // 
            this.m_shiftMenuItemAdvanced.Name = "m_shiftMenuItemAdvanced";
            resources.ApplyResources(this.m_shiftMenuItemAdvanced, "m_shiftMenuItemAdvanced");
            // 
            // m_imagelist
            // 
            this.m_imagelist.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ViewGrid
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.DoubleBuffered = true;
            this.Name = "ViewGrid";
            this.MouseLeave += new System.EventHandler(this.ViewGrid_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViewGrid_MouseMove);
            this.Resize += new System.EventHandler(this.ViewGrid_Resize);
            this.m_buttonCellMenu.ResumeLayout(false);
            this.m_shiftCommandMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


        #region Highlighting

        /// <summary>
        /// Paints the selected cell highlighted at once, outside the normal paint cycle, when both
        /// the cell and its rectangle are set.
        /// </summary>
        public void HighlightControl()
        {
            if (this.SelectedCell != null && this.SelectedRectangle != Rectangle.Empty)
            {
                using (Graphics gr = this.CreateGraphics())
                {
                    this.SelectedCell.PaintHighlighted(gr, this.SelectedRectangle);
                }
            }
        }


        #endregion






        /// <summary>
        /// Only a highlighted selected cell is repainted. If the hovered cell belongs to the
        /// selection, clearing it in the current hover buffer makes the next SetCursor see a change
        /// from no cell to that cell, so the cell is hot-tracked again over the unhighlighted
        /// paint.
        /// </summary>
        public void UNHighlightControl()
        {
            if (this.SelectedCell != null && this.SelectedRectangle != Rectangle.Empty &&
                this.SelectedCell.Highlighted)
            {
                using (Graphics gr = this.CreateGraphics())
                {
                    this.SelectedCell.PaintUNHighlighted(gr, this.SelectedRectangle);
                }

                if (m_setcursorHitRecord.HitTestCellsCur != null && m_setcursorHitRecord.HitTestCellsCur.Cell != null &&
                    this.SelectedCell.ContainsHid(m_setcursorHitRecord.HitTestCellsCur.Cell.Hid))
                {
                    m_setcursorHitRecord.HitTestCellsCur.Cell = null;   // force redraw
                }

                SetCursor();
            }
        }

        /// <summary>
        /// Selects a cell with its rectangle and paints it highlighted; setting SelectedCell first
        /// unhighlights any previous selection.
        /// </summary>
        private void HighlightControl(ICell Cell, Rectangle Rect)
        {
            this.SelectedCell = Cell;
            this.SelectedRectangle = Rect;
            HighlightControl();
        }

        /// <summary>
        /// Writes a debug trace line with a ViewGrid prefix.
        /// </summary>
        private void PR(string Msg)
        {
            zalvazoDebug.WriteLine("ViewGrid: " + Msg);
        }
        

        /// <summary>
        /// The base handles the message first, and then wheel and dialog-code messages get extra
        /// handling. Each wheel message scrolls one row whatever the size of the delta: a positive
        /// high word scrolls up, and zero or a negative value scrolls down. The wheel is ignored
        /// while the control is hidden or an in-place edit is active.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch (m.Msg)
            {
                case WM_MOUSEWHEEL:                    
                    if (!this.Visible)
                        break;

                    if (NorvaDor.InplaceEditManager.Instance.Active)
                        break;

                    Int32 Low, High;
                    GetXY(m.WParam, out Low, out High);

                    if (High > 0)
                    {
                        ScrollEventArgs tmpargs = new ScrollEventArgs(
                            ScrollEventType.SmallDecrement, 0,
                                ScrollOrientation.VerticalScroll);
                        OnScroll(tmpargs);
                    }
                    else
                    {
                        ScrollEventArgs tmpargs = new ScrollEventArgs(
                            ScrollEventType.SmallIncrement, 0,
                                ScrollOrientation.VerticalScroll);
                        OnScroll(tmpargs);
                    }

                    break;

                case WM_GETDLGCODE:
                    // DLGC_WANTALLKEYS keeps arrow, page and navigation keys from being taken by
                    // dialog navigation, so ProcessCmdKey receives them. Mono never sends it, see
                    // IsInputKey.
                    m.Result = (IntPtr)DLGC_WANTALLKEYS;
                    break;
            }
        }
    }


}
