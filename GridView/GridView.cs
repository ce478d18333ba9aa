/*
 * Shows profile data as a grid of columns and keeps it in step with profile events. InitEvents
 * stores the event source and registers handlers for new profile data, added or deleted shift
 * states and control data changes, and Close unregisters those same handlers. InitData and
 * NewProfileData both set Profile and Controller and then call ProfileChanged, which rebuilds the
 * columns. Close reads ProfileEvents, so it relies on InitEvents having run first.
 */
using System;
using System.Drawing;
using System.Reflection;

using Zalvazo.Interfaces;
using Zalvazo.CustomArgs;
using Zalvazo.ViewData;

using BraveRia.Schema.SD;

using Pr0fileEditorForms;

namespace GridView
{
    class GridView : ViewGrid
    {
        private Icon iNewIcon = null;

        private string sName = "Grid View";

        public GridView() : base()
        {
            // Uses the localized name when one exists and keeps "Grid View" when Localize.GridView
            // is null.
            sName = Localize.GridView != null ? Localize.GridView : "Grid View";

            this.AddNewShiftColumn();

            ColumnDraggingEnabled = true;

            this.VisibleChanged += new EventHandler(GridView_VisibleChanged);
        }

        /// <summary>
        /// Returns early while no event source is set, since it is set only by InitEvents, so
        /// showing the grid before then broadcasts nothing. It also broadcasts only when the grid
        /// becomes visible, not when it is hidden.
        /// </summary>
        void GridView_VisibleChanged(object sender, EventArgs e)
        {
            if (ProfileEvents == null)
                return;

            if (this.Visible)
            {
                ProfileEvents.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(true));
            }
        }

        public void Initialize(IGetStreamData resources)
        {
        }

        public void Close()
        {
            ProfileEvents.NewProfileData.Unregister(NewProfileData);

            ProfileEvents.ShiftStateAdded.Unregister(NewShift);
            ProfileEvents.ShiftStateDeleted.Unregister(DelShift);

            ProfileEvents.ControlDataChange.Unregister(ControlDataChanged);

            PR(this.ViewName + ": Closed");
        }

        public void InitData(Profile profile,  Controller controller)
        {
            Profile = profile;
            Controller = controller;

            ProfileChanged();
        }

        protected override void ProfileChanged()
        {
            // The base step runs before LoadColumns, and LoadColumns reads the current Profile and
            // Controller, so callers assign both before calling this.
            base.ProfileChanged();

            LoadColumns(Profile, Controller);
        }

        public void InitEvents(IProfileEvents events)
        {
            ProfileEvents = events;

            events.NewProfileData.Register(NewProfileData);

            PR("GridView: Init events");

            events.ShiftStateAdded.Register(NewShift);
            events.ShiftStateDeleted.Register(DelShift);

            events.ControlDataChange.Register(ControlDataChanged);
        }

        public Icon ViewIcon
        {
            get
            {
                // An icon assigned through the setter takes priority over the embedded one.
                if (iNewIcon != null)
                {
                    return iNewIcon;
                }

                // The resource icon is not cached, so every get builds a new Icon from the
                // "GridView.View.ico" manifest stream.
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                return new Icon(myAssembly.GetManifestResourceStream("GridView.View.ico"));
            }

            set
            {
                iNewIcon = value;
            }
        }

        public string ViewName
        {
            get
            {
                return sName;
            }

            set
            {
                PR("<" + sName + "> now known as <" + value + ">");
                sName = value;
            }
        }

        /// <summary>
        /// Registered in InitEvents, this handler swaps in the profile and controller from the
        /// event args and reloads the columns by the same path as InitData.
        /// </summary>
        public void NewProfileData(NewProfileDataArgs args)
        {
            Profile = args.Profile;
            Controller = args.Controller;

            PR("GridView: Calling Profile changed in Grid view");

            ProfileChanged();
        }

        private static void PR(string Msg)
        {
        }
    }
}
