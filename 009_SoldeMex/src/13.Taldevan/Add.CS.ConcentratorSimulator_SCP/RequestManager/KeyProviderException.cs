using System;
using System.Runtime.Serialization;

namespace SoldeMex.RequestManager
{
	/// <summary>
	/// The exception is thrown by IKeyProvider implementation when some problems with keys are detected
	/// </summary>
	[Serializable]
	public class KeyProviderException : Exception
	{
		/// <summary>
		/// Standard constructor
		/// </summary>
		public KeyProviderException()
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		public KeyProviderException(string message) : base(message)
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		/// <param name="innerException">Exception wrapped by the KeyProviderException</param>
		public KeyProviderException(string message, Exception innerException) : base(message, innerException)
		{ /* do nothing */ }
		
		/// <summary>
		/// Standard initialization constructor
		/// </summary>
		/// <param name="info">Initialization information</param>
		/// <param name="context">Streaming context for deserialization</param>
		protected KeyProviderException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ /* do nothing */ }
	}

	/// <summary>
	/// The exception is thrown by IKeyProvider implementation when the key cannot be found for specific key_id value
	/// </summary>
	[Serializable]
	public class KeyProviderKeyNotFoundException : KeyProviderException
	{
		/// <summary>
		/// Standard constructor
		/// </summary>
		public KeyProviderKeyNotFoundException()
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		public KeyProviderKeyNotFoundException(string message) : base(message)
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		/// <param name="innerException">Exception wrapped by the KeyProviderKeyNotFoundException</param>
		public KeyProviderKeyNotFoundException(string message, Exception innerException) : base(message, innerException)
		{ /* do nothing */ }

		/// <summary>
		/// Standard initialization constructor
		/// </summary>
		/// <param name="info">Initialization information</param>
		/// <param name="context">Streaming context for deserialization</param>
		protected KeyProviderKeyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ /* do nothing */ }
	}

	/// <summary>
	/// The exception is thrown when the application attempts to use the IKeyProvider implementation being not loaded or initialized. 
	/// </summary>
	[Serializable]
	public class KeyProviderNotLoadedException : KeyProviderException
	{
		/// <summary>
		/// Standard constructor
		/// </summary>
		public KeyProviderNotLoadedException()
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		public KeyProviderNotLoadedException(string message) : base(message)
		{ /* do nothing */ }

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="message">Special message string</param>
		/// <param name="innerException">Exception wrapped by the KeyProviderNotLoadedException</param>
		public KeyProviderNotLoadedException(string message, Exception innerException) : base(message, innerException)
		{ /* do nothing */ }

		/// <summary>
		/// Standard initialization constructor
		/// </summary>
		/// <param name="info">Initialization information</param>
		/// <param name="context">Streaming context for deserialization</param>
		protected KeyProviderNotLoadedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ /* do nothing */ }
	}
}
