/*
 * Exception type for transport failures with the usual constructor set, including the protected
 * serialization constructor a [Serializable] exception needs to be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Add.InterfacesEx
{
	[Serializable]
	public class TransportException : Exception {
		public TransportException() {}

		public TransportException(string message) : base(message) {}

		public TransportException(string message, Exception inner) : base(message, inner) {}

		protected TransportException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
} // namespace Add.InterfacesEx
