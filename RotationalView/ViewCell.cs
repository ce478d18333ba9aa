/*
 * Shows one cell of a profile's controller data for a chosen shift, as a standalone control.
 * InitData or NewProfileData stores the Profile and Controller and clears the shift.
 * CurrentShiftChanged then picks the first shift, rebuilds a one-column Grid for it, keeps the
 * column's first non-null cell, classifies it and sizes the control to it. The owner passes
 * painting and mouse input to PaintCell, MouseMoveInCell, MouseClickInCell and ShowRightClickMenu,
 * which share hit-test state in m_cellHitTest. Notifications raised by the grid are rebroadcast
 * through IProfileEvents, so InitEvents must run before they fire.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Zalvazo.Interfaces;
using Zalvazo.ViewData;
using Zalvazo.CustomArgs;
using BraveRia.Schema.SD;

namespace RotationalView
{
    class ViewCell : UserControl
    {
        /// <summary>
        /// NONE means no cell has been classified yet, or the chosen cell is none of the checked
        /// classes.
        /// </summary>
        public enum CellType
        {
            NONE,
            BUTTON,
            MOUSE,
            MINISTICK,
            AXIS,
            POV
        }

        /// <summary>
        /// Used as the id of the only column added to the grid.
        /// </summary>
        private uint m_cellHid;
        /// <summary>
        /// Created in the constructor and passed to every column, so cell changes come back to this
        /// control's handlers.
        /// </summary>
        private Notifications m_notifications;
        private IProfileEvents profileEvents;
        private CellType m_cellType = CellType.NONE;

        protected Notifications Notifications
        {
            get {return m_notifications;}
            set {m_notifications = value;}
        }


        Grid m_grid = new Grid();

        protected IProfileEvents ProfileEvents
        {
            get { return profileEvents; }
        }

        public Grid Grid
        {
            get { return m_grid;}
        }

        public CellType cellType
        {
            get { return m_cellType; }
        }

        private BraveRia.Schema.SD.Profile profile;
        private BraveRia.Schema.SD.Controller controller;

        protected BraveRia.Schema.SD.Profile Profile
        {
            get { return profile; }
            set { profile = value; }
        }

        protected BraveRia.Schema.SD.Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// The control starts hidden and has no cell until data and a shift are supplied.
        /// </summary>
        public ViewCell(uint cellHid)
        {
            InitializeComponent();

            m_cellHid = cellHid;
            Visible = false;

            m_notifications = new Notifications();
            m_notifications.DataChanged += ChangeHandler;
            m_notifications.NewShift += new Notifications.ShiftNotification(NewShift);
            m_notifications.DelShift += new Notifications.ShiftNotification(DelShift);

            SizeChanged += ViewCell_SizeChanged;
            LocationChanged += ViewCell_LocationChanged;

        }
        /// <summary>
        /// Keeps m_cellRect in step with Location, which is in parent coordinates. PaintCell and
        /// ShowRightClickMenu rely on this.
        /// </summary>
        private void ViewCell_LocationChanged(object sender, EventArgs e)
        {
            m_cellRect = new Rectangle(this.Location, this.Size);
        }
        private void ViewCell_SizeChanged(object sender, EventArgs e)
        {
            m_cellRect = new Rectangle(this.Location, this.Size);
        }
 
        /// <summary>
        /// The first non-null cell of the displayed column. PaintCell, MouseClickInCell and
        /// ShowRightClickMenu use it without a null check, so a shift must be displayed before they
        /// are called.
        /// </summary>
        private ICell m_cell;
        /// <summary>
        /// Replaced each time a column is added, which resets the hot token to a fresh object.
        /// </summary>
        private CellHitTest m_cellHitTest;
        private Rectangle m_cellRect;
        private UserControl m_parent;

        private BraveRia.Schema.SD.Shift sCurrentDisplayedShift = null;

        public UserControl parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public BraveRia.Schema.SD.Shift CurrentDisplayedShift
        {
            get
            {
                return sCurrentDisplayedShift;
            }

            set
            {
                // Ignoring the same reference also ends the recursion from CurrentShiftChanged
                // when the first shift cannot be used and the value stays null.
                if (object.ReferenceEquals(sCurrentDisplayedShift, value))
                    return;
                // Done before the assignment, so the close happens while the old shift is still
                // current.
                NorvaDor.InplaceEditManager.Instance.Close(true);
                sCurrentDisplayedShift = value;

                CurrentShiftChanged();
            }
        }

        /// <summary>
        /// With no shift, this picks the first child of the controller's ShiftList and assigns it
        /// through the property, which calls back here with a non-null shift to build the column.
        /// If the list is empty, or its first child's type name is NotSavedNode, nothing is
        /// displayed.
        /// </summary>
        private void CurrentShiftChanged()
        {
            // Default to the first shift in the list.
            if (sCurrentDisplayedShift == null)
            {
                BraveRia.Schema.SD.ShiftList shiftList =
                  Controller.FindChildRecursive(BraveRia.Schema.SD.ShiftList.StaticTag) as BraveRia.Schema.SD.ShiftList;
                if (shiftList != null)
                {
                    BraveRia.Base shift = null;

                    if (shiftList.NChildren > 0)
                    {
                        shift = shiftList.GetChild(0);
                    }

                    if (shift != null)
                    {
                        Type type = shift.GetType();

                        if (type.Name != "NotSavedNode")
                        {
                            CurrentDisplayedShift = shift as BraveRia.Schema.SD.Shift;
                        }
                    }
                }
            }
            else
            {
                // Only one column is ever shown, so earlier columns are dropped before the new one
                // is added.
                Grid.Columns.Clear();
                AddSingleCellColumn(m_cellHid, sCurrentDisplayedShift);
 

                Zalvazo.ViewData.HeaderCell header = Grid.Columns[0].Header as HeaderCell;
                if (header != null)
                {
                    header.AllowDelete = false;
                    header.ShowShiftName = false;
                }

                // Only the first non-null cell is used, because of the break at the end.
                foreach (ICell cell in Grid.Columns[0].OrderedCells)
                {
                    if (cell != null)
                    {
                        m_cell = cell;
                        CellAxis axis = m_cell as CellAxis;
                        CellButton button = m_cell as CellButton;
                        CellMiniStick ministick = m_cell as CellMiniStick;
                        CellMousePointer mouse = m_cell as CellMousePointer;
                        Hat hat = m_cell as Hat;

                        // The checks run in order and each match overwrites the last, so a later
                        // match wins. For example, a cell that is both a CellButton and a Hat ends
                        // as POV.
                        m_cellType = CellType.NONE;
                        if (axis != null)
                            m_cellType = CellType.AXIS;

                        if (button != null)
                            m_cellType = CellType.BUTTON;

                        if (ministick != null)
                            m_cellType = CellType.MINISTICK;

                        if (mouse != null)
                            m_cellType = CellType.MOUSE;

                        if (hat != null)
                        {
                            m_cellType = CellType.POV;
                        }
                        break;
                    }
                }

                if (m_cell != null)
                {
                    Height = m_cell.Height;
                    Width = Grid.Columns[0].Width;
                }
                // Called explicitly because setting the same Height and Width raises no event, and
                // the SizeChanged handler must still refresh m_cellRect.
                OnSizeChanged(new EventArgs());
                Invalidate(true);
            }
        }

        /// <summary>
        /// Does nothing without both Controller and Profile. Otherwise it looks up the control and
        /// shift lists under the controller and the command list under the profile, adds the
        /// column, then updates the grid.
        /// </summary>
        protected void AddSingleCellColumn(uint cellHid, BraveRia.Schema.SD.Shift newShift)
        {
            if (Controller == null || Profile == null)
                return;

            ControlList controlList =
                Controller.FindChildRecursive(ControlList.StaticTag) as ControlList;
            ShiftList shiftList =
                Controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
            BraveRia.Schema.SD.CommandList commandList =
                Profile.FindChildRecursive(BraveRia.Schema.SD.CommandList.StaticTag) as BraveRia.Schema.SD.CommandList;

            Grid.AddColumn(cellHid, newShift, Profile, commandList, controlList, shiftList, Notifications);

            m_cellHitTest = new CellHitTest();

            UpdateGrid(Profile, commandList, controlList, shiftList);
 
        }

        /// <summary>
        /// Clearing the shift first makes CurrentShiftChanged fall back to the first shift in the
        /// new data.
        /// </summary>
        protected void ProfileChanged()
        {
            sCurrentDisplayedShift = null;
            CurrentShiftChanged();
        }

        public void InitData(BraveRia.Schema.SD.Profile profile, BraveRia.Schema.SD.Controller controller)
        {
            this.Profile = profile;
            this.Controller = controller;
            ProfileChanged();
        }

        /// <summary>
        /// The protected NewShift, DelShift and ControlDataChanged overloads receive the broadcasts
        /// that the private overloads send, so grid notifications return here through the events.
        /// </summary>
        public void InitEvents(IProfileEvents events)
        {
            profileEvents = events;

            events.NewProfileData.Register(new Handler<NewProfileDataArgs>(NewProfileData));
            events.ShiftStateAdded.Register(new Handler<ShiftStateAddedArgs>(NewShift));
            events.ShiftStateDeleted.Register(new Handler<ShiftStateDeletedArgs>(DelShift));
            events.ControlDataChange.Register(new Handler<ControlDataChangeArgs>(ControlDataChanged));
            events.ShiftStateSelectionChange.Register(new Handler<ShiftStateSelectionChangeArgs>(ShifttStateSelectionChange));
        }

        public void NewProfileData(NewProfileDataArgs args)
        {
            Profile = args.Profile;
            Controller = args.Controller;

            ProfileChanged();
        }


        /// <summary>
        /// When the grid has a pending new-shift column, its header is pointed at the Shift held
        /// inside each NotSavedNode. If there are several, the last one found is kept. Cell enabled
        /// states are refreshed in every case.
        /// </summary>
        protected void UpdateGrid(
            BraveRia.Schema.SD.Profile profile,
            BraveRia.Schema.SD.CommandList commandList,
            BraveRia.Schema.SD.ControlList controlList,
            BraveRia.Schema.SD.ShiftList shiftList)
        {
            if ((m_grid != null) && (m_grid.NewShiftColumn != null))
            {
                foreach (BraveRia.Base child in shiftList)
                {
                    BraveRia.NotSavedNode notSavedNode = child as BraveRia.NotSavedNode;
                    if (notSavedNode != null)
                    {
                        BraveRia.Schema.SD.Shift shift = notSavedNode.FindChild(BraveRia.Schema.SD.Shift.StaticTag) as BraveRia.Schema.SD.Shift;

                        if (shift != null)
                        {
                            // Update the new column to reference the shift we just added
                            m_grid.NewShiftColumn.Header.SetReferences(
                                profile,
                                controlList,
                                commandList,
                                shiftList,
                                shift,
                                null,
                                null,
                                Notifications);
                        }
                    }
                } // foreach
            }

            SetCellEnabledStates();
        }

        /// <summary>
        /// Draws in m_cellRect, in parent coordinates, with hot tracking taken from the token of
        /// the last hit test.
        /// </summary>
        public void PaintCell(Graphics graphics)
        {
            m_cell.Paint(graphics, m_cellRect);
            m_cell.HotTrack(graphics, m_cellRect, m_cellHitTest.token, true);
        }

        /// <summary>
        /// Returns true only when the cursor hits the cell and the hot token changed, meaning the
        /// caller should repaint. For example, a saved token of 2 that stays 2 gives false. A miss
        /// also returns false, even when the cursor has just left a hot part.
        /// </summary>
        public bool MouseMoveInCell(Point Location)
        {
            if (m_cell == null)
                return false;

            m_cellHitTest.CursorPosition = Location;

            int savedToken = m_cellHitTest.token;
            bool isHit = m_cell.HitTest(new Rectangle(this.Location, Size), m_cellHitTest);
            if (isHit)
            {
                Cursor.Current = m_cellHitTest.cursorType;
                return (savedToken != m_cellHitTest.token); // do not repaint if hit in already hot cell
            }

            return false;
        }

        /// <summary>
        /// Uses the position, rectangle and token stored by the last MouseMoveInCell, so a move
        /// must come before a click.
        /// </summary>
        public void MouseClickInCell(MouseEventArgs mouseArgs)
        {
            m_cell.Clicked(m_cellHitTest.CursorPosition.X, m_cellHitTest.CursorPosition.Y,
                m_cellHitTest.cellRectangle, m_cellHitTest.cellRectangle, m_parent, mouseArgs, m_cellHitTest.token);
        }

        public void ShowRightClickMenu(MouseEventArgs mouseArgs)
        {
            // Rebuilt as a right-button event whatever button was pressed. It passes m_cellRect
            // and token 1 instead of the stored hit-test values.
            mouseArgs = new MouseEventArgs(MouseButtons.Right, mouseArgs.Clicks,
                mouseArgs.X, mouseArgs.Y, mouseArgs.Delta);
            m_cell.Clicked(mouseArgs.X, mouseArgs.Y,
                m_cellRect, m_cellRect, m_parent, mouseArgs, 1);
        }

        protected override void  OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // The control is created hidden, so it is repainted when first shown.
            if (Visible) Invalidate();
        }

        /// <summary>
        /// Updates the shift list's button list first, then calls MarkAsShiftButton on every cell,
        /// row by row across all columns. The row count comes from the first column, so every
        /// column must have at least that many cells.
        /// </summary>
        private void SetCellEnabledStates()
        {
            if (Controller != null && m_grid != null)
            {
                ShiftList shiftList =
                    Controller.FindChildRecursive(ShiftList.StaticTag) as ShiftList;

                if (shiftList != null)
                {
                    shiftList.UpdateShiftButtonList();

                    if (m_grid.Columns.Count > 0)
                    {
                        for (int i = 0, cCells = m_grid.Columns[0].CellCount; i < cCells; i++)
                        {
                            foreach (Column column in m_grid.Columns)
                            {
                                column.Cells[i].MarkAsShiftButton();
                            }
                        }
                    }
                }
            }
        }   


        /// <summary>
        /// Hooked to the grid's Notifications. It forwards the new shift to every listener of
        /// ShiftStateAdded.
        /// </summary>
        private void NewShift(BraveRia.Schema.SD.Shift shift)
        {
            ProfileEvents.ShiftStateAdded.Broadcast(new ShiftStateAddedArgs(shift));
        }

        /// <summary>
        /// Rebuilds the display for the current shift, or picks the first shift when none is shown.
        /// </summary>
        protected void NewShift(ShiftStateAddedArgs args)
        {
            CurrentShiftChanged();
        }

        private void DelShift(BraveRia.Schema.SD.Shift shift)
        {
            ProfileEvents.ShiftStateDeleted.Broadcast(new ShiftStateDeletedArgs(shift.Guid));
        }
        /// <summary>
        /// Removes the first column whose header shift has the deleted Guid. Each HeaderCell must
        /// have a non-null Shift.
        /// </summary>
        protected void DelShift(ShiftStateDeletedArgs args)
        {
            Guid stateToDelete = args.ShiftState;

            Column foundColumn = null;

            foreach (Column column in m_grid.Columns)
            {
                HeaderCell header = column.Header as HeaderCell;
                if ((header != null) && (stateToDelete == header.Shift.Guid))
                {
                    foundColumn = column;
                    break;
                }
            }

            if (foundColumn != null)
            {
                m_grid.Columns.Remove(foundColumn);
            }
            // Changing the shift may have changed the number of columns displayed.
            // Do a resize to ensure they will all fit.
            OnResize(null);
            // Make sure we repaint. A shift delete may have forced our currently
            // displayed shift state to change.
            Invalidate(true);
        }
 

        /// <summary>
        /// The property setter ignores a selection of the shift that is already shown.
        /// </summary>
        private void ShifttStateSelectionChange(ShiftStateSelectionChangeArgs args)
        {
            CurrentDisplayedShift = args.ShiftState;
        }
   
        /// <summary>
        /// Turns a grid DataChanged notification into a ControlDataChange broadcast, which
        /// ControlDataChanged receives.
        /// </summary>
        private void ChangeHandler(object obj)
        {
            ProfileEvents.ControlDataChange.Broadcast(new ControlDataChangeArgs(obj));
        }


        protected void ControlDataChanged(ControlDataChangeArgs args)
        {
            args.ToString();

            SetCellEnabledStates();

            Invalidate(true);
        }

        /// <summary>
        /// Reverses InitEvents, so ProfileEvents must already be set.
        /// </summary>
        public void Close()
        {
            ProfileEvents.NewProfileData.Unregister(new Handler<NewProfileDataArgs>(NewProfileData));
            ProfileEvents.ShiftStateAdded.Unregister(new Handler<ShiftStateAddedArgs>(NewShift));
            ProfileEvents.ShiftStateDeleted.Unregister(new Handler<ShiftStateDeletedArgs>(DelShift));
            ProfileEvents.ControlDataChange.Unregister(new Handler<ControlDataChangeArgs>(ControlDataChanged));
            ProfileEvents.ShiftStateSelectionChange.Unregister(new Handler<ShiftStateSelectionChangeArgs>(ShifttStateSelectionChange));
        }


        /// <summary>
        /// The designer size is replaced by the cell's size once a shift is displayed.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DataView
            // 
            this.Name = "DataView";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }
        private static void PR(string Msg)
        {
        }
    }

}
