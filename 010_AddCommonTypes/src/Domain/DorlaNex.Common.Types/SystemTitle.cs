/*
 * Represents a 13-character system title, three manufacturer characters followed by ten hex
 * digits, kept in three equivalent forms: a packed ulong, its parts, and text. On a little-endian
 * machine, the ulong's GetBytes order holds the three ASCII manufacturer bytes and then the 40-bit
 * id, most significant byte first. ParseUInt64Value and MakeUInt64Value convert between that
 * packing and the parts. Equality and hashing use only the ulong. Static helpers build title and
 * LDN strings, and FromLDN parses an LDN back into a title.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DorlaNex.Common.Types
{
    [Serializable]
    public class SystemTitle
    {
        private const int SYSTEM_TITLE_LENGTH = 13;

        private readonly ulong _value;

        private readonly string _manufacturerId;
        private readonly ulong _id;

        private readonly string _defaultLdn;

        private readonly string _stringValue;

        /// <summary>
        /// Any ulong is accepted; the text form is rebuilt with X10, so hex digits come out
        /// uppercase.
        /// </summary>
        public SystemTitle(ulong value)
        {
            _value = value;

            ParseUInt64Value(value, out _manufacturerId, out _id);

            _defaultLdn = MakeDefaultLdn(_manufacturerId, _id);
            _stringValue = _manufacturerId + _id.ToString("X10", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expects exactly the 8 bytes GetBytes produces, read in the machine's byte order, so
        /// GetBytes output round-trips.
        /// </summary>
        public SystemTitle(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value.Length != 8)
            {
                throw new ArgumentException("value");
            }

            _value = BitConverter.ToUInt64(value, 0);

            ParseUInt64Value(_value, out _manufacturerId, out _id);

            _defaultLdn = MakeDefaultLdn(_manufacturerId, _id);
            _stringValue = _manufacturerId + _id.ToString("X10", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text is kept as given for ToString, so lowercase hex stays lowercase, while ==,
        /// Equals and the hash compare the ulong and ignore case. Null or empty throws
        /// ArgumentNullException and a wrong length throws ArgumentException. Parse and packing
        /// errors are rewrapped as ArgumentException with the cause inside. For example,
        /// ABC000000002A gives manufacturer ABC and id 42.
        /// </summary>
        public SystemTitle(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            if (value.Length != SYSTEM_TITLE_LENGTH)
            {
                throw new ArgumentException(String.Format("Length must be {0} characters", SYSTEM_TITLE_LENGTH), "value");
            }

            try
            {
                _manufacturerId = value.Substring(0, 3);
                _id = UInt64.Parse(value.Substring(3, 10), NumberStyles.AllowHexSpecifier);

                _value = MakeUInt64Value(_manufacturerId, _id);

                _defaultLdn = MakeDefaultLdn(_manufacturerId, _id);
                _stringValue = value;
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("Invalid format", "value", ex);
            }
            catch (FormatException ex)
            {
                throw new ArgumentException("Invalid format", "value", ex);
            }
            catch (OverflowException ex)
            {
                throw new ArgumentException("Invalid format", "value", ex);
            }
            catch (RankException ex)
            {
                throw new ArgumentException("Invalid format", "value", ex);
            }
        }

        public string ManufacturerId
        {
            get { return _manufacturerId; }
        }

        /// <summary>
        /// Bytes 0–2 are the manufacturer. Reversing the array and masking 40 bits reads bytes 3–7
        /// as a big-endian id. Bytes 41 42 43 00 00 00 00 2A give ABC and 42.
        /// </summary>
        private static void ParseUInt64Value(ulong value, out String manufacturerId, out ulong id)
        {
            Byte[] systemTitleBytes = BitConverter.GetBytes(value);
            manufacturerId = Encoding.ASCII.GetString(systemTitleBytes, 0, 3);

            Array.Reverse(systemTitleBytes);
            id = BitConverter.ToUInt64(systemTitleBytes, 0) & 0x00FFFFFFFFFFUL;
        }

        /// <summary>
        /// Writes the id big-endian into the eight bytes, then overwrites the first three with the
        /// manufacturer, so id bits above the low 40 are dropped.
        /// </summary>
        private static ulong MakeUInt64Value(string manufacturerId, ulong id)
        {
            Byte[] systemTitleBytes = BitConverter.GetBytes(id);
            Array.Reverse(systemTitleBytes);

            Byte[] manufacturerIdBytes = Encoding.ASCII.GetBytes(manufacturerId);
            Array.Copy(manufacturerIdBytes, 0, systemTitleBytes, 0, 3);
            
            return BitConverter.ToUInt64(systemTitleBytes, 0);
        }

        /// <summary>
        /// Calls ToString, so converting a null SystemTitle throws NullReferenceException.
        /// </summary>
        public static implicit operator string(SystemTitle value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Although implicit, this parses, so an invalid string throws ArgumentException wherever
        /// the conversion happens.
        /// </summary>
        public static implicit operator SystemTitle(string value)
        {
            return new SystemTitle(value);
        }

        public static implicit operator SystemTitle(ulong value)
        {
            return new SystemTitle(value);
        }

        public static implicit operator ulong(SystemTitle value)
        {
            return value._value;
        }

        /// <summary>
        /// Casting to object keeps the null checks from calling this operator again; two nulls are
        /// equal through ReferenceEquals.
        /// </summary>
        public static bool operator ==(SystemTitle v1, SystemTitle v2)
        {
            if (ReferenceEquals(v1, v2))
            {
                return true;
            }

            if ((object)v1 == null || (object)v2 == null)
            {
                return false;
            }

            return v1._value == v2._value;
        }

        public static bool operator !=(SystemTitle v1, SystemTitle v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Returns the 40-bit id part without the manufacturer.
        /// </summary>
        public ulong GetSerialNumber()
        {
            return _id;
        }

        public string GetDefaultLdn()
        {
            return _defaultLdn;
        }

        public byte[] GetBytes()
        {
            return BitConverter.GetBytes(_value);
        }

        /// <summary>
        /// A serial number above 40 bits produces more than ten hex digits, so the string
        /// constructor rejects the length with ArgumentException.
        /// </summary>
        public static SystemTitle FromSerialNumber(string manufacturerId, UInt64 serialNumber)
        {
            return new SystemTitle(manufacturerId + serialNumber.ToString("X10"));
        }

        public static int Length()
        {
            return SYSTEM_TITLE_LENGTH;
        }

        /// <summary>
        /// Pads the decimal id to at least 13 digits, so ABC and 42 give ABC0000000000042. A
        /// title's id has at most 40 bits, which is at most 13 digits, so LDNs made from titles are
        /// 16 characters.
        /// </summary>
        public static string MakeDefaultLdn(string manufacturerId, UInt64 id)
        {
            if (manufacturerId.Length != 3)
            {
                throw new ArgumentException("lenght of manufacturerID must be 3");
            }

            return string.Format("{0}{1:D13}", manufacturerId, id);
        }

        /// <summary>
        /// A length of 8–16 sets the padded width to length minus 3, so ABC, 42 and 8 give
        /// ABC00042; D is only a minimum, so a longer id exceeds the length.
        /// </summary>
        public static string MakeLdn(string manufacturerId, UInt64 id, int length)
        {
            if (manufacturerId.Length != 3)
            {
                throw new ArgumentException("lenght of manufacturerID must be 3");
            }

            if (length > 16 || length < 8)
            {
                throw new ArgumentException("invalid lenght");
            }

            return string.Format("{0}{1:D" + (length - 3) + "}", manufacturerId, id);
        }

        /// <summary>
        /// Builds the 13-character text form without creating an instance; ids above 40 bits give a
        /// longer string.
        /// </summary>
        public static string MakeSystemTitle(string manufacturerId, ulong id)
        {
            if (manufacturerId.Length != 3)
            {
                throw new ArgumentException("lenght of manufacturerID must be 3");
            }

            return string.Format("{0}{1:X10}", manufacturerId, id);
        }

        /// <summary>
        /// Accepts an LDN with an optional :port suffix, cut at the last colon unless that colon is
        /// the first character. The remaining 4–16 characters are the manufacturer plus an id. Any
        /// parsing failure is rewrapped as ArgumentException.
        /// </summary>
        public static SystemTitle FromLDN(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value", "Parameter cannot be Null or Empty");
            }

            var portDelimiterIndex = value.LastIndexOf(':');

            // cutting port number if any
            if (portDelimiterIndex > 0)
            {
                value = value.Substring(0, portDelimiterIndex);
            }

            if (value.Length <= 3 || value.Length > 16)
            {
                throw new ArgumentException("Parameter length must be between 4 and 16 characters", "value");
            }

            try
            {
                string manufacturerId = value.Substring(0, 3);
                ulong id;

                // For this manufacturer, the next five characters are taken as raw ASCII bytes,
                // reversed so the first becomes most significant. For example, 12345 yields id
                // 0x3132333435, packed as bytes 31 32 33 34 35. Fewer than five characters throw,
                // and any beyond the fifth are ignored.
                if (manufacturerId.Equals("SAG"))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(value.Substring(3, 5));
                    Array.Reverse(bytes);
                    byte[] arr = new byte[8];
                    bytes.CopyTo(arr, 0);
                    id = BitConverter.ToUInt64(arr, 0);
                }
                else
                {
                    // Decimal id, so ABC0000000000042 yields 42 and the title ABC000000002A.
                    id = ulong.Parse(value.Substring(3));
                }

                return new SystemTitle(MakeUInt64Value(manufacturerId, id));
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("Parameter have invalid format", "value", ex);
            }
            catch (FormatException ex)
            {
                throw new ArgumentException("Parameter have invalid format", "value", ex);
            }
            catch (OverflowException ex)
            {
                throw new ArgumentException("Parameter have invalid format", "value", ex);
            }
            catch (RankException ex)
            {
                throw new ArgumentException("Parameter have invalid format", "value", ex);
            }
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        /// <summary>
        /// Accepts a SystemTitle, a boxed ulong compared with the packed value, or a string parsed
        /// as a 13-character title; a string that fails to parse gives false instead of throwing.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SystemTitle)
            {
                return _value.Equals(((SystemTitle)obj)._value);
            }

            if (obj is UInt64)
            {
                return _value.Equals((UInt64)obj);
            }

            if (obj is String)
            {
                try
                {
                    return Equals(new SystemTitle((String)obj));
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text as given to the string constructor, or the uppercase form built by the
        /// other constructors.
        /// </summary>
        public override string ToString()
        {
            return _stringValue;
        }
    }
}
