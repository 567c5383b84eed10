/*
 * Get request of sub type Normal that names one attribute through an
 * AttributeDescriptorWithSelection. Encode writes the type, the sub type and the invoke byte
 * itself, then hands the rest to the attribute's Encode along with CodeOptions. InternalDecode,
 * entered after the type and sub type are read, reads the invoke byte and passes the remainder to
 * AttributeDescriptorWithSelection.Decode. ToString nests the attribute's own text one level
 * deeper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    public class GetRequestNormalApdu : GetRequestApdu
    {
        /// <summary>
        /// Both constructors set this field. The two-argument constructor stores the caller's
        /// instance as given.
        /// </summary>
        public AttributeDescriptorWithSelection Attribute;

        public override SubType ASubType
        {
            get { return SubType.Normal; }
        }

        /// <summary>
        /// Gives the APDU a default-constructed descriptor, so Encode and ToString have an object
        /// to call.
        /// </summary>
        public GetRequestNormalApdu(InvokeIdAndPriority invokeIdPriority)
        {
            this.InvokeIdAndPriority = invokeIdPriority;
            this.Attribute = new AttributeDescriptorWithSelection();
        }

        public GetRequestNormalApdu(InvokeIdAndPriority invokeIdPriority, AttributeDescriptorWithSelection attribute)
        {
            this.InvokeIdAndPriority = invokeIdPriority;
            this.Attribute = attribute;
        }

        /// <summary>
        /// The first three fields are one byte each. The length of the last part is decided by the
        /// attribute and by CodeOptions, which this class only passes through.
        /// </summary>
        public override void Encode(List<Byte> buf)
        {
            // TYPE.
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);

            // SUBTYPE.
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);

            // Invoke_Id and Priority
            AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf); // 1 byte.

            // Class and Instance and Attribute
            this.Attribute.Encode(buf, this.CodeOptions);
        }

        public override void Encode(Stream stream)
        {
            // TYPE.
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);

            // SUBTYPE.
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);

            // Invoke_Id and Priority
            AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream); // 1 byte.

            // Class and Instance and Attribute
            this.Attribute.Encode(stream, this.CodeOptions);
        }


        /// <summary>
        /// Mirrors Encode after the two header bytes: one invoke byte, then whatever the attribute
        /// decoder consumes from the shared enumerator.
        /// </summary>
        internal static GetRequestNormalApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            //// TYPE is already decoded.

            //// SUBTYPE is already decoded.
           
            // Invoke_Id and Priority
            byte invokeId = AxdrHelper.DecodeUInt8(ref en);
            
            // Class and Instance and Attribute
            AttributeDescriptorWithSelection attr_sel = AttributeDescriptorWithSelection.Decode(ref en);
            return new GetRequestNormalApdu(new InvokeIdAndPriority(invokeId), attr_sel);
        }

        /// <summary>
        /// Stream form of the decode above, with the same field order.
        /// </summary>
        internal static GetRequestNormalApdu InternalDecode(Stream stream)
        {
            //// TYPE is already decoded.

            //// SUBTYPE is already decoded.
           
            // Invoke_Id and Priority
            byte invokeId = AxdrHelper.DecodeUInt8(stream);
            
            // Class and Instance and Attribute
            AttributeDescriptorWithSelection attr_sel = AttributeDescriptorWithSelection.Decode(stream);
            return new GetRequestNormalApdu(new InvokeIdAndPriority(invokeId), attr_sel);
        }

        /// <summary>
        /// The attribute is asked to print at level + 1, one level inside the braces, and a newline
        /// follows its text.
        /// </summary>
        public override string ToString(int level)
        {
            string prefix = new string('\t', level);
            StringBuilder s = new StringBuilder();
            s.Append(prefix);
            s.Append(this.Type);
            s.Append(" (");
            s.Append(this.ASubType);
            s.AppendLine(")");
            s.Append(prefix);
            s.AppendLine("{");

            s.Append(prefix);
            s.Append("\tInvoke id = ");
            s.Append(this.InvokeIdAndPriority);
            s.AppendLine();

            s.AppendLine(this.Attribute.ToString(level + 1));

            s.Append(prefix);
            s.Append("}");
            return s.ToString();
        }
   }
}
