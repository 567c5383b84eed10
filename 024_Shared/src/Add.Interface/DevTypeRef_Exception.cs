/*
 * An exception type for the DevTypeRef code, offering the standard constructors plus overloads
 * that build the message with string.Format.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Add.DevTypeRef
{
    [Serializable]
    public class DevTypeRefException : Exception
    {
        public DevTypeRefException() { }
        public DevTypeRefException(string message) : base(message) { }
        public DevTypeRefException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// The invariant culture keeps numbers in the formatted message the same whatever the
        /// current thread culture is.
        /// </summary>
        public DevTypeRefException(string format, params object[] args) : base(string.Format(CultureInfo.InvariantCulture, format, args)) { }
        public DevTypeRefException(Exception innerException, string format, params object[] args) : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException) { }
        /// <summary>
        /// This constructor lets serialization rebuild the exception from stored data.
        /// </summary>
        protected DevTypeRefException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
