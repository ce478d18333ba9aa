namespace PS3_PC_Pads
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using Zalvazo.Views;
	using Zalvazo.Interfaces;

	/// <summary>
	/// PS3 PC Pads Device Controller
	/// </summary>
	public class Controller : IProfileDevice
	{
		#region Definitions

		/// <summary>
		/// The skin ID is stored in resource-namespace form, with a leading underscore and
		/// underscores in place of hyphens, so it is appended directly without conversion.
		/// </summary>
		private const string defaultSkinID = "_a14f7a98_e8c4_42e9_9a94_8a21eff2aaf1";
		private const string Namespace = "PS3_PC_Pads";

		#endregion

		#region Public Methods

		/// <summary>
		/// This gets all available views associated with this controller
		/// "use default skin"
		/// </summary>
		/// <returns>A collection of profiler compatible views, matching the available contents</returns>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views(defaultSkinID);
		}

		/// <summary>
		/// This provides all available views associated with this controller
		/// using the skin specified (or the default skin if blank)
		/// </summary>
		/// <param name="skinID">The specific skin to use (or default if string empty or null)</param>
		/// <returns>A collection of profiler compatible views, matching the available contents</returns>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinID)
		{
			List<IProfileView> allViews = new List<IProfileView>();
			// The read-only wrapper is a live view over allViews, so views added below still
			// appear in the returned collection; callers cannot add to it.
			ReadOnlyCollection<IProfileView> availableViews = new ReadOnlyCollection<IProfileView>(allViews);

			string selectedResourceNamespace;

			//Empty or no skin set? use default
			if (skinID == String.Empty || skinID == null)
				selectedResourceNamespace = Namespace + "." + defaultSkinID;
			else
				selectedResourceNamespace = Namespace + "." + "_" + skinID.Replace('-', '_');

			// Probes the chosen namespace only to test whether its resources exist; a skin ID with
			// no embedded resources falls back to the default skin.
			ViewInterface viewInterface = new ViewInterface(System.Reflection.Assembly.GetExecutingAssembly(), selectedResourceNamespace);

			//Check to see if they selected something that doesn't exist
			if (!viewInterface.IsValidResource)
				selectedResourceNamespace = Namespace + "." + defaultSkinID;

			//clear existing views
			allViews.Clear();

			//Add Custom Views
			IProfileView view;

			// The icon name is built under the same namespace as the bitmaps, so a skin must
			// supply its own pad.ico.
			view = ViewHelpers.GetInitializedView("BmpView.dll", selectedResourceNamespace, null, selectedResourceNamespace + "." + "pad" + ".ico");

			if (view != null)
			{
				view.BackColor = Color.White;
				allViews.Add(view);
			}

			// The grid view takes no skin resources, so it is the same whichever skin is chosen.
			view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

			if (view != null)
				allViews.Add(view);

			return availableViews;
		}

		#endregion
	}
}
