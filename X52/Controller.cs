namespace X52 {
	using Zalvazo.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Reflection;

	/// <summary>
	///	The Zalvazo.Interfaces.IProfileDevice main class
	/// </summary>
	public class Controller : IProfileDevice
	{

		private const string defaultSkinID = "_e81d998b_c604_4d71_be97_35ca01439c7e";
		private const string Namespace = "X52";
    
		/// <summary>
		/// Returns the views in the skin.
		/// </summary>
		///<returns>
		///Returns the views in the skin.
		///</returns>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views(Controller.defaultSkinID);
		}
		/// <summary>
		/// Returns the views in the skin.
		/// </summary>
		///<returns>
		///Returns the views in the skin.
		///</returns>
		///<param name="skinID">This is the ID of the skin as a string.</param>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinID)
		{
			List<IProfileView> views = new List<IProfileView>();
			
			// The wrapper is created before the list is filled; it stays a live view of the list,
			// so the views added below appear in what is returned.
			ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);

			// filenames cannot have '-' in them for non-CLR resources to be extracted or imported into the view
			// so we need to set the namespace just incase that's neccessary
			string resourceName = Namespace;
			// Null or empty falls back to the default skin. The null test comes second, but the
			// empty test already copes with null.
			if (skinID == string.Empty || skinID == null)
			{
				resourceName += "." + defaultSkinID;
			}
			else
			{
				// Only '-' is replaced. "1a-2b" becomes "X52._1a_2b".
				resourceName += "._" + skinID.Replace('-', '_');
			}
			
			// check for valid resource viewinterface
			ViewInterface viFinder = new ViewInterface(Assembly.GetExecutingAssembly(), resourceName);
			// Any skin without valid resources falls back to the default skin rather than
			// returning no views.
			if (!viFinder.IsValidResource)
			{
				// fall back to the default skin
				resourceName = Namespace + "." + defaultSkinID;
			}
			
			views.Clear();

			IProfileView view;
			
			view = Zalvazo.Views.ViewHelpers.GetInitializedView("BmpView.dll",
			                                                   resourceName,
			                                                   null,
			                                                   resourceName + ".x52.ico");
			if (view != null)
			{
				// set the default backcolour
				view.BackColor = System.Drawing.Color.FromArgb(2,4,27);
				
				views.Add(view);
			}
			// The grid view gets no namespace or icon, so it does not depend on the skin.
			view = Zalvazo.Views.ViewHelpers.GetInitializedView("GridPlusView.dll",
			                                                   null,
			                                                   null,
			                                                   null);
			if (view != null)
			{
				views.Add(view);
			}
			// If neither view loads, this returns an empty collection rather than null.
			return readOnlyViews;
		}
  }
}
