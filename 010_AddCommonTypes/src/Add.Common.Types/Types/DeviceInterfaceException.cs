/*
 * Exception raised for device interface failures, carrying a category code beside the message and
 * an optional inner exception.
 */
using System;
using DorlaNex.Common.Types;

namespace DorlaNex.Common.Types
{
    public class DeviceInterfaceException : Exception
	{ 
		/// <summary>
		/// Settable after construction, so a handler can change the category before rethrowing.
		/// </summary>
		public DeviceInterfaceExceptionType ExceptionType { get; set; }

        public DeviceInterfaceException(string message, DeviceInterfaceExceptionType type) 
			: base(message)
        {
            ExceptionType = type;
        }

        public DeviceInterfaceException(string message, DeviceInterfaceExceptionType type, Exception innerException)
			: base(message, innerException)
		{
		    ExceptionType = type;
        }
    }
}
