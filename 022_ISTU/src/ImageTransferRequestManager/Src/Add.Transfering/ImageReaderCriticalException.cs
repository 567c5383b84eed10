/*
 * Exception type for critical image-reader failures, with plain, wrapping, format-string and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Add.Transfering
{
    [Serializable]
    public class ImageReaderCriticalException : Exception
    {
        public ImageReaderCriticalException()
        {
        }
        public ImageReaderCriticalException(string message)
            : base(message)
        {
        }
        public ImageReaderCriticalException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Builds the message with string.Format under the invariant culture, so numbers in args
        /// render the same on every machine. A placeholder index beyond args throws FormatException
        /// from this constructor.
        /// </summary>
        public ImageReaderCriticalException(string format,
            params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
        public ImageReaderCriticalException(Exception innerException,
            string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args),
            innerException)
        {
        }

        /// <summary>
        /// A [Serializable] exception needs this constructor so the runtime can rebuild it during
        /// deserialization.
        /// </summary>
        protected ImageReaderCriticalException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
