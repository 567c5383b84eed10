/*
 * Exception for encryption and key failures that carries an ExceptionType classifying the error.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	[Serializable]
	public class EncryptionException : Exception
	{
		/// <summary>
		/// Тип исключения
		/// </summary>
		public ExceptionType ExceptionType { get; private set; }

		/// <summary>
		/// The message is formatted with the args through string.Format.
		/// </summary>
		public EncryptionException(ExceptionType exceptionType, string message, params object[] args) : base(string.Format(message, args))
		{
			ExceptionType = exceptionType;
		}

		public EncryptionException(Exception innerException, string message, ExceptionType exceptionType) : base(message, innerException)
		{
			ExceptionType = exceptionType;
		}

		/// <summary>
		/// A deserialized instance does not restore its type and reports ExceptionType.Unknown.
		/// </summary>
		protected EncryptionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ExceptionType = ExceptionType.Unknown;
		}
	}
}
