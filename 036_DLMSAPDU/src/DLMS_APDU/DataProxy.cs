/*
 * DataProxy is the debugger view that Data names in DebuggerTypeProxy, showing the tag as an ETag
 * and the raw value. Data's Tag_ constants are taken from ETag, so renumbering a member here
 * changes the tag Data encodes.
 */
using System;

namespace DLMS_APDU
{
    public class DataProxy
    {
        Data _data;
        public DataProxy(Data data)
        { _data = data; }

        /// <summary>
        /// Enum.Parse on the numeric string also accepts tags with no ETag member and returns them
        /// as bare numbers.
        /// </summary>
        public ETag Tag { get { return (ETag)Enum.Parse(typeof(ETag), _data.Tag.ToString()); } }
        public object Value { get { return _data.Value; } }

        public enum ETag
        {
            Null_data = 0,
            Array_data = 1,
            Struct_data = 2,
            Boolean = 3,
            Bit_string = 4,
            Double_long = 5,
            Double_long_unsigned = 6,
            Octet_string = 9,
            Visible_string = 10,
            Bcd = 13,
            Integer = 15,
            Long = 16,
            Unsigned = 17,
            Long_unsigned = 18,
            Compact_array = 19,
            Long64 = 20,
            Long64_unsigned = 21,
            Enum = 22,
            Float32 = 23,
            Float64 = 24,
            Date_time = 25,
            Date = 26,
            Time = 27,
            Dont_care = 255
        }
    }
}
