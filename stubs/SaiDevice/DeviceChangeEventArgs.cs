// Stand-in for the device list's plug/unplug event data (SaiDevice.DeviceChangeEventArgs): these
// machines have no game controller; see DeviceList.cs.
using System;

namespace SaiDevice
{
    public class DeviceChangeEventArgs : EventArgs
    {
        private readonly Device device;

        public DeviceChangeEventArgs(Device device)
        {
            this.device = device;
        }

        public Device Device
        {
            get { return device; }
        }
    }
}
