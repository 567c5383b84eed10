/*
 * XML layout of a device type description file, read and written with XmlSerializer. The root
 * element is "DevInfo", with Name and Description as attributes. Each array field becomes a
 * wrapper element named after the field, holding items named by its XmlArrayItem attribute, for
 * example DevTypes holding DevType elements. The Cosem_* arrays hold the object definitions for
 * each class that DevTypesManager looks up.
 */
namespace Add.DevTypeRef.Logic
{
  using System.Xml.Serialization;
  using Add.DevTypeRef.BitFieldParser;

  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlRootAttribute("DevInfo")]
  public class DevTypeFile
  {
    /// <summary>
    /// Written as an XML attribute of DevInfo rather than a child element.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string Name;

    [System.Xml.Serialization.XmlAttribute]
    public string Description;

    [System.Xml.Serialization.XmlArrayItemAttribute("DevType")]
    public DevType[] DevTypes;

    /// <summary>
    /// Resources, Interfaces and Categories all use SimpleRef entries, differing only in item
    /// element name.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("Resource")]
    public SimpleRef[] Resources;

    [System.Xml.Serialization.XmlArrayItemAttribute("Interface")]
    public SimpleRef[] Interfaces;

    [System.Xml.Serialization.XmlArrayItemAttribute("Category")]
    public SimpleRef[] Categories;

    [System.Xml.Serialization.XmlArrayItemAttribute("Config")]
    public Config[] Configs;

    [System.Xml.Serialization.XmlArrayItemAttribute("Service")]
    public Service[] Services;

    /// <summary>
    /// Each Cosem_* array is read from its own wrapper element; a wrapper missing from the XML
    /// leaves the field null.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_ObjInfo")]
    public Cosem_ObjInfo[] ObjInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_DataInfo")]
    public Cosem_DataInfo[] DataInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_RegisterInfo")]
    public Cosem_RegisterInfo[] RegisterInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_RegMonInfo")]
    public Cosem_RegMonInfo[] RegMonInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_LIInfo")]
    public Cosem_LIInfo[] LIInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_RDCInfo")]
    public Cosem_RDCInfo[] RDCInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_DisconCtrlInfo")]
    public Cosem_DisconCtrlInfo[] DisconCtrlInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_ACInfo")]
    public Cosem_ACInfo[] ACInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_SDInfo")]
    public Cosem_SDInfo[] SDInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_STInfo")]
    public Cosem_STInfo[] STInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_SASInfo")]
    public Cosem_SASInfo[] SASInfo;

    [System.Xml.Serialization.XmlArrayItemAttribute("Cosem_ProfileInfo")]
    public Cosem_ProfileInfo[] ProfileInfo;

    /// <summary>
    /// Shows "Name - Description"; a null member prints as an empty string.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} - {1}", Name, Description);
    }
  }
}
