using System;
using System.Runtime.Serialization;

namespace Add.CsdModem
{
    /// <summary>
    /// An error of the CSD modem: the serial port or an AT command failed.
    /// </summary>
    [Serializable]
    public class CsdModemException : Exception
    {
        public CsdModemException(string message) : base(message) {}

        public CsdModemException(string message, Exception inner) : base(message, inner) {}

        protected CsdModemException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
