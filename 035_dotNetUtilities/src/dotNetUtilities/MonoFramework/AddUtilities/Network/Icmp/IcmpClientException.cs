/*
 * Carries the local endpoint of the failing IcmpClient along with the message. The format
 * overloads build the message with invariant culture, so even a message passed without args is a
 * format string whose literal braces must be doubled. The protected constructor supports
 * deserializing the base exception data.
 */
using System;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;

namespace Add.Utilities
{
    [Serializable]
    public class IcmpClientException : Exception
    {
        /// <summary>
        /// Left null by the parameterless and serialization constructors.
        /// </summary>
        public IPEndPoint EndPoint { get; set; }

        public IcmpClientException() {}

        protected IcmpClientException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public IcmpClientException(IPEndPoint endPoint, string message) : base(message)
        {
            EndPoint = endPoint;
        }

        public IcmpClientException(IPEndPoint endPoint, string message, Exception innerException)
            : base(message, innerException)
        {
            EndPoint = endPoint;
        }

        public IcmpClientException(IPEndPoint endPoint, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
            EndPoint = endPoint;
        }

        public IcmpClientException(IPEndPoint endPoint, Exception innerException, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
        {
            EndPoint = endPoint;
        }
    }
}
