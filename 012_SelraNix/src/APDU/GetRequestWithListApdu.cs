/*
 * Represents a get request that names several attribute descriptors, and converts it to and from
 * the wire form and indented text. Both Encode overloads write the same sequence: the type, the
 * WithList subtype, the invoke-id-and-priority value, a length equal to the attribute count, and
 * then each descriptor in list order. InternalDecode starts reading at the invoke-id field, so the
 * caller must already have consumed the type and subtype that Encode writes first. It then decodes
 * exactly as many descriptors as the length says.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class GetRequestWithListApdu : GetRequestApdu
	{
		/// <summary>
		/// List of attribute descriptors.
		/// </summary>
		public List<AttributeDescriptorWithSelection> Attributes;

		public override SubType ASubType
		{
			get
			{
				return SubType.WithList;
			}
		}

		public GetRequestWithListApdu(InvokeIdAndPriority invokeIdPriority)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Attributes = new List<AttributeDescriptorWithSelection>();
		}

		/// <summary>
		/// Keeps the given list reference without copying it, so later changes the caller makes to
		/// that list appear in what this object encodes.
		/// </summary>
		public GetRequestWithListApdu(InvokeIdAndPriority invokeIdPriority, List<AttributeDescriptorWithSelection> attributes)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Attributes = attributes;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			// The count goes ahead of the items so the decoder knows how many descriptors to read.
			// An empty list writes a count of 0 and nothing after it.
			AxdrHelper.EncodeLength(Attributes.Count, buf);
			foreach (var ma in Attributes)
			{
				ma.Encode(buf, CodeOptions);
			}
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			AxdrHelper.EncodeLength(Attributes.Count, stream);
			foreach (var ma in Attributes)
			{
				ma.Encode(stream, CodeOptions);
			}
		}

		/// <summary>
		/// The enumerator is a struct, so it is passed by ref to let the caller's position advance
		/// past everything read here.
		/// </summary>
		internal static GetRequestWithListApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var listLength = AxdrHelper.DecodeLength(ref en);
			var attributes = new List<AttributeDescriptorWithSelection>();
			for (int i = 0; i < listLength; i++)
			{
				attributes.Add(AttributeDescriptorWithSelection.Decode(ref en));
			}
			return new GetRequestWithListApdu(new InvokeIdAndPriority(invokeIdAndPriority), attributes);
		}

		internal static GetRequestWithListApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var listLength = AxdrHelper.DecodeLength(stream);
			var attributes = new List<AttributeDescriptorWithSelection>();
			for (int i = 0; i < listLength; i++)
			{
				attributes.Add(AttributeDescriptorWithSelection.Decode(stream));
			}
			return new GetRequestWithListApdu(new InvokeIdAndPriority(invokeIdAndPriority), attributes);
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
			sb.Append(tab);
			sb.Append("\tAttributes (count = ");
			sb.Append(Attributes.Count);
			sb.AppendLine(")");
			sb.Append(tab);
			sb.AppendLine("\t{");
			foreach (var ma in Attributes)
			{
				// Items use level + 2 because they sit inside the inner brace, one tab deeper than
				// the header. At level 1 the header gets one tab, the inner brace two, and each
				// descriptor three.
				sb.AppendLine(ma.ToString(level + 2));
			}
			sb.Append(tab);
			sb.AppendLine("\t}");
			sb.Append(tab);
			sb.Append("}");
			return sb.ToString();
		}

		public override int WithListCount()
		{
			return Attributes.Count;
		}
	}
}
