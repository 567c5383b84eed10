/*
 * Describes an extended export layout as three lists of format items, Head, Row and Tile, each
 * item turning one value into the bytes it adds to the output. Static items emit bytes fixed by
 * their own settings, additional items emit a counter or clock value picked from the row, column
 * and count arguments, and column items convert one cell object passed in. Text output is padded
 * with FillChar to a minimum width, optionally truncated, then encoded with the item's code page;
 * in Binary mode GetBuf and the Bool, Int and Bit column items write an integer least significant
 * byte first. Additional items first store their number in the shared Val field and then call
 * GetBuf, so those two steps must stay paired and one instance should not format on two threads at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Globalization;
using System.ComponentModel;

namespace Add.Export
{
    /// <summary>
    /// Class for field format
    /// </summary>
    [Serializable]
    public class FFormatExtend : FFormatBase
    {
        #region private fields

        /// <summary>
        /// The three item lists start empty, so a new instance serializes and accepts Add calls at
        /// once; the property setters replace the whole list and accept null, after which reads
        /// through Head, Row or Tile return null.
        /// </summary>
        private List<FormatItemBase> _head = new List<FormatItemBase>();
        private List<FormatItemBase> _row = new List<FormatItemBase>();
        private List<FormatItemBase> _tile = new List<FormatItemBase>();

        #endregion

        #region public properties

        /// <summary>
        /// Head format
        /// </summary>
        public List<FormatItemBase> Head
        {
            get { return _head; }
            set { _head = value; }
        }

        /// <summary>
        /// Data row format
        /// </summary>
        public List<FormatItemBase> Row
        {
            get { return _row; }
            set { _row = value; }
        }

        /// <summary>
        /// Tile format
        /// </summary>
        public List<FormatItemBase> Tile
        {
            get { return _tile; }
            set { _tile = value; }
        }
        #endregion

        #region FormatItem subclasses


        /// <summary>
        /// Root of every item kind. Each concrete class returns a fixed label from GetText,
        /// independent of its settings, and shares the nested FieldAlign, IntFormat and StringPair
        /// types defined here.
        /// </summary>
        [Serializable]
        public abstract class FormatItemBase
        {
            public enum FieldAlign
            {
                None, Left, Right, Center
            }

            /// <summary>
            /// Output mode. Only the Int and Float column items handle Bits and Hex; GetBuf and the
            /// Bool, Bit and Binary column items return an empty array for them, while the String
            /// and DateTime column items ignore this setting and always write text.
            /// </summary>
            public enum IntFormat
            {
                String,
                Binary,
                Bits,
                Hex
            }
            
            protected FormatItemBase()
            {
            }

            public abstract string GetText();

            /// <summary>
            /// Key/value pair used by FormatStrColumnItem to replace each occurrence of Key with
            /// Value. Because it is a struct, List elements are copies: to change one, read it,
            /// modify the copy and assign it back to the list slot.
            /// </summary>
            [Serializable]
            public struct StringPair
            {
                #region private fields

                private string _fKey;
                private string _fValue;

                #endregion

                #region ctor

                /// <summary>
                /// Create instance with specified key amd value of replacement strings
                /// </summary>
                /// <param name="key"></param>
                /// <param name="value"></param>
                public StringPair(string key, string value)
                {
                    _fKey = key;
                    _fValue = value;
                }
                #endregion

                #region public properties

                /// <summary>
                /// Key of replacement string
                /// </summary>
                [XmlAttribute]
                public string Key
                {
                    get { return _fKey; }
                    set { _fKey = value; }
                }

                /// <summary>
                /// Value of replacement string
                /// </summary>
                [XmlAttribute]
                public string Value
                {
                    get { return _fValue; }
                    set { _fValue = value; }
                }
                #endregion
            }
        }


        /// <summary>
        /// Items whose bytes depend only on their own settings, so ToByteArray takes no row or cell
        /// arguments and returns the same result on each call until a property changes.
        /// </summary>
        [Serializable]
        public abstract class FormatItemStatic : FormatItemBase
        {
            protected FormatItemStatic()
            {
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public abstract byte[] ToByteArray();
        }

        /// <summary>
        /// Items that emit one integer taken from the position and count arguments or from the
        /// clock. Each subclass's ToByteArray writes that integer into Val and immediately calls
        /// GetBuf, which formats it with the settings below.
        /// </summary>
        [Serializable]
        public abstract class FormatItemAdditional : FormatItemBase
        {
            /// <summary>
            /// Code page number handed to Encoding.GetEncoding when String output is encoded; an
            /// unknown number makes GetEncoding throw at formatting time, not when the property is
            /// set.
            /// </summary>
            private int _codePage = 1251;
            private FieldAlign _fAlign = FieldAlign.Left;
            /// <summary>
            /// Target width. In String mode it is the minimum padded length and, unless CanExtend
            /// is set, also the maximum; in Binary mode it is the byte count, with values below 1
            /// meaning 4 bytes.
            /// </summary>
            private int _fieldSize;
            private char _fillChar = ' ';
            /// <summary>
            /// When true, String output longer than FieldSize is kept whole instead of being cut;
            /// padding up to FieldSize still happens either way.
            /// </summary>
            private bool _canExtend;
            private IntFormat _format = IntFormat.String;

            protected FormatItemAdditional()
            {
            }

            [Category("Settings"), Description("Encoding of strings in export file")]
            public int CodePage
            {
                get { return _codePage; }
                set { _codePage = value; }
            }

            public FieldAlign FAlign
            {
                get { return _fAlign; }
                set { _fAlign = value; }
            }

            [XmlAttribute]
            public char FillChar
            {
                get { return _fillChar; }
                set { _fillChar = value; }
            }

            public int FieldSize
            {
                get { return _fieldSize; }
                set { _fieldSize = value; }
            }

            public bool CanExtend
            {
                get { return _canExtend; }
                set { _canExtend = value; }
            }

            public IntFormat Format
            {
                get { return _format; }
                set { _format = value; }
            }

            /// <summary>
            /// Input for GetBuf, written by each subclass's ToByteArray right before the call; it
            /// keeps the last value between calls.
            /// </summary>
            protected int Val;

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public abstract byte[] ToByteArray(int row, int col, int rowCount, int colCount);

            /// <summary>
            /// Formats Val according to Format: String pads, optionally truncates and encodes;
            /// Binary writes fixed-width bytes; Bits and Hex fall to the default branch and produce
            /// an empty array.
            /// </summary>
            protected byte[] GetBuf()
            {
                switch (_format)
                {
                    case IntFormat.String:
                        // The invariant culture keeps the digits and minus sign independent of the
                        // machine's regional settings, e.g. Val -5 always becomes "-5".
                        string val = Val.ToString(CultureInfo.InvariantCulture);

                        switch (_fAlign)
                        {
                            case FieldAlign.Left:
                                while (val.Length < _fieldSize)
                                    val += _fillChar;
                                break;
                            case FieldAlign.Right:
                                while (val.Length < _fieldSize)
                                    val = _fillChar + val;
                                break;
                            // Center padding checks the length parity each step: even prepends,
                            // odd appends. E.g. "7" with FieldSize 4 and fill '_' goes "7_", then
                            // "_7_", then "_7__".
                            case FieldAlign.Center:
                                while (val.Length < _fieldSize)
                                    if (val.Length % 2 == 0)
                                        val = _fillChar + val;
                                    else val += _fillChar;
                                break;
                        }

                        // Truncation keeps the leftmost FieldSize characters and is skipped when
                        // FieldSize is 0 or CanExtend is true; e.g. Val 12345 with FieldSize 3
                        // gives "123".
                        if (_fieldSize > 0 && val.Length > _fieldSize && !_canExtend)
                            val = val.Substring(0, _fieldSize);

                        return Encoding.GetEncoding(_codePage).GetBytes(val);
                    // Writes the low bytes of Val, least significant first. An int shift is
                    // arithmetic, so a negative Val fills the higher bytes with 0xFF and more than
                    // 4 bytes repeat the sign. E.g. Val 258 with FieldSize 0 gives 02 01 00 00;
                    // Val -1 with FieldSize 2 gives FF FF.
                    case IntFormat.Binary:
                        int a = Val;
                        int bytes = _fieldSize;
                        if (bytes < 1)
                            bytes = 4;

                        byte[] res = new byte[bytes];
                        for (int i = 0; i < bytes; i++)
                        {
                            res[i] = (byte)(a & 0xff);
                            a >>= 8;
                        }

                        return res;
                    default:
                        return new byte[0];
                }
            }

        }


        /// <summary>
        /// Items that convert one cell value passed to ToByteArray(object). Subclasses read the
        /// protected fields directly rather than the properties, so logic added to a setter here
        /// would be bypassed by the formatters.
        /// </summary>
        [Serializable]
        public abstract class FormatItemColumn : FormatItemBase
        {
            protected int _CodePage = 1251;
            protected FieldAlign _FAlign = FieldAlign.Left;
            protected char _FillChar = ' ';
            /// <summary>
            /// MinFieldSize is the minimum text length after padding, or the minimum byte count for
            /// the Binary column item. MaxFieldSize, when above 0, caps the text length, and in
            /// Binary modes sets the byte count or cap, each item choosing its own default when it
            /// is below 1.
            /// </summary>
            protected int _MinFieldSize;
            protected int _MaxFieldSize;
            protected IntFormat _Format = IntFormat.String;
            /// <summary>
            /// Text written when the cell has no usable value. The Bool, Int and Bit items parse it
            /// as a number in Binary mode and the Binary column item splits it into bytes, so the
            /// default "-" turns into zero there.
            /// </summary>
            protected string _Null = "-";
            protected string _ColumnName = "New";

            protected FormatItemColumn()
            {
            }

            [Category("Settings"), Description("Encoding of strings in export file")]
            public int CodePage
            {
                get { return _CodePage; }
                set { _CodePage = value; }
            }

            public FieldAlign FAlign
            {
                get { return _FAlign; }
                set { _FAlign = value; }
            }

            [XmlAttribute]
            public char FillChar
            {
                get { return _FillChar; }
                set { _FillChar = value; }
            }

            public int MinFieldSize
            {
                get { return _MinFieldSize; }
                set { _MinFieldSize = value; }
            }

            public int MaxFieldSize
            {
                get { return _MaxFieldSize; }
                set { _MaxFieldSize = value; }
            }

            public IntFormat Format
            {
                get { return _Format; }
                set { _Format = value; }
            }

            [XmlAttribute]
            public string Null
            {
                get { return _Null; }
                set { _Null = value; }
            }

            [XmlAttribute]
            public string ColumnName
            {
                get { return _ColumnName; }
                // Null or empty names are replaced by "Empty", so after any assignment the name is
                // never empty; before any assignment it is "New".
                set { _ColumnName = String.IsNullOrEmpty(value) ? "Empty" : value; }
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public abstract byte[] ToByteArray(object o);
        }

        /// <summary>
        /// Constant string
        /// </summary>
        [Serializable]
        public class FormatStringItem : FormatItemStatic
        {
            private int _codePage = 1251;
            private string _value = string.Empty;

            public override string GetText()
            {
                return "String";
            }
            #region public properties

            /// <summary>
            /// Coding of string in datafile
            /// </summary>
            [Category("Settings"),
            Description("Encoding of string in export file")]
            public int CodePage
            {
                get { return _codePage; }
                set { _codePage = value; }
            }

            [XmlAttribute]
            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray()
            {
                // Encodes Value with the configured code page on each call; an empty Value yields
                // an empty array, and a null Value makes GetBytes throw.
                return Encoding.GetEncoding(_codePage).GetBytes(_value);
            }
            #endregion
        }

        /// <summary>
        /// Constant Binary
        /// </summary>
        [Serializable]
        public class FormatBinaryItem : FormatItemStatic
        {
            /// <summary>
            /// Starts as an empty array so ValueLength and ToByteArray work before Value is ever
            /// set.
            /// </summary>
            private byte[] _value = new byte[0];

            public override string GetText()
            {
                return "Binary";
            }
            #region public properties

            /// <summary>
            /// Length of Value - for GUI
            /// </summary>
            [XmlIgnore]
            public int ValueLength
            {
                get { return _value.Length; }
                set
                {
                    // Resizes by allocating a new array and copying the common prefix: growing
                    // pads with zero bytes, shrinking drops the tail. E.g. {1, 2, 3} set to 5
                    // gives {1, 2, 3, 0, 0}, set to 2 gives {1, 2}. A negative length makes the
                    // allocation throw; being XmlIgnore, only Value is serialized.
                    byte[] old = _value;

                    _value = new byte[value];
                    for (int i = 0; i < old.Length && i < value; i++) _value[i] = old[i];
                }
            }

            public byte[] Value
            {
                get { return _value; }
                set { _value = value; }
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray()
            {
                // Returns the stored array itself, not a copy, so a caller that changes the
                // returned bytes changes this item's Value too.
                return _value;
            }
            #endregion
        }

        /// <summary>
        /// Total number of records
        /// </summary>
        [Serializable]
        public class FormatRowCountItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Row Count";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Only rowCount is used; the position arguments and colCount are ignored.
                Val = rowCount;
                return GetBuf();
            }
        }

        /// <summary>
        /// Total number of fields in the row
        /// </summary>
        [Serializable]
        public class FormatColCountItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Col Count";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Only colCount is used; the other three arguments are ignored.
                Val = colCount;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current row number
        /// </summary>
        [Serializable]
        public class FormatRowItem : FormatItemAdditional
        {
            #region IItem Members

            public override string GetText()
            {
                return "Row";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Emits row exactly as the caller passes it, with no offset added, so any 0- or
                // 1-based numbering comes from the caller.
                Val = row;
                return GetBuf();
            }
            #endregion
        }

        /// <summary>
        /// The current column number
        /// </summary>
        [Serializable]
        public class FormatColItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Col";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Emits col exactly as passed; the counts are ignored.
                Val = col;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Year
        /// </summary>
        [Serializable]
        public class FormatYearItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Year";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Reads the local clock at call time, so separate items can see different moments
                // if the clock rolls over between calls. With FieldSize 2 and CanExtend false,
                // truncation keeps the left part, so a four-digit year gives its first two digits,
                // not its last two.
                Val = DateTime.Now.Year;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Month
        /// </summary>
        [Serializable]
        public class FormatMonthItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Month";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Month is 1 to 12; with FieldSize 2, Right alignment and FillChar '0', the third
                // month gives "03".
                Val = DateTime.Now.Month;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Day
        /// </summary>
        [Serializable]
        public class FormatDayItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Day";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Day of month, 1 to 31, read from the local clock at call time.
                Val = DateTime.Now.Day;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Hour
        /// </summary>
        [Serializable]
        public class FormatHourItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Hour";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Hour on the 24-hour scale, 0 to 23; for a two-digit form use FieldSize 2, Right
                // alignment and FillChar '0'.
                Val = DateTime.Now.Hour;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Minute
        /// </summary>
        [Serializable]
        public class FormatMinuteItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Minute";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Minute, 0 to 59, from the local clock.
                Val = DateTime.Now.Minute;
                return GetBuf();
            }
        }

        /// <summary>
        /// Current system date - Second
        /// </summary>
        [Serializable]
        public class FormatSecondItem : FormatItemAdditional
        {
            public override string GetText()
            {
                return "Second";
            }
            public override byte[] ToByteArray(int row, int col, int rowCount, int colCount)
            {
                // Second, 0 to 59; items in one record read the clock separately, so they are not
                // guaranteed to come from the same instant.
                Val = DateTime.Now.Second;
                return GetBuf();
            }
        }

        //******************************************************************
        /// <summary>
        /// Logical data type item
        /// </summary>
        [Serializable]
        public class FormatBoolColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Texts written for true and false; in Binary mode they are parsed as integers, so
            /// non-numeric texts turn into zero bytes.
            /// </summary>
            private string _True = "1";
            private string _False = "0";

            public override string GetText()
            {
                return "Bool Column";
            }
            #region public properties

            /// <summary>
            /// Value to set when data is true
            /// </summary>
            [XmlAttribute]
            public string True
            {
                get { return _True; }
                set { _True = value; }
            }

            /// <summary>
            /// Value to set when data is false
            /// </summary>
            [XmlAttribute]
            public string False
            {
                get { return _False; }
                set { _False = value; }
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                // Starts from the Null text and replaces it only when o is a boxed bool; any other
                // type, including the strings "true" or "1", yields Null.
                string val = Null;
                if (o is Boolean)
                    val = (bool)o ? _True : _False;

                switch (_Format)
                {
                    case IntFormat.String:
                        switch (_FAlign)
                        {
                            case FieldAlign.Left:
                                while (val.Length < _MinFieldSize)
                                    val += _FillChar;
                                break;
                            case FieldAlign.Right:
                                while (val.Length < _MinFieldSize)
                                    val = _FillChar + val;
                                break;
                            case FieldAlign.Center:
                                while (val.Length < _MinFieldSize)
                                    if (val.Length % 2 == 0)
                                        val = _FillChar + val;
                                    else val += _FillChar;
                                break;
                        }

                        // Truncation keeps the leftmost MaxFieldSize characters whatever the
                        // alignment; 0 disables it.
                        if (_MaxFieldSize > 0 && val.Length > _MaxFieldSize)
                            val = val.Substring(0, _MaxFieldSize);

                        return Encoding.GetEncoding(_CodePage).GetBytes(val);
                    // Parses the chosen text as an int; when it is not numeric, such as the
                    // default Null "-", TryParse leaves res at 0 and all bytes are zero. E.g. True
                    // "1" with MaxFieldSize 2 gives 01 00; with MaxFieldSize 0 it gives 01 00 00
                    // 00.
                    case IntFormat.Binary:
                        int res;
                        Int32.TryParse(val, out res);
                        int bytes = _MaxFieldSize;
                        if (bytes < 1)
                            bytes = 4;

                        byte[] arr = new byte[bytes];
                        for (int i = 0; i < bytes; i++)
                        {
                            arr[i] = (byte)(res & 0xff);
                            res >>= 8;
                        }
                        return arr;
                    default:
                        return new byte[0];
                }
            }
            #endregion
        }

        /// <summary>
        /// Integer data type item
        /// </summary>
        [Serializable]
        public class FormatIntColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Join text for Bits and Hex output: OctetSeparator goes between bytes and
            /// BitSeparator between the bits of one byte; both are empty by default, giving an
            /// unbroken digit string.
            /// </summary>
            protected string _OctetSeparator = string.Empty;
            protected string _BitSeparator = string.Empty;
            #region public Properties

            [XmlAttribute]
            public string OctetSeparator
            {
                get { return _OctetSeparator; }
                set { _OctetSeparator = value; }
            }

            [XmlAttribute]
            public string BitSeparator
            {
                get { return _BitSeparator; }
                set { _BitSeparator = value; }
            }

            #endregion

            public override string GetText()
            {
                return "Integer Column";
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                // Dispatches on Format; each of the four helpers sends null and DBNull to Null
                // handling before any conversion.
                switch (_Format)
                {
                    case IntFormat.String:
                        return ToStringByteArray(o);
                    case IntFormat.Binary:
                        return ToBinaryByteArray(o);
                    case IntFormat.Bits:
                        return ToBitsByteArray(o);
                    case IntFormat.Hex:
                        return ToHexByteArray(o);

                    default:
                        return new byte[0];
                }
            }

            private byte[] ToStringByteArray(object o)
            {
                // Null and DBNull become the Null text, which then gets the same padding and
                // truncation as a real value.
                if (o == null || (o is DBNull))
                    return StringToByteArray(_Null);
                // The cell's own ToString is used, so boxed numbers follow the current culture and
                // a non-numeric value such as a string is written as is.
                return StringToByteArray(o.ToString());
            }

            /// <summary>
            /// Null text is parsed as a long and falls back to 0 when it is not numeric; otherwise
            /// Convert.ToInt64 converts the cell and throws when it cannot. Default size is 4
            /// bytes, least significant first, so higher bytes are dropped: 0x100000001 with size 4
            /// gives 01 00 00 00, while size 8 keeps all of them.
            /// </summary>
            private byte[] ToBinaryByteArray(object o)
            {
                long val;
                if (o == null || (o is DBNull))
                {
                    try
                    {
                        val = long.Parse(_Null);
                    }
                    catch
                    {
                        val = 0;
                    }
                }
                else val = Convert.ToInt64(o);

                int size = _MaxFieldSize;
                if (size < 1)
                    size = 4;

                byte[] arr = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    arr[i] = (byte)(val & 0xffL);
                    val >>= 8;
                }

                return arr;
            }

            /// <summary>
            /// Converts to Int64 and takes its 8 bytes from BitConverter, which follow the
            /// machine's byte order (least significant first on common platforms), so the text
            /// always has 64 digits before padding and truncation. Right alignment reverses both
            /// byte and bit order to give most significant first. E.g. 5 with Right and no
            /// separators ends in "00000101", and MaxFieldSize 8 keeps exactly that; with Left it
            /// starts "10100000".
            /// </summary>
            private byte[] ToBitsByteArray(object o)
            {
                if (o == null || (o is DBNull))
                    return StringToByteArray(_Null);

                byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(o));

                IEnumerable<string> bits = (_FAlign == FieldAlign.Right) ?
                    bytes.Select(b => ByteToBitsReverse(b, _BitSeparator)).Reverse() :
                    bytes.Select(b => ByteToBits(b, _BitSeparator));

                string res = string.Join(_OctetSeparator, bits.ToArray());
                return StringToByteArray(res);
            }

            /// <summary>
            /// Same byte layout as the Bits form, two uppercase hex digits per byte. E.g. 300 with
            /// empty OctetSeparator gives "2C01000000000000" under Left and "000000000000012C"
            /// under Right, where MaxFieldSize 4 then keeps "012C".
            /// </summary>
            private byte[] ToHexByteArray(object o)
            {
                if (o == null || (o is DBNull))
                    return StringToByteArray(_Null);

                byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(o));

                IEnumerable<string> octets = (_FAlign == FieldAlign.Right) ?
                    bytes.Select(b => b.ToString("X2")).Reverse() :
                    bytes.Select(b => b.ToString("X2"));

                string res = string.Join(_OctetSeparator, octets.ToArray());

                return StringToByteArray(res);
            }

            /// <summary>
            /// Transform any byte to char
            /// </summary>
            /// <param name="b">byte code</param>
            /// <param name="separator">separator</param>
            /// <returns></returns>
            private static string ByteToBits(byte b, string separator)
            {
                // Emits the eight bits least significant first, joined by separator; e.g. 6 with
                // "-" gives "0-1-1-0-0-0-0-0".
                string[] arr ={
                                  (b & 0x01) == 0x00 ? "0" : "1",
                                  (b & 0x02) == 0x00 ? "0" : "1",
                                  (b & 0x04) == 0x00 ? "0" : "1",
                                  (b & 0x08) == 0x00 ? "0" : "1",
                                  (b & 0x10) == 0x00 ? "0" : "1",
                                  (b & 0x20) == 0x00 ? "0" : "1",
                                  (b & 0x40) == 0x00 ? "0" : "1",
                                  (b & 0x80) == 0x00 ? "0" : "1"
                              };

                return String.Join(separator, arr);
            }

            private static string ByteToBitsReverse(byte b, string separator)
            {
                // Emits the eight bits most significant first; e.g. 6 with an empty separator
                // gives "00000110".
                string[] arr ={
                                  (b & 0x80) == 0x00 ? "0" : "1",
                                  (b & 0x40) == 0x00 ? "0" : "1",
                                  (b & 0x20) == 0x00 ? "0" : "1",
                                  (b & 0x10) == 0x00 ? "0" : "1",
                                  (b & 0x08) == 0x00 ? "0" : "1",
                                  (b & 0x04) == 0x00 ? "0" : "1",
                                  (b & 0x02) == 0x00 ? "0" : "1",
                                  (b & 0x01) == 0x00 ? "0" : "1"
                              };

                return String.Join(separator, arr);
            }

            /// <summary>
            /// Pads to MinFieldSize, then, when MaxFieldSize is above 0, truncates on the side
            /// matching the alignment, unlike the other items that always keep the start. E.g.
            /// "ABCDEF" with maximum 4: Left keeps "ABCD", Right "CDEF", Center starts at (6-4)/2 =
            /// 1 and keeps "BCDE". None neither pads nor truncates.
            /// </summary>
            private byte[] StringToByteArray(string s)
            {
                switch (_FAlign)
                {
                    case FieldAlign.Left:
                        while (s.Length < _MinFieldSize)
                            s = s + _FillChar;

                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring(0, _MaxFieldSize);

                        break;

                    case FieldAlign.Right:
                        while (s.Length < _MinFieldSize)
                            s = _FillChar + s;

                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring(s.Length - _MaxFieldSize, _MaxFieldSize);
                        break;

                    case FieldAlign.Center:
                        while (s.Length < _MinFieldSize)
                            if (s.Length % 2 == 0)
                                s = _FillChar + s;
                            else s = s + _FillChar;
                        // With an odd surplus the extra character comes off the end: "ABCDE" with
                        // maximum 2 starts at (5-2)/2 = 1 and keeps "BC", dropping one character
                        // before and two after.
                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring((s.Length - _MaxFieldSize) / 2, _MaxFieldSize);
                        break;
                }

                return Encoding.GetEncoding(_CodePage).GetBytes(s);
            }
        }

        /// <summary>
        /// Bit field data type item
        /// </summary>
        [Serializable]
        public class FormatBitColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Contains one bit field description
            /// </summary>
            [Serializable]
            public class Field
            {
                #region private fields

                /// <summary>
                /// One rule: a cell matches when (value &amp; Mask) == Value. Text is the output in
                /// String mode and a number ORed into the result in Binary mode. Mask 0 with Value
                /// 0 matches every cell, and a Value with bits outside Mask never matches.
                /// </summary>
                private ulong _mask;
                private ulong _value;
                private string _text;

                #endregion

                #region public properties

                [XmlAttribute]
                public ulong Mask
                {
                    get { return _mask; }
                    set { _mask = value; }
                }

                [XmlAttribute]
                public ulong Value
                {
                    get { return _value; }
                    set { _value = value; }
                }

                [XmlAttribute]
                public String Text
                {
                    get { return _text; }
                    set { _text = value; }
                }
                #endregion
            }

            /// <summary>
            /// Rules are tested in list order, which decides the output when AllowConcatenation is
            /// false and only the first match is used.
            /// </summary>
            private List<Field> _fields = new List<Field>();
            private string _empty = string.Empty;
            /// <summary>
            /// When true every matching rule contributes; when false the loop stops after the first
            /// match.
            /// </summary>
            private bool _allowConcatenation = true;
            /// <summary>
            /// Inserted between texts of consecutive matches in String mode only; empty by default,
            /// so "A" and "B" join as "AB".
            /// </summary>
            private string _concatenationSeparator = string.Empty;

            public override string GetText()
            {
                return "Bit Column";
            }

            #region public properties
            public List<Field> Fields
            {
                get { return _fields; }
                set { _fields = value; }
            }

            /// <summary>
            /// Represents empty bit field  
            /// </summary>
            [XmlAttribute]
            public string Empty
            {
                get { return _empty; }
                set { _empty = value; }
            }

            /// <summary>
            /// Allow several bits be active simultaneously
            /// </summary>
            [XmlAttribute]
            public bool AllowConcatenation
            {
                get { return _allowConcatenation; }
                set { _allowConcatenation = value; }
            }

            [XmlAttribute]
            public string ConcatenationSeparator
            {
                get { return _concatenationSeparator; }
                set { _concatenationSeparator = value; }
            }
            #endregion
            #region private helper properties

            /// <summary>
            /// Null text as an unsigned number, 0 when it does not parse; the default "-" gives 0.
            /// </summary>
            private ulong LongNull
            {
                get
                {
                    ulong res;
                    if (UInt64.TryParse(_Null, out res))
                        return res;
                    return 0;
                }
            }

            /// <summary>
            /// Empty text as an unsigned number for Binary mode; the default empty string gives 0.
            /// </summary>
            private ulong LongEmpty
            {
                get
                {
                    ulong res;
                    if (UInt64.TryParse(_empty, out res))
                        return res;
                    return 0;
                }
            }
            #endregion
            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                ulong value;
                string val;
                switch (_Format)
                {
                    case IntFormat.String:
                        if (o == null || (o is DBNull))
                            val = _Null;
                        else
                        {
                            // Convert.ToUInt64 throws for negative numbers and non-numeric
                            // strings, so String and Binary output need a non-negative numeric
                            // cell.
                            value = Convert.ToUInt64(o);
                            StringBuilder res = new StringBuilder();

                            // E.g. rules {Mask 1, Value 1, "A"} and {Mask 2, Value 2, "B"} with
                            // separator "," map 3 to "A,B", 2 to "B" and 0 to Empty; with
                            // AllowConcatenation false, 3 gives "A".
                            foreach (Field field in _fields)
                                if ((value & field.Mask) == field.Value)
                                {
                                    if (res.Length != 0)
                                        res.Append(_concatenationSeparator);
                                    res.Append(field.Text);
                                    if (!_allowConcatenation)
                                        break;
                                }

                            val = res.Length == 0 ? _empty : res.ToString();
                        }

                        switch (_FAlign)
                        {
                            case FieldAlign.Left:
                                while (val.Length < _MinFieldSize)
                                    val += _FillChar;
                                break;
                            case FieldAlign.Right:
                                while (val.Length < _MinFieldSize)
                                    val = _FillChar + val;
                                break;
                            case FieldAlign.Center:
                                while (val.Length < _MinFieldSize)
                                    if (val.Length % 2 == 0)
                                        val = _FillChar + val;
                                    else val += _FillChar;
                                break;
                        }

                        // Truncation keeps the leftmost characters regardless of alignment.
                        if (_MaxFieldSize > 0 && val.Length > _MaxFieldSize)
                            val = val.Substring(0, _MaxFieldSize);

                        return Encoding.GetEncoding(_CodePage).GetBytes(val);
                    // Texts of matching rules are parsed as ulong and ORed together; a Text that
                    // does not parse is skipped but still counts as a match, so the result can be
                    // 0 rather than LongEmpty. hasValue stays true only while no rule has matched,
                    // and then LongEmpty is written.
                    case IntFormat.Binary:
                        if (o == null || (o is DBNull))
                            value = LongNull;
                        else
                        {
                            value = Convert.ToUInt64(o);

                            bool hasValue = true;
                            ulong result = 0;

                            foreach (Field field in _fields)
                                if ((value & field.Mask) == field.Value)
                                {
                                    hasValue = false;
                                    try
                                    {
                                        result |= ulong.Parse(field.Text);
                                    }
                                    catch
                                    {  // nop
                                    }
                                    if (!_allowConcatenation)
                                        break;
                                }
                            value = hasValue
                                        ? LongEmpty
                                        : result;
                        }

                        // Width is MaxFieldSize bytes, default 4, least significant first; e.g.
                        // result 0x0102 with MaxFieldSize 0 gives 02 01 00 00, and bits above the
                        // chosen width are dropped.
                        int bytes = _MaxFieldSize;
                        if (bytes < 1)
                            bytes = 4;

                        byte[] arr = new byte[bytes];
                        for (int i = 0; i < bytes; i++)
                        {
                            arr[i] = (byte)(value & 0xff);
                            value >>= 8;
                        }
                        return arr;
                    default:
                        return new byte[0];
                }
            }
        }

        /// <summary>
        /// Floating point number data type item
        /// </summary>
        [Serializable]
        public class FormatFloatColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Decimal separator placed into a copy of the current culture, used only by String
            /// mode.
            /// </summary>
            protected string _Separator = ".";
            /// <summary>
            /// Same joining roles as in the Int column item, used by Bits and Hex output.
            /// </summary>
            protected string _OctetSeparator = string.Empty;
            protected string _BitSeparator = string.Empty;
            /// <summary>
            /// Default custom numeric format: at least one integer digit and up to three decimals,
            /// so 2.5 gives "2.5", 1.23456 gives "1.235" and 7.0 gives "7".
            /// </summary>
            protected string _FloatFormat = "0.###;";

            #region public properties

            [XmlAttribute]
            public string Separator
            {
                get { return _Separator; }
                set { _Separator = value; }
            }

            [XmlAttribute]
            public string OctetSeparator
            {
                get { return _OctetSeparator; }
                set { _OctetSeparator = value; }
            }

            [XmlAttribute]
            public string BitSeparator
            {
                get { return _BitSeparator; }
                set { _BitSeparator = value; }
            }

            [XmlAttribute]
            public string FloatFormat
            {
                get { return _FloatFormat; }
                set { _FloatFormat = value; }
            }

            #endregion

            public override string GetText()
            {
                return "Float Column";
            }

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                switch (_Format)
                {
                    case IntFormat.String:
                        return ToStringByteArray(o);
                    case IntFormat.Binary:
                        return ToBinaryByteArray(o);
                    case IntFormat.Bits:
                        return ToBitsByteArray(o);
                    case IntFormat.Hex:
                        return ToHexByteArray(o);

                    default:
                        return new byte[0];
                }
            }

            private byte[] ToStringByteArray(object o)
            {
                string val;

                // Copies the current culture and replaces only its decimal separator, so grouping
                // and other symbols used by FloatFormat still follow the current culture; the copy
                // is rebuilt on every call.
                CultureInfo ci =
                    new CultureInfo(CultureInfo.CurrentCulture.Name) { NumberFormat = { NumberDecimalSeparator = _Separator } };

                // Only boxed float and double are formatted; decimal, integers and any other type
                // fall back to Null, just like null and DBNull.
                if (o == null || (o is DBNull))
                    val = _Null;
                else if (o is float)
                    val = ((float)o).ToString(_FloatFormat, ci);
                else if (o is double)
                    val = ((double)o).ToString(_FloatFormat, ci);
                else val = _Null;

                return StringToByteArray(val);
            }

            private byte[] ToBinaryByteArray(object o)
            {
                int bytes = _MaxFieldSize;
                if (bytes < 1)
                    bytes = 8;

                byte[] arr = new byte[bytes];
                for (int i = 0; i < bytes; i++)
                {
                    arr[i] = 0;
                }
                return arr;
            }


            /// <summary>
            /// Convert.ToInt64 rounds the number to the nearest integer, halves to even, before its
            /// bytes are taken, so the fraction is lost: 2.5 gives the bits of 2 and 3.5 those of
            /// 4. Layout and alignment then match the Int column item's Bits form.
            /// </summary>
            private byte[] ToBitsByteArray(object o)
            {
                if (o == null || (o is DBNull))
                    return StringToByteArray(_Null);

                byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(o));

                IEnumerable<string> bits = (_FAlign == FieldAlign.Right) ?
                    bytes.Select(b => ByteToBitsReverse(b, _BitSeparator)).Reverse() :
                    bytes.Select(b => ByteToBits(b, _BitSeparator));

                string res = string.Join(_OctetSeparator, bits.ToArray());
                return StringToByteArray(res);
            }

            /// <summary>
            /// Same rounding as the Bits form, then two uppercase hex digits per byte; e.g. 255.4
            /// becomes 255 and, under Left with no separator, "FF00000000000000".
            /// </summary>
            private byte[] ToHexByteArray(object o)
            {
                if (o == null || (o is DBNull))
                    return StringToByteArray(_Null);

                byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(o));

                IEnumerable<string> octets = (_FAlign == FieldAlign.Right) ?
                    bytes.Select(b => b.ToString("X2")).Reverse() :
                    bytes.Select(b => b.ToString("X2"));

                string res = string.Join(_OctetSeparator, octets.ToArray());

                return StringToByteArray(res);
            }

            /// <summary>
            /// Transform any byte to char
            /// </summary>
            /// <param name="b">byte code</param>
            /// <param name="separator">separator</param>
            /// <returns></returns>
            private static string ByteToBits(byte b, string separator)
            {
                // Least significant bit first, same as the Int column item's helper.
                string[] arr ={
                                  (b & 0x01) == 0x00 ? "0" : "1",
                                  (b & 0x02) == 0x00 ? "0" : "1",
                                  (b & 0x04) == 0x00 ? "0" : "1",
                                  (b & 0x08) == 0x00 ? "0" : "1",
                                  (b & 0x10) == 0x00 ? "0" : "1",
                                  (b & 0x20) == 0x00 ? "0" : "1",
                                  (b & 0x40) == 0x00 ? "0" : "1",
                                  (b & 0x80) == 0x00 ? "0" : "1"
                              };

                return String.Join(separator, arr);
            }

            private static string ByteToBitsReverse(byte b, string separator)
            {
                // Most significant bit first, used for Right alignment.
                string[] arr ={
                                  (b & 0x80) == 0x00 ? "0" : "1",
                                  (b & 0x40) == 0x00 ? "0" : "1",
                                  (b & 0x20) == 0x00 ? "0" : "1",
                                  (b & 0x10) == 0x00 ? "0" : "1",
                                  (b & 0x08) == 0x00 ? "0" : "1",
                                  (b & 0x04) == 0x00 ? "0" : "1",
                                  (b & 0x02) == 0x00 ? "0" : "1",
                                  (b & 0x01) == 0x00 ? "0" : "1"
                              };

                return String.Join(separator, arr);
            }

            /// <summary>
            /// Same alignment-aware padding and truncation as the Int column item: Left keeps the
            /// start, Right the end, Center the middle, None leaves the text unchanged.
            /// </summary>
            private byte[] StringToByteArray(string s)
            {
                switch (_FAlign)
                {
                    case FieldAlign.Left:
                        while (s.Length < _MinFieldSize)
                            s = s + _FillChar;

                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring(0, _MaxFieldSize);

                        break;

                    case FieldAlign.Right:
                        while (s.Length < _MinFieldSize)
                            s = _FillChar + s;

                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring(s.Length - _MaxFieldSize, _MaxFieldSize);
                        break;

                    case FieldAlign.Center:
                        while (s.Length < _MinFieldSize)
                            if (s.Length % 2 == 0)
                                s = _FillChar + s;
                            else s = s + _FillChar;
                        if (_MaxFieldSize > 0 && s.Length > _MaxFieldSize)
                            s = s.Substring((s.Length - _MaxFieldSize) / 2, _MaxFieldSize);
                        break;
                }

                return Encoding.GetEncoding(_CodePage).GetBytes(s);
            }
        }

        /// <summary>
        /// Text data type item
        /// </summary>
        [Serializable]
        public class FormatStrColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Pairs are applied in list order after padding and truncation, each to the previous
            /// result, so the final length can leave the Min/MaxFieldSize range: with MaxFieldSize
            /// 3, "a;b" and pair (";", "; ") gives "a; b". An empty or null Key makes
            /// String.Replace throw.
            /// </summary>
            private List<StringPair> _replacement = new List<StringPair>();

            public override string GetText()
            {
                return "String Column";
            }
            #region public properties

            public List<StringPair> Replacement
            {
                get { return _replacement; }
                set { _replacement = value; }
            }
            #endregion
            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                string val;

                // Non-string cells go through their own ToString, so numbers and dates follow the
                // current culture.
                if (o == null || (o is DBNull))
                    val = _Null;
                else val = o.ToString();

                switch (_FAlign)
                {
                    case FieldAlign.Left:
                        while (val.Length < _MinFieldSize)
                            val += _FillChar;
                        break;
                    case FieldAlign.Right:
                        while (val.Length < _MinFieldSize)
                            val = _FillChar + val;
                        break;
                    case FieldAlign.Center:
                        while (val.Length < _MinFieldSize)
                            if (val.Length % 2 == 0)
                                val = _FillChar + val;
                            else val += _FillChar;
                        break;
                }

                // Truncation keeps the leftmost characters whatever the alignment.
                if (_MaxFieldSize > 0 && val.Length > _MaxFieldSize)
                    val = val.Substring(0, _MaxFieldSize);

                foreach (StringPair replacement in _replacement)
                    val = val.Replace(replacement.Key, replacement.Value);

                return Encoding.GetEncoding(_CodePage).GetBytes(val);
            }
        }

        /// <summary>
        /// Date and Time data type item
        /// </summary>
        [Serializable]
        public class FormatDateTimeColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Custom pattern for DateTime.ToString with the current culture; '/' and ':' in it
            /// stand for that culture's date and time separators, so output can differ between
            /// machines.
            /// </summary>
            private string _dtFormat = "M/d/yyyy HH:mm:ss";

            public override string GetText()
            {
                return "Date Time Column";
            }
            #region public properties

            [XmlAttribute]
            public string dtFormat
            {
                get { return _dtFormat; }
                set { _dtFormat = value; }
            }
            #endregion
            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                string val = _Null;

                // Only a boxed DateTime is formatted; null, DBNull, strings and DateTimeOffset
                // values all produce Null.
                if (o is DateTime)
                    val = ((DateTime)o).ToString(_dtFormat);

                switch (_FAlign)
                {
                    case FieldAlign.Left:
                        while (val.Length < _MinFieldSize)
                            val += _FillChar;
                        break;
                    case FieldAlign.Right:
                        while (val.Length < _MinFieldSize)
                            val = _FillChar + val;
                        break;
                    case FieldAlign.Center:
                        while (val.Length < _MinFieldSize)
                            if (val.Length % 2 == 0)
                                val = _FillChar + val;
                            else val += _FillChar;
                        break;
                }

                if (_MaxFieldSize > 0 && val.Length > _MaxFieldSize)
                    val = val.Substring(0, _MaxFieldSize);

                return Encoding.GetEncoding(_CodePage).GetBytes(val);
            }
        }

        /// <summary>
        /// Binary data type item
        /// </summary>
        [Serializable]
        public class FormatBinaryColumnItem : FormatItemColumn
        {
            /// <summary>
            /// Joins decimal byte values in String mode and splits the Null text in Binary mode.
            /// </summary>
            private string _byteSeparator = ", ";

            public override string GetText()
            {
                return "Binary Column";
            }
            #region public properties

            [XmlAttribute]
            public string ByteSeparator
            {
                get { return _byteSeparator; }
                set { _byteSeparator = value; }
            }
            #endregion

            /// <summary>
            /// Convert field to array of byte
            /// </summary>
            /// <returns></returns>
            public override byte[] ToByteArray(object o)
            {
                // String mode writes the bytes as decimal text; Binary mode writes them raw, sized
                // by MinFieldSize and MaxFieldSize.
                string val = string.Empty;
                byte[] arr;
                switch (_Format)
                {
                    case IntFormat.String:
                        if (o == null || o is DBNull)
                            val = _Null;
                        else
                        {
                            // The cast needs a byte array and throws InvalidCastException
                            // otherwise. E.g. {1, 20, 255} with ", " gives "1, 20, 255"; an empty
                            // array gives an empty string, which is then only padded.
                            arr = (byte[])o;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                val += arr[i].ToString(CultureInfo.InvariantCulture);
                                if (i + 1 < arr.Length)
                                    val += _byteSeparator;
                            }
                        }

                        switch (_FAlign)
                        {
                            case FieldAlign.Left:
                                while (val.Length < _MinFieldSize)
                                    val += _FillChar;
                                break;
                            case FieldAlign.Right:
                                while (val.Length < _MinFieldSize)
                                    val = _FillChar + val;
                                break;
                            case FieldAlign.Center:
                                while (val.Length < _MinFieldSize)
                                    if (val.Length % 2 == 0)
                                        val = _FillChar + val;
                                    else val += _FillChar;
                                break;
                        }

                        // Truncation keeps the leftmost characters and can split a number: "1, 20,
                        // 255" with MaxFieldSize 6 gives "1, 20,".
                        if (_MaxFieldSize > 0 && val.Length > _MaxFieldSize)
                            val = val.Substring(0, _MaxFieldSize);

                        return Encoding.GetEncoding(_CodePage).GetBytes(val);
                    case IntFormat.Binary:
                        if (o == null || (o is DBNull))
                        {
                            // Null text is split on ByteSeparator and each piece parsed as a byte,
                            // unparsable pieces becoming 0: the default "-" yields {0}, and "1, 2"
                            // with ", " yields {1, 2}.
                            string[] tmp = Null.Split(new string[] { _byteSeparator }, StringSplitOptions.None);
                            arr = new byte[tmp.Length];
                            for (int i = 0; i < tmp.Length; i++)
                                if (!byte.TryParse(tmp[i], out arr[i]))
                                    arr[i] = 0;
                        }
                        else arr = (byte[])o;

                        // Shorter arrays are zero-padded at the end up to MinFieldSize and longer
                        // ones cut to MaxFieldSize when it is above 0, e.g. {7} with MinFieldSize
                        // 3 gives {7, 0, 0}; otherwise the cell's own array is returned, not a
                        // copy.
                        if (arr.Length < _MinFieldSize)
                        {
                            byte[] tmp = new byte[_MinFieldSize];
                            arr.CopyTo(tmp, 0);
                            return tmp;
                        }
                        else if (_MaxFieldSize > 0 && arr.Length > _MaxFieldSize)
                        {
                            byte[] tmp = new byte[_MaxFieldSize];
                            Array.Copy(arr, tmp, _MaxFieldSize);
                            return tmp;
                        }
                        else return arr;
                    default:
                        return new byte[0];
                }
            }
        }
        #endregion
    }
}
