/*
 * Models a get response whose payload is a data block, and converts it to and from the wire form
 * and indented text. Both Encode overloads write the type, the WithDatablock subtype and the
 * invoke id, then pass the rest to the block. Unlike the result in the other responses, the
 * block's Encode receives no CodeOptions. InternalDecode reads from the invoke-id field onward and
 * lets DatablockG.Decode consume the remainder. IsBlockApdu returns true for this type.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class GetResponseWithDatablockApdu : GetResponseApdu
	{
		/// <summary>
		/// Datablock.
		/// </summary>
		public DatablockG Datablock;

		public override SubType ASubType
		{
			get
			{
				return SubType.WithDatablock;
			}
		}

		public GetResponseWithDatablockApdu(InvokeIdAndPriority invokeIdPriority)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			// Starts with an empty DatablockG, so Encode and ToString do not meet a null block.
			Datablock = new DatablockG();
		}

		public GetResponseWithDatablockApdu(InvokeIdAndPriority invokeIdPriority, DatablockG datablock)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Datablock = datablock;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			Datablock.Encode(buf);
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			Datablock.Encode(stream);
		}

		/// <summary>
		/// The caller must already have read the type and subtype. This method reads the invoke id
		/// first and then the block, which mirrors Encode.
		/// </summary>
		internal static GetResponseWithDatablockApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var datablock = DatablockG.Decode(ref en);
			return new GetResponseWithDatablockApdu(new InvokeIdAndPriority(invokeIdAndPriority), datablock);
		}

		internal static GetResponseWithDatablockApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var datablock = DatablockG.Decode(stream);
			return new GetResponseWithDatablockApdu(new InvokeIdAndPriority(invokeIdAndPriority), datablock);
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

			// The block is printed at level + 1, one tab inside this object's braces.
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
