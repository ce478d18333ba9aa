/*
 * Exception type for failures in node visiting; with no arguments it carries a fixed default
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace BraveRia
{
    [Serializable]
    public class EnumNodesException : Exception
    {
        public EnumNodesException() : base(DefaultMsg()) {}
        public EnumNodesException(string message) : base(message) {}
        public EnumNodesException(string message, Exception innerException) : base(message, innerException) {}
        protected EnumNodesException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        static private string DefaultMsg()
        {
            return "Node visitor exception thrown";
        }
    }
}
