/*
 * Abstract root for export formats; XmlInclude registers the five derived formats so XmlSerializer
 * can handle them through this base type.
 */
using System;
using System.Xml.Serialization;

namespace Add.Export
{
    [XmlInclude(typeof(FFormatCsv))]
    [XmlInclude(typeof(FFormatCsvEx))]
    [XmlInclude(typeof(FFormatTabular))]
    [XmlInclude(typeof(FFormatTabularEx))]
    [XmlInclude(typeof(FFormatExtend))]
    [Serializable]
    public abstract class FFormatBase
    {
        protected FFormatBase()
        {
        }
    }
}
