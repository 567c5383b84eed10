/*
 * Exception type for image transfer errors, with plain, wrapping, format-string and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;


namespace Add.Transfering
{

    [Serializable]
    public class ImageTransferException : Exception
    {
        public ImageTransferException()
        {
        }

        public ImageTransferException(string message) : base(message)
        {
        }

        public ImageTransferException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Formats args with the invariant culture. A placeholder index beyond args throws
        /// FormatException here instead of producing this exception.
        /// </summary>
        public ImageTransferException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        public ImageTransferException(Exception innerException, string format,
            params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args),
            innerException)
        {
        }

        /// <summary>
        /// Lets the runtime restore the exception from SerializationInfo, which [Serializable]
        /// exceptions need.
        /// </summary>
        protected ImageTransferException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
