using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Add.Lng
{
	/// <summary>
	///     Lng-file exceptions.
	/// </summary>
	/// <seealso cref="LngFile"/>
	[Serializable]
	public class LngException : Exception
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class.
		/// </summary>
		public LngException()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public LngException(string message) : base(message)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class with a specified error message and
		///     a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public LngException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class for format and args parameters.
		/// </summary>
		/// <param name="format">The message that describes the error, in a .NET composite format string.</param>
		/// <param name="args">An System.Object array containing zero or more objects to format.</param>
		/// <seealso cref="string.Format(IFormatProvider, string, object[])" />
		public LngException(string format, params object[] args) : base(string.Format(CultureInfo.InvariantCulture, format, args))
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class
		///     with a specified error message and format and args parameters used to construct a message,
		///     and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		/// <param name="format">The message that describes the error, in a .NET composite format string.</param>
		/// <param name="args">An System.Object array containing zero or more objects to format.</param>
		/// <seealso cref="string.Format(IFormatProvider, string, object[])" />
		public LngException(Exception innerException, string format, params object[] args) : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
		{
		}

#if !MONO
		/// <summary>
		///     Initializes a new instance of the <see cref="LngException"/> class with a specified
		///     serialized data.
		/// </summary>
		/// <param name="info">
		///     The object that holds the serialized object data. 
		/// </param>
		/// <param name="context">
		///     The contextual information about the source or destination.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).
		/// </exception>
		/// <exception cref="SerializationException">
		///     The class name is null or <see cref="Exception.HResult"/> is zero (0).
		/// </exception>
		protected LngException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
#endif
	}
}
