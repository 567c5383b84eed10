using System;
using System.Xml.Serialization;
using Add.Common.Utilities;

namespace Add.DevTypeRef
{
    /// <summary>
    /// Device type: producer, type and sub types, as the device type files (DevTypes/*.xml) carry it.
    /// </summary>
    [Serializable]
    public struct DevType
    {
        [XmlAttribute]
        public string Producer;

        [XmlAttribute]
        public int TypeId;

        /// <summary> Software version of the device </summary>
        [XmlAttribute]
        public int SubType1;

        /// <summary> Sub type of the device </summary>
        [XmlAttribute]
        public int SubType2;

        [XmlAttribute]
        public int ResourceId;

        [XmlAttribute]
        public string TypeName;

        [XmlAttribute]
        public int Interface;

        public DevType(string producer, int typeId, int subType1, int subType2, int resourceId, string typeName, int interfaceId)
        {
            Producer = producer;
            TypeId = typeId;
            SubType1 = subType1;
            SubType2 = subType2;
            ResourceId = resourceId;
            TypeName = typeName;
            Interface = interfaceId;
        }

        /// <summary> Unknown device type </summary>
        public static DevType NullValue
        {
            get { return new DevType(); }
        }

        /// <summary>
        /// Device type of a V7 device from its passport (class 1, 0.0.129.0.0.0, attribute 2), read by
        /// <see cref="DevicePassportHelper"/>: type, software version (SubType1) and sub type (SubType2).
        /// </summary>
        public static DevType MakeV7DevTypeFromPassport(string producer, byte[] passport)
        {
            var helper = new DevicePassportHelper(passport);
            return new DevType(producer, helper.Type, helper.SoftVersion, helper.Subtype, 0, null, 0);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DevType))
            {
                return false;
            }
            var other = (DevType)obj;
            return Producer == other.Producer && TypeId == other.TypeId && SubType1 == other.SubType1 && SubType2 == other.SubType2
                && ResourceId == other.ResourceId && TypeName == other.TypeName && Interface == other.Interface;
        }

        public override int GetHashCode()
        {
            return (Producer ?? string.Empty).GetHashCode() ^ (TypeId << 16) ^ (SubType1 << 8) ^ SubType2;
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}.{2}.{3} {4}", Producer, TypeId, SubType1, SubType2, TypeName).TrimEnd();
        }
    }
}
