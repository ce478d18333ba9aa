/*
 * Exception a node's Persist override may throw for invalid attributes; Base.PersistNode catches
 * it and returns false.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BraveRia
{
    [Serializable]
    public class InvalidNodeException : Exception
    {
        public InvalidNodeException() { }
        public InvalidNodeException(string str) : base(str) { }
        public InvalidNodeException(string str, Exception inner) : base(str, inner) { }
        protected InvalidNodeException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
    }
}
