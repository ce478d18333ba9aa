using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Default
{
	public class Controller : Zalvazo.ControllerBase, Zalvazo.Interfaces.IProfileDevice
	{
		[CLSCompliant(false)]
		public ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views()
		{
			return Views( string.Empty );
		}

		[CLSCompliant( false )]
		public ReadOnlyCollection<Zalvazo.Interfaces.IProfileView> Views( string skinId )
		{
			// A list of its own each call: it holds at most one view, and none if loading fails.
			List<Zalvazo.Interfaces.IProfileView> lViews = new List<Zalvazo.Interfaces.IProfileView>();
			Zalvazo.Interfaces.IProfileView view = Zalvazo.Helpers.ViewHelpers.GetInitializedView( "GridView.dll", null, "GridView", null );
			if ( view != null )
			{
				lViews.Add( view );
			}
			return new ReadOnlyCollection<Zalvazo.Interfaces.IProfileView>(lViews);
		}
	}
}
