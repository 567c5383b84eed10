using System.Collections.Generic;

namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// HDLC frame check sequence (IEC 62056-46, CRC-16/X.25: polynomial 0x1021 reflected, initial 0xFFFF, complemented).
    /// </summary>
    internal static class Fcs
    {
        private static readonly ushort[] Table = MakeTable();

        private static ushort[] MakeTable()
        {
            ushort[] table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort value = (ushort)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (ushort)((value & 1) != 0 ? (value >> 1) ^ 0x8408 : value >> 1);
                }
                table[i] = value;
            }
            return table;
        }

        /// <summary>
        /// Computes the FCS of <paramref name="length"/> bytes of the buffer from <paramref name="offset"/>;
        /// the low byte is sent first.
        /// </summary>
        public static ushort ComputeFcs(List<byte> buffer, int offset, int length)
        {
            ushort fcs = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                fcs = (ushort)((fcs >> 8) ^ Table[(fcs ^ buffer[i]) & 0xFF]);
            }
            return (ushort)~fcs;
        }
    }
}
