using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Zalvazo.Hid
{
   /// <summary>
   /// These are managed mirrors of hid.dll structures and entry points. Field order, sizes and
   /// packing must match the native layouts exactly, because reordering or retyping one field
   /// shifts every field after it.
   /// </summary>
   [CLSCompliant(false)]
   public sealed class HidApiDeclarations
   {
		
		#region "HidApi declarations"
		///	<SUMMARY>
		///	The following structure contains information about a top-level HID collection's capabilities.
		///	</SUMMARY>
		///	<FIELD name="Usage">HID usage for a top level colleciton.</FIELD>
		///	<FIELD name="UsagePage">
		///	<see cref="HIDUsageAndPage"/> UsagePage for a top level collection.
		///	</FIELD><FIELD name="InputReportByteLength">The number of bytes in an input report.</FIELD>
		///	<FIELD name="OutputReportByteLength">The number of bytes in an output report.</FIELD>
		///	<FIELD name="FeatureReportByteLength">The number of bytes in a feature report.</FIELD>
		///	<FIELD name="Reserved">Reserved number array.</FIELD>
		///	<FIELD name="NumberLinkCollectionNodes">The number of link collection nodes.</FIELD>
		///	<FIELD name="NumberInputButtonCaps">The number of input buttons.</FIELD>
		///	<FIELD name="NumberInputValueCaps">The number of input values.</FIELD>
		///	<FIELD name="NumberInputDataIndices">The number of input data indices.</FIELD>
		///	<FIELD name="NumberOutputButtonCaps">The number of output buttons</FIELD>
		///	<FIELD name="NumberOutputValueCaps">The number of output values.</FIELD>
		///	<FIELD name="NumberOutputDataIndices">The number of output data indices.</FIELD>
		///	<FIELD name="NumberFeatureButtonCaps">The number of feature buttons.</FIELD>
		///	<FIELD name="NumberFeatureValueCaps">The number of feature values.</FIELD>
		///	<FIELD name="NumberFeatureDataIndices">The number of feature indices.</FIELD>
		public struct HIDP_CAPS
		{
			/// <summary>
			/// Every field is 16 bits, so the default sequential layout adds no padding. Reserved
			/// must stay at 17 entries to keep the counts that follow at their native offsets.
			/// </summary>
			public Int16 Usage;
			public Int16 UsagePage;
			public Int16 InputReportByteLength;
			public Int16 OutputReportByteLength;
			public Int16 FeatureReportByteLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)] public Int16[] Reserved;
			public Int16 NumberLinkCollectionNodes;
			public Int16 NumberInputButtonCaps;
			public Int16 NumberInputValueCaps;
			public Int16 NumberInputDataIndices;
			public Int16 NumberOutputButtonCaps;
			public Int16 NumberOutputValueCaps;
			public Int16 NumberOutputDataIndices;
			public Int16 NumberFeatureButtonCaps;
			public Int16 NumberFeatureValueCaps;
			public Int16 NumberFeatureDataIndices;
		}
		///	<SUMMARY>
		///	The <see cref="HIDP_BUTTON_CAPS"/> structure
		///	represents the capabilities of a HID device's one or more buttons for a specific report, or reports.
		///	</SUMMARY>
		///	<FIELD name="UsagePage">
		///	<see cref="HIDUsageAndPage"/> UsagePage for buttons in this top level collection.
		///	</FIELD>
		///	<FIELD name="ReportID">Report ID for a HID device.</FIELD>
		///	<FIELD name="IsAlias">Is alias for a HID device.</FIELD>
		///	<FIELD name="BitField">Top-level bit field of a HID device.</FIELD>
		///	<FIELD name="LinkCollection">Link Collection of a HID device.</FIELD>
		///	<FIELD name="LinkUsage">Link usage of a HID device.</FIELD>
		///	<FIELD name="LinkUsagePage"><see cref="HIDUsageAndPage"/> for a HID device.</FIELD>
		///	<FIELD name="IsRange">True or False if device IsRange.</FIELD>
		///	<FIELD name="IsStringRange">True or False if device IsStringRange.</FIELD>
		///	<FIELD name="IsDesignatorRange">True or False if device IsDesignatorRange.</FIELD>
		///	<FIELD name="IsAbsolute">True or False if device IsAbsolute.</FIELD>
		///	<FIELD name="Reserved">Reserved array for HID device.</FIELD>
		///	<FIELD name="Range">The <see cref="HIDP_BUTTON_CAPS.Range"/> for the device.</FIELD>
		///	<FIELD name="NotRange">The <see cref="HIDP_BUTTON_CAPS.NotRange"/> for the device.</FIELD>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HIDP_BUTTON_CAPS
		{
			/// <summary>
			/// Pack = 1 removes implicit padding, so the field sizes alone fix the native offsets.
			/// </summary>
			public UInt16 UsagePage;
			public byte ReportID;
			public byte IsAlias;

			public UInt16 BitField;
			public UInt16 LinkCollection;
			public UInt16 LinkUsage;
			public UInt16 LinkUsagePage;

			public byte IsRange;
			public byte IsStringRange;
			public byte IsDesignatorRange;
			public byte IsAbsolute;
			/// <summary>
			/// These are ten reserved 32-bit words. They place the union at byte 56, for a total of
			/// 72 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public uint[] Reserved;

			/// <summary>
			/// Range and NotRange overlay the same 16 bytes. Read Range when IsRange is nonzero and
			/// NotRange otherwise.
			/// </summary>
			public _Union Union;

			[StructLayout(LayoutKind.Explicit)]
			public struct _Union
			{
				[FieldOffset(0)] public _Range Range;
				[FieldOffset(0)] public _NotRange NotRange;
				[StructLayout(LayoutKind.Explicit)]
				public struct _Range
				{
					[FieldOffset(0)] public UInt16 UsageMin;
					[FieldOffset(2)] public UInt16 UsageMax;
					[FieldOffset(4)] public UInt16 StringMin;
					[FieldOffset(6)] public UInt16 StringMax;
					[FieldOffset(8)] public UInt16 DesignatorMin;
					[FieldOffset(10)] public UInt16 DesignatorMax;
					[FieldOffset(12)] public UInt16 DataIndexMin;
					[FieldOffset(14)] public UInt16 DataIndexMax;
				}
				[StructLayout(LayoutKind.Explicit)]
				public struct _NotRange
				{
					[FieldOffset(0)] public UInt16 Usage;
					[FieldOffset(2)] public UInt16 Reserved1;
					[FieldOffset(4)] public UInt16 StringIndex;
					[FieldOffset(6)] public UInt16 Reserved2;
					[FieldOffset(8)] public UInt16 DesignatorIndex;
					[FieldOffset(10)] public UInt16 Reserved3;
					[FieldOffset(12)] public UInt16 DataIndex;
					[FieldOffset(14)] public UInt16 Reserved4;
				}
			}
		}

		///	<SUMMARY>
		///	The <see cref="HIDP_VALUE_CAPS"/> structure
		///	represents the capabilities of a HID device's controls that are represented as
		///	values in an input, output, or feature report as indicated by the ReportType parameter
		///	</SUMMARY>
		///	<FIELD name="UsagePage">
		///	<see cref="HIDUsageAndPage"/> for top level collection.
		///	</FIELD>
		///	<FIELD name="ReportID">Report ID for a HID device.</FIELD>
		///	<FIELD name="IsAlias">Is alias for a HID device.</FIELD>
		///	<FIELD name="BitField">Top-level bit field of a HID device.</FIELD>
		///	<FIELD name="LinkCollection">Link Collection of a HID device.</FIELD>
		///	<FIELD name="LinkUsage">Link usage of a HID device.</FIELD>
		///	<FIELD name="LinkUsagePage"><see cref="HIDUsageAndPage"/> for a HID device.</FIELD>
		///	<FIELD name="IsRange">True or False if device IsRange.</FIELD>
		///	<FIELD name="IsStringRange">True or False if device IsStringRange.</FIELD>
		///	<FIELD name="IsDesignatorRange">True or False if device IsDesignatorRange.</FIELD>
		///	<FIELD name="IsAbsolute">True or False if device IsAbsolute.</FIELD>
		///	<FIELD name="HasNull">Whether or not a HID device contains a Null.</FIELD>
		///	<FIELD name="Reserved">Device reserved byte.</FIELD>
		///	<FIELD name="BitSize">Bit size for HID device.</FIELD>
		///	<FIELD name="ReportCount">Report Count for HID device</FIELD>
		///	<FIELD name="Reserved2"> Device reserved array.</FIELD>
		///	<FIELD name="UnitsExp">Exponent describing unit value.</FIELD>
		///	<FIELD name="Units">Contains the encoded measurement unit and exponents for each unit.</FIELD>
		///	<FIELD name="LogicalMin">Value of the logical minimum</FIELD>
		///	<FIELD name="LogicalMax">Value of the logical maximum</FIELD>
		///	<FIELD name="PhysicalMin">Value of the physical minimum</FIELD>
		///	<FIELD name="PhysicalMax">Value of the phsyical maximum</FIELD>
		///	<FIELD name="Range">Range of for value caps structure</FIELD>
		///	<FIELD name="NotRange">Value Caps Structure union</FIELD>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HIDP_VALUE_CAPS
		{
			public UInt16 UsagePage;
			public byte ReportID;
			public byte IsAlias;

			public UInt16 BitField;
			public UInt16 LinkCollection;
			public UInt16 LinkUsage;
			public UInt16 LinkUsagePage;

			public byte IsRange;
			public byte IsStringRange;
			public byte IsDesignatorRange;
			public byte IsAbsolute;
			/// <summary>
			/// Nonzero means the control may report values outside LogicalMin..LogicalMax as a null
			/// state. HidControl accepts out-of-range values only in that case.
			/// </summary>
			public byte HasNull;
			public byte Reserved;
			public UInt16 BitSize;
			public UInt16 ReportCount;
			/// <summary>
			/// Five reserved words bring the offset to 32, so UnitsExp and the later 32-bit fields
			/// sit where the native struct has them. The total is again 72 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public UInt16[] Reserved2;

			public System.UInt32 UnitsExp;
			public System.UInt32 Units;
			/// <summary>
			/// These are signed. HidControl treats a LogicalMax below LogicalMin as a full
			/// BitSize-wide unsigned range.
			/// </summary>
			public Int32 LogicalMin;
			public Int32 LogicalMax;
			public Int32 PhysicalMin;
			public Int32 PhysicalMax;

			/// <summary>
			/// This is the same 16-byte overlay as in the button caps. InitializeAxis reads
			/// NotRange.Usage, so for a ranged value cap that slot holds UsageMin.
			/// </summary>
			public _Union Union;

			[StructLayout(LayoutKind.Explicit)]
			public struct _Union
			{
				[FieldOffset(0)] public _Range Range;
				[FieldOffset(0)] public _NotRange NotRange;
				[StructLayout(LayoutKind.Explicit)]
				public struct _Range
				{
					[FieldOffset(0)] public UInt16 UsageMin;
					[FieldOffset(2)] public UInt16 UsageMax;
					[FieldOffset(4)] public UInt16 StringMin;
					[FieldOffset(6)] public UInt16 StringMax;
					[FieldOffset(8)] public UInt16 DesignatorMin;
					[FieldOffset(10)] public UInt16 DesignatorMax;
					[FieldOffset(12)] public UInt16 DataIndexMin;
					[FieldOffset(14)] public UInt16 DataIndexMax;
				}
				[StructLayout(LayoutKind.Explicit)]
				public struct _NotRange
				{
					[FieldOffset(0)] public UInt16 Usage;
					[FieldOffset(2)] public UInt16 Reserved1;
					[FieldOffset(4)] public UInt16 StringIndex;
					[FieldOffset(6)] public UInt16 Reserved2;
					[FieldOffset(8)] public UInt16 DesignatorIndex;
					[FieldOffset(10)] public UInt16 Reserved3;
					[FieldOffset(12)] public UInt16 DataIndex;
					[FieldOffset(14)] public UInt16 Reserved4;
				}
			}
		}

		///	<SUMMARY>
		///	Retrieves an opaque top-level collection Preparsed Data structure given a specified Safefile Handle
		///	</SUMMARY>
		///	<PARAM name="HidDeviceObject">SafeFileHandle specifying a Preparsed Data structure.</PARAM>
		///	<PARAM name="PreparsedData">Native integer pointer to PreParsed data Structure.</PARAM>
		///	<RETURNS>True or false based on the success of
		///	<see cref="NativeMethods.HidD_GetPreparsedData" />
		///	</RETURNS>
		internal class NativeMethods
		{
			/// <summary>
			/// U1 marshals the one-byte BOOLEAN this function returns. The default four-byte BOOL
			/// would pick up stray bytes.
			/// </summary>
			[DllImport("hid.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			internal static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);
			
			/// <summary>
			/// HidP_* functions return an NTSTATUS-style code, not a bool. The length is in/out:
			/// capacity on entry, entries filled on return. ReportType takes the
			/// HidP_Input/Output/Feature constants below.
			/// </summary>
			[DllImport("hid.dll")]
			internal static extern Int32 HidP_GetSpecificButtonCaps(Int32 ReportType, Int16 UsagePage, Int16 LinkCollection, Int16 Usage, IntPtr ButtonCaps, ref Int16 ButtonCapsLength, IntPtr PreparsedData);
			
			[DllImport("hid.dll")]
			internal static extern Int32 HidP_GetSpecificValueCaps(Int32 ReportType, Int16 UsagePage, Int16 LinkCollection, Int16 Usage, IntPtr ValueCaps, ref Int16 ValueCapsLength, IntPtr PreparsedData);

			[DllImport("hid.dll")]
			internal static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);
			
			[DllImport("hid.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			internal static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);
			
			/// <summary>
			/// Gives the largest usage count one report can return for the page. Use it to size the
			/// buffer passed to HidP_GetUsages.
			/// </summary>
			[DllImport("hid.dll")]
			internal static extern Int32 HidP_MaxUsageListLength(Int32 ReportType, UInt16 UsagePage, IntPtr PreparsedData);

			/// <summary>
			/// The caller must pin UsageList and Report for the duration of the call. UsageLength
			/// is capacity on entry and count on return.
			/// </summary>
			[DllImport("hid.dll")]
			internal unsafe static extern Int32 HidP_GetUsages(Int32 ReportType, UInt16 UsagePage, Int16 LinkCollection, UInt16* UsageList, ref Int32 UsageLength, IntPtr PreparsedData, byte* Report, Int32 ReportLength);
			
			/// <summary>
			/// Returns the raw field bits without sign extension against LogicalMin.
			/// </summary>
			[DllImport("hid.dll")]
			internal unsafe static extern Int32 HidP_GetUsageValue(Int32 ReportType, UInt16 UsagePage, Int16 LinkCollection, UInt16 Usage, ref Int32 UsageValue, IntPtr PreparsedData, byte* Report, Int32 ReportLength);

			private NativeMethods()
			{
			}
		}
		/// <summary>
		/// Size must be set to the struct's own size before the struct is passed to hid.dll.
		/// </summary>
		internal struct HIDD_ATTRIBUTES
		{
			internal Int32 Size;
			internal UInt16 VendorID;
			internal UInt16 ProductID;
			internal Int16 VersionNumber;
		}
		/// <summary>
		/// These match the native HIDP_REPORT_TYPE values.
		/// </summary>
		internal const short HidP_Input = 0;
		internal const short HidP_Output = 1;
		internal const short HidP_Feature = 2;
		private HidApiDeclarations()
		{
		}
		/// <summary>
		/// Marshalled size, used as the stride when stepping through caps arrays in unmanaged
		/// memory. It is 72 bytes for both structs with the layouts above.
		/// </summary>
		internal static int sizeOfHidPButtonCaps()
		{
			return Marshal.SizeOf(new HidApiDeclarations.HIDP_BUTTON_CAPS());
		}

		internal static int sizeOfHidPValueCaps()
		{
			return Marshal.SizeOf(new HidApiDeclarations.HIDP_VALUE_CAPS());
		}

		#endregion
	}
}
