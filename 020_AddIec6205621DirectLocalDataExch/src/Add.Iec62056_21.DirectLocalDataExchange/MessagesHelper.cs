/*
 * Builds and parses the text messages of the opening handshake: the request addressed to a device,
 * the identification reply, and the four-character acknowledgement that carries protocol,
 * baud-rate and mode characters. Baud rates travel as the single character that is the underlying
 * value of Baudrate, so casts convert between the two in both directions. The request builder
 * throws ArgumentException on a bad address, and the parsers throw InvalidOperationException on
 * malformed input.
 */
using System;
using System.Linq;
using System.Text;

namespace Add.Iec62056_21.DirectLocalDataExchange
{
    public static class MessagesHelper
    {
        /// <summary>
        /// Returns null when the address is acceptable, which includes null or empty; otherwise it
        /// returns a short reason. An address may hold up to 32 letters, digits or spaces.
        /// </summary>
        private static string CheckDeviceAddress(string deviceAddress)
        {
            if (string.IsNullOrEmpty(deviceAddress))
                return null;

            if (deviceAddress.Length > 32)
                return "DeviceAdddress too long";

            if (deviceAddress.Any(ch => ch != ' ' && !char.IsLetterOrDigit(ch)))
                return "Unsupported character";

            return null;
        }

        public static string MakeRequestMessage(string deviceAddress)
        {
            // An empty or null address passes and yields "/?!".
            if (CheckDeviceAddress(deviceAddress) != null)
                throw new ArgumentException("addressError");

            return string.Format("/?{0}!", deviceAddress);
        }

        public static string MakeAckMessage(char protoCtrl, Baudrate baudrate, char modeCtrl)
        {
            var baudrateCh = (char) baudrate;
            // The leading space is only a placeholder byte that is then overwritten with 0x06
            // (ACK); for '2', Bd9600 and '2' the result is 06 '2' '5' '2'.
            var buf = ASCIIEncoding.ASCII.GetBytes(string.Format(" {0}{1}{2}", protoCtrl, baudrateCh, modeCtrl));
            buf[0] = 0x06;
            return Encoding.ASCII.GetString(buf);
        }

        public static void ParseIdentificationMessage(string message, out string manufacturer, out Baudrate baudrate,
            out string wMode, out string identification)
        {
            manufacturer = null;
            baudrate = Baudrate.Bd300;
            wMode = null;
            identification = null;

            // At least '/', three manufacturer characters and the baud-rate character are needed.
            if (message.Length < 5)
                throw new InvalidOperationException("Message too short");
            if (message[0] != '/')
                throw new InvalidOperationException("Invalid IdentificationMessage header");

            manufacturer = message.Substring(1, 3);
            baudrate = (Baudrate) message[4];
            string s = message.Substring(5);
            if (s.Length > 16)
                throw new InvalidOperationException("Identification too long");

            var chs = new System.Collections.Generic.List<char>();
            // Each backslash pair adds one mode character; for /ABC5\2XYZ this gives manufacturer
            // "ABC", Bd9600, mode "2" and identification "XYZ".
            while (s.StartsWith(@"\"))
            {
                if (s.Length < 2)
                    throw new InvalidOperationException("Invalid IdentificationMessage mode");
                chs.Add(s[1]);
                s = s.Substring(2);
            }

            wMode = new string(chs.ToArray());

            identification = s;
        }

        public static void ParseAckMessage(string message, out char protoCtrl, out Baudrate baudrate, out char modeCtrl)
        {
            // The out parameters are assigned only after both checks pass, and the first character
            // must be the ACK code 6.
            if (message.Length != 4)
                throw new InvalidOperationException("Invalid message length");
            if (message[0] != 6)
                throw new InvalidOperationException("Invalid IdentificationMessage header");

            protoCtrl = message[1];
            baudrate = (Baudrate) message[2];
            modeCtrl = message[3];
        }
    }
}
