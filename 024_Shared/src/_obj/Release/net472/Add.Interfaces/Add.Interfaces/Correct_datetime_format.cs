/*
 * Stores tagged data values as explicit-layout unions over unmanaged memory. Data overlays a
 * one-byte tag at offset 0 with either a primitive payload at offset 1 or one of two
 * variable-length headers (Data_Array, Byte_Array), and the first field of each header is that
 * same tag byte. The headers own buffers obtained from Marshal.AllocHGlobal, and array elements
 * are whole Data structs that are marshalled in and out of that buffer on each index. Typed
 * setters on Data free whatever the previous tag owned before they write the new tag, and typed
 * getters throw InvalidCastException on a tag mismatch. Free, CopyTo and the string and number
 * conversions all dispatch on the tag; a header holding a tag it does not handle hands itself back
 * to Data.Free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Add.MELTARIX
{
    /// <summary>
    /// Sequential layout with Pack = 1 places tag at offset 0, length at offset 1 and the pointer
    /// at offset 5. Overlaid at offset 0 inside Data, this header's tag is therefore the same byte
    /// as Data._Tag. Elements are stored back to back at a stride of Marshal.SizeOf(typeof(Data)).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Data_Array
    {
        /// <summary>
        /// Shared with the enclosing Data's tag. Only ARRAY and STRUCTURE are handled here. A value
        /// of 0 means nothing is owned, and Free returns at once.
        /// </summary>
        byte tag;
        /// <summary>
        /// Number of Data elements, not a byte count.
        /// </summary>
        int length;
        /// <summary>
        /// Unmanaged element block, or IntPtr.Zero when nothing is allocated.
        /// </summary>
        IntPtr items;

        /// <summary>
        /// Used by every read path, so an array header whose tag has been changed to a string or
        /// primitive kind throws instead of interpreting foreign bytes.
        /// </summary>
        void CheckTag()
        {
            if (tag != (byte)(TAG.ARRAY) &&
                tag != (byte)(TAG.STRUCTURE))
                throw new InvalidCastException("Tag mismatch. " +
                "ARRAY or STRUCTURE expected.");
        }

        /// <summary>
        /// Valid indexes are 0 to length - 1. With length 0, every index throws.
        /// </summary>
        void CheckBounds(int i)
        {
            if (i >= length || i < 0)
                throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Byte address of element i. With a stride of s bytes, element 3 starts 3*s bytes past
        /// items. The multiplication is done in long so large indexes do not overflow int before
        /// the pointer is formed.
        /// </summary>
        IntPtr ItemPtr(int i)
        {
            return (IntPtr)((long)items + (long)i * Marshal.SizeOf(typeof(Data)));
        }

        /// <summary>
        /// The getter returns a copy of the stored struct, so changes to the result are lost unless
        /// it is assigned back. The setter passes fDeleteOld false, so StructureToPtr does not
        /// release anything the overwritten element owned; free it first if it holds a buffer.
        /// </summary>
        public /* indexer */ Data this[int i]
        {
            get
            {
                CheckTag();
                CheckBounds(i);
                return (Data)Marshal.PtrToStructure(ItemPtr(i), typeof(Data));
            }
            set
            {
                CheckTag();
                CheckBounds(i);
                Marshal.StructureToPtr(value, ItemPtr(i), false);
            }
        }

        /// <summary>
        /// The getter requires an ARRAY or STRUCTURE tag. The setter resizes the element block and
        /// keeps existing elements up to the new length.
        /// </summary>
        public int Length
        {
            get
            {
                CheckTag();
                return length;
            }
            set
            {
                // If the shared tag currently describes another kind of value, that content is
                // released first through the delegating branch of Free, which leaves length and
                // items cleared.
                if (tag != (byte)(TAG.ARRAY) &&
                    tag != (byte)(TAG.STRUCTURE))
                    Free();

                // A zero length releases every element and the block, then marks the value as an
                // empty ARRAY with no buffer.
                if (value == 0)
                {
                    Free();
                    tag = (byte)(TAG.ARRAY);
                    return;
                }

                // Every nonzero resize retags as ARRAY, even a STRUCTURE. FillStruct writes
                // STRUCTURE back after calling this setter.
                tag = (byte)(TAG.ARRAY);
                int oldLength = length;
                length = value;

                if (items != IntPtr.Zero)
                    items = Marshal.ReAllocHGlobal(items,
                        (IntPtr)(value * Marshal.SizeOf(typeof(Data))));
                else
                    items = Marshal.AllocHGlobal(value * Marshal.SizeOf(typeof(Data)));
                // Clears only the bytes of newly added slots. Growing from 2 to 5 elements zeroes
                // bytes 2*s through 5*s - 1. When shrinking, the start is already past the end, so
                // nothing is written.
                for (int b = oldLength * Marshal.SizeOf(typeof(Data)); b < value * Marshal.SizeOf(typeof(Data)); ++b)
                    Marshal.WriteByte(items, b, 0);
            }
        }

        /// <summary>
        /// Returns copies of the element structs. A nested string or array element in the result
        /// points at the same unmanaged buffer as the stored element, so freeing one frees the
        /// other.
        /// </summary>
        public Data[] ToArray()
        {
            CheckTag();
            Data[] ret = new Data[length];
            // With no buffer, the result is a length-sized array of default Data values rather
            // than an error.
            if (items == IntPtr.Zero || length == 0)
                return ret;
            for (int i = 0; i < length; ++i)
                ret[i] = this[i];
            return ret;
        }

        /// <summary>
        /// Releases the current content, then deep-copies every element through Data.CopyTo so this
        /// array owns independent buffers. A null input leaves the value freed with tag 0. An empty
        /// input leaves an empty ARRAY with no buffer, because the Length setter takes its zero
        /// branch.
        /// </summary>
        public void FillArray(Data[] arr)
        {
            Free();
            if (arr == null)
                return;

            // The Length setter allocates and zero-fills the block, so each slot holds zeroed
            // bytes before it is overwritten below.
            Length = arr.Length;
            tag = (byte)(TAG.ARRAY);

            for (int i = 0; i < arr.Length; ++i)
            {
                // A fresh default struct receives the deep copy, so the indexer stores a value
                // that shares no buffers with arr[i].
                Data t = new Data();
                arr[i].CopyTo(ref t);
                this[i] = t;
            }
        }

        /// <summary>
        /// Same steps as FillArray, but the final tag is STRUCTURE. This overrides the ARRAY tag
        /// that the Length setter just wrote.
        /// </summary>
        public void FillStruct(Data[] arr)
        {
            Free();
            if (arr == null)
                return;

            Length = arr.Length;
            tag = (byte)(TAG.STRUCTURE);

            for (int i = 0; i < arr.Length; ++i)
            {
                Data t = new Data();
                arr[i].CopyTo(ref t);
                this[i] = t;
            }
        }

        /// <summary>
        /// Deep copy: ToArray snapshots the elements (and throws if this value is not an array or
        /// structure), and FillArray frees dest and clones them. Copying the tag afterwards keeps
        /// STRUCTURE, which FillArray would otherwise leave as ARRAY.
        /// </summary>
        public void CopyTo(ref Data_Array dest)
        {
            dest.FillArray(ToArray());
            dest.tag = tag;
        }

        /// <summary>
        /// Recursively frees each element's own buffers, then the block, and resets the header to
        /// tag 0.
        /// </summary>
        public void Free()
        {
            if (tag == 0)
                return;

            if (tag == (byte)(TAG.ARRAY) ||
                tag == (byte)(TAG.STRUCTURE))
            {
                // Elements are read out of the block to free their nested buffers, so this must
                // happen before FreeHGlobal releases the block.
                if (length != 0 && items != IntPtr.Zero)
                {
                    for (int i = 0; i < length; ++i)
                    {
                        Data x = this[i];
                        x.Free();
                    }
                    Marshal.FreeHGlobal(items);
                }
                items = IntPtr.Zero;
                length = 0;
                tag = 0;
                return;
            }

            // The shared tag names a string or primitive kind. The header bytes are placed into a
            // Data so Data.Free can dispatch on that tag, and then the result is copied back.
            Data d = new Data();
            d.ArrayOrStruct = this;
            d.Free();
            // Writes back the tag and fields that Data.Free changed. Without this step, the
            // caller's copy would keep the stale tag.
            this = d.ArrayOrStruct;
        }

        public override string ToString()
        {
            return this.ToString(0);
        }

        /// <summary>
        /// Prints "[n] {", then each element at indent + 1 followed by ", " and a line break, then
        /// a closing brace indented by indent * 4 spaces. Length throws if the tag is not ARRAY or
        /// STRUCTURE.
        /// </summary>
        public string ToString(int indent)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[{0}] {{\r\n", this.Length);
            for (int i = 0; i < Length; ++i)
            {
                sb.Append(this[i].ToString(indent + 1));
                sb.AppendLine(", ");
            }
            sb.Append(' ', indent * 4);
            sb.Append("}");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Same packed header layout as Data_Array (tag, length, pointer), but the buffer holds raw
    /// bytes and length is a byte count. It serves the four string tags, which Data exposes as four
    /// names for the same bytes.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Byte_Array
    {
        byte tag;
        int length;
        IntPtr items;

        /// <summary>
        /// Accepts only the four string kinds. Any other tag makes reads throw.
        /// </summary>
        void CheckTag()
        {
            if (tag != (byte)(TAG.BIT_STRING) &&
                tag != (byte)(TAG.VISIBLE_STRING) &&
                tag != (byte)(TAG.UTF8_STRING) &&
                tag != (byte)(TAG.OCTET_STRING))
                throw new InvalidCastException("Tag mismatch. " +
                    "BIT_STRING or VISIBLE_STRING or UTF8_STRING or OCTET_STRING expected.");
        }

        void CheckBounds(int i)
        {
            if (i >= length || i < 0)
                throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Reads and writes one byte directly in the unmanaged buffer, so unlike Data_Array's
        /// indexer no copy is involved.
        /// </summary>
        public byte this[int i]
        {
            get
            {
                CheckTag();
                CheckBounds(i);
                return Marshal.ReadByte(items, i);
            }
            set
            {
                CheckTag();
                CheckBounds(i);
                Marshal.WriteByte(items, i, value);
            }
        }

        /// <summary>
        /// The getter requires a string tag. The setter reallocates to exactly value bytes. Newly
        /// added bytes are not cleared here, so callers are expected to write every index.
        /// </summary>
        public int Length
        {
            get
            {
                CheckTag();
                return length;
            }
            set
            {
                // Content of a non-string kind is released first through the delegating branch of
                // Free.
                if (tag != (byte)(TAG.BIT_STRING) &&
                tag != (byte)(TAG.VISIBLE_STRING) &&
                tag != (byte)(TAG.UTF8_STRING) &&
                tag != (byte)(TAG.OCTET_STRING))
                    Free();

                if (value == 0)
                {
                    Free();
                    tag = (byte)(TAG.OCTET_STRING);
                    return;
                }

                // Any nonzero resize retags as OCTET_STRING. Callers that need another string kind
                // set the tag afterwards, as FromString and FromBitArray do.
                tag = (byte)(TAG.OCTET_STRING);
                length = value;

                if (items != IntPtr.Zero)
                    items = Marshal.ReAllocHGlobal(items, (IntPtr)(length));
                else
                    items = Marshal.AllocHGlobal(length);
            }
        }

        /// <summary>
        /// Returns a managed copy. With no buffer, the result is length bytes of zero.
        /// </summary>
        public byte[] ToArray()
        {
            CheckTag();
            byte[] ret = new byte[length];
            if (items != IntPtr.Zero && length != 0)
                Marshal.Copy(items, ret, 0, length);
            return ret;
        }

        /// <summary>
        /// Replaces the content with an exact-size copy tagged OCTET_STRING. A null or empty input
        /// leaves the value freed with tag 0, not an empty OCTET_STRING.
        /// </summary>
        public void FromArray(byte[] arr)
        {
            Free();
            if (arr == null || arr.Length == 0) return;
            tag = (byte)TAG.OCTET_STRING;
            items = Marshal.AllocHGlobal(arr.Length);
            length = arr.Length;
            Marshal.Copy(arr, 0, items, arr.Length);
        }

        /// <summary>
        /// Deep copy into dest. FromArray frees dest's old buffer and always tags OCTET_STRING, so
        /// the source tag is restored afterwards. An empty source leaves dest with that tag, length
        /// 0 and no buffer.
        /// </summary>
        public void CopyTo(ref Byte_Array dest)
        {
            dest.FromArray(ToArray());
            dest.tag = tag;
        }

        /// <summary>
        /// Only UTF8_STRING is decoded as UTF-8. Every other kind, including bit and octet strings,
        /// is decoded as ASCII, which turns bytes above 0x7F into '?'.
        /// </summary>
        public override string ToString()
        {
            byte[] arr = this.ToArray();
            if (tag == (byte)(TAG.UTF8_STRING))
                return System.Text.Encoding.UTF8.GetString(arr, 0, arr.Length);
            return System.Text.Encoding.ASCII.GetString(arr, 0, arr.Length);
        }

        /// <summary>
        /// Encodes as ASCII, so non-ASCII characters are stored as '?'. An empty string still ends
        /// up tagged VISIBLE_STRING, with length 0 and no buffer. A null string makes GetBytes
        /// throw.
        /// </summary>
        public void FromString(string str)
        {
            this.FromArray(System.Text.Encoding.ASCII.GetBytes(str));
            tag = (byte)(TAG.VISIBLE_STRING);
        }

        /// <summary>
        /// "0x" followed by two uppercase hex digits per byte; bytes {0x0A, 0xFF} give "0x0AFF".
        /// The capacity of 2 + 2 per byte fits this exactly.
        /// </summary>
        public string ToHex()
        {
            StringBuilder sb = new StringBuilder("0x", this.Length*2+2);
            for (int i = 0; i < this.Length; i++)
                sb.Append(Marshal.ReadByte(this.items, i).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// BitArray takes byte 0 first and the least significant bit of each byte first.
        /// </summary>
        public System.Collections.BitArray ToBitArray()
        {
            return new System.Collections.BitArray(ToArray());
        }

        /// <summary>
        /// Packs the bits into whole bytes and tags the result BIT_STRING. The bit count itself is
        /// not stored, so ToBitArray returns a multiple of 8 bits, with padding bits set to zero.
        /// </summary>
        public void FromBitArray(System.Collections.BitArray arr)
        {
            // Rounds up to whole bytes: 12 bits give 12 >> 3 = 1, and the remainder 12 & 7 = 4
            // adds one more, for 2 bytes.
            int bytes = arr.Count >> 3;
            if ((arr.Count & 7) != 0) bytes++;
            byte[] arrb = new byte[bytes];
            arr.CopyTo(arrb, 0);
            this.FromArray(arrb);
            this.tag = (byte)(TAG.BIT_STRING);
        }

        /// <summary>
        /// Releases the byte buffer and resets the header to tag 0. There are no nested elements to
        /// visit.
        /// </summary>
        public void Free()
        {
            if (tag == 0)
                return;

            if (tag == (byte)(TAG.BIT_STRING) ||
                tag == (byte)(TAG.VISIBLE_STRING) ||
                tag == (byte)(TAG.UTF8_STRING) ||
                tag == (byte)(TAG.OCTET_STRING))
            {
                if (length != 0 && items != IntPtr.Zero)
                    Marshal.FreeHGlobal(items);
                items = IntPtr.Zero;
                length = 0;
                tag = 0;
                return;
            }

            // The shared tag belongs to an array, structure or primitive, so Data.Free dispatches
            // on it, and the header bytes are copied back afterwards.
            Data d = new Data();
            d.OctetString = this;
            d.Free();
            this = d.OctetString;
        }
    }

    /// <summary>
    /// DLMS COSEM data as union. Simple structured data type needed for
    /// unmanaged code and may be used to interchange with native DLMS
    /// libraries.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    [Obsolete]
    public struct Data
    {
        /// <summary>
        /// All header views start at offset 0, so their tag is _Tag. Bitstring, OctetString,
        /// VisibleString and Utf8String are the same bytes under different names. Which view is
        /// meaningful is decided only by _Tag.
        /// </summary>
        [FieldOffset(0)]
        public Byte_Array Bitstring;

        [FieldOffset(0)]
        public Byte_Array OctetString;

        [FieldOffset(0)]
        public Byte_Array VisibleString;

        [FieldOffset(0)]
        public Byte_Array Utf8String;

        [FieldOffset(0)]
        public Data_Array ArrayOrStruct;
        #region primitives

        /// <summary>
        /// Discriminator for every view of this union. The typed properties check and set it.
        /// </summary>
        [FieldOffset(0)]
        byte _Tag;

        /// <summary>
        /// Primitive payloads all begin right after the tag and overlap each other, so writing one
        /// overwrites the others. Only the field that matches Tag holds a meaningful value.
        /// </summary>
        [FieldOffset(1)]
        bool _Boolean;

        [FieldOffset(1)]
        Int32 _DoubleLong;

        /// <summary>
        /// Also holds the seconds count for UtcDateTime32 and UtcDateTime40.
        /// </summary>
        [FieldOffset(1)]
        UInt32 _DoubleLongUnsigned;

        [FieldOffset(1)]
        sbyte _Integer;

        [FieldOffset(1)]
        Int16 _Long;

        [FieldOffset(1)]
        byte _Unsigned;

        [FieldOffset(1)]
        UInt16 _LongUnsigned;

        /// <summary>
        /// Also holds the LONG40 value, which is range-checked to 40 bits in the Long40 setter.
        /// </summary>
        [FieldOffset(1)]
        Int64 _Long64;

        [FieldOffset(1)]
        UInt64 _Long64Unsigned;

        [FieldOffset(1)]
        byte _Enum;

        [FieldOffset(1)]
        float _Float32;

        [FieldOffset(1)]
        double _Float64;

        [FieldOffset(1)]
        COSEM_Date_Time _DateTime;

        [FieldOffset(1)]
        COSEM_Date _Date;

        [FieldOffset(1)]
        COSEM_Time _Time;

        [FieldOffset(1)]
        Byte _DataAccessResult;

        [FieldOffset(1)]
        Byte _ActionResult;

        /// <summary>
        /// _NotificationTime and _uint8Adv share offset 13, so the UtcDateTime40 clock status byte
        /// and the notification timestamp overwrite each other.
        /// </summary>
        [FieldOffset(13)]
        COSEM_Date_Time _NotificationTime;

        [FieldOffset(13)]
        Byte _uint8Adv;
        #endregion
        #region Utilities

        /// <summary>
        /// Epoch of the UTC 32-bit forms. The end bound is the latest instant a UInt32 seconds
        /// count can express.
        /// </summary>
        static readonly System.DateTime _utcTimeStart = new System.DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly System.DateTime _utcTimeEnd = _utcTimeStart.AddSeconds(System.UInt32.MaxValue);

        const string _invalidUtcDateTimeString = "Invalud UtcDateTime value";
        /// <summary>
        /// DateTime comparison looks only at ticks, not Kind, so a local time is checked as though
        /// it were UTC.
        /// </summary>
        static void CheckUtcTime(System.DateTime value)
        {
            if (value < _utcTimeStart || value > _utcTimeEnd)
                throw new System.Exception(_invalidUtcDateTimeString);
        }

        /// <summary>
        /// The private setter frees any owned buffer before storing the new tag, which is how every
        /// typed setter releases a previous string or array. Free leaves NULL_DATA, and the
        /// assignment below then replaces it.
        /// </summary>
        public TAG Tag
        {
            get
            {
                return (TAG)_Tag;
            }

            private set
            {
                this.Free();
                _Tag = (byte)value;
            }
        }

        private void CheckTag(TAG tag)
        {
            if (this.Tag != tag)
                throw new InvalidCastException("Tag mismatch. " + tag.ToString() + " expected.");
        }

        /// <summary>
        /// Pattern shared by every primitive property: the getter throws unless Tag matches, and
        /// the setter retags (freeing old content) before writing the payload at offset 1.
        /// </summary>
        public bool Boolean
        {
            get
            {
                CheckTag(TAG.BOOLEAN);
                return _Boolean;
            }
            set
            {
                this.Tag = TAG.BOOLEAN;
                _Boolean = value;
            }
        }

        public int DoubleLong
        {
            get
            {
                CheckTag(TAG.DOUBLE_LONG);
                return _DoubleLong;
            }
            set
            {
                this.Tag = TAG.DOUBLE_LONG;
                _DoubleLong = value;
            }
        }

        public UInt32 DoubleLongUnsigned
        {
            get
            {
                CheckTag(TAG.DOUBLE_LONG_UNSIGNED);
                return _DoubleLongUnsigned;
            }
            set
            {
                this.Tag = TAG.DOUBLE_LONG_UNSIGNED;
                _DoubleLongUnsigned = value;
            }
        }

        public sbyte Integer
        {
            get
            {
                CheckTag(TAG.INTEGER);
                return _Integer;
            }
            set
            {
                this.Tag = TAG.INTEGER;
                _Integer = value;
            }
        }

        public Int16 Long
        {
            get
            {
                CheckTag(TAG.LONG);
                return _Long;
            }
            set
            {
                this.Tag = TAG.LONG;
                _Long = value;
            }
        }

        public byte Unsigned
        {
            get
            {
                CheckTag(TAG.UNSIGNED);
                return _Unsigned;
            }
            set
            {
                this.Tag = TAG.UNSIGNED;
                _Unsigned = value;
            }
        }

        public UInt16 LongUnsigned
        {
            get
            {
                CheckTag(TAG.LONG_UNSIGNED);
                return _LongUnsigned;
            }
            set
            {
                this.Tag = TAG.LONG_UNSIGNED;
                _LongUnsigned = value;
            }
        }

        public Int64 Long64
        {
            get
            {
                CheckTag(TAG.LONG64);
                return _Long64;
            }
            set
            {
                this.Tag = TAG.LONG64;
                _Long64 = value;
            }
        }

        public UInt64 Long64Unsigned
        {
            get
            {
                CheckTag(TAG.LONG64_UNSIGNED);
                return _Long64Unsigned;
            }
            set
            {
                this.Tag = TAG.LONG64_UNSIGNED;
                _Long64Unsigned = value;
            }
        }

        public byte Enum
        {
            get
            {
                CheckTag(TAG.ENUM);
                return _Enum;
            }
            set
            {
                this.Tag = TAG.ENUM;
                _Enum = value;
            }
        }

        public Single Float32
        {
            get
            {
                CheckTag(TAG.FLOAT32);
                return _Float32;
            }
            set
            {
                this.Tag = TAG.FLOAT32;
                _Float32 = value;
            }
        }

        public Double Float64
        {
            get
            {
                CheckTag(TAG.FLOAT64);
                return _Float64;
            }
            set
            {
                this.Tag = TAG.FLOAT64;
                _Float64 = value;
            }
        }

        /// <summary>
        /// Conversion to and from DateTime is done by the COSEM_Date_Time value stored at offset 1.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                CheckTag(TAG.DATE_TIME);
                return _DateTime.DateTime;
            }
            set
            {
                this.Tag = TAG.DATE_TIME;
                _DateTime.DateTime = value;
            }
        }

        public DateTime Date
        {
            get
            {
                CheckTag(TAG.DATE);
                return _Date.Date;
            }
            set
            {
                this.Tag = TAG.DATE;
                _Date.Date = value;
            }
        }

        public TimeSpan Time
        {
            get
            {
                CheckTag(TAG.TIME);
                return _Time.Time;
            }
            set
            {
                this.Tag = TAG.TIME;
                _Time.Time = value;
            }
        }

        public Byte DataAccessResult
        {
            get
            {
                CheckTag(TAG.DATA_ACCESS_RESULT);
                return _DataAccessResult;
            }
            set
            {
                this.Tag = TAG.DATA_ACCESS_RESULT;
                _DataAccessResult = value;
            }
        }

        public Byte ActionResult
        {
            get
            {
                CheckTag(TAG.ACTION_RESULT);
                return _ActionResult;
            }
            set
            {
                this.Tag = TAG.ACTION_RESULT;
                _ActionResult = value;
            }
        }
        #endregion

        /// <summary>
        /// Optional alarm notification fild timestamp.
        /// </summary>
        public DateTime NotificationTime
        {
            // No tag check: the timestamp can be read and written whatever Tag holds, because it
            // lives at its own offset.
            get
            {
                return _NotificationTime.DateTime;
            }
            set
            {
                _NotificationTime.DateTime = value;
            }
        }
        #region Extended

        /// <summary>
        /// Raw access to the same storage that the DateTime property converts.
        /// </summary>
        public COSEM_Date_Time CosemDateTime
        {
            get
            {
                CheckTag(TAG.DATE_TIME);
                return _DateTime;
            }
            set
            {
                this.Tag = TAG.DATE_TIME;
                _DateTime = value;
            }
        }

        public COSEM_Date CosemDate
        {
            get
            {
                CheckTag(TAG.DATE);
                return _Date;
            }
            set
            {
                this.Tag = TAG.DATE;
                _Date = value;
            }
        }

        public COSEM_Time CosemTime
        {
            get
            {
                CheckTag(TAG.TIME);
                return _Time;
            }
            set
            {
                this.Tag = TAG.TIME;
                _Time = value;
            }
        }

        /// <summary>
        /// Utc time (utc1: 32bit from 1.1.1980 00:00:00, 1sec) contained in
        /// Double Long Unsigned value. Uses DoublLongUnsigned internally.
        /// </summary>
        public System.DateTime UtcDateTime32
        {
            // Interprets the stored seconds as an offset from the epoch; 86400 gives one day after
            // the epoch start, at midnight UTC.
            get
            {
                CheckTag(TAG.UTC_DATE_TIME_32);
                return _utcTimeStart.AddSeconds(_DoubleLongUnsigned);
            }

            // The range check comes before the retag, so an out-of-range value throws and leaves
            // the current content intact. The cast truncates fractions, so a time 1.9 s after the
            // epoch is stored as 1.
            set
            {
                CheckUtcTime(value);
                this.Tag = TAG.UTC_DATE_TIME_32;
                _DoubleLongUnsigned = (UInt32)(value - _utcTimeStart).TotalSeconds;
            }
        }

        /// <summary>
        /// The same seconds count, plus a clock status byte held at offset 13.
        /// </summary>
        public DateTimeAndClockStatus UtcDateTime40
        {
            get
            {
                CheckTag(TAG.UTC_DATE_TIME_40);
                return new DateTimeAndClockStatus(
                    _utcTimeStart.AddSeconds(_DoubleLongUnsigned),
                    _uint8Adv);
            }

            set
            {
                CheckUtcTime(value.DateTime);
                this.Tag = TAG.UTC_DATE_TIME_40;
                _DoubleLongUnsigned = (UInt32)(value.DateTime - _utcTimeStart).TotalSeconds;
                _uint8Adv = value.ClockStatus;
            }
        }

        /// <summary>
        /// Shares storage with Long64 and differs only in its tag and the setter's range check.
        /// </summary>
        public Int64 Long40
        {
            get
            {
                CheckTag(TAG.LONG40);
                return _Long64;
            }

            set
            {
                // max positive value for 40bit two's complement
                if (value < -549755813888 || value > 549755813887)
                    throw new System.Exception("Invalid Long40 value");
                // Validation happens before the retag, so a rejected value leaves the existing
                // content untouched.
                this.Tag = TAG.LONG40;
                _Long64 = value;
            }
        }

        /// <summary>
        /// Accepts 0 to 2^40 - 1 and stores the value in the 64-bit unsigned field.
        /// </summary>
        public UInt64 Long40Unsigned
        {
            get
            {
                CheckTag(TAG.LONG40_UNSIGNED);
                return _Long64Unsigned;
            }
            set
            {
                // max 40bit value is 40 ones
                if (value > 1099511627775)
                    throw new System.Exception("Invalid Long40Unsigned value");
                this.Tag = TAG.LONG40_UNSIGNED;
                _Long64Unsigned = value;
            }
        }

        /// <summary>
        /// Goes through the Tag setter, so any string or array buffer is released first.
        /// </summary>
        public void SetNull()
        {
            Tag = TAG.NULL_DATA;
        }

        public void SetDontCare()
        {
            Tag = TAG.DONT_CARE;
        }

        /// <summary>
        /// Release inner data buffers memory.
        /// </summary>
        public void Free()
        {
            // String and array views release their buffer, and their Free also sets the shared tag
            // byte to 0. Primitives own nothing and only get retagged. NULL_DATA returns early, so
            // calling Free twice is harmless.
            switch (this.Tag)
            {
                case TAG.ARRAY:
                case TAG.STRUCTURE:
                    this.ArrayOrStruct.Free();
                    break;

                case TAG.BIT_STRING:
                    this.Bitstring.Free();
                    break;

                case TAG.OCTET_STRING:
                    this.OctetString.Free();
                    break;

                case TAG.VISIBLE_STRING:
                    this.VisibleString.Free();
                    break;

                case TAG.UTF8_STRING:
                    this.Utf8String.Free();
                    break;

                case TAG.NULL_DATA:
                    return;
            }
            // Overwrites the 0 left by a header's Free, so a freed Data always reports NULL_DATA.
            this._Tag = (byte)(TAG.NULL_DATA);
        }

        /// <summary>
        /// Make deep copy of complex cosem data member.
        /// </summary>
        /// <param name="dest">
        /// destination object reference.
        /// </param>
        public void CopyTo(ref Data dest)
        {
            // String and array kinds are deep-copied through the header CopyTo methods, which free
            // dest's previous buffer first. Every other kind is a plain struct assignment that
            // copies the payload bytes.
            TAG dtag = this.Tag;
            switch (dtag)
            {
                case TAG.ARRAY:
                case TAG.STRUCTURE:
                    this.ArrayOrStruct.CopyTo(ref dest.ArrayOrStruct);
                    break;

                case TAG.BIT_STRING:
                    this.Bitstring.CopyTo(ref dest.Bitstring);
                    break;

                case TAG.OCTET_STRING:
                    this.OctetString.CopyTo(ref dest.OctetString);
                    break;

                case TAG.VISIBLE_STRING:
                    this.VisibleString.CopyTo(ref dest.VisibleString);
                    break;

                case TAG.UTF8_STRING:
                    this.Utf8String.CopyTo(ref dest.Utf8String);
                    break;
                default:
                    dest = this;
                    break;
            }
            dest._Tag = this._Tag;
            // The header copy paths touch only the header bytes, so the notification timestamp at
            // offset 13 has to be carried over explicitly.
            dest._NotificationTime = this._NotificationTime;
        }

        /// <summary>
        /// Text form for database storage. Null, arrays, structures and unknown tags yield the
        /// literal "null", and booleans become "1" or "0". Bit and octet strings become "0x…" hex,
        /// visible and UTF-8 strings their text, and floats use invariant culture. Dates use the
        /// sortable "s" pattern yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public string ToDbString()
        {
            switch (this.Tag)
            {
                case TAG.NULL_DATA:
                    return "null";

                case TAG.ARRAY:
                    return "null";

                case TAG.STRUCTURE:
                    return "null";

                case TAG.BOOLEAN:
                    return this.Boolean ? "1" : "0";

                case TAG.BIT_STRING:
                    return this.Bitstring.ToHex();

                case TAG.OCTET_STRING:
                    return this.OctetString.ToHex();

                case TAG.VISIBLE_STRING:
                    return this.VisibleString.ToString();

                case TAG.UTF8_STRING:
                    return this.Utf8String.ToString();

                case TAG.DOUBLE_LONG:
                    return this.DoubleLong.ToString();

                case TAG.DOUBLE_LONG_UNSIGNED:
                    return this.DoubleLongUnsigned.ToString();

                case TAG.INTEGER:
                    return this.Integer.ToString();

                case TAG.LONG:
                    return this.Long.ToString();

                case TAG.UNSIGNED:
                    return this.Unsigned.ToString();

                case TAG.LONG_UNSIGNED:
                    return this.LongUnsigned.ToString();

                case TAG.LONG64:
                    return this.Long64.ToString();

                case TAG.LONG40:
                    return this.Long40.ToString();

                case TAG.LONG64_UNSIGNED:
                    return this.Long64Unsigned.ToString();

                case TAG.LONG40_UNSIGNED:
                    return this.Long40Unsigned.ToString();

                case TAG.ENUM:
                    return this.Enum.ToString();

                case TAG.FLOAT32:
                    return this.Float32.ToString(CultureInfo.InvariantCulture);

                case TAG.FLOAT64:
                    return this.Float64.ToString(CultureInfo.InvariantCulture);

                case TAG.DATE_TIME:
                    return this.DateTime.ToString("s");

                case TAG.DATE:
                    return this.Date.ToString("s");

                // TimeSpan's default format, such as "01:30:00".
                case TAG.TIME:
                    return this.Time.ToString();

                case TAG.UTC_DATE_TIME_32:
                    return this.UtcDateTime32.ToString("s");

                case TAG.UTC_DATE_TIME_40:
                    return this.UtcDateTime40.DateTime.ToString("s");

                case TAG.DATA_ACCESS_RESULT:
                    return this.DataAccessResult.ToString();

                case TAG.ACTION_RESULT:
                    return this.ActionResult.ToString();

                default:
                    return "null";
            }
        }

        /// <summary>
        /// Returns an unsigned value despite its name. Signed kinds are cast, so in the default
        /// unchecked context -1 becomes 18446744073709551615. Null and unknown tags return null.
        /// </summary>
        public UInt64? ToInt64()
        {
            TAG t = Tag;
            switch (t)
            {
                case TAG.NULL_DATA:
                    return null;

                case TAG.BOOLEAN:
                    return this.Boolean ? 1ul : 0ul;

                case TAG.BIT_STRING:
                    // Strings of up to 8 bytes are zero-padded to 8 and read in machine byte
                    // order. On a little-endian machine, bytes {0x01, 0x02} give 0x0201 = 513.
                    if (this.Bitstring.Length > 8)
                        throw new InvalidCastException(this.Tag.ToString() + "[" + this.Bitstring.Length.ToString() + "] too long and can't be converted to UInt64");
                    byte[] arrb = new byte[8];
                    this.Bitstring.ToArray().CopyTo(arrb, 0);
                    return BitConverter.ToUInt64(arrb, 0);

                case TAG.OCTET_STRING:
                    if (this.OctetString.Length > 8)
                        throw new InvalidCastException(this.Tag.ToString() + "[" + this.OctetString.Length.ToString() + "] too long and can't be converted to UInt64");
                    byte[] arro = new byte[8];
                    this.OctetString.ToArray().CopyTo(arro, 0);
                    return BitConverter.ToUInt64(arro, 0);


                case TAG.DOUBLE_LONG:
                    return (UInt64)this.DoubleLong;

                case TAG.DOUBLE_LONG_UNSIGNED:
                    return this.DoubleLongUnsigned;

                case TAG.INTEGER:
                    return (UInt64)this.Integer;

                case TAG.LONG:
                    return (UInt64)this.Long;

                case TAG.UNSIGNED:
                    return this.Unsigned;

                case TAG.LONG_UNSIGNED:
                    return this.LongUnsigned;

                case TAG.LONG64:
                    return (UInt64)this.Long64;

                case TAG.LONG40:
                    return (UInt64)this.Long40;

                case TAG.LONG64_UNSIGNED:
                    return this.Long64Unsigned;

                case TAG.LONG40_UNSIGNED:
                    return this.Long40Unsigned;

                case TAG.ENUM:
                    return this.Enum;

                case TAG.FLOAT32:
                    return BitConverter.ToUInt64(BitConverter.GetBytes(this.Float32), 0);

                case TAG.FLOAT64:
                    // The raw IEEE-754 bit pattern, for example 1.0 gives 0x3FF0000000000000.
                    return BitConverter.ToUInt64(BitConverter.GetBytes(this.Float64), 0);

                case TAG.DATE_TIME:
                    // ToBinary packs the ticks and Kind into 64 bits, and that pattern is
                    // reinterpreted as unsigned.
                    return (UInt64)this.DateTime.ToBinary();

                case TAG.DATE:
                    return (UInt64)this.Date.ToBinary();

                case TAG.TIME:
                    // Whole seconds only; the fractional part is truncated by the cast.
                    return (UInt64)this.Time.TotalSeconds;

                case TAG.UTC_DATE_TIME_32:
                    return (UInt64)this.UtcDateTime32.ToBinary();

                case TAG.UTC_DATE_TIME_40:
                    return (UInt64)this.UtcDateTime40.DateTime.ToBinary();

                case TAG.DATA_ACCESS_RESULT:
                    return this.DataAccessResult;

                case TAG.ACTION_RESULT:
                    return this.ActionResult;

                default:
                    return null;
            }
        }
        #endregion
        #region ToString

        /// <summary>
        /// Translate this data object into human readable string representation
        /// interpreting it as COSEM complex value.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(0);
        }

        /// <summary>
        /// Translate this data object into human readable string representation
        /// interpreting it as COSEM complex value.
        /// </summary>
        public string ToString(int indent)
        {
            // Each line begins with indent * 4 spaces and the tag name. Arrays pass the same
            // indent to the header, which prints their elements one level deeper.
            string prefix = new string(' ', indent * 4); ;
            string res = prefix + this.Tag.ToString() + ": ";
            switch (this.Tag)
            {
                case TAG.NULL_DATA:
                    return res;

                case TAG.ARRAY:
                case TAG.STRUCTURE:
                    return res + this.ArrayOrStruct.ToString(indent);

                case TAG.BOOLEAN:
                    return res + this.Boolean;

                case TAG.BIT_STRING:
                    return res + this.Bitstring.ToHex();

                case TAG.OCTET_STRING:
                    return res + this.OctetString.ToHex();

                case TAG.VISIBLE_STRING:
                    return res + this.VisibleString;

                case TAG.UTF8_STRING:
                    return res + this.Utf8String;

                case TAG.DOUBLE_LONG:
                    return res + this.DoubleLong;

                case TAG.DOUBLE_LONG_UNSIGNED:
                    return res + this.DoubleLongUnsigned;

                case TAG.INTEGER:
                    return res + this.Integer;

                case TAG.LONG:
                    return res + this.Long;

                case TAG.UNSIGNED:
                    return res + this.Unsigned;

                case TAG.LONG_UNSIGNED:
                    return res + this.LongUnsigned;

                case TAG.LONG64:
                    return res + this.Long64;

                case TAG.LONG64_UNSIGNED:
                    return res + this.Long64Unsigned;

                case TAG.ENUM:
                    return res + this.Enum;

                case TAG.FLOAT32:
                    return res + this.Float32.ToString(CultureInfo.InvariantCulture);

                case TAG.FLOAT64:
                    return res + this.Float64.ToString(CultureInfo.InvariantCulture);

                case TAG.DATE_TIME:
                    return res + this.DateTime.ToString("s");

                case TAG.DATE:
                    return res + this.Date.ToString("s");

                case TAG.TIME:
                    return res + this.Time;

                case TAG.UTC_DATE_TIME_32:
                    return res + this.UtcDateTime32.ToString(CultureInfo.InvariantCulture);

                case TAG.UTC_DATE_TIME_40:
                    return res + this.UtcDateTime40;

                case TAG.LONG40:
                    return res + this.Long40;

                case TAG.LONG40_UNSIGNED:
                    return res + this.Long40Unsigned;

                case TAG.DATA_ACCESS_RESULT:
                    return res + this.DataAccessResult;

                case TAG.ACTION_RESULT:
                    return res + this.ActionResult;

                default:
                    // The unknown-tag text carries neither the indent prefix nor the "TAG: " form
                    // used by the other branches.
                    return "UNKNOWN TAG " + this.Tag.ToString();
            }
        }
        #endregion
    }
}
