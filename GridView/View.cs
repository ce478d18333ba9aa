/*
 * Hosts one grid inside a control that fills its parent, and serves as the view object the host
 * program works with. Name, icon, initialization, event wiring, data loading and Close are all
 * forwarded to the inner grid. Invalidate, Size, Visible and Id act on this outer control through
 * its base class. Callers therefore follow the grid's own order: InitEvents before Close.
 */
using System.Drawing;
using System.Windows.Forms;

using Zalvazo.Interfaces;
using Zalvazo.CustomArgs;

using BraveRia.Schema.SD;

using TorvavoProfileCommon;
using Zalvazo.ViewData;

namespace GridView
{
    class View : ViewBase, IDeviceView, IProfileView
    {
        /// <summary>
        /// The only child control; it is created in the constructor, and every forwarded call goes
        /// to it.
        /// </summary>
        GridView m_gridView;

	    public string ViewName
	    {
		    get
		    {
			    return m_gridView.ViewName;
		    }

		    set
		    {
			    m_gridView.ViewName = value;
		    }
	    }

        public Icon ViewIcon
        {
            get
            {
                return m_gridView.ViewIcon;
            }

            set
            {
                m_gridView.ViewIcon = value;
            }
        }

        public View() : base()
        {
            this.m_gridView = new GridView();

            // Both controls dock to Fill, so the wrapper fills its host and the grid fills the
            // wrapper, and resizing through IProfileView.Size carries down to the grid.
            this.Dock = DockStyle.Fill;
            this.m_gridView.Dock = DockStyle.Fill;

            this.Controls.Add(this.m_gridView);
        }

        public void Initialize(IGetStreamData resources)
        {
            this.m_gridView.Initialize(resources);
        }

        public void InitEvents(IProfileEvents events)
        {
            this.m_gridView.InitEvents(events);
        }

        public void InitData(Profile profile, Controller controller)
        {
            this.m_gridView.InitData(profile, controller);
        }

        public void Close()
        {
            this.m_gridView.Close();
        }

        #region IDeviceView Members
        /// <summary>
        /// Inside an explicit interface member, this.SetId cannot resolve to the interface method
        /// itself, so the call reaches the inherited SetId and does not recurse.
        /// </summary>
        void IDeviceView.SetId(string id)
        {
            this.SetId(id);
        }
        #endregion IDeviceView Members

        #region IProfileView Members
        /// <summary>
        /// These interface members use base so that invalidating, resizing or showing acts on the
        /// wrapper; the docked grid follows the wrapper's size and visibility.
        /// </summary>
        void IProfileView.Invalidate()
        {
            base.Invalidate();
        }

        Size IProfileView.Size
        {
            get
            {
                return base.Size;
            }

            set
            {
                base.Size = value;
            }
        }

        bool  IProfileView.Visible
        {
            get
            {
                return base.Visible;
            }

            set
            {
                base.Visible = value;
            }
        }

        /// <summary>
        /// Through the interface, Id is read-only, with no setter exposed.
        /// </summary>
        string IProfileView.Id
        {
            get
            {
                return base.Id;
            }
        }
    #endregion IProfileView Members
}
}
