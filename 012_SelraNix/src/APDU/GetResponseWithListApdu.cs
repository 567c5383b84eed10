/*
 * Represents a get response that carries one result per requested attribute, and converts it to
 * and from the wire form and indented text. Encode writes the type, the WithList subtype and the
 * invoke id, then a length equal to the result count, then each result encoded with this object's
 * CodeOptions. Both overloads produce the same sequence. InternalDecode starts at the invoke-id
 * field, reads the length, and decodes exactly that many results in order. WithListCount reports
 * how many results are held.
 */
using SelraNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	public class GetResponseWithListApdu : GetResponseApdu
	{
		/// <summary>
		/// Results of get requests.
		/// </summary>
		public List<GetDataResult> Results;

		public override SubType ASubType
		{
			get
			{
				return SubType.WithList;
			}
		}

		public GetResponseWithListApdu(InvokeIdAndPriority invokeIdPriority)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Results = new List<GetDataResult>();
		}

		/// <summary>
		/// Stores the given list reference as is, so the object and the caller share one list.
		/// </summary>
		public GetResponseWithListApdu(InvokeIdAndPriority invokeIdPriority, List<GetDataResult> results)
		{
			this.InvokeIdAndPriority = invokeIdPriority;
			Results = results;
		}

		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)ASubType, buf);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);
			// The length prefix tells the decoder how many results follow. With an empty list,
			// only a count of 0 is written.
			AxdrHelper.EncodeLength(Results.Count, buf);
			foreach (var mr in Results)
			{
				mr.Encode(buf, CodeOptions);
			}
		}

		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)ASubType, stream);
			AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);
			AxdrHelper.EncodeLength(Results.Count, stream);
			foreach (var mr in Results)
			{
				mr.Encode(stream, CodeOptions);
			}
		}

		/// <summary>
		/// The ref enumerator lets the caller continue from just past the last result decoded here.
		/// </summary>
		internal static GetResponseWithListApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(ref en);
			var listLength = AxdrHelper.DecodeLength(ref en);
			var results = new List<GetDataResult>();
			for (int i = 0; i < listLength; i++)
			{
				results.Add(GetDataResult.Decode(ref en));
			}
			return new GetResponseWithListApdu(new InvokeIdAndPriority(invokeIdAndPriority), results);
		}

		internal static GetResponseWithListApdu InternalDecode(Stream stream)
		{
			var invokeIdAndPriority = AxdrHelper.DecodeUInt8(stream);
			var listLength = AxdrHelper.DecodeLength(stream);
			var results = new List<GetDataResult>();
			for (int i = 0; i < listLength; i++)
			{
				results.Add(GetDataResult.Decode(stream));
			}
			return new GetResponseWithListApdu(new InvokeIdAndPriority(invokeIdAndPriority), results);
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
			sb.Append("\tResults (count = ");
			sb.Append(Results.Count);
			sb.AppendLine(")");
			sb.Append(tab);
			sb.AppendLine("\t{");
			foreach (var r in Results)
			{
				// Results use level + 2 to nest inside the inner brace. At level 0 the header has
				// no tab, the inner brace has one, and each result has two.
				sb.AppendLine(r.ToString(level + 2));
			}
			sb.Append(tab);
			sb.AppendLine("\t}");
			sb.Append(tab);
			sb.Append("}");
			return sb.ToString();
		}

		public override int WithListCount()
		{
			return Results.Count;
		}
	}
}
