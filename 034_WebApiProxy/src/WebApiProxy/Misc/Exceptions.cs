/*
 * Defines NotFoundException and WebApiException, which have identical constructor sets. Each
 * offers plain, wrapped and composite-format messages, plus the serialization constructor used
 * when a Serializable exception is rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Add.SIMS.WebApi
{
    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }

        public NotFoundException(string message) : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// A call with a single string binds to the (string) overload instead, which leaves
        /// placeholders as written. When args are given, string.Format throws FormatException on
        /// malformed braces.
        /// </summary>
        public NotFoundException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first here, unlike in the (string, Exception) overload.
        /// </summary>
        public NotFoundException(Exception innerException, string format, params object[] args) : base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// Lets formatters that honour Serializable rebuild the exception from its stored fields.
        /// </summary>
        public NotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class WebApiException : Exception
    {
        public WebApiException()
        {
        }

        public WebApiException(string message) : base(message)
        {
        }

        public WebApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public WebApiException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        /// <summary>
        /// Same ordering rule as the NotFoundException overload: the inner exception first, then
        /// the format and its arguments.
        /// </summary>
        public WebApiException(Exception innerException, string format, params object[] args) : base(string.Format(format, args), innerException)
        {
        }

        public WebApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
