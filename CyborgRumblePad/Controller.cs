/*
 * Builds the views a profile device shows: a bitmap view from embedded resources for a requested
 * skin, falling back to the default skin, then a grid view.
 */
namespace CyborgRumblePad
{
	public class Controller : Zalvazo.Interfaces.IProfileDevice
	{
		[System.CLSCompliant(false)]
		public System.Collections.ObjectModel.ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views()
		{
			return Views(defaultSkinID);
		}

		[System.CLSCompliant(false)]
		public System.Collections.ObjectModel.ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views(string skinID)
		{
			System.Collections.Generic.List<Zalvazo.Interfaces.IProfileView> views = new System.Collections.Generic.List<Zalvazo.Interfaces.IProfileView>();
			// The wrapper reads through to the list, so views added below still appear in the
			// returned collection.
			System.Collections.ObjectModel.ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> roviews = new System.Collections.ObjectModel.ReadOnlyCollection<Zalvazo.Interfaces.IProfileView>(views);

			string resourceName;
			if (null == skinID || string.Empty == skinID)
			{
				resourceName = Namespace + '.' + defaultSkinID;
			}
			else
			{
				// Example: skin "a-b" gives the resource prefix CyborgRumblePad._a_b.
				resourceName = Namespace + '.' + '_' + skinID.Replace('-', '_');
			}

			// If the resources for the requested skin cannot be found this defaults the skin to the one of this device
			Zalvazo.Interfaces.ViewInterface vi = new Zalvazo.Interfaces.ViewInterface(System.Reflection.Assembly.GetExecutingAssembly(), resourceName);
			// An unknown skin falls back to the default skin instead of failing.
			if (!vi.IsValidResource)
			{
				resourceName = Namespace + '.' + defaultSkinID;
			}

			views.Clear();

			Zalvazo.Interfaces.IProfileView view = Zalvazo.Views.ViewHelpers.GetInitializedView(
				"BmpView.dll",
				resourceName,
				null,
				resourceName + ".cypad.ico");
			// Views that fail to load come back null and are left out, so the result may hold
			// zero, one or two views.
			if (view != null)
			{
				view.BackColor = System.Drawing.Color.Black;
				views.Add(view);
			}

			view = Zalvazo.Views.ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
			if (view != null)
			{
				views.Add(view);
			}

			return roviews;
		}
		private const string defaultSkinID = "_efd31026_2d58_477d_9bc0_136c46f8c4d1";
		private const string Namespace = "CyborgRumblePad";
	}
}
