using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Default
{
	public class Controller : Zalvazo.ControllerBase, Zalvazo.Interfaces.IProfileDevice
	{
		static List<Zalvazo.Interfaces.IProfileView> lViews = new List<Zalvazo.Interfaces.IProfileView>();
		/// <summary>
		/// Wraps the shared static list without copying, so every returned collection changes when
		/// any instance calls Views again.
		/// </summary>
		private ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> readOnlyViews = new ReadOnlyCollection<Zalvazo.Interfaces.IProfileView>(lViews);

		[CLSCompliant(false)]
		public ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views()
		{
			return Views( string.Empty );
		}

		[CLSCompliant( false )]
		public ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views( string skinId )
		{
			// Cleared first so the list holds at most one view, and none if loading fails.
			lViews.Clear();
			Zalvazo.Interfaces.IProfileView view = Zalvazo.Helpers.ViewHelpers.GetInitializedView( "GridView.dll", null, "GridView", null );
			if ( view != null )
			{
				lViews.Add( view );
			}
			return readOnlyViews;
		}
	}
}
