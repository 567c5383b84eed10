/*
 * Holds a release response and converts it to and from bytes. It uses the same tag-length-value
 * body as the release request, but has a different type byte and reads tag 0x80 as a
 * ReleaseResponseReason. ToBytes builds the body, Encode prefixes it with the type byte and body
 * length, and InternalDecode buffers that many bytes for FromBytes to parse. The reason and the
 * user information are each optional and stay null when absent.
 */
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
	/// <summary>
	/// Release response. APDU Tag A3
	/// </summary>
	public class CosemReleaseResponseApdu:CosemApdu
	{
		#region Fields

		/// <summary>
		/// Reason
		/// </summary>
		public ReleaseResponseReason? Reason;

		/// <summary>
		/// User information field
		/// </summary>
		public List<byte> UserInformation;

		#endregion

		#region Properties
		
		/// <inheritdoc/>
		public override ApduType Type
		{
			get { return ApduType.rlre; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public CosemReleaseResponseApdu()
		{
			Reason = null;
			UserInformation = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="reason">Reason</param>
		/// <param name="userInformation">User information buffer</param>
		public CosemReleaseResponseApdu(ReleaseResponseReason? reason, List<byte> userInformation)
		{
			Reason = reason;
			UserInformation = userInformation;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Produces the body only. A reason is written as 0x80, then 1, then the reason cast to a
		/// signed byte.
		/// </summary>
		private List<byte> ToBytes()
		{
			List<byte> buf = new List<byte>();
			if (Reason != null)
			{
				AxdrHelper.EncodeUInt8(0x80, buf);
				AxdrHelper.EncodeUInt8(1, buf);
				AxdrHelper.EncodeInt8((sbyte)Reason, buf);
			}
			if (UserInformation != null)
			{
				AxdrHelper.EncodeUInt8(0xBE, buf);
				// With three user-information bytes and a lenLen of 1, the outer length is 3 + 1 +
				// 1 = 5: the data, the inner length field and the 0x04 tag byte.
				byte lenLen = AxdrHelper.GetByteLength((ulong)UserInformation.Count);
				AxdrHelper.EncodeLength(UserInformation.Count + lenLen + 1, buf);
				AxdrHelper.EncodeUInt8(0x04, buf);
				AxdrHelper.EncodeLength(UserInformation.Count, buf);
				buf.AddRange(UserInformation);
			}
			return buf;
		}

		/// <summary>
		/// Parses tags until the buffer ends. If a tag appears twice, the later one replaces the
		/// earlier value, and unknown tags are skipped using their length.
		/// </summary>
		private static CosemReleaseResponseApdu FromBytes(List<byte> b)
		{
			CosemReleaseResponseApdu result = new CosemReleaseResponseApdu();
			List<byte>.Enumerator en = b.GetEnumerator();
			while (en.MoveNext())
			{
				byte tag = en.Current;
				switch (tag)
				{
					case 0x80:
						// A reason whose length is anything other than 1 is rejected with
						// CosemException.
						if (1 != AxdrHelper.DecodeUInt8(ref en))
						{
							throw new CosemException("Invalid ReleaseResponseReason length");
						}
						result.Reason = (ReleaseResponseReason)AxdrHelper.DecodeInt8(ref en);
						break;
					case 0xBE:
						AxdrHelper.DecodeLength(ref en);
						// Inside the 0xBE wrapper only the 0x04 tag is accepted; any other tag
						// throws.
						if (0x04 != AxdrHelper.DecodeUInt8(ref en))
						{
							throw new CosemException("Unsupported TAG");
						}
						int userInformationLength = AxdrHelper.DecodeLength(ref en);
						result.UserInformation = new List<byte>();
						for (int i = 0; i < userInformationLength; i++)
						{
							result.UserInformation.Add(AxdrHelper.DecodeUInt8(ref en));
						}
						break;
					default:
						int len = AxdrHelper.DecodeLength(ref en);
						for (int i = 0; i < len; i++)
						{
							AxdrHelper.DecodeUInt8(ref en);
						}
						break;
				}
			}
			return result;
		}

		/// <inheritdoc/>
		public override void Encode(List<byte> buf)
		{
			// The body is built before anything is written, so the length prefix always matches
			// the bytes that follow.
			AxdrHelper.EncodeUInt8((byte)Type, buf);
			List<byte> b = ToBytes();
			AxdrHelper.EncodeLength(b.Count, buf);
			buf.AddRange(b);
		}

		/// <inheritdoc/>
		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)Type, stream);
			List<byte> b = ToBytes();
			AxdrHelper.EncodeLength(b.Count, stream);
			stream.Write(b.ToArray(), 0, b.Count);
		}

		internal static CosemReleaseResponseApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			// Copies exactly len bytes, so parsing stays inside this APDU's body.
			int len = AxdrHelper.DecodeLength(ref en);
			List<byte> b = new List<byte>();
			for (int k = 0; k < len; k++)
			{
				b.Add(AxdrHelper.DecodeUInt8(ref en));
			}
			return FromBytes(b);
		}

		internal static CosemReleaseResponseApdu InternalDecode(Stream stream)
		{
			int len = AxdrHelper.DecodeLength(stream);
			List<byte> b = new List<byte>();
			for (int k = 0; k < len; k++)
			{
				b.Add(AxdrHelper.DecodeUInt8(stream));
			}
			return FromBytes(b);
		}

		/// <inheritdoc/>
		public override string ToString(int level)
		{
			// The reason and user-information lines appear only when those fields are set, and
			// user information is shown as hex bytes.
			string padding = new string('\t', level);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(padding);
			sb.Append(Type);
			sb.Append(padding);
			sb.AppendLine("{");
			if (Reason != null)
			{
				sb.Append(padding);
				sb.Append("\tReason = ");
				sb.Append(Reason.Value);
				sb.AppendLine();
			}
			if (UserInformation != null)
			{
				sb.Append(padding);
				sb.Append("\tUserInformation = ");
				foreach (byte b in UserInformation)
				{
					sb.AppendFormat("{0:X2} ", b);
				}
				sb.AppendLine();
			}
			sb.Append(padding);
			sb.Append("}");
			return sb.ToString();
		}

		#endregion
	}
}
