/*
 * Holds one tagged data value (a number, string, bit string, date or time, or a nested array or
 * structure) and converts it to and from bytes through AxdrHelper and to text. The tag decides
 * which overlaid storage slot is live. Typed properties check the tag before each access, and
 * constructors and decoders call SetTag first so the right list or zeroed scalar is in place.
 * Encode writes the tag byte, a length where the kind needs one, then the payload, recursing into
 * elements. Decode reads a tag byte, builds a Data for it and fills it through the same checked
 * setters. Each path exists for both List<byte> and Stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// Uses explicit layout, so the scalar fields at offset 4 share eight bytes, the two extra
    /// fields at offset 12 share four, and the two list references at offset 16 share one slot;
    /// writing any one of them changes what the others read. Only the field that matches _tag
    /// carries meaning. That is why every accessor goes through CheckTag, and why SetTag and the
    /// copy constructor zero or copy whole slots rather than single fields.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public class Data : IEquatable<Data>, IFormattable
    {
        /// <summary>
        /// Flags for Encode that choose, per kind, whether Date, Time and DateTime values go out
        /// under their own tag or as an octet string. The 0x07 member combines the three
        /// octet-string flags and the 0x70 member the three native flags. None leaves each kind to
        /// the static EncodeAsOctetString switch on CosemDate, CosemTime or CosemDateTime. When
        /// both flags of one kind are set, the octet-string flag wins because IsEncodeAsOctetString
        /// tests it first.
        /// </summary>
        [Flags]
        public enum CodeOptions
        {
            None = 0x00,
            EncodeDateAsOctetString = 0x01,
            EncodeTimeAsOctetString = 0x02,
            EncodeDateTimeAsOctetString = 0x04, 
            EncodeDatesAndTimesAsOctetString = 0x07,
            EncodeDateAsDate = 0x10,
            EncodeTimeAsTime = 0x20,
            EncodeDateTimeAsDateTime = 0x40,
            EncodeDatesAndTimesAsDateTime = 0x70
        }

        /// <summary>
        /// Kind of value held, and also the first byte Encode writes, except when a date or time is
        /// sent as an octet string. It is assigned only in constructors, so a Data never changes
        /// kind after creation.
        /// </summary>
        [FieldOffset(0)]
        private Tag _tag;

        /// <summary>
        /// Start of the eight-byte scalar slot. Every integer, float, Boolean, Bcd, Enum and UTC
        /// seconds value is a view of these same bytes, so on a little-endian platform _uint8Value
        /// reads the low byte of _int64Value. Boolean, Bcd and Integer use this signed one-byte
        /// view.
        /// </summary>
        [FieldOffset(4)]
        private sbyte _int8Value;

        /// <summary>
        /// Unsigned and Enum use this unsigned view of the first byte. Encode also reads Bcd
        /// through it, which gives the same number because the Bcd setter keeps values in 0..99.
        /// </summary>
        [FieldOffset(4)]
        private byte _uint8Value;

        [FieldOffset(4)]
        private Int16 _int16Value;

        [FieldOffset(4)]
        private UInt16 _uint16Value;

        [FieldOffset(4)]
        private Int32 _int32Value;

        /// <summary>
        /// Holds DoubleLongUnsigned, and also the seconds since 1980-01-01 UTC for UtcDateTime32
        /// and UtcDateTime40.
        /// </summary>
        [FieldOffset(4)]
        private UInt32 _uint32Value;

        [FieldOffset(4)]
        private Int64 _int64Value;

        /// <summary>
        /// Full eight-byte view used by Long64Unsigned and Long40Unsigned. SetTag and the copy
        /// constructor also use it to clear or copy the whole scalar slot in one step, whatever the
        /// kind.
        /// </summary>
        [FieldOffset(4)]
        private UInt64 _uint64Value;

        [FieldOffset(4)]
        private float _float32Value;

        [FieldOffset(4)]
        private double _float64Value;

        /// <summary>
        /// Clock-status byte of UtcDateTime40, stored apart from the four-byte seconds count, so
        /// that kind uses bytes 4..7 and byte 12 together.
        /// </summary>
        [FieldOffset(12)]
        private byte _uint8Adv;

        /// <summary>
        /// Four-byte view over the same extra slot, used only to zero or copy it along with the
        /// scalar slot.
        /// </summary>
        [FieldOffset(12)]
        private uint _uint32Adv;

        /// <summary>
        /// Bytes for OctetString, VisibleString, Utf8String and the encoded Date, Time and DateTime
        /// kinds. For BitString each element is one bit, zero or nonzero. It shares its reference
        /// slot with _arrayOrStruct, so the tag alone tells which list is present.
        /// </summary>
        [FieldOffset(16)]
        private List<byte> _byteArray;

        /// <summary>
        /// Elements of an Array or Structure, each a complete Data with its own tag. Null elements
        /// can only come from a list a caller supplied, and ToString shows them as unassigned.
        /// </summary>
        [FieldOffset(16)]
        private List<Data> _arrayOrStruct;


        /// <summary>
        /// Guards every typed accessor. It throws CosemException with the shared invalid-tag
        /// message when the requested kind differs from _tag, so reading DoubleLong from an
        /// Unsigned value fails instead of returning overlaid bytes.
        /// </summary>
        private void CheckTag(Tag tag)
        {
            if (_tag != tag)
            {
                throw new CosemException(INVALID_TAG_STRING);
            }
        }

        public Tag CosemTag
        {
            get
            {
                return _tag;
            }
        }

        //--------------------------------------
        // if tag  =  Array  -  return array data
        //--------------------------------------
        public List<Data> Array
        {
            // Returns the live element list, not a copy, so adding to it changes this value and
            // what Encode writes. The setter stores the caller's list reference as given.
            get
            {
                CheckTag(Tag.Array);
                return _arrayOrStruct;
            }
            set
            {
                CheckTag(Tag.Array);
                _arrayOrStruct = value;
            }
        }

        //--------------------------------------
        // if tag  = Structure  -  return structure data
        //--------------------------------------
        public List<Data> Structure
        {
            get
            {
                CheckTag(Tag.Structure);
                return _arrayOrStruct;
            }
            set
            {
                CheckTag(Tag.Structure);
                _arrayOrStruct = value;
            }
        }

        //--------------------------------------
        // if tag  =  Boolean  -  return boolean data
        //--------------------------------------
        public bool Boolean
        {
            // The setter writes only 0 or 1, and the getter treats any nonzero byte as true.
            get
            {
                CheckTag(Tag.Boolean);
                return (_int8Value != 0);
            }
            set
            {
                CheckTag(Tag.Boolean);
                _int8Value = (sbyte)(value ? 1 : 0);
            }
        }

        //--------------------------------------
        // if tag  =  BitString  -  return bitstring data
        //--------------------------------------
        public List<byte> BitString
        {
            get
            {
                CheckTag(Tag.BitString);
                return _byteArray;
            }
            set
            {
                CheckTag(Tag.BitString);
                _byteArray = value;
            }
        }

        //--------------------------------------
        // if tag  =  DoubleLong  -  return DoubleLong data
        //--------------------------------------
        public Int32 DoubleLong
        {
            get
            {
                CheckTag(Tag.DoubleLong);
                return _int32Value;
            }
            set
            {
                CheckTag(Tag.DoubleLong);
                _int32Value = value;
            }
        }

        //-----------------------------------------------
        // if tag  = DoubleLongUnsigned  -  return DoubleLongUnsigned data
        //-----------------------------------------------
        public UInt32 DoubleLongUnsigned
        {
            get
            {
                CheckTag(Tag.DoubleLongUnsigned);
                return _uint32Value;
            }
            set
            {
                CheckTag(Tag.DoubleLongUnsigned);
                _uint32Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  OctetString, DateTime, Date or Time  -  return raw bytes
        //--------------------------------------
        public List<byte> OctetString
        {
            // Date, Time and DateTime values can also be read here as their raw encoded bytes. Any
            // other kind goes through CheckTag and throws unless it is an OctetString.
            get
            {
                switch (_tag)
                {
                    case Tag.DateTime:
                    case Tag.Date:
                    case Tag.Time:
                        return _byteArray;
                    default:
                        CheckTag(Tag.OctetString);
                        return _byteArray;
                }
            }
            set
            {
                // Only an OctetString accepts new bytes here, so the bytes of a date kind cannot
                // be replaced through this property.
                CheckTag(Tag.OctetString);
                _byteArray = value;
            }
        }

        //--------------------------------------
        // if tag  =  VisibleString  -  return VisibleString data
        //--------------------------------------
        public String VisibleString
        {
            get
            {
                CheckTag(Tag.VisibleString);
                // Decodes the stored bytes as ASCII. Encoding.ASCII turns any byte above 0x7F into
                // '?', so non-ASCII content read from the wire is not shown as it is.
                return Encoding.ASCII.GetString(_byteArray.ToArray(), 0, _byteArray.Count);
            }
            set
            {
                CheckTag(Tag.VisibleString);
                // Clears and refills the list that SetTag created for this tag. This is why
                // constructors run SetTag before assigning text. Characters outside ASCII are
                // stored as '?' by the ASCII encoder, and a null string makes GetBytes throw.
                _byteArray.Clear();
                _byteArray.AddRange(System.Text.Encoding.ASCII.GetBytes(value));
            }
        }

        //--------------------------------------
        // if tag  =  Utf8String  -  return Utf8String data
        //--------------------------------------
        public String Utf8String
        {
            get
            {
                CheckTag(Tag.Utf8String);
                return Encoding.UTF8.GetString(_byteArray.ToArray(), 0, _byteArray.Count);
            }
            set
            {
                CheckTag(Tag.Utf8String);
                _byteArray.Clear();
                // Same clear-and-refill as VisibleString, but UTF-8 keeps every character, so one
                // character may take two to four bytes, and Encode writes the byte count, not the
                // character count. Example: "é" stores two bytes, C3 A9.
                _byteArray.AddRange(System.Text.Encoding.UTF8.GetBytes(value));
            }
        }

        //--------------------------------------
        // if tag  =  Bcd  -  return Bcd data
        //--------------------------------------
        public sbyte Bcd
        {
            get
            {
                CheckTag(Tag.Bcd);
                return _int8Value;
            }
            set
            {
                // The range test runs before the tag test, and it also applies to values arriving
                // from Decode, where a nibble above 9 would give a number outside 0..99. Example:
                // decoded byte 0xA5 gives 5 + 10*10 = 105 and is rejected here.
                if (value < 0 || value > 99)
                    throw new CosemException("invalid BCD value");

                CheckTag(Tag.Bcd);
                _int8Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Integer  -  return Integer data
        //--------------------------------------
        public sbyte Integer
        {
            get
            {
                CheckTag(Tag.Integer);
                return _int8Value;
            }
            set
            {
                CheckTag(Tag.Integer);
                _int8Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Long  -  return Long data
        //--------------------------------------
        public Int16 Long
        {
            get
            {
                CheckTag(Tag.Long);
                return _int16Value;
            }
            set
            {
                CheckTag(Tag.Long);
                _int16Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Unsigned  -  return Unsigned data
        //--------------------------------------
        public byte Unsigned
        {
            get
            {
                CheckTag(Tag.Unsigned);
                return _uint8Value;
            }
            set
            {
                CheckTag(Tag.Unsigned);
                _uint8Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  LongUnsigned  -  return LongUnsigned data
        //--------------------------------------
        public UInt16 LongUnsigned
        {
            get
            {
                CheckTag(Tag.LongUnsigned);
                return _uint16Value;
            }
            set
            {
                CheckTag(Tag.LongUnsigned);
                _uint16Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Long64  -  return Long64 data
        //--------------------------------------
        public Int64 Long64
        {
            get
            {
                CheckTag(Tag.Long64);
                return _int64Value;
            }
            set
            {
                CheckTag(Tag.Long64);
                _int64Value = value;
            }
        }

        //--------------------------------------
        // if tag  = Long64Unsigned  -  return Long64Unsigned data
        //--------------------------------------
        public UInt64 Long64Unsigned
        {
            get
            {
                CheckTag(Tag.Long64Unsigned);
                return _uint64Value;
            }
            set
            {
                CheckTag(Tag.Long64Unsigned);
                _uint64Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Enum  -  return Enum data
        //--------------------------------------
        public byte Enum
        {
            get
            {
                CheckTag(Tag.Enum);
                return _uint8Value;
            }
            set
            {
                CheckTag(Tag.Enum);
                _uint8Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Float32  -  return Float32 data
        //--------------------------------------
        public Single Float32
        {
            get
            {
                CheckTag(Tag.Float32);
                return _float32Value;
            }
            set
            {
                CheckTag(Tag.Float32);
                _float32Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  Float64  -  return Float64 data
        //--------------------------------------
        public Double Float64
        {
            get
            {
                CheckTag(Tag.Float64);
                return _float64Value;
            }
            set
            {
                CheckTag(Tag.Float64);
                _float64Value = value;
            }
        }

        //--------------------------------------
        // if tag  =  DateTime  -  return CosemDateTime data
        //            if tag  = OctetString compatible with CosemDateTime - return CosemDateTime data 
        //--------------------------------------
        public CosemDateTime DateTime
        {
            get
            {
                // An OctetString whose bytes CosemDateTime.IsCompatible accepts is decoded as a
                // date-time too. This lets a value sent as an octet string (see
                // IsEncodeAsOctetString) be read back as a date-time after decoding. Other kinds
                // reach CheckTag and throw.
                if (_tag == Tag.OctetString && CosemDateTime.IsCompatible(_byteArray))
                {
                    var en = _byteArray.GetEnumerator();
                    return CosemDateTime.Decode(ref en);
                }

                CheckTag(Tag.DateTime);
                // A fresh enumerator is taken on each call, so every read decodes from the first
                // stored byte again. The stored bytes, not a parsed object, are the state.
                var en2 = _byteArray.GetEnumerator();
                return CosemDateTime.Decode(ref en2);
            }
            set
            {
                CheckTag(Tag.DateTime);
                // Clears the bytes and lets the value encode itself into the same list. The list
                // length afterwards is whatever CosemDateTime.Encode writes, replacing what was
                // there before, which at first is the 12 zero bytes from SetTag.
                _byteArray.Clear();
                value.Encode(_byteArray);
            }
        }

        //--------------------------------------
        // if tag  =  Date  -  return CosemDate data
        //            if tag = OctetString compatible with CosemDate - return CosemDate data  
        //--------------------------------------
        public CosemDate Date
        {
            get
            {
                // Same octet-string fallback as DateTime, using CosemDate's compatibility test.
                if (_tag == Tag.OctetString && CosemDate.IsCompatible(_byteArray))
                {
                    var en = _byteArray.GetEnumerator();
                    return CosemDate.Decode(ref en);
                }

                CheckTag(Tag.Date);
                var en2 = _byteArray.GetEnumerator();
                return CosemDate.Decode(ref en2);
            }
            set
            {
                CheckTag(Tag.Date);
                _byteArray.Clear();
                value.Encode(_byteArray);
            }
        }

        //--------------------------------------
        // if tag  =  Time  -  return CosemTime data
        //            if tag  = OctetString compatible with CosemTime - return CosemTime data  
        //--------------------------------------
        public CosemTime Time
        {
            get
            {
                // Same octet-string fallback as DateTime, using CosemTime's compatibility test.
                if (_tag == Tag.OctetString && CosemTime.IsCompatible(_byteArray))
                {
                    var en = _byteArray.GetEnumerator();
                    return CosemTime.Decode(ref en);
                }

                CheckTag(Tag.Time);
                var en2 = _byteArray.GetEnumerator();
                return CosemTime.Decode(ref en2);
            }
            set
            {
                CheckTag(Tag.Time);
                _byteArray.Clear();
                value.Encode(_byteArray);
            }
        }

        //------------------------------------------
        // if tag  = UtcDateTime32  -  return UtcDateTime32 data
        //------------------------------------------
        public DateTime UtcDateTime32
        {
            get
            {
                CheckTag(Tag.UtcDateTime32);
                // Stored as whole seconds after 1980-01-01 00:00 UTC, and the getter adds them
                // back, so a stored 86400 reads as 1980-01-02 00:00 UTC.
                return _utcTimeStart.AddSeconds(_uint32Value);
            }
            set
            {
                CheckTag(Tag.UtcDateTime32);
                // CheckUtcTime limits the value to what a 32-bit count can hold. The cast then
                // drops fractional seconds, so 1980-01-01 00:00:01.9 stores 1. DateTime comparison
                // and subtraction use ticks only, so a Local or Unspecified value is treated as if
                // it were UTC.
                CheckUtcTime(value);
                _uint32Value = (uint)(value - _utcTimeStart).TotalSeconds;
            }
        }

        //------------------------------------------
        // if tag  = UtcDateTime40  -  return UtcDateTime40 data
        //------------------------------------------
        public DateTimeAndClockStatus UtcDateTime40
        {
            get
            {
                CheckTag(Tag.UtcDateTime40);
                // Rebuilds the pair from the shared seconds count and the status byte in
                // _uint8Adv, casting that byte straight to CosemDateTime.Status.
                return new DateTimeAndClockStatus(_utcTimeStart.AddSeconds(_uint32Value), (CosemDateTime.Status)_uint8Adv);
            }
            set
            {
                CheckTag(Tag.UtcDateTime40);
                // Same range check and truncation as UtcDateTime32. The clock status goes into the
                // separate byte at offset 12, so it does not disturb the seconds.
                CheckUtcTime(value.DateTime);
                _uint32Value = (uint)(value.DateTime - _utcTimeStart).TotalSeconds;
                _uint8Adv = (byte)value.ClockStatus;
            }
        }

        //--------------------------------------
        // if tag  = LONG40  -  return Long40 data
        //--------------------------------------
        public Int64 Long40
        {
            get
            {
                CheckTag(Tag.Long40);
                return _int64Value;
            }
            set
            {
                CheckTag(Tag.Long40);
                // Keeps the value within the signed 40-bit range, -549755813888 to 549755813887,
                // so AxdrHelper.EncodeInt40 can write it in five bytes. The value itself sits in
                // the full 64-bit slot.
                if (value < -0x8000000000L || value > 0x7FFFFFFFFFL)
                    throw new CosemException("Invalid Long40 value");
                _int64Value = value;
            }
        }

        //--------------------------------------
        // if tag  = LONG40Unsigned  -  return Long40Unsigned data
        //--------------------------------------
        public ulong Long40Unsigned
        {
            get
            {
                CheckTag(Tag.Long40Unsigned);
                return _uint64Value;
            }
            set
            {
                CheckTag(Tag.Long40Unsigned);
                // The upper bound is 1099511627775, the largest unsigned value that fits in five
                // bytes.
                if (value > 0xFFFFFFFFFFul)
                    throw new CosemException("Invalid Long40Unsigned value");
                _uint64Value = value;
            }
        }

        //-----------------------------------------------------------------------

        public Data()
        {
            // A Data built without arguments is DontCare with no list allocated. It encodes as a
            // single tag byte, and its scalar slot keeps the default zero.
            _tag = Tag.DontCare;
        }

        public Data(Tag tag)
        {
            // SetTag prepares the storage for the kind so the typed setters can be used
            // afterwards. Numeric kinds start at zero, and date kinds start with zeroed byte
            // buffers of fixed length.
            SetTag(tag);
        }

        /// <summary>
        /// Builds a value of the given kind from a loosely typed object by routing it through the
        /// matching checked setter, so tag and range rules apply. Collections are copied into new
        /// lists. Numbers go through Convert, which throws OverflowException when the number
        /// doesn't fit, for example 300 for Unsigned. A tag with no case here, such as NullData or
        /// DontCare, ignores value.
        /// </summary>
        public Data(Tag tag, object value)
        {
            SetTag(tag);

            switch (tag)
            {
                case Tag.Array:
                    // The cast requires value to implement IEnumerable<Data>; anything else throws
                    // InvalidCastException, and null makes the List constructor throw.
                    Array = new List<Data>((IEnumerable<Data>)value);
                    break;

                case Tag.Structure:
                    Structure = new List<Data>((IEnumerable<Data>)value);
                    break;

                case Tag.OctetString:
                    OctetString = new List<byte>((IEnumerable<byte>)value);
                    break;

                case Tag.VisibleString:
                    // A direct cast, so value must be a string or null. Unlike SetFromObject,
                    // ToString is not applied.
                    VisibleString = (string)value;
                    break;

                case Tag.Utf8String: 
                    Utf8String = (string)value; 
                    break;

                case Tag.BitString:  
                    BitString = new List<byte>((IEnumerable<byte>)value); 
                    break;

                case Tag.Boolean:
                    Boolean = Convert.ToBoolean(value);
                    break;

                case Tag.DoubleLong: 
                    DoubleLong = Convert.ToInt32(value);  
                    break;

                case Tag.DoubleLongUnsigned:
                    DoubleLongUnsigned = Convert.ToUInt32(value);
                    break;

                case Tag.Bcd: 
                    // Convert.ToSByte accepts -128..127, and the Bcd setter then narrows that to
                    // 0..99.
                    Bcd = Convert.ToSByte(value);  
                    break;

                case Tag.Integer: 
                    Integer = Convert.ToSByte(value); 
                    break;

                case Tag.Long: 
                    Long = Convert.ToInt16(value); 
                    break;

                case Tag.Unsigned: 
                    Unsigned = Convert.ToByte(value); 
                    break;

                case Tag.LongUnsigned: 
                    LongUnsigned = Convert.ToUInt16(value); 
                    break;

                case Tag.Long64: 
                    Long64 = Convert.ToInt64(value);
                    break;

                case Tag.Long64Unsigned:
                    Long64Unsigned = Convert.ToUInt64(value);
                    break;

                case Tag.Enum: 
                    Enum = Convert.ToByte(value);  
                    break;

                case Tag.Float32:
                    Float32 = Convert.ToSingle(value);
                    break;

                case Tag.Float64:
                    Float64 = Convert.ToDouble(value);
                    break;

                case Tag.DateTime:
                    // A plain cast, so the object must already be of the date type the tag names,
                    // otherwise InvalidCastException is thrown.
                    DateTime = (CosemDateTime)value;
                    break;

                case Tag.Date:
                    Date = (CosemDate)value;
                    break;

                case Tag.Time:
                    Time = (CosemTime)value;
                    break;

                case Tag.UtcDateTime32:
                    UtcDateTime32 = (DateTime)value;
                    break;

                case Tag.UtcDateTime40:
                    UtcDateTime40 = (DateTimeAndClockStatus)value;
                    break;

                case Tag.Long40:
                    Long40 = Convert.ToInt64(value);
                    break;

                case Tag.Long40Unsigned:
                    Long40Unsigned = Convert.ToUInt64(value);
                    break;
            }
        }

        /// <summary>
        /// Deep copy: element Data objects are copied recursively and byte lists are duplicated, so
        /// changing the copy leaves the source as it was. The source must not be null, since its
        /// tag is read first.
        /// </summary>
        public Data(Data data)
        {
            _tag = data._tag;
            switch (_tag)
            {
                case Tag.Array:
                case Tag.Structure:
                    // Each element is copied through this same constructor, so the copy goes down
                    // through every nesting level.
                    _arrayOrStruct = new List<Data>(data._arrayOrStruct.Count);
                    foreach (var item in data._arrayOrStruct)
                    {
                        _arrayOrStruct.Add(new Data(item));
                    }
                    break;
                case Tag.OctetString:
                case Tag.VisibleString:
                case Tag.Utf8String:
                case Tag.BitString:
                case Tag.DateTime:
                case Tag.Date:
                case Tag.Time:
                    _byteArray = new List<byte>(data._byteArray);
                    break;
                default:
                    // All scalar kinds land here. Copying the full eight-byte slot and the
                    // four-byte extra slot covers every width, including the UtcDateTime40 status
                    // byte, without needing a case per kind.
                    _uint64Value = data._uint64Value;
                    _uint32Adv = data._uint32Adv;
                    break;
            }
        }

        /// <summary>
        /// Sets the kind and creates the storage it needs. Lists start empty for the
        /// variable-length kinds, while Date, Time and DateTime get buffers of 5, 4 and 12 zero
        /// bytes, matching GetSizeByTag. Every other tag, known or not, gets a zeroed scalar slot.
        /// </summary>
        private void SetTag(Tag tag)
        {
            _tag = tag;
            switch (_tag)
            {
                case Tag.Array:
                case Tag.Structure:
                    _arrayOrStruct = new List<Data>();
                    break;
                case Tag.OctetString:
                case Tag.VisibleString:
                case Tag.Utf8String:
                case Tag.BitString:
                    _byteArray = new List<byte>();
                    break;
                case Tag.DateTime:
                    _byteArray = new List<byte>(new byte[12]);                   
                    break;
                case Tag.Date:
                    _byteArray = new List<byte>(new byte[5]);
                    break;
                case Tag.Time:
                    _byteArray = new List<byte>(new byte[4]);
                    break;
                default:
                    _uint64Value = 0;
                    _uint32Adv = 0;
                    break;
            }
        }

        /// <summary>
        /// Returns the value widened to a 32-bit unsigned number. Signed kinds are cast, so
        /// negatives wrap: Long -1 gives 4294967295 and Integer -2 gives 4294967294. Boolean gives
        /// 0 or 1. Any other kind, including Long64, floats and strings, returns 0 rather than
        /// throwing.
        /// </summary>
        public uint GetAsInt32()
        {
            switch (_tag)
            {
                default:
                    return 0;
                case Tag.Long:
                    return (uint)_int16Value;
                case Tag.Unsigned:
                case Tag.Enum:
                    return _uint8Value;
                case Tag.Boolean:
                case Tag.Bcd:
                case Tag.Integer:
                    return (uint)_int8Value;
                case Tag.LongUnsigned:
                    return _uint16Value;
                case Tag.DoubleLong:
                    return (uint)_int32Value;
                case Tag.DoubleLongUnsigned:
                    return _uint32Value;
            }
        }

        /// <summary>
        /// Wraps TryGetAsInt64 and drops the success flag, so an unconvertible kind and a real zero
        /// both return 0.
        /// </summary>
        public UInt64 GetAsInt64()
        {
            UInt64 value;
            return TryGetAsInt64(out value) ? value : 0;
        }

        /// <summary>
        /// Reads any integer-like kind as a 64-bit pattern. Signed kinds are sign-extended before
        /// the cast to ulong, so Integer -2 becomes 18446744073709551614, and GetAsFloat casts such
        /// results back to long to recover the sign. NullData and DontCare succeed with 0, while
        /// floats, strings, lists and dates return false with result 0.
        /// </summary>
        public bool TryGetAsInt64(out UInt64 result)
        {                        
            switch (_tag)
            {
                case Tag.NullData:
                case Tag.DontCare:
                    result = 0;                    
                    break;
                case Tag.Boolean:
                case Tag.Bcd:
                case Tag.Integer:
                    result = (ulong)_int8Value;
                    break;
                case Tag.Unsigned:
                case Tag.Enum:
                    result = _uint8Value;
                    break;
                case Tag.Long:
                    result = (ulong)_int16Value;
                    break;
                case Tag.LongUnsigned:
                    result = _uint16Value;
                    break;
                case Tag.DoubleLong:
                    result = (ulong)_int32Value;
                    break;
                case Tag.DoubleLongUnsigned:
                    result = _uint32Value;
                    break;
                case Tag.Long64:
                case Tag.Long40:
                    result = (ulong)_int64Value;
                    break;
                case Tag.Long64Unsigned:
                case Tag.Long40Unsigned:
                    result = _uint64Value;
                    break;
                default:
                    result = 0;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Converts numeric kinds to double, and floats return their own value. For signed kinds
        /// the unsigned pattern from GetAsInt64 is cast back to long first, so Integer -2 gives
        /// -2.0 rather than about 1.8e19. Unsigned kinds, Bcd and Boolean go straight through
        /// ulong, and non-numeric kinds give 0.
        /// </summary>
        public double GetAsFloat()
        {
            switch (_tag)
            {
                case Tag.Float32:
                    return _float32Value;
                case Tag.Float64:
                    return _float64Value;
                case Tag.Integer:
                case Tag.Long:
                case Tag.DoubleLong:
                case Tag.Long64:
                case Tag.Long40:
                    return (long)GetAsInt64();
                default:
                    return GetAsInt64();
            }
        }

        /// <summary>
        /// Boxes the value through its typed getter, so the runtime type follows the kind: sbyte
        /// for Integer, ushort for LongUnsigned, CosemDate for Date, and so on. List kinds return
        /// the live lists, not copies.
        /// </summary>
        public object GetAsObject()
        {
            switch (_tag)
            {
                case Tag.Array:
                    return Array;
                case Tag.Structure:
                    return Structure;
                case Tag.Boolean:
                    return Boolean;
                case Tag.BitString:
                    return BitString;
                case Tag.DoubleLong:
                    return DoubleLong;
                case Tag.DoubleLongUnsigned:
                    return DoubleLongUnsigned;
                case Tag.OctetString:
                    return OctetString;
                case Tag.VisibleString:
                    return VisibleString;
                case Tag.Utf8String:
                    return Utf8String;
                case Tag.Bcd:
                    return Bcd;
                case Tag.Integer:
                    return Integer;
                case Tag.Long:
                    return Long;
                case Tag.Enum:
                    return Enum;
                case Tag.Unsigned:
                    return Unsigned;
                case Tag.LongUnsigned:
                    return LongUnsigned;
                case Tag.Long64:
                    return Long64;
                case Tag.Long64Unsigned:
                    return Long64Unsigned;
                case Tag.Float32:
                    return Float32;
                case Tag.Float64:
                    return Float64;
                case Tag.DateTime:
                    return DateTime;
                case Tag.Date:
                    return Date;
                case Tag.Time:
                    return Time;
                case Tag.UtcDateTime32:
                    return UtcDateTime32;
                case Tag.UtcDateTime40:
                    return UtcDateTime40;
                case Tag.Long40:
                    return Long40;
                case Tag.Long40Unsigned:
                    return Long40Unsigned;

                // NullData and DontCare carry no value and give null, and any tag without a case
                // throws.
                case Tag.NullData:
                case Tag.DontCare:
                    return null;

                default:
                    throw new CosemException(INVALID_TAG_STRING);
            }
        }

        /// <summary>
        /// Stores an Int64 into whatever integer kind this value already has, narrowing with a cast
        /// to the target width. The typed setters then apply their own rules, so Bcd outside 0..99
        /// and Long40 outside 40 bits throw. Long64Unsigned and Long40Unsigned reinterpret the
        /// bits, so -1 becomes 18446744073709551615, which Long40Unsigned then rejects.
        /// </summary>
        public void SetFromInt64(Int64 value)
        {
            switch (_tag)
            {
                case Tag.Enum:
                    Enum = (byte)value;
                    break;
                case Tag.Integer:
                    Integer = (sbyte)value;
                    break;
                case Tag.Boolean:
                    Boolean = (value != 0);
                    break;
                case Tag.Bcd:
                    Bcd = (sbyte)value;
                    break;
                case Tag.Unsigned:
                    Unsigned = (byte)value;
                    break;
                case Tag.Long:
                    Long = (short)value;
                    break;
                case Tag.LongUnsigned:
                    LongUnsigned = (ushort)value;
                    break;
                case Tag.DoubleLong:
                    DoubleLong = (int)value;
                    break;
                case Tag.DoubleLongUnsigned:
                    DoubleLongUnsigned = (uint)value;
                    break;
                case Tag.Long64:
                    Long64 = value;
                    break;
                case Tag.Long64Unsigned:
                    Long64Unsigned = (UInt64)value;
                    break;
                case Tag.Long40:
                    Long40 = value;
                    break;
                case Tag.Long40Unsigned:
                    Long40Unsigned = (UInt64)value;
                    break;
                default:
                    throw new CosemException(String.Format(CultureInfo.InvariantCulture,
                        "Convert Int64 to {0} error.", _tag));
            }
        }

        /// <summary>
        /// Same as the other overload with one extra kind: a BitString is built from the low
        /// valueSize bits of value. Other kinds ignore valueSize.
        /// </summary>
        public void SetFromInt64(Int64 value, int valueSize)
        {
            switch (_tag)
            {
                case Tag.Enum:
                    Enum = (byte)value;
                    break;
                case Tag.Integer:
                    Integer = (sbyte)value;
                    break;
                case Tag.Boolean:
                    Boolean = (value != 0);
                    break;
                case Tag.Bcd:
                    Bcd = (sbyte)value;
                    break;
                case Tag.Unsigned:
                    Unsigned = (byte)value;
                    break;
                case Tag.Long:
                    Long = (short)value;
                    break;
                case Tag.LongUnsigned:
                    LongUnsigned = (ushort)value;
                    break;
                case Tag.DoubleLong:
                    DoubleLong = (int)value;
                    break;
                case Tag.DoubleLongUnsigned:
                    DoubleLongUnsigned = (uint)value;
                    break;
                case Tag.Long64:
                    Long64 = value;
                    break;
                case Tag.Long64Unsigned:
                    Long64Unsigned = (UInt64)value;
                    break;
                case Tag.Long40:
                    Long40 = value;
                    break;
                case Tag.Long40Unsigned:
                    Long40Unsigned = (UInt64)value;
                    break;
                case Tag.BitString:
                    // A 64-bit source can fill at most 64 bits. A size of zero or less gives an
                    // empty bit string because the loop below never runs.
                    if (valueSize > 64)
                    {
                        throw new CosemException(String.Format(
                            CultureInfo.InvariantCulture, "Convert Int64 to {0} error. Length too big", _tag));
                    }

                    // Bits are taken least significant first, so list index 0 holds bit 0 of
                    // value. Example: value 6 (binary 110) with size 4 gives [0,1,1,0]. Encode
                    // then packs index 0 into the top bit, producing the byte 0x60.
                    var bitarray = new List<byte>(valueSize);
                    var tempVal = (UInt64)value;
                    for (var i = 0; i < valueSize; i++)
                    {
                        bitarray.Add((byte)(tempVal & 1));
                        tempVal >>= 1;
                    }
                    // Assigned through the BitString setter, which rechecks the tag and stores
                    // this new list.
                    BitString = bitarray;
                    break;
                default:
                    throw new CosemException(String.Format(CultureInfo.InvariantCulture,
                        "Convert Int64 to {0} error.", _tag));
            }
        }

        /// <summary>
        /// Replaces the value of the current kind from a loosely typed object, using the same
        /// conversions as the two-argument constructor. String kinds differ: they accept any object
        /// through ToString, so an int 5 stores "5". Unknown tags throw.
        /// </summary>
        public void SetFromObject(Object value)
        {
            switch (_tag)
            {
                case Tag.Array:
                    Array = new List<Data>((IEnumerable<Data>)value);
                    break;
                case Tag.Structure:
                    Structure = new List<Data>((IEnumerable<Data>)value);
                    break;
                case Tag.Boolean:
                    Boolean = Convert.ToBoolean(value);
                    break;
                case Tag.BitString:
                    BitString = new List<byte>((IEnumerable<byte>)value);
                    break;
                case Tag.DoubleLong:
                    DoubleLong = Convert.ToInt32(value);
                    break;
                case Tag.DoubleLongUnsigned:
                    DoubleLongUnsigned = Convert.ToUInt32(value);
                    break;
                case Tag.OctetString:
                    OctetString = new List<byte>((IEnumerable<byte>)value);
                    break;
                case Tag.VisibleString:
                    VisibleString = value.ToString();
                    break;
                case Tag.Utf8String:
                    Utf8String = value.ToString();
                    break;
                case Tag.Bcd:
                    Bcd = Convert.ToSByte(value);
                    break;
                case Tag.Integer:
                    Integer = Convert.ToSByte(value);
                    break;
                case Tag.Long:
                    Long = Convert.ToInt16(value);
                    break;
                case Tag.Enum:
                    Enum = Convert.ToByte(value);
                    break;
                case Tag.Unsigned:
                    Unsigned = Convert.ToByte(value);
                    break;
                case Tag.LongUnsigned:
                    LongUnsigned = Convert.ToUInt16(value);
                    break;
                case Tag.Long64:
                    Long64 = Convert.ToInt64(value);
                    break;
                case Tag.Long64Unsigned:
                    Long64Unsigned = Convert.ToUInt64(value);
                    break;
                case Tag.Float32:
                    Float32 = Convert.ToSingle(value);
                    break;
                case Tag.Float64:
                    Float64 = Convert.ToDouble(value);
                    break;
                case Tag.DateTime:
                    DateTime = (CosemDateTime)value;
                    break;
                case Tag.Date:
                    Date = (CosemDate)value;
                    break;
                case Tag.Time:
                    Time = (CosemTime)value;
                    break;
                case Tag.UtcDateTime32:
                    UtcDateTime32 = (DateTime)value;
                    break;
                case Tag.UtcDateTime40:
                    UtcDateTime40 = (DateTimeAndClockStatus)value;
                    break;
                case Tag.Long40:
                    Long40 = Convert.ToInt64(value);
                    break;
                case Tag.Long40Unsigned:
                    Long40Unsigned = Convert.ToUInt64(value);
                    break;
                // NullData and DontCare accept any value and ignore it.
                case Tag.NullData:
                case Tag.DontCare:
                    break;
                default:
                    throw new CosemException(INVALID_TAG_STRING);
            }
        }

        //---------------------

        private void DecodeBytes(ref List<byte>.Enumerator en, int length)
        {
            // Clears first, so decoding never appends to bytes left from SetTag, then pulls
            // exactly length bytes one at a time through AxdrHelper.
            _byteArray.Clear();
            for (int i = 0; i < length; i++)
            {
                _byteArray.Add(AxdrHelper.DecodeUInt8(ref en));
            }
        }

        /// <summary>
        /// Stream version: reads the whole run with AxdrHelper.NextBytes in one call, after the
        /// same clearing.
        /// </summary>
        private void DecodeBytes(Stream stream, int length)
        {
            _byteArray.Clear();
            _byteArray.AddRange(AxdrHelper.NextBytes(stream, length));
        }

        /// <summary>
        /// Turns running out of stack during recursive decoding into a CosemException. Input with
        /// deeply nested arrays or structures then fails as a decode error instead of ending the
        /// process with a stack overflow. It runs once per nesting level, before that level's
        /// elements are read.
        /// </summary>
        private static void EnsureDecodeStack()
        {
            try
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
            }
            catch (InsufficientExecutionStackException)
            {
                throw new CosemException("Decode error: nesting too deep");
            }
        }

        /// <summary>
        /// Reads length complete elements, each starting with its own tag byte, by calling the
        /// static Decode recursively. A nested array therefore recurses once per level, which is
        /// what EnsureDecodeStack guards.
        /// </summary>
        private void DecodeArrayOrStruct(ref List<byte>.Enumerator en, int length)
        {
            EnsureDecodeStack();
            _arrayOrStruct.Clear();
            for (int i = 0; i < length; i++)
            {
                _arrayOrStruct.Add(Decode(ref en));
            }
        }

        private void DecodeArrayOrStruct(Stream stream, int length)
        {
            EnsureDecodeStack();
            _arrayOrStruct.Clear();
            for (int i = 0; i < length; i++)
            {
                _arrayOrStruct.Add(Decode(stream));
            }
        }

        /// <summary>
        /// Renders the bytes either as ASCII text or as uppercase hex pairs, each followed by a
        /// space: [0x01, 0xAB] gives "01 AB ".
        /// </summary>
        private string BytesAsString(bool isString)
        {
            var bytes = new StringBuilder();
            if (isString)
            {
                return Encoding.ASCII.GetString(_byteArray.ToArray(), 0, _byteArray.Count);
            }

            foreach (var @byte in _byteArray)
            {
                bytes.AppendFormat("{0:X2} ", @byte);
            }

            return bytes.ToString();
        }

        /// <summary>
        /// Writes one character per stored bit, '1' for any nonzero element, with a space before
        /// every group of eight after the first. Ten bits 1,0,1,1,0,0,0,0,1,1 give "10110000 11".
        /// </summary>
        private string BitsAsString()
        {                       
            var bytes = new StringBuilder();
            uint count = 0;
            foreach (var @byte in _byteArray)
            {
                if (count != 0 && count % 8 == 0) bytes.Append(' ');
                bytes.Append(@byte == 0 ? '0' : '1');
                count++;
            }

            return bytes.ToString();
        }

        /// <summary>
        /// Renders each element one level deeper by calling its ToString(level + 1, culture).
        /// ItemsSeparator goes between elements but not after the last, and LineSeparator follows
        /// every one. A null element is written as "unassigned", indented one step past the current
        /// level.
        /// </summary>
        private string ArrayOrStructAsString(int level, DataCulture culture)
        {
            var levelString = MakeLevelString(level, culture);
            var strBuilder = new StringBuilder();
            try
            {
                for (int i = 0; i < _arrayOrStruct.Count; i++)
                {
                    if (_arrayOrStruct[i] == null)
                    {
                        strBuilder.Append(levelString);
                        strBuilder.Append(culture.LevelShiftString);
                        strBuilder.Append("unassigned");
                    }
                    else
                    {
                        strBuilder.Append(_arrayOrStruct[i].ToString(level + 1, culture));
                    }

                    if (i + 1 < _arrayOrStruct.Count)
                    {
                        strBuilder.Append(culture.ItemsSeparator);
                    }

                    strBuilder.Append(culture.LineSeparator);
                }
            }
            catch (OutOfMemoryException)
            {
                // If the text grows too large to build, a truncated version is kept instead of
                // failing. Beyond MAX_STRING_LENGTH the text is cut to 524285 characters plus
                // "...", exactly 524288 in all; otherwise the part built so far is halved, so 1000
                // characters become 500 plus "...".
                if (strBuilder.Length > MAX_STRING_LENGTH)
                {
                    strBuilder.Length = MAX_STRING_LENGTH - 3;
                    strBuilder.Append("...");
                }
                else
                {
                    strBuilder.Length /= 2;
                    strBuilder.Append("...");
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Builds the indentation by repeating culture.LevelShiftString level times; a level of
        /// zero or less gives an empty prefix.
        /// </summary>
        private string MakeLevelString(int level, DataCulture culture)
        {
            if (level <= 0)
            {
                return String.Empty;
            }

            var sa = new string[level];
            for (int i = 0; i < level; i++)
            {
                sa[i] = culture.LevelShiftString;
            }

            return String.Concat(sa);
        }

        /// <summary>
        /// Decides whether a date or time kind is written as an octet string. An explicit
        /// octet-string flag wins; otherwise the matching native flag forces the kind's own tag;
        /// with neither flag, the static EncodeAsOctetString setting of the date class decides.
        /// Example: a Date with EncodeDatesAndTimesAsDateTime encodes as Date even when
        /// CosemDate.EncodeAsOctetString is true. Every other kind keeps its own tag.
        /// </summary>
        private static bool IsEncodeAsOctetString(Tag tag, CodeOptions codeOptions)
        {
            switch (tag)
            {
                case Tag.Date:
                    return codeOptions.HasFlag(CodeOptions.EncodeDateAsOctetString) ||
                        (!codeOptions.HasFlag(CodeOptions.EncodeDateAsDate) && CosemDate.EncodeAsOctetString);
                case Tag.Time:
                    return codeOptions.HasFlag(CodeOptions.EncodeTimeAsOctetString) ||
                        (!codeOptions.HasFlag(CodeOptions.EncodeTimeAsTime) && CosemTime.EncodeAsOctetString);
                case Tag.DateTime:
                    return codeOptions.HasFlag(CodeOptions.EncodeDateTimeAsOctetString) ||
                        (!codeOptions.HasFlag(CodeOptions.EncodeDateTimeAsDateTime) && CosemDateTime.EncodeAsOctetString);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Appends the encoding with default options, so date kinds follow the static switches on
        /// their classes.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            Encode(buf, default(CodeOptions));
        }

        public void Encode(List<byte> buf, CodeOptions codeOptions)
        {
            // The octet-string form is the octet-string tag plus the byte count, followed by the
            // same raw bytes that the date case below writes for the native form. A Date holding 5
            // bytes thus goes out as 09 05 and the five bytes. The count is written here because
            // the native date forms carry no length.
            if (IsEncodeAsOctetString(_tag, codeOptions))
            {
                buf.Add((byte)Tag.OctetString);
                AxdrHelper.EncodeLength(_byteArray.Count, buf);
            }
            else
            {
                buf.Add((byte)_tag);
            }

            switch (_tag)
            {

                case Tag.Boolean:
                // Boolean goes out as its stored 0 or 1 byte.
                case Tag.Integer:
                    AxdrHelper.EncodeInt8(_int8Value, buf);
                    break;

                case Tag.Unsigned:
                case Tag.Enum:
                    AxdrHelper.EncodeUInt8(_uint8Value, buf);
                    break;

                case Tag.Bcd:
                    // Packs 0..99 into two decimal digits with the tens in the high nibble: 42
                    // becomes 0x42 and 7 becomes 0x07. Decode reverses this.
                    AxdrHelper.EncodeInt8((sbyte)(((byte)(_uint8Value % 10)) | (((byte)(_uint8Value / 10)) << 4)), buf);
                    break;

                case Tag.Long:
                    AxdrHelper.EncodeInt16(_int16Value, buf);
                    break;

                case Tag.LongUnsigned:
                    AxdrHelper.EncodeUInt16(_uint16Value, buf);
                    break;

                case Tag.DoubleLong:
                    AxdrHelper.EncodeInt32(_int32Value, buf);
                    break;

                case Tag.DoubleLongUnsigned:
                    AxdrHelper.EncodeUInt32(_uint32Value, buf);
                    break;


                case Tag.Float32:
                    AxdrHelper.EncodeFloat32(_float32Value, buf);
                    break;

                case Tag.Long64:
                    AxdrHelper.EncodeInt64(_int64Value, buf);
                    break;

                case Tag.Long64Unsigned:
                    AxdrHelper.EncodeUInt64(_uint64Value, buf);
                    break;

                case Tag.Float64:
                    AxdrHelper.EncodeFloat64(_float64Value, buf);
                    break;

                case Tag.Array:
                case Tag.Structure:
                    // Writes the element count, then each element in full with its own tag. The
                    // same options are passed down, so nested dates follow the same choice.
                    AxdrHelper.EncodeLength(_arrayOrStruct.Count, buf);
                    foreach (var arrayItem in _arrayOrStruct)
                    {
                        arrayItem.Encode(buf, codeOptions);
                    }
                    break;

                case Tag.BitString:
                    {
                        // The length counts bits, not bytes. Bits are packed from the most
                        // significant bit down, and a final partial byte is padded with zero bits:
                        // ten bits 1,0,1,1,0,0,0,0,1,1 produce length 10, then the bytes 0xB0 and
                        // 0xC0.
                        AxdrHelper.EncodeLength(_byteArray.Count, buf);
                        var bitCounter = 0;
                        byte currentByte = 0;
                        foreach (var value in _byteArray)
                        {
                            if (value != 0) currentByte |= (byte)(1 << (7 - bitCounter));
                            bitCounter++;
                            if (bitCounter != 8) continue;
                            AxdrHelper.EncodeUInt8(currentByte, buf);
                            bitCounter = 0;
                            currentByte = 0;
                        }

                        if (bitCounter != 0)
                        {
                            AxdrHelper.EncodeUInt8(currentByte, buf);
                        }

                    }
                    break;

                case Tag.OctetString:
                case Tag.VisibleString:
                case Tag.Utf8String:
                    AxdrHelper.EncodeLength(_byteArray.Count, buf);
                    foreach (var value in _byteArray)
                    {
                        AxdrHelper.EncodeUInt8(value, buf);
                    }
                    break;

                case Tag.DateTime:
                case Tag.Date:
                case Tag.Time:
                    // The native date forms have a fixed size and carry no length. In the
                    // octet-string form the length was already written above.
                    foreach (var value in _byteArray)
                    {
                        AxdrHelper.EncodeUInt8(value, buf);
                    }
                    break;

                case Tag.UtcDateTime32:
                    // Only the four-byte seconds count is written here; UtcDateTime40 adds its
                    // status byte after it, five bytes in all.
                    AxdrHelper.EncodeUInt32(_uint32Value, buf);
                    break;

                case Tag.UtcDateTime40:
                    AxdrHelper.EncodeUInt32(_uint32Value, buf);
                    AxdrHelper.EncodeUInt8(_uint8Adv, buf);
                    break;

                case Tag.Long40:
                    // Five-byte forms; the setters' range checks keep the value within what five
                    // bytes can hold.
                    AxdrHelper.EncodeInt40(_int64Value, buf);
                    break;

                case Tag.Long40Unsigned:
                    AxdrHelper.EncodeUInt40(_uint64Value, buf);
                    break;

                case Tag.NullData:
                // NullData and DontCare consist of the tag byte alone.
                case Tag.DontCare:
                    break;

                default:
                    throw new CosemException("Encode error: Invalid Tag");
            }
        }

        public void Encode(Stream stream)
        {
            Encode(stream, default(CodeOptions));
        }

        /// <summary>
        /// Stream version of the List&lt;byte&gt; encoder. Each case must match the list version
        /// byte for byte, because both Decode versions expect the same layout.
        /// </summary>
        public void Encode(Stream stream, CodeOptions codeOptions)
        {
            if (IsEncodeAsOctetString(_tag, codeOptions))
            {
                stream.WriteByte((byte)Tag.OctetString);
                AxdrHelper.EncodeLength(_byteArray.Count, stream);
            }
            else
            {
                stream.WriteByte((byte)_tag);
            }

            switch (_tag)
            {

                case Tag.Boolean:
                case Tag.Integer:
                    AxdrHelper.EncodeInt8(_int8Value, stream);
                    break;

                case Tag.Unsigned:
                case Tag.Enum:
                    AxdrHelper.EncodeUInt8(_uint8Value, stream);
                    break;

                case Tag.Bcd:
                    AxdrHelper.EncodeInt8((sbyte)(((byte)(_uint8Value % 10)) | (((byte)(_uint8Value / 10)) << 4)), stream);
                    break;

                case Tag.Long:
                    AxdrHelper.EncodeInt16(_int16Value, stream);
                    break;

                case Tag.LongUnsigned:
                    AxdrHelper.EncodeUInt16(_uint16Value, stream);
                    break;

                case Tag.DoubleLong:
                    AxdrHelper.EncodeInt32(_int32Value, stream);
                    break;

                case Tag.DoubleLongUnsigned:
                    AxdrHelper.EncodeUInt32(_uint32Value, stream);
                    break;


                case Tag.Float32:
                    AxdrHelper.EncodeFloat32(_float32Value, stream);
                    break;

                case Tag.Long64:
                    AxdrHelper.EncodeInt64(_int64Value, stream);
                    break;

                case Tag.Long64Unsigned:
                    AxdrHelper.EncodeUInt64(_uint64Value, stream);
                    break;

                case Tag.Float64:
                    AxdrHelper.EncodeFloat64(_float64Value, stream);
                    break;

                case Tag.Array:
                case Tag.Structure:
                    AxdrHelper.EncodeLength(_arrayOrStruct.Count, stream);
                    foreach (var arrayItem in _arrayOrStruct)
                    {
                        arrayItem.Encode(stream, codeOptions);
                    }
                    break;

                case Tag.BitString:
                    {
                        AxdrHelper.EncodeLength(_byteArray.Count, stream);
                        var bitCounter = 0;
                        byte currentByte = 0;
                        foreach (var value in _byteArray)
                        {
                            if (value != 0) currentByte |= (byte)(1 << (7 - bitCounter));
                            bitCounter++;
                            if (bitCounter != 8) continue;
                            AxdrHelper.EncodeUInt8(currentByte, stream);
                            bitCounter = 0;
                            currentByte = 0;
                        }

                        if (bitCounter != 0)
                        {
                            AxdrHelper.EncodeUInt8(currentByte, stream);
                        }

                    }
                    break;

                case Tag.OctetString:
                case Tag.VisibleString:
                case Tag.Utf8String:
                    AxdrHelper.EncodeLength(_byteArray.Count, stream);
                    foreach (var value in _byteArray)
                    {
                        AxdrHelper.EncodeUInt8(value, stream);
                    }
                    break;

                case Tag.DateTime:
                case Tag.Date:
                case Tag.Time:
                    foreach (var value in _byteArray)
                    {
                        AxdrHelper.EncodeUInt8(value, stream);
                    }
                    break;

                case Tag.UtcDateTime32:
                    AxdrHelper.EncodeUInt32(_uint32Value, stream);
                    break;

                case Tag.UtcDateTime40:
                    AxdrHelper.EncodeUInt32(_uint32Value, stream);
                    AxdrHelper.EncodeUInt8(_uint8Adv, stream);
                    break;

                case Tag.Long40:
                    AxdrHelper.EncodeInt40(_int64Value, stream);
                    break;

                case Tag.Long40Unsigned:
                    AxdrHelper.EncodeUInt40(_uint64Value, stream);
                    break;

                case Tag.NullData:
                case Tag.DontCare:
                    break;

                default:
                    throw new CosemException("Encode error: Invalid Tag");
            }
        }

        public byte[] Encode()
        {
            return Encode(default(CodeOptions));
        }

        /// <summary>
        /// Encodes into a fresh list and returns its bytes; the hex forms of ToString(string) are
        /// built on this.
        /// </summary>
        public byte[] Encode(CodeOptions codeOptions)
        {
            var buf = new List<byte>();
            Encode(buf, codeOptions);
            return buf.ToArray();
        }

        //-------------------------- static functions -----------
        public static Data Decode(ref List<byte>.Enumerator en)
        {
            // Reads the tag byte and hands off to the tag-specific decoder. The enumerator is
            // passed by ref because List<T>.Enumerator is a struct: a copy would not advance the
            // caller's position, and each nested element must continue where the previous one
            // stopped.
            return Decode((Tag)AxdrHelper.DecodeUInt8(ref en), ref en);
        }

        public static Data Decode(Tag tag, ref List<byte>.Enumerator en)
        {
            // Creating the Data through SetTag first gives the setters below their storage, and
            // lets DecodeBytes and DecodeArrayOrStruct clear lists that already exist. An unknown
            // tag still passes SetTag and is rejected by the default case.
            var data = new Data(tag);
            switch (data._tag)
            {
                case Tag.Enum:
                    data.Enum = AxdrHelper.DecodeUInt8(ref en);
                    break;

                case Tag.Boolean:
                    // Any nonzero byte decodes as true and is stored back as 1.
                    data.Boolean = AxdrHelper.DecodeInt8(ref en) != 0;
                    break;

                case Tag.Bcd:
                    {
                        var value = AxdrHelper.DecodeInt8(ref en);
                        // Splits the byte into nibbles and rebuilds the number: 0x42 gives 2 +
                        // 4*10 = 42. Nibbles above 9 give a result outside 0..99, which the Bcd
                        // setter rejects with a CosemException.
                        data.Bcd = (sbyte)((value & 0x0F) + ((value >> 4) & 0x0F) * 10);
                        break;
                    }

                case Tag.Integer:
                    data.Integer = AxdrHelper.DecodeInt8(ref en);
                       break;

                case Tag.Unsigned:
                    data.Unsigned = AxdrHelper.DecodeUInt8(ref en);
                    break;

                case Tag.Long:
                    data.Long = AxdrHelper.DecodeInt16(ref en);
                    break;

                case Tag.LongUnsigned:
                    data.LongUnsigned = AxdrHelper.DecodeUInt16(ref en);
                    break;

                case Tag.DoubleLong:
                    data.DoubleLong = AxdrHelper.DecodeInt32(ref en);
                    break;

                case Tag.DoubleLongUnsigned:
                    data.DoubleLongUnsigned = AxdrHelper.DecodeUInt32(ref en);
                    break;


                case Tag.Long64:
                    data.Long64 = AxdrHelper.DecodeInt64(ref en);
                    break;

                case Tag.Long64Unsigned:
                    data.Long64Unsigned = AxdrHelper.DecodeUInt64(ref en);
                    break;

                case Tag.Float32:
                    data.Float32 = AxdrHelper.DecodeFloat32(ref en);
                    break;

                case Tag.Float64:
                    data.Float64 = AxdrHelper.DecodeFloat64(ref en);
                    break;

                case Tag.Array:
                case Tag.Structure:
                    // The element count is read first, then DecodeArrayOrStruct reads that many
                    // tagged elements; a count of zero gives an empty list.
                    data.DecodeArrayOrStruct(ref en, AxdrHelper.DecodeLength(ref en));
                    break;

                case Tag.BitString:
                    data.BitString.Clear();
                    // The length is a bit count. A new byte is read at every eighth bit, and bits
                    // are taken from the most significant end, mirroring Encode. Bits past the
                    // length are never extracted, so padding is dropped. Example: length 10 over
                    // 0xB0 0xC0 gives 1,0,1,1,0,0,0,0,1,1.
                    var dataBitLength = AxdrHelper.DecodeLength(ref en);
                    var i = 0;
                    byte currentByte = 0;
                    while (i < dataBitLength)
                    {
                        if (i % 8 == 0)
                        {
                            currentByte = AxdrHelper.DecodeUInt8(ref en);
                        }
                        data.BitString.Add((byte)((currentByte >> (7 - (i % 8))) & 1));
                        i++;
                    }
                    break;

                case Tag.OctetString:
                    // Octet, visible and UTF-8 strings share one raw-byte reader; text decoding
                    // happens only when a string getter is called.
                    data.DecodeBytes(ref en, AxdrHelper.DecodeLength(ref en));
                    break;

                case Tag.VisibleString:
                case Tag.Utf8String:
                    data.DecodeBytes(ref en, AxdrHelper.DecodeLength(ref en));
                    break;

                case Tag.DateTime:
                    // The date classes read their own bytes from the enumerator, and the setter
                    // re-encodes them into this value's list.
                    data.DateTime = CosemDateTime.Decode(ref en);
                    break;

                case Tag.Date:
                    data.Date = CosemDate.Decode(ref en);
                    break;

                case Tag.Time:
                    data.Time = CosemTime.Decode(ref en);
                    break;

                case Tag.UtcDateTime32:
                    // The largest 32-bit count maps exactly to _utcTimeEnd, so any decoded count
                    // passes the setter's range check.
                    data.UtcDateTime32 = _utcTimeStart.AddSeconds(AxdrHelper.DecodeUInt32(ref en));
                    break;

                case Tag.UtcDateTime40:
                    data.UtcDateTime40 = new DateTimeAndClockStatus(_utcTimeStart.AddSeconds(AxdrHelper.DecodeUInt32(ref en)),
                        (CosemDateTime.Status)AxdrHelper.DecodeUInt8(ref en));
                    break;

                case Tag.Long40:
                    data.Long40 = AxdrHelper.DecodeInt40(ref en);
                    break;

                case Tag.Long40Unsigned:
                    data.Long40Unsigned = AxdrHelper.DecodeUInt40(ref en);
                    break;

                case Tag.NullData:
                case Tag.DontCare:
                    break;

                default:
                    // A tag value outside the known kinds makes decoding fail here.
                    throw new CosemException("Decode error: Invalid Tag");
            }

            return data;
        }


        public static Data Decode(Stream stream)
        {
            return Decode((Tag)AxdrHelper.DecodeUInt8(stream), stream);
        }

        /// <summary>
        /// Same case-by-case handling as the enumerator version, reading from a stream; the two
        /// must be kept in step.
        /// </summary>
        public static Data Decode(Tag tag, Stream stream)
        {
            var data = new Data(tag);
            switch (data._tag)
            {
                case Tag.Enum:
                    data.Enum = AxdrHelper.DecodeUInt8(stream);
                    break;

                case Tag.Boolean:
                    data.Boolean = AxdrHelper.DecodeInt8(stream) != 0;
                    break;

                case Tag.Bcd:
                    {
                        var value = AxdrHelper.DecodeInt8(stream);
                        data.Bcd = (sbyte)((value & 0x0F) + ((value >> 4) & 0x0F) * 10);
                        break;
                    }

                case Tag.Integer:
                    data.Integer = AxdrHelper.DecodeInt8(stream);
                    break;

                case Tag.Unsigned:
                    data.Unsigned = AxdrHelper.DecodeUInt8(stream);
                    break;

                case Tag.Long:
                    data.Long = AxdrHelper.DecodeInt16(stream);
                    break;

                case Tag.LongUnsigned:
                    data.LongUnsigned = AxdrHelper.DecodeUInt16(stream);
                    break;

                case Tag.DoubleLong:
                    data.DoubleLong = AxdrHelper.DecodeInt32(stream);
                    break;

                case Tag.DoubleLongUnsigned:
                    data.DoubleLongUnsigned = AxdrHelper.DecodeUInt32(stream);
                    break;


                case Tag.Long64:
                    data.Long64 = AxdrHelper.DecodeInt64(stream);
                    break;

                case Tag.Long64Unsigned:
                    data.Long64Unsigned = AxdrHelper.DecodeUInt64(stream);
                    break;

                case Tag.Float32:
                    data.Float32 = AxdrHelper.DecodeFloat32(stream);
                    break;

                case Tag.Float64:
                    data.Float64 = AxdrHelper.DecodeFloat64(stream);
                    break;

                case Tag.Array:
                case Tag.Structure:
                    data.DecodeArrayOrStruct(stream, AxdrHelper.DecodeLength(stream));
                    break;

                case Tag.BitString:
                    data.BitString.Clear();
                    var dataBitLength = AxdrHelper.DecodeLength(stream);
                    var i = 0;
                    byte currentByte = 0;
                    while (i < dataBitLength)
                    {
                        if (i % 8 == 0)
                        {
                            currentByte = AxdrHelper.DecodeUInt8(stream);
                        }
                        data.BitString.Add((byte)((currentByte >> (7 - (i % 8))) & 1));
                        i++;
                    }
                    break;

                case Tag.OctetString:
                    data.DecodeBytes(stream, AxdrHelper.DecodeLength(stream));
                    break;

                case Tag.VisibleString:
                case Tag.Utf8String:
                    data.DecodeBytes(stream, AxdrHelper.DecodeLength(stream));
                    break;

                case Tag.DateTime:
                    data.DateTime = CosemDateTime.Decode(stream);
                    break;

                case Tag.Date:
                    data.Date = CosemDate.Decode(stream);
                    break;

                case Tag.Time:
                    data.Time = CosemTime.Decode(stream);
                    break;

                case Tag.UtcDateTime32:
                    data.UtcDateTime32 = _utcTimeStart.AddSeconds(AxdrHelper.DecodeUInt32(stream));
                    break;

                case Tag.UtcDateTime40:
                    data.UtcDateTime40 = new DateTimeAndClockStatus(_utcTimeStart.AddSeconds(AxdrHelper.DecodeUInt32(stream)),
                        (CosemDateTime.Status)AxdrHelper.DecodeUInt8(stream));
                    break;

                case Tag.Long40:
                    data.Long40 = AxdrHelper.DecodeInt40(stream);
                    break;

                case Tag.Long40Unsigned:
                    data.Long40Unsigned = AxdrHelper.DecodeUInt40(stream);
                    break;

                case Tag.NullData:
                case Tag.DontCare:
                    break;

                default:
                    throw new CosemException("Decode error: Invalid Tag");
            }

            return data;
        }

        public static Data Decode(IEnumerable<byte> buf)
        {
            // Copies the input into a list so a List enumerator can be used, then decodes one
            // element. Any bytes after that element are left unread and raise no error.
            var list = new List<byte>(buf);
            var en = list.GetEnumerator();
            return Decode(ref en);
        }

        //----------------------------

        public override String ToString()
        {
            // Default text form, with no indentation and tag names shown.
            return ToString(0);
        }

        public String ToString(bool withTag)
        {
            return ToString(0, withTag);
        }

        public String ToString(int level)
        {
            return ToString(level, true);
        }

        public String ToString(int level, bool withTag)
        {
            // Builds a DataCulture with its default settings apart from ShowTag, which is taken
            // from withTag.
            var culture = new DataCulture { ShowTag = withTag };
            return ToString(level, culture);
        }

        /// <summary>
        /// Renders the value as text, indented by level copies of LevelShiftString and, when
        /// ShowTag is on, prefixed by an upper-case tag name such as "LONG ". Numbers use
        /// invariant-culture formatting, dates use culture.DateTimeCulture, and arrays and
        /// structures recurse through ArrayOrStructAsString.
        /// </summary>
        public String ToString(int level, DataCulture culture)
        {
            var levelString = MakeLevelString(level, culture);
            switch (_tag)
            {
                case Tag.NullData:
                    // NullData and DontCare show their name even with ShowTag off when
                    // AlwaisShowTagForNullData is set; otherwise they render as just the
                    // indentation.
                    return levelString + (culture.AlwaisShowTagForNullData || culture.ShowTag ? "NULL" : string.Empty);

                case Tag.DontCare:
                    return levelString + (culture.AlwaisShowTagForNullData || culture.ShowTag ? "DONT_CARE" : string.Empty);

                case Tag.Array:
                    // The pattern gives indentation, tag name and " (length = n)", a line
                    // separator, indentation and an opening brace, another line separator, the
                    // elements, then indentation and a closing brace. The doubled braces are
                    // literal braces. With ShowTag on and two elements, the first line reads
                    // "ARRAY (length = 2)".
                    return string.Format(CultureInfo.InvariantCulture, "{0}{4} (length = {1}){3}{0}{{{3}{2}{0}}}",
                                         levelString, _arrayOrStruct.Count, ArrayOrStructAsString(level, culture),
                                         culture.LineSeparator, (culture.ShowTag ? "ARRAY" : string.Empty));

                case Tag.Structure:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{4} (length = {1}){3}{0}{{{3}{2}{0}}}",
                                         levelString, _arrayOrStruct.Count, ArrayOrStructAsString(level, culture),
                                         culture.LineSeparator, (culture.ShowTag ? "STRUCTURE" : string.Empty));

                case Tag.Boolean:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Boolean
                                             ? "true"
                                             : "false", (culture.ShowTag ? "BOOLEAN " : string.Empty));

                case Tag.DoubleLong:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         DoubleLong, (culture.ShowTag ? "DOUBLE_LONG " : string.Empty));

                case Tag.DoubleLongUnsigned:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         DoubleLongUnsigned, (culture.ShowTag ? "DOUBLE_LONG_UNSIGNED " : string.Empty));

                case Tag.BitString:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         BitsAsString(), (culture.ShowTag ? "BIT_STRING " : string.Empty));

                case Tag.OctetString:
                    // Starts with the hex dump, then adds a bracketed reading for each
                    // interpretation that the culture enables and the bytes support: Date, Time,
                    // DateTime or visible text. The Date, Time and DateTime getters accept an
                    // OctetString here because of their compatibility branch.
                    var strBuilder = new StringBuilder();
                    strBuilder.Append(BytesAsString(false));
                    strBuilder.Append(' ');
                    if (culture.TryConvertOctetStringToDate && CosemDate.IsCompatible(OctetString))
                    {
                        strBuilder.Append('[');
                        strBuilder.Append(Date);
                        strBuilder.Append("] ");
                    }
                    if (culture.TryConvertOctetStringToTime && CosemTime.IsCompatible(OctetString))
                    {
                        strBuilder.Append('[');
                        strBuilder.Append(Time);
                        strBuilder.Append("] ");
                    }
                    if (culture.TryConvertOctetStringToDateTime && CosemDateTime.IsCompatible(OctetString))
                    {
                        strBuilder.Append('[');
                        strBuilder.Append(DateTime);
                        strBuilder.Append("] ");
                    }
                    if (culture.TryConvertOctetStringToVisibleString && ByteArrayIsString(OctetString))
                    {
                        strBuilder.Append('[');
                        strBuilder.Append(BytesAsString(true));
                        strBuilder.Append("] ");
                    }
                    // Each piece appended above ends with a space, so removing one character drops
                    // the last trailing space.
                    strBuilder.Length -= 1;
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString, strBuilder,
                                         (culture.ShowTag ? "OCTET_STRING " : string.Empty));

                case Tag.VisibleString:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         BytesAsString(true), (culture.ShowTag ? "VISIBLE_STRING " : string.Empty));

                case Tag.Utf8String:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Encoding.UTF8.GetString(_byteArray.ToArray(), 0, _byteArray.Count),
                                         (culture.ShowTag ? "UTF8_STRING " : string.Empty));
                case Tag.Bcd:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Bcd, (culture.ShowTag ? "BCD " : string.Empty));

                case Tag.Integer:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Integer, (culture.ShowTag ? "INTEGER " : string.Empty));

                case Tag.Long:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Long, (culture.ShowTag ? "LONG " : string.Empty));

                case Tag.Unsigned:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Unsigned, (culture.ShowTag ? "UNSIGNED " : string.Empty));

                case Tag.LongUnsigned:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         LongUnsigned, (culture.ShowTag ? "LONG_UNSIGNED " : string.Empty));

                case Tag.Long64:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Long64, (culture.ShowTag ? "LONG64 " : string.Empty));

                case Tag.Long64Unsigned:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Long64Unsigned, culture.ShowTag ? "LONG64_UNSIGNED " : string.Empty);

                case Tag.Float32:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Float32, culture.ShowTag ? "FLOAT32 " : string.Empty);

                case Tag.Float64:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Float64, culture.ShowTag ? "FLOAT64 " : string.Empty);

                case Tag.Enum:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Enum, culture.ShowTag ? "ENUM " : string.Empty);

                case Tag.DateTime:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         DateTime.ToString(culture.DateTimeCulture), culture.ShowTag ? "DATE_TIME " : string.Empty);
                case Tag.Date:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Date.ToString(culture.DateTimeCulture), culture.ShowTag ? "DATE " : string.Empty);

                case Tag.Time:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Time.ToString(culture.DateTimeCulture), culture.ShowTag ? "TIME " : string.Empty);

                case Tag.UtcDateTime32:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         UtcDateTime32, culture.ShowTag ? "UTC_DATE_TIME_32 " : string.Empty);

                case Tag.UtcDateTime40:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         UtcDateTime40, culture.ShowTag ? "UTC_DATE_TIME_40 " : string.Empty);

                case Tag.Long40:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}", levelString,
                                         Long40, culture.ShowTag ? "LONG40 " : string.Empty);

                case Tag.Long40Unsigned:
                    return string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}",levelString,
                                         Long40Unsigned, culture.ShowTag ? "LONG40_UNSIGNED " : string.Empty);

                default:
                    // Unknown tags render as a message naming the tag rather than throwing, so
                    // dumping a damaged tree still produces text.
                    return string.Format(CultureInfo.InvariantCulture, "{0}Cosem data invalid tag {1}", levelString, _tag);
            }
        }

        #region Implementation of IFormattable

        /// <summary>
        /// The format chooses between hex dumps of the full encoding and text forms. X gives
        /// dash-separated uppercase hex, x lowercase, a 0X or 0x prefix adds "0x", and a trailing C
        /// drops the dashes. Example: Unsigned 5 encodes as 0x11 0x05, so X gives "11-05" and 0xc
        /// gives "0x1105". Any other format, null included, gives ToString().
        /// </summary>
        public string ToString(string format)
        {
            switch (format)
            {
                case "X":
                    return BitConverter.ToString(Encode());
                case "x":
                    return BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture);
                case "0X":
                    return "0x" + BitConverter.ToString(Encode());
                case "0x":
                    return "0x" + BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture);
                case "XC":
                    return BitConverter.ToString(Encode()).Replace("-", string.Empty);
                case "xc":
                    return BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture).Replace("-", string.Empty);
                case "0XC":
                    return "0x" + BitConverter.ToString(Encode()).Replace("-", string.Empty);
                case "0xc":
                    return "0x" + BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture).Replace("-", string.Empty);
                case "L":
                case "l":
                    // One-line form with no indentation or line breaks, elements separated by a
                    // comma and a space.
                    return ToString(0,
                        new DataCulture
                            {
                                LevelShiftString = string.Empty,
                                LineSeparator = string.Empty,
                                ItemsSeparator = ", "
                            });
                default:
                    return ToString();
            }
        }

        /// <summary>
        /// The format provider is ignored, so the output depends only on format.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString(format);
        }

        #endregion

        //-------------------------- Private Function --------
        private bool ByteArrayIsString(IEnumerable<byte> bytes)
        {
            // True only when every byte is printable ASCII, 0x20 through 0x7E; an empty sequence
            // counts as text.
            foreach (var @byte in bytes)
            {
                if (@byte < 0x20 || @byte >= 0x7F)
                {
                    return false;
                }
            }

            return true;
        }

        //----------------------------------------------------

        public static int GetSizeByTag(Tag tag)
        {
            // Payload size in bytes for fixed-size kinds, without the tag byte; NullData and
            // DontCare have no payload. Arrays, structures, bit strings and the string kinds
            // return -1 because their size depends on content.
            switch (tag)
            {
                case Tag.NullData:
                    return 0;
                case Tag.Boolean:
                    return 1;
                case Tag.DoubleLong:
                    return 4;
                case Tag.DoubleLongUnsigned:
                    return 4;
                case Tag.Bcd:
                    return 1;
                case Tag.Integer:
                    return 1;
                case Tag.Long:
                    return 2;
                case Tag.Unsigned:
                    return 1;
                case Tag.LongUnsigned:
                    return 2;
                case Tag.Long64:
                    return 8;
                case Tag.Long64Unsigned:
                    return 8;
                case Tag.Enum:
                    return 1;
                case Tag.Float32:
                    return 4;
                case Tag.Float64:
                    return 8;
                case Tag.DateTime:
                    return 12;
                case Tag.Date:
                    return 5;
                case Tag.Time:
                    return 4;
                case Tag.UtcDateTime32:
                    return 4;
                case Tag.UtcDateTime40:
                    return 5;
                case Tag.Long40:
                    return 5;
                case Tag.Long40Unsigned:
                    return 5;
                case Tag.DontCare:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Counts the bytes of the default-option encoding, tag byte included. The length prefix
        /// takes one byte for counts below 0x80 and GetByteLength plus one otherwise, and the
        /// content follows. Date kinds are counted in their native form, without the extra length
        /// byte of the octet-string form.
        /// </summary>
        public int GetSize()
        {
            int result;
            switch (_tag)
            {
                case Tag.Array:
                case Tag.Structure:
                    if (_arrayOrStruct.Count < 0x80)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = AxdrHelper.GetByteLength((ulong)_arrayOrStruct.Count) + 1;
                    }

                    // Adds each element's own full size. Example: a Structure of two Unsigned
                    // values is 1 tag + 1 count + 2 + 2 = 6 bytes.
                    result += _arrayOrStruct.Select(dataType => dataType.GetSize()).Sum();
                    return result + 1;
                case Tag.OctetString:
                case Tag.VisibleString:
                case Tag.Utf8String:
                    if (_arrayOrStruct.Count < 0x80)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = AxdrHelper.GetByteLength((ulong)_arrayOrStruct.Count) + 1;
                    }

                    result += _byteArray.Count;
                    return result + 1;

                case Tag.BitString:
                    if (_arrayOrStruct.Count < 0x80)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = AxdrHelper.GetByteLength((ulong)_byteArray.Count) + 1;
                    }

                    // Bits are rounded up to whole bytes: 10 bits need 2 bytes, so with the tag
                    // and a one-byte length the total is 4.
                    result += _byteArray.Count / 8;
                    if (_byteArray.Count % 8 != 0) result++;

                    return result + 1;
                default:
                    // Fixed kinds add the tag byte to their payload; an unknown tag gives -1 + 1 =
                    // 0.
                    return GetSizeByTag(_tag) + 1;
            }
        }

        /// <summary>
        /// Element-by-element equality of two lists of the same length. Once a pair differs,
        /// &amp;&amp; skips the remaining Equals calls and the result stays false.
        /// </summary>
        private static bool ArrayOrStructEquals(IList<Data> datas, IList<Data> others)
        {
            if (datas.Count != others.Count)
            {
                return false;
            }
            var flag = true;
            for (int i = 0; i < datas.Count; i++)
            {
                flag = flag && datas[i].Equals(others[i]);
            }
            return flag;
        }

        /// <summary>
        /// Compares the kind first, so values of different kinds are never equal even when their
        /// numbers match, for example Unsigned 5 and LongUnsigned 5. It then compares the values
        /// through the typed getters: lists element by element, strings by decoded text. A NullData
        /// or DontCare value equals any value with the same tag.
        /// </summary>
        public bool Equals(Data other)
        {
            if (CosemTag != other.CosemTag)
            {
                return false;
            }

            switch (CosemTag)
            {
                case Tag.NullData:
                    return true;

                case Tag.Array:
                    return ArrayOrStructEquals(Array, other.Array);

                case Tag.Structure:
                    return ArrayOrStructEquals(Structure, other.Structure);

                case Tag.Boolean:
                    return Boolean.Equals(other.Boolean);

                case Tag.DoubleLong:
                    return DoubleLong.Equals(other.DoubleLong);

                case Tag.DoubleLongUnsigned:
                    return DoubleLongUnsigned.Equals(other.DoubleLongUnsigned);

                case Tag.BitString:
                    // Bit strings compare their stored elements directly, so two lists are equal
                    // only when each element matches exactly.
                    return CompareByVal(BitString, other.BitString);

                case Tag.OctetString:
                    return CompareByVal(OctetString, other.OctetString);

                case Tag.VisibleString:
                    return VisibleString.Equals(other.VisibleString);

                case Tag.Utf8String:
                    return Utf8String.Equals(other.Utf8String);

                case Tag.Bcd:
                    return Bcd.Equals(other.Bcd);

                case Tag.Integer:
                    return Integer.Equals(other.Integer);

                case Tag.Long:
                    return Long.Equals(other.Long);

                case Tag.Unsigned:
                    return Unsigned.Equals(other.Unsigned);

                case Tag.LongUnsigned:
                    return LongUnsigned.Equals(other.LongUnsigned);

                case Tag.Long64:
                    return Long64.Equals(other.Long64);

                case Tag.Long64Unsigned:
                    return Long64Unsigned.Equals(other.Long64Unsigned);

                case Tag.Float32:
                    // float.Equals and double.Equals treat NaN as equal to NaN, unlike the ==
                    // operator, so two NaN values compare as equal here.
                    return Float32.Equals(other.Float32);

                case Tag.Float64:
                    return Float64.Equals(other.Float64);

                case Tag.Enum:
                    return Enum.Equals(other.Enum);

                case Tag.DateTime:
                    // Date kinds compare as decoded objects through their own Equals.
                    return DateTime.Equals(other.DateTime);

                case Tag.Date:
                    return Date.Equals(other.Date);

                case Tag.Time:
                    return Time.Equals(other.Time);

                case Tag.UtcDateTime32:
                    return UtcDateTime32.Equals(other.UtcDateTime32);

                case Tag.UtcDateTime40:
                    return UtcDateTime40.Equals(other.UtcDateTime40);

                case Tag.Long40:
                    return Long40.Equals(other.Long40);

                case Tag.Long40Unsigned:
                    return Long40Unsigned.Equals(other.Long40Unsigned);

                case Tag.DontCare: 
                    return true;

                default: 
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown cosem data tag {0}", CosemTag));
            }            
        }

        //--------------- Static functions ------------
        public static bool DateTimeFromData(Data value, out DateTime dt, out CosemDateTime.Status status)
        {
            return DateTimeFromData(value, 0, out dt, out status);
        }

        /// <summary>
        /// Extracts a UTC DateTime and a clock status from any kind that carries a date, returning
        /// false instead of throwing for kinds that can't be converted. For DateTime values the
        /// options control how TryToUtcDateTime converts; the UTC kinds already hold UTC. status
        /// starts at 0 and stays 0 for UtcDateTime32.
        /// </summary>
        public static bool DateTimeFromData(Data value, DateTimeConvertOptions options, out DateTime dt, out CosemDateTime.Status status)
        {
            status = 0;
            switch (value.CosemTag)
            {
                case Tag.DateTime:
                    if (!value.DateTime.TryToUtcDateTime(options, out dt))
                    {
                        return false;
                    }

                    status = value.DateTime.ClockStatus;
                    break;

                case Tag.UtcDateTime32:
                    dt = value.UtcDateTime32;
                    break;

                case Tag.UtcDateTime40:
                    dt = value.UtcDateTime40.DateTime;
                    status = value.UtcDateTime40.ClockStatus;
                    break;

                // An OctetString is tried as a date-time. The getter throws CosemException when
                // the bytes are not compatible, and that becomes a false result with dt set to
                // DateTime.MinValue.
                case Tag.OctetString:
                    try
                    {
                        if (!value.DateTime.TryToUtcDateTime(options, out dt))
                        {
                            return false;
                        }

                        status = value.DateTime.ClockStatus;
                    }
                    catch (CosemException)
                    {
                        dt = System.DateTime.MinValue;
                        return false;
                    }
                    break;

                default:
                    dt = System.DateTime.MinValue;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the referenced Data with an equivalent that uses standard tags. Long40 becomes
        /// Long64 and Long40Unsigned becomes Long64Unsigned; both UTC kinds become a DateTime built
        /// by CosemDateTime, keeping the clock status of UtcDateTime40. Any other kind leaves the
        /// reference untouched.
        /// </summary>
        public static void DataToStandartTags(ref Data value)
        {
            switch (value.CosemTag)
            {
                case Tag.Long40: 
                    value = new Data(Tag.Long64, value.Long40); break;

                case Tag.Long40Unsigned: 
                    value = new Data(Tag.Long64Unsigned, value.Long40Unsigned); break;

                case Tag.UtcDateTime32: 
                    value = new Data(Tag.DateTime, new CosemDateTime(value.UtcDateTime32)); break;

                case Tag.UtcDateTime40:
                    var dtClock = value.UtcDateTime40;
                    value = new Data(Tag.DateTime, new CosemDateTime(dtClock.DateTime) { ClockStatus = dtClock.ClockStatus }); 
                    break;
            }
        }

        /// <summary>
        /// Returns this same instance when no conversion applies and a new Data otherwise, so
        /// callers must not assume a copy.
        /// </summary>
        public Data ToStandartTags()
        {
            var result = this;
            DataToStandartTags(ref result);
            return result;
        }

        //--------------- Private Function-------------
        private static readonly DateTime _utcTimeStart = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The UTC kinds count seconds from 1980-01-01 00:00 UTC. The end lies 4294967295 seconds
        /// later, the largest 32-bit unsigned count, and bounds what CheckUtcTime accepts.
        /// </summary>
        private static readonly DateTime _utcTimeEnd = _utcTimeStart.AddSeconds(4294967295);

        /// <summary>
        /// Compares two lists by value. The same instance, including both null, is equal; one null
        /// or different lengths is not. Otherwise elements are compared with the static
        /// object.Equals, which compares boxed values.
        /// </summary>
        private static bool CompareByVal<T>(IList<T> firstIList, IList<T> secondIList)
        {
            if (ReferenceEquals(firstIList, secondIList))
            {
                return true;
            }
            if ((firstIList == null) || (secondIList == null))
            {
                return false;
            }
            if (firstIList.Count != secondIList.Count)
            {
                return false;
            }
            for (var i = 0; i != firstIList.Count; ++i)
            {
                if (!Equals(firstIList[i], secondIList[i]))
                {
                    return false;
                }
            }
            return true;
        }

        //---------------------------------------
        private const Int32 MAX_STRING_LENGTH = 524288;
        /// <summary>
        /// Shared message for tag mismatches reported by CheckTag, GetAsObject and SetFromObject.
        /// </summary>
        private const string INVALID_TAG_STRING = "Invalid tag";
        private const string INVALID_UTC_DATE_TIME_STRING = "Invalid UtcDateTime value";

        /// <summary>
        /// Both bounds are inclusive, so 1980-01-01 00:00 UTC itself stores 0.
        /// </summary>
        private static void CheckUtcTime(DateTime value)
        {
            if (value < _utcTimeStart || value > _utcTimeEnd)
                throw new CosemException(INVALID_UTC_DATE_TIME_STRING);
        }

        #region Enums

        /// <summary>
        /// Tag byte values as written on the wire. Each number is the first byte of an encoding,
        /// and the switches throughout this class key on them.
        /// </summary>
        public enum Tag : byte
        {
            NullData = 0,
            Array = 1,
            Structure = 2,
            Boolean = 3,
            BitString = 4,
            DoubleLong = 5,
            DoubleLongUnsigned = 6,
            OctetString = 9,
            VisibleString = 10,
            Utf8String = 12,
            Bcd = 13,
            Integer = 15,
            Long = 16,
            Unsigned = 17,
            LongUnsigned = 18,
            Long64 = 20,
            Long64Unsigned = 21,
            Enum = 22,
            Float32 = 23,
            Float64 = 24,
            DateTime = 25,
            Date = 26,
            Time = 27,
            /// <summary>
            /// These four extended kinds are handled in every switch of this class. UtcDateTime32
            /// and UtcDateTime40 hold a seconds count, the latter with a status byte, while Long40
            /// and Long40Unsigned are five-byte integers. DataToStandartTags maps all four onto
            /// standard tags.
            /// </summary>
            UtcDateTime32 = 176,
            UtcDateTime40 = 177,
            Long40 = 178,
            Long40Unsigned = 179,
            /// <summary>
            /// Encodes as a lone tag byte and equals any other DontCare value.
            /// </summary>
            DontCare = 255,
            // the same tags under their ASN.1 names
            array = Array,
            /// <summary>
            /// These aliases share the numbers of the names above them, so a switch may use only
            /// one name of each pair; listing both as cases is a duplicate-label compile error.
            /// </summary>
            structure = Structure,
            double_long_unsigned = DoubleLongUnsigned,
            octet_string = OctetString,
            integer = Integer,
            long_unsigned = LongUnsigned,
            date = Date,
            time = Time
        }

        /// <summary>
        /// Mirrors the numbers of Tag without the aliases; nothing in this class converts between
        /// the two enums.
        /// </summary>
        public enum Type : byte
        {
            NullData = 0,
            Array = 1,
            Structure = 2,
            Boolean = 3,
            BitString = 4,
            DoubleLong = 5,
            DoubleLongUnsigned = 6,
            OctetString = 9,
            VisibleString = 10,
            Utf8String = 12,
            Bcd = 13,
            Integer = 15,
            Long = 16,
            Unsigned = 17,
            LongUnsigned = 18,
            Long64 = 20,
            Long64Unsigned = 21,
            Enum = 22,
            Float32 = 23,
            Float64 = 24,
            DateTime = 25,
            Date = 26,
            Time = 27,
            UtcDateTime32 = 176,
            UtcDateTime40 = 177,
            Long40 = 178,
            Long40Unsigned = 179,
            DontCare = 255
        }

        #endregion
    }
}
