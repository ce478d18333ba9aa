// Stand-in for the vendor protocol's device link (PriveRio.Device): these machines have no game
// controller. The link name is the path of a simulated device file (stubs/native/hid.c).
namespace PriveRio
{
    public class Device
    {
        private readonly string linkName;

        public Device(string linkName)
        {
            this.linkName = linkName;
        }

        internal string LinkName
        {
            get { return linkName; }
        }
    }
}
