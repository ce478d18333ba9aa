using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using System.Reflection;
using System.Drawing;
namespace RudderPedals
{
	public class Controller : Zalvazo.Interfaces.IProfileDevice
	{
		const string defaultSkinID = "_7df6f720_ce98_436d_a73d_b2777d9b3a82";
		const string Namespace = "RudderPedals";
		[CLSCompliant(false)]
			public ReadOnlyCollection<IProfileView> Views()
		{
			return this.Views(defaultSkinID);
		}
		[CLSCompliant(false)]
			public ReadOnlyCollection<IProfileView> Views(string skinID)
		{
			List<IProfileView> views = new List<IProfileView>();
			// The read-only wrapper is built before any view is added; it reflects later additions
			// to the list, so returning it after the adds still exposes both views.
			ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);
			string imageID;
			if (skinID == string.Empty || skinID == null)
			{
				imageID = Namespace + "." + defaultSkinID;
			} else {
				// A skin GUID's hyphens become underscores and gain a leading underscore, matching
				// the default ID's form, e.g. "ab-cd" gives "RudderPedals._ab_cd".
				imageID = Namespace + "." + "_" + skinID.Replace('-', '_');
			}
			ViewInterface imageRes = new ViewInterface(Assembly.GetExecutingAssembly(),imageID);
			// A skin without an embedded picture falls back to the default skin instead of
			// failing.
			if (!imageRes.IsValidResource)
			{
				imageID = Namespace + "." + defaultSkinID;
			}
			views.Clear();
			IProfileView view1 = ViewHelpers.GetInitializedView("BmpView.dll", imageID, null, imageID + ".rudderpedals.ico");
			// Check that the view exists
			if (view1 != null) {
				//Set the Initial Background colour for the view
				view1.BackColor = Color.FromArgb(2,4,27);
				//Add the view to the list of views
				views.Add(view1);
			}
			// The grid view needs no picture, so it is added whatever skin was chosen.
			view1 = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
			// Check that the view exists
			if (view1 != null) {
				//Add the view to the list of views
				views.Add(view1);
			}
			return readOnlyViews;
		}
	}
}
