using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace RotationalExample
{
	/// <summary>
	/// The example stick's plug-in: its picture, turned by dragging (RotationalView.dll with the
	/// skin embedded here), and the grid of its controls (GridPlusView.dll).
	/// </summary>
	public class Controller : IProfileDevice
	{
		private const string DefaultSkinId = "ab79d363-0a29-4c62-8570-cb118a7bbdf4";

		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views()
		{
			return Views(DefaultSkinId);
		}

		/// <summary>
		/// The skin is the resource folder named after skinId; an unknown id gets the default skin.
		/// </summary>
		[CLSCompliant(false)]
		public ReadOnlyCollection<IProfileView> Views(string skinId)
		{
			List<IProfileView> views = new List<IProfileView>();
			string skin = "RotationalExample._" + (string.IsNullOrEmpty(skinId) ? DefaultSkinId : skinId).Replace('-', '_');
			if (!new ViewInterface(Assembly.GetExecutingAssembly(), skin).IsValidResource)
			{
				skin = "RotationalExample._" + DefaultSkinId.Replace('-', '_');
			}

			IProfileView rotationalView = ViewHelpers.GetInitializedView("RotationalView.dll", skin, null, null);
			if (rotationalView != null)
			{
				rotationalView.BackColor = Color.FromArgb(30, 36, 48);
				views.Add(rotationalView);
			}
			IProfileView gridPlusView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
			if (gridPlusView != null)
			{
				views.Add(gridPlusView);
			}
			return new ReadOnlyCollection<IProfileView>(views);
		}
	}
}
