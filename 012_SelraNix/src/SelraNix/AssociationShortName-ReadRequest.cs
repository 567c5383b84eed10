/*
 * Holds a read request as a list of variable access specifications and converts it to and from
 * bytes or a stream. The body is a length prefix followed by each specification in order, encoded
 * with the message's CodeOptions; InternalDecode reads that body after the type byte. Whether the
 * request counts as a block message depends on its single specification.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class ReadRequestApdu : CosemApduSn
    {
        public override ApduType Type
        {
            get { return ApduType.ReadRequest; }
        }

        /// <summary>
        /// Kept by reference from the constructor; no default list is created, so it must be set
        /// before Encode, ToString or IsBlockApdu run.
        /// </summary>
        public List<VariableAccessSpecification> Specification;

        public ReadRequestApdu(List<VariableAccessSpecification> specification)
        {
            Specification = specification;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeLength(Specification.Count, buf);
            foreach (var elem in Specification)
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
        }

        internal static ReadRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // One specification is decoded per counted entry; a count of 0 gives an empty request.
            var length = AxdrHelper.DecodeLength(ref en);
            var spec = new List<VariableAccessSpecification>();
            for (var i = 0; i < length; i++)
            {
                spec.Add(VariableAccessSpecification.Decode(ref en));
            }

            return new ReadRequestApdu(spec);
        }

        internal static ReadRequestApdu InternalDecode(System.IO.Stream stream)
        {
            var length = AxdrHelper.DecodeLength(stream);
            var spec = new List<VariableAccessSpecification>();
            for (var i = 0; i < length; i++)
            {
                spec.Add(VariableAccessSpecification.Decode(stream));
            }

            return new ReadRequestApdu(spec);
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
            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only for exactly one specification that reports a data block; an empty list
        /// or two or more specifications give false whatever they contain.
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
