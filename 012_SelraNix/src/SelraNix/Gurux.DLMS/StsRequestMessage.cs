/*
 * Holds an STS token request and converts it to and from an A-XDR byte layout, writing to a byte
 * list, a byte array or a stream and reading from a byte sequence, an enumerator or a stream.
 * Every Encode and Decode path walks the fields in the same fixed order: token data type, optional
 * ID record, optional PRN record, token list, then optional long-token list. Decoders finish by
 * calling the constructor, so decoded data gets the same validation as hand-built messages and
 * malformed tokens surface as ArgumentException. ToString encodes the message to show its raw
 * bytes beside the parsed fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SelraNix
{
    public class StsRequestMessage
    {
        /// <summary>
        /// ASCII gives one byte per character, so a 35-character ID record is written without a
        /// length prefix and Decode reads back exactly 35 bytes.
        /// </summary>
        public const int ID_RECORD_LENGTH = 35;
        public const int TOKEN_LENGTH = 9;
        /// <summary>
        /// A token's first byte must have its upper six bits clear, so it can only be 0 to 3; for
        /// example 0x03 &amp; 0xFC = 0 passes, while 0x04 &amp; 0xFC = 0x04 is rejected.
        /// </summary>
        public const int TOKEN_MASK = 0xFC;
        public readonly byte TokenDataType;
        public readonly string IdRecord;
        public readonly string PrnRecord;
        /// <summary>
        /// Tokens have a fixed 9-byte size, while LongTokens may have any length and may be null,
        /// which the encoding keeps distinct from an empty list.
        /// </summary>
        public readonly byte[][] Tokens;
        public readonly byte[][] LongTokens;

        public StsRequestMessage(
            byte tokenDataType, string idRecord, string prnRecord,
            IEnumerable<byte[]> tokens, IEnumerable<byte[]> longTokens)
        {
            // A null IdRecord means the record is absent, so only a present one is length-checked.
            if (idRecord != null && idRecord.Length != ID_RECORD_LENGTH)
                throw new ArgumentException("Invalid ID Record length", "idRecord");
            if (tokens == null)
                throw new ArgumentNullException("tokens");

            TokenDataType = tokenDataType;
            IdRecord = idRecord;
            PrnRecord = prnRecord;
            // Copying into new arrays means later changes to the caller's collections do not alter
            // this message, though the byte arrays inside are shared references.
            Tokens = new List<byte[]>(tokens).ToArray();
            LongTokens = longTokens == null ? null : new List<byte[]>(longTokens).ToArray();

            foreach (var token in Tokens)
            {
                if (token.Length != TOKEN_LENGTH || (token[0] & TOKEN_MASK) != 0)
                    throw new ArgumentException("Invalid Token value", "tokens");
            }
            // At least one token of either kind is required: an empty Tokens list is accepted only
            // when LongTokens holds at least one entry.
            if (Tokens.Length == 0)
            {
                if (LongTokens == null || LongTokens.Length == 0)
                    throw new ArgumentException("No Tokens or LongTokens specified", "tokens");
            }
        }

        /// <summary>
        /// Uses data type 0 with no records and no long tokens, so the given tokens must be
        /// non-empty or the main constructor throws.
        /// </summary>
        public StsRequestMessage(IEnumerable<byte[]> tokens):
            this(0, null, null, tokens, null)
        {
        }

        #region AXDR encoding/decoding

        public byte[] Encode()
        {
            var buf = new List<byte>();
            Encode(buf);
            return buf.ToArray();
        }

        /// <summary>
        /// Appends to the caller's list rather than clearing it, so the message can be embedded in
        /// a larger buffer.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8(TokenDataType, buf);
            AxdrHelper.EncodeBool(IdRecord != null, buf);
            if (IdRecord != null)
                AxdrHelper.EncodeBytes(Encoding.ASCII.GetBytes(IdRecord), buf);
            AxdrHelper.EncodeBool(PrnRecord != null, buf);
            if (PrnRecord != null)
            {
                // The PRN record is variable-length, so it carries a length prefix; String.Length
                // equals the ASCII byte count here.
                AxdrHelper.EncodeLength(PrnRecord.Length, buf);
                AxdrHelper.EncodeBytes(Encoding.ASCII.GetBytes(PrnRecord), buf);
            }
            AxdrHelper.EncodeLength(Tokens.Length, buf);
            // No per-token length is written because every token is exactly 9 bytes, which Decode
            // relies on.
            foreach (var token in Tokens)
                AxdrHelper.EncodeBytes(token, buf);

            // The presence flag lets Decode tell a null LongTokens from an empty one.
            AxdrHelper.EncodeBool(LongTokens != null, buf);
            if (LongTokens != null)
            {
                AxdrHelper.EncodeLength(LongTokens.Length, buf);
                foreach (var longToken in LongTokens)
                {
                    AxdrHelper.EncodeLength(longToken.Length, buf);
                    AxdrHelper.EncodeBytes(longToken, buf);
                }
            }
        }

        /// <summary>
        /// Writes the same layout as the list overload straight to the stream; a layout change must
        /// be made in both Encode overloads and both Decode overloads.
        /// </summary>
        public void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8(TokenDataType, stream);
            AxdrHelper.EncodeBool(IdRecord != null, stream);
            if (IdRecord != null)
                AxdrHelper.EncodeBytes(Encoding.ASCII.GetBytes(IdRecord), stream);
            AxdrHelper.EncodeBool(PrnRecord != null, stream);
            if (PrnRecord != null)
            {
                AxdrHelper.EncodeLength(PrnRecord.Length, stream);
                AxdrHelper.EncodeBytes(Encoding.ASCII.GetBytes(PrnRecord), stream);
            }
            AxdrHelper.EncodeLength(Tokens.Length, stream);
            foreach (var token in Tokens)
                AxdrHelper.EncodeBytes(token, stream);

            AxdrHelper.EncodeBool(LongTokens != null, stream);
            if (LongTokens != null)
            {
                AxdrHelper.EncodeLength(LongTokens.Length, stream);
                foreach (var longToken in LongTokens)
                {
                    AxdrHelper.EncodeLength(longToken.Length, stream);
                    AxdrHelper.EncodeBytes(longToken, stream);
                }
            }
        }

        /// <summary>
        /// The input is copied into a List so its struct enumerator can be shared by reference with
        /// the overload that does the field parsing.
        /// </summary>
        public static StsRequestMessage Decode(IEnumerable<byte> bytes)
        {
            var buf = new List<byte>(bytes);
            var en = buf.GetEnumerator();

            // The ref matters because List<byte>.Enumerator is a struct; passing a copy would
            // leave this enumerator unadvanced.
            var result = Decode(ref en);

            // Bytes after a complete message are treated as an error here, whereas the ref
            // overload leaves the enumerator after the message for further reading.
            if (en.MoveNext())
                throw new CosemException("Unexpected bytes left");

            return result;
        }

        public static StsRequestMessage Decode(ref List<byte>.Enumerator en)
        {
            var tokenDataType = AxdrHelper.DecodeUInt8(ref en);
            var hasIdRecord = AxdrHelper.DecodeBool(ref en);
            // Reads a fixed 35 bytes, matching the unprefixed ID record written by Encode.
            var idRecord = hasIdRecord ? Encoding.ASCII.GetString(AxdrHelper.DecodeBytes(ID_RECORD_LENGTH, ref en)) : null;
            var hasPrnRecord = AxdrHelper.DecodeBool(ref en);
            string prnRecord = null;
            if (hasPrnRecord)
            {
                var prnLength = AxdrHelper.DecodeLength(ref en);
                prnRecord = Encoding.ASCII.GetString(AxdrHelper.DecodeBytes(prnLength, ref en));
            }
            var tokenCount = AxdrHelper.DecodeLength(ref en);
            var tokens = new List<byte[]>();
            for (var i = 0; i < tokenCount; i++)
                tokens.Add(AxdrHelper.DecodeBytes(TOKEN_LENGTH, ref en));
            
            var hasLongTokens = AxdrHelper.DecodeBool(ref en);            
            List<byte[]> longTokens = null;
            if (hasLongTokens)
            {
                // The token count variable is reused for the long-token count, and each long token
                // is read with its own length prefix.
                tokenCount = AxdrHelper.DecodeLength(ref en);
                longTokens = new List<byte[]>();
                for (var i = 0; i < tokenCount; i++)
                {
                    var length = AxdrHelper.DecodeLength(ref en);
                    longTokens.Add(AxdrHelper.DecodeBytes(length, ref en));
                }
            }

            // Running the constructor rejects decoded tokens whose length or first byte is
            // invalid, and rejects messages with no tokens at all.
            return new StsRequestMessage(tokenDataType, idRecord, prnRecord, tokens, longTokens);
        }

        public static StsRequestMessage Decode(Stream stream)
        {
            var tokenDataType = AxdrHelper.DecodeUInt8(stream);
            var hasIdRecord = AxdrHelper.DecodeBool(stream);
            var idRecord = hasIdRecord ? Encoding.ASCII.GetString(AxdrHelper.DecodeBytes(ID_RECORD_LENGTH, stream)) : null;
            var hasPrnRecord = AxdrHelper.DecodeBool(stream);
            string prnRecord = null;
            if (hasPrnRecord)
            {
                var prnLength = AxdrHelper.DecodeLength(stream);
                prnRecord = Encoding.ASCII.GetString(AxdrHelper.DecodeBytes(prnLength, stream));
            }
            var tokenCount = AxdrHelper.DecodeLength(stream);
            var tokens = new List<byte[]>();
            for (var i = 0; i < tokenCount; i++)
                tokens.Add(AxdrHelper.DecodeBytes(TOKEN_LENGTH, stream));

            var hasLongTokens = AxdrHelper.DecodeBool(stream);
            List<byte[]> longTokens = null;
            if (hasLongTokens)
            {
                tokenCount = AxdrHelper.DecodeLength(stream);
                longTokens = new List<byte[]>();
                for (var i = 0; i < tokenCount; i++)
                {
                    var length = AxdrHelper.DecodeLength(stream);
                    longTokens.Add(AxdrHelper.DecodeBytes(length, stream));
                }
            }

            return new StsRequestMessage(tokenDataType, idRecord, prnRecord, tokens, longTokens);
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("STS-RequestMessage {");
            // Hyphen-separated hex of the whole encoding, such as "00-01-...", shown before the
            // field values.
            sb.AppendFormat("   {0}", BitConverter.ToString(Encode()));
            sb.AppendLine();
            sb.AppendFormat("   TokenDataType = {0}", TokenDataType);
            sb.AppendLine();
            sb.AppendFormat("   IdRecord = {0}", IdRecord);
            sb.AppendLine();
            sb.AppendFormat("   PrnRecord = {0}", PrnRecord);
            sb.AppendLine();
            foreach (var token in Tokens)
            {
                sb.AppendFormat("   Token {0}", BitConverter.ToString(token));
                sb.AppendLine();
            }
            if (LongTokens != null)
            {
                foreach (var token in LongTokens)
                {
                    sb.AppendFormat("   LongToken {0}", BitConverter.ToString(token));
                    sb.AppendLine();
                }
            }
            sb.AppendLine("}");

            return sb.ToString();
        }
    }
}
