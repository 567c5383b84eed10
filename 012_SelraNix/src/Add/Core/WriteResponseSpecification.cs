/*
 * Represents a write outcome as success, an access error code or a block number. The tag is fixed
 * at construction and checked by each accessor. Encode writes the tag byte and then only the
 * payload that tag carries, and Decode reads the byte and rebuilds the matching alternative.
 */
using System.Collections.Generic;

namespace SelraNix
{
	/// <summary>
	/// See IEC 61334-4-41:1996, clause 4.5.1.3
	/// </summary>
	public struct WriteResponseSpecification
	{
		#region Public Types (1) 

		/// <summary>
		/// The values are the leading byte on the wire; Success carries no payload after it.
		/// </summary>
		public enum Tag
		{
			Success = 0,
			DataAccessError = 1,
			BlockNumber = 2
		}

		#endregion Public Types

		#region Private Fields (3) 

		/// <summary>
		/// Readonly, so an instance never changes alternative; the setters can only adjust the
		/// payload of the alternative it already has.
		/// </summary>
		private readonly Tag _tag;
		private DataAccessResult _dataAccessError;
		private ushort _blockNumber;

		#endregion Private Fields

		#region Constructors (3) 

		/// <summary>
		/// Decode uses this for Success, the one alternative with no payload. For other tags the
		/// payload fields stay at Success and 0.
		/// </summary>
		public WriteResponseSpecification(Tag tag)
		{
			_tag = tag;
			_dataAccessError = DataAccessResult.Success;
			_blockNumber = 0;
		}

		public WriteResponseSpecification(DataAccessResult dataAccessError)
		{
			_tag = Tag.DataAccessError;
			_dataAccessError = dataAccessError;
			_blockNumber = 0;
		}

		public WriteResponseSpecification(ushort blockNumber)
		{
			_tag = Tag.BlockNumber;
			_dataAccessError = DataAccessResult.Success;
			_blockNumber = blockNumber;
		}

		#endregion Constructors 

		#region Private Methods (1) 

		private void CheckTag(Tag tag)
		{
			if (_tag != tag)
				throw (new CosemException("Invalid tag"));
		}

		#endregion Private Methods 

		#region Public Properties (3) 

		public Tag ATag
		{
			get { return _tag; }
		}

		public DataAccessResult ADataAccessError
		{
			get { CheckTag(Tag.DataAccessError); return _dataAccessError; }
			set { CheckTag(Tag.DataAccessError); _dataAccessError = value; }
		}

		public ushort BlockNumber
		{
			get { CheckTag(Tag.BlockNumber); return _blockNumber; }
			set { CheckTag(Tag.BlockNumber); _blockNumber = value; }
		}

		#endregion Public Properties 

		#region Public Methods (7) 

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
				case Tag.Success:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}Success", indent);
				case Tag.DataAccessError:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", indent, this._dataAccessError);
				case Tag.BlockNumber:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}BlockNumber = {1}", indent, this._blockNumber);
			}

			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}-", indent);
		}

		public void Encode(List<byte> buf)
		{
			// For example, block number 7 writes tag byte 2 then EncodeUInt16 of 7, an error
			// writes tag byte 1 then the code as one byte, and Success writes only byte 0. There
			// is no codeOptions overload because no alternative carries a Data value.
			AxdrHelper.EncodeUInt8((byte)_tag, buf);
			switch (_tag)
			{
				case Tag.Success:
					break;
				case Tag.DataAccessError:
					AxdrHelper.EncodeUInt8((byte)_dataAccessError, buf);
					break;
				case Tag.BlockNumber:
					AxdrHelper.EncodeUInt16(_blockNumber, buf);
					break;
			}
		}

		public void Encode(System.IO.Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)_tag, stream);
			switch (_tag)
			{
				case Tag.Success:
					break;
				case Tag.DataAccessError:
					AxdrHelper.EncodeUInt8((byte)_dataAccessError, stream);
					break;
				case Tag.BlockNumber:
					AxdrHelper.EncodeUInt16(_blockNumber, stream);
					break;
			}
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static WriteResponseSpecification Decode(ref List<byte>.Enumerator en)
		{
			// A leading byte above 2 throws CosemException, and by then that byte has already been
			// read.
			switch ((Tag)AxdrHelper.DecodeUInt8(ref en))
			{
				case Tag.Success:
					return new WriteResponseSpecification(Tag.Success);
				case Tag.DataAccessError:
					return new WriteResponseSpecification((DataAccessResult)AxdrHelper.DecodeUInt8(ref en));
				case Tag.BlockNumber:
					return new WriteResponseSpecification(AxdrHelper.DecodeUInt16(ref en));
			}

			throw new CosemException("Invalid tag");
		}

		public static WriteResponseSpecification Decode(System.IO.Stream stream)
		{
			switch ((Tag)AxdrHelper.DecodeUInt8(stream))
			{
				case Tag.Success:
					return new WriteResponseSpecification(Tag.Success);
				case Tag.DataAccessError:
					return new WriteResponseSpecification((DataAccessResult)AxdrHelper.DecodeUInt8(stream));
				case Tag.BlockNumber:
					return new WriteResponseSpecification(AxdrHelper.DecodeUInt16(stream));
			}

			throw new CosemException("Invalid tag");
		}

		/// <summary>
		/// Only the block-number alternative belongs to a block transfer.
		/// </summary>
		public bool IsDataBlock()
		{
			return (ATag == Tag.BlockNumber);
		}

		#endregion Public Methods
	}
}
