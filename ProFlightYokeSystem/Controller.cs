/*
 * Builds the read-only list of profile views for the yoke device: a bitmap view drawn from an
 * embedded skin resource, with the default skin used when the requested one is empty or not found,
 * followed by a grid view.
 */
namespace ProFlightYokeSystem
{
	using Zalvazo.Interfaces;
	using Zalvazo.Views;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Reflection;

	public class Controller : IProfileDevice
	{
		private const string defaultSkinID = "_80937975_9440_4a57_b5ee_33e7aa6fb3b7";
		private const string Namespace = "ProFlightYokeSystem";

		[System.CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views(defaultSkinID);
		}

		[System.CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinId)
		{
			List<IProfileView> views = new List<IProfileView>();
			// The wrapper is made before any view is added, but it wraps the live list, so the
			// later Adds show through it.
			ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);

			// skinID needs to be proceded by _ since its a guid with dashes
			string resourceName;
			if (String.IsNullOrEmpty(skinId))
			{
				resourceName = Namespace + "." + defaultSkinID;
			}
			else
			{
				// For example, skin "a-b" becomes the resource name "ProFlightYokeSystem._a_b".
				resourceName = Namespace + "._" + skinId.Replace('-', '_');
			}
			ViewInterface skin = new ViewInterface(Assembly.GetExecutingAssembly(), resourceName);
			if (!skin.IsValidResource)
			{
				resourceName = Namespace + "." + defaultSkinID;
			}

			views.Clear();

			// Each view is added only when initialization returns non-null, so the result can hold
			// zero, one or two views.
			IProfileView view = ViewHelpers.GetInitializedView("BmpView.dll", resourceName, null/* initial*/, $"{resourceName}.YokeFront.ico");

			if (view != null)
			{
				view.BackColor = Color.FromArgb(2, 4, 27);
				views.Add(view);
			}

			view = ViewHelpers.GetInitializedView("GridPlusView.dll", null/* skinId*/, null/* initial*/, null/* icon*/);
			if (view != null)
			{
				views.Add(view);
			}			
			return readOnlyViews;
		}
	}
}
