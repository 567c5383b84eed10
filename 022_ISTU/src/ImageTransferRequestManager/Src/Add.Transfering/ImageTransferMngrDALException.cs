/*
 * Exception type carrying a message, an optional inner exception, or a message formatted from
 * arguments, plus a serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;


namespace Add.Transfering
{

    [Serializable]
    public class ImageTransferMngrDALException : Exception
    {
        public ImageTransferMngrDALException()
        {
        }

        public ImageTransferMngrDALException(string message) : base(message)
        {
        }

        public ImageTransferMngrDALException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Formats args under the invariant culture, so the message text does not vary with the
        /// thread's culture. A bad placeholder index throws FormatException instead.
        /// </summary>
        public ImageTransferMngrDALException(string format,
            params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        public ImageTransferMngrDALException(Exception innerException,
            string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args),
            innerException)
        {
        }

        /// <summary>
        /// This constructor lets the [Serializable] exception be rebuilt from SerializationInfo
        /// during deserialization.
        /// </summary>
        protected ImageTransferMngrDALException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
