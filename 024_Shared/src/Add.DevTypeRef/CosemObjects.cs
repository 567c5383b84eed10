using System;
using System.Linq;
using System.Xml.Serialization;
using Add.MELTARIX;

namespace Add.DevTypeRef
{
    /// <summary>
    /// COSEM interface classes that the device type reference treats apart.
    /// </summary>
    public enum CosemClasses : ushort
    {
        /// <summary>
        /// Cosem_RegisterInfo always starts with DLMS_CLASS_ID_REGISTER, even when it describes a
        /// class 4 or 5 object.
        /// </summary>
        DLMS_CLASS_ID_REGISTER = 3,
        DLMS_CLASS_ID_EXTENDED_REGISTER = 4,
        DLMS_CLASS_ID_DEMAND_REGISTER = 5,
        /// <summary>
        /// Manufacturer specific class of the parameter list (0,0,128,2,2,2)
        /// </summary>
        DLMS_CLASS_ID_PARAMETERLIST = 128
    }

    /// <summary>
    /// A named reference of a device type file: resource, interface, category.
    /// </summary>
    [Serializable]
    public struct SimpleRef
    {
        [XmlAttribute]
        public int Id;

        [XmlAttribute]
        public string Name;
    }

    /// <summary>
    /// A configuration that a device type supports.
    /// </summary>
    [Serializable]
    public class Config
    {
        [XmlAttribute]
        public string Name;
    }

    /// <summary>
    /// A service that a device type supports.
    /// </summary>
    [Serializable]
    public class Service
    {
        [XmlAttribute]
        public string Name;
    }

    /// <summary>
    /// A value of a bit field: V - the value, txt - its text, S - its state ("A" alarm, "N" no alarm).
    /// </summary>
    [Serializable]
    public struct x_Value
    {
        [XmlAttribute]
        public long V;

        [XmlAttribute]
        public string txt;

        [XmlAttribute]
        public string S;
    }

    /// <summary>
    /// A bit field of a value: offset and length in bits, the mask of the bits to skip, the values.
    /// </summary>
    [Serializable]
    public class x_Field
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public int offs;

        [XmlAttribute]
        public int Len;

        [XmlAttribute]
        public ulong Mask;

        /// <summary>
        /// Starts empty, unlike the BitField and CodeEvent arrays elsewhere, which stay null when
        /// not set.
        /// </summary>
        [XmlElement("Value")]
        public x_Value[] Values = new x_Value[0];
    }

    /// <summary>
    /// A code of an event value: its name and state ("A" alarm, "N" no alarm).
    /// </summary>
    [Serializable]
    public struct CodeEventValue
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string S;
    }

    /// <summary>
    /// Description of a value (or of an item of an array or structure) of a COSEM data object.
    /// </summary>
    [Serializable]
    public class DataDescrItem
    {
        [XmlAttribute]
        public TAG type;

        [XmlAttribute]
        public string Constraint;

        [XmlElement("BitField")]
        public x_Field[] BitField;

        [XmlElement("CodeEvent")]
        public CodeEventValue[] CodeEvent;
    }

    /// <summary>
    /// Access right of an attribute of a COSEM object.
    /// </summary>
    [Serializable]
    public class AttrAccess
    {
        [XmlAttribute]
        public sbyte attribute_index;

        [XmlAttribute]
        public AccessFlag Access;

        [XmlElement("BitField")]
        public x_Field[] BitField;
    }

    /// <summary>
    /// Common part of the COSEM object descriptions of a device type.
    /// </summary>
    [Serializable]
    public class Cosem_Obj_Base
    {
        /// <summary>
        /// The COSEM interface class of the object.
        /// </summary>
        [XmlAttribute]
        public ushort class_id;

        /// <summary>
        /// The logical name of the object: six decimal numbers separated by commas ("0,0,128,2,2,2").
        /// </summary>
        [XmlAttribute]
        public string logical_name;

        [XmlAttribute]
        public int Category;

        [XmlAttribute]
        public string Description;

        [XmlElement("AttrAccess")]
        public AttrAccess[] AttrAccess;

        /// <summary>
        /// Cache of ln. It is filled from logical_name on first read and is not refreshed if
        /// logical_name is assigned directly afterwards.
        /// </summary>
        byte[] _ln;

        /// <summary>
        /// The logical name of the object.
        /// </summary>
        [XmlIgnore]
        public byte[] ln
        {
            get
            {
                // A null logical_name gives null and is not cached, so it is parsed again on the
                // next read.
                return _ln ?? (_ln = StringLnToByteLn(logical_name));
            }
            set
            {
                logical_name = ByteLnToStringLn(value);
                _ln = value;
            }
        }

        /// <summary>
        /// True if the attribute can be written.
        /// </summary>
        public bool CheckAttrWrite(int attributeId)
        {
            // False when there are no access entries. Only W and RW count as writable.
            return AttrAccess != null && AttrAccess.Any(a => a.attribute_index == attributeId
                && (a.Access == AccessFlag.W || a.Access == AccessFlag.RW));
        }

        public static byte[] StringLnToByteLn(string ln)
        {
            // "0,0,128,2,2,2" gives {0,0,128,2,2,2}. A part that is not a number, or is outside
            // 0..255, makes byte.Parse throw.
            return ln == null ? null : ln.Split(',').Select(byte.Parse).ToArray();
        }

        public static string ByteLnToStringLn(byte[] ln)
        {
            return ln == null ? null : string.Join(",", ln);
        }

        /// <summary>
        /// Big-endian: {0,0,128,2,2,2} gives 0x000080020202. An empty array gives 0. Beyond eight
        /// bytes the first bytes are shifted out, and null throws.
        /// </summary>
        public static ulong ByteLnToUlong(byte[] ln)
        {
            ulong result = 0;
            foreach (var b in ln)
            {
                result = (result << 8) | b;
            }
            return result;
        }
    }

    /// <summary>
    /// A COSEM object of any class.
    /// </summary>
    [Serializable]
    public class Cosem_ObjInfo : Cosem_Obj_Base
    {
    }

    /// <summary>
    /// COSEM interface class 1: Data.
    /// </summary>
    [Serializable]
    public class Cosem_DataInfo : Cosem_Obj_Base
    {
        [XmlElement("DataDescr")]
        public DataDescrItem[] DataDescr;

        public Cosem_DataInfo()
        {
            class_id = (ushort)CosemClassId.Data;
        }
    }

    /// <summary>
    /// COSEM interface class 3: Register (also 4, 5).
    /// </summary>
    [Serializable]
    public class Cosem_RegisterInfo : Cosem_Obj_Base
    {
        [XmlElement("BitField")]
        public x_Field[] BitField;

        public Cosem_RegisterInfo()
        {
            class_id = (ushort)CosemClasses.DLMS_CLASS_ID_REGISTER;
        }
    }

    /// <summary>
    /// Short description of a COSEM object: class, logical name, category.
    /// </summary>
    [Serializable]
    public struct x_ShortObjectInfo : IEquatable<x_ShortObjectInfo>
    {
        public ushort class_id;

        public byte[] ln;

        public int Category;

        public x_ShortObjectInfo(Cosem_Obj_Base obj)
        {
            class_id = obj.class_id;
            ln = obj.ln;
            Category = obj.Category;
        }

        public bool Equals(x_ShortObjectInfo other)
        {
            // The logical names are compared as numbers, so leading zero bytes are ignored: {0,1}
            // equals {1}, and a null ln equals an empty one.
            return class_id == other.class_id && Category == other.Category
                && Cosem_Obj_Base.ByteLnToUlong(ln ?? new byte[0]) == Cosem_Obj_Base.ByteLnToUlong(other.ln ?? new byte[0]);
        }

        public override bool Equals(object obj)
        {
            return obj is x_ShortObjectInfo && Equals((x_ShortObjectInfo)obj);
        }

        public override int GetHashCode()
        {
            // Category is left out, which keeps equal values on equal hashes.
            return class_id ^ Cosem_Obj_Base.ByteLnToUlong(ln ?? new byte[0]).GetHashCode();
        }
    }
}
