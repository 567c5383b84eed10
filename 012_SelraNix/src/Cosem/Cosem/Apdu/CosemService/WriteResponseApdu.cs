/*
 * Models a write response as a list of WriteResponseSpecification entries. Encode writes the APDU
 * type byte, the entry count and each entry, calling the entries' Encode without CodeOptions.
 * InternalDecode reads the count and then that many entries back. IsBlockApdu reports whether the
 * response is a single data-block entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Represents a write-response
    /// </summary>
    public class WriteResponseApdu : CosemApduSn
    {
        public List<WriteResponseSpecification> Specification;
        /// <summary>
        /// Returns the type of apdu.
        /// </summary>
        public override ApduType Type
        {
            get { return ApduType.WriteResponse; }
        }
        /// <summary>
        /// New instance of write-response
        /// </summary>
        public WriteResponseApdu(List<WriteResponseSpecification> specification)
        {
            this.Specification = specification;
        }
        /// <summary>
        /// New instance of write-response
        /// </summary>
        public WriteResponseApdu(WriteResponseSpecification specification)
        {
            // Uses a capacity-1 list so a single entry behaves like any one-entry response,
            // including in IsBlockApdu.
            this.Specification = new List<WriteResponseSpecification>(1);
            this.Specification.Add(specification);
        }
        public override void Encode(List<byte> buf)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            // The count comes first so the decoder knows how many entries follow.
            AxdrHelper.EncodeLength(this.Specification.Count, buf);
            foreach (WriteResponseSpecification curApdu in this.Specification)
            {
                curApdu.Encode(buf);
            }
        }
        public override void Encode(Stream stream)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeLength(this.Specification.Count, stream);
            foreach (WriteResponseSpecification curApdu in this.Specification)
            {
                curApdu.Encode(stream);
            }
        }
        /// <summary>
        /// Expects the enumerator to be past the type byte. It is passed by ref so the caller's
        /// position advances with each entry read, and a zero count gives an empty list.
        /// </summary>
        internal static WriteResponseApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            int count = AxdrHelper.DecodeLength(ref en);
            List<WriteResponseSpecification> apduList =
                new List<WriteResponseSpecification>();
            for (int i = 0; i < count; i++)
            {
                apduList.Add(WriteResponseSpecification.Decode(ref en));
            }
            return new WriteResponseApdu(apduList);
        }
        /// <summary>
        /// Stream counterpart reading the count and entries from the stream's current position.
        /// </summary>
        internal static WriteResponseApdu InternalDecode(Stream stream)
        {
            int count = AxdrHelper.DecodeLength(stream);
            List<WriteResponseSpecification> apduList =
                new List<WriteResponseSpecification>();
            for (int i = 0; i < count; i++)
            {
                apduList.Add(WriteResponseSpecification.Decode(stream));
            }
            return new WriteResponseApdu(apduList);
        }
        /// <summary>
        /// Prints the entry count, then each entry two tab levels below the header.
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
            // Only a response with exactly one entry can count as a block; an empty or multi-entry
            // response returns false.
            if (Specification.Count == 1)
            {
                return Specification[0].IsDataBlock();
            }
            return false;
        }
    }
}
