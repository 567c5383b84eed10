/*
 * Packs and unpacks the 16-bit HDLC frame format word. Bits 12-15 hold the format type, bit 11 the
 * segmentation flag and bits 0-10 the frame length, which caps the length at 2047.
 */
using System;

namespace Add.HDLC.DLLayerCore
{
    internal class MacFrameFormat
    {
        public ushort Value { get; private set; }

        public byte FormatType
        {
            get { return (byte)(Value >> 12); }
        }

        public bool Segmentation
        {
            get { return (Value & (1 << 11)) != 0; }
        }

        public ushort FrameLength
        {
            get { return (ushort)(Value & 0x7FF); }
        }

        public MacFrameFormat(ushort value)
        {
            Value = value;
        }

        public MacFrameFormat(byte formatType, bool segmentation, ushort frameLength)
        {
            if (formatType > 0x0F)
            {
                throw new ArgumentException("formatType");
            }

            if (frameLength > 0x7FF)
            {
                throw new ArgumentException("frameLength");
            }

            // Example: type 10, no segmentation and length 7 give 0xA007.
            Value = (ushort)((formatType << 12) | (segmentation ? (1 << 11) : 0) | frameLength);
        }

        public override string ToString()
        {
            return string.Format("T={0},S={1},L={2}", FormatType, Segmentation ? 1 : 0, FrameLength);
        }
    }
}
