/*
 * Defines XML-serializable alarm records, each with an optional Time element, a Description
 * attribute and an AlarmLn byte array, plus a wrapper that holds them as one list.
 */
namespace Add.IDevCfg
{
    using System;

    using System.Xml.Serialization;

    [Serializable]
    public struct AsyncAlarmStruct
    {
        [XmlElement] public DateTime? Time;
        [XmlAttribute] public string Description;
        [XmlArray] public byte[] AlarmLn;
    }

    [Serializable]
    public struct AsyncAlarmStructList
    {
        [XmlArray]
        public AsyncAlarmStruct[] AsyncAlarmList;
    }
}
