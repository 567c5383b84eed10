/*
 * Holds one of five ways to name a variable in a request, chosen by a Tag whose numeric value is
 * also the first byte on the wire. The tag is fixed at construction. Every variant's payload is
 * flattened into the same private fields, and each variant property rebuilds its value from them
 * once CheckTag confirms the tag matches. Encode writes the tag byte and then hands off to the
 * variant's own encoder, while Decode reads that byte first and calls the matching variant's
 * decoder, so both sides must keep the same tag-to-payload pairing. The list and stream overloads
 * mirror each other step by step.
 */
using System.Collections.Generic;

namespace SelraNix
{
	/// <summary>
	/// See IEC 61334-4-41:1996, clause 4.5.1.1 and 4.6.2
	/// </summary>
	public struct VariableAccessSpecification
	{
		#region Public Types (1) 

		/// <summary>
		/// Encode writes these member values as the leading byte and Decode casts them back, so
		/// changing a number changes the wire format. The values 0, 1 and 3 are not members, so a
		/// decoded 3 ends in the Invalid tag exception.
		/// </summary>
		public enum Tag
		{
			VariableName = 2,
			ParameterizedAccess = 4,
			BlockNumberAccess = 5,
			ReadDataBlockAccess = 6,
			WriteDataBlockAccess = 7
		}

		#endregion Public Types

		#region Private Fields (6) 

		/// <summary>
		/// Readonly, so a value never changes variant; to switch kind, build a new instance with
		/// the matching constructor. The variants share the fields below: VariableName uses only
		/// _variableName, a parameterized access uses the first three, and the block variants use
		/// _blockNumber and _isLastBlock, plus _parameter for reads.
		/// </summary>
		private readonly Tag _tag;

		private short _variableName;
		private byte _selector;
		private Data _parameter;
		private ushort _blockNumber;
		private bool _isLastBlock;

		#endregion Private Fields

		#region Constructors (6) 

		/// <summary>
		/// Sets only the tag and leaves every payload field at its empty default, so the variant
		/// properties return those defaults until they are set.
		/// </summary>
		public VariableAccessSpecification(Tag tag)
		{
			_tag = tag;
			_variableName = 0;
			_selector = 0;
			_parameter = new Data();
			_blockNumber = 0;
			_isLastBlock = false;
		}

		public VariableAccessSpecification(short variableName)
		{
			_tag = Tag.VariableName;
			_variableName = variableName;
			_selector = 0;
			_parameter = new Data();
			_blockNumber = 0;
			_isLastBlock = false;
		}

		public VariableAccessSpecification(ParameterizedAccess pa)
		{
			_tag = Tag.ParameterizedAccess;
			_variableName = pa.VariableName;
			_selector = pa.Selector;
			_parameter = pa.Parameter;
			_blockNumber = 0;
			_isLastBlock = false;
		}

		public VariableAccessSpecification(BlockNumberAccess bna)
		{
			_tag = Tag.BlockNumberAccess;
			_variableName = 0;
			_selector = 0;
			_parameter = new Data();
			_blockNumber = bna.BlockNumber;
			_isLastBlock = false;
		}

		public VariableAccessSpecification(ReadDataBlockAccess rda)
		{
			_tag = Tag.ReadDataBlockAccess;
			_variableName = 0;
			_selector = 0;
			// The read block's raw bytes are kept inside _parameter as an octet string, which
			// AReadDataBlockAccess unpacks again through _parameter.OctetString.
			_parameter = new Data(Data.Tag.OctetString, (object)rda.RawData);
			_blockNumber = rda.BlockNumber;
			_isLastBlock = rda.LastBlock;
		}

		public VariableAccessSpecification(WriteDataBlockAccess wda)
		{
			_tag = Tag.WriteDataBlockAccess;
			_variableName = 0;
			_selector = 0;
			_parameter = new Data(Data.Tag.DontCare);
			_blockNumber = wda.BlockNumber;
			_isLastBlock = wda.LastBlock;
		}

		#endregion Constructors 

		#region Private Methods (1) 

		/// <summary>
		/// Guards every variant accessor: reading or writing a property that does not match the
		/// constructed tag throws CosemException instead of returning another variant's leftover
		/// field values.
		/// </summary>
		private void CheckTag(Tag tag)
		{
			if (_tag != tag)
				throw (new CosemException("Invalid tag"));
		}

		#endregion Private Methods 

		#region Public Properties (6) 

		public Tag ATag
		{
			get { return _tag; }
		}

		public short VariableName
		{
			get { CheckTag(Tag.VariableName); return _variableName; }
			set { CheckTag(Tag.VariableName); _variableName = value; }
		}

		public ParameterizedAccess AParameterizedAccess
		{
			get
			{
				CheckTag(Tag.ParameterizedAccess);
				// Built fresh on each get, so changing the returned value does not touch this
				// struct; assign it back through the setter to store changes.
				return new ParameterizedAccess(_variableName, _selector, _parameter);
			}
			set
			{
				CheckTag(Tag.ParameterizedAccess);
				_variableName = value.VariableName;
				_selector = value.Selector;
				_parameter = value.Parameter;
			}
		}

		public BlockNumberAccess ABlockNumberAccess
		{
			get
			{
				CheckTag(Tag.BlockNumberAccess);
				return new BlockNumberAccess(_blockNumber);
			}
			set
			{
				CheckTag(Tag.BlockNumberAccess);
				_blockNumber = value.BlockNumber;
			}
		}

		public ReadDataBlockAccess AReadDataBlockAccess
		{
			get
			{
				CheckTag(Tag.ReadDataBlockAccess);
				return new ReadDataBlockAccess(
					_isLastBlock,
					_blockNumber,
					_parameter.OctetString
					);
			}
			set
			{
				CheckTag(Tag.ReadDataBlockAccess);
				_isLastBlock = value.LastBlock;
				_blockNumber = value.BlockNumber;
				_parameter = new Data(Data.Tag.OctetString, (object)value.RawData);
			}
		}

		public WriteDataBlockAccess AWriteDataBlockAccess
		{
			get
			{
				CheckTag(Tag.WriteDataBlockAccess);
				return new WriteDataBlockAccess(
					_isLastBlock,
					_blockNumber
					);
			}
			set
			{
				CheckTag(Tag.WriteDataBlockAccess);
				_isLastBlock = value.LastBlock;
				_blockNumber = value.BlockNumber;
			}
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
			// Each known tag defers to its variant's ToString with the same level. A tag outside
			// the enum, such as the 0 of a default-initialised struct, falls through to the
			// indented dash.
			switch (_tag)
			{
				case Tag.VariableName:
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}VariableName = {1}", indent, this._variableName);
				case Tag.ParameterizedAccess:
					return this.AParameterizedAccess.ToString(level);
				case Tag.BlockNumberAccess:
					return this.ABlockNumberAccess.ToString(level);
				case Tag.ReadDataBlockAccess:
					return this.AReadDataBlockAccess.ToString(level);
				case Tag.WriteDataBlockAccess:
					return this.AWriteDataBlockAccess.ToString(level);
			}

			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}-", indent);
		}

		public void Encode(List<byte> buf)
		{
			Encode(buf, Data.CodeOptions.None);
		}

		public void Encode(List<byte> buf, Data.CodeOptions codeOptions)
		{
			// The tag byte always comes first. For example, new
			// VariableAccessSpecification((short)5) writes byte 2 followed by whatever EncodeInt16
			// writes for 5. Only the parameterized variant receives codeOptions. An unknown tag
			// writes just its byte with no payload.
			AxdrHelper.EncodeUInt8((byte)_tag, buf);
			switch (_tag)
			{
				case Tag.VariableName:
					AxdrHelper.EncodeInt16(_variableName, buf);
					break;
				case Tag.ParameterizedAccess:
					AParameterizedAccess.Encode(buf, codeOptions);
					break;
				case Tag.BlockNumberAccess:
					ABlockNumberAccess.Encode(buf);
					break;
				case Tag.ReadDataBlockAccess:
					AReadDataBlockAccess.Encode(buf);
					break;
				case Tag.WriteDataBlockAccess:
					AWriteDataBlockAccess.Encode(buf);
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
				case Tag.VariableName:
					AxdrHelper.EncodeInt16(_variableName, stream);
					break;
				case Tag.ParameterizedAccess:
					AParameterizedAccess.Encode(stream, codeOptions);
					break;
				case Tag.BlockNumberAccess:
					ABlockNumberAccess.Encode(stream);
					break;
				case Tag.ReadDataBlockAccess:
					AReadDataBlockAccess.Encode(stream);
					break;
				case Tag.WriteDataBlockAccess:
					AWriteDataBlockAccess.Encode(stream);
					break;
			}
		}

		/// <remarks><paramref name="en"/> is advanced to the next start point</remarks>
		public static VariableAccessSpecification Decode(ref List<byte>.Enumerator en)
		{
			// The tag byte is consumed before the switch, so when the Invalid tag exception is
			// thrown the enumerator has already moved past it.
			switch ((Tag)AxdrHelper.DecodeUInt8(ref en))
			{
				case Tag.VariableName:
					return new VariableAccessSpecification(AxdrHelper.DecodeInt16(ref en));
				case Tag.ParameterizedAccess:
					return new VariableAccessSpecification(ParameterizedAccess.Decode(ref en));
				case Tag.BlockNumberAccess:
					return new VariableAccessSpecification(BlockNumberAccess.Decode(ref en));
				case Tag.ReadDataBlockAccess:
					return new VariableAccessSpecification(ReadDataBlockAccess.Decode(ref en));
				case Tag.WriteDataBlockAccess:
					return new VariableAccessSpecification(WriteDataBlockAccess.Decode(ref en));
			}

			throw new CosemException("Invalid tag");
		}

		public static VariableAccessSpecification Decode(System.IO.Stream stream)
		{
			switch ((Tag)AxdrHelper.DecodeUInt8(stream))
			{
				case Tag.VariableName:
					return new VariableAccessSpecification(AxdrHelper.DecodeInt16(stream));
				case Tag.ParameterizedAccess:
					return new VariableAccessSpecification(ParameterizedAccess.Decode(stream));
				case Tag.BlockNumberAccess:
					return new VariableAccessSpecification(BlockNumberAccess.Decode(stream));
				case Tag.ReadDataBlockAccess:
					return new VariableAccessSpecification(ReadDataBlockAccess.Decode(stream));
				case Tag.WriteDataBlockAccess:
					return new VariableAccessSpecification(WriteDataBlockAccess.Decode(stream));
			}

			throw new CosemException("Invalid tag");
		}

		/// <summary>
		/// True for tags 5, 6 and 7, the three block-transfer variants; false for a plain or
		/// parameterized variable name.
		/// </summary>
		public bool IsDataBlock()
		{
			return (ATag == Tag.BlockNumberAccess || ATag == Tag.ReadDataBlockAccess || ATag == Tag.WriteDataBlockAccess);
		}

		#endregion Public Methods
	}
}
