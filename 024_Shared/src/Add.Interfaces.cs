using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using Add.MELTARIX;
using Add.ConfigTask;
using SelraNix;
using Add.DevTypeRef;
using Add.DisplayData;
using Add.Export;
using Add.GeoInfo;
using Add.IEvLogDevReaderNS;
using AXDR2.Serialization;

namespace Add.Interfaces
{
    [Serializable]
    public class DeviceRegisterInfo
    {
        int _deviceId;

        string _registerLn;

        ushort _registerClassId;

        string _registerDescription;
        string _deviceType;

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// ID устройства
        /// </summary>
        public int DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        /// <summary>
        /// Логический номер регистра
        /// </summary>
        public string RegisterLn
        {
            get { return _registerLn; }
            set { _registerLn = value; }
        }

        /// <summary>
        /// Класс регистра
        /// </summary>
        public ushort RegisterClassId
        {
            get { return _registerClassId; }
            set { _registerClassId = value; }
        }

        /// <summary>
        /// Описание регистра
        /// </summary>
        public string RegisterDescription
        {
            get { return _registerDescription; }
            set { _registerDescription = value; }
        }

        public DeviceRegisterInfo()
        {
        }


        /// <param name="deviceId">ID устройства</param>
        /// <param name="registerLn">Логический номер регистра</param>
        /// <param name="registerClassId">Класс регистра</param>
        /// <param name="registerDescription">Описание регистра</param>
        public DeviceRegisterInfo(int deviceId, string registerLn, ushort registerClassId,
                                  string registerDescription)
        {
            // This overload leaves DeviceType null.
            _deviceId = deviceId;
            _registerLn = registerLn;
            _registerClassId = registerClassId;
            _registerDescription = registerDescription;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceRegisterInfo(int deviceId, string registerLn, ushort registerClassId, string registerDescription,
                                  string deviceType)
        {
            _deviceId = deviceId;
            _registerLn = registerLn;
            _registerClassId = registerClassId;
            _registerDescription = registerDescription;
            _deviceType = deviceType;
        }
    }

    /// <summary>
    /// MW Sysytem VerifyingReport Exception
    /// </summary>
    [Serializable]
    public class VerifyingDevicesReportException : Exception
    {
        public VerifyingDevicesReportException()
        {
        }

        public VerifyingDevicesReportException(string message) : base(message)
        {
        }

        public VerifyingDevicesReportException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Lets a serialized exception be rebuilt on the receiving side of a remoting or
        /// BinaryFormatter call.
        /// </summary>
        public VerifyingDevicesReportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    public class ResourceDBEntity
    {
        public Guid ResourceId;
        public string Metadata;
        public string Resource;
        public Guid OptionalId;
    }

    [Serializable]
    public abstract class BaseObjectGroup
    {
        public int ID;
        public int ParentId;
        public int OwnerId;
        /// <summary>
        /// These defaults take effect only through the parameterless constructor.
        /// </summary>
        public string DisplayName = "New Group";
        public GroupTypes Type = GroupTypes.ogtAddress;

        protected BaseObjectGroup() { }

        /// <summary>
        /// OwnerId is not set here and stays 0.
        /// </summary>
        protected BaseObjectGroup(string groupname, int groupid, int parentgroupid, GroupTypes grouptype)
        {
            ID = groupid;
            ParentId = parentgroupid;
            DisplayName = groupname;
            Type = grouptype;
        }
    }

    [Serializable]
    public class ExObjectGroupData : BaseObjectGroup
    {
        /// <summary>
        /// The parameterless constructor leaves empty strings instead of null. The full constructor
        /// can still store null.
        /// </summary>
        public string EANCode = "";
        public string CustomerCode = "";
        public string UID1 = "";
        public string UID2 = "";
        public string SystemName = "";

        public ExObjectGroupData() { }

        /// <summary>
        /// Parameter order differs from field order: systemName comes before uid1 and uid2.
        /// Positional calls must follow this signature, not the field list.
        /// </summary>
        public ExObjectGroupData(string groupName, int groupId, int parentGroupId,
            GroupTypes groupType, string eanCode, string customerCode, string systemName,
            string uid1, string uid2)
            : base(groupName, groupId, parentGroupId, groupType)
        {
            EANCode = eanCode;
            CustomerCode = customerCode;
            UID1 = uid1;
            UID2 = uid2;
            SystemName = systemName;
        }
    }

    [Serializable]
    public class ObjectGroupData : BaseObjectGroup
    {
        public DynamicType DynamicGroupType;

        public ObjectGroupData() { }

        /// <summary>
        /// DynamicGroupType stays at its default, Static (0).
        /// </summary>
        public ObjectGroupData(string groupName, int groupId, int parentGroupId, GroupTypes groupType)
            : base(groupName, groupId, parentGroupId, groupType)
        {
        }

        public ObjectGroupData(string groupName, int groupId, int parentGroupId, GroupTypes groupType, DynamicType dynamicGroupType)
            : base(groupName, groupId, parentGroupId, groupType)
        {
            DynamicGroupType = dynamicGroupType;
        }

        /// <summary>
        /// Equality rests on ID alone. Two instances with the same ID but different names, types or
        /// parents compare equal, and a subclass instance with that ID matches too. Null or any
        /// other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compare = obj as ObjectGroupData;
            return compare != null && compare.ID == ID;
        }

        /// <summary>
        /// The hash follows Equals. ID is a public field, so changing it while the object sits in a
        /// HashSet or serves as a dictionary key makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }

    /// <summary>
    /// Remote callers receive a proxy, so each property read is a remote call. All four values are
    /// fixed at construction.
    /// </summary>
    public class ObjectGroup : MarshalByRefObject, IObjectGroup
    {
        public ObjectGroup(string displayname, int id, int parentid, GroupTypes grouptype)
        {
            DisplayName = displayname;
            ID = id;
            ParentID = parentid;
            GroupType = grouptype;
        }

        public string DisplayName { get; private set; }
        public GroupTypes GroupType { get; private set; }
        public int ID { get; private set; }
        public int ParentID { get; private set; }
    }

    [Serializable]
    public class GroupObjectData
    {
        public int ID;
        public int Status;

        public GroupObjectData() { }
    }

    [Serializable]
    public class GroupChangeEventArgs : EventArgs
    {
        /// <summary>
        /// readonly fixes the array references, not their contents. Items and GroupsDeleted are the
        /// caller's own arrays, stored as given.
        /// </summary>
        public readonly Guid ChangeId;
        public readonly GroupChangeType ChangeType;
        public readonly ObjectGroupData GroupData;
        public readonly int[] Items;
        public readonly int[] GroupsDeleted;

        public GroupChangeEventArgs(Guid changeId, GroupChangeType changeType, ObjectGroupData groupData, int[] items, int[] groupsDeleted)
        {
            // Items is required for every change type; pass an empty array when no items are
            // involved.
            if (items == null)
                throw new ArgumentNullException("items");

            // Only RemoveGroup requires the list of deleted groups. For the other change types
            // GroupsDeleted may be null, so readers must check it. An empty array passes.
            if (changeType == GroupChangeType.RemoveGroup && groupsDeleted == null)
                throw new ArgumentNullException("groupsDeleted");

            ChangeId = changeId;
            ChangeType = changeType;
            // GroupData is not checked and may be null.
            GroupData = groupData;
            Items = items;
            GroupsDeleted = groupsDeleted;
        }
    }

    /// <summary>
    /// As a MarshalByRefObject it crosses remoting boundaries as a proxy rather than a serialized
    /// copy. The Serializable attribute does not change that.
    /// </summary>
    [Serializable]
    public class GroupObject : MarshalByRefObject, IGroupObject
    {
        public GroupObject(int id)
        {
            // Field initializers run before the constructor body, so _grObjectData already exists
            // here even though it is declared below.
            _grObjectData.ID = id;
        }

        readonly GroupObjectData _grObjectData = new GroupObjectData();

        #region IGroupObject Members

        public int ID
        {
            get { return _grObjectData.ID; }
            set { _grObjectData.ID = value; }
        }

        #endregion
    }

    [Serializable]
    public class DynamicGroupFilter
    {
        public int FilterId { get; private set; }
        public int GroupId { get; set; }
        public string Prop { get; set; }
        public Dictionary<string, string> Value { get; set; }
        
        public DateTime WhenCreated { get; private set; }
        public DateTime WhenChanged { get; private set; }

        public DynamicGroupFilter(int filterId, int groupId, string prop, Dictionary<string, string> value, DateTime whenCreated, DateTime whenChanged)
        {
            FilterId = filterId;
            GroupId = groupId;
            Prop = prop;
            WhenCreated = whenCreated;
            WhenChanged = whenChanged;
            // The dictionary is copied, so later edits to the caller's dictionary do not reach
            // this filter. A null value makes the Dictionary constructor throw
            // ArgumentNullException. The copy is shallow, and keys and values are strings.
            Value = new Dictionary<string, string>(value);
        }

        /// <summary>
        /// Builds a filter with FilterId 0 and empty Prop and Value. The two timestamps come from
        /// separate DateTime.Now reads and may differ by a few ticks.
        /// </summary>
        public DynamicGroupFilter(int groupId)
            : this(0, groupId, string.Empty, new Dictionary<string, string>(), DateTime.Now, DateTime.Now)
        { }

        /// <summary>
        /// Goes through the main constructor, so the new filter gets its own Value dictionary while
        /// keeping the source's ids and both timestamps. A null filter throws before any field is
        /// set.
        /// </summary>
        public DynamicGroupFilter(DynamicGroupFilter filter)
            : this(filter.FilterId, filter.GroupId, filter.Prop, filter.Value, filter.WhenCreated, filter.WhenChanged)
        { }

        public void ApplyChanges(DynamicGroupFilter sender)
        {
            // Changes pass only between filters with the same FilterId and GroupId. WhenCreated is
            // kept, and WhenChanged becomes the current local time.
            if (FilterId != sender.FilterId ||
                GroupId != sender.GroupId)
                throw new Exception("Can't apply changes between different filters");

            Prop = sender.Prop;
            Value = sender.Value;

            WhenChanged = DateTime.Now;
        }
    }

    [Serializable]
    public class ObjectGroupsManagerException : Exception
    {
        public ObjectGroupsManagerException()
            : base()
        {
        }

        public ObjectGroupsManagerException(string message)
            : base(message)
        {
        }

        public ObjectGroupsManagerException(string message, Exception ex)
            : base(message, ex)
        {
        }

        public ObjectGroupsManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class Session
    {
        /// <summary>
        /// Both values are fixed after construction; the private setters are used only here.
        /// </summary>
        public Session(int id, int userID)
        {
            this.ID = id;
            this.UserID = userID;
        }

        public int ID { get; private set; }
        public int UserID { get; private set; }

        public override string ToString()
        {
            // ID 5 with UserID 12 gives "SessionID 5, UserID 12".
            return string.Format("SessionID {0}, UserID {1}", ID, UserID);
        }
    }

    [Serializable]
    public struct LifetimeSetings
    {
        /// <summary>
        /// By default Lifetime is null, so LifetimeString yields an empty string.
        /// </summary>
        int _deviceId;
        string _deviceName;
        uint? _lifetime;
        string _lifetimeString;

        public int DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        /// <summary>
        /// Время жизни соединения в секундах
        /// </summary>
        public uint? Lifetime
        {
            get { return _lifetime; }
            set { _lifetime = value; }
        }

        public string LifetimeString
        {
            get
            {
                // A non-empty text set through the setter always wins over the computed one, even
                // if Lifetime changes later. Setting null or an empty string brings back the
                // computed text.
                if (!string.IsNullOrEmpty(_lifetimeString))
                    return _lifetimeString;
                // With no lifetime and no explicit text the result is an empty string, never null.
                // A default-constructed struct returns the same.
                if (!_lifetime.HasValue)
                    return string.Empty;

                // Whole days come from integer division, rounded down. 172800 seconds gives "2
                // Day(s)", 100000 gives "1 Day(s)", and anything under 86400 gives "0 Day(s)". The
                // uint is widened to long before dividing, so uint.MaxValue yields 49710 days
                // without overflow.
                return string.Format("{0} Day(s)", _lifetime / (24 * 60 * 60));
            }
            set { _lifetimeString = value; }
        }
    }

    [Serializable]
    public struct DeviceState
    {
        /// <summary>
        /// Value type: assignment copies every field. To change an element of a
        /// List&lt;DeviceState&gt;, take a local copy, set it and write it back. By default the
        /// strings are null and InstallDate is DateTime.MinValue.
        /// </summary>
        int _sourceId;
        StateType _sourceType;

        string _logicalId;
        string _serialNo;
        string _resourceName;
        string _geoAddress;
        string _eanCode;
        string _customerCode;
        string _deviceType;
        string _producer;

        DeviceStatus _deviceStatus;
        DateTime _installDate;

        /// <summary>
        /// Информация, которой оповещает устройство
        /// </summary>
        public StateType SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        /// <summary>
        /// ID источника информации
        /// </summary>
        public int SourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        /// <summary>
        /// Логический ID устройства
        /// </summary>
        public string LogicalId
        {
            get { return _logicalId; }
            set { _logicalId = value; }
        }

        /// <summary>
        /// Серийный номер устройства
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        /// <summary>
        /// Имя объекта
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        public string GeoAddress
        {
            get { return _geoAddress; }
            set { _geoAddress = value; }
        }

        public string EanCode
        {
            get { return _eanCode; }
            set { _eanCode = value; }
        }

        public string CustomerCode
        {
            get { return _customerCode; }
            set { _customerCode = value; }
        }

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public string Producer
        {
            get { return _producer; }
            set { _producer = value; }
        }

        public DeviceStatus DeviceStatus
        {
            get { return _deviceStatus; }
            set { _deviceStatus = value; }
        }

        public DateTime InstallDate
        {
            get { return _installDate; }
            set { _installDate = value; }
        }
    }

    [Serializable]
    public struct DcuState
    {
        /// <summary>
        /// Value type, copied on assignment like DeviceState. DcuType and DcuStatus are plain ints
        /// with no range check.
        /// </summary>
        int _sourceId;
        StateType _sourceType;
        string _logicalId;
        string _serialNo;
        string _ipAddress;
        string _productName;
        string _productVersion;
        int _dcuType;
        int _dcuStatus;
        string _comments;
        DateTime _installDate;
        string _routerType;

        /// <summary>
        /// Информация, которой оповещает УСПД
        /// </summary>
        public StateType SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        /// <summary>
        /// ID источника информации
        /// </summary>
        public int SourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        /// <summary>
        /// Логический ID УСПД
        /// </summary>
        public string LogicalId
        {
            get { return _logicalId; }
            set { _logicalId = value; }
        }

        /// <summary>
        /// Серийный номер УСПД
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        /// <summary>
        /// IP-адрес
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        /// <summary>
        /// Имя продукта
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        /// <summary>
        /// Версия продукта
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        /// <summary>
        /// Тип УСПД
        /// </summary>
        public int DcuType
        {
            get { return _dcuType; }
            set { _dcuType = value; }
        }

        /// <summary>
        /// Состояние устройства
        /// </summary>
        public int DcuStatus
        {
            get { return _dcuStatus; }
            set { _dcuStatus = value; }
        }

        /// <summary>
        /// Комментарий для устройства
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// Тип маршрутизатора(Wi-SUN/PLC)
        /// </summary>
        public string RouterType
        {
            get { return _routerType; }
            set { _routerType = value; }
        }

        public DateTime InstallDate
        {
            get { return _installDate; }
            set { _installDate = value; }
        }
    }

    [Serializable]
    public class AlarmMonitorIdNotExistsException : Exception
    {
        public AlarmMonitorIdNotExistsException() { }

        public AlarmMonitorIdNotExistsException(string message) : base(message) { }

        public AlarmMonitorIdNotExistsException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// The same deserialization constructor, made protected, so only the runtime and subclasses
        /// call it.
        /// </summary>
        protected AlarmMonitorIdNotExistsException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    public class TunelEventArgs : EventArgs
    {
        /// <summary>
        /// UdpPack is a struct, so Pack holds its own copy of the fields, while Data still refers
        /// to the same byte array.
        /// </summary>
        public UdpPack Pack;
    }

}

namespace Add.Interfaces.src
{
    internal class UniqueId
    {
    }
}

namespace Add.MELTARIX
{
    using Add.Interfaces;
    using System.Runtime.Serialization;

    /// <summary>
	/// Тип DLMS-пакета
	/// </summary>
	public enum PduType
	{
		RAW_DATA            = 0x01,
		GET_REQUEST         = 0xC0,
		SET_REQUEST         = 0xC1,
		EVENT_REQUEST       = 0xC2,
		ACTION_REQUEST      = 0xC3,
		GET_RESPONCE        = 0xC4,
		SET_RESPONCE        = 0xC5,
		ACTION_RESPONCE     = 0xC7,
		/// <summary>
		/// The value -1 keeps the underlying type int. Casting a received byte (0..255) can never
		/// produce UNKNOWN, so it has to be assigned explicitly.
		/// </summary>
		UNKNOWN             = -1
	}

    /// <summary>
    /// Тег CОSEM-данных
    /// </summary>
    public enum TAG : byte
    {
        /// <summary>
        /// Casting any byte to TAG succeeds, even for values that have no member. Use
        /// Enum.IsDefined to tell them apart.
        /// </summary>
        NULL_DATA = 0, //не используется
        ARRAY = 1,
        STRUCTURE = 2,
        BOOLEAN = 3,
        BIT_STRING = 4,
        DOUBLE_LONG = 5,
        DOUBLE_LONG_UNSIGNED = 6,
        OCTET_STRING = 9, //DLMS_STRING
        VISIBLE_STRING = 0xA,
        UTF8_STRING = 0xC,
        INTEGER = 0xF,
        LONG = 0x10,
        UNSIGNED = 0x11,
        LONG_UNSIGNED = 0x12,
        LONG64 = 0x14,
        LONG64_UNSIGNED = 0x15,
        ENUM = 0x16,
        FLOAT32 = 0x17,
        FLOAT64 = 0x18,
        DATE_TIME = 0x19, //постоянный формат (12 байт)
        DATE = 0x1A, //постоянный формат (5 байт)
        TIME = 0x1B, //постоянный формат (4 байт)
        UTC_DATE_TIME_32 = 0xB0, //постоянный формат (4 байт)
        UTC_DATE_TIME_40 = 0xB1, //постоянный формат (5 байт)
        /// <summary>
        /// 178 and 179 are 0xB2 and 0xB3, directly after UTC_DATE_TIME_40 (0xB1).
        /// </summary>
        LONG40 = 178, //для счетчиков Siemens,
        LONG40_UNSIGNED = 179, //для счетчиков Siemens
        ACTION_RESULT = 0x7D, // для клиентской стороны
        DATA_ACCESS_RESULT = 0x7F, //для клиентской стороны
        DONT_CARE = 0xFF // ничего не значащий тег
    }

	/// <summary>
	/// Тип расписания.
	/// </summary>
	public enum SchType
	{
		/// <summary>
		/// Values are explicit, so reordering members keeps each number.
		/// </summary>
		Schedule		= 0,
		Frequently		= 1,
		Daily			= 2,
		Monthly			= 3,
		Weekly			= 4,
		Once			= 5,
		AtSturtup		= 6,
	}

	/// <summary>
	/// Дни недели.
	/// </summary>
	[Flags]
	public enum DaysOfWeek : int
	{
		/// <summary>
		/// Days combine as bits: Monday | Friday = 0x22, and all seven days = 0x7F. There is no
		/// named zero member, but 0 is still a legal value meaning no day.
		/// </summary>
		Sunday    = 0x0000001,
		Monday    = 0x0000002,
		Tuesday   = 0x0000004,
		Wednesday = 0x0000008,
		Thursday  = 0x0000010,
		Friday    = 0x0000020,
		Saturday  = 0x0000040
	}

	/// <summary>
	/// Месяцы 
	/// </summary>
	[Flags]
	public enum Months : int
	{
		None	= 0,
		/// <summary>
		/// Months combine as bits: Jan | Dec = 0x801, and all twelve = 0xFFF. None (0) means no
		/// month.
		/// </summary>
		Jan	= 0x0000001,
		Feb	= 0x0000002,
		Mar	= 0x0000004,
		Apr	= 0x0000008,
		May	= 0x0000010,
		Jun	= 0x0000020,
		Jul	= 0x0000040,
		Aug	= 0x0000080,
		Sep	= 0x0000100,
		Oct	= 0x0000200,
		Nov	= 0x0000400,
		Dec	= 0x0000800
	}

    /// <summary>
    /// Тип контролируемого параметра
    /// </summary>
    public enum StateType
    {
        /// <summary>
        /// State is 0, so a default DeviceState or DcuState reports SourceType State.
        /// </summary>
        State,
        Alarm,
        NoAlarm,
        Warning
    }

    /// <summary>
    /// Состояние задачи в плане запросов
    /// </summary>
    public enum QueryPlanState
    {
        ToSend = 0,
        Sent = 1,
        Done = 2
    }

	/// <summary>
	/// Задание планировщику задач.
	/// </summary>
	[Serializable]
	public struct Task
	{
		/// <summary>
		/// Имя задачи.
		/// </summary>
		public string Name;
		/// <summary>
		/// ID_расписания.
		/// </summary>
		public int SchedId;
		/// <summary>
		/// ID_группы.
		/// </summary>
		public int GroupId;
		/// <summary>
		/// ID_клиента.
		/// </summary>
		public int ClientId;
		/// <summary>
		/// Задача включена/выключена.
		/// </summary>
		public bool Enabled;
		/// <summary>
		/// Время создания задачи.
		/// </summary>
		public DateTime? CreateTime;
		/// <summary>
		/// Время последней активации задачи.
		/// </summary>
		public DateTime? LastActivateTime;
		/// <summary>
		/// Параметры
		/// </summary>
		public TaskParameter[] Parameters;
	}

	/// <summary>
	/// Параметры задачи
	/// </summary>
	[Serializable]
	public struct TaskParameter
	{
		/// <summary>
		/// Логическое имя объекта профиля нагрузки
		/// </summary>
		public byte[] ProfileLn;
		/// <summary>
		/// Период профиля нагрузки
		/// </summary>
		public int ProfilePeriod;
		/// <summary>
		/// Дескриптор атрибута (класс, логическое имя и номер атрибута)
		/// </summary>
		public Cosem_Attribute_Descriptor cad;
	}

	

	/// <summary>
	/// Delegate of Tick event.
	/// </summary>
	public delegate void DTick();

    public interface IQuery : IUniqueService
    {
        int CreateTask(Task task);
        bool UpdateTask(int taskId, Task task);
        bool DeleteTask(int taskId);
        int[] GetTasks(int? schedId, int? groupId, int? clientId, bool? enabled);
        Task GetTask(int taskId);
    }

    public interface IScheduler : IUniqueService
    {
        int Create(Schedule sch);
        bool Update(Schedule sch);
        bool Delete(int id);
        Schedule[] ListSchedule(int clientId);
        Schedule GetSchedule(int id);
        DateTime NextActivate(int id);
        DateTime NextActivate(int id, DateTime time);
        event DTick Tick;
    }

    public interface ISchedulerCli
    {
        void Activate(Schedule schedule);
    }

    [Serializable]
    public struct UdpPack
    {
        public string DevId;
        public string LogicalId;
        public byte[] Data; //  byte[] typecast to string
        public string TimeToDie; //only UTC Format ("dd:mm:yyyy HH:mm:ss")
    }
}

#region Add.ConfigTask

namespace Add.ConfigTask
{
    using Add.Interfaces;

    public enum ConfTaskState
    {
        New,
        Error,
        FatalError,
        Success
    }

    /// <summary>
    /// Информация о задаче конфигурирования
    /// </summary>
    [Serializable]
    public struct ConfTaskInfo
    {
        public int DevId;
        public int? ConfigId;
        public string SerialNo;
        public string LogId;
        public string Producer;
        public int DevTypeId;
        public int SubType1;
        public int SubType2;

        public string ConfigName;
        public int? Status;
        public DateTime? Time;
    }

    /// <summary>
    /// Сервиc фоновых задач выполнения конфигурирования
    /// </summary>
    public interface IConfigTaskSrv : IUniqueService
    {
        int Add(ConfTask task, int clientId);
        void Delete(int taskId);
        void Update(ConfTask task, int clientId);
        ConfTask[] Get();
        ConfTask[] Get(int clientId);
        ConfTaskInfo[] GetInfo(int id);
    }
}

#endregion

namespace Add.DevTypeRef
{
    /// <summary>
    /// Этот дескриптор позволяет работать с регистрами счётчика
    /// </summary>
    public enum AccessFlag
    {
        /// <summary>
        /// заблокирован
        /// </summary>
        N = 0,
        /// <summary>
        /// только чтение
        /// </summary>
        R = 1,
        /// <summary>
        /// только запись
        /// </summary>
        W = 2,
        /// <summary>
        /// читать/писать
        /// </summary>
        RW = 3
    }

    [Flags]
    public enum AccessSelectors
    {
        /// <summary>
        /// Selectors combine as bits, e.g. Full | First = 3. None (0) means no selector.
        /// </summary>
        None = 0,
        Full = 1,
        First = 2,
        Second = 4,
        Third = 8
    }

    public enum DeviceFamily
    {
        Other = 0,
        Sims_5_1 = 1,
        Sims_5_2 = 2,
        Sims_5_3 = 3,
        Sims_5_4 = 4,
        /// <summary>
        /// The value 5 does not follow the digits in the name. Map between name and number through
        /// the enum, never by computing one from the other.
        /// </summary>
        Sims_6_0 = 5,
        Extra = 6,
        Lite = 7,
        Mmu = 8,
        Nn = 9,
        GreenBox = 10,
        Rud = 11,
        MetersV8 = 12,
        WaterMeters = 13
    }

    public enum ProfileKind
    {
        Periodical = 0,
        Billing = 1,
        Async = 2,
        Config = 3
    }
    public enum RegisterKind
    {
        None = 0,
        Instantaneous = 1,
        TimeIntegral = 2,
        Cumulative = 3,
        Alarm = 4
    }
    public enum ScriptKind
    {
        None = 0,
        Ok = 1,
        Err = 2
    }
}

#region Add.DisplayData

namespace Add.DisplayData
{
    public enum EParamType
    {
        Data = 0,
        Calculated = 1,
        Transform = 2,
        Address = 3,
        LogicalId = 4
    }
}

#endregion

#region Add.Export

namespace Add.Export
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.Serialization;
    using Add.Interfaces;
    using Remoting;

    [Serializable]
    public struct ExportTaskParam
    {
        public int Id;
        public ushort ClassId;
        public byte[] LogicalName;
        public SByte Attribute;
        public int Type;
        public int Scaler;
    }

    public enum ExportTaskView
    {
        Simple = 0,
        InOneLine = 1,
        DayInOneLine = 2
    }

    [Serializable]
    public struct ExportTemplate
    {
        public string Name;
        public ExportTemplateColumn[] Columns;
    }
    [Serializable]
    public struct ExportTemplateColumn
    {
        public ExportTemplateColumnType Type;
        public string Name;
    }
    [Serializable]
    public enum ExportTemplateColumnType
    {
        Date = 0,
        Parameter = 1,
        Value = 2,
        CustomerCode = 3,
        TransformedValue = 4,
        TransCoef = 5,
        /// <summary>Идентификатор устройства</summary>
        DeviceId = 6,
        /// <summary>Серийный номер</summary>
        SerialNo = 7,
        /// <summary>Код EAN</summary>
        EANCode = 8,
        /// <summary>Количество значащих разрядов</summary>
        Digits = 9,
        /// <summary>Значение (целое число)</summary>
        IntValue = 10,
        /// <summary>Трансформированное значение  (целое число)</summary>
        IntTransformedValue = 11,
        /// <summary>Уникальный идентификатор точки учета UID1</summary>
        UID1 = 12,
        /// <summary>Уникальный идентификатор точки учета UID2</summary>
        UID2 = 13,
        GeoAddress = 14,
        DeviceType = 15,
        TransDivider = 16,
        TransMultiplier = 17,
        TransVoltageCoef = 18,
        TransVoltageDivider = 19,
        TransVoltageMultiplier = 20,
        TransCurrentCoef = 21,
        TransCurrentDivider = 22,
        TransCurrentMultiplier = 23,
        TransFullCoef = 24,
        TransFullDivider = 25,
        TransFullMultiplier = 26,
    }

    /// <summary>
    /// Тип текущих задач в планировщике задач
    /// </summary>
    public enum ExportType : byte
    {
        /// <summary>
        /// Данные
        /// </summary>
        Data,
        /// <summary>
        /// История разрывов
        /// </summary>
        DisconnectHistory
    }

    public interface IExport : IUniqueService
    {
        /// <summary>
        /// Задачи для ус-ва экспорта
        /// </summary>
        IExportTasks Tasks { get; }

        /// <summary>
        /// Шаблоны ус-ва экспорта
        /// </summary>
        IExportTemplates Templates { get; }

        /// <summary>
        /// Выполняет экспорт в соответствии с заданной задачей
        /// </summary>
        /// <param name="taskId">ИД задачи экспорта</param>
        /// <param name="fromDate">Начальная дата выполнения экспорта</param>
        /// <param name="upToDate">Конечная дата выполнения экспорта</param>
        /// <param name="srvSave">Сохранять ли результаты экспорта на сервер</param>
        /// <param name="srvFileName">Имя файла для сохранения результатов на сервере</param>
        /// <param name="cliSave">Сохранять ли результаты экспорта на клиенте</param>
        /// <param name="resFile">Итоговый файл</param>
        void RunExport(int taskId, DateTime fromDate, DateTime upToDate, bool srvSave, string srvFileName, bool cliSave, out List<RemotingFileStreamReader> resFile);
    }

    /// <summary>
    /// Интерфейс форматировщиков экспорта. РЕКОМЕНДУЕТСЯ для РЕАЛИЗАЦИИ - AExportFormater.
    /// Это уменьшает трудоемкость создания форматировщиков.
    /// </summary>
    public interface IExportFormater : IUniqueService
    {
        /// <summary>
        /// Получить имена всех существующих шаблонов
        /// </summary>
        /// <returns>Имена всех шаблонов</returns>
        string[] GetPatterns();

        /// <summary>
        /// Получить описание заданного шаблона
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <returns>Описание шаблона</returns>
        string GetPatternDescription(string patternName);

        /// <summary>
        /// Получить расширение итогового файла для заданного шаблона
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <returns>Расширение (без точки)</returns>
        string GetDefFileExt(string patternName);

        /// <summary>
        /// Отформатировать данные формата шаблоном с именем patternName. Данные возвращаются как список из массивов байтов, кодированных формата UTF8, каждый массив - отдельный файл.
        /// Все данные из набора помещаются в один файл, отдельно для каждого устройства в наборе.
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <param name="data">Данные в соотв. формате</param>
        /// <returns>Отформатированные данные для записи в файлы</returns>
        List<byte[]> FormatData(string patternName, DataSet data);

        /// <summary>
        /// Отформатировать данные с заданным формата с именем patternName. Данные возвращаются как список из массивов байтов, кодированных формата UTF8, каждый массив - отдельный файл.
        /// Все данные из набора помещаются в один файл, отдельно для каждого устройства в наборе.
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <param name="data">Данные для записи</param>
        /// <param name="profilePeriod">Значение интервала интегрирования</param>
        /// <param name="deviceSeparately">Сохранять ли данные для разных устройств раздельно или в одном файле</param>
        /// <returns>Отформатированные данные</returns>
        List<byte[]> FormatData(string patternName, DataSet data, int profilePeriod, bool deviceSeparately);

        /// <summary>
        /// Записать данные формата с заданным шаблоном в указанный файл.
        /// Все данные из набора помещаются в один файл.
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <param name="data">Данные для записи</param>
        /// <param name="fileName">Имя файла для записи</param>
        [Obsolete("SaveData is deprecated")]
        void SaveData(string patternName, DataSet data, string fileName);

        /// <summary>
        /// Записать данные формата с заданным шаблоном в указанный файл.
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <param name="data">Данные для записи</param>
        /// <param name="fileName">Имя файла для записи</param>
        /// <param name="profilePeriod">Значение интервала интегрирования</param>
        /// <param name="deviceSeparately">Сохранять ли данные для разных устройств раздельно или в одном файле</param>
        [Obsolete("SaveData is deprecated")]
        void SaveData(string patternName, DataSet data, string fileName, int profilePeriod, bool deviceSeparately);

        /// <summary>
        /// Получить заданный шаблон в сериализуемом виде
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <returns>Сериализуемый объект, описывающий шаблон</returns>
        FFormatBase GetPattern(string patternName);

        /// <summary>
        /// Установить заданный шаблон для форматировщика
        /// </summary>
        /// <param name="patternName">Имя шаблона</param>
        /// <param name="format">Объект, описывающий шаблон</param>
        void SetPattern(string patternName, FFormatBase format);

        /// <summary>
        /// Получить форматировщик для потока для заданного формата и интервала интегрирования
        /// </summary>
        IStreamExportFormater StreamFormat(string patternName, string baseFileName, int profilePeriod, bool deviceSeparately);
        /// <summary>
        /// Получить список имен и описаний источников отчета
        /// </summary>
        ExportPatternSourceInfo[] GetPatternSources();
        /// <summary>
        /// Получить текст
        /// </summary>
        StreamReader GetPatternSource(string patternName);
    }

    /// <summary>
    /// Интерфейс-посредник для работы с задачами экспорта
    /// </summary>
    public interface IExportTasks
    {
        /// <summary>
        /// Получить задачу экспорта
        /// </summary>
        /// <param name="id">Идентификатор задачи</param>
        /// <returns>Задача</returns>
        ExportTask Get(int id);
        /// <summary>
        /// Добавить задачу экспорта
        /// </summary>
        /// <param name="task">Задача</param>
        /// <returns>Идентификатор созданной задачи</returns>
        int Create(ExportTask task);
        /// <summary>
        /// Обновить задачу экспорта
        /// </summary>
        /// <param name="id">Идентификатор задачи</param>
        /// <param name="task">Задача</param>
        bool Update(int id, ExportTask task);
        /// <summary>
        /// Удалить задачу экспорта
        /// </summary>
        /// <param name="id">Идентификатор задачи</param>
        bool Delete(int id);
        /// <summary>
        /// Найти задачи экспорта удовлетворяющие заданным критериям
        /// </summary>
        /// <param name="sysId">Идентификатор источника данных</param>
        /// <param name="groupId">Идентификатор группы объектов</param>
        /// <param name="schedId">Идентификатор расписания</param>
        /// <param name="clientId">Идентификатор клиента, создавшего задачу</param>
        /// <param name="enabled">Включена ли задача</param>
        /// <returns>Найденные задачи экспорта</returns>
        int[] Find(int? sysId, int? groupId, int? schedId, int? clientId, bool? enabled);
    }

    /// <summary>
    /// Интерфейс-посредник для работы с шаблонами задач экспорта
    /// </summary>
    public interface IExportTemplates
    {
        /// <summary>
        /// Получить идентификаторы имеющихся шаблонов
        /// </summary>
        int[] Ids();
        /// <summary>
        /// Получить шаблон задачи экспорта
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <returns>Шаблон</returns>
        ExportTemplate Get(int id);
        /// <summary>
        /// Получить имя указанного шаблона
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <returns>Имя шаблона</returns>
        string GetName(int id);
        /// <summary>
        /// Создать шаблон задачи экспорта
        /// </summary>
        /// <param name="template">Шаблон</param>
        int Create(ExportTemplate template);
        /// <summary>
        /// Обновить шаблон задачи экспорта
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <param name="template">Шаблон</param>
        /// <returns>Успешно ли обновлен шаблон</returns>
        bool Update(int id, ExportTemplate template);
        /// <summary>
        /// Удалить шаблон задачи экспорта
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <returns>Успешно ли удален шаблон</returns>
        bool Delete(int id);
        /// <summary>
        /// Определить, используется ли указанный шаблон в задачах на экспорт
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        bool IsUsed(int id);
    }

    public interface IStreamExportFormater
    {
        /// <summary>
        /// Добавить данные в отчет. Этот метод рекомендуется использовать для экспорта больших объемов данных
        /// </summary>
        void AddData(DataSet data);
        /// <summary>
        /// Указать, что данных в отчет будет добавлено
        /// </summary>
        void Finish();
        /// <summary>
        /// Получить полный список файлов, в которые будет выгружен отчет
        /// </summary>
        IEnumerable<string> GetFiles();
    }
}

#endregion

namespace Add.GeoInfo
{
    /// <summary>
    /// Фаза подключения потребителя
    /// </summary>
    public enum Phase
    {
		/// <summary>
		/// Не определено
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// Фаза A
		/// </summary>
		A,
		/// <summary>
		/// Фаза B
		/// </summary>
		B,
		/// <summary>
		/// Фаза C
		/// </summary>
		C,
		/// <summary>
		/// Три фазы
		/// </summary>
		Three
    }
}

#region Add.IEvLogDevReaderNS

namespace Add.IEvLogDevReaderNS
{
    using System.Collections.Generic;
    using System.Data;
    using SelraNix;
    using Add.Interfaces;
    using Add.DevTypeRef;

    /// <summary>
    /// Результат выполнения задачи считывания журнала событий
    /// </summary>
    [Serializable]
    public struct EventLogSessionResult
    {
        /// <summary>
        /// Прочитанные данные
        /// </summary>
        public DataTable Events;
        /// <summary>
        /// Произошла ли ошибка или задача не выполнена
        /// </summary>
        public bool IsIncomplete;
    }

    /// <summary>
    /// Интерфейс сервиса чтения событий устройств.
    /// Реализацию рекомендуется создавать на основе абстрактного сервиса AUnpollingSevice
    /// </summary>
    public interface IEventLogReader:IUniqueService
    {
        /// <summary>
        /// Запуск задачи на чтение журнала событий устройства
        /// </summary>
        /// <param name="session">Информация о сессии</param>
        /// <returns>Возвращает ID запущенной операции. В случае возникновения ошибки возвращает NULL.</returns>
        int? Start(IEventLogSession session);
        /// <summary>
        /// Проверка запущенной задачи на чтение журнала событий на завершение.
        /// </summary>
        /// <param name="sessionId">ID запущенной задачи</param>
        /// <returns>Возвращает TRUE - если задача выполнена.</returns>
        bool Check(int sessionId);
        /// <summary>
        /// Получить результат выполнения задачи. Полученные данные будут удалены, включая детали завершенной сессии чтения.
        /// </summary>
        /// <param name="sessionId">ID запущенной задачи</param>
        /// <returns>Таблица прочитанных событий, сгруппированных по адресу устройства</returns>
        EventLogSessionResult GetData(int sessionId);
        /// <summary>
        /// Удаление сессии считывания журнала событий и прерывание активной задачи чтения событий
        /// </summary>
        void Delete(int sessionId);

        /// <summary>
        /// Отмена выполнения задачи на чтение журнала событий устройства
        /// </summary>
        /// <param name="sessionId">Id задачи, которую требуется отменить</param>
        void Cancel(int sessionId);
    }

    public interface IEventLogSession
    {
        /// <summary>
        /// Устройство
        /// </summary>
        DeviceData Device { get; }

        /// <summary>
        /// Информация об объекту профиля события
        /// </summary>
        Cosem_ProfileInfo ProfileInfo { get; }

        /// <summary>
        /// Определение объекта профиля событий
        /// </summary>
        ObjectDefinition ProfileObjectDefinition { get; }
    }
}

#endregion

namespace Add.Interfaces
{
    [Serializable]
    public enum AuthenticationType
    {
        UserPassword = 0,
        /// <summary>
        /// SqlServer is an alias with the same value 0 as UserPassword, so the two are
        /// indistinguishable at run time. ToString on 0 may print either name, and a switch cannot
        /// list both as separate cases.
        /// </summary>
        SqlServer = UserPassword,
        Windows = 1
    }

    [Serializable]
    public struct CAD_With_Period
    {
        public int DeviceId;
        public long TypeId;
        public DateTime Date;
        public DateTime Time;
        public int Period;
        public int DayOfMonth;
        public Add.MELTARIX.Cosem_Attribute_Descriptor Cad;
    }

    public enum CPStatus
    {
        csNew = 0,
        csAssigned = 1,
        csDeleted = 2
    }

    public enum CPType
    {
        Simple = 0,
        OnePhase = 1,
        ThreePhase = 2,
        Channel1 = 3,
        Channel2 = 4,
        Channel3 = 5,
        Channel4 = 6,
        Balance = 7,
        BalanceIn = 8,
        BalanceOut = 9
    }

    public enum CP_SortedColumn
    {
        Resourse = 0,
        DeviceID = 1,
        LogicalID = 2,
        CustomerCode = 3,
        DeviceType = 4,
        DeviceStatus = 5,
        EANCode = 6,
        PointName = 7,
        SoftVer = 8,
        SomVer = 9,
        UID1 = 10,
        UID2 = 11,
        StatusDate = 12
    }

    [Serializable]
    public struct CalcFormula
    {
        public int Ident;
        public CalcFormulaItem[] Items;
    }

    [Serializable]
    public struct CalcFormulaItem
    {
        public char Operation;
        public ushort ClassId;
        public byte[] RegisterLn;
        public sbyte Attribute;
        public int Const;
        public double DefaultValue;
    }

    [Serializable]
    public struct CfgProfileInfo
    {
        public int DevId;
        public DateTime date;
        public CAD_With_Period[] cad_periods;
    }

    [Serializable]
    public enum CfgType
    {
        /// <summary>
        /// No member has the value 0 or 2, so default(CfgType), which is 0, names no member.
        /// </summary>
        Switch = 1,
        Tariff = 3,
        Profile_0 = 4,
        Profile_1 = 5,
        SSC_Siren = 6,
        SSC_Profile_A = 7,
        LCU_Profile = 8,
        SSC_Switch = 9,
        LCU_Switch = 10,
        LCU_Location = 11,
        SSC_Profile_B = 12,
        SSC_Profile_C = 13,
        Power_Limits = 14,
        Technical_data = 15,
        Cos_F = 16,
        Relay2_Profile = 17,
        LCU_Lamp_time = 18,
        Calendar = 19,
        Idle_time = 20,
        AIU_Impulse_interface = 21,
        AIU_Mbus_interface = 22,
        AIU_Flownetix_interface = 23,
        SSC_Siren_control = 24,
        SSC_Settings = 25,
        Remote_Display = 26,
        AIU_Neptun_interface = 27,
        MaxDemand = 28,
        Local_Display = 29,
        Monitor1 = 30,
        Monitor2 = 31,
        SSCDirectSwitchCh1 = 32,
        SSCRelayProfile = 33,
        Clock = 34,
        DirectSwitch = 35,
        Clear = 36,
        SSCDLMS_Siren_1 = 37,
        SSCDirectSwitchCh2 = 38,
        SSCDirectSwitchCh3 = 39,
        SSCDLMS_Sunrise = 40,
        SSCDLMS_Siren_2 = 41,
        AIUDLMS_PulseInput1 = 42,
        AIUDLMS_PulseInput2 = 43,
        AIUDLMS_PulseInput3 = 44,
        AIUDLMS_PulseInput4 = 45,
        Profile_2 = 46,
        Profile_3 = 47,
        Profile_4 = 48,
        Profile_5 = 49,
        Profile_6 = 50,
        SSCDLMS_VoltLim_A = 51,
        SSCDLMS_VoltLim_B = 52,
        SSCDLMS_VoltLim_C = 53,
        SSCDLMS_ControlVoltLim = 54,
        PiiGAB_Interface = 55,
        SSCDLMS_AfterOutVolt = 56,
        Alarm_Config = 57,
        Alarm_Reset = 58,
        Sts_ChangeMode = 59,
        Sts_ClearMode = 60,
        Monitor3 = 61,
        Monitor4 = 62,
        Monitor5 = 63,
        Monitor6 = 64,
        Monitor7 = 65,
        DirectSwitchTimeout = 66,
        PasswordConfig = 67,
        LCDConfig = 68,
        AIUMbusSearch = 69,
        SSCDLMS_Volt = 70
    }

    [Serializable]
    public enum ConfigTaskType
    {
        Read = 0,
        Write = 1
    }

    [Serializable]
    public enum DBServerType
    {
        SqlServer = 0,
        Oracle = 1
    }

    /// <summary>
    /// Stored in a byte, so casts from values above 255 do not compile without an explicit
    /// conversion.
    /// </summary>
    public enum DeviceActivityStatus : byte
    {
        Inactive = 0,
        Active = 1,
        Unavailable = 2
    }

    [Serializable]
    public struct DeviceCustomer
    {
        public int ID;
        public DeviceStatus Status;
        public DevType Type;
        public string PhysicalID;
        public string LogicalID;
        public string CustomerID;
        public string UID1;
        public string UID2;
        public string EANCode;
    }

    [Serializable]
    public struct DeviceHistory
    {
        public int deviceID;
        public DateTime dateReplaced;
        public ReplacementReason reason;
    }

    public enum DeviceStatus
    {
        /// <summary>
        /// New is 0, so a default DeviceState or DeviceCustomer reports status New.
        /// </summary>
        New = 0,
        Verifying = 1,
        Verified = 2,
        Incorrect = 3,
        Registered = 4,
        Working = 5,
        Deactivated = 6,
        Replaced = 7,
        Deleted = 8,
        Timeout = 9,
        Imported = 10
    }

    [Serializable]
    public struct DeviceTransformer
    {
        public int DeviceID;
        public DateTime DateInstalled;
        public float Ratio;
        public TransformatorType Type;
    }

    [Serializable]
    public enum DynamicType
    {
        Static = 0,
        Dynamic = 1
    }

    [Serializable]
    public enum FolderIcon
    {
        GroupManager = 0,
        BalanceGroup = 1,
        InfoSystem = 2
    }

    public enum GroupChangeType
    {
        /// <summary>
        /// RemoveGroup is the only type for which GroupChangeEventArgs requires groupsDeleted.
        /// </summary>
        AddGroup = 0,
        RemoveGroup = 1,
        AddItems = 2,
        RemoveItems = 3
    }

    [Serializable]
    public enum GroupTypes
    {
        /// <summary>
        /// ogtUnknown is 0 and is the enum default, but BaseObjectGroup starts its Type at
        /// ogtAddress instead.
        /// </summary>
        ogtUnknown = 0,
        ogtControlPoint = 1,
        ogtAddress = 2,
        ogtDevice = 3,
        ogtConsumer = 4,
        ogtBalance = 5,
        ogtBalanceIn = 6,
        ogtBalanceOut = 7,
        ExternalInfoSystem = 8,
        ogtTempControlPoint = 9
    }

    public interface IAlarmsNotificationService : IUniqueService
    {
        void SelectAlarms(int groupId, IEnumerable<string> alarms);
        IEnumerable<string> GetSelectedAlarms(int groupId);
        IEnumerable<string> GetIgnoredAlarms(int groupId);
        IEnumerable<string> GetAlarmRecipients();
        void SaveAlarmRecipients(IEnumerable<string> addresses);
        void ClearAlarmRecipients();
    }

    public interface IAnalyticSystemManager : IUniqueService
    {
        IEnumerator<OutOfBoundaryBox> OutOfBoudaryAnalyzingForRegisters(DateTime dateFrom, DateTime dateTo, double boundary, ushort classId, byte[] logicalName, List<int> devices);
    }
}
