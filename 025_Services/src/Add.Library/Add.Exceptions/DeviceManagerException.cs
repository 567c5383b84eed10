/*
 * An exception type with the four usual constructors, each passing straight to Exception; the one
 * taking SerializationInfo and StreamingContext restores an instance when a serialized copy is
 * read back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Add.Interfaces
{
    [Serializable]
    public class DeviceManagerException : Exception
    {
        public DeviceManagerException()
        {
        }

        public DeviceManagerException(string message)
            : base(message)
        {
        }

        public DeviceManagerException(string message, Exception ex)
            : base(message, ex)
        {
        }

        public DeviceManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
