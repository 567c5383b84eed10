/*
 * Holds the response to a single get request, made of an invoke-id-and-priority value and one
 * result, and converts it to and from the wire form and indented text. Encode writes the type, the
 * Normal subtype and the invoke id, then has the result encode itself with this object's
 * CodeOptions. The list and stream overloads write the same sequence. InternalDecode starts at the
 * invoke-id field, so the caller must already have read the type and subtype.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class GetResponseNormalApdu : GetResponseApdu
	{
		/// <summary>
		/// Result of the get request.
		/// </summary>
		public GetDataResult Result;

		public override SubType ASubType
		{
			get
			{
				return SubType.Normal;
			}
		}

		/// <summary>
		/// Starts with a new GetDataResult, so Encode and ToString have a non-null result to work
		/// on.
		/// </summary>
		public GetResponseNormalApdu(InvokeIdAndPriority invokeIdPriority)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Result = new GetDataResult();
		}

		public GetResponseNormalApdu(InvokeIdAndPriority invokeIdPriority, GetDataResult result)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Result = result;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			Result.Encode(buf, CodeOptions);
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			Result.Encode(stream, CodeOptions);
		}

		/// <summary>
		/// The reads must follow Encode's order, invoke id and then result. The ref enumerator
		/// carries the position back to the caller.
		/// </summary>
		internal static GetResponseNormalApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var result = GetDataResult.Decode(ref en);
			return new GetResponseNormalApdu(new InvokeIdAndPriority(invokeIdAndPriority), result);
		}

		internal static GetResponseNormalApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var result = GetDataResult.Decode(stream);
			return new GetResponseNormalApdu(new InvokeIdAndPriority(invokeIdAndPriority), result);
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

			// The result is printed at level + 1, so it sits one tab inside this object's braces.
			sb.AppendLine(this.Result.ToString(level + 1));
			sb.Append(tab);
			sb.Append("}");
			return sb.ToString();
		}
	}
}
