/*
 * Represents an event notification message that carries an attribute descriptor, its value and an
 * optional timestamp. Encode writes the type byte, a presence flag, the timestamp only when
 * present, then the descriptor and the value; InternalDecode reads the same sequence after the
 * type byte, using the flag to decide whether a timestamp follows. Unlike the action messages it
 * writes no subtype or invoke-id byte.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class EventNotificationRequestApdu : CosemApduLn
    {
        /// <summary>
        /// Null means no timestamp is sent; the flag written before it tells the decoder which case
        /// applies.
        /// </summary>
        public CosemDateTime? DateTime;
        public AttributeDescriptor Attribute;
        public Data Value;

        public override ApduType Type
        {
            get { return ApduType.EventNotificationRequest; }
        }
        public EventNotificationRequestApdu(AttributeDescriptor attribute, Data value)
        {
            DateTime = null;
            Attribute = attribute;
            Value = value;
        }

        public EventNotificationRequestApdu(CosemDateTime dateTime, AttributeDescriptor attribute, Data value)
        {
            DateTime = dateTime;
            Attribute = attribute;
            Value = value;
        }

        /// <summary>
        /// Accepts null, which gives the same result as the two-argument constructor; the three
        /// overloads differ only in how the timestamp is supplied.
        /// </summary>
        public EventNotificationRequestApdu(CosemDateTime? dateTime, AttributeDescriptor attribute, Data value)
        {
            DateTime = dateTime;
            Attribute = attribute;
            Value = value;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);

            // The flag must precede the timestamp and match it: with no timestamp only the false
            // flag is written and the descriptor follows at once.
            AxdrHelper.EncodeBool(DateTime.HasValue, buf);
            if (DateTime.HasValue)
            {
                DateTime.Value.Encode(buf);
            }
            Attribute.Encode(buf);
            Value.Encode(buf, CodeOptions);
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);

            AxdrHelper.EncodeBool(DateTime.HasValue, stream);
            if (DateTime.HasValue)
            {
                DateTime.Value.Encode(stream);
            }
            Attribute.Encode(stream);
            Value.Encode(stream, CodeOptions);
        }

        internal static EventNotificationRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // When the flag is false the timestamp stays null and the next bytes are read as the
            // attribute descriptor.
            var b = AxdrHelper.DecodeBool(ref en);
            CosemDateTime? date = null;
            if (b)
            {
                date = CosemDateTime.Decode(ref en);
            }
            var attrDesc = AttributeDescriptor.Decode(ref en);

            var value = Data.Decode(ref en);

            return new EventNotificationRequestApdu(date, attrDesc, value);
        }

        internal static EventNotificationRequestApdu InternalDecode(System.IO.Stream stream)
        {
            var b = AxdrHelper.DecodeBool(stream);
            CosemDateTime? date = null;
            if (b)
            {
                date = CosemDateTime.Decode(stream);
            }

            var attrDesc = AttributeDescriptor.Decode(stream);

            var value = Data.Decode(stream);

            return new EventNotificationRequestApdu(date, attrDesc, value);
        }

        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.AppendLine();
            sb.Append(spc); sb.AppendLine("{");
            // An absent timestamp leaves out its line instead of printing an empty value.
            if (DateTime.HasValue)
            {
                sb.Append(spc); sb.Append("\tDateTime = "); sb.AppendLine(DateTime.Value.ToString());
            }
            sb.Append(spc); sb.Append("\tAttribute = "); sb.AppendLine(Attribute.ToString());
            sb.AppendLine(Value.ToString(level + 1));
            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
