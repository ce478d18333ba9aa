namespace CyborgKeyboard
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.Drawing;
	using Zalvazo.Interfaces;
	using Zalvazo.Views;

	/// <summary>
	/// This Class is the core class to allow a mod/device to supports AdvProfEdit.
	/// This class must be instanced by AdvProfEdit.
	/// AdvProfEdit will call Views() to allow the mod/device to load
	/// at least one IProfileView(s) (aka profile window)
	/// </summary>
	public class Controller : IProfileDevice
	{
        private const string defaultSkinID = "_18d74164_8b1d_4ddd_b9ce_28239d1c8dc9";
		private const string Namespace = "CyborgKeyboard";

		#region IProfileDevice Members
		[System.CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			// With no skin id given, the default skin is used.
			return this.Views(defaultSkinID);
		}

        [System.CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(String skinId)
		{
            List<IProfileView> allProfileViews = new List<IProfileView>();
            // The read-only wrapper is a live view over allProfileViews, so panes added below
            // appear in the returned collection without copying.
            ReadOnlyCollection<IProfileView> result = new ReadOnlyCollection<IProfileView>(allProfileViews);
            String resourcePrefix;
            if (String.IsNullOrEmpty(skinId)) 
            {
                resourcePrefix = Namespace + "." + defaultSkinID;
            }
            else
            {
                // Resource names cannot hold hyphens, so a GUID-style skin id has them turned into
                // underscores and gets a leading underscore to match the embedded resource prefix.
                resourcePrefix = Namespace + "._" + skinId.Replace('-', '_');
            }
            ViewInterface viewInterface = new ViewInterface(System.Reflection.Assembly.GetExecutingAssembly(), resourcePrefix);
            // An unknown skin id falls back to the default skin's resources rather than returning
            // no panes.
            if (!viewInterface.IsValidResource)
            {
                resourcePrefix = Namespace + "." + defaultSkinID;
            }           

            // Everytime we are called, build a new pair of views.
            {
                allProfileViews.Clear();

                IProfileView profileView;

                // Create a single BMP and initialize it
                // This example loads a BMP from a resource
                profileView = ViewHelpers.GetInitializedView("BmpView.dll", resourcePrefix, null, resourcePrefix + ".cyborg_keyboard.ico");
                // A pane that fails to load is skipped, so the result may hold one pane or none.
                if (profileView != null)
                {
                    // Set the background color to something that works well with the buttons being displayed
                    profileView.BackColor = Color.Black;
                    allProfileViews.Add(profileView);
                }

                // Create GridPlusView pane and initialize it.
                profileView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
                if (profileView != null)
                {
                    allProfileViews.Add(profileView);
                }
            }

			return result;
		}
		#endregion
	}
}
