/*
 * Exception type for alarm notification failures. It has the usual message and inner-exception
 * constructors, plus the serialization constructor that lets it be rebuilt after crossing a
 * serialization boundary.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Interfaces
{
    [Serializable]
    public class AlarmsNotificationServiceException : Exception
    {
        public AlarmsNotificationServiceException() { }
        public AlarmsNotificationServiceException(string message) : base(message) { }
        public AlarmsNotificationServiceException(string message, Exception ex) : base(message, ex) { }
        public AlarmsNotificationServiceException(SerializationInfo info,
                                                  StreamingContext context) : base(info,context) { }
    }
}
