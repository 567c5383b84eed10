/*
 * Holds the five-byte security header, one control byte followed by a 4-byte frame counter stored
 * most significant byte first, and converts it to and from bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public class SecurityHeader
    {
        public const int LENGTH = 5;

        private const byte SIZE_OF_BYTE = 1;
        private const byte SIZE_OF_UINT = 4;

        public byte SecurityControl { get; set; }
        public uint FrameCounter { get; set; }

        public SecurityHeader(byte securityControl, uint frameCounter)
        {
            this.SecurityControl = securityControl;
            this.FrameCounter = frameCounter;
        }

        /// <summary>
        /// Requires exactly five bytes, else throws ArgumentException. Bytes 4, 3, 2 and 1 fill the
        /// array in that order, so 30 00 00 00 05 gives control 0x30 and counter 5 on a
        /// little-endian host.
        /// </summary>
        public SecurityHeader(IEnumerable<byte> bytes)
        {
            if(bytes.Count() != LENGTH)
            {
                throw new ArgumentException(string.Format("lenght of bytes must be {0}", LENGTH));
            }

            this.SecurityControl = bytes.ElementAt(0);

            var array = new byte[SIZE_OF_UINT];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = bytes.ElementAt(LENGTH - i - 1);
            }
            this.FrameCounter = BitConverter.ToUInt32(array, 0);
        }

        public byte[] ToArray()
        {
            return ToArray(this.SecurityControl, this.FrameCounter);
        }

        /// <summary>
        /// Inverse of the byte constructor: (0x30, 258) gives 30 00 00 01 02.
        /// </summary>
        public static byte[] ToArray(byte securityControl, uint frameCounter)
        {
            var list = new List<byte>(LENGTH) { securityControl };
            list.AddRange(BitConverter.GetBytes(frameCounter).Reverse());

            return list.ToArray();
        }

        public override string ToString()
        {
            // For example, control 0x30 with counter 258 prints 0x3000000102.
            return $"0x{string.Join("",Array.ConvertAll<byte, string>(this.ToArray(), x => x.ToString("X2")))}";
        }
    }
}
