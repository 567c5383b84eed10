/*
 * Encodes and decodes one HDLC frame of the MAC sublayer. A frame is a 16-bit frame format word,
 * the destination and source addresses, a control byte, an optional header check sequence with an
 * information field, and a closing frame check sequence. WriteFrame appends a frame without flags
 * and leaves the surrounding 0x7E flags to the caller. TryRead parses a frame from the front of a
 * receive buffer and reports how many bytes it used. Addresses go through MacAddressHelper, the
 * format word through MacFrameFormat, the control byte through MacControlField, and both check
 * sequences through Fcs.ComputeFcs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// Outcome of TryRead. HeaderOnly means the header check passed but the closing check over the
    /// information field did not. BadFormatType, BadAddress and BadCrc come with no addresses or
    /// information, while OtherError keeps the parsed header.
    /// </summary>
    internal enum HdlcFrameValidity
    {
        HeaderAndBody,
        OK = HeaderAndBody,
        HeaderOnly,
        BadCrc,
        BadFormatType,
        BadAddress,
        OtherError
    }

    internal class HdlcFrame
    {
        /// <summary>
        /// Field sizes in bytes. The length stored in the format word runs from the format field
        /// through the last check sequence, so it leaves out both flags.
        /// </summary>
        private const int FLAG_LENGTH = 1;
        private const int FRAME_FORMAT_LENGTH = 2;
        private const int MIN_ADDRESS_LENGTH = 1;
        private const int CONTROL_FIELD_LENGTH = 1;
        private const int FCS_LENGTH = 2;

        public bool Segmentation { get; private set; }

        public byte[] DestinationAddress { get; private set; }

        public byte[] SourceAddress { get; private set; }

        public MacControlField ControlField { get; private set; }

        /// <summary>
        /// Null when the frame has no information field; TryRead also leaves it null for every
        /// invalid result except HeaderOnly.
        /// </summary>
        public byte[] Information { get; private set; }

        public HdlcFrameValidity Validity { get; private set; }

        public HdlcFrame(bool segmentation, byte[] destinationAddress, byte[] sourceAddress, MacControlField controlField, IEnumerable<byte> information)
            : this(segmentation, destinationAddress, sourceAddress, controlField, information, HdlcFrameValidity.HeaderAndBody)
        {
        }

        public HdlcFrame(bool segmentation, byte[] destinationAddress, byte[] sourceAddress, MacControlField controlField, IEnumerable<byte> information, HdlcFrameValidity validity)
        {
            // ToArray makes a new array, so later changes to the caller's buffer range do not
            // reach Information; the address arrays are kept as the given references.
            Information = (information != null) ? information.ToArray() : null;
            ControlField = controlField;
            SourceAddress = sourceAddress;
            DestinationAddress = destinationAddress;
            Segmentation = segmentation;
            Validity = validity;
        }

        public void WriteFrame(List<byte> buffer)
        {
            // Both check sequences are computed from this position, so an opening flag the caller
            // already added is left out of them.
            int startOfFrame = buffer.Count;

            // Example: one-byte addresses and no information give 2 + 1 + 1 + 1 + 2 = 7. A 10-byte
            // information field adds the 2-byte header check and the data, giving 19.
            int frameLength = FRAME_FORMAT_LENGTH;
            frameLength += DestinationAddress.Length + SourceAddress.Length + CONTROL_FIELD_LENGTH + FCS_LENGTH;
            if ((Information != null) && (Information.Length != 0))
            {
                frameLength += FCS_LENGTH;
                frameLength += Information.Length;
            }

            MacFrameFormat frameFormat = new MacFrameFormat(MacSublayerTools.MAC_FORMAT_TYPE, Segmentation, (ushort)frameLength);
            // The format word is reversed so its high byte goes first on a little-endian host.
            // MacFrameFormat throws if the computed length exceeds 0x7FF.
            buffer.AddRange(BitConverter.GetBytes(frameFormat.Value).Reverse());

            MacAddressHelper.WriteAddress(DestinationAddress, buffer);
            MacAddressHelper.WriteAddress(SourceAddress, buffer);
            buffer.Add(ControlField.Value);

            // Only a frame with information carries the separate header check, which covers the
            // format word, addresses and control byte.
            if ((Information != null) && (Information.Length != 0))
            {
                ushort headerCrc = Fcs.ComputeFcs(buffer, startOfFrame, buffer.Count - startOfFrame);
                buffer.AddRange(BitConverter.GetBytes(headerCrc));
                buffer.AddRange(Information);
            }

            // The final check covers everything written since startOfFrame, including the header
            // check and the information. Both checks are written in BitConverter byte order
            // without reversal, which is how TryRead reads them back.
            ushort crc = Fcs.ComputeFcs(buffer, startOfFrame, buffer.Count - startOfFrame);
            buffer.AddRange(BitConverter.GetBytes(crc));
        }

        /// <summary>
        /// Reads HDLC frame from the buffer.
        /// </summary>
        /// <param name="buffer">Input buffer which contains HDLC frame.</param>
        /// <returns>Number of processed bytes, or 0 if the buffer does not contain enough data yet.</returns>
        public static int TryRead(List<byte> buffer, out HdlcFrame hdlcFrame)
        {
            hdlcFrame = null;

            // A leading flag is optional, so a frame that shares its opening flag with the
            // previous frame's closing flag still parses; startOfFrame then points at the format
            // word.
            int offset = buffer.Count > 0 && buffer[0] == MacSublayerTools.MAC_FLAG ? 1 : 0;
            int startOfFrame = offset;

            // Returning 0 means nothing was consumed and more bytes are needed before the frame
            // can be judged.
            if (buffer.Count - offset < FRAME_FORMAT_LENGTH)
            {
                return 0;
            }

            MacFrameFormat frameFormat = new MacFrameFormat(BitConverter.ToUInt16(buffer.GetRange(offset, FRAME_FORMAT_LENGTH).ToArray().Reverse().ToArray(), 0));
            offset += FRAME_FORMAT_LENGTH;

            // Error results return the number of bytes examined so far, so the rejected bytes can
            // be dropped without waiting for the rest of the frame.
            if (frameFormat.FormatType != MacSublayerTools.MAC_FORMAT_TYPE)
            {
                hdlcFrame = new HdlcFrame(false, null, null, MacControlField.Zero, null, HdlcFrameValidity.BadFormatType);
                return offset;
            }

            // This is the smallest possible remainder: two one-byte addresses, the control byte
            // and a two-byte check.
            if (buffer.Count - offset < MIN_ADDRESS_LENGTH + MIN_ADDRESS_LENGTH + CONTROL_FIELD_LENGTH + FCS_LENGTH)
            {
                return 0;
            }

            // ReadAddress returns null for an address longer than four bytes or exactly three
            // bytes long.
            byte[] destinationAddress = MacAddressHelper.ReadAddress(buffer, offset);
            if (destinationAddress == null)
            {
                hdlcFrame = new HdlcFrame(false, null, null, MacControlField.Zero, null, HdlcFrameValidity.BadAddress);
                return offset;
            }

            offset += destinationAddress.Length;

            if (buffer.Count - offset < MIN_ADDRESS_LENGTH + CONTROL_FIELD_LENGTH + FCS_LENGTH)
            {
                return 0;
            }

            byte[] sourceAddress = MacAddressHelper.ReadAddress(buffer, offset);
            if (sourceAddress == null)
            {
                hdlcFrame = new HdlcFrame(false, null, null, MacControlField.Zero, null, HdlcFrameValidity.BadAddress);
                return offset;
            }

            offset += sourceAddress.Length;

            if (buffer.Count - offset < CONTROL_FIELD_LENGTH + FCS_LENGTH)
            {
                return 0;
            }

            MacControlField controlField = new MacControlField(buffer[offset]);
            offset += CONTROL_FIELD_LENGTH;

            // In a frame without information these two bytes are the final check sequence, which
            // covers the same bytes. This single comparison therefore validates both kinds of
            // frame.
            ushort calculatedHeaderCrc = BitConverter.ToUInt16(buffer.GetRange(offset, FCS_LENGTH).ToArray(), 0);
            ushort computedHeaderCrc = Fcs.ComputeFcs(buffer, startOfFrame, offset - startOfFrame);
            offset += FCS_LENGTH;

            if (calculatedHeaderCrc != computedHeaderCrc)
            {
                hdlcFrame = new HdlcFrame(false, null, null, MacControlField.Zero, null, HdlcFrameValidity.BadCrc);
                return offset;
            }

            // The declared length runs from the format word through the final check, so
            // startOfFrame + FrameLength indexes the closing flag, and the added byte includes
            // that flag.
            int totalFrameLength = startOfFrame + frameFormat.FrameLength + FLAG_LENGTH;
            if (buffer.Count < totalFrameLength)
            {
                return 0;
            }

            // Rejects a declared length shorter than the header already read, and a frame whose
            // byte at the declared end is not a flag.
            if ((offset + FLAG_LENGTH > totalFrameLength) || (buffer[startOfFrame + frameFormat.FrameLength] != MacSublayerTools.MAC_FLAG))
            {
                // Wrong frame length contents
                hdlcFrame = new HdlcFrame(frameFormat.Segmentation, destinationAddress, sourceAddress, controlField, null, HdlcFrameValidity.OtherError);
                return offset;
            }

            // Trace with a leading flag and one-byte addresses: a declared length of 19 gives a
            // total of 21 and an offset of 8 here, so 21 - 8 - 2 - 1 = 10 information bytes. A
            // declared length of 7 gives a total of 9 and a result of -2, because the check
            // already read was the final one.
            int infoLength = totalFrameLength - offset - FCS_LENGTH - FLAG_LENGTH;
            if (infoLength <= 0)
            {
                hdlcFrame = new HdlcFrame(frameFormat.Segmentation, destinationAddress, sourceAddress, controlField, null);
                return totalFrameLength;
            }

            IEnumerable<byte> informationField = buffer.GetRange(offset, infoLength);
            offset += infoLength;

            UInt16 calculatedCrc = BitConverter.ToUInt16(buffer.GetRange(offset, FCS_LENGTH).ToArray(), 0);
            ushort computedCrc = Fcs.ComputeFcs(buffer, startOfFrame, offset - startOfFrame);

            // A bad final check still returns the parsed header and information, marked
            // HeaderOnly.
            hdlcFrame = new HdlcFrame(frameFormat.Segmentation, destinationAddress, sourceAddress, controlField, informationField, calculatedCrc == computedCrc ? HdlcFrameValidity.HeaderAndBody : HdlcFrameValidity.HeaderOnly);

            // The returned count includes the closing flag and, when present, the leading flag.
            return totalFrameLength;
        }

        public override string ToString()
        {
            return string.Format("{0}, Segmentation={1} {2}InfoLen={3}", ControlField, Segmentation, Validity != HdlcFrameValidity.HeaderAndBody ? "Invalid " : string.Empty, Information != null ? Information.Length : 0);
        }
    }
}
