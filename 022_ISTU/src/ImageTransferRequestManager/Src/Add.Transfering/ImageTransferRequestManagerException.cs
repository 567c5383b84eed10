/*
 * Exception type offering the standard constructor set plus two overloads that build their message
 * from a format string and arguments.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;


namespace Add.Transfering
{

    /// <summary>
    /// Represents errors that occur during ImageTransferRequestManager
    /// functions execution.
    /// </summary>
    [Serializable]
    public class ImageTransferRequestManagerException : Exception
    {
        public ImageTransferRequestManagerException()
        {
        }
        public ImageTransferRequestManagerException(string message)
            : base(message)
        {
        }
        public ImageTransferRequestManagerException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Uses string.Format with CultureInfo.InvariantCulture, so numeric and date arguments
        /// render identically regardless of machine settings. A placeholder with no matching
        /// argument throws FormatException.
        /// </summary>
        public ImageTransferRequestManagerException(string format,
            params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
        /// <summary>
        /// Same formatting as the overload above, but also keeps innerException as the cause.
        /// </summary>
        public ImageTransferRequestManagerException(Exception innerException,
            string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args),
            innerException)
        {
        }

        /// <summary>
        /// The runtime calls this when deserializing the exception, which the [Serializable]
        /// attribute requires.
        /// </summary>
        protected ImageTransferRequestManagerException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

}
