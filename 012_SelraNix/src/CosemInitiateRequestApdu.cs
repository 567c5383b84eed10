/*
 * Holds a client's proposal for opening an association and encodes or decodes it as A-XDR. The
 * layout is: type byte, optional dedicated key with its length, optional response-allowed value,
 * optional proposed QoS, version byte, a fixed four-byte marker, three conformance bytes and the
 * client's maximum receive PDU size. A boolean in front of each optional part says whether it is
 * present. InternalDecode starts after the type byte and fills a default-constructed instance
 * field by field, throwing CosemException if the marker does not match. The List and Stream Encode
 * overloads write the same bytes and must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
	/// <summary>
	/// Initiate APDU, tag 01 (Request).
	/// </summary>
	public class CosemInitiateRequestApdu:CosemApdu
	{
		#region Fields

		/// <summary>
		/// Response allowed.
		/// </summary>
		public bool ResponseAllowed = true;

		/// <summary>
		/// Dedicated key.
		/// </summary>
		public byte[] DedicatedKey;

		/// <summary>
		/// Proposed qos.
		/// </summary>
		public sbyte? ProposedQos;

		/// <summary>
		/// Proposed dlms version number.
		/// </summary>
		public byte ProposedDlmsVersionNumber = 6;

		/// <summary>
		/// Proposed conformance.
		/// </summary>
		public CosemInitiateConformanceFlags ProposedConformance;

		/// <summary>
		/// Client max receive pdu size.
		/// </summary>
		public ushort ClientMaxReceivePduSize;

		#endregion

		#region Properties

		/// <inheritdoc/>
		public override ApduType Type
		{
			get
			{
				return ApduType.InitiateRequest;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public CosemInitiateRequestApdu()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="proposedConformance">Proposed conformance.</param>
		/// <param name="clientMaxReceivePduSize">CLient max receive PDU size.</param>
		public CosemInitiateRequestApdu(CosemInitiateConformanceFlags proposedConformance, ushort clientMaxReceivePduSize)
		{
			// With this constructor the other fields keep their defaults: ResponseAllowed true,
			// version 6, and key and QoS null.
			ProposedConformance = proposedConformance;
			ClientMaxReceivePduSize = clientMaxReceivePduSize;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dedicatedKey">Dedicated key.</param>
		/// <param name="responseAllowed">Response allowed.</param>
		/// <param name="proposedQos">Proposed qos.</param>
		/// <param name="proposedDlmsVersionNumber">Proposed dlms version number.</param>
		/// <param name="proposedConformance">Proposed conformance.</param>
		/// <param name="clientMaxReceivePduSize">Client max receive pdu size.</param>
		public CosemInitiateRequestApdu(byte[] dedicatedKey, bool responseAllowed,
			sbyte? proposedQos, byte proposedDlmsVersionNumber,
			CosemInitiateConformanceFlags proposedConformance, ushort clientMaxReceivePduSize)
		{
			// The key array is stored as given, not copied.
			DedicatedKey = dedicatedKey;
			ResponseAllowed = responseAllowed;
			ProposedQos = proposedQos;
			ProposedDlmsVersionNumber = proposedDlmsVersionNumber;
			ProposedConformance = proposedConformance;
			ClientMaxReceivePduSize = clientMaxReceivePduSize;
		}

		#endregion

		#region Methods

		/// <inheritdoc/>
		public override void Encode(List<byte> buf)
		{
			// The first octet is the APDU type. InternalDecode does not read it, so the caller
			// must consume it before decoding the body.
			AxdrHelper.EncodeUInt8((byte)Type, buf);
			//
			// Dedicated key.
			//
			AxdrHelper.EncodeBool(DedicatedKey != null, buf);
			// A null key writes only a false presence flag. Otherwise the flag is followed by the
			// key length and the raw key bytes, and a non-null empty array still writes the flag
			// and a zero length.
			if (DedicatedKey != null)
			{
				AxdrHelper.EncodeLength(DedicatedKey.Length, buf);
				buf.AddRange(DedicatedKey);
			}
			//
			// ResponseAllowed
			//
			if (ResponseAllowed)
			{
				// The default true is encoded as absent, and the decoder restores it without a
				// value byte. False is sent explicitly, so ResponseAllowed = false produces the
				// two booleans true, false.
				AxdrHelper.EncodeBool(false, buf);
			}
			else
			{
				//
				// Present is true
				//
				AxdrHelper.EncodeBool(true, buf);
				AxdrHelper.EncodeBool(false, buf);
			}
			//
			// ProposedQos
			//
			AxdrHelper.EncodeBool(ProposedQos != null, buf);
			// QoS is sent as a presence flag and, when set, one signed byte.
			if (ProposedQos != null)
			{
				AxdrHelper.EncodeInt8(ProposedQos.Value, buf);
			}
			//
			// Version
			//
			AxdrHelper.EncodeUInt8(ProposedDlmsVersionNumber, buf);
			//
			// DLMS3 tag 
			//
			AxdrHelper.EncodeUInt32(0x5F1F0400, buf);
			//
			// ProposedConformance
			//
			byte[] bConformance = BitConverter.GetBytes((uint)ProposedConformance);
			// BitConverter returns the uint's bytes in host order, and indexes 2, 1, 0 send only
			// three of them. On a little-endian host these are the low 24 bits, highest byte
			// first, so 0x00181F goes out as 00 18 1F and the top byte is not sent.
			AxdrHelper.EncodeUInt8(bConformance[2], buf);
			AxdrHelper.EncodeUInt8(bConformance[1], buf);
			AxdrHelper.EncodeUInt8(bConformance[0], buf);
			//
			// ClientMaxReceivePduSize
			//
			AxdrHelper.EncodeUInt16(ClientMaxReceivePduSize, buf);
		}
		
		/// <inheritdoc/>
		public override void Encode(Stream stream)
		{
			// Writes the same bytes as the List overload, including the key, directly to the
			// stream.
			AxdrHelper.EncodeUInt8((byte)Type, stream);
			//
			// Dedicated key.
			//
			AxdrHelper.EncodeBool(DedicatedKey != null, stream);
			if (DedicatedKey != null)
			{
				AxdrHelper.EncodeLength(DedicatedKey.Length, stream);
				stream.Write(DedicatedKey, 0, DedicatedKey.Length);
			}
			//
			// ResponseAllowed
			//
			if (ResponseAllowed)
			{
				AxdrHelper.EncodeBool(false, stream);
			}
			else
			{
				//
				// Present is true
				//
				AxdrHelper.EncodeBool(true, stream);
				AxdrHelper.EncodeBool(false, stream);
			}
			//
			// ProposedQos
			//
			AxdrHelper.EncodeBool(ProposedQos != null, stream);
			if (ProposedQos != null)
			{
				AxdrHelper.EncodeInt8(ProposedQos.Value, stream);
			}
			//
			// Version
			//
			AxdrHelper.EncodeUInt8(ProposedDlmsVersionNumber, stream);
			//
			// DLMS3 tag 
			//
			AxdrHelper.EncodeUInt32(0x5F1F0400, stream);
			//
			// ProposedConformance
			//
			byte[] bConformance = BitConverter.GetBytes((uint)ProposedConformance);
			AxdrHelper.EncodeUInt8(bConformance[2], stream);
			AxdrHelper.EncodeUInt8(bConformance[1], stream);
			AxdrHelper.EncodeUInt8(bConformance[0], stream);
			//
			// ClientMaxReceivePduSize
			//
			AxdrHelper.EncodeUInt16(ClientMaxReceivePduSize, stream);			
		}

		/// <summary>
		/// Reads the fields in the order Encode wrote them, starting at the octet after the type
		/// byte. A missing key or QoS leaves that field null, and a missing response-allowed value
		/// sets it to true.
		/// </summary>
		internal static CosemInitiateRequestApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			CosemInitiateRequestApdu apdu = new CosemInitiateRequestApdu();
			//
			// Dedicated key.
			//
			if (AxdrHelper.DecodeBool(ref en))
			{
				// The key length is read first, then exactly that many bytes are collected. A zero
				// length gives an empty array rather than null.
				int len = AxdrHelper.DecodeLength(ref en);
				List<byte> key = new List<byte>();
				for (int k = 0; k < len; k++)
				{
					key.Add(AxdrHelper.DecodeUInt8(ref en));
				}
				apdu.DedicatedKey = key.ToArray();
			}
			//
			// ResponseAllowed
			//
			if (AxdrHelper.DecodeBool(ref en))
			{
				// When the presence flag is set, the following boolean is taken as the value, so a
				// present true is also accepted.
				apdu.ResponseAllowed = AxdrHelper.DecodeBool(ref en);
			}
			else
			{
				apdu.ResponseAllowed = true;
			}
			//
			// ProposedQos
			//
			if (AxdrHelper.DecodeBool(ref en))
			{
				apdu.ProposedQos = AxdrHelper.DecodeInt8(ref en);
			}
			//
			// Version
			//
			apdu.ProposedDlmsVersionNumber = AxdrHelper.DecodeUInt8(ref en);
			//
			// DLMS3 tag
			//
			if (0x5F1F0400 != AxdrHelper.DecodeUInt32(ref en))
			{
				// A marker mismatch stops decoding before any conformance byte is read.
				throw new CosemException("Invalid ProposedConformance encoding");
			}
			//
			// ProposedConformance
			//
			byte[] b = new byte[4];
			// The three received bytes go into indexes 2, 1, 0 and index 3 stays zero, which
			// reverses Encode. On a little-endian host, 00 18 1F becomes 0x00181F again.
			b[2] = AxdrHelper.DecodeUInt8(ref en);
			b[1] = AxdrHelper.DecodeUInt8(ref en);
			b[0] = AxdrHelper.DecodeUInt8(ref en);
			apdu.ProposedConformance = (CosemInitiateConformanceFlags)BitConverter.ToUInt32(b, 0);
			//
			// ClientMaxReceivePduSize
			//
			apdu.ClientMaxReceivePduSize = AxdrHelper.DecodeUInt16(ref en);
			return apdu;
		}

		/// <summary>
		/// Stream twin of the enumerator overload, with the same order, defaults and marker check.
		/// </summary>
		internal static CosemInitiateRequestApdu InternalDecode(Stream stream)
		{
			CosemInitiateRequestApdu apdu = new CosemInitiateRequestApdu();
			//
			// Dedicated key.
			//
			if (AxdrHelper.DecodeBool(stream))
			{
				int len = AxdrHelper.DecodeLength(stream);
				List<byte> key = new List<byte>();
				for (int k = 0; k < len; k++)
				{
					key.Add(AxdrHelper.DecodeUInt8(stream));
				}
				apdu.DedicatedKey = key.ToArray();
			}
			//
			// ResponseAllowed
			//
			if (AxdrHelper.DecodeBool(stream))
			{
				apdu.ResponseAllowed = AxdrHelper.DecodeBool(stream);
			}
			else
			{
				apdu.ResponseAllowed = true;
			}
			//
			// ProposedQos
			//
			if (AxdrHelper.DecodeBool(stream))
			{
				apdu.ProposedQos = AxdrHelper.DecodeInt8(stream);
			}
			//
			// Version
			//
			apdu.ProposedDlmsVersionNumber = AxdrHelper.DecodeUInt8(stream);
			//
			// DLMS3 tag
			//
			if (0x5F1F0400 != AxdrHelper.DecodeUInt32(stream))
			{
				throw new CosemException("Invalid ProposedConformance encoding");
			}
			//
			// ProposedConformance
			//
			byte[] b = new byte[4];
			b[2] = AxdrHelper.DecodeUInt8(stream);
			b[1] = AxdrHelper.DecodeUInt8(stream);
			b[0] = AxdrHelper.DecodeUInt8(stream);
			apdu.ProposedConformance = (CosemInitiateConformanceFlags)BitConverter.ToUInt32(b, 0);
			//
			// ClientMaxReceivePduSize
			//
			apdu.ClientMaxReceivePduSize = AxdrHelper.DecodeUInt16(stream);
			return apdu;
		}

		/// <inheritdoc/>
		[Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.")]
		public override bool IsConfirmed()
		{
			// An initiate request always reports itself as confirmed.
			return true;
		}

		/// <inheritdoc/>
		public override string ToString(int level)
		{
			// Prints one asterisk per key byte instead of the key itself. The key and QoS lines
			// are omitted when those fields are null.
			string padding = new string('\t', level);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(padding);
			sb.Append(Type);
			sb.Append(padding);
			sb.AppendLine("{");
			if (DedicatedKey != null)
			{
				sb.Append(padding);
				sb.Append("\tDedicatedKey = ");
				sb.AppendLine(new string('*', DedicatedKey.Length));
			}
			sb.Append(padding);
			sb.Append("\tResponseAllowed = ");
			sb.Append(ResponseAllowed);
			sb.AppendLine();
			if (ProposedQos != null)
			{
				sb.Append(padding);
				sb.Append("\tProposedQos = ");
				sb.Append(ProposedQos);
				sb.AppendLine();
			}
			sb.Append(padding);
			sb.Append("\tProposedDlmsVersionNumber = ");
			sb.Append(ProposedDlmsVersionNumber);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("\tProposedConformance = ");
			sb.Append(ProposedConformance);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("\tClientMaxReceivePduSize = ");
			sb.Append(ClientMaxReceivePduSize);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("}");
			return sb.ToString();
		}

		#endregion
	}
}
