/*
 * Describes one profile object by class id, attribute index, data index and a six-byte logical
 * name. XML serialization carries that name as the numeric ln attribute.
 */
using System;
using System.Xml.Serialization;
using SelraNix;

namespace Add.Interfaces
{
    [Serializable]
    public class ProfileObj
    {
        [XmlAttribute]
        public long ln
        {
            // Reads the six bytes big-endian into one number, so bytes {0,0,0,0,1,2} give 1*256 +
            // 2 = 258. logical_name must already hold six bytes.
            get { return logical_name[5] + logical_name[4] * 256L + logical_name[3] * 65536L + logical_name[2] * 16777216L + logical_name[1] * 4294967296L + logical_name[0] * 1099511627776L; }
            set
            {
                // Allocates the array on first set, as happens when XML deserialization assigns
                // ln. Only the low 48 bits of the value are kept.
                if (logical_name == null) logical_name = new byte[6];
                logical_name[0] = (byte)((value >> 40) & 255L);
                logical_name[1] = (byte)((value >> 32) & 255L);
                logical_name[2] = (byte)((value >> 24) & 255L);
                logical_name[3] = (byte)((value >> 16) & 255L);
                logical_name[4] = (byte)((value >> 8) & 255L);
                logical_name[5] = (byte)(value & 255L);
            }
        }

        [XmlAttribute]
        public short class_id;
        
        [XmlAttribute]
        public sbyte attribute_index;
        
        [XmlAttribute]
        public short data_index;

        [XmlIgnore]
        public byte[] logical_name;
        
        [XmlAttribute]
        public int number;

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes it as a child element rather than an
        /// attribute.
        /// </summary>
        public byte AttrAccessId;
    }
}
