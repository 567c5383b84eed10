/*
 * Data is the Choice for the DLMS Data type: each tagged property stores one alternative in _Value
 * together with its tag, and the integer properties box their values as Int64 and narrow them on
 * read. Encode maps a CLR object to an alternative, either by a given tag or by TypeToTag,
 * recursing into arrays and into the public fields of structs. It turns DateTime and TimeSpan into
 * fixed-size octet layouts through the Date_Time, Date and Time views. DecodeStruct reverses the
 * struct case by field position. The views wrap the Data's own byte array, so writes through them
 * change the Data.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using AXDR2;

namespace DLMS_APDU
{
    //  1.5.8.1. ACSE user data
    //  DataL ::= CHOICE
    //   {
    //      null-data                       [0] IMPLICIT NULL,
    //      array                           [1] IMPLICIT SEQUENCE OF Data,
    //      structure                       [2] IMPLICIT SEQUENCE OF Data,
    //      boolean                         [3] IMPLICIT BOOLEAN,
    //      bit-string                      [4] IMPLICIT BIT STRING,
    //      double-long                     [5] IMPLICIT Integer32,
    //      double-long-unsigned            [6] IMPLICIT Unsigned32,
    //      floding-point                   [7] IMPLICIT OCTET STRING (SIZE(4)),
    //      octet-string                    [9] IMPLICIT OCTET STRING,
    //      visible-string                  [10] IMPLICIT VisibleString,
    //      bcd                             [13] IMPLICIT Integer8,
    //      integer                         [15] IMPLICIT Integer8,
    //      long                            [16] IMPLICIT Integer16,
    //      unsigned                        [17] IMPLICIT Unsigned8,
    //      long-unsigned                   [18] IMPLICIT Unsigned16,
    //      compact-array                   [19] IMPLICIT SEQUENCE 
    //                                       {contents-description  TypeDescription,
    //                                        array-contents        OCTET STRING},
    //      long64                          [20] IMPLICIT INTEGER(-9223372036854775808..9223372036854775807),
    //      long64-unsigned                 [21] IMPLICIT INTEGER(0..18446744073709551615),
    //      enum                            [22] IMPLICIT Enum,
    //      float32                         [23] IMPLICIT OCTET STRING (SIZE(4)),
    //      float64                         [24] IMPLICIT OCTET STRING (SIZE(8)),
    //      date_time                       [25] IMPLICIT OCTET STRING (SIZE(12)),
    //      date                            [26] IMPLICIT OCTET STRING (SIZE(5)), 
    //      time                            [27] IMPLICIT OCTET STRING (SIZE(4)), 
    //      dont-care                       [255] IMPLICIT NULL
    //   }

    [DebuggerDisplay("Data: Tag={DbgTag} Value={Value}")]
    [DebuggerTypeProxy(typeof(DataProxy))]
    public class Data: Choice
    {
        /// <summary>
        /// Copies of DataProxy.ETag as constants, so they can serve in switch cases and attribute
        /// arguments.
        /// </summary>
        public const int
            Tag_null_data = (int)DataProxy.ETag.Null_data,
            Tag_array_data = (int)DataProxy.ETag.Array_data,
            Tag_struct_data = (int)DataProxy.ETag.Struct_data,
            Tag_boolean = (int)DataProxy.ETag.Boolean,
            Tag_bit_string = (int)DataProxy.ETag.Bit_string,
            Tag_double_long = (int)DataProxy.ETag.Double_long,
            Tag_double_long_unsigned = (int)DataProxy.ETag.Double_long_unsigned,
            Tag_octet_string = (int)DataProxy.ETag.Octet_string,
            Tag_visible_string = (int)DataProxy.ETag.Visible_string,
            Tag_bcd = (int)DataProxy.ETag.Bcd,
            Tag_integer = (int)DataProxy.ETag.Integer,
            Tag_long = (int)DataProxy.ETag.Long,
            Tag_unsigned = (int)DataProxy.ETag.Unsigned,
            Tag_long_unsigned = (int)DataProxy.ETag.Long_unsigned,
            Tag_compact_array = (int)DataProxy.ETag.Compact_array,
            Tag_long64 = (int)DataProxy.ETag.Long64,
            Tag_long64_unsigned = (int)DataProxy.ETag.Long64_unsigned,
            Tag_enum = (int)DataProxy.ETag.Enum,
            Tag_float32 = (int)DataProxy.ETag.Float32,
            Tag_float64 = (int)DataProxy.ETag.Float64,
            Tag_date_time = (int)DataProxy.ETag.Date_time,
            Tag_date = (int)DataProxy.ETag.Date,
            Tag_time = (int)DataProxy.ETag.Time,
            Tag_dont_care = (int)DataProxy.ETag.Dont_care;

        /// <summary>
        /// System.Enum is written in full because the Enum property below hides the type name
        /// inside this class. Enum.Parse also accepts numbers with no ETag member (7, 11), which
        /// show up as a bare number.
        /// </summary>
        private DataProxy.ETag DbgTag { get { return (DataProxy.ETag)System.Enum.Parse(typeof(DataProxy.ETag), Tag.ToString()); } }
        public Data() { }
        public Data(object val) { Encode(val); }
        public Data(object val, bool unwrap) { Encode(val, unwrap); }
        public Data(object val, int tag) { Encode(val, tag); }

        #region Tags

        /// <summary>
        /// The getter ignores the stored value and always yields DBNull.Value.
        /// </summary>
        [ASN(Tag=Tag_null_data)]
        public DBNull Null { get{return DBNull.Value;} set{_Tag = Tag_null_data;_Value=value;} }
        [ASN(Tag=Tag_array_data)]
        public Data[] Array_Data{ get{return (Data[])_Value;} set{_Tag = Tag_array_data; _Value=value;} }
        [ASN(Tag=Tag_struct_data)]
        public Data[] Struct_Data{ get{return (Data[])_Value;} set{_Tag = Tag_struct_data; _Value=value;} }
        [ASN(Tag=Tag_boolean,Size=1)]
        public bool Bool{ get{return (bool)_Value;} set{_Tag = Tag_boolean; _Value=value;} }
        [ASN(Tag=Tag_bit_string)]
        public BitArray Bit_string{ get{return (BitArray)_Value;} set{_Tag = Tag_bit_string; _Value=value;} }
        /// <summary>
        /// The integer setters store an Int64, and each getter unboxes that Int64 before narrowing,
        /// because unboxing straight to Int32 would throw. Example: Long = -2 stores (Int64)-2, and
        /// the getter returns (Int16)-2.
        /// </summary>
        [ASN(Tag=Tag_double_long,Size=ASNAttribute.Integer32)]
        public Int32 Double_long{ get{return (Int32)(Int64)_Value;} set{_Tag = Tag_double_long; _Value=(Int64)value;} }
        [ASN(Tag=Tag_double_long_unsigned,Size=ASNAttribute.Unsigned32)]
        public UInt32 Ddouble_long_unsigned{ get { return (UInt32)(Int64)_Value; } set { _Tag = Tag_double_long_unsigned; _Value = (Int64)value; } }
        [ASN(Tag=Tag_octet_string)]
        public byte[] Octet_string { get { return (byte[])_Value; } set { _Tag = Tag_octet_string; _Value = value; } }
        [ASN(Tag=Tag_visible_string)]
        public string Visible_string { get { return (string)_Value; } set { _Tag = Tag_visible_string; _Value = value; } }
        [ASN(Tag=Tag_bcd,Size=ASNAttribute.Unsigned8)]
        public sbyte Bcd { get { return (sbyte)(Int64)_Value; } set { _Tag = Tag_bcd; _Value = (Int64)value; } }
        [ASN(Tag=Tag_integer,Size=ASNAttribute.Integer8)]
        public sbyte Integer { get { return (sbyte)(Int64)_Value; } set { _Tag = Tag_integer; _Value = (Int64)value; } }
        [ASN(Tag=Tag_long,Size=ASNAttribute.Integer16)]
        public Int16 Long { get { return (Int16)(Int64)_Value; } set { _Tag = Tag_long; _Value = (Int64)value; } }
        [ASN(Tag=Tag_unsigned,Size=ASNAttribute.Unsigned8)]
        public Byte Unsigned { get { return (Byte)(Int64)_Value; } set { _Tag = Tag_unsigned; _Value = (Int64)value; } }
        [ASN(Tag=Tag_long_unsigned,Size=ASNAttribute.Unsigned16)]
        public UInt16 Long_unsigned { get { return (UInt16)(Int64)_Value; } set { _Tag = Tag_long_unsigned; _Value = (Int64)value; } }
        
        [ASN(Tag=Tag_long64,Size=8)]
        public Int64 Long64 { get { return (Int64)_Value; } set { _Tag = Tag_long64; _Value = value; } }
        /// <summary>
        /// Values above Int64.MaxValue wrap to negative Int64 in the default unchecked context, and
        /// the getter's cast restores the bits: 18446744073709551615 is stored as -1 and read back
        /// unchanged.
        /// </summary>
        [ASN(Tag=Tag_long64_unsigned,Size=8)]
        public UInt64 Long64_unsigned { get { return (UInt64)(Int64)_Value; } set { _Tag = Tag_long64_unsigned; _Value = (Int64)value; } }
        [ASN(Tag=Tag_enum)]
        public byte Enum { get{return (byte)(Int64)_Value;} set{_Tag = Tag_enum; _Value = (Int64)value;} }
        /// <summary>
        /// The byte-array alternatives do not check their length; Size records the expected one (4,
        /// 8, 12, 5, 4).
        /// </summary>
        [ASN(Tag=Tag_float32,Size=4)]
        public byte[] Float32 { get { return (byte[])_Value; } set { _Tag = Tag_float32; _Value = value; } }
        [ASN(Tag=Tag_float64,Size=8)]
        public byte[] Float64 { get { return (byte[])_Value; } set { _Tag = Tag_float64; _Value = value; } }
        [ASN(Tag=Tag_date_time,Size=12)]
        public byte[] Date_Time { get { return (byte[])_Value; } set { _Tag = Tag_date_time; _Value = value; } }
        [ASN(Tag=Tag_date,Size=5)]
        public byte[] Date { get { return (byte[])_Value; } set { _Tag = Tag_date; _Value = value; } }
        [ASN(Tag=Tag_time,Size=4)]
        public byte[] Time { get { return (byte[])_Value; } set { _Tag = Tag_time; _Value = value; } }
        [ASN(Tag=Tag_dont_care)]
        public DBNull Dont_care { get { return DBNull.Value; } set { _Tag = Tag_dont_care; _Value = value; } }

        #endregion

        /// <summary>
        /// Builds len fresh Data items, then copies the first min(old, len) items of the current
        /// value over them, so growing keeps the old items and shrinking truncates. Example: 3
        /// items resized to 5 gives the old 0..2 and new empty items 3..4. _Value must be null or a
        /// Data[], or the cast throws.
        /// </summary>
        Data[] RecreateDataArray(int len)
        {
            Data[] arr = (Data[])_Value;
            Data[] newVal = new Data[len];
            for (int i = 0; i < len; i++)
                newVal[i] = new Data();
            if (arr != null) Array.Copy(arr, newVal, Math.Min(arr.Length, newVal.Length));
            return newVal;
        }
        public int Array_Data_Length
        {
            get
            {
                return Array_Data == null ? 0 : Array_Data.Length;
            }
            set
            {
                // The setter also switches the tag to array. Array and struct share _Value, so
                // switching from one length setter to the other keeps the items.
                Array_Data = RecreateDataArray(value);
            }
        }


        public int Struct_Data_Length
        {
            get
            {
                return Struct_Data == null ? 0 : Struct_Data.Length;
            }
            set
            {
                Struct_Data = RecreateDataArray(value);
            }
        }

        // unwrap value, dnese eksaktna edna affield na structura ili promenliva
        public static object Unwrap(object val)
        {
            // Only public instance fields count, and the single field's value becomes the encoded
            // value.
            FieldInfo[] fis = val.GetType().GetFields();
            if (fis.Length != 1) throw new Exception(val.GetType().Name + " must have only one field");
            return fis[0].GetValue(val);
        }

        public void Encode(object val, bool unwrap)
        {
            // Unwrapping happens before the tag is inferred, so the tag comes from the inner
            // value's type.
            if (unwrap) val = Unwrap(val);
            Encode(val);
        }
        public void Encode(object val)
        {
            Encode(val, -1);
        }

        public void Encode(object val, int tag)
        {
            // Null always becomes null-data, whatever tag was requested.
            if (val == null)
            {
                SetValue(DBNull.Value, Tag_null_data);
                return;
            }

            // A negative tag asks for inference from the runtime type.
            if(tag<0)
                tag = TypeToTag(val.GetType());


            // Composite and date/time tags need conversion. Every other tag stores val as given,
            // so Value keeps the caller's boxed type (for example Int32), not the Int64 that the
            // typed setters store.
            switch (tag)
            {
                case Tag_array_data: EncodeArray((Array)val); return;
                case Tag_struct_data: EncodeStruct(val); return;
                // AsDate_Time installs a zeroed 12-byte buffer when the tag differs; the DateTime
                // setter fills only date, time and hundredths, leaving weekday, deviation and
                // status at 0.
                case Tag_date_time: AsDate_Time().date_time = (DateTime)val; return;
                case Tag_date: AsDate().date = (DateTime)val; return;
                case Tag_time: AsTime().time = (TimeSpan)val; return;
            }

            SetValue(val, tag);
        }

        /// <summary>
        /// Each element's tag is inferred separately; byte[] never arrives here by inference
        /// because TypeToTag maps it to octet-string first.
        /// </summary>
        public void EncodeArray(Array val)
        {
            Array_Data_Length = val.Length;
            for (int i = 0; i < val.Length; i++)
                Array_Data[i] = new Data(val.GetValue(i));
        }

        /// <summary>
        /// Fields are encoded in GetFields order, and a field's ASN Tag overrides inference.
        /// Example: a field of type int marked [ASN(Tag=Tag_enum)] is stored as enum with its Int32
        /// value.
        /// </summary>
        public void EncodeStruct(object val)
        {
            FieldInfo[] fis = val.GetType().GetFields();
            Struct_Data_Length = fis.Length;
            for (int i = 0; i < fis.Length; i++)
            {
                ASNAttribute asn = ASNAttribute.GetASN(fis[i]);
                if (asn.Tag != -1)
                    Struct_Data[i] = new Data(fis[i].GetValue(val), asn.Tag);
                else
                    Struct_Data[i] = new Data(fis[i].GetValue(val));
            }
        }

        /// <summary>
        /// Fields are matched by position, so the struct type must list its public fields in the
        /// order used when encoding; a count mismatch throws InvalidCastException.
        /// </summary>
        public T DecodeStruct<T>()
        {
            object ret = Activator.CreateInstance(typeof(T));
            FieldInfo[] fis = typeof(T).GetFields();
            if (Struct_Data_Length != fis.Length)  
                throw new InvalidCastException("DataArrayToStruct");
            for (int i = 0; i < fis.Length; i++)
            {
                object v = Struct_Data[i].Value;
                // Only Int64 values bound for primitive or enum fields pass through
                // Encoder.ConvertTo. Any other value is assigned as is, so its type must fit the
                // field or SetValue throws.
                if (v is Int64 && (fis[i].FieldType.IsPrimitive || fis[i].FieldType.IsEnum))
                    v = Encoder.ConvertTo(fis[i].FieldType, v);
                fis[i].SetValue(ret, v);
            }
            return (T)ret;
        }

        /// <summary>
        /// Enums are checked before the type code because an enum's type code is that of its
        /// underlying integer.
        /// </summary>
        public int TypeToTag(Type t)
        {
            if (t.IsEnum) return Tag_enum;
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return Tag_boolean;
                case TypeCode.String: return Tag_visible_string;
                case TypeCode.DBNull: return -1;
                case TypeCode.Byte: return Tag_unsigned;
                case TypeCode.SByte: return Tag_integer;
                // A char is encoded as unsigned, the 8-bit alternative.
                case TypeCode.Char: return Tag_unsigned;
                case TypeCode.Int16: return Tag_long;
                case TypeCode.Int32: return Tag_double_long;
                case TypeCode.Int64: return Tag_long64;
                case TypeCode.UInt16: return Tag_long_unsigned;
                case TypeCode.UInt32: return Tag_double_long_unsigned;
                case TypeCode.UInt64: return Tag_long64_unsigned;
                // DateTime has its own type code, while TimeSpan and BitArray come under Object
                // and are matched by identity below.
                case TypeCode.DateTime: return Tag_date_time;
                case TypeCode.Object:
                    if (t == typeof(BitArray)) return Tag_bit_string;
                    if (t == typeof(TimeSpan)) return Tag_time;
                    // byte[] must be tested before the general array case so it becomes
                    // octet-string rather than an array of unsigned values.
                    if (t.IsArray && t.GetElementType() == typeof(byte)) return Tag_octet_string;
                    if (t.IsArray) return Tag_array_data;
                    // Any remaining class or non-primitive struct is encoded field by field as a
                    // structure.
                    if (t.IsClass || (t.IsValueType && !t.IsPrimitive)) return Tag_struct_data;
                    break;
                default:
                    if (t.IsEnum) return Tag_enum;
                    break;
            }
            // Reached by float, double, decimal and other unmapped types.
            throw new ArgumentException("AXDR.encodeObject: Unsupported type " + t.Name);
        }

        public Date_Time AsDate_Time()
        {
            // When the tag already matches, the existing buffer is reused, so the returned view
            // edits the bytes in place.
            if (_Tag != Tag_date_time) this.Date_Time = new byte[12];
            return new Date_Time((byte[])_Value);
        }

        public Date AsDate()
        {
            if (_Tag != Tag_date) this.Date = new byte[5];
            return new Date((byte[])_Value);
        }

        public Time AsTime()
        {
            if (_Tag != Tag_time) this.Time = new byte[4];
            return new Time((byte[])_Value);
        }

        public float Float32Ex 
        {
            get
            {
                // BitConverter uses the machine's byte order; the bytes are not reordered.
                return BitConverter.ToSingle((byte[])_Value, 0);
            }
            set
            {
                Float32 = BitConverter.GetBytes(value);
            }
        }
        public double Float64Ex
        {
            get
            {
                return BitConverter.ToDouble((byte[])_Value, 0);
            }
            set
            {
                Float64 = BitConverter.GetBytes(value);
            }
        }
    }

    /// <summary>
    /// View over the 12-byte date-time octet string: year at 0-1 big-endian, month 2, day 3,
    /// weekday 4, hour 5, minute 6, second 7, hundredths 8, deviation 9-10 signed big-endian, clock
    /// status 11.
    /// </summary>
    [DebuggerDisplay("{date_time}")]
    public class Date_Time
    {
        public byte[] OctetString = null;

        public Date_Time(byte[] buf) { OctetString = buf; }

        public UInt16 year
        {
            // Example: bytes 0x01, 0x02 give (1<<8)|2 = 258.
            get { return (UInt16)((OctetString[0] << 8) | OctetString[1]); }
            set
            {
                OctetString[0] = (byte)((value >> 8) & 0xFF);
                OctetString[1] = (byte)(value & 0xFF);
            }
        }

        public byte month
        {
            get { return OctetString[2]; }
            set { OctetString[2] = value; }
        }

        public byte day
        {
            get { return OctetString[3]; }
            set { OctetString[3] = value; }
        }

        public byte weekday
        {
            get { return OctetString[4]; }
            set { OctetString[4] = value; }
        }

        public byte hour
        {
            get { return OctetString[5]; }
            set { OctetString[5] = value; }
        }

        public byte minute
        {
            get { return OctetString[6]; }
            set { OctetString[6] = value; }
        }

        public byte second
        {
            get { return OctetString[7]; }
            set { OctetString[7] = value; }
        }

        public byte hundredths
        {
            get { return OctetString[8]; }
            set { OctetString[8] = value; }
        }

        public Int16 deviation
        {
            // The Int16 cast restores the sign: bytes 0xFF, 0xC4 give 0xFFC4, which is -60.
            get { return (Int16)((OctetString[9] << 8) | OctetString[10]); }
            set
            {
                OctetString[9] = (byte)((value >> 8) & 0xFF);
                OctetString[10] = (byte)(value & 0xFF);
            }
        }

        /// <summary>
        /// Bit flags within byte 11; values combine by OR.
        /// </summary>
        [Flags]
        public enum EClock_status : byte
        {
            invalid         = 0x01,
            doubtful        = 0x02,
            different_base  = 0x04,
            invalid_status  = 0x08,
            reserved1       = 0x10,
            reserved2       = 0x20,
            reserved3       = 0x40,
            daylight_saving = 0x80
        }
        public EClock_status clock_status
        {
            get { return (EClock_status)(OctetString[11]); }
            set { OctetString[11] = (byte)value; }
        }

        public DateTime date_time
        {
            get
            {
                // Hundredths times 10 gives milliseconds. The constructor throws
                // ArgumentOutOfRangeException for field values DateTime rejects, such as month 0
                // in a freshly zeroed buffer.
                return new DateTime(
                    (int)year,
                    (int)month,
                    (int)day,
                    (int)hour,
                    (int)minute,
                    (int)second,
                    hundredths * 10
                );
            }
            set
            {
                year = (ushort)value.Year;
                month = (byte)value.Month;
                day = (byte)value.Day;
                hour = (byte)value.Hour;
                minute = (byte)value.Minute;
                second = (byte)value.Second;
                // Milliseconds are truncated to hundredths (999 ms becomes 99); weekday, deviation
                // and clock status are left unchanged.
                hundredths = (byte)(value.Millisecond / 10);
            }
        }
    }
    /// <summary>
    /// View over the 5-byte date octet string: year at 0-1 big-endian, month 2, day 3, weekday 4.
    /// The DateTime conversion ignores weekday in both directions.
    /// </summary>
    [DebuggerDisplay("{date}")]
    public class Date
    {
        public byte[] OctetString = null;

        public Date(byte[] buf) { OctetString = buf; }
        
        public DateTime date
        {
            get
            {
                return new DateTime(
                    (int)year,
                    (int)month,
                    (int)day
                );
            }
            set
            {
                year = (ushort)value.Year;
                month = (byte)value.Month;
                day = (byte)value.Day;
            }
        }

        public UInt16 year
        {
            get { return (UInt16)((OctetString[0] << 8) | OctetString[1]); }
            set
            {
                OctetString[0] = (byte)((value >> 8) & 0xFF);
                OctetString[1] = (byte)(value & 0xFF);
            }
        }

        public byte month
        {
            get { return OctetString[2]; }
            set { OctetString[2] = value; }
        }

        public byte day
        {
            get { return OctetString[3]; }
            set { OctetString[3] = value; }
        }

        public byte weekday
        {
            get { return OctetString[4]; }
            set { OctetString[4] = value; }
        }

    }

    /// <summary>
    /// View over the 4-byte time octet string: hour, minute, second, hundredths. Reading builds a
    /// TimeSpan with zero days.
    /// </summary>
    [DebuggerDisplay("{time}")]
    public class Time
    {
        public byte[] OctetString = null;

        public Time(byte[] buf) { OctetString = buf; }

        public TimeSpan time
        {
            get
            {
                return new TimeSpan(0,
                    (int)hour,
                    (int)minute,
                    (int)second,
                    hundredths * 10
                );
            }
            set
            {
                // TimeSpan.Hours excludes whole days, so 1 day 2 hours is stored as hour 2.
                hour = (byte)value.Hours;
                minute = (byte)value.Minutes;
                second = (byte)value.Seconds;
                hundredths = (byte)(value.Milliseconds / 10);
            }
        }

        public byte hour
        {
            get { return OctetString[0]; }
            set { OctetString[0] = value; }
        }

        public byte minute
        {
            get { return OctetString[1]; }
            set { OctetString[1] = value; }
        }

        public byte second
        {
            get { return OctetString[2]; }
            set { OctetString[2] = value; }
        }

        public byte hundredths
        {
            get { return OctetString[3]; }
            set { OctetString[3] = value; }
        }
    }
}
