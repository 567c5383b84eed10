using System;
using System.Linq;
using DLMS_APDU;
using System.Xml.Serialization;
using Add.DevTypeRef;

namespace Add.Interfaces
{
    public delegate void OnConfiguredDelegate(OnConfiguredParams[] Params);

    [Serializable]
    public struct OnConfiguredParams
    {
        public int DevId;
        /// <summary>
        /// Nullable, so a device can be reported in OnConfiguredParams without a configuration id.
        /// </summary>
        public int? ConfigId;
    }

    public enum ReplacementReason
    {
        /// <summary>
        /// Values are implicit: Alarm 0, Planned 1, Theft 2. Inserting a member anywhere but the
        /// end renumbers the ones after it for anything that stores the number.
        /// </summary>
        Alarm, Planned, Theft,
    };

    public delegate void ResultCallback(object source, ReceivedMessageResultEventArgs e);

    public delegate void TunelEvent(object sender, TunelEventArgs e);

    /// <summary>
    /// GetTransformators in ICPManager filters on this type; a null filter there passes no type.
    /// </summary>
    public enum TransformatorType
    {
        /// <summary>
        /// Implicit values: Voltage 0, Current 1. Append new kinds at the end to keep stored
        /// numbers valid.
        /// </summary>
        Voltage, Current,
    };

    public enum UserRights
    {
        /// <summary>
        /// Implicit values: urAdministrator 0, urGroupManager 1.
        /// </summary>
        urAdministrator, urGroupManager,
    };

    /// <summary>
    /// Used to store all time stamps for device data in one
    /// or two device. Also stores date and status if they
    /// have some trouble with reading time stamps.
    /// </summary>
    [Serializable]
    public struct TRef
    {
        /// <summary>
        /// Time stamp, standard time zone for controller is
        /// device.
        /// </summary>
        [XmlAttribute]
        public DateTime RefTime;
        /// <summary>
        /// Same as RefTime, but time zone for controller is now
        /// always center.
        /// </summary>
        [XmlIgnore]
        public DateTime ResultDate;
        /// <summary>
        /// Time stamp if controller sets time in device.
        /// </summary>
        [XmlIgnore]
        public DateTime SetDate;
        /// <summary>
        /// Status of time stamps RefTime and ResultDate, must
        /// be less or equal to 0.
        /// </summary>
        [XmlIgnore]
        public int status;
        /// <summary>
        /// Flag used to uddate refential time stamps before 
        /// getting or setting device data. Should be set to
        /// '1' by developer before data getting/setting
        /// session started.
        /// </summary>
        [XmlAttribute]
        public byte Now;
    }

    /// <summary>
    /// Only Tag and reference are written by XmlSerializer. cfg, info and cfgbody are XmlIgnore and
    /// come back as default values after an XML round trip.
    /// </summary>
    [Serializable]
    public struct TCfg
    {
        public object Tag;
        [XmlIgnore]
        public CfgType? cfg;
        [XmlIgnore]
        public Cosem_ObjInfo info;
        /// <summary>
        /// Written as an element, so TRef's RefTime and Now appear as its attributes. ResultDate,
        /// SetDate and status are ignored by XML and are lost on reload.
        /// </summary>
        [XmlElement]
        public TRef reference;
        [XmlIgnore]
        public object[] cfgbody;
    }

    /// <summary>
    /// No Xml attributes here, so XmlSerializer writes every public field as a child element under
    /// its field name.
    /// </summary>
    [Serializable]
    public struct TDevDataTypes
    {
        public byte[] crcHash;
        public DevType base_devtype;
        public DeviceData[] _devdata;
        public TDevProfile[] _profiles;
        public TCfg[] _cfgIds;
        public TDevProfile _alarms;
    }

    /// <summary>
    /// сlass describes the device as a set of offsets and lengths of the various
    /// objects in the mimor file. The reference to the object type description
    /// object in the file appears as a table devType identifier
    /// </summary>
    [Serializable]
    public struct TDevParams
    {
        /// <summary>
        /// Reference to configurated file in MIMOR
        /// </summary>
        [XmlAttribute]
        public byte AttrAccessId;
        /// <summary>
        /// The offset from the start of MIMOR file to the object type of
        /// devices
        /// </summary>
        [XmlAttribute]
        public short DevTypeId;
        /// <summary>
        /// Software version of the device used in query
        /// </summary>
        [XmlAttribute]
        public byte SoftVer;
        [XmlAttribute]
        /// <summary>
        /// Hardware version of the device used in query
        /// </summary>
        public byte HardVer;
        [XmlAttribute]
        /// <summary>
        /// The offset from the start of MIMOR file to the Bstring, which passed
        /// manufacturer of electricity
        /// </summary>
        public string Producer;
        /// <summary>
        /// UInt16, so class ids range from 0 to 65535. ProfileClassId and TProfileObj.class_id use
        /// the same type.
        /// </summary>
        [XmlAttribute]
        /// <summary>
        /// The offset from the start of MIMOR file to the COSEM object class
        /// </summary>
        public UInt16 class_id;
        /// <summary>
        /// Signed byte (-128 to 127), the same type as ProfAttrId, TLogName.attribute_Id and the
        /// attributeId arguments of IDevTypeRef.
        /// </summary>
        [XmlAttribute]
        /// <summary>
        /// The offset from the start of MIMOR file to the COSEM object attribute
        /// </summary>
        public sbyte AttributeId;
        [XmlAttribute]
        /// <summary>
        /// The offset from the start of MIMOR file to the category of object in
        /// type object
        /// </summary>
        public int Category;
        [XmlAttribute]
        /// <summary>
        /// Value that must correspond version object type in MIMOR and in
        /// device stored version.
        /// </summary>
        public int version;
        [XmlArray]
        public byte[] logical_name;
        [XmlAttribute]
        public string Description;
        [XmlAttribute]
        public Int32 SubType1;
        [XmlAttribute]
        public Int32 SubType2;
        [XmlAttribute]
        public byte ProfileAttributeId;
        [XmlAttribute]
        public UInt16 ProfileClassId;
        [XmlArray]
        public byte[] ProfileLogicalName;
        [XmlAttribute]
        public bool selected;
        [XmlAttribute]
        public SByte format;
    }
    /// <summary>
    /// сlass describes a profile device as a set of offsets and lengths of the various
    /// objects in the mimor file. The reference to the object type description
    /// object in the file appears as a table devType identifier.
    /// Describes attributes that are in the profile class.
    /// </summary>
    [Serializable]
    public struct TDevProfile
    {
        /// <summary>
        /// Each profile holds its own TDevParams list plus the access rights of the profile class
        /// in ProfAttrAccess.
        /// </summary>
        [XmlArray]
        public TDevParams[] Params;
        [XmlArray]
        public AttrAccess[] ProfAttrAccess;
        [XmlAttribute]
        public SByte ProfAttrId;
        [XmlAttribute]
        /// <summary>
        /// The offset from the start of MIMOR file to COSEM object's profile class
        /// </summary>
        public UInt16 Profclass_id;
        [XmlArray]
        /// <summary>
        /// The offset from the start of MIMOR file to COSEM object's profile name
        /// </summary>
        public byte[] Profln;
        /// <summary>
        /// The offset from the start of MIMOR file to the category of object profile
        /// </summary>
        [XmlAttribute]
        public int ProfCategory;
        [XmlAttribute]
        public string ProfDescription;
    }
    /// <summary>
    /// сlass usefull if you need check name and devtype description is same.
    /// </summary>
    [Serializable]
    public struct TLogName
    {
        public SByte attribute_Id;
        /// <summary>
        /// Nullable, as is devType below, so a TLogName can carry a logical name and attribute
        /// without naming a class or device type.
        /// </summary>
        public UInt16? class_Id;
        public byte[] logical_name;
        public DevType? devType;
    }
    /// <summary>
    /// сlass stores the data profiles that need to be collected during data integration
    /// </summary>
    [Serializable]
    public struct TProfileObj
    {
        public byte[] lgPOname; // logical name of profile
        public UInt16 class_id; // profile class id
        public SByte attribute_Id; // the attribute id in the profile that is responsible for its buffer
        public Int32 Period; // profile record interval
        public Int32 EntryCount; // number of entries in profile buffer
        public ProfileObj[] auto_params; // profile elements, with autoexpanded
        public AttrAccess[] profAttrAccess; // attributes access right for this profile class
    }

    /// <summary>
    /// Unacceptable consumption report item
    /// </summary>
    [Serializable]
    public struct UnacceptableConsumptionDevice
    {
        /// <summary>
        /// device is a DeviceData value and is reported together with the register and the
        /// connection and disconnection window that produced wastedValue.
        /// </summary>
        public DeviceData device;
        public string registerName;
        public DateTime connectionDate;
        public DateTime disconnectionDate;
        public long wastedValue;
    }

    [Serializable]
    public enum InputMode
    {
        /// <summary>
        /// Implicit values: None 0, Optional 1, Range 2.
        /// </summary>
        None, Optional, Range,
    };
}
