/*
 * Exception type for image-reader errors, with plain, wrapping, format-string and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;


namespace Add.Transfering
{

    [Serializable]
    public class ImageReaderException : Exception
    {
        public ImageReaderException()
        {
        }
        public ImageReaderException(string message)
            : base(message)
        {
        }
        public ImageReaderException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        public ImageReaderException(string format,
            params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
        /// <summary>
        /// Wraps innerException and builds the message from format and args under invariant-culture
        /// formatting.
        /// </summary>
        public ImageReaderException(Exception innerException,
            string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args),
            innerException)
        {
        }

        /// <summary>
        /// This deserialization constructor is required for the [Serializable] attribute to
        /// round-trip the exception.
        /// </summary>
        protected ImageReaderException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

}
