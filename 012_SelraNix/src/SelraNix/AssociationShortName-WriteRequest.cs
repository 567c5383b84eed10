/*
 * Holds a write request as two lists, the variable access specifications and the values to write,
 * and converts it to and from bytes or a stream. Encode writes the type byte, then the
 * specification list with its count, then the value list with its own count, each element under
 * the message's CodeOptions. InternalDecode reads the two counted lists in the same order, reusing
 * one length variable. Each count is taken from its own list, and the code here does not compare
 * the two. Block status and IsConfirmed follow the same rules as the read request.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class WriteRequestApdu : CosemApduSn
    {
        public override ApduType Type
        {
            get { return ApduType.WriteRequest; }
        }

        public List<VariableAccessSpecification> Specification;
        /// <summary>
        /// Values to write, kept in their own list after the specifications instead of being paired
        /// with them in one structure.
        /// </summary>
        public List<Data> Values;

        public WriteRequestApdu(List<VariableAccessSpecification> specification, List<Data> values)
        {
            Specification = specification;
            Values = values;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeLength(Specification.Count, buf);
            foreach (var elem in Specification)
            {
                elem.Encode(buf, CodeOptions);
            }
            // The second count starts a separate list; two specifications and two values give
            // length 2, two specifications, length 2, two values.
            AxdrHelper.EncodeLength(Values.Count, buf);
            foreach (var elem in Values)
            {
                elem.Encode(buf, CodeOptions);
            }
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeLength(Specification.Count, stream);
            foreach (var elem in Specification)
            {
                elem.Encode(stream, CodeOptions);
            }
            AxdrHelper.EncodeLength(Values.Count, stream);
            foreach (var elem in Values)
            {
                elem.Encode(stream, CodeOptions);
            }
        }

        internal static WriteRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var length = AxdrHelper.DecodeLength(ref en);
            var spec = new List<VariableAccessSpecification>();
            for (var i = 0; i < length; i++)
            {
                spec.Add(VariableAccessSpecification.Decode(ref en));
            }

            // The length variable is reused for the values and read only after every specification
            // has been consumed.
            length = AxdrHelper.DecodeLength(ref en);
            var value = new List<Data>();
            for (var i = 0; i < length; i++)
            {
                value.Add(Data.Decode(ref en));
            }

            return new WriteRequestApdu(spec, value);
        }

        internal static WriteRequestApdu InternalDecode(System.IO.Stream stream)
        {
            var length = AxdrHelper.DecodeLength(stream);
            var spec = new List<VariableAccessSpecification>();
            for (var i = 0; i < length; i++)
            {
                spec.Add(VariableAccessSpecification.Decode(stream));
            }

            length = AxdrHelper.DecodeLength(stream);
            var value = new List<Data>();
            for (var i = 0; i < length; i++)
            {
                value.Add(Data.Decode(stream));
            }

            return new WriteRequestApdu(spec, value);
        }

        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.AppendLine();
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tVariableAccessSpecification (count = "); sb.Append(Specification.Count); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("\t{");
            foreach (var spec in Specification)
            {
                sb.AppendLine(spec.ToString(level + 2));
            }
            sb.Append(spc); sb.AppendLine("\t}");
            // Values print in their own braced block after the specifications, each at level + 2.
            sb.Append(spc); sb.Append("\tValues (count = "); sb.Append(Values.Count); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("\t{");
            foreach (var val in Values)
            {
                sb.AppendLine(val.ToString(level + 2));
            }
            sb.Append(spc); sb.AppendLine("\t}");
            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// True only for exactly one specification that is a data block; the number of values plays
        /// no part.
        /// </summary>
        public override bool IsBlockApdu()
        {
            if (Specification.Count == 1)
            {
                return Specification[0].IsDataBlock();
            }

            return false;
        }

        [Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.", false)]
        public override bool IsConfirmed()
        {
            return true;
        }
    }
}
