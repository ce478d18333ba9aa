/*
 * Exception type for HID errors, with the standard message, inner-exception and serialization
 * constructors, each passing straight to System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Zalvazo.Hid
{
    [Serializable()]
    public class HidException : System.Exception
    {
        public HidException() : base() { }
        public HidException(string message) : base(message) { }
        public HidException(string message, System.Exception innerException) : base(message, innerException) { }
        protected HidException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
