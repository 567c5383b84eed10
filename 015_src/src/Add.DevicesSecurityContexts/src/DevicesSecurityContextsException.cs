/*
 * Exception type raised for parse and validation failures of the security contexts file. Its
 * constructors accept composite format strings and can wrap an inner exception, such as the I/O
 * error that stopped the file from being read.
 */
using System;
using System.Globalization;

namespace Add.DevicesSecurityContexts
{
    [Serializable]
    public class DevicesSecurityContextsException : Exception
    {
        public DevicesSecurityContextsException()
        {
        }

        /// <summary>
        /// Needed so the [Serializable] type can be rebuilt from serialized data.
        /// </summary>
        protected DevicesSecurityContextsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public DevicesSecurityContextsException(string message) : base(message)
        {
        }

        public DevicesSecurityContextsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Formats with the invariant culture, so the message text does not depend on the machine
        /// locale; e.g. format "Bad {0}" with argument 5 yields "Bad 5".
        /// </summary>
        public DevicesSecurityContextsException(string format, params object[] args)
            : base(String.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        public DevicesSecurityContextsException(Exception innerException, String format, params object[] args)
            : base(String.Format(CultureInfo.InvariantCulture, format, args), innerException)
        {
        }
    }
}
