// Stand-in for the device list (SaiDevice.DeviceList): these machines have no Windows and no game
// controller. The devices plugged in are the "*.device" files in the folder $SIMULATED_DEVICES
// names (read at each look; unset or missing = nothing plugged in); creating such a file plugs a
// device in, deleting it unplugs it. Mono never sends WM_DEVICECHANGE, so once a window has
// registered, the folder is looked at every PollMilliseconds and the added/removed events are
// raised on that window's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SaiDevice
{
    public class DeviceList
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int PollMilliseconds = 200;

        private readonly object sync = new object();
        private readonly List<Device> devices = new List<Device>();
        private HashSet<string> seen;
        private Control window;
        private System.Threading.Timer timer;

        public event EventHandler<DeviceChangeEventArgs> OnDeviceAdded;
        public event EventHandler<DeviceChangeEventArgs> OnDeviceRemoved;

        /// <summary>
        /// A copy, so the list may change while a caller walks it.
        /// </summary>
        public IEnumerable<Device> Devices
        {
            get { lock (sync) { return devices.ToArray(); } }
        }

        public void RegisterForChanges(IntPtr hwnd)
        {
            Control control = Control.FromHandle(hwnd);
            if (control == null)
            {
                throw new ArgumentException("No window has this handle.", "hwnd");
            }
            lock (sync)
            {
                window = control;
                seen = new HashSet<string>(LinkNames());
                if (timer == null)
                {
                    timer = new System.Threading.Timer(Poll, null, PollMilliseconds, Timeout.Infinite);
                }
            }
        }

        public void UnregisterForChanges()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                window = null;
            }
        }

        /// <summary>
        /// Fills Devices with the devices plugged in now, without raising events.
        /// </summary>
        public void EnumerateExistingDevices()
        {
            lock (sync)
            {
                string[] present = LinkNames();
                devices.Clear();
                devices.AddRange(present.Select(link => new Device(link)));
                if (seen != null)
                {
                    seen = new HashSet<string>(present);
                }
            }
        }

        /// <summary>
        /// A WM_DEVICECHANGE makes the list look at once.
        /// </summary>
        public void WndProcHook(int msg, int wParam, IntPtr lParam)
        {
            if (msg == WM_DEVICECHANGE)
            {
                Look();
            }
        }

        private void Poll(object state)
        {
            Look();
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Change(PollMilliseconds, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Compares the folder with what was seen last and hands the difference to the window's
        /// thread.
        /// </summary>
        private void Look()
        {
            lock (sync)
            {
                if (window == null)
                {
                    return;
                }
                HashSet<string> present = new HashSet<string>(LinkNames());
                if (present.SetEquals(seen))
                {
                    return;
                }
                string[] removed = seen.Where(link => !present.Contains(link)).ToArray();
                string[] added = present.Where(link => !seen.Contains(link)).OrderBy(link => link, StringComparer.Ordinal).ToArray();
                seen = present;
                try
                {
                    window.BeginInvoke((MethodInvoker)delegate { Apply(removed, added); });
                }
                catch (InvalidOperationException)
                {
                    // The window has no handle any more: nobody is listening.
                }
            }
        }

        private void Apply(string[] removed, string[] added)
        {
            foreach (string link in removed)
            {
                Device device;
                lock (sync)
                {
                    device = devices.FirstOrDefault(d => d.LinkName == link);
                    if (device == null || window == null)
                    {
                        continue;
                    }
                    devices.Remove(device);
                }
                EventHandler<DeviceChangeEventArgs> handler = OnDeviceRemoved;
                if (handler != null)
                {
                    handler(this, new DeviceChangeEventArgs(device));
                }
            }
            foreach (string link in added)
            {
                Device device = new Device(link);
                lock (sync)
                {
                    if (window == null || devices.Any(d => d.LinkName == link))
                    {
                        continue;
                    }
                    devices.Add(device);
                }
                EventHandler<DeviceChangeEventArgs> handler = OnDeviceAdded;
                if (handler != null)
                {
                    handler(this, new DeviceChangeEventArgs(device));
                }
            }
        }

        private static string[] LinkNames()
        {
            string folder = Environment.GetEnvironmentVariable("SIMULATED_DEVICES");
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }
            string[] links = Directory.GetFiles(Path.GetFullPath(folder), "*.device");
            Array.Sort(links, StringComparer.Ordinal);
            return links;
        }
    }
}
