/*
 * Builds the profile views for a device by turning a skin ID into an embedded-resource prefix,
 * checking that prefix against the executing assembly, and then initializing an image view
 * followed by a grid view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using System.Drawing;

namespace X45
{
	public class Controller : IProfileDevice
	{
		private const string defaultSkinID = "_949a1ec1_f75b_11d4_9775_00a0cc61aecb";
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views(defaultSkinID);
		}

		const string Namespace = "X45";
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinID)
		{
			List<IProfileView> views = new List<IProfileView>();
			// The read-only wrapper is made before any view is added, but it reads through to the
			// list, so later additions still appear in what is returned.
			ReadOnlyCollection<IProfileView> coll = new ReadOnlyCollection<IProfileView>(views);
			string resourcePrefix;
			if (skinID == string.Empty || skinID == null)
			{
				resourcePrefix = Namespace + "." + defaultSkinID;
			}
			else
			{
				// For example, skin ID "a-b" gives the prefix "X45._a_b".
				resourcePrefix = Namespace + "." +  "_" + skinID.Replace('-', '_');
			}
			ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourcePrefix);
			// A prefix with no matching resources in this assembly falls back to the default skin.
			if (viewInterface.IsValidResource == false)
			{
				resourcePrefix = Namespace + "." + defaultSkinID;
			}
			views.Clear();
			
			// Default image view.
			IProfileView view = ViewHelpers.GetInitializedView("BmpView.dll", resourcePrefix, null, resourcePrefix + ".X45.ico");
			// A view that comes back null is left out of the result.
			if (view != null) 
			{
				view.BackColor = Color.Black;
				views.Add(view);
			}
			
			// gridplus view.
			view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
			if (view != null)
			{
				views.Add(view);
			}
			
			return coll;
		}
    }

}
