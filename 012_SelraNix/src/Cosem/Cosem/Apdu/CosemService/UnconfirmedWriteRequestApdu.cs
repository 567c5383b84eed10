/*
 * Models an unconfirmed write request as a list of variable access specifications and a list of
 * data values. Encode writes the APDU type byte, then each list preceded by its own length,
 * passing CodeOptions to every element. InternalDecode reads the two lists back in that order. The
 * list and stream overloads share this layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Represents an unconfirmed-write-request
    /// </summary>
    public class UnconfirmedWriteRequestApdu : CosemApduSn
    {
        /// <summary>
        /// Sent as its own length-prefixed list. It pairs with Values by position, and the class
        /// does not check that the counts agree.
        /// </summary>
        public List<VariableAccessSpecification> Specification;
        public List<Data> Values;
        /// <summary>
        /// Returns the type of the apdu
        /// </summary>
        public override ApduType Type
        {
            get { return ApduType.UnconfirmedWriteRequest; }
        }
        /// <summary>
        /// New instance of UnconfirmedWriteRequestApdu
        /// </summary>
        public UnconfirmedWriteRequestApdu(List<VariableAccessSpecification> specification, List<Data> values)
        {
            this.Specification = specification;
            this.Values = values;
        }
        /// <summary>
        /// Field order is type, specification count, specifications, value count, values;
        /// InternalDecode relies on this order.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeLength(this.Specification.Count, buf);
            foreach (VariableAccessSpecification cur in this.Specification)
            {
                cur.Encode(buf, this.CodeOptions);
            }

            AxdrHelper.EncodeLength(this.Values.Count, buf);
            foreach (Data cur in this.Values)
            {
                cur.Encode(buf, this.CodeOptions);
            }
        }
        /// <summary>
        /// Stream twin of the list encode; any change to the layout must go into both.
        /// </summary>
        public override void Encode(Stream stream)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeLength(this.Specification.Count, stream);
            foreach (VariableAccessSpecification cur in this.Specification)
            {
                cur.Encode(stream, this.CodeOptions);
            }

            AxdrHelper.EncodeLength(this.Values.Count, stream);
            foreach (Data cur in this.Values)
            {
                cur.Encode(stream, this.CodeOptions);
            }
        }
        /// <summary>
        /// Starts after the type byte. The enumerator is passed by ref because it is a struct and
        /// the caller must see its advanced position. Zero counts give empty lists.
        /// </summary>
        internal static UnconfirmedWriteRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            int count = AxdrHelper.DecodeLength(ref en);
            List<VariableAccessSpecification> specification =
                new List<VariableAccessSpecification>();
            for (int i = 0; i < count; i++)
            {
                specification.Add(VariableAccessSpecification.Decode(ref en));
            }

            // The same count variable is reused for the second list, which is read only after
            // every specification has been consumed.
            count = AxdrHelper.DecodeLength(ref en);

            List<Data> values = new List<Data>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Data.Decode(ref en));
            }

            return new UnconfirmedWriteRequestApdu(specification, values);
        }
        /// <summary>
        /// Stream version, reading the same sequence from the stream's current position.
        /// </summary>
        internal static UnconfirmedWriteRequestApdu InternalDecode(Stream stream)
        {
            int count = AxdrHelper.DecodeLength(stream);
            List<VariableAccessSpecification> specification =
                new List<VariableAccessSpecification>();
            for (int i = 0; i < count; i++)
            {
                specification.Add(VariableAccessSpecification.Decode(stream));
            }

            count = AxdrHelper.DecodeLength(stream);

            List<Data> values = new List<Data>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Data.Decode(stream));
            }

            return new UnconfirmedWriteRequestApdu(specification, values);
        }

        /// <summary>
        /// Prints both lists with their counts, with elements indented two levels below the header.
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
            sb.Append("\tVariableAccessSpecification (count = ");
            sb.Append(Specification.Count);
            sb.AppendLine(")");
            sb.Append(t);
            sb.AppendLine("\t{");
            foreach (VariableAccessSpecification cur in Specification)
            {
                sb.AppendLine(cur.ToString(level + 2));
            }

            sb.Append(t);
            sb.AppendLine("\t}");

            sb.Append(t);
            sb.Append("\tValues (count = ");
            sb.Append(Values.Count);
            sb.AppendLine(")");
            sb.Append(t);
            sb.AppendLine("\t{");
            foreach (Data cur in Values)
            {
                sb.AppendLine(cur.ToString(level + 2));
            }

            sb.Append(t);
            sb.AppendLine("\t}");

            sb.Append(t);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
