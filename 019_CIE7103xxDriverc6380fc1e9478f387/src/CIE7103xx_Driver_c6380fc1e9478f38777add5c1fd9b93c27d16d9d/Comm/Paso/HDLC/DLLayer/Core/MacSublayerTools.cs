/*
 * Helpers for the MAC sublayer that encode and decode the parameter negotiation information field
 * carried by SNRM and build complete command frames. The encoder writes only the parameters that
 * differ from the defaults (128-byte information lengths, window size 1). The decoder starts from
 * those same defaults, so a parameter left out of the field means its default on both sides. Each
 * Make method wraps an HdlcFrame between two 0x7E flags, and WriteFrame validates the addresses
 * and computes the check sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.HDLC.DLLayerCore
{
    internal static class MacSublayerTools
    {
        /// <summary>
        /// The flag byte that opens and closes every frame the Make methods build.
        /// </summary>
        public const byte MAC_FLAG = 0x7E;
        
        /// <summary>
        /// The format type nibble written into bits 12-15 of the frame format word; TryRead rejects
        /// any other type.
        /// </summary>
        public const byte MAC_FORMAT_TYPE = 10;

        /// <summary>
        /// Returns information field for connect request.
        /// </summary>
        /// <param name="txMaxInfoLength">Transmit information length.</param>
        /// <param name="rxMaxInfoLength">Receive information length.</param>
        /// <param name="txWindowSize">Transmit window size.</param>
        /// <param name="rxWindowSize">Receive window size.</param>
        /// <returns>Contents of the information field or null if all the parameters are set to default.</returns>
        public static byte[] EncodeConnectInformationField(ushort txMaxInfoLength, ushort rxMaxInfoLength, uint txWindowSize, uint rxWindowSize)
        {
            // Layout: format identifier 0x81, group identifier 0x80, a group length byte, then one
            // entry per non-default parameter. Each entry is an identifier, a value length byte
            // and the value, high byte first on a little-endian host.
            List<byte> informationField = new List<byte>();

            // Format identifier
            informationField.Add(129);

            // Group identifier
            informationField.Add(128);

            // Length
            informationField.Add(0);

            // Transmit maximum information field length Tx
            if (txMaxInfoLength != 128)
            {
                // Identifier 5 matches ParameterId.MaxInfoFieldLengthTransmit. The ushort takes
                // two bytes, reversed so the high byte comes first.
                informationField.Add(5);
                byte[] txMaxInfoLengthBytes = BitConverter.GetBytes(txMaxInfoLength).Reverse().ToArray();
                informationField.Add((byte)txMaxInfoLengthBytes.Length);
                informationField.AddRange(txMaxInfoLengthBytes);
            }

            // Receive maximum information field length Rx
            if (rxMaxInfoLength != 128)
            {
                informationField.Add(6);
                byte[] rxMaxInfoLengthBytes = BitConverter.GetBytes(rxMaxInfoLength).Reverse().ToArray();
                informationField.Add((byte)rxMaxInfoLengthBytes.Length);
                informationField.AddRange(rxMaxInfoLengthBytes);
            }

            // Transmit window size k
            if (txWindowSize != 1)
            {
                // Window sizes are uint, so they take four bytes; a window of 7 becomes 07 04 00
                // 00 00 07.
                informationField.Add(7);
                byte[] txWindowSizeBytes = BitConverter.GetBytes(txWindowSize).Reverse().ToArray();
                informationField.Add((byte)txWindowSizeBytes.Length);
                informationField.AddRange(txWindowSizeBytes);
            }

            // Receive window size k
            if (rxWindowSize != 1)
            {
                informationField.Add(8);
                byte[] rxWindowSizeBytes = BitConverter.GetBytes(rxWindowSize).Reverse().ToArray();
                informationField.Add((byte)rxWindowSizeBytes.Length);
                informationField.AddRange(rxWindowSizeBytes);
            }

            // Only the three header bytes are present when every parameter is at its default. The
            // null result then makes MakeSnrmFrame build an SNRM without an information field.
            if (informationField.Count <= 3)
            {
                // Empty inforamiton field.
                return null;
            }

            // Group Information length, which does not include only the three octets of Group identifier and Group length.
            informationField[2] = (byte)(informationField.Count - 3);

            // Example: txMaxInfoLength 256 with the rest at defaults yields 81 80 04 05 02 01 00,
            // with a length byte of 4 = 7 - 3. At most four entries of 4 or 6 bytes exist, so the
            // length always fits in a byte.
            return informationField.ToArray();
        }

        /// <summary>
        /// Reads one entry at offset: the parameter identifier, a value length byte, and a
        /// big-endian value of 1, 2 or 4 bytes. It returns the entry's total size, which is 2 plus
        /// the value length. Any other value length throws.
        /// </summary>
        private static int DecodeField(byte[] buffer, int offset, out ParameterId parameterId, out uint value)
        {
            parameterId = (ParameterId)buffer[offset++];

            switch (buffer[offset++])
            {
                case 1:
                    value = buffer[offset];
                    return 3;

                case 2:
                    value = (ushort)((buffer[offset] << 8) | (buffer[offset + 1]));
                    return 4;

                case 4:
                    value = ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | (buffer[offset + 3]);
                    return 6;

                default:
                    throw new InvalidOperationException("Invalid field size");
            }
        }

        /// <summary>
        /// Decodes the contents of the information field of the connect request.
        /// </summary>
        /// <param name="buffer">Contents of the information field.</param>
        /// <param name="txMaxInfoLength">Transmit information length.</param>
        /// <param name="rxMaxInfoLength">Receive information length.</param>
        /// <param name="txWindowSize">Transmit window size.</param>
        /// <param name="rxWindowSize">Receive window size.</param>
        public static void DecodeConnectInformationField(byte[] buffer, out ushort txMaxInfoLength, out ushort rxMaxInfoLength, out uint txWindowSize, out uint rxWindowSize)
        {
            int offset = 0;

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            int bufferLength = buffer.Length;

            if (bufferLength < 3)
            {
                throw new ArgumentException("length");
            }

            if (buffer[offset++] != 0x81)
            {
                throw new InvalidOperationException("Invalid format identifier");
            }

            if (buffer[offset++] != 0x80)
            {
                throw new InvalidOperationException("Invalid group identifier");
            }

            // The group length must equal the number of bytes after the three header bytes, so
            // trailing or missing bytes are rejected before any entry is read.
            if (buffer[offset++] != bufferLength - 3)
            {
                throw new InvalidOperationException("Invalid length");
            }

            // Parameters absent from the field keep these defaults, matching what the encoder
            // leaves out.
            txMaxInfoLength = 128;
            rxMaxInfoLength = 128;
            txWindowSize = 1;
            rxWindowSize = 1;

            // bufferLength now counts the bytes still to decode. For 81 80 04 05 02 01 00 the loop
            // starts at 4, one 4-byte entry sets txMaxInfoLength to 256, and the count ends at 0.
            bufferLength -= offset;
            while (bufferLength > 0)
            {
                ParameterId parameterId;
                uint value;
                int length;

                length = DecodeField(buffer, offset, out parameterId, out value);

                bufferLength -= length;
                offset += length;

                switch (parameterId)
                {
                    // Information lengths must lie between 32 and 2030, and the window sizes below
                    // must lie between 1 and 7; anything else throws.
                    case ParameterId.MaxInfoFieldLengthTransmit:
                        if (value < 32)
                        {
                            throw new InvalidOperationException();
                        }

                        if (value > 2030)
                        {
                            throw new InvalidOperationException();
                        }

                        txMaxInfoLength = (ushort)value;
                        break;

                    case ParameterId.MaxInfoFieldLengthReceive:
                        if (value < 32)
                        {
                            throw new InvalidOperationException();
                        }

                        if (value > 2030)
                        {
                            throw new InvalidOperationException();
                        }

                        rxMaxInfoLength = (ushort)value;
                        break;

                    case ParameterId.WindowSizeTransmit:
                        if (value < 1)
                        {
                            throw new InvalidOperationException();
                        }

                        if (value > 7)
                        {
                            throw new InvalidOperationException();
                        }

                        txWindowSize = (ushort)value;
                        break;

                    case ParameterId.WindowSizeReceive:
                        if (value < 1)
                        {
                            throw new InvalidOperationException();
                        }

                        if (value > 7)
                        {
                            throw new InvalidOperationException();
                        }

                        rxWindowSize = (ushort)value;
                        break;

                    default:
                        // An unknown identifier stops decoding with an exception instead of being
                        // skipped.
                        throw new InvalidOperationException("Unexpected parameter");
                }
            }

            // A negative count means the last entry claimed more bytes than the group length left.
            if (bufferLength < 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds an SNRM with the poll bit set, control byte 0x93. Information may be null, as
        /// EncodeConnectInformationField returns for all-default parameters; the frame then carries
        /// no header check.
        /// </summary>
        public static byte[] MakeSnrmFrame(byte[] destinationAddress, byte[] sourceAddress, byte[] information)
        {
            List<byte> encodedFrame = new List<byte>();
            
            HdlcFrame frame = new HdlcFrame(false, destinationAddress, sourceAddress, new MacControlField((byte)(MacControlField.SNRM | MacControlField.IS_POOL_FINAL)), information);

            // The flags are added outside WriteFrame, so its check sequences start after the
            // opening flag.
            encodedFrame.Add(MAC_FLAG);
            frame.WriteFrame(encodedFrame);
            encodedFrame.Add(MAC_FLAG);

            return encodedFrame.ToArray();
        }

        /// <summary>
        /// Builds a DISC with the poll bit set, control byte 0x53, and no information field.
        /// </summary>
        public static byte[] MakeDiscFrame(byte[] destinationAddress, byte[] sourceAddress)
        {
            List<byte> encodedFrame = new List<byte>();
            
            HdlcFrame frame = new HdlcFrame(false, destinationAddress, sourceAddress, new MacControlField((byte)(MacControlField.DISC | MacControlField.IS_POOL_FINAL)), null);

            encodedFrame.Add(MAC_FLAG);
            frame.WriteFrame(encodedFrame);
            encodedFrame.Add(MAC_FLAG);

            return encodedFrame.ToArray();
        }

        /// <summary>
        /// Builds an RR with the poll/final bit set and the given N(R), taken modulo 8.
        /// </summary>
        public static byte[] MakeRrFrame(byte[] destinationAddress, byte[] sourceAddress, byte receiveSequenceNumber)
        {
            List<byte> encodedFrame = new List<byte>();

            HdlcFrame frame = new HdlcFrame(false, destinationAddress, sourceAddress, MacControlField.MakeRr(receiveSequenceNumber, true), null);

            encodedFrame.Add(MAC_FLAG);
            frame.WriteFrame(encodedFrame);
            encodedFrame.Add(MAC_FLAG);

            return encodedFrame.ToArray();
        }

        /// <summary>
        /// Builds a UI with the poll/final bit set, control byte 0x13. A null or empty information
        /// field gives a frame without the header check.
        /// </summary>
        public static byte[] MakeUiFrame(byte[] destinationAddress, byte[] sourceAddress, byte[] information)
        {
            List<byte> encodedFrame = new List<byte>();

            HdlcFrame frame = new HdlcFrame(false, destinationAddress, sourceAddress, new MacControlField((byte)(MacControlField.UI | MacControlField.IS_POOL_FINAL)), information);

            encodedFrame.Add(MAC_FLAG);
            frame.WriteFrame(encodedFrame);
            encodedFrame.Add(MAC_FLAG);

            return encodedFrame.ToArray();
        }
    }
}
