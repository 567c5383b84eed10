/*
 * Wraps a TDataValues array so that it serializes as one XML list.
 */
namespace Add.IDevCfg
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public struct TDataValuesList
    {
        [XmlArray]
        public TDataValues[] dataval_list;
    }
}
