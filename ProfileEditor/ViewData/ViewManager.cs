using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using BraveRia.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;

namespace ViewData
{
	/// <summary>
	/// Hosts the views of the current seed: on a seed change it asks the seed's plug-in for its
	/// views, docks them in the container and shows one; the Views button and the views' own
	/// change-view buttons switch between them.
	/// </summary>
	public class ViewManager
	{
		private const string RegistryKeyName = "Software\\Zalvazo\\ProfileEditor\\Views";

		private readonly Control m_owner;
		private readonly ToolStripContainer m_container;
		private readonly ToolStripSplitButton m_viewsButton;
		private IProfileEvents m_events;
		private readonly List<IProfileView> m_views = new List<IProfileView>();
		private IProfileView m_current;
		private Seed m_seed;
		private Profile m_profile;
		private Controller m_controller;

		public ViewManager(Control owner, ToolStripContainer container, ToolStrip toolStrip)
		{
			m_owner = owner;
			m_container = container;
			// Item 4 is the Views split button.
			m_viewsButton = (ToolStripSplitButton)toolStrip.Items[4];
		}

		/// <summary>
		/// True while the Views button is on the toolbar (the seed has more than one view).
		/// </summary>
		public bool ViewsOnTheToolbar
		{
			get { return m_views.Count > 1; }
		}

		public void RegisterEvents(IProfileEvents events)
		{
			m_events = events;
			events.NewProfileData.Register(delegate (NewProfileDataArgs args) { m_profile = args.Profile; m_controller = args.Controller; });
			events.SeedChanged.Register(delegate (SeedChangedArgs args) { SeedChanged(args, false); });
			events.Command_ViewPressed.Register(delegate (NoArgs args) { ShowNextView(); });
			events.SetViewById.Register(delegate (SetViewByIdArgs args) { ShowView(m_views.Find(v => v.Id == args.Id)); });
		}

		public void InitData(Controller controller, Profile profile)
		{
			m_controller = controller;
			m_profile = profile;
			if (m_controller == null || m_profile == null) return;
			foreach (IProfileView view in m_views)
			{
				view.InitData(m_profile, m_controller);
			}
		}

		/// <summary>
		/// Replaces the views by those of the new seed. The same seed keeps its views unless
		/// force is set (e.g. after a language change).
		/// </summary>
		public void SeedChanged(SeedChangedArgs args, bool force)
		{
			Seed seed = args == null ? null : args.Seed;
			if (seed == m_seed && !force) return;
			SaveViewsStatus();
			CloseViews();
			m_seed = seed;
			if (seed == null) return;
			foreach (IProfileView view in LoadViews(seed))
			{
				Control control = view as Control;
				if (control == null) continue;
				m_views.Add(view);
				IDeviceView deviceView = view as IDeviceView;
				if (deviceView != null)
				{
					deviceView.SetId(view.GetType().Assembly.GetName().Name);
				}
				view.InitEvents(m_events);
				if (m_profile != null && m_controller != null)
				{
					view.InitData(m_profile, m_controller);
				}
				view.Visible = false;
				control.Dock = DockStyle.Fill;
				m_container.ContentPanel.Controls.Add(control);
				ToolStripMenuItem item = new ToolStripMenuItem(view.ViewName, view.ViewIcon == null ? null : view.ViewIcon.ToBitmap());
				item.Tag = view;
				item.Click += delegate (object sender, EventArgs e) { ShowView((IProfileView)((ToolStripItem)sender).Tag); };
				m_viewsButton.DropDownItems.Add(item);
			}
			m_viewsButton.Visible = ViewsOnTheToolbar;
			if (m_events != null)
			{
				m_events.ViewButtonActivatedChanged.Broadcast(new ViewButtonActivatedChanged(ViewsOnTheToolbar));
				// The new views learn whether Profile and Test may be used now, not only at the next change.
				m_events.ProfileButtonActivatedChanged.Broadcast(new ProfileButtonActivatedChanged(Seeds.Instance.CurSeedPluggedIn));
			}
			string lastId = null;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
			{
				if (key != null) lastId = key.GetValue(seed.Guid.ToString()) as string;
			}
			ShowView(m_views.Find(v => v.Id == lastId) ?? (m_views.Count > 0 ? m_views[0] : null));
		}

		/// <summary>
		/// Remembers the shown view of the current seed for the next start.
		/// </summary>
		public void SaveViewsStatus()
		{
			if (m_seed == null || m_current == null) return;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
			{
				key.SetValue(m_seed.Guid.ToString(), m_current.Id);
			}
		}

		/// <summary>
		/// The plug-in's views; none when the plug-in is missing or fails.
		/// </summary>
		private static List<IProfileView> LoadViews(Seed seed)
		{
			List<IProfileView> views = new List<IProfileView>();
			try
			{
				string folder = Path.GetDirectoryName(typeof(ViewManager).Assembly.Location);
				Assembly plugin = Assembly.LoadFrom(Path.Combine(folder, seed.Plugin));
				Type deviceType = null;
				foreach (Type type in plugin.GetTypes())
				{
					if (type.IsClass && typeof(IProfileDevice).IsAssignableFrom(type) && (deviceType == null || type.Name == "Controller"))
					{
						deviceType = type;
					}
				}
				if (deviceType != null)
				{
					IProfileDevice device = (IProfileDevice)Activator.CreateInstance(deviceType);
					ReadOnlyCollection<IProfileView> found = device.Views(seed.Guid.ToString());
					if (found != null) views.AddRange(found);
				}
			}
			catch (Exception e)
			{
				new Zalvazo.OutputWindow.DebugOutput().WriteLine("ViewManager: " + seed.Plugin + ": " + e.Message);
			}
			return views;
		}

		private void ShowNextView()
		{
			if (m_views.Count == 0) return;
			ShowView(m_views[(m_views.IndexOf(m_current) + 1) % m_views.Count]);
		}

		private void ShowView(IProfileView view)
		{
			if (view == null) return;
			foreach (IProfileView other in m_views)
			{
				if (other != view) other.Visible = false;
			}
			view.Visible = true;
			m_current = view;
			foreach (ToolStripItem item in m_viewsButton.DropDownItems)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem != null) menuItem.Checked = menuItem.Tag == view;
			}
			m_owner.Invalidate(true);
		}

		private void CloseViews()
		{
			foreach (IProfileView view in m_views)
			{
				m_container.ContentPanel.Controls.Remove((Control)view);
				view.Close();
			}
			m_views.Clear();
			m_current = null;
			m_viewsButton.DropDownItems.Clear();
			m_viewsButton.Visible = false;
		}
	}
}
