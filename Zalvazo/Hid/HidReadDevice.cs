using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using Zalvazo.OutputWindow;

namespace Zalvazo.Hid
{
    /// <summary>
    /// One opened device: a HidControl for each input button and value its capabilities name, and
    /// a background thread that reads input reports and sets the controls' values. Each control's
    /// ValueChanged goes to the handler given at construction, with the HidControl as sender.
    /// </summary>
    [CLSCompliant(false)]
    public class HidReadDevice
    {
        private const int HidpStatusSuccess = 0x00110000;
        private const int NoReportWaitMilliseconds = 10;

        private readonly string linkName;
        private readonly HidHandle hidHandle;
        private readonly object preparsedLock = new object();
        private IntPtr preparsedData = IntPtr.Zero;
        private int inputReportLength;

        private readonly Dictionary<uint, HidControl> controlButtons = new Dictionary<uint, HidControl>();
        private readonly Dictionary<uint, HidControl> controlValues = new Dictionary<uint, HidControl>();
        // Buttons by usage page, with room for the page's largest usage list.
        private readonly Dictionary<ushort, List<HidControl>> buttonsByPage = new Dictionary<ushort, List<HidControl>>();
        private readonly Dictionary<ushort, ushort[]> usageLists = new Dictionary<ushort, ushort[]>();

        private Thread readThread;
        private volatile bool closing;
        private readonly ManualResetEvent closeSignal = new ManualResetEvent(false);

        private DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();

        /// <summary>
        /// Opens the device and builds its controls. Throws HidException when the device cannot be
        /// opened or its capabilities cannot be read.
        /// </summary>
        public HidReadDevice(string linkName, EventHandler<HidControlEventArgs> onChange)
        {
            this.linkName = linkName;
            hidHandle = new HidHandle(linkName, false);
            if (!hidHandle.IsOpen)
            {
                throw new HidException("Cannot open " + linkName);
            }
            try
            {
                if (!HidApiDeclarations.NativeMethods.HidD_GetPreparsedData(hidHandle.Handle, ref preparsedData))
                {
                    throw new HidException("No capabilities for " + linkName);
                }
                BuildControls(onChange);
            }
            catch
            {
                FreePreparsedData();
                hidHandle.Close();
                throw;
            }
        }

        /// <summary>
        /// Kept after Close, so a closed reader can still be matched to its device.
        /// </summary>
        public string LinkName
        {
            get { return linkName; }
        }

        public Guid Alias
        {
            get { return HidHandle.GetAlias(linkName); }
        }

        public Guid Balias
        {
            get { return HidHandle.GetBalias(linkName); }
        }

        /// <summary>
        /// Buttons by id, (UsagePage &lt;&lt; 16) | Usage.
        /// </summary>
        public IDictionary<uint, HidControl> ControlButtons
        {
            get { return controlButtons; }
        }

        /// <summary>
        /// Axes, hats and other values by id, (UsagePage &lt;&lt; 16) | Usage.
        /// </summary>
        public IDictionary<uint, HidControl> ControlValues
        {
            get { return controlValues; }
        }

        public bool StartCplMode()
        {
            return hidHandle.StartCplMode();
        }

        public bool StopCplMode()
        {
            return hidHandle.StopCplMode();
        }

        /// <summary>
        /// Ids that are not a button of this device are ignored.
        /// </summary>
        public void SetButtonLatchedState(uint hid, bool latched)
        {
            HidControl button;
            if (controlButtons.TryGetValue(hid, out button))
            {
                button.Latched = latched;
            }
        }

        public void StartReadThread()
        {
            if (readThread != null || closing)
            {
                return;
            }
            readThread = new Thread(ReadReports);
            readThread.IsBackground = true;
            readThread.Name = "HidReadDevice " + linkName;
            readThread.Start();
        }

        /// <summary>
        /// Leaves control-panel mode and closes the handle. The read thread is not waited for (it
        /// may be handing a value to the thread calling Close); it ends at its next report or wait
        /// and then frees the capabilities.
        /// </summary>
        public void Close()
        {
            closing = true;
            closeSignal.Set();
            hidHandle.Close();
            if (readThread == null)
            {
                FreePreparsedData();
            }
        }

        private void BuildControls(EventHandler<HidControlEventArgs> onChange)
        {
            HidApiDeclarations.HIDP_CAPS caps = new HidApiDeclarations.HIDP_CAPS();
            CheckStatus(HidApiDeclarations.NativeMethods.HidP_GetCaps(preparsedData, ref caps), "HidP_GetCaps");
            inputReportLength = caps.InputReportByteLength;

            foreach (HidApiDeclarations.HIDP_BUTTON_CAPS buttonCaps in ReadCaps<HidApiDeclarations.HIDP_BUTTON_CAPS>(caps.NumberInputButtonCaps, HidApiDeclarations.sizeOfHidPButtonCaps(), HidApiDeclarations.NativeMethods.HidP_GetSpecificButtonCaps, "HidP_GetSpecificButtonCaps"))
            {
                ushort first = buttonCaps.IsRange != 0 ? buttonCaps.Union.Range.UsageMin : buttonCaps.Union.NotRange.Usage;
                ushort last = buttonCaps.IsRange != 0 ? buttonCaps.Union.Range.UsageMax : buttonCaps.Union.NotRange.Usage;
                List<HidControl> pageButtons;
                if (!buttonsByPage.TryGetValue(buttonCaps.UsagePage, out pageButtons))
                {
                    pageButtons = new List<HidControl>();
                    buttonsByPage.Add(buttonCaps.UsagePage, pageButtons);
                    int maxUsages = HidApiDeclarations.NativeMethods.HidP_MaxUsageListLength(HidApiDeclarations.HidP_Input, buttonCaps.UsagePage, preparsedData);
                    usageLists.Add(buttonCaps.UsagePage, new ushort[Math.Max(maxUsages, 1)]);
                }
                for (int usage = first; usage <= last; usage++)
                {
                    uint id = ((uint)buttonCaps.UsagePage << 16) | (uint)usage;
                    if (controlButtons.ContainsKey(id)) continue;
                    HidControl button = new HidControl(id, (ushort)usage, buttonCaps);
                    button.ValueChanged += onChange;
                    controlButtons.Add(id, button);
                    pageButtons.Add(button);
                }
            }

            foreach (HidApiDeclarations.HIDP_VALUE_CAPS valueCaps in ReadCaps<HidApiDeclarations.HIDP_VALUE_CAPS>(caps.NumberInputValueCaps, HidApiDeclarations.sizeOfHidPValueCaps(), HidApiDeclarations.NativeMethods.HidP_GetSpecificValueCaps, "HidP_GetSpecificValueCaps"))
            {
                ushort first = valueCaps.IsRange != 0 ? valueCaps.Union.Range.UsageMin : valueCaps.Union.NotRange.Usage;
                ushort last = valueCaps.IsRange != 0 ? valueCaps.Union.Range.UsageMax : valueCaps.Union.NotRange.Usage;
                for (int usage = first; usage <= last; usage++)
                {
                    uint id = ((uint)valueCaps.UsagePage << 16) | (uint)usage;
                    if (controlValues.ContainsKey(id)) continue;
                    // HidControl takes its usage from NotRange, so each usage of a range gets caps
                    // of its own.
                    HidApiDeclarations.HIDP_VALUE_CAPS single = valueCaps;
                    single.IsRange = 0;
                    single.Union.NotRange.Usage = (ushort)usage;
                    HidControl value = new HidControl(id, single);
                    value.ValueChanged += onChange;
                    controlValues.Add(id, value);
                }
            }
        }

        private delegate int GetSpecificCaps(int reportType, short usagePage, short linkCollection, short usage, IntPtr caps, ref short length, IntPtr preparsed);

        /// <summary>
        /// The input capabilities of one kind (button or value), size bytes each.
        /// </summary>
        private List<T> ReadCaps<T>(short count, int size, GetSpecificCaps getCaps, string name)
        {
            List<T> list = new List<T>();
            if (count <= 0) return list;
            IntPtr buffer = Marshal.AllocHGlobal(size * count);
            try
            {
                short length = count;
                CheckStatus(getCaps(HidApiDeclarations.HidP_Input, 0, 0, 0, buffer, ref length, preparsedData), name);
                for (int i = 0; i < length; i++)
                {
                    list.Add((T)Marshal.PtrToStructure(IntPtr.Add(buffer, i * size), typeof(T)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return list;
        }

        private static void CheckStatus(int status, string call)
        {
            if (status != HidpStatusSuccess)
            {
                throw new HidException(call + " failed: 0x" + status.ToString("x8"));
            }
        }

        /// <summary>
        /// Reads whole input reports from the handle until Close. A read that finds no report yet
        /// waits a moment and reads again; a failing read (device gone, handle closed) ends the
        /// thread.
        /// </summary>
        private void ReadReports()
        {
            byte[] report = new byte[inputReportLength];
            int filled = 0;
            try
            {
                // Not disposed here: the handle belongs to hidHandle, which closes it.
                FileStream reportStream = new FileStream(hidHandle.Handle, FileAccess.Read, Math.Max(inputReportLength, 1), false);
                while (!closing && report.Length > 0)
                {
                    int read = reportStream.Read(report, filled, report.Length - filled);
                    if (read == 0)
                    {
                        closeSignal.WaitOne(NoReportWaitMilliseconds);
                        continue;
                    }
                    filled += read;
                    if (filled < report.Length) continue;
                    filled = 0;
                    if (!closing) ApplyReport(report);
                }
            }
            catch (IOException e)
            {
                PR("Read ended: " + e.Message);
            }
            catch (ObjectDisposedException)
            {
                // Close closed the handle.
            }
            finally
            {
                FreePreparsedData();
            }
        }

        /// <summary>
        /// Sets every button from the usages that are on, then every value.
        /// </summary>
        private unsafe void ApplyReport(byte[] report)
        {
            fixed (byte* reportBytes = report)
            {
                foreach (KeyValuePair<ushort, List<HidControl>> page in buttonsByPage)
                {
                    ushort[] usages = usageLists[page.Key];
                    int length = usages.Length;
                    int status;
                    fixed (ushort* usageList = usages)
                    {
                        status = HidApiDeclarations.NativeMethods.HidP_GetUsages(HidApiDeclarations.HidP_Input, page.Key, 0, usageList, ref length, preparsedData, reportBytes, report.Length);
                    }
                    if (status != HidpStatusSuccess)
                    {
                        PR("HidP_GetUsages: 0x" + status.ToString("x8"));
                        continue;
                    }
                    HashSet<ushort> pressed = new HashSet<ushort>();
                    for (int i = 0; i < length; i++)
                    {
                        pressed.Add(usages[i]);
                    }
                    foreach (HidControl button in page.Value)
                    {
                        button.Value = pressed.Contains(button.Usage) ? 1 : 0;
                    }
                }
                foreach (HidControl value in controlValues.Values)
                {
                    int raw = 0;
                    int status = HidApiDeclarations.NativeMethods.HidP_GetUsageValue(HidApiDeclarations.HidP_Input, value.UsagePage, 0, value.Usage, ref raw, preparsedData, reportBytes, report.Length);
                    if (status == HidpStatusSuccess)
                    {
                        value.Value = raw;
                    }
                }
            }
        }

        private void FreePreparsedData()
        {
            lock (preparsedLock)
            {
                if (preparsedData == IntPtr.Zero) return;
                if (!HidApiDeclarations.NativeMethods.HidD_FreePreparsedData(preparsedData))
                {
                    PR("HidD_FreePreparsedData failed for " + linkName);
                }
                preparsedData = IntPtr.Zero;
            }
        }

        private void PR(string msg)
        {
            this.zalvazoDebug.WriteLine("HidReadDevice: " + msg);
        }
    }
}
