/*
 * Exception type for control point manager failures. Besides message and inner-exception
 * constructors, it has the serialization constructor needed to restore it after serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Interfaces
{
    [Serializable]
    public class CPManagerException : Exception
    {
        public CPManagerException() { }
        public CPManagerException(string message) : base(message) { }
        public CPManagerException(string message, Exception ex) : base(message, ex) { }
        public CPManagerException(SerializationInfo info,
                                                      StreamingContext context) : base(info, context) { }
    }
}
