/*
 * Exception whose message is built by String.Format from a format string and arguments, optionally
 * wrapping an inner exception.
 */
using System;

namespace DorlaNex.Common.Types
{
	public class PrimeDeviceInterfaceException : Exception
	{
		/// <summary>
		/// The message is a composite format string, so literal braces must be doubled or
		/// String.Format throws FormatException.
		/// </summary>
		public PrimeDeviceInterfaceException(string message, params object[] args) 
			: base(String.Format(message, args))
		{
		}

		public PrimeDeviceInterfaceException(Exception innerException, string message, params object[] args)
			: base(String.Format(message, args), innerException) { }
	}
}
