using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace ST290
{
	/// <summary>
	/// Summary description for Controller.
	/// </summary>
	public class Controller : IProfileDevice
	{
		/// <summary>
		/// Call this method to retrieve the list of IProfileViews.
		///   The views are returned in a ReadOnlyCollection.
		///   The end user will be able to use the graphical user interface
		///   to manipulate the individual views after you return this list.
		/// </summary>
		/// <returns></returns>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views( defaultSkinID );
		}
		
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinID)
		{
			List<IProfileView> l = new List<IProfileView>();

			// always return the object we have
			ReadOnlyCollection<IProfileView> viewCollection = new ReadOnlyCollection<IProfileView>(l);

			string currentSkin;

			if (skinID == string.Empty || skinID == null)
			{
				currentSkin = Namespace + "." + defaultSkinID;
			}
			else
			{
				// Skin "a-b" maps to the resource name "ST290._a_b".
				currentSkin = Namespace + "." + "_" + skinID.Replace('-', '_');
			}

			ViewInterface viewInterface = new ViewInterface( 
				Assembly.GetExecutingAssembly(), currentSkin 
				);

			// An unknown skin falls back to the default skin instead of leaving the device without
			// a picture.
			if ( ! viewInterface.IsValidResource )
			{
				currentSkin = Namespace + "." + defaultSkinID;
			}
			
			l.Clear();

			IProfileView view;

			view = ViewHelpers.GetInitializedView("BmpView.dll", currentSkin, null, currentSkin + ".st290.ico");

			if (view != null)
			{
				view.BackColor = Color.Black;

				// The ReadOnlyCollection wraps l rather than copying it, so views added after it
				// was built still show through it.
				l.Add(view);
			}

			// Null views are skipped, so the result may hold zero, one or two views.
			view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

			if (view != null)
			{
				l.Add(view);
			}

			// and we're done
			return viewCollection;
		}

		/// <summary>
		/// Already starts with the underscore that caller-supplied skin IDs get prefixed with.
		/// </summary>
		private const string defaultSkinID = "_27b450f2_c4a5_4174_afeb_79e7f4fbc2e9";

		private const string Namespace = "ST290";
	}
}
