/*
 * Tracks the current value of one HID button or axis and turns raw report readings into change
 * events. A control is built either from button capabilities (range 0..1, latchable) or from value
 * capabilities, which set its logical range, native bit resolution and jitter threshold. Callers
 * push each raw reading through the Value setter. The setter filters it by hat remapping, latch
 * toggling, de-jittering or null handling, then raises ValueChanged with the value rescaled from
 * native to report resolution. Reads of Min, Max and Value use the same rescaling.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalvazo.Hid
{
	[CLSCompliant(false)]
	public class HidControl
	{	
		HidApiDeclarations.HIDP_BUTTON_CAPS mButtonCaps;
		HidApiDeclarations.HIDP_VALUE_CAPS mValueCaps;
		uint iId;
		ushort iUsagePage;
		ushort iUsage;
		int iValue;
		int iMinVal;
		int iMaxVal;
		byte bHasNull;
		Resolution rNativeRes;
		Resolution rReportRes;
		/// <summary>
		/// Set by InitializeAxis so that the first accepted change of an axis is swallowed instead
		/// of raised; the hat-switch path clears it without suppressing its event.
		/// </summary>
		bool bAxisInitalizing;
		private bool bLatchable;
		private bool bLatched;
		/// <summary>
		/// Threshold that accumulated drift must pass before DeJitterValue lets a change through;
		/// iJitterCurrent holds that signed running tally.
		/// </summary>
		private int iJitterFactor;
		private int iJitterCurrent;
		/// <summary>
		/// Becomes true once a latched button reads below its maximum, so the next reading at the
		/// maximum counts as a fresh press.
		/// </summary>
		private bool latchedButtonReleased;
		private event EventHandler<HidControlEventArgs> ValueChangedEvent;
		public Resolution ReportResolution
		{
			get
			{
				return rReportRes;
			}
			set
			{
				rReportRes = value;
			}
		}

		public uint Hid
		{
			get { return iId; }
		}
		public bool Latchable
		{
			get { return bLatchable; }
		}
		public bool IsLatched
		{
			get { return bLatchable && bLatched; }
		}
		/// <summary>
		/// Only latchable controls accept the flag; when the control ends up unlatched with no
		/// press pending, the value is reset to the minimum through the Value setter, which may
		/// raise ValueChanged.
		/// </summary>
		internal bool Latched
		{
			set
			{
				if (bLatchable){
					bLatched = value;
				}
				if (!bLatched && latchedButtonReleased)
				{
					this.Value = iMinVal;
				}
			}
		}

        public event EventHandler<HidControlEventArgs> ValueChanged 
        { 
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.ValueChangedEvent += value; } 
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.ValueChangedEvent -= value; } 
        }

		/// <summary>
		/// Buttons keep the default minimum of 0, take a maximum of 1 and one-bit native
		/// resolution, and start latchable with no press pending.
		/// </summary>
		public HidControl(uint id, ushort usage, HidApiDeclarations.HIDP_BUTTON_CAPS buttonCaps)
		{
			mButtonCaps = buttonCaps;
			iId = id;
			iUsage = usage;
			iUsagePage = mButtonCaps.UsagePage;
			iMaxVal = 1;
			rNativeRes = Resolution.Bits1;
			rReportRes = rNativeRes;
			this.bLatchable = true;
			this.latchedButtonReleased = true;
		}

		public HidControl(uint id, HidApiDeclarations.HIDP_VALUE_CAPS valueCaps, int jitterFactor)
		{
			//no usage setting in axis
			InitializeAxis(id, valueCaps);
			iJitterFactor = jitterFactor;
		}

		/// <summary>
		/// Jitter threshold is 3% of the logical span in integer math, e.g. 0..1023 gives
		/// 3*1023/100 = 30; a span under 34 gives 0, which turns de-jittering off.
		/// </summary>
		public HidControl(uint id, HidApiDeclarations.HIDP_VALUE_CAPS valueCaps)
		{
			//no usage setting in axis
			InitializeAxis(id, valueCaps);
			this.iJitterFactor = 3 * (this.iMaxVal - this.iMinVal) / 100;
		}

		private void InitializeAxis(uint Id, HidApiDeclarations.HIDP_VALUE_CAPS ValueCaps)
		{
			mValueCaps = ValueCaps;
			iId = Id;
			iUsage = mValueCaps.Union.NotRange.Usage;
			iUsagePage = mValueCaps.UsagePage;
			iMinVal = mValueCaps.LogicalMin;
			bHasNull = mValueCaps.HasNull;
			bAxisInitalizing = true;

			//test for rollover on throttle quad results
			if ((mValueCaps.LogicalMax < mValueCaps.LogicalMin))
			{
				// A logical maximum below the minimum is treated as rollover, and the maximum
				// becomes the largest unsigned value of BitSize bits, e.g. BitSize 8 gives 2^8 - 1
				// = 255.
				iMaxVal = 1;
				for (int k = mValueCaps.BitSize; k > 0; k--)
				{
					iMaxVal *= 2;
				}
				iMaxVal--;	//keep max value in range with type
			}
			else
			{
				iMaxVal = mValueCaps.LogicalMax;
			}

			// Native resolution becomes the highest Resolution member whose bit at position
			// (int)member - 1 is set in the span max - min; this loop only ever raises rNativeRes.
			int interim = iMaxVal - iMinVal;
			int test;
			foreach (Resolution resolution in Enum.GetValues(typeof(Resolution)))
			{
				test = 1;
				test <<= (int)resolution - 1;
				if (((test & interim) > 0) && (resolution > rNativeRes))
				{
					rNativeRes = resolution;
				}
			}
			// A raw 0 on a 0..7 hat is stored as 1 by the Value setter, so starting at 1 keeps
			// that first reading from raising an event.
			if (iUsage == (ushort)HidGenericDesktop.Hatswitch)
			{ //switch hat is 0
				iValue = 1;
			}

			rReportRes = rNativeRes;
		}

		/// <summary>
		/// Shifts by the step difference between report and native resolution: two steps finer
		/// turns 100 into 400, two steps coarser turns 100 into 25.
		/// </summary>
		private int ApplyResolutionModifyer(int value)
		{
			int resMod = (int)rReportRes - (int)rNativeRes;
			if (resMod == 0)
			{
				return value;
			}
			else if (resMod > 0)
			{
				return value << resMod;
			}
			else
			{
				resMod = resMod * (-1);
				return value >> resMod;
			}
		}

		public int Value
		{
			get { return ApplyResolutionModifyer(iValue); }
			set
			{
				// Hats with a 0..7 range are moved to 1..8 and any larger reading becomes 0; an
				// event fires only when both raw and rescaled values differ.
				if (iUsage == (ushort)HidGenericDesktop.Hatswitch)
				{
					if (iMaxVal == 7)
					{
						if (value <= 7)
						{
							value += 1;
						}
						else
						{
							value = 0;
						}
					}
					if ((ApplyResolutionModifyer(iValue) != ApplyResolutionModifyer(value)) && (value != iValue))
					{
						iValue = value;
						if (ValueChangedEvent != null)
						{
							bAxisInitalizing = false;
							ValueChangedEvent(this, new HidControlEventArgs(iId, ApplyResolutionModifyer(iValue), this));
						}
					}
				}
				else if (value >= iMinVal && value <= iMaxVal)
				{
					//if latchable and latched have to check for 'button'release'
					if (bLatched)
					{
						// While latched, a reading below the maximum records a release, and the
						// next reading at the maximum flips the stored value between minimum and
						// maximum and raises the event, so each press toggles.
						if (value < iMaxVal)
						{
							latchedButtonReleased = true;
						}
						else if (value > iMinVal && latchedButtonReleased)
						{
							if (iValue > iMinVal)
							{
								iValue = iMinVal;
							}
							else
							{
								iValue = iMaxVal;
							}
							if (ValueChangedEvent != null)
							{
								ValueChangedEvent(this, new HidControlEventArgs(iId, ApplyResolutionModifyer(iValue), this));
							}
							latchedButtonReleased = false;
						}
					}
					else if (ApplyResolutionModifyer(iValue) != ApplyResolutionModifyer(value))
					{
						if (DeJitterValue(value))
						{
							iValue = value;
							if (ValueChangedEvent != null)
							{
								if (bAxisInitalizing) { //ignore first change if axis is inizalizing
									bAxisInitalizing = false;
								}
								else
								{
									ValueChangedEvent(this, new HidControlEventArgs(iId, ApplyResolutionModifyer(iValue), this));
								}
							}
						}
						else
						{
							// Rejected readings are still stored, so the next difference is
							// measured from here while iJitterCurrent keeps the running drift.
							iValue = value;
						}
					}
				}
				else if (bHasNull > 0)
				{
					// Out-of-range readings are kept only when the capabilities declare a null
					// state; otherwise they are dropped silently.
					iValue = value;
					if (ValueChangedEvent != null)
					{
						if (bAxisInitalizing) { //ignore first change if axis is inizalizing
							bAxisInitalizing = false;
						}
						else
						{
							ValueChangedEvent(this, new HidControlEventArgs(iId, ApplyResolutionModifyer(iValue), this));
						}
					}
				}
			}
		}

		/// <summary>
		/// With factor 30 and an empty tally, a step of +20 leaves the tally at 20 and returns
		/// false; a further +15 reaches 35 &gt; 30, resets the tally and returns true. Opposite
		/// moves cancel in the tally.
		/// </summary>
		private bool DeJitterValue(int value)
		{
			if (iJitterFactor == 0)
			{
				return value != iValue;//if jitter factor of 0 return false if the same, true if different (value has changed)
			}
			int valuedif = value - iValue;
			if (valuedif > 0)
			{//positive change to value
				if ((valuedif + iJitterCurrent) > iJitterFactor)
				{//jitter current is not rare enough to ignore the jitter
					iJitterCurrent = 0;
					return true;
				}
				else
				{//jitter is ignorable
					iJitterCurrent += valuedif;//add direction as int to jitter factor
				}
			}
			else
			{//negative change to value
				if ((valuedif + iJitterCurrent) < -iJitterFactor)
				{//jitter current is not rare enough - report change to value
					iJitterCurrent = 0;
					return true;
				}
				else
				{//jitter is ignorable
					iJitterCurrent += valuedif;//add tally to jitter current
				}
			}
			return false;
		}
		public ushort UsagePage
		{
			get { return iUsagePage; }
		}
		public ushort Usage
		{
			get { return iUsage; }
		}
		/// <summary>
		/// Bounds are given at report resolution, matching Value.
		/// </summary>
		public int Min
		{
			get{ return ApplyResolutionModifyer(iMinVal);}
		}
		public int Max
		{
			get { return ApplyResolutionModifyer(iMaxVal);}
		}
	}
}
