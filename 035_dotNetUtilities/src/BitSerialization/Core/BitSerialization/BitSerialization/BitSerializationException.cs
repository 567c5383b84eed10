/*
 * Exception used for every serialization failure here; both message constructors run string.Format
 * on the message with args, so literal braces in a message must be escaped.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Utilities.Serializers {
    [Serializable]
    public class BitSerializationException : Exception {
        public BitSerializationException() {}

        public BitSerializationException(Exception innerException, string message, params object[] args)
            : base(string.Format(message, args), innerException) {
        }

        public BitSerializationException(string message, params object[] args)
            : base(string.Format(message, args)) {
        }

        public BitSerializationException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
