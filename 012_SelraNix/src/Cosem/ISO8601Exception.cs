/*
 * Defines the exception ISO8601 throws for formatting and parsing failures, keeping the inner
 * exception when a lower-level error is wrapped; every constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SelraNix
{
    [Serializable]
    public class ISO8601Exception : Exception
    {
        public ISO8601Exception()
            : base()
        {
        }

        public ISO8601Exception(string message)
            : base(message)
        {
        }

        public ISO8601Exception(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing an instance; the base constructor restores its state.
        /// </summary>
        protected ISO8601Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
