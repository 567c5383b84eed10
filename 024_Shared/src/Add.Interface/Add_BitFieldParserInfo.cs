using System;
using System.Text;
using Add.MELTARIX;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Linq;


namespace Add.DevTypeRef.BitFieldParser
{
    /// <summary>
    /// Structure for Bitfield parsing
    /// </summary>
    [Serializable]
    public struct BitFieldInfo : IXmlSerializable
    {

        /// <summary>
        /// The name of the BitField
        /// </summary>
        public string Name;
        /// <summary>
        /// The type of the bitfield. Possible values are Alarm, NoAlarm, State.
        /// </summary>
        public Add.MELTARIX.StateType StateType;

        /// <summary>
        /// The text of the bitfield
        /// </summary>
        public string Value;

        /// <summary>
        /// The value as a UInt64 (unsigned 64-bit integer)
        /// </summary>
        public UInt64 NumericValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public BitFieldInfo(string name, string value, Add.MELTARIX.StateType stateType)
        {
            this.Name = name;
            this.Value = value;
            this.StateType = stateType;
            // A struct constructor must assign every field; the parser fills in NumericValue
            // afterwards.
            this.NumericValue = 0;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example output: "Door = Open - Alarm".
            return string.Format("{0} = {1} - {2}", Name, Value, StateType);
        }

        #region IXmlSerializable

        /// <summary>
        /// Implementation of IXmlSerializable
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Implementation of IXmlSerializable
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A fresh reader has no current node yet; one Read moves it onto the first node.
            if ( reader.ReadState == ReadState.Initial )
            {
                reader.Read();
            }
            // Reads the whole current element with its children and moves the reader past it. The
            // reader must be on an element, otherwise rn is null.
            XElement rn = XNode.ReadFrom(reader) as XElement;

            // Subelements missing from the XML leave their field unchanged. This is how Name and
            // Value stay null after WriteXml skipped them.
            foreach ( XElement sub in rn.Elements() )
            {
                switch ( sub.Name.ToString() )
                {
                    case "Name":
                        this.Name = sub.Value;
                        break;
                    case "Value":
                        this.Value = sub.Value;
                        break;
                    case "StateType":
                        // Enum.Parse is case-sensitive here and throws on a name that is not a
                        // StateType member. A numeric string is also accepted.
                        this.StateType = (StateType)Enum.Parse(typeof(StateType), sub.Value);
                        break;
                    case "NumericValue":
                        // Convert.ToUInt64 uses the current culture and throws on empty, negative
                        // or out-of-range text.
                        this.NumericValue = Convert.ToUInt64(sub.Value);
                        break;
                    default:
                        // Any other child element aborts the read instead of being skipped.
                        throw new XmlException(string.Format("Unknown subElement: {0}.", sub.Name));
                }
            }
        }

        /// <summary>
        /// Implementation of IXmlSerializable
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // Null or empty Name and Value are not written. When read back, they stay unset rather
            // than becoming an empty string.
            if ( !string.IsNullOrEmpty(this.Name) ) writer.WriteElementString("Name", this.Name);
            if ( !string.IsNullOrEmpty(this.Value) ) writer.WriteElementString("Value", this.Value);
            writer.WriteElementString("StateType", this.StateType.ToString());
            writer.WriteElementString("NumericValue", this.NumericValue.ToString());
        }

        #endregion
    }

    /// <summary>
    /// This class holds a method to parse a byte array representing a bitfield into readable text.
    /// </summary>
    public class BitFieldParser
    {
        /// <summary>
        /// Get specified bits from a byte array.
        /// </summary>
        /// <param name="offs">Offset in bits</param>
        /// <param name="len">Length in bits</param>
        /// <param name="value">byte[] to read from</param>
        /// <returns>the value of the filed</returns>
        private static UInt64 GetField(int offs, int len, byte[] value)
        {
            if ( offs < 0 )
            {
                throw new ArgumentOutOfRangeException("offs", offs, "Bit field offset is less than zero");
            }
            // len 0 is accepted and always yields 0 after masking.
            if ( len < 0 || len >= 64)
            {
                throw new ArgumentOutOfRangeException("len", len, "Bit field length should between 0 and 63");
            }

            // Example: offs 5 and len 6 give index0 0, shift0 5 and end bit 11, so index1 is 1.
            // The result takes bits 5..7 of byte 0 and bits 0..2 of byte 1.
            int index0 = offs / 8;                    // first byte
            int shift0 = offs % 8;                      // shift first byte value
            int index1 = (offs + len) / 8;      // last byte
            // When the field ends exactly on a byte boundary, the end position points at the next
            // byte, so step back one. For example, offs 0 and len 8 read only byte 0.
            if ( ((offs + len) % 8) == 0 ) index1--;            
            if ( value.Length <= index1 )
            {
                throw new ArgumentOutOfRangeException("value", "Bit field offset + length is less than value size");
            }

            // Bits below shift0 in the first byte are shifted out, so bit offs lands at bit 0 of
            // the result.
            UInt64 result = (Byte)(value[index0] >> shift0);    // first byte
            for ( int i = 1; i <= index1 - index0; i++ )
            {
                // Each later byte moves up 8 bits, less the bits dropped from the first byte, so
                // byte index0+1 starts at result bit 8 - shift0.
                result |= (UInt64)value[index0 + i] << (8 * i - shift0);
            }

            // Masks the result to len bits; len 6 keeps 0x3F. len is capped at 63 above because a
            // ulong shift count of 64 wraps to 0, which would turn the mask into 0.
            return result & ((ulong)1 << len) - 1;
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Byte value)
        {
            return Parse(bitField, new byte[] { value });
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, sbyte value)
        {
            // The cast keeps the two's-complement bit pattern, so -1 parses as all eight bits set.
            return Parse(bitField, new byte[] { (byte)value });
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, UInt16 value)
        {
            // BitConverter uses the host byte order. On little-endian hosts, bit offset 0 is the
            // least significant bit of the value.
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Int16 value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, UInt32 value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Int32 value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }      

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, UInt64 value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Int64 value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, bool value)
        {
            // A bool becomes a single byte.
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Char value)
        {
            // A Char becomes its two-byte UTF-16 code unit.
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Double value)
        {
            // Fields are cut from the IEEE 754 bit pattern, not from the numeric value.
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Single value)
        {
            return Parse(bitField, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, String value)
        {
            // ASCII encoding gives one byte per character and replaces characters outside 0..127
            // with '?'. A null string throws.
            return Parse(bitField, System.Text.Encoding.ASCII.GetBytes(value));
        }

        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, Char[] value)
        {
            return Parse(bitField, System.Text.Encoding.ASCII.GetBytes(value));
        }


        /// <summary>
        /// Parse the bitfield.
        /// </summary>
        /// <param name="bitField">The bitfield</param>
        /// <param name="value">The value to parse the bitfield with</param>
        /// <returns>The results of the parser</returns>
        public static BitFieldInfo[] Parse(x_Field[] bitField, byte[] value)
        {
            BitFieldInfo[] result = new BitFieldInfo[bitField.Length];
            for ( int i = 0; i < bitField.Length; i++ )
            {
                // These defaults remain when no table entry matches: text "?" and StateType.State.
                result[i] = new BitFieldInfo(bitField[i].Name, "?", StateType.State);
                // Bits set in Mask are cleared from the extracted value before it is matched
                // against the value table.
                result[i].NumericValue = GetField(bitField[i].offs, bitField[i].Len, value) & ~bitField[i].Mask;

                for ( int j = 0; j < bitField[i].Values.Length; j++ )
                {
                    // NumericValue stays below 2^63 because GetField limits len to 63, so the cast
                    // to long never changes its sign.
                    if ( bitField[i].Values[j].V == (long)result[i].NumericValue )
                    {
                        result[i].Value = bitField[i].Values[j].txt;

                        // Only "A" and "N" change the state type; any other S keeps State. The
                        // first matching entry wins because of the break below.
                        if ( bitField[i].Values[j].S == "A" )
                        {
                            result[i].StateType = StateType.Alarm;
                        }
                        if ( bitField[i].Values[j].S == "N" )
                        {
                            result[i].StateType = StateType.NoAlarm;
                        }
                        break;
                    }
                }
            }

            return result;
        }
    }
}
