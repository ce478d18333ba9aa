/*
 * Puts a grid view into the profile editor. GridViewPlus fills its parent with an inner View and
 * passes its properties and setup calls straight to it, while its explicit interface members go to
 * the ViewBase base. View is expected to get InitEvents before Close, because InitEvents stores
 * ProfileEvents and registers six handlers, and Close unregisters the same six through that stored
 * object. A new profile, from InitData or the NewProfileData event, reloads the columns. A later
 * control value change fills and highlights a cell in the column that the last shift state
 * selection chose.
 */
using Zalvazo.CustomArgs;
using Zalvazo.Hid;
using Zalvazo.Interfaces;
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Zalvazo.ViewData;
using BraveRia.Schema.SD;
using TorvavoProfileCommon;
using Pr0fileEditorForms;

namespace GridPlusView
{
    internal class GridViewPlus : ViewBase, IDeviceView, IProfileView
    {
        /// <summary>
        /// All public members of this wrapper forward to this inner view, which is created once in
        /// the constructor.
        /// </summary>
        View m_gridView;

        public string ViewName
        {
            get { return m_gridView.ViewName; }
            set { m_gridView.ViewName = value; }
        }

        public Icon ViewIcon
        {
            get { return m_gridView.ViewIcon; }
            set { m_gridView.ViewIcon = value; }
        }


        public GridViewPlus()
        {
            this.Dock = DockStyle.Fill;
            // The wrapper and the inner view both use DockStyle.Fill, so the grid takes up the
            // wrapper's whole client area.
            m_gridView = new View() { Dock = DockStyle.Fill };
            this.Controls.Add(m_gridView);
        }


        public void Initialize(IGetStreamData resources)
        {
            m_gridView.Initialize(resources);
        }

        public void InitEvents(IProfileEvents events)
        {
            m_gridView.InitEvents(events);
        }

        public void InitData(Profile profile, Controller controller)
        {
            m_gridView.InitData(profile, controller);
        }
        public void Close()
        {
            m_gridView.Close();
        }

        /// <summary>
        /// The explicit interface members use the ViewBase base of the wrapper, not the inner view,
        /// so Id, Size and Visible describe the outer control.
        /// </summary>
        void IDeviceView.SetId(string a)
        {
            base.SetId(a);
        }
        void IProfileView.Invalidate()
        {
            base.Invalidate();
        }

        Size IProfileView.Size
        {
            get { return base.Size; }
            set { base.Size = value; }
        }

        bool IProfileView.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }
        string IProfileView.Id
        {
            get { return base.Id; }
        }
    }

    // View Class
    internal class View : ViewGrid
    {

        // Members
        private string sName = "Grid View";
        private Icon iNewIcon;
        private int iCurrentColumnIndex;

        // Constructor
        public View()
        {
            // Falls back to the built-in name when no localized text is set.
            sName = Pr0fileEditorForms.Localize.GridPlusView != null ? Pr0fileEditorForms.Localize.GridPlusView : "Grid View";
            PR(ViewName + " created");
            AddNewShiftColumn();
            ColumnDraggingEnabled = true;
            // Lets the view ask for the tool strip whenever it becomes visible.
            this.VisibleChanged += View_VisibleChanged;
        }

        // Public Methods
        public void Initialize(IGetStreamData resources)
        {}

        public void Close()
        {
            // Relies on ProfileEvents having been set by InitEvents.
            ProfileEvents.NewProfileData.Unregister(NewProfileData);
            ProfileEvents.ControlDataChange.Unregister(ControlDataChanged);
            ProfileEvents.ShiftStateAdded.Unregister(NewShift);
            ProfileEvents.ShiftStateDeleted.Unregister(DelShift);
            ProfileEvents.ShiftStateSelectionChange.Unregister(ShiftstateSelectionChange);
            ProfileEvents.ControlValueChanged.Unregister(ControlValueChanged);
            PR(ViewName + ": Closed");
        }

        public void InitData(Profile profile, Controller controller)
        {
            // Does the same as the NewProfileData event handler, so the first load and later loads
            // rebuild the grid the same way.
            Profile = profile;
            Controller = controller;
            ProfileChanged();
        }

        public void InitEvents(IProfileEvents events)
        {
            // Stored before registering, so Close and View_VisibleChanged can reach it afterwards.
            ProfileEvents = events;
            events.NewProfileData.Register(NewProfileData);
            PR("GridPlusView: Init events");
            events.ControlDataChange.Register(ControlDataChanged);
            events.ShiftStateAdded.Register(NewShift);
            events.ShiftStateDeleted.Register(DelShift);
            events.ShiftStateSelectionChange.Register(ShiftstateSelectionChange);
            events.ControlValueChanged.Register(ControlValueChanged);
        }

        void View_VisibleChanged(object sender, EventArgs e)
        {
            // Until InitEvents has run there is nothing to broadcast on, so the event is ignored.
            // Hiding the view broadcasts nothing.
            if (ProfileEvents == null)
            {
                return;
            }
            if (Visible)
            {
                ProfileEvents.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(true));
            }
        }
        public Icon ViewIcon
        {
            get {
                // An assigned icon takes priority. Otherwise a new Icon is built from the embedded
                // resource on every read.
                if (iNewIcon != null)
                {
                    return iNewIcon;
                }
                Assembly ThisAssemb = Assembly.GetExecutingAssembly();
                return new Icon(ThisAssemb.GetManifestResourceStream("GridPlusView.View.ico"));
            }
            set
            {
                iNewIcon = value;
            }
        }
        public string ViewName
        {
            get { return sName; }
            // Logs the rename through PR, which does nothing.
            set { PR("<" + sName + "> now known as <" + value + ">"); sName = value; }
        }

        public void NewProfileData(NewProfileDataArgs args)
        {
            Profile = args.Profile;
            Controller = args.Controller;
            ProfileChanged();
        }

        protected override void ProfileChanged()
        {
            PR("ProfileChanged called");
            // Base handling runs first, then the columns are rebuilt for the new profile and
            // controller.
            base.ProfileChanged();
            LoadColumns(Profile, Controller);
        }

        private void ControlValueChanged(HidControlEventArgs args)
        {
            // Updates are skipped while the view is hidden, when args is null, or when no sender
            // is given.
            if (!Visible)
            {
                return;
            }
            if (args == null)
            {
                return;
            }
            if (args.Sender != null)
            {
                // Writes to the column chosen by the last shift selection, or to column 0 if no
                // shift has been selected yet.
                SetCellControl(args.Id, args.Sender, iCurrentColumnIndex);
                SelectControl(args.Id, iCurrentColumnIndex);
                HighlightControl();
            }
        }

        private void ShiftstateSelectionChange(ShiftStateSelectionChangeArgs args)
        {
            if (!Visible)
            {
                return;
            }
            // Clears the selection, then takes the first column whose shift state matches. For
            // example, with shift states A, B, C and B selected, the index becomes 1. If no column
            // matches, the index stays as it was.
            SelectedCell = null;
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                if (Grid.Columns[i].ShiftState == args.ShiftState)
                {
                         iCurrentColumnIndex = i;
                    return;
                }
            }
        }

        // Private Methods
        private static void PR(string Msg)
        {
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit dispose and when it exists.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
