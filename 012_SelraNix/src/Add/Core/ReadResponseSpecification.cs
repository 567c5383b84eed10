/*
 * Represents one read result as exactly one of four alternatives: a data value, an access error
 * code, a block of a segmented result, or a bare block number. The tag is fixed by whichever
 * constructor ran, and every accessor checks it. Encode and Decode write or read the tag byte
 * before the alternative's payload. The list and stream paths mirror each other and must stay in
 * step.
 */
using System.Collections.Generic;

namespace SelraNix
{
	/// <summary>
	/// See IEC 61334-4-41:1996, clause 4.5.1.2 and 4.6.3
	/// </summary>
	public struct ReadResponseSpecification
	{
		#region Public Types (1) 

		/// <summary>
		/// These numbers are the leading byte on the wire. Tag 0 is Data, so a default-initialised
		/// struct reports itself as a Data result.
		/// </summary>
		public enum Tag
		{
			Data = 0,
			DataAccessError = 1,
			DataBlockResult = 2,
			BlockNumber = 3
		}

		#endregion Public Types

		#region Private Fields (5) 

		private readonly Tag _tag;

		private Data _data;
		private DataAccessResult _dataAccessError;
		private DataBlockResult _dataBlockResult;
		private ushort _blockNumber;

		#endregion Private Fields

		#region Constructors (5) 

		/// <summary>
		/// Only the tag is set. A DataAccessError built here reports Success until the setter is
		/// used, and a Data one holds an empty Data.
		/// </summary>
		public ReadResponseSpecification(Tag tag)
		{
			_tag = tag;
			_data = new Data();
			_dataAccessError = DataAccessResult.Success;
			_dataBlockResult = new DataBlockResult();
			_blockNumber = 0;
		}

		public ReadResponseSpecification(Data data)
		{
			_tag = Tag.Data;
			_data = data;
			_dataAccessError = DataAccessResult.Success;
			_dataBlockResult = new DataBlockResult();
			_blockNumber = 0;
		}

		public ReadResponseSpecification(DataAccessResult dataAccessError)
		{
			_tag = Tag.DataAccessError;
			_data = new Data();
			_dataAccessError = dataAccessError;
			_dataBlockResult = new DataBlockResult();
			_blockNumber = 0;
		}

		public ReadResponseSpecification(DataBlockResult dataBlockResult)
		{
			_tag = Tag.DataBlockResult;
			_data = new Data();
			_dataAccessError = DataAccessResult.Success;
			_dataBlockResult = dataBlockResult;
			_blockNumber = 0;
		}

		public ReadResponseSpecification(ushort blockNumber)
		{
			_tag = Tag.BlockNumber;
			_data = new Data();
			_dataAccessError = DataAccessResult.Success;
			_dataBlockResult = new DataBlockResult();
			_blockNumber = blockNumber;
		}

		#endregion Constructors 

		#region Private Methods (1) 

		// Private Methods

		private void CheckTag(Tag tag)
		{
			if (_tag != tag)
				throw (new CosemException("Invalid tag")); 
		}

		#endregion Private Methods 

		#region Public Properties (5) 

		public Tag ATag
		{
			get { return _tag; }
		}

		public Data AData
		{
			// The null-coalescing operator shows Data is a reference type. A default-initialised
			// struct has tag Data with a null _data, so the getter stores and returns a new empty
			// Data rather than returning null.
			get { CheckTag(Tag.Data); return _data ?? (_data = new Data()); }
			set { CheckTag(Tag.Data); _data = value; }
		}

		public DataAccessResult ADataAccessError
		{
			get { CheckTag(Tag.DataAccessError); return _dataAccessError; }
			set { CheckTag(Tag.DataAccessError); _dataAccessError = value; }
		}

		public DataBlockResult ADataBlockResult
		{
			get { CheckTag(Tag.DataBlockResult); return _dataBlockResult; }
			set { CheckTag(Tag.DataBlockResult); _dataBlockResult = value; }
		}

		public ushort BlockNumber
		{
			get { CheckTag(Tag.BlockNumber); return _blockNumber; }
			set { CheckTag(Tag.BlockNumber); _blockNumber = value; }
		}

		#endregion Public Properties

		#region Public Methods (9) 

		// Public Methods 

		public override string ToString()
		{
			return ToString(0);
		}

		public string ToString(int level)
		{
			string indent = new string('\t', level);
			switch (_tag)
			{
				case Tag.Data:
					return this.AData.ToString(level);
				case Tag.DataAccessError:
					// Formats the error code through its enum ToString, which gives the member
					// name or the number when the value is unnamed.
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", indent, this._dataAccessError);
				case Tag.DataBlockResult:
					return this._dataBlockResult.ToString(level);
				case Tag.BlockNumber:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}BlockNumber = {1}", indent, this._blockNumber);
			}

			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}-", indent);
		}

		public void Encode(List<byte> buf)
		{
			Encode(buf, Data.CodeOptions.None);
		}

		public void Encode(List<byte> buf, Data.CodeOptions codeOptions)
		{
			// Writes the tag byte, then the payload. For example, an error result writes byte 1
			// followed by the code as one byte, and a block number writes byte 3 followed by a
			// 16-bit value. Only the Data payload receives codeOptions.
			AxdrHelper.EncodeUInt8((byte)_tag, buf);
			switch (_tag)
			{
				case Tag.Data:
					_data.Encode(buf, codeOptions);
					break;
				case Tag.DataAccessError:
					AxdrHelper.EncodeUInt8((byte)_dataAccessError, buf);
					break;
				case Tag.DataBlockResult:
					_dataBlockResult.Encode(buf);
					break;
				case Tag.BlockNumber:
					AxdrHelper.EncodeUInt16(_blockNumber, buf);
					break;
			}
		}

		public void Encode(System.IO.Stream stream)
		{
			Encode(stream, Data.CodeOptions.None);
		}

		public void Encode(System.IO.Stream stream, Data.CodeOptions codeOptions)
		{
			AxdrHelper.EncodeUInt8((byte)_tag, stream);
			switch (_tag)
			{
				case Tag.Data:
					_data.Encode(stream, codeOptions);
					break;
				case Tag.DataAccessError:
					AxdrHelper.EncodeUInt8((byte)_dataAccessError, stream);
					break;
				case Tag.DataBlockResult:
					_dataBlockResult.Encode(stream);
					break;
				case Tag.BlockNumber:
					AxdrHelper.EncodeUInt16(_blockNumber, stream);
					break;
			}
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static ReadResponseSpecification Decode(ref List<byte>.Enumerator en)
		{
			// Inverts Encode: the first byte selects the alternative and that alternative's
			// decoder reads the rest. A leading byte above 3 throws CosemException after the byte
			// has been consumed.
			switch ((Tag)AxdrHelper.DecodeUInt8(ref en))
			{
				case Tag.Data:
					return new ReadResponseSpecification(Data.Decode(ref en));
				case Tag.DataAccessError:
					return new ReadResponseSpecification(
						(DataAccessResult)AxdrHelper.DecodeUInt8(ref en)
						);
				case Tag.DataBlockResult:
					return new ReadResponseSpecification(DataBlockResult.Decode(ref en));
				case Tag.BlockNumber:
					return new ReadResponseSpecification(AxdrHelper.DecodeUInt16(ref en));
			}

			throw new CosemException("Invalid tag");
		}

		public static ReadResponseSpecification Decode(System.IO.Stream stream)
		{
			switch ((Tag)AxdrHelper.DecodeUInt8(stream))
			{
				case Tag.Data:
					return new ReadResponseSpecification(Data.Decode(stream));
				case Tag.DataAccessError:
					return new ReadResponseSpecification(
						(DataAccessResult)AxdrHelper.DecodeUInt8(stream)
						);
				case Tag.DataBlockResult:
					return new ReadResponseSpecification(DataBlockResult.Decode(stream));
				case Tag.BlockNumber:
					return new ReadResponseSpecification(AxdrHelper.DecodeUInt16(stream));
			}

			throw new CosemException("Invalid tag");
		}

		public bool IsDataBlock()
		{
			// True when the result is part of a block transfer, meaning either a carried block or
			// a block number. Plain data and error results return false.
			return (ATag == Tag.BlockNumber || ATag == Tag.DataBlockResult);
		}

		#endregion Public Methods
	}
}
