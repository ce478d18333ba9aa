// Stand-in for the device list's device (SaiDevice.Device): these machines have no game controller.
// A simulated device is a "NAME.device" file in the folder $SIMULATED_DEVICES names (format at the
// top of stubs/native/hid.c); its link name is that file's full path.
namespace SaiDevice
{
    public class Device
    {
        private readonly string linkName;

        internal Device(string linkName)
        {
            this.linkName = linkName;
        }

        public string LinkName
        {
            get { return linkName; }
        }
    }
}
