namespace Add.HDLC.DLLayerCore
{
    internal class MacControlField
    {
        /// <summary>
        /// The poll/final bit, 0x10.
        /// </summary>
        public const byte IS_POOL_FINAL = 1 << 4;

        public const byte I = 0;
        public const byte RR = 1;
        public const byte RNR = 5;

        /// <summary>
        /// U-frame codes with the poll/final bit clear: SNRM 0x83, DISC 0x43, UA 0x63, DM 0x0F,
        /// FRMR 0x87 and UI 0x03. Compare them with MaskedValue, not with Value.
        /// </summary>
        public const byte SNRM = 1 << 7 | 1 << 1 | 1 << 0;
        public const byte DISC = 1 << 6 | 1 << 1 | 1 << 0;
        public const byte UA = 1 << 6 | 1 << 5 | 1 << 1 | 1 << 0;
        public const byte DM = 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0;
        public const byte FRMR = 1 << 7 | 0 << 6 | 0 << 5 | 1 << 2 | 1 << 1 | 1 << 0;
        public const byte UI = 1 << 1 | 1 << 0;

        public static readonly MacControlField Zero = new MacControlField(0);

        public MacControlField(byte value)
        {
            Value = value;
        }

        public byte Value { get; private set; }

        public byte MaskedValue
        {
            get
            {
                if (IsIControlField())
                {
                    return 0;
                }

                if (IsRrControlField())
                {
                    return (byte)(Value & 0x0F);
                }

                if (IsRnrControlField())
                {
                    return (byte)(Value & 0x0F);
                }

                return (byte)(Value & 0xEF);
            }
        }

        public bool IsPoolFinal
        {
            get { return (Value & IS_POOL_FINAL) != 0; }
        }

        public byte SendSequenceNumber
        {
            get { return (byte)((Value >> 1) & 0x07); }
        }

        public byte ReceiveSequenceNumber
        {
            get { return (byte)((Value >> 5) & 0x07); }
        }

        /// <summary>
        /// Sequence numbers are taken modulo 8. Example: R=3 with poll/final set and S=2 gives 0x60
        /// | 0x10 | 0x04 = 0x74.
        /// </summary>
        public static MacControlField MakeI(byte receiveSequenceNumber, bool isPoolFinal, byte sendSequenceNumber)
        {
            return new MacControlField((byte)(((receiveSequenceNumber & 0x07) << 5) | (isPoolFinal ? IS_POOL_FINAL : 0) | ((sendSequenceNumber & 0x07) << 1)));
        }

        public static MacControlField MakeRr(byte receiveSequenceNumber, bool isPoolFinal)
        {
            return new MacControlField((byte)(((receiveSequenceNumber & 0x07) << 5) | (isPoolFinal ? IS_POOL_FINAL : 0) | RR));
        }

        public static MacControlField MakeUi(bool isPoolFinal)
        {
            return new MacControlField((byte)((isPoolFinal ? IS_POOL_FINAL : 0) | UI));
        }

        private bool IsIControlField()
        {
            return (Value & 1) == 0;
        }

        private bool IsRrControlField()
        {
            return (Value & 0x0F) == RR;
        }

        private bool IsRnrControlField()
        {
            return (Value & 0x0F) == RNR;
        }

        public override string ToString()
        {
            switch (MaskedValue)
            {
                case I:
                    return string.Format("I - S={0}, R={1}, PF={2}", SendSequenceNumber, ReceiveSequenceNumber, IsPoolFinal ? 1 : 0);

                case RR:
                    return string.Format("RR - R={0}, PF={1}", ReceiveSequenceNumber, IsPoolFinal ? 1 : 0);

                case RNR:
                    return string.Format("RNR - R={0}, PF={1}", ReceiveSequenceNumber, IsPoolFinal ? 1 : 0);

                case SNRM:
                    return string.Format("SNRM - P={0}", IsPoolFinal ? 1 : 0);

                case DISC:
                    return string.Format("DISC - P={0}", IsPoolFinal ? 1 : 0);

                case UA:
                    return string.Format("UA - F={0}", IsPoolFinal ? 1 : 0);

                case DM:
                    return string.Format("DM - F={0}", IsPoolFinal ? 1 : 0);

                case FRMR:
                    return string.Format("FRMR - F={0}", IsPoolFinal ? 1 : 0);

                case UI:
                    return string.Format("UI - PF={0}", IsPoolFinal ? 1 : 0);

                // Values whose masked form matches none of the constants land here, for example a
                // supervisory byte whose low nibble is 9.
                default:
                    return "Invalid ControlField";
            }
        }
    }
}
