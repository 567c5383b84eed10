/*
 * Pairs an lgDVname byte array with its DataValues array for XML serialization.
 */
namespace Add.IDevCfg
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public struct TDataValues
    {
        [XmlArray] public byte[] lgDVname;
        [XmlArray] public DataValues[] values;
    }
}
