/*
 * Represents a general block transfer APDU carrying one block of a larger message, with list and
 * stream encoders that produce the same layout. The encoded form is the tag, one control byte
 * packing the window size with the streaming and last-block flags, the 16-bit block number and
 * acknowledged block number, then a length-prefixed run of raw bytes. The InternalDecode pair
 * reads everything after the tag, unpacks the control byte with masks and always returns a
 * non-null BlockData list. ToString prints the fields and a hex dump of the data.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Encoding (Green book):
    /// General-Block-Transfer ::= SEQUENCE
    /// {
    ///     block-control Unsigned8,
    ///     block-number Unsigned16,
    ///     block-number-ack Unsigned16,
    ///     block-data OCTET STRING
    /// }
    ///
    /// block-control bits:
    ///     bit 7 last-block,
    ///     bit 6 streaming,
    ///     bits 0..5 window
    /// </summary>
    public class GeneralBlockTransferApdu : CosemApdu
    {
        /// <summary>
        /// Window size, held in the low six bits of the control byte; decoding masks it with 0x3f,
        /// so only 0 to 63 come back unchanged after a round trip.
        /// </summary>
        public byte Window = 0;

        /// <summary>
        /// Streaming flag, bit 6 (0x40) of the control byte.
        /// </summary>
        public bool Streaming = false;

        /// <summary>
        /// Last-block flag, bit 7 (0x80) of the control byte.
        /// </summary>
        public bool LastBlock = false;

        /// <summary>
        /// Gets blockNumber parameter.
        /// </summary>
        public ushort BlockNumber;

        /// <summary>
        /// Gets blockNumberAck parameter.
        /// </summary>
        public ushort BlockNumberAck = 0;

        /// <remarks>
        /// In encoding the BlockLength value is added automatically.
        /// </remarks>
        public List<byte> BlockData;

        public override ApduType Type
        {
            get { return ApduType.GeneralBlockTransfer; }
        }

        public GeneralBlockTransferApdu()
        {
            // Default numbering starts at block 1, while the acknowledged number stays 0 and both
            // flags stay clear.
            BlockNumber = 1;
        }

        public GeneralBlockTransferApdu(byte window, bool streaming, bool lastBlock, ushort blockNumber, ushort blockNumberAck, List<byte> blockData)
        {
            Window = window;
            Streaming = streaming;
            LastBlock = lastBlock;
            BlockNumber = blockNumber;
            BlockNumberAck = blockNumberAck;
            // The list is stored by reference, not copied.
            BlockData = blockData;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            // Builds the control byte by adding the window and the flag bits; for example, window
            // 5 with streaming set and last block clear gives 5 + 0x40 = 0x45.
            AxdrHelper.EncodeUInt8((byte)(Window + (Streaming ? 0x40 : 0) + (LastBlock ? 0x80 : 0)), buf);
            AxdrHelper.EncodeUInt16(BlockNumber, buf);
            AxdrHelper.EncodeUInt16(BlockNumberAck, buf);

            // A null BlockData is written as a zero length with no bytes, so it decodes back as an
            // empty list rather than null.
            if (BlockData == null)
            {
                AxdrHelper.EncodeLength(0, buf);
                return;
            }

            // The length prefix goes before the bytes so the decoder knows how many bytes to read.
            AxdrHelper.EncodeLength(BlockData.Count, buf);
            foreach (var value in BlockData)
                AxdrHelper.EncodeUInt8(value, buf);
        }

        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            // Stream counterpart with the same byte layout as the list overload.
            AxdrHelper.EncodeUInt8((byte)(Window + (Streaming ? 0x40 : 0) + (LastBlock ? 0x80 : 0)), stream);
            AxdrHelper.EncodeUInt16(BlockNumber, stream);
            AxdrHelper.EncodeUInt16(BlockNumberAck, stream);

            if (BlockData == null)
            {
                AxdrHelper.EncodeLength(0, stream);
                return;
            }

            AxdrHelper.EncodeLength(BlockData.Count, stream);
            foreach (var value in BlockData)
                AxdrHelper.EncodeUInt8(value, stream);
        }

        #region Decoding static methods

        internal static GeneralBlockTransferApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // The caller has already read the tag, so the first byte here is the control byte.
            byte header = AxdrHelper.DecodeUInt8(ref en);
            ushort blockNumber = AxdrHelper.DecodeUInt16(ref en);
            ushort blockNumberAck = AxdrHelper.DecodeUInt16(ref en);
            
            // Reads exactly the announced number of bytes one at a time; a length of zero yields
            // an empty list.
            int blockDataLength = AxdrHelper.DecodeLength(ref en);
            List<byte> blockData = new List<byte>();
            for (int i = 0; i < blockDataLength; i ++)
                blockData.Add(AxdrHelper.DecodeUInt8(ref en));

            // Unpacks the control byte with masks; 0x45 gives window 5, streaming true and last
            // block false.
            return new GeneralBlockTransferApdu(
                (byte)(header & 0x3f), (header & 0x40) != 0, (header & 0x80) != 0,
                blockNumber, blockNumberAck, blockData);
        }

        internal static GeneralBlockTransferApdu InternalDecode(Stream stream)
        {
            byte header = AxdrHelper.DecodeUInt8(stream);
            ushort blockNumber = AxdrHelper.DecodeUInt16(stream);
            ushort blockNumberAck = AxdrHelper.DecodeUInt16(stream);

            int blockDataLength = AxdrHelper.DecodeLength(stream);
            List<byte> blockData = new List<byte>();
            for (int i = 0; i < blockDataLength; i++)
                blockData.Add(AxdrHelper.DecodeUInt8(stream));

            return new GeneralBlockTransferApdu(
                (byte)(header & 0x3f), (header & 0x40) != 0, (header & 0x80) != 0,
                blockNumber, blockNumberAck, blockData);
        }
        
        #endregion

        public override int GetHashCode()
        {
            // XORs the base hash with the block number, the acknowledged number and the window;
            // the flags and the data are left out.
            return base.GetHashCode() ^ BlockNumber ^ BlockNumberAck ^ Window;
        }

        public override string ToString(int level)
        {
            string tabs = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(tabs);
            sb.Append(Type);
            sb.AppendLine();
            sb.Append(tabs);
            sb.AppendLine("{");

                sb.Append(tabs);
                sb.Append("\tWindow = ");
                sb.Append(Window);
                if (Streaming)
                    sb.Append(", Streaming");
                if (LastBlock)
                    sb.Append(", Last");
                sb.AppendLine();

                sb.Append(tabs);
                sb.Append("\tBlockNumber = ");
                sb.Append(BlockNumber);
                sb.AppendLine();

                sb.Append(tabs);
                sb.Append("\tBlockNumberAck = ");
                sb.Append(BlockNumberAck);
                sb.AppendLine();

                sb.Append(tabs);
                sb.Append("\tData length = ");
                // Null block data is shown as length 0 followed by an empty bracket pair.
                sb.Append(BlockData != null ? BlockData.Count : 0);
                sb.AppendLine();

                sb.Append(tabs);
                sb.Append("\t[ ");
                if (BlockData != null)
                    foreach (var value in BlockData)
                        sb.AppendFormat("{0:X2} ", value);
                sb.Append(']');
                sb.AppendLine();

            sb.Append(tabs);
            sb.Append("}");
            return sb.ToString();
        }

        public override bool IsGeneral()
        {
            // Overrides the base answer so that this APDU type reports true.
            return true;
        }
    }
}
