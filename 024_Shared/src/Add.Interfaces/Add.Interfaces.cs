using System;
using System.Globalization;
using System.ComponentModel;

using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;

using SelraNix;
using Add.Utilities;
using System.Linq;

namespace Add.DevTypeRef
{
    #region Cosem_STInfo

    /// <summary>
    /// Reference to a script in a COSEM Interface Class 9: Scrip Table
    /// </summary>
    [Serializable]
    public struct ScriptDef
    {
        /// <summary>
        /// The LN logical name of the script in the Cosem Script Table
        /// </summary>
        [XmlAttribute]
        public string logical_name;

        /// <summary>
        /// The script index in the Cosem Script Table
        /// </summary>
        [XmlAttribute]
        public ushort index;


        /// <summary>
        /// Cached byte form of logical_name. It is private, so XmlSerializer skips it; only
        /// logical_name is stored, and the bytes are rebuilt from it on first use of ln.
        /// </summary>
        byte[] _ln;


        /// <summary>
        /// Struct constructors must assign every field, so the public constructors chain here first
        /// and then set one of the two name forms.
        /// </summary>
        private ScriptDef(ushort scriptIdx)
        {
            _ln = null;
            logical_name = null;
            index = scriptIdx;
        }


        /// <summary>
        /// Constructor to create a Script definition.
        /// </summary>
        /// <param name="logicalName">The logical name of the COSEM object that holds the Script Table.</param>
        /// <param name="scriptIdx">The Script Identifier.</param>
        public ScriptDef(string logicalName, ushort scriptIdx) : this(scriptIdx)
        {
            logical_name = logicalName;
        }

        /// <summary>
        /// Constructor to create a Script definition.
        /// </summary>
        /// <param name="logicalName">The logical name of the COSEM object that holds the Script Table.</param>
        /// <param name="scriptIdx">The Script Identifier.</param>
        public ScriptDef(byte[] logicalName, ushort scriptIdx) : this(scriptIdx)
        {
            // Goes through the ln setter so the string form is filled in as well.
            ln = logicalName;
        }



        /// <summary>
        ///  The Logical name of the COSEM object that holds the Script Table.
        /// </summary>
        [XmlIgnore]
        public byte[] ln
        {
            get
            {
                // Computed once and then cached. Since ScriptDef is a struct, the cache lands only
                // in the copy the getter ran on. A later direct change to logical_name does not
                // refresh an ln that is already cached.
                return _ln ?? (_ln = Cosem_Obj_Base.StringLnToByteLn(logical_name));
            }
            set
            {
                // The setter writes both forms together so they stay consistent.
                logical_name = Cosem_Obj_Base.ByteLnToStringLn(value);
                _ln = value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Format is "logical_name:index".
            return string.Format("{0}:{1}", logical_name, index);
        }
    }



    #endregion

    #region Cosem_RegMonInfo

    /// <summary>
    /// Defines a threshold for register monitor object
    /// </summary>
    [Serializable]
    public struct Threshold
    {
        /// <summary>
        /// Name of the threshold.
        /// For information only.
        /// Should be unique.
        /// </summary>
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// The scripts that must be executed when the monitored values passes the threshold or have been filtered beyond the threshold.
        /// </summary>
        [XmlElement("ScriptUp")]
        public ScriptDef[] ScriptsUp;

        /// <summary>
        /// The scripts that must be executed (independent of ScriptsUp) when the monitored values passes the threshold or have been filtered beyond the threshold.
        /// </summary>
        [XmlElement("ScriptDown")]
        public ScriptDef[] ScriptsDown;

        
        /// <summary>
        /// Constructor of Threshold
        /// </summary>
        /// <param name="name">Name of the threshold. Should be unique.</param>
        public Threshold(string name)
        {
            // ScriptsUp and ScriptsDown serialize as repeated ScriptUp and ScriptDown elements
            // with no wrapper element.
            Name = name;
            // Both script lists start null, not empty, so code iterating them must allow for null.
            ScriptsUp = null;
            ScriptsDown = null;
        }


        /// <summary>
        /// Returns the name of the Threshold
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }
    }


    /// <summary>
    /// Defines an attribute of an object wich must be monitored by a Register monitor object
    /// </summary>
    [Serializable]
    public struct MonitorObject
    {
        /// <summary>
        /// The Cosem class id of the object containig the attribute to monitor
        /// </summary>
        [XmlAttribute]
        public ushort class_id;

        /// <summary>
        /// The Logical name of the object containing the attribute to monitor.
        /// </summary>
        [XmlAttribute]
        public string logical_name;

        /// <summary>
        /// The attribute index of the attribute to monitor.
        /// </summary>
        [XmlAttribute]
        public sbyte attribute_index;

        /// <summary>
        /// The tresholds for this monitored attribute
        /// </summary>
        [XmlElement("Threshold")]
        public Threshold[] Thresholds;


        /// <summary>
        /// Same caching scheme as ScriptDef: private, not serialized, and rebuilt from
        /// logical_name.
        /// </summary>
        byte[] _ln;

        /// <summary>
        /// Shared initialization for both public constructors; Thresholds starts null.
        /// </summary>
        private MonitorObject(ushort classId, sbyte attributeIndex)
        {
            _ln = null;
            logical_name = null;
            Thresholds = null;
            class_id = classId;
            attribute_index = attributeIndex;
        }


        /// <summary>
        /// Constructor of a MonitorObject
        /// </summary>
        /// <param name="classId">The Cosem class id of the object containig the attribute to monitor.</param>
        /// <param name="logicalName">The Logical name of the object containing the attribute to monitor.</param>
        /// <param name="attributeIndex">The attribute index of the attribute to monitor.</param>
        public MonitorObject(ushort classId, string logicalName, sbyte attributeIndex)
            : this(classId, attributeIndex)
        {
            logical_name = logicalName;
        }

        /// <summary>
        /// Constructor of a MonitorObject
        /// </summary>
        /// <param name="classId">The Cosem class id of the object containig the attribute to monitor.</param>
        /// <param name="logicalName">The Logical name of the object containing the attribute to monitor.</param>
        /// <param name="attributeIndex">The attribute index of the attribute to monitor.</param>
        public MonitorObject(ushort classId, byte[] logicalName, sbyte attributeIndex)
            : this(classId, attributeIndex)
        {
            // Goes through the setter so logical_name is set too.
            ln = logicalName;
        }
        



        /// <summary>
        /// The Logical name of the object containing the attribute to monitor.
        /// </summary>
        [XmlIgnore]
        public byte[] ln
        {
            get
            {
                // Cached on first read in this copy of the struct. A later direct change to
                // logical_name does not refresh it.
                return _ln ?? (_ln = Cosem_Obj_Base.StringLnToByteLn(logical_name));
            }
            set
            {
                logical_name = Cosem_Obj_Base.ByteLnToStringLn(value);
                _ln = value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Format is "class_id:logical_name:attribute_index".
            return string.Format("{0}:{1}:{2}", class_id, logical_name, attribute_index);
        }
    }

    /// <summary>
    /// Holds the Register Monitor parameters
    /// </summary>
    [Serializable]
    public class Cosem_RegMonInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// NR_OF_ITEMS: Maximum nunber of tresholds _and_ monitored attributes
        /// </summary>
        [XmlAttribute]
        public int MaxValues;

        /// <summary>
        /// The list wich defines al attributes that must be monitored.
        /// </summary>
        [XmlElement("Object")]
        public MonitorObject[] Objects;




        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_RegMonInfo()
        {
            // Set in the parameterless constructor, which XmlSerializer calls. Deserialized
            // instances therefore get this class id unless a value read from the XML replaces it.
            class_id = 21;
        }



        /// <summary>
        /// Creates a new Cosem_RegMonInfo instance.
        /// </summary>
        /// <param name="logicalName">The logical name of the REgmon object.</param>
        /// <param name="category">Category of the REgmon for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the REgmon for Uitlities.Cosem_Objects.</param>
        /// <param name="maxValues">Maximum nunber of tresholds _and_ monitored attributes.</param>
        public Cosem_RegMonInfo(string logicalName, int category, string description, int maxValues)
            : this()
        {
            // Runs after this(), so class_id is already set. Objects is left null.
            logical_name = logicalName;
            Category = category;
            Description = description;
            MaxValues = maxValues;
        }
    }



    #endregion

    #region Cosem_LIInfo

    /// <summary>
    /// Holds the Limiter parameters
    /// </summary>
    [Serializable]
    public class Cosem_LIInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// NR_OF_ITEMS: The grace time that an attribute will be monitored after each action.
        /// </summary>
        [XmlAttribute]
        public string EmergencyTimeConstraint;

        /// <summary>
        /// The list wich defines al attributes that must be limited.
        /// </summary>
        [XmlElement("Object")]
        public MonitorObject[] Objects;
        


        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_LIInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 71;
        }


        /// <summary>
        /// Creates a new Cosem_LIInfo instance
        /// </summary>
        /// <param name="logicalName">The logical name of the Limiter object.</param>
        /// <param name="category">Category of the Limiter for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Limiter for Uitlities.Cosem_Objects.</param>
        public Cosem_LIInfo(string logicalName, int category, string description)
            : this()
        {
            // Objects stays null, and EmergencyTimeConstraint is not set by this constructor.
            logical_name = logicalName;
            Category = category;
            Description = description;
        }
    }



    #endregion

    #region Cosem_RDCInfo

    /// <summary>
    /// Holds the Load Manager parameters
    /// </summary>
    [Serializable]
    public class Cosem_RDCInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// The a list of controls. <para>Those objects should eigther be a Disconnect Control or an Activaty Calendar.</para>
        /// </summary>
        [XmlElement("Control")]
        public string[] Controls;

        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_RDCInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 101;
        }


        /// <summary>
        /// Creates a new Cosem_RDCInfo instance.
        /// </summary>
        /// <param name="logicalName">The logical name of the Load Manager object.</param>
        /// <param name="category">Category of the Load Manager for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Load Manager for Uitlities.Cosem_Objects.</param>
        public Cosem_RDCInfo(string logicalName, int category, string description)
            : this()
        {
            logical_name = logicalName;
            Category = category;
            Description = description;
            // Only this constructor gives Controls an empty array; the parameterless one leaves it
            // null.
            Controls = new string[] { };
        }
    }



    #endregion

    #region Disconnect Control

    /// <summary>
    /// Holds the Disconnect Control parameters
    /// </summary>
    [Serializable]
    public class Cosem_DisconCtrlInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// List of the allowed control modes
        /// </summary>
        [XmlAttribute]
        public int ControlMode;
        


        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_DisconCtrlInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 70;
        }

        /// <summary>
        /// Creates a new Cosem_DisconCtrlInfo instance.
        /// </summary>
        /// <param name="logicalName">The logical name of the Disconnect Control object.</param>
        /// <param name="category">Category of the Disconnect Control for Uitlities.Cosem_Objects.</param>
        /// <param name="dciDescription">Description of the Disconnect Control for Uitlities.Cosem_Objects.</param>
        public Cosem_DisconCtrlInfo(string logicalName, int category, string dciDescription)
            : this()
        {
            logical_name = logicalName;
            Category = category;
            Description = dciDescription;
            // Explicit, although 0 is already the default of an int field.
            ControlMode = 0;
        }
    }



    #endregion

    #region Activity Calendar

    /// <summary>
    /// A name for a tariff settings for ACInfo
    /// </summary>
    [Serializable]
    public struct Tariff
    {
        /// <summary>
        /// The name of the tariff setting
        /// </summary>
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// Creates a new Tariff
        /// </summary>
        /// <param name="name">Name of the tariff setting.</param>
        public Tariff(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }
    }


    /// <summary>
    /// Holds the Activity Calendar settings.
    /// </summary>
    [Serializable]
    public class Cosem_ACInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// NR_OF_ITEMS: Maximum number of simultaneously defined seasons.
        /// </summary>
        [XmlAttribute]
        public int MaxSeasons;

        /// <summary>
        /// NR_OF_ITEMS: Maximum number of weeks per season profile.
        /// </summary>
        [XmlAttribute]
        public int MaxWeeks;

        /// <summary>
        /// NR_OF_ITEMS: Maximum number of day profiles per week profile.
        /// </summary>
        [XmlAttribute]
        public int MaxDayProfiles;

        /// <summary>
        /// NR_OF_ITEMS: Maximum number tariff settings per day profile (and thus the maximum number of scripts per day profile).
        /// </summary>
        [XmlAttribute]
        public int MaxTariffs;

        /// <summary>
        /// NR_OF_ITEMS: Maximum number of activations that can be stored for each week profile.
        /// </summary>
        [XmlAttribute]
        public int MaxSwitchOnDay;

        /// <summary>
        /// XSD_TYPE: Restriction on the names that can be used for Day Profiles and Tariff Settings.
        /// <para>
        /// Value "accept": all Day Profiles and Tariff Settings name are accepted by the device.
        /// </para>
        /// </summary>
        [XmlAttribute]
        public string NamesConstraint;

        /// <summary>
        /// XSD_TYPE: Restriction on the switch_on_time of Day Profile Tables.
        /// <para>
        /// Value "accept": all times are accepted by the device (except not valid time, which means no tariff setting applies). The script at the precise time will be executed twice.<br/>
        /// Value "multiple of capture period": the script time should match the capture period and the device attribute Capture_Period.<br/>
        /// Value "multiple of capture period while day boundary": the script time should match the capture period and the device attribute Capture_Period but never the very first minute after midnight (so 00:00:00)
        /// </para>
        /// </summary>
        [XmlAttribute]
        public string TimeConstraint;

        /// <summary>
        /// XSD_TYPE: Restriction on the season_time of Season Profile Tables.
        /// <para>
        /// Value "day aligned": all season_time should be aligned on day boundaries (i.e. with hour, minute and second all equal to 0.
        /// </para>
        /// </summary>
        [XmlAttribute]
        public string SeasonTimeConstraint;

        /// <summary>
        /// VALUE_SIZE: Size in bytes of one day profile.
        /// </summary>
        [XmlAttribute]
        public int buf_size;

        /// <summary>
        /// Contains the scripts for activity calendars.
        /// </summary>
        [XmlElement("Script")]
        public ScriptDef[] Scripts;





        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_ACInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 20;
        }


        /// <summary>
        /// Creates a new Cosem_ACInfo instance.
        /// </summary>
        /// <param name="logicalName">The logical name of the Activity Calendar object.</param>
        /// <param name="category">Category of the Activity Calendar for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Activity Calendar for Uitlities.Cosem_Objects.</param>
        /// <param name="maxSeasons">NR_OF_ITEMS: Maximum number of simultaneously defined seasons.</param>
        /// <param name="maxWeeks">NR_OF_ITEMS: Maximum number of weeks per season profile.</param>
        /// <param name="maxDayProfiles">NR_OF_ITEMS: Maximum number of day profiles per week profile.</param>
        /// <param name="maxTariffs">NR_OF_ITEMS: Maximum number tariff settings per day profile (and thus the maximum number of scripts per day profile).</param>
        /// <param name="maxSwitchOnDay">NR_OF_ITEMS: Maximum number of activations that can be stored for each week profile.</param>
        /// <param name="namesConstraint">XSD_TYPE: Restriction on the names that can be used for Day Profiles and Tariff Settings.</param>
        /// <param name="timeConstraint">XSD_TYPE: Restriction on the switch_on_time of Day Profile Tables.</param>
        /// <param name="bufSize">VALUE_SIZE: Size in bytes of one day profile.</param>
        /// <param name="seasonTimeConstraint">XSD_TYPE: Restriction on the season_time of Season Profile Tables.</param>
        public Cosem_ACInfo(string logicalName, int category, string description, int maxSeasons, int maxWeeks, int maxDayProfiles, int maxTariffs, int maxSwitchOnDay, string namesConstraint, string timeConstraint, int bufSize, string seasonTimeConstraint)
            : this()
        {
            // Scripts is not set here and stays null until assigned.
            logical_name = logicalName;
            Category = category;
            Description = description;
            MaxSeasons = maxSeasons;
            MaxWeeks = maxWeeks;
            MaxDayProfiles = maxDayProfiles;
            MaxTariffs = maxTariffs;
            MaxSwitchOnDay = maxSwitchOnDay;
            NamesConstraint = namesConstraint;
            TimeConstraint = timeConstraint;
            buf_size = bufSize;
            SeasonTimeConstraint = seasonTimeConstraint;
        }
    }

    #endregion

    #region Special Days

    /// <summary>
    /// Holds the Special Days settings.
    /// </summary>
    [Serializable]
    public class Cosem_SDInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// NR_OF_ITEMS: Maximum number of Special Days that can be stored.
        /// </summary>
        [XmlAttribute]
        public int MaxSpecDays;

        /// <summary>
        /// NR_OF_ITEMS: Maximum number of Special Day Types.
        /// </summary>
        [XmlAttribute]
        public int MaxSpecDayTypes;

        /// <summary>
        /// XSD_TYPE: Restriction on days that can be stored for Special Days.
        /// <para>
        /// Value "accept": all days are accepted by the device.
        /// </para>
        /// </summary>
        [XmlAttribute]
        public string TimeConstraint;
       





        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_SDInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 11;
        }

        /// <summary>
        /// Creates a new Cosem_SDInfo instance.
        /// </summary>
        /// <param name="logicalName">The logical name of the Special Day object.</param>
        /// <param name="category">Category of the Special Day for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Special Day for Uitlities.Cosem_Objects.</param>
        /// <param name="maxSpecDays">NR_OF_ITEMS: Maximum number of Special Days that can be stored</param>
        /// <param name="maxSpecDayTypes">NR_OF_ITEMS: Maximum number of Special Day Types.</param>
        /// <param name="timeConstraint">XSD_TYPE: Restriction on days that can be stored for Special Days.</param>
        public Cosem_SDInfo(string logicalName, int category, string description, int maxSpecDays, int maxSpecDayTypes, string timeConstraint)
            : this()
        {
            logical_name = logicalName;
            Category = category;
            Description = description;
            MaxSpecDays = maxSpecDays;
            MaxSpecDayTypes = maxSpecDayTypes;
            TimeConstraint = timeConstraint;
        }
    }

    #endregion

    #region Cosem_STInfo

    /// <summary>
    /// Script for COSEM Interface Class 9: Scrip Table
    /// <para>If id = 0xFFFF, the script is ignored.</para>
    /// </summary>
    [Serializable]
    public struct x_Script
    {
        /// <summary>
        /// The script id.
        /// </summary>
        [XmlAttribute]
        public ushort id;

        /// <summary>
        /// Name of the script.
        /// <para>For information only. Should be unique.</para></summary>
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// Kind of the script.
        /// </summary>
        [XmlAttribute("Kind")]
        public ScriptKind Kind;




        /// <summary>
        /// Constructor to create a script.
        /// </summary>
        /// <param name="scriptId">The scrip id.</param>
        /// <param name="name">The scrip name.</param>
        public x_Script(ushort scriptId, string name)
            : this(scriptId, name, ScriptKind.None)
        {
        }

        /// <summary>
        /// Constructor to create a script.
        /// </summary>
        /// <param name="scriptId">The scrip id.</param>
        /// <param name="name">The scrip name.</param>
        /// <param name="kind">The scrip kind.</param>
        public x_Script(ushort scriptId, string name, ScriptKind kind )
        {
            // The two-argument constructor passes ScriptKind.None.
            id = scriptId;
            Name = name;
            Kind = kind;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Format is "id - Name (Kind)".
            return string.Format("{0} - {1} ({2})", id, Name, Kind);
        }
    }

    /// <summary>
    /// Holds the COSEM Interface Class 9: Scrip Table.
    /// </summary>
    [Serializable]
    public class Cosem_STInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// The scripts available in the Script Tabel
        /// </summary>
        [XmlElement("Script")]
        public x_Script[] Scripts;


        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_STInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 9;
        }

        /// <summary>
        /// Constructor of Cosem_STInfo.
        /// </summary>
        /// <param name="logicalName">The logical name of the object.</param>
        /// <param name="category">Category of the Script Table for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Script Table for Uitlities.Cosem_Objects.</param>
        public Cosem_STInfo(string logicalName, int category, string description)
            : this()
        {
            // Scripts is not set here and stays null until assigned.
            logical_name = logicalName;
            Category = category;
            Description = description;
        }

    }

    #endregion 

    #region Cosem_SASInfo (class_id = 22)

    /// <summary>
    /// Holds the COSEM Interface Class 22: Single Action Schedule.
    /// </summary>
    [Serializable]
    public class Cosem_SASInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// NR_OF_ITEMS: The amount of entries in the Single Action Schedule
        /// </summary>
        [XmlAttribute]
        public int max_entries;
        
        /// <summary>
        /// The script to be executed at a given time
        /// </summary>
        [XmlElement("Script")]
        public ScriptDef[] Scripts;


        /// <summary>
        /// Dafault constructor.
        /// </summary>
        public Cosem_SASInfo()
        {
            // Set here so both construction paths carry the class id.
            class_id = 22;
        }

        /// <summary>
        /// The constructor of CosemInfo SingleActionSchedule
        /// </summary>
        /// <param name="logicalName">The logical name of the object.</param>
        /// <param name="category">Category of the Single Action Schedule for Uitlities.Cosem_Objects.</param>
        /// <param name="description">Description of the Single Action Schedule for Uitlities.Cosem_Objects.</param>
        public Cosem_SASInfo(string logicalName, int category, string description)
            : this()
        {
            // max_entries and Scripts are not set here.
            logical_name = logicalName;
            Category = category;
            Description = description;
        }
    }

    #endregion

    #region Cosem_ProfileInfo

    /// <summary>
    /// Common parts for C7 and C63 objects.
    /// </summary>
    [Serializable]
    public struct x_Cosem_Attr_Descr
    {
        /// <summary>
        /// The class_id about the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public ushort class_id;
        
        /// <summary>
        /// Private, so XmlSerializer skips it; the bytes are rebuilt from logical_name.
        /// </summary>
        byte[] _ln;

        /// <summary>
        /// The Logical name of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlIgnore]
        public byte[] ln
        {
            get
            {
                // Same struct caching as ScriptDef: only the copy read gets the cached bytes, and
                // direct changes to logical_name do not refresh it.
                return _ln ?? (_ln = Cosem_Obj_Base.StringLnToByteLn(logical_name));
            }
            set
            {
                logical_name = Cosem_Obj_Base.ByteLnToStringLn(value);
                _ln = value;
            }
        }
        
        /// <summary>
        /// The logical name of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public string logical_name;
        
        /// <summary>
        /// The attribute of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public sbyte attribute_index;

        /// <summary>
        /// 0: Use the whole attribute value<br/>
        /// &gt; 0: use item n from an array or structure.
        /// </summary>
        [XmlAttribute]
        public ushort data_index;


        /// <summary>
        /// The constructor of a AMR value.
        /// </summary>
        /// <param name="classId">The class_id about the Cosem Object that the value belongs to.</param>
        /// <param name="logicalName">The logical name of ithe Cosem Object that the value belongs to.</param>
        /// <param name="attributeIndex">The attribute of the Cosem Object that the value belongs to.</param>
        public x_Cosem_Attr_Descr(ushort classId, string logicalName, sbyte attributeIndex)
            : this(classId, logicalName, attributeIndex, (ushort)0)
        {
        }

        /// <summary>
        /// The constructor of a AMR value.
        /// </summary>
        /// <param name="classId">The class_id about the Cosem Object that the value belongs to.</param>
        /// <param name="logicalName">The logical name of ithe Cosem Object that the value belongs to.</param>
        /// <param name="attributeIndex">The attribute of the Cosem Object that the value belongs to.</param>
        /// <param name="dataIndex">0: Use the whole attribute value<br/>&gt; 0: use item n from an array or structure.</param>
        public x_Cosem_Attr_Descr(ushort classId, string logicalName, sbyte attributeIndex, ushort dataIndex)
        {
            // A struct constructor must assign every field. The three-argument form passes
            // data_index 0, which selects the whole attribute value.
            _ln = null;
            class_id = classId;
            logical_name = logicalName;
            attribute_index = attributeIndex;
            data_index = dataIndex;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Format is "class_id:logical_name:attribute_index:data_index".
            return string.Format("{0}:{1}:{2}:{3}", class_id, logical_name, attribute_index, data_index);
        }
    }

    /// <summary>
    /// Common parts for AMR objects.
    /// </summary>
    [Serializable]
    public class x_Amr_Descr
    {
        /// <summary>
        /// The class_id about the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public ushort class_id;

        byte[] _ln;

        /// <summary>
        /// The Logical name of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlIgnore]
        public byte[] ln
        {
            get
            {
                // Because this is a class, the cached bytes persist on the instance across reads.
                // Direct changes to logical_name still do not refresh them.
                return _ln ?? (_ln = Cosem_Obj_Base.StringLnToByteLn(logical_name));
            }
            set
            {
                logical_name = Cosem_Obj_Base.ByteLnToStringLn(value);
                _ln = value;
            }
        }

        /// <summary>
        /// The logical name of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public string logical_name;

        /// <summary>
        /// The attribute of the Cosem Object that the value belongs to.
        /// </summary>
        [XmlAttribute]
        public sbyte attribute_index;

        /// <summary>
        /// 0: Use the whole attribute value<br/>
        /// &gt; 0: use item n from an array or structure.
        /// </summary>
        [XmlAttribute]
        public ushort data_index;

        /// <summary>
        /// Create the bit mapping.
        /// </summary>
        [XmlElement("BitMapping")]
        public uint[] BitMapping;

        /// <summary>
        /// The constructor of a AMR value
        /// </summary>
        public x_Amr_Descr()
        {
            // XmlSerializer uses this constructor. data_index 0 selects the whole attribute value,
            // and BitMapping stays null.
            _ln = null;
            data_index = 0;
        }

        /// <summary>
        /// The constructor of a AMR value
        /// </summary>
        /// <param name="classId">The class_id about the Cosem Object that the value belongs to.</param>
        /// <param name="logicalName">The logical name of ithe Cosem Object that the value belongs to.</param>
        /// <param name="attributeIndex">The attribute of the Cosem Object that the value belongs to.</param>
        public x_Amr_Descr(ushort classId, string logicalName, sbyte attributeIndex)
            : this()
        {
            class_id = classId;
            logical_name = logicalName;
            attribute_index = attributeIndex;
        }

        /// <summary>
        /// The constructor of a AMR value.
        /// </summary>
        /// <param name="classId">The class_id about the Cosem Object that the value belongs to.</param>
        /// <param name="logicalName">The logical name of ithe Cosem Object that the value belongs to.</param>
        /// <param name="attributeIndex">The attribute of the Cosem Object that the value belongs to.</param>
        /// <param name="dataIndex">0: Use the whole attribute value<br/>&gt; 0: use item n from an array or structure.</param>
        public x_Amr_Descr(ushort classId, string logicalName, sbyte attributeIndex, ushort dataIndex)
         : this( classId, logicalName, attributeIndex)
        {
            // Runs after the chained constructors, so it replaces the 0 set by the parameterless
            // one.
            data_index = dataIndex;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}:{3}", class_id, logical_name, attribute_index, data_index);
        }
    }

    /// <summary>
    /// Holds the COSEM Interface Class 7: Profile Generic.
    /// </summary>
    [Serializable]
    public class Cosem_ProfileInfo : Cosem_Obj_Base
    {
        /// <summary>
        /// CAPTURE_PERIOD: The capture period value is the only variable in this parameter check.
        /// <para>
        /// When the capture period value is ZERO then the profile is not able to perform autonomous capture, only at manual capture the profile will perform an actual capture.
        /// </para>
        /// </summary>
        [XmlAttribute]
        public int capture_period;

        /// <summary>
        /// NR_OF_ITEMS: Number of entries in the buffer, the buffer is maximum full.
        /// </summary>
        [XmlAttribute]
        public int profile_entries;

        /// <summary>
        /// ACCESS_SELECTORS: Defines which access selectors are used.
        /// </summary>
        [XmlAttribute]
        public AccessSelectors access_selectors;

        /// <summary>
        /// BUF_SIZE: Profile buffer size in bytes.
        /// </summary>
        [XmlAttribute]
        public int buf_size;

        /// <summary>
        /// VALUE_SIZE: The maxmimum amount of raw capture_objects bytes per entry.
        /// </summary>
        [XmlAttribute]
        public int value_size;

        /// <summary>
        /// EXTRA_ENTRY_SIZE: The extra_entrty struct bytes per entry.
        /// </summary>
        [XmlAttribute]
        public int extra_entry_size;

        /// <summary>
        /// The c7 (Profile Generic) capture_objects
        /// </summary>
        [XmlElement("Object")]
        public x_Cosem_Attr_Descr[] Objects;

        /// <summary>
        /// EXTRA_ENTRY_LAST: The scaler_unit_profile (if AMR profile).
        /// </summary>
        [XmlElement("AmdProfileStatus")]
        public x_Amr_Descr AmdProfileStatus;

        /// <summary>
        /// The kind of profile.
        /// </summary>
        [XmlAttribute]
        public ProfileKind Kind;



        /// <summary>
        /// The constructor of Cosem_ProfileInfo
        /// </summary>
        public Cosem_ProfileInfo()
        {
        }

        /// <summary>
        /// The constructor of Cosem_ProfileInfo
        /// </summary>
        /// <param name="classId">The class_id about the Cosem Object.</param>
        /// <param name="logicalName">The logical name of the Cosem Object.</param>
        /// <param name="category">Category of the the profile for Uitlities.Cosem_Objects.</param>
        /// <param name="profileDescription">Description of the the profile for Uitlities.Cosem_Objects.</param>
        /// <param name="capturePeriod">CAPTURE_PERIOD: The capture period value is the only variable in this parameter check.</param>
        /// <param name="profileEntries">NR_OF_ITEMS: Number of entries in the buffer, the buffer is maximum full.</param>
        /// <param name="accessSelectors">ACCESS_SELECTORS: Defines which access selectors are used.</param>
        /// <param name="bufSize">BUF_SIZE: Profile buffer size in bytes.</param>
        /// <param name="valueSize">VALUE_SIZE: The maxmimum amount of raw capture_objects bytes per entry.</param>
        /// <param name="extraEntrySize">EXTRA_ENTRY_SIZE: The extra_entrty struct bytes per entry.</param>
        public Cosem_ProfileInfo(ushort classId, string logicalName, int category, string profileDescription, int capturePeriod,
            int profileEntries, AccessSelectors accessSelectors, int bufSize, int valueSize, int extraEntrySize)
        {
            // Unlike the other info classes, the class id comes from the caller. This constructor
            // does not chain to the parameterless one, which sets no class id and leaves Objects
            // null.
            class_id = classId;
            logical_name = logicalName;
            Category = category;
            Description = profileDescription;
            capture_period = capturePeriod;
            profile_entries = profileEntries;
            access_selectors = accessSelectors;
            buf_size = bufSize;
            value_size = valueSize;
            extra_entry_size = extraEntrySize;
            // Starts empty so Objects can be enumerated without a null check; AmdProfileStatus
            // stays null.
            Objects = new x_Cosem_Attr_Descr[] { };
        }
    }

    #endregion 
}
