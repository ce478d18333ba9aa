using System.Collections.Generic;
using BraveRia.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.Interfaces;
using Zalvazo.ViewData;

namespace ViewData
{
	/// <summary>
	/// Knows which device buttons select shift states (the buttons of the shifts' selection
	/// sets), kept up to date as the profile and its shifts change.
	/// </summary>
	public class ShiftStateManager
	{
		private ShiftList m_shiftList;
		private List<uint> m_shiftButtons = new List<uint>();

		public void RegisterEvents(IProfileEvents events)
		{
			events.NewProfileData.Register(NewProfileData);
			events.ControlDataChange.Register(delegate (ControlDataChangeArgs args) { Update(); });
			events.ShiftStateAdded.Register(delegate (ShiftStateAddedArgs args) { Update(); });
			events.ShiftStateDeleted.Register(delegate (ShiftStateDeletedArgs args) { Update(); });
		}

		public bool IsShiftButton(uint hid)
		{
			return m_shiftButtons.Contains(hid);
		}

		private void NewProfileData(NewProfileDataArgs args)
		{
			m_shiftList = args.Controller == null ? null : args.Controller.FindChild(ShiftList.StaticTag) as ShiftList;
			Update();
		}

		private void Update()
		{
			m_shiftButtons = SDDataManipulation.GetShiftSelectionButtonList(m_shiftList) ?? new List<uint>();
		}
	}
}
