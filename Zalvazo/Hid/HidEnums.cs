using System;

namespace Zalvazo.Hid
{
	/// <summary>
	/// Bit depth of a control's value. Each member's value is its bit count.
	/// </summary>
	public enum Resolution
	{
		Bits1 = 1, Bits2, Bits3, Bits4, Bits5, Bits6, Bits7, Bits8,
		Bits9, Bits10, Bits11, Bits12, Bits13, Bits14, Bits15, Bits16
	}

	/// <summary>
	/// HID usage pages. A control id holds its page in the upper 16 bits.
	/// </summary>
	[CLSCompliant(false)]
	public enum HidPage : uint
	{
		GenericDesktop = 0x01,
		Button = 0x09
	}

	/// <summary>
	/// Usages of the Generic Desktop page. A control id holds its usage in the lower 16 bits.
	/// </summary>
	[CLSCompliant(false)]
	public enum HidGenericDesktop : ushort
	{
		Z = 0x32,
		Rz = 0x35,
		Hatswitch = 0x39
	}
}
