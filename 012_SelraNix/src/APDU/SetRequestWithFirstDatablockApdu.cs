/*
 * Represents a set request that pairs one attribute descriptor with the first data block of the
 * value. It reuses the base class's Datablock field and constructors, and adds the Attribute
 * field. Encode writes the type, the WithFirstDatablock subtype and the invoke id, then the
 * descriptor with CodeOptions, then the block without them. InternalDecode starts at the invoke-id
 * field and reads the descriptor before the block, so both sides agree on the order.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class SetRequestWithFirstDatablockApdu : SetRequestWithDatablockApdu
	{
		/// <summary>
		/// Attribute descriptor.
		/// </summary>
		public AttributeDescriptorWithSelection Attribute;

		public override SubType ASubType
		{
			get
			{
				return SubType.WithFirstDatablock;
			}
		}

		/// <summary>
		/// The base constructor sets the invoke id and an empty block, and only the descriptor is
		/// created here.
		/// </summary>
		public SetRequestWithFirstDatablockApdu(InvokeIdAndPriority invokeIdPriority) : base(invokeIdPriority)
		{
			Attribute = new AttributeDescriptorWithSelection();
		}

		public SetRequestWithFirstDatablockApdu(InvokeIdAndPriority invokeIdPriority, AttributeDescriptorWithSelection attribute, DatablockSA datablock)
			: base(invokeIdPriority, datablock)
		{
			Attribute = attribute;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			Attribute.Encode(buf, CodeOptions);
			// The block follows the descriptor. If these two lines swap, data written here can no
			// longer be read by InternalDecode.
			Datablock.Encode(buf);
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			Attribute.Encode(stream, CodeOptions);
			Datablock.Encode(stream);
		}

		internal static SetRequestWithFirstDatablockApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var attribute = AttributeDescriptorWithSelection.Decode(ref en);
			var datablock = DatablockSA.Decode(ref en);
			// Returns the derived type, so callers that dispatch on the WithFirstDatablock subtype
			// get the Attribute field as well.
			return new SetRequestWithFirstDatablockApdu(new InvokeIdAndPriority(invokeIdAndPriority), attribute, datablock);
		}

		internal static SetRequestWithFirstDatablockApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var attribute = AttributeDescriptorWithSelection.Decode(stream);
			var datablock = DatablockSA.Decode(stream);
			return new SetRequestWithFirstDatablockApdu(new InvokeIdAndPriority(invokeIdAndPriority), attribute, datablock);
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

			// The descriptor is printed before the block, each at level + 1.
			sb.AppendLine(this.Attribute.ToString(level + 1));
			sb.AppendLine(this.Datablock.ToString(level + 1));
			sb.Append(tab);
			sb.Append("}");
			return sb.ToString();
		}

		public override bool IsBlockApdu()
		{
			return true;
		}
	}
}
