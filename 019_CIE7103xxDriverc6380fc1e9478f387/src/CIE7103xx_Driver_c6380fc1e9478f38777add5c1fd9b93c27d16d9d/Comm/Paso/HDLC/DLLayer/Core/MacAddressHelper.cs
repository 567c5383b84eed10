using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// HDLC addresses are 1, 2 or 4 bytes. Each byte carries 7 address bits in its upper bits, and
    /// bit 0 is set only on the last byte.
    /// </summary>
    internal static class MacAddressHelper
    {
        /// <summary>
        /// Reads the HDLC address from the beginning of buffer.
        /// </summary>
        /// <remarks>
        /// Length of the buffer should be at least 1 byte.
        /// </remarks>
        /// <param name="buffer">Buffer to read the address from.</param>
        /// <returns>Parsed HDLC address or null, if the HDLC address field doesn't contain a valid address.</returns>
        public static byte[] ReadAddress(List<byte> buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            List<byte> address = new List<byte>();
            int addressBytes = 0;
            bool isLastByte;
            do
            {
                // The buffer index is not checked here. Callers must guarantee that up to 4 bytes
                // are available from offset, or List indexing throws.
                byte value = buffer[offset++];
                address.Add((byte)(value >> 1));
                addressBytes++;
                isLastByte = (value & 0x01) != 0;
            }
            while ((!isLastByte) && (addressBytes < 4));

            if (!isLastByte)
            {
                // Address contains more than 4 bytes. The address is not valid.
                return null;
            }

            // Only 1-, 2- and 4-byte addresses are returned, which is the same set CheckAddress
            // allows.
            if (addressBytes == 3)
            {
                // The third byte of a two-byte address is only used for extension bit transfer.
                // The structure is incorrect.
                return null;
            }

            return address.ToArray();
        }

        /// <summary>
        /// Writes address to the end of buffer using HDLC encoding.
        /// </summary>
        /// <param name="value">Address to write.</param>
        /// <param name="buffer">Buffer to write the address to.</param>
        public static void WriteAddress(byte[] value, List<byte> buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            CheckAddress(value);

            // CheckAddress keeps every byte at 127 or less, so the shift loses no bit. Example:
            // {0x01, 0x10} is written as 02 21.
            buffer.AddRange(value.Select(b => (byte)(b << 1)));
            buffer[buffer.Count - 1] |= 0x1;
        }

        /// <summary>
        /// Validates HDLC address.
        /// </summary>
        /// <param name="value">Address to validate.</param>
        public static void CheckAddress(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            int len = value.Length;
            if ((len < 1 || len > 2) && (len != 4))
            {
                throw new ArgumentException("value");
            }

            if (value.Any(b => b > 127))
            {
                throw new ArgumentException("value");
            }
        }
    }
}
