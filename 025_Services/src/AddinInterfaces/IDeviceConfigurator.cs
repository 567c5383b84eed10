/*
 * Define the data shapes exchanged when configuring devices: tariff schedule references, indexed
 * values, collector settings, threshold monitors, and extended register requests and responses.
 * Several types hold a six-byte logical name as a byte array marked XmlIgnore and expose it again
 * as a long XmlAttribute, so XmlSerializer writes the name as one number and rebuilds the array on
 * read. The long packs the six bytes big-endian, with byte 0 highest. AttributeData compares and
 * hashes only its attribute descriptor, so it can key a dictionary or set by class, attribute and
 * logical name.
 */
using System;
using System.Xml.Serialization;
using Add.Tariff;
using Add.MELTARIX;

namespace Add.IDevCfg
{
    /// <summary>
    /// Информация об одном тарифном расписании
    /// </summary>
    [Serializable]
    public struct TTariffBody
    {
        [XmlIgnore]
        public int err_status;
        /// <summary>
        /// Логическое имя в формате массива 12 00 00 00
        /// </summary>
        [XmlIgnore]
        public byte[] AC_lognameId;
        /// <summary>
        /// Логическое имя в формате массива 15 00 00 00
        /// </summary>
        [XmlIgnore]
        public byte[] SD_lognameId;
        [XmlIgnore]
        public Activity_calendar ACalendar;
        [XmlIgnore]
        public Special_days_table Specials;
        [XmlAttribute]
        public long lnAC
        {
            get
            {
                if (AC_lognameId == null)
                    return 0;
                // Byte 5 is the lowest byte and byte 0 is multiplied by 2^40, so {1,2,3,4,5,6}
                // reads as 0x010203040506; a null array reads as 0, and an array shorter than six
                // bytes throws.
                return AC_lognameId[5] + AC_lognameId[4] * (long)0x100 + AC_lognameId[3] * (long)0x10000 +
                    AC_lognameId[2] * (long)0x1000000 + AC_lognameId[1] * (long)0x100000000 + AC_lognameId[0] * (long)0x100000000
                    * (long)0x100;
            }
            set
            {
                // The setter allocates a six-byte array when none exists and keeps only the low 48
                // bits of value, so 0x1000000000000 stores six zero bytes.
                if (AC_lognameId == null)
                    AC_lognameId = new byte[6];
                AC_lognameId[0] = (byte)((value >> 8 * 5) & 0xFF);
                AC_lognameId[1] = (byte)((value >> 8 * 4) & 0xFF);
                AC_lognameId[2] = (byte)((value >> 8 * 3) & 0xFF);
                AC_lognameId[3] = (byte)((value >> 8 * 2) & 0xFF);
                AC_lognameId[4] = (byte)((value >> 8) & 0xFF);
                AC_lognameId[5] = (byte)((value >> 8 * 0) & 0xFF);
            }
        }
        [XmlAttribute]
        public long lnSD
        {
            get
            {
                // Same packing as lnAC, applied to SD_lognameId.
                if (SD_lognameId == null)
                    return 0;
                return SD_lognameId[5] + SD_lognameId[4] * (long)0x100 + SD_lognameId[3] * (long)0x10000 +
                    SD_lognameId[2] * (long)0x1000000 + SD_lognameId[1] * (long)0x100000000 + SD_lognameId[0] * (long)0x100000000
                    * (long)0x100;
            }
            set
            {
                if (SD_lognameId == null)
                    SD_lognameId = new byte[6];
                SD_lognameId[0] = (byte)((value >> 8 * 5) & 0xFF);
                SD_lognameId[1] = (byte)((value >> 8 * 4) & 0xFF);
                SD_lognameId[2] = (byte)((value >> 8 * 3) & 0xFF);
                SD_lognameId[3] = (byte)((value >> 8 * 2) & 0xFF);
                SD_lognameId[4] = (byte)((value >> 8) & 0xFF);
                SD_lognameId[5] = (byte)((value >> 8 * 0) & 0xFF);
            }
        }
    }

    /// <summary>
    /// объект данных с индексом
    /// </summary>
    [Serializable]
    public class DataValues
    {
        [XmlAttribute]
        public int number;
        [XmlAttribute]
        public long value;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// fills the attributes.
        /// </summary>
        public DataValues()
        {
            this.number = 0;
            this.value = 0;
        }

        public DataValues(int number1, long value1)
        {
            this.number = number1;
            this.value = value1;
        }
    }

    /// <summary> 
    /// Информация об одном объекте Restricted data collector
    /// </summary>
    [Serializable]
    public class RDCValues
    {
        [XmlAttribute]
        public int number;
        [XmlAttribute]
        public byte switch_flag;
        [XmlAttribute]
        public int time_interval;

        /// <summary>
        /// Parameterless for XmlSerializer, as in DataValues.
        /// </summary>
        public RDCValues()
        {
            this.number = 0;
            this.switch_flag = 0;
            this.time_interval = 0;
        }

        public RDCValues(int number1, byte switch_flag1, int time_interval1)
        {
            this.number = number1;
            this.switch_flag = switch_flag1;
            this.time_interval = time_interval1;
        }
    }

    /// <summary>
    /// Контроллер режима регистрации по порогам
    /// </summary>
    [Serializable]
    public class RegMon
    {
        [XmlAttribute]
        public int number;
        [XmlAttribute]
        public long Value;
        [XmlIgnore]
        public byte[] ScriptLnUp; //102 00 00 00
        [XmlAttribute]
        public short ScriptSelectorUp;
        [XmlIgnore]
        public byte[] ScriptLnDown; //103 00 00 00
        [XmlAttribute]
        public short ScriptSelectorDown;

        [XmlAttribute]
        public long lnUp
        {
            set
            {
                // The expression groups as (value >> 40) & 0xFF, since * binds before >> and >>
                // before &. Unlike the TTariffBody setters, this one does not allocate, so
                // ScriptLnUp must already hold at least six bytes.
                ScriptLnUp[0] = (byte)(value >> 8 * 5 & 0xFF);//102
                ScriptLnUp[1] = (byte)(value >> 8 * 4 & 0xFF);
                ScriptLnUp[2] = (byte)(value >> 8 * 3 & 0xFF);
                ScriptLnUp[3] = (byte)(value >> 8 * 2 & 0xFF);
                ScriptLnUp[4] = (byte)(value >> 8 * 1 & 0xFF);
                ScriptLnUp[5] = (byte)(value >> 8 * 0 & 0xFF);
            }
            get
            {
                // Reads ScriptLnUp big-endian as lnAC does, but a null ScriptLnUp throws here
                // rather than giving 0.
                return ScriptLnUp[5] + ScriptLnUp[4] * (long)0x100 + ScriptLnUp[3] * (long)0x10000 + ScriptLnUp[2] * (long)0x1000000 +
                    ScriptLnUp[1] * (long)0x100000000 + ScriptLnUp[0] * (long)0x100000000 * (long)0x100;
            }
        }

        [XmlAttribute]
        public long lnDown
        {
            set
            {
                // Same packing into ScriptLnDown, which must likewise already be six bytes long.
                ScriptLnDown[0] = (byte)(value >> 8 * 5 & 0xFF);//103
                ScriptLnDown[1] = (byte)(value >> 8 * 4 & 0xFF);
                ScriptLnDown[2] = (byte)(value >> 8 * 3 & 0xFF);
                ScriptLnDown[3] = (byte)(value >> 8 * 2 & 0xFF);
                ScriptLnDown[4] = (byte)(value >> 8 * 1 & 0xFF);
                ScriptLnDown[5] = (byte)(value >> 8 * 0 & 0xFF);
            }
            get
            {
                return ScriptLnDown[5] + ScriptLnDown[4] * (long)0x100 + ScriptLnDown[3] * (long)0x10000 + ScriptLnDown[2] * (long)0x1000000 +
                    ScriptLnDown[1] * (long)0x100000000 + ScriptLnDown[0] * (long)0x100000000 * (long)0x100;
            }
        }

        public RegMon()
        {
            number = 0;
            Value = 0;
            // The default constructor gives both script arrays six zero bytes, so lnUp and lnDown
            // work at once and read as 0.
            ScriptLnUp = new byte[6];
            ScriptLnDown = new byte[6];
            ScriptSelectorUp = 0;
            ScriptSelectorDown = 0;
        }

        /// <summary>
        /// This constructor stores the caller's arrays as given, with no copy and no length check,
        /// so the caller decides whether lnUp and lnDown can be used.
        /// </summary>
        public RegMon(int number1, long Value1, byte[] ScriptLnUp1, short ScriptSelectorUp1, byte[] ScriptLnDown1, short ScriptSelectorDown1)
        {
            this.number = number1;
            this.Value = Value1;
            this.ScriptLnUp = ScriptLnUp1;
            this.ScriptSelectorUp = ScriptSelectorUp1;
            this.ScriptLnDown = ScriptLnDown1;
            this.ScriptSelectorDown = ScriptSelectorDown1;
        }
    }

    /// <summary>
    /// A list of responces
    /// </summary>
    [Serializable]
    public class extended_register_responces
    {
        public extended_register_responce[] exregresp;

        public extended_register_responces()
        {
        }
    }

    [Serializable]
    public class extended_register_responce
    {
        public int dev_id;
        public byte[] logical_name;
        public sbyte attr_id;
        public object value;
        public sbyte scaler;
        public string unit;
        public Nullable<DateTime> capture_time;
        public string error_text;

        public extended_register_responce()
        {
        }
    }

    [Serializable]
    public class extended_register_request
    {
        public byte[] logical_name;
        public sbyte attr_id;
        public bool high_priority;
        public short class_id;

        public extended_register_request()
        {
        }
    }

    [Serializable]
    /// <summary>
    /// A structure whicn contains attribute prossible values
    /// </summary>
    public struct AttributeData
    {
        public string ConfigName;
        public Guid MessageId;
        public Cosem_Attribute_Descriptor_With_Selection Attribute;
        public SelraNix.Data Data;
        public override bool Equals(object obj)
        {
            // obj must be a boxed AttributeData, since the cast throws for null or any other type.
            Cosem_Attribute_Descriptor_With_Selection at  = ((AttributeData)obj).Attribute;
            // Only the descriptor's attribute id, class id and first six logical-name bytes are
            // compared; ConfigName, MessageId and Data play no part, and both LogicalName arrays
            // need at least six bytes.
            return (
                (Attribute.AttributeId == at.AttributeId) &&
                (Attribute.ClassId == at.ClassId) &&
                (Attribute.LogicalName[0] == at.LogicalName[0]) &&
                (Attribute.LogicalName[1] == at.LogicalName[1]) &&
                (Attribute.LogicalName[2] == at.LogicalName[2]) &&
                (Attribute.LogicalName[3] == at.LogicalName[3]) &&
                (Attribute.LogicalName[4] == at.LogicalName[4]) &&
                (Attribute.LogicalName[5] == at.LogicalName[5]));
        }

        public override int GetHashCode()
        {
            // The hash mixes only the fields that Equals compares, which keeps the two consistent.
            // The XOR of bytes 0 to 2 goes in the top byte, bytes 3 to 5 fill the lower three, and
            // the result is XORed with ClassId << 8 | AttributeId. For name {1,2,3,4,5,6}, class 3
            // and attribute 2, 1^2^3 is 0, giving 0x040506, and 0x040506 ^ 0x0302 is 0x040604.
            return ((Attribute.LogicalName[0] ^ Attribute.LogicalName[1] ^ Attribute.LogicalName[2]) << 24 |
                (Attribute.LogicalName[3] << 16) |
                (Attribute.LogicalName[4] << 8) |
                (Attribute.LogicalName[5])) ^
                ((Attribute.ClassId << 8) | (ushort)Attribute.AttributeId);
        }
    }
}
