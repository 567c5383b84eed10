/*
 * Defines four block-transfer payloads: a bare block number, a read block with raw bytes, a write
 * block header, and a block result with raw bytes. Each struct encodes its fields in declaration
 * order through AxdrHelper and decodes them in the same order, with list and stream overloads that
 * mirror each other. The two structs with raw data prefix the bytes with an encoded length, and
 * decoding reads that length to learn how many single bytes follow. ToString(level) produces
 * tab-indented text so an enclosing specification can nest it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelraNix
{
	/// <remarks>See IEC 61334-4-41:1996</remarks>
	public struct BlockNumberAccess
	{
		#region Public Fields (1) 

		/// <summary>
		/// The only field; it is encoded alone as a 16-bit value with no tag or length.
		/// </summary>
		public ushort BlockNumber;

		#endregion Public Fields 

		#region Constructors (1) 

		public BlockNumberAccess(ushort blockNumber)
		{
			BlockNumber = blockNumber;
		}

		#endregion Constructors 

		#region Public Methods (6) 

		// Public Methods 

		public override string ToString()
		{
			return ToString(0);
		}

		public string ToString(int level)
		{
			string indent = new string('\t', level);
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}BlockNumber = {1}", indent, this.BlockNumber);
		}

		public void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt16(this.BlockNumber, buf);
		}

		public void Encode(System.IO.Stream stream)
		{
			AxdrHelper.EncodeUInt16(this.BlockNumber, stream);
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static BlockNumberAccess Decode(ref List<byte>.Enumerator en)
		{
			ushort blockNumber = AxdrHelper.DecodeUInt16(ref en);

			return new BlockNumberAccess(blockNumber);
		}

		public static BlockNumberAccess Decode(System.IO.Stream stream)
		{
			ushort blockNumber = AxdrHelper.DecodeUInt16(stream);

			return new BlockNumberAccess(blockNumber);
		}

		#endregion Public Methods 
	}

	/// <summary>
	/// Used as a variant of VariableAccessSpecification, which keeps RawData inside an octet-string
	/// Data, and also encodable on its own.
	/// </summary>
	public struct ReadDataBlockAccess
	{
		#region Public Fields (3) 

		public bool LastBlock;
		public ushort BlockNumber;
		public List<byte> RawData;

		#endregion Public Fields 

		#region Constructors (1) 

		public ReadDataBlockAccess(
			bool lastBlock,
			ushort blockNumber,
			List<byte> rawData)
		{
			LastBlock = lastBlock;
			BlockNumber = blockNumber;
			// Stores the caller's list reference, not a copy, so later changes to that list are
			// seen here and in every copy of this struct.
			RawData = rawData;
		}

		#endregion Constructors 

		#region Public Methods (6) 

		public override string ToString()
		{
			return ToString(0);
		}

		/// <summary>
		/// Produces a header line, then a braced body one tab deeper with the byte count and the
		/// bytes in two-digit hex. For example, block 3 marked last with bytes 0x0A and 0xFF at
		/// level 0 gives a header ending in " (last)", then "Data length = 2", then "[ 0A FF ]".
		/// </summary>
		public string ToString(int level)
		{
			string indent = new string('\t', level);
			StringBuilder buf = new StringBuilder();

			buf.Append(indent);
			buf.Append("ReadDataBlockNumber =  ");
			buf.Append(this.BlockNumber);
			if (this.LastBlock)
			{
				buf.Append(" (last)");
			}
			buf.AppendLine();

			buf.Append(indent);
			buf.Append('{');
			buf.AppendLine();

			buf.Append(indent);
			buf.Append("\tData length = ");
			buf.Append(RawData.Count);
			buf.AppendLine();

			buf.Append(indent);
			buf.Append("\t[ ");
			foreach (byte b in this.RawData)
			{
				buf.AppendFormat("{0:X2} ", b);
			}
			buf.Append(']');
			buf.AppendLine();

			buf.Append(indent);
			buf.Append('}');

			return buf.ToString();
		}

		/// <summary>
		/// The field order is fixed: last-block flag, block number, byte count, then each byte
		/// through EncodeUInt8. Decode reads them back in exactly this order, so reordering here
		/// breaks round-tripping.
		/// </summary>
		public void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeBool(this.LastBlock, buf);
			AxdrHelper.EncodeUInt16(this.BlockNumber, buf);
			AxdrHelper.EncodeLength(this.RawData.Count, buf);
			foreach (byte b in this.RawData)
			{
				AxdrHelper.EncodeUInt8(b, buf);
			}
		}

		public void Encode(System.IO.Stream stream)
		{
			AxdrHelper.EncodeBool(this.LastBlock, stream);
			AxdrHelper.EncodeUInt16(this.BlockNumber, stream);
			AxdrHelper.EncodeLength(this.RawData.Count, stream);
			foreach (byte b in this.RawData)
			{
				AxdrHelper.EncodeUInt8(b, stream);
			}
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static ReadDataBlockAccess Decode(ref List<byte>.Enumerator en)
		{
			bool lastBlock = AxdrHelper.DecodeBool(ref en);
			ushort blockNumber = AxdrHelper.DecodeUInt16(ref en);
			// The decoded length drives the loop. A length of 0 yields an empty list rather than
			// null, and each iteration consumes one byte from the enumerator.
			int rawDataLen = AxdrHelper.DecodeLength(ref en);
			List<byte> rawData = new List<byte>();
			for (int i = 0; i < rawDataLen; ++i)
			{
				rawData.Add(AxdrHelper.DecodeUInt8(ref en));
			}

			return new ReadDataBlockAccess(
				lastBlock,
				blockNumber,
				rawData);
		}

		public static ReadDataBlockAccess Decode(System.IO.Stream stream)
		{
			bool lastBlock = AxdrHelper.DecodeBool(stream);
			ushort blockNumber = AxdrHelper.DecodeUInt16(stream);
			int rawDataLen = AxdrHelper.DecodeLength(stream);
			List<byte> rawData = new List<byte>();
			for (int i = 0; i < rawDataLen; ++i)
			{
				rawData.Add(AxdrHelper.DecodeUInt8(stream));
			}

			return new ReadDataBlockAccess(
				lastBlock,
				blockNumber,
				rawData);
		}

		#endregion Public Methods 
	}

	/// <summary>
	/// The header of a write block: it carries only the last-block flag and block number, with no
	/// bytes of its own.
	/// </summary>
	public struct WriteDataBlockAccess
	{
		#region Public Fields (2) 

		public bool LastBlock;
		public ushort BlockNumber;

		#endregion Public Fields 

		#region Constructors (1) 

		public WriteDataBlockAccess(
			bool lastBlock,
			ushort blockNumber)
		{
			LastBlock = lastBlock;
			BlockNumber = blockNumber;
		}

		#endregion Constructors 

		#region Public Methods (6) 

		public override string ToString()
		{
			return ToString(0);
		}

		public string ToString(int level)
		{
			string indent = new string('\t', level);
			// Appends " (Last)" after the number only for the final block; otherwise the suffix is
			// empty.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}WriteDataBlockNumber = {1}{2}", indent, this.BlockNumber, (this.LastBlock ? " (Last)" : string.Empty));
		}

		public void Encode(List<byte> buf)
		{
			// The flag comes before the number, matching the order both Decode overloads read.
			AxdrHelper.EncodeBool(this.LastBlock, buf);
			AxdrHelper.EncodeUInt16(this.BlockNumber, buf);
		}

		public void Encode(System.IO.Stream stream)
		{
			AxdrHelper.EncodeBool(this.LastBlock, stream);
			AxdrHelper.EncodeUInt16(this.BlockNumber, stream);
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static WriteDataBlockAccess Decode(ref List<byte>.Enumerator en)
		{
			bool lastBlock = AxdrHelper.DecodeBool(ref en);
			ushort blockNumber = AxdrHelper.DecodeUInt16(ref en);

			return new WriteDataBlockAccess(
				lastBlock,
				blockNumber);
		}

		public static WriteDataBlockAccess Decode(System.IO.Stream stream)
		{
			bool lastBlock = AxdrHelper.DecodeBool(stream);
			ushort blockNumber = AxdrHelper.DecodeUInt16(stream);

			return new WriteDataBlockAccess(
				lastBlock,
				blockNumber);
		}

		#endregion Public Methods 
	}

	/// <summary>
	/// Same wire layout as ReadDataBlockAccess (flag, block number, length, bytes);
	/// ReadResponseSpecification carries it for one block of a read result.
	/// </summary>
	public struct DataBlockResult
	{
		#region Public Fields (3) 

		public bool IsLastBlock;
		public ushort BlockNumber;
		public List<byte> RawData;

		#endregion Public Fields 

		#region Constructors (1) 

		public DataBlockResult(
			bool isLastBlock,
			ushort blockNumber,
			List<byte> rawData)
		{
			IsLastBlock = isLastBlock;
			BlockNumber = blockNumber;
			// Keeps the given list reference itself, so the caller and every copy of this struct
			// share one list.
			RawData = rawData;
		}

		#endregion Constructors 

		#region Public Methods (6) 

		public override string ToString()
		{
			return ToString(0);
		}

		/// <summary>
		/// Same layout as ReadDataBlockAccess.ToString, but the header is labelled
		/// DataBlockResultNumber.
		/// </summary>
		public string ToString(int level)
		{
			string indent = new string('\t', level);
			StringBuilder buf = new StringBuilder();

			buf.Append(indent);
			buf.Append("DataBlockResultNumber = ");
			buf.Append(this.BlockNumber);
			if (this.IsLastBlock)
			{
				buf.Append(" (last)");
			}
			buf.AppendLine();

			buf.Append(indent);
			buf.Append('{');
			buf.AppendLine();

			buf.Append(indent);
			buf.Append("\tData length = ");
			buf.Append(RawData.Count);
			buf.AppendLine();

			buf.Append(indent);
			buf.Append("\t[ ");
			foreach (byte b in this.RawData)
			{
				buf.AppendFormat("{0:X2} ", b);
			}
			buf.Append(']');
			buf.AppendLine();

			buf.Append(indent);
			buf.Append('}');

			return buf.ToString();
		}

		public void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeBool(this.IsLastBlock, buf);
			AxdrHelper.EncodeUInt16(this.BlockNumber, buf);
			// The count comes before the bytes so the decoder can read exactly that many. For
			// example, 4 bytes of RawData write the flag, the number, EncodeLength(4), then four
			// single bytes.
			AxdrHelper.EncodeLength(this.RawData.Count, buf);
			foreach (byte b in this.RawData)
			{
				AxdrHelper.EncodeUInt8(b, buf);
			}
		}

		public void Encode(System.IO.Stream stream)
		{
			AxdrHelper.EncodeBool(this.IsLastBlock, stream);
			AxdrHelper.EncodeUInt16(this.BlockNumber, stream);
			AxdrHelper.EncodeLength(this.RawData.Count, stream);
			foreach (byte b in this.RawData)
			{
				AxdrHelper.EncodeUInt8(b, stream);
			}
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static DataBlockResult Decode(ref List<byte>.Enumerator en)
		{
			bool isLastBlock = AxdrHelper.DecodeBool(ref en);
			ushort blockNumber = AxdrHelper.DecodeUInt16(ref en);
			int rawDataLen = AxdrHelper.DecodeLength(ref en);
			List<byte> rawData = new List<byte>();
			for (int i = 0; i < rawDataLen; ++i)
			{
				rawData.Add(AxdrHelper.DecodeUInt8(ref en));
			}

			return new DataBlockResult(
				isLastBlock,
				blockNumber,
				rawData);
		}

		public static DataBlockResult Decode(System.IO.Stream stream)
		{
			bool isLastBlock = AxdrHelper.DecodeBool(stream);
			ushort blockNumber = AxdrHelper.DecodeUInt16(stream);
			// Mirrors the enumerator overload, reading from the stream in the same order: flag,
			// number, length, then that many bytes.
			int rawDataLen = AxdrHelper.DecodeLength(stream);
			List<byte> rawData = new List<byte>();
			for (int i = 0; i < rawDataLen; ++i)
			{
				rawData.Add(AxdrHelper.DecodeUInt8(stream));
			}

			return new DataBlockResult(
				isLastBlock,
				blockNumber,
				rawData);
		}

		#endregion Public Methods 
	}
}
