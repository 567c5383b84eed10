/*
 * Exception type for secure storage failures, with the usual constructors: none, message, message
 * with inner cause, and serialization.
 */
using System;
namespace Add.SecureStorage
{
	public class SecureStorageException : global::System.Exception
	{
		public SecureStorageException()
		{
		}

		public SecureStorageException(string message) : base(message)
		{
		}

		/// <summary>
		/// errorCode defaults to 1 when callers omit it.
		/// </summary>
		public SecureStorageException(string message, global::System.Exception innerException, int errorCode = 1) : base(message, innerException)
		{
		}

		protected SecureStorageException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
