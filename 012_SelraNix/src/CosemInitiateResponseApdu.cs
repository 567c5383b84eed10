/*
 * Holds the server's answer to an initiate request and converts it to and from A-XDR. Encode
 * writes the type byte, an optional negotiated QoS behind a presence flag, the version byte, the
 * same fixed four-byte marker the request uses, three conformance bytes, the server's maximum
 * receive PDU size and a 16-bit VAA name. InternalDecode starts after the type byte and reads
 * these fields back in the same order into a default-constructed instance. It throws
 * CosemException when the marker does not match. The List and Stream overloads handle the same
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
	/// <summary>
	/// Cosem initiate response acse service primitive (APDU)
	/// </summary>
	[Serializable]
	public class CosemInitiateResponseApdu : CosemApdu
	{
		#region Fields
		/// <summary>
		/// Negotiated QOS
		/// </summary>
		public sbyte? NegotiatedQos;

		/// <summary>
		/// Negotiated dlms protocol version number
		/// </summary>
		public Byte NegotiatedDlmsVersionNumber = 6;

		/// <summary>
		/// Negotiated conformance
		/// </summary>
		public CosemInitiateConformanceFlags NegotiatedConformance;

		/// <summary>
		/// Server max receive pdu size
		/// </summary>
		public UInt16 ServerMaxReceivePduSize;
		
		/// <summary>
		/// VAA name
		/// </summary>
		public UInt16 VaaName;
		#endregion
	
		#region Properties
		/// <inheritdoc/>
		public override ApduType Type
		{
			get
			{
				return ApduType.InitiateResponse;
			}
		}
		#endregion
	
		#region Constructors
	
		/// <summary>
		/// Constructor.
		/// </summary>
		public CosemInitiateResponseApdu()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="negotiatedConformance">Negotiated conformance.</param>
		/// <param name="serverMaxReceivePduSize">Server max receive PDU size.</param>
		/// <param name="vaaName">VAA name.</param>
		public CosemInitiateResponseApdu(CosemInitiateConformanceFlags negotiatedConformance, ushort serverMaxReceivePduSize, ushort vaaName)
		{
			// With this constructor NegotiatedQos stays null and the version keeps its default of
			// 6.
			NegotiatedConformance = negotiatedConformance;
			ServerMaxReceivePduSize = serverMaxReceivePduSize;
			VaaName = vaaName;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="negotiatedQos">Negotiated qos.</param>
		/// <param name="negotiatedDlmsVersionNumber">Negotiated dlms version number.</param>
		/// <param name="negotiatedConformance">Negotiated conformance.</param>
		/// <param name="serverMaxReceivePduSize">Server max receive pdu size.</param>
		/// <param name="vaaName">VAA name.</param>
		public CosemInitiateResponseApdu(sbyte? negotiatedQos, byte negotiatedDlmsVersionNumber, CosemInitiateConformanceFlags negotiatedConformance, ushort serverMaxReceivePduSize, ushort vaaName)
		{
			NegotiatedQos = negotiatedQos;
			NegotiatedDlmsVersionNumber = negotiatedDlmsVersionNumber;
			NegotiatedConformance = negotiatedConformance;
			ServerMaxReceivePduSize = serverMaxReceivePduSize;
			VaaName = vaaName;
		}

		#endregion

		#region Methods
		/// <inheritdoc/>
		public override void Encode(List<Byte> buf)
		{
			// The first octet is the type byte, and the caller must consume it before calling
			// InternalDecode.
			AxdrHelper.EncodeUInt8((byte)Type, buf);
			//
			// Negotiated qos
			//
			AxdrHelper.EncodeBool(NegotiatedQos != null, buf);
			// A null QoS writes only a false flag. A value adds one signed byte after the flag.
			if (NegotiatedQos != null)
			{
				AxdrHelper.EncodeInt8(NegotiatedQos.Value, buf);
			}
			//
			// Version
			//
			AxdrHelper.EncodeUInt8(NegotiatedDlmsVersionNumber, buf);
			//
			// DLMS3 tag 
			//
			AxdrHelper.EncodeUInt32(0x5F1F0400, buf);
			//
			// NegotiatedConformance
			//
			byte[] bConformance = BitConverter.GetBytes((UInt32)NegotiatedConformance);
			// Sends bytes 2, 1, 0 of the host-order array, so the top byte of the conformance
			// value is not sent. On a little-endian host, 0x00181F goes out as 00 18 1F.
			AxdrHelper.EncodeUInt8(bConformance[2], buf);
			AxdrHelper.EncodeUInt8(bConformance[1], buf);
			AxdrHelper.EncodeUInt8(bConformance[0], buf);
			//
			// ServerMaxReceivePduSize
			//
			AxdrHelper.EncodeUInt16(ServerMaxReceivePduSize, buf);
			//
			// VAA name
			//
			AxdrHelper.EncodeUInt16(VaaName, buf);
		}

		/// <inheritdoc/>
		public override void Encode(Stream stream)
		{
			// Stream form of the List overload. A field added to one overload must be added to the
			// other at the same position.
			AxdrHelper.EncodeUInt8((byte)Type, stream);
			//
			// Negotiated qos
			//
			AxdrHelper.EncodeBool(NegotiatedQos != null, stream);
			if (NegotiatedQos != null)
			{
				AxdrHelper.EncodeInt8(NegotiatedQos.Value, stream);
			}
			//
			// Version
			//
			AxdrHelper.EncodeUInt8(NegotiatedDlmsVersionNumber, stream);
			//
			// DLMS3 tag 
			//
			AxdrHelper.EncodeUInt32(0x5F1F0400, stream);
			//
			// NegotiatedConformance
			//
			byte[] bConformance = BitConverter.GetBytes((UInt32)NegotiatedConformance);
			AxdrHelper.EncodeUInt8(bConformance[2], stream);
			AxdrHelper.EncodeUInt8(bConformance[1], stream);
			AxdrHelper.EncodeUInt8(bConformance[0], stream);
			//
			// ServerMaxReceivePduSize
			//
			AxdrHelper.EncodeUInt16(ServerMaxReceivePduSize, stream);
			//
			// VAA name
			//
			AxdrHelper.EncodeUInt16(VaaName, stream);
		}

		/// <summary>
		/// Mirrors Encode from the QoS flag onward. A false flag leaves NegotiatedQos null, and
		/// every later field is always read.
		/// </summary>
		internal static CosemInitiateResponseApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			CosemInitiateResponseApdu apdu = new CosemInitiateResponseApdu();
			//
			// Negotiated qos
			//
			if (AxdrHelper.DecodeBool(ref en))
			{
				apdu.NegotiatedQos = AxdrHelper.DecodeInt8(ref en);
			}
			//
			// Version
			//
			apdu.NegotiatedDlmsVersionNumber = AxdrHelper.DecodeUInt8(ref en);
			//
			// DLMS3 tag
			//
			if (0x5F1F0400 != AxdrHelper.DecodeUInt32(ref en))
			{
				// A wrong marker stops decoding before any conformance byte is read.
				throw new CosemException("Invalid NegotiatedConformance encoding");
			}
			//
			// NegotiatedConformance
			//
			byte[] b = new byte[4];
			// The bytes go back into indexes 2, 1, 0 with index 3 left zero, undoing Encode's
			// order before ToUInt32 rebuilds the flags.
			b[2] = AxdrHelper.DecodeUInt8(ref en);
			b[1] = AxdrHelper.DecodeUInt8(ref en);
			b[0] = AxdrHelper.DecodeUInt8(ref en);
			apdu.NegotiatedConformance = (CosemInitiateConformanceFlags)BitConverter.ToUInt32(b, 0);
			//
			// ServerMaxReceivePduSize
			//
			apdu.ServerMaxReceivePduSize = AxdrHelper.DecodeUInt16(ref en);
			//
			// VAA name
			//
			apdu.VaaName = AxdrHelper.DecodeUInt16(ref en);
			return apdu;
		}

		/// <summary>
		/// Stream twin of the enumerator overload, with the same order and marker check.
		/// </summary>
		internal static CosemInitiateResponseApdu InternalDecode(Stream stream)
		{
			CosemInitiateResponseApdu apdu = new CosemInitiateResponseApdu();
			//
			// Negotiated qos
			//
			if (AxdrHelper.DecodeBool(stream))
			{
				apdu.NegotiatedQos = AxdrHelper.DecodeInt8(stream);
			}
			//
			// Version
			//
			apdu.NegotiatedDlmsVersionNumber = AxdrHelper.DecodeUInt8(stream);
			//
			// DLMS3 tag
			//
			if (0x5F1F0400 != AxdrHelper.DecodeUInt32(stream))
			{
				throw new CosemException("Invalid NegotiatedConformance encoding");
			}
			//
			// NegotiatedConformance
			//
			byte[] b = new byte[4];
			b[2] = AxdrHelper.DecodeUInt8(stream);
			b[1] = AxdrHelper.DecodeUInt8(stream);
			b[0] = AxdrHelper.DecodeUInt8(stream);
			apdu.NegotiatedConformance = (CosemInitiateConformanceFlags)BitConverter.ToUInt32(b, 0);
			//
			// ServerMaxReceivePduSize
			//
			apdu.ServerMaxReceivePduSize = AxdrHelper.DecodeUInt16(stream);
			//
			// VAA name
			//
			apdu.VaaName = AxdrHelper.DecodeUInt16(stream);
			return apdu;
		}

		/// <inheritdoc/>
		public override string ToString(int level)
		{
			// The QoS line is omitted when it is null. Every other field is always printed.
			string padding = new string('\t', level);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(padding);
			sb.Append(Type);
			sb.Append(padding);
			sb.AppendLine("{");
			if (NegotiatedQos != null)
			{
				sb.Append(padding);
				sb.Append("\tNegotiatedQos = ");
				sb.Append(NegotiatedQos);
				sb.AppendLine();
			}
			sb.Append(padding);
			sb.Append("\tNegotiatedDlmsVersionNumber = ");
			sb.Append(NegotiatedDlmsVersionNumber);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("\tNegotiatedConformance = ");
			sb.Append(NegotiatedConformance);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("\tServerMaxReceivePduSize = ");
			sb.Append(ServerMaxReceivePduSize);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("\tVaaName = ");
			sb.Append(VaaName);
			sb.AppendLine();
			sb.Append(padding);
			sb.Append("}");
			return sb.ToString();
		}
		#endregion
	}
}
