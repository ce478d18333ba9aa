// Stand-in for the vendor protocol's error (PriveRio.DeviceException): thrown when the simulated
// device is gone (its file deleted) or its description lacks what was asked.
using System;

namespace PriveRio
{
    [Serializable]
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }
}
