/*
 * Represents a set request for one attribute, made of an invoke-id-and-priority value, an
 * attribute descriptor and the data to write, and converts it to and from the wire form and
 * indented text. Encode writes the type, the Normal subtype and the invoke id, then the
 * descriptor, then the data, each of the last two with this object's CodeOptions. InternalDecode
 * starts at the invoke-id field and reads the descriptor and the data in that same order, so the
 * two encode paths and the two decode paths must keep the descriptor ahead of the value.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class SetRequestNormalApdu : SetRequestApdu
	{
		/// <summary>
		/// Attribute descriptor.
		/// </summary>
		public AttributeDescriptorWithSelection Attribute;

		/// <summary>
		/// Data.
		/// </summary>
		public Data Value;

		public override SubType ASubType
		{
			get
			{
				return SubType.Normal;
			}
		}

		public SetRequestNormalApdu(InvokeIdAndPriority invokeIdPriority)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Attribute = new AttributeDescriptorWithSelection();
			Value = new Data();
		}

		/// <summary>
		/// Stores both arguments by reference, with no copy and no check.
		/// </summary>
		public SetRequestNormalApdu(InvokeIdAndPriority invokeIdPriority, AttributeDescriptorWithSelection attribute, Data value)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Attribute = attribute;
			Value = value;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			Attribute.Encode(buf, CodeOptions);
			// The value comes after the descriptor. The decoder reads them in this order, so
			// swapping the two lines would break round-tripping.
			Value.Encode(buf, CodeOptions);
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			Attribute.Encode(stream, CodeOptions);
			Value.Encode(stream, CodeOptions);
		}

		internal static SetRequestNormalApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var attribute = AttributeDescriptorWithSelection.Decode(ref en);
			var value = Data.Decode(ref en);
			return new SetRequestNormalApdu(new InvokeIdAndPriority(invokeIdAndPriority), attribute, value);
		}

		internal static SetRequestNormalApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var attribute = AttributeDescriptorWithSelection.Decode(stream);
			var value = Data.Decode(stream);
			return new SetRequestNormalApdu(new InvokeIdAndPriority(invokeIdAndPriority), attribute, value);
		}

		public override string ToString(int level)
		{
			string tab = new string('\t', level);

			StringBuilder sb = new StringBuilder();
			sb.Append(tab);
			sb.Append(this.Type);
			sb.Append(" (");
			sb.Append(ASubType);
			sb.AppendLine(")");
			sb.Append(tab);
			sb.AppendLine("{");
			sb.Append(tab);
			sb.Append("\tInvoke id = ");
			sb.Append(this.InvokeIdAndPriority);
			sb.AppendLine();

			sb.AppendLine(this.Attribute.ToString(level + 1));
			// The descriptor and the value are each printed at level + 1, on their own lines
			// inside the braces.
			sb.AppendLine(this.Value.ToString(level + 1));
			sb.Append(tab);
			sb.Append("}");
			return sb.ToString();
		}
	}
}
