/*
 * Models an ICMP message as type, code, checksum and payload. One constructor builds an outgoing
 * packet and computes its checksum; the other parses received bytes and keeps the checksum as
 * sent. ToBytes lays out the four-byte header followed by Data, GetChecksum works from that same
 * layout, and equality compares all four fields.
 */
using System;
using Add.Utilities.Extensions;

namespace Add.Utilities
{
    public class IcmpPacket
    {
        public readonly byte Type;
        public readonly byte Code;
        public readonly UInt16 Checksum;
        public readonly byte[] Data;

        /// <summary>
        /// Конструктор пакетов с любой полезной нагрузкой
        /// </summary>
        /// <param name="type">тип пакета</param>
        /// <param name="code">код пакета</param>
        /// <param name="data">полезная нагрузка</param>
        public IcmpPacket(byte type, byte code, byte[] data)
        {
            Type = type;
            Code = code;
            Data = data;

            // This runs while Checksum is still 0, so ToBytes yields the packet with a zero
            // checksum field, which is what the sum is taken over.
            Checksum = GetChecksum();
        }

        /// <summary>
        /// Конструктор пакетов типа Echo-response
        /// </summary>
        /// <param name="data">байты icmp-пакета без ip-header части</param>
        public IcmpPacket(byte[] data)
        {
            Type = data[0];
            Code = data[1];
            // The checksum is taken as received and not recomputed.
            Checksum = BitConverter.ToUInt16(data, 2);

            // Data is everything after the four-byte header; for echo messages that is the
            // identifier and sequence number followed by the payload. Input shorter than four
            // bytes makes this constructor throw.
            Data = new byte[data.Length - 4];
            Buffer.BlockCopy(data, 4, Data, 0, data.Length - 4);
        }

        private UInt16 GetChecksum()
        {
            UInt32 chcksm = 0;

            byte[] packet = ToBytes();

            int packetsize = packet.Length;

            if (packetsize % 2 > 0)
            {
                packet = packet.FillEnd(packetsize + 1, 0);
            }

            for (int i = 0; i < packetsize; i += 2)
            {
                chcksm += Convert.ToUInt32(BitConverter.ToUInt16(packet, i));
            }

            // Folds carries back into the low 16 bits. A sum of 0x12345 becomes 0x1 + 0x2345 =
            // 0x2346, the second add catches any new carry, and the complement truncated to 16
            // bits gives 0xDCB9.
            chcksm = (chcksm >> 16) + (chcksm & 0xffff);
            chcksm += (chcksm >> 16);
            return (UInt16)(~chcksm);
        }

        public byte[] ToBytes()
        {
            byte[] packet = new byte[Data.Length + 4];

            Buffer.BlockCopy(BitConverter.GetBytes((Int16)Type), 0, packet, 0, 1);
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)Code), 0, packet, 1, 1);
            // Written with BitConverter, matching how the parse constructor reads it, so parsing
            // and ToBytes agree on byte order.
            Buffer.BlockCopy(BitConverter.GetBytes(Checksum), 0, packet, 2, 2);
            Buffer.BlockCopy(Data, 0, packet, 4, Data.Length);

            return packet;
        }

        private string GetTypeDescription()
        {
            // 8 and 0 are the ICMPv4 echo request and reply types, and 128 and 129 the ICMPv6
            // ones; other types get no label.
            switch (Type)
            {
                case 8:
                case 128: // Echo-request
                    return "(echo)";
                case 0:
                case 129: // Echo-response
                    return "(echo response)";
                default:
                    return string.Empty;
            }
        }

        protected bool Equals(IcmpPacket other)
        {
            return Type == other.Type && Code == other.Code && Checksum == other.Checksum && Equals(Data, other.Data);
        }

        public static bool operator ==(IcmpPacket left, IcmpPacket right)
        {
            // The static object.Equals handles null on either side before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(IcmpPacket left, IcmpPacket right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as IcmpPacket;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Type.GetHashCode();
                hashCode = (hashCode * 397) ^ Code.GetHashCode();
                hashCode = (hashCode * 397) ^ Checksum.GetHashCode();
                hashCode = (hashCode * 397) ^ (Data != null ? Data.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // A reply prints as, for example, "0(echo response);0;<checksum>;<hex data>".
            return string.Format("{0}{1};{2};{3};{4}", Type, GetTypeDescription(), Code, Checksum, ReadableByteConverter.ByteArrayToHexString(Data));
        }
    }
}
