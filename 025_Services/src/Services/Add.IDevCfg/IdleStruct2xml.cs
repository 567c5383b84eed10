/*
 * Defines XML-serializable records: IdleNumber holds a number with its class ID, Ln bytes,
 * description, scaler and unit; IdleStruct holds optional start and end times with their
 * descriptions; IdleStructList groups both arrays.
 */
namespace Add.IDevCfg
{
    using System;
    using System.Xml.Serialization;
    /// <summary>
    /// описание класса IdleNumner2xml
    /// </summary>
    [Serializable]
    public struct IdleNumber
    {
        [XmlAttribute] public uint Number;
        [XmlAttribute] public ushort ClassId;
        [XmlArray] public byte[] Ln;
        [XmlAttribute] public string Description;
        [XmlAttribute] public sbyte scaler;
    
        [XmlAttribute]
        public string unit;
    }
    /// <summary>
    /// описание класса IdleStruct2xml.
    /// </summary>
    [Serializable]
    public struct IdleStruct
    {
        /// <summary>
        /// IsNullable makes a missing time serialize as an explicit nil element instead of being
        /// left out.
        /// </summary>
        [XmlElement(IsNullable = true)] public DateTime? StartTime;
        [XmlElement(IsNullable = true)] public DateTime? EndTime;
        [XmlAttribute] public ushort ClassId;
        [XmlArray] public byte[] Ln;
        [XmlAttribute] public string DescriptionStart;
        [XmlAttribute] public string DescriptionEnd;
        [XmlAttribute] public sbyte scaler;
        [XmlAttribute]
        public string unit;
    }

    [Serializable]
    public struct IdleStructList
    {
        [XmlArray] public IdleNumber[] IdleNumbers;
        [XmlArray]
        public IdleStruct[] IdleStructs;
    }
}
