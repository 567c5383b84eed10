/*
 * Defines the exception type for COSEM protocol errors, such as a rejected date-time length when
 * decoding a data notification; every constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SelraNix
{
    [Serializable]
    public class CosemException : Exception
    {
        public CosemException() : base()
        {
        }

        public CosemException(string message) : base(message)
        {
        }

        public CosemException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing an instance; it restores the message and inner exception through
        /// the base constructor.
        /// </summary>
        protected CosemException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
