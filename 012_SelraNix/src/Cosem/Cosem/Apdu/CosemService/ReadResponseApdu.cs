using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Models a read response as a list of ReadResponseSpecification entries. Encode writes the
    /// APDU type byte, the entry count and each entry using this APDU's CodeOptions. InternalDecode
    /// reads the count and then that many entries back. IsBlockApdu reports whether the response is
    /// a single data-block entry.
    /// </summary>
    public class ReadResponseApdu : CosemApduSn
    {
        public List<ReadResponseSpecification> Specification;
        /// <summary>
        /// Returns the type of apdu.
        /// </summary>
        public override ApduType Type
        {
            get { return ApduType.ReadResponse; }
        }
        public ReadResponseApdu(List<ReadResponseSpecification> specification)
        {
            this.Specification = specification;
        }
        /// <summary>
        /// Wraps one entry in a list of capacity 1, so encoding and IsBlockApdu treat it like any
        /// other single-entry response.
        /// </summary>
        public ReadResponseApdu(ReadResponseSpecification specification)
        {
            this.Specification = new List<ReadResponseSpecification>(1);
            this.Specification.Add(specification);
        }
        public override void Encode(List<byte> buf)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            // The count precedes the entries so InternalDecode knows how many to read.
            AxdrHelper.EncodeLength(this.Specification.Count, buf);
            foreach (ReadResponseSpecification curApdu in this.Specification)
            {
                curApdu.Encode(buf, this.CodeOptions);
            }
        }
        public override void Encode(Stream stream)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeLength(this.Specification.Count, stream);
            foreach (ReadResponseSpecification curApdu in this.Specification)
            {
                curApdu.Encode(stream, this.CodeOptions);
            }
        }
        /// <summary>
        /// Expects the enumerator to be past the type byte, and passes it by ref so the caller's
        /// position advances with each entry. A count of zero yields an empty list, not null.
        /// </summary>
        internal static ReadResponseApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            int count = AxdrHelper.DecodeLength(ref en);
            List<ReadResponseSpecification> apduList =
                new List<ReadResponseSpecification>();
            for (int i = 0; i < count; i++)
            {
                apduList.Add(ReadResponseSpecification.Decode(ref en));
            }
            return new ReadResponseApdu(apduList);
        }
        /// <summary>
        /// Stream counterpart reading the same count-then-entries sequence from the stream's
        /// current position.
        /// </summary>
        internal static ReadResponseApdu InternalDecode(Stream stream)
        {
            int count = AxdrHelper.DecodeLength(stream);
            List<ReadResponseSpecification> apduList =
                new List<ReadResponseSpecification>();
            for (int i = 0; i < count; i++)
            {
                apduList.Add(ReadResponseSpecification.Decode(stream));
            }
            return new ReadResponseApdu(apduList);
        }
        /// <summary>
        /// Prints the entry count, then each entry two tab levels deeper than the header.
        /// </summary>
        public override string ToString(int level)
        {
            string t = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(t);
            sb.Append(Type);
            sb.AppendLine();
            sb.Append(t);
            sb.AppendLine("{");
            sb.Append(t);
            sb.Append("\t(count = ");
            sb.Append(Specification.Count);
            sb.AppendLine(")");
            sb.Append(t);
            sb.AppendLine("\t{");
            foreach (var cur in Specification)
            {
                sb.AppendLine(cur.ToString(level + 2));
            }

            sb.Append(t);
            sb.AppendLine("\t}");

            sb.Append(t);
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Indicates whether the apdu is a DataBlock APDU.
        /// </summary>
        public override bool IsBlockApdu()
        {
            // Only a response with exactly one entry can be a block. With zero or several entries
            // the result is false, even if one of them is a data block.
            if (Specification.Count == 1)
            {
                return Specification[0].IsDataBlock();
            }
            return false;
        }
    }
}
