/*
 * Read-only payload of HidControl.ValueChanged: the control's id, its value already rescaled to
 * report resolution, and the control itself.
 */
using System;

namespace Zalvazo.Hid
{
	public class HidControlEventArgs: EventArgs
	{
		uint _Id;
		int _Value;
		HidControl _sender;

		[CLSCompliant(false)]
		public HidControlEventArgs(uint id, int value, HidControl sender)
		{
			_Id = id;
			_Value = value;
			_sender = sender;
		}

		[CLSCompliant(false)]
		public uint Id
		{
			get{ return _Id;}
		}

		public int Value
		{
			get{ return _Value;}
		}

		[CLSCompliant(false)]
		public HidControl Sender
		{
			get { return _sender;}
		}
	}
}
