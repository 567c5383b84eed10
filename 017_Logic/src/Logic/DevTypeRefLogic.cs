/*
 * Front object behind IDevTypeRef. It owns one ReaderWriterLock and a set of managers that all
 * share it. DevTypesManager gets references to all the other managers, and loading through it
 * fills their name and object sets. Most lookups here take a reader lock around a call into
 * DevTypesManager or a manager; the overloads without a lock delegate directly. Being a
 * MarshalByRefObject, it can be used across application domains through a proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Add.Interfaces;
using Add.DevTypeRef.BitFieldParser;

namespace Add.DevTypeRef.Logic
{
  public class DevTypeRefLogic : MarshalByRefObject, IDevTypeRef, IUniqueService
  {
    #region ILogger

    /// <summary>
    /// Backing field for Logger; the setter also passes the value to DevTypesManager.
    /// </summary>
    private ILogger _logger;


    public ILogger Logger
    {
      get { return _logger; }
      // Reads _devTypesManager, so it must not run before the constructor has created that
      // manager.
      set
      {
        _logger = value;
        _devTypesManager.Logger = value;
      }
    }

    #endregion ILogger

    #region IUniqueService

    public string UniqueID { get; protected set; }

    #endregion IUniqueService

    /// <summary>
    /// These managers are created once and shared. DevTypesManager holds references to the others,
    /// so clearing or filling them through either path affects the same sets.
    /// </summary>
    private readonly GeneralResources _generalResources;
    private readonly RegistersManager _registersManager;
    private readonly DataManager _dataManager;
    private readonly ObjectsManager _objectsManager;
    private readonly DevTypesManager _devTypesManager;
    private readonly ConfigsManager _configsManager;
    private readonly ServiceManager _serviceManager;
    private readonly AllarmsManager _allarmsManager;

    /// <summary>
    /// Single lock for the whole component, handed to every manager so their reads and loads are
    /// ordered against each other.
    /// </summary>
    private readonly ReaderWriterLock _storageLock = new ReaderWriterLock();

    /// <summary>
    /// Builds the managers first and assigns Logger last, because the Logger setter forwards to
    /// _devTypesManager. The logger is also passed directly into the DevTypesManager constructor.
    /// </summary>
    public DevTypeRefLogic(ILogger logger, string uniqueId)
    {
      UniqueID = uniqueId;
      _generalResources = new GeneralResources(_storageLock);
      _registersManager = new RegistersManager(_storageLock);
      _dataManager = new DataManager(_storageLock);
      _objectsManager = new ObjectsManager(_storageLock);
      _configsManager = new ConfigsManager(_storageLock);
      _serviceManager = new ServiceManager(_storageLock);
      _allarmsManager = new AllarmsManager(_storageLock);
      _devTypesManager = new DevTypesManager(logger, _generalResources, _objectsManager, _dataManager,
                                            _registersManager, _configsManager, _serviceManager, _allarmsManager, _storageLock);
      Logger = logger;
    }

    public void LoadAll()
    {
      // Holds a reader lock while loading and also passes the same lock to
      // DevTypesManager.LoadAll.
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        _devTypesManager.LoadAll(_storageLock);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public void LoadType(DevType devType)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        _devTypesManager.LoadType(devType);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public int GetLoadedFilesCount()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetLoadedFilesCount();
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public IEnumerable<DevType> GetLoadedTypes()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetLoadedTypes();
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public IEnumerable<DevType> GetSupportedTypes()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetSupportedTypes();
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Empties every cleared manager before loading, so types from an earlier load do not mix with
    /// the new ones. Neither step takes the lock here.
    /// </summary>
    public bool LoadTypes(string xmlPath, string userXmlPath)
    {
      ClearAll();
      return _devTypesManager.LoadTypes(xmlPath, userXmlPath);
    }

    public string GetFileNameByDevType(string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetFileNameByDevType(producer, typeId, subType1, subType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Unlike the four-part overload above, this one calls DevTypesManager without locking.
    /// </summary>
    public string GetFileNameByDevType(DevType devType)
    {
      return _devTypesManager.GetFileNameByDevType(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    /// <summary>
    /// Clears DevTypesManager first and then each name or object manager; afterwards the alarm sets
    /// hold only "DeviceConnection".
    /// </summary>
    private void ClearAll()
    {
      _devTypesManager.Clear();
      _registersManager.Clear();
      _objectsManager.Clear();
      _generalResources.Clear();
      _allarmsManager.Clear();
      _configsManager.Clear();
      _serviceManager.Clear();
    }

    /// <summary>
    /// The resource, interface and category lookups go straight to GeneralResources with no lock
    /// taken here.
    /// </summary>
    public string GetResourceName(int id)
    {
      return _generalResources.GetResourceName(id);
    }

    public int[] GetResources()
    {
      return _generalResources.GetResources();
    }

    public string[] GetResourceNames(int[] resId)
    {
      return _generalResources.GetResourceNames(resId);
    }

    public string GetInterfaceName(int id)
    {
      return _generalResources.GetInterfaceName(id);
    }

    public int[] GetInterfaces()
    {
      return _generalResources.GetInterfaces();
    }

    public string[] GetInterfaceNames(int[] interfaceId)
    {
      return _generalResources.GetInterfaceNames(interfaceId);
    }

    public string GetObjCategoryName(int id)
    {
      return _generalResources.GetObjCategoryName(id);
    }

    public int[] GetObjCategories()
    {
      return _generalResources.GetObjCategories();
    }

    public string[] GetObjCategoryNames(int[] categoryId)
    {
      return _generalResources.GetObjCategoryNames(categoryId);
    }

    /// <summary>
    /// Static helper independent of loaded files: the name depends only on class and attribute id.
    /// </summary>
    public string GetDefaultAttributeName(ushort classId, sbyte attributeId)
    {
      return Utils.GetDefaultAttributeName(classId, attributeId);
    }

    /// <summary>
    /// Register, Data and object listings are snapshot arrays; each manager takes the reader lock
    /// itself.
    /// </summary>
    public x_ShortObjectInfo[] GetAllRegisters()
    {
      return _registersManager.GetAllRegisters();
    }

    public x_ShortObjectInfo[] GetAllNonAlarmRegisters()
    {
      return _registersManager.GetAllNonAlarmRegisters();
    }

    public x_ShortObjectInfo[] GetAllDatas()
    {
      return _dataManager.GetAllDatas();
    }

    public x_ShortObjectInfo[] GetAllNonAlarmDatas()
    {
      return _dataManager.GetAllNonAlarmDatas();
    }

    public x_ShortObjectInfo[] GetAllObjects()
    {
      return _objectsManager.GetAllObjects();
    }

    public x_ShortObjectInfo[] GetAllObjects(int category)
    {
      return _objectsManager.GetAllObjects(category);
    }

    public x_ShortObjectInfo[] GetAllObjects(ushort classId)
    {
      return _objectsManager.GetAllObjects(classId);
    }

    /// <summary>
    /// A null resourceId or interfaceId is passed on as is; how it filters is up to
    /// DevTypesManager.GetDevTypes.
    /// </summary>
    public DevType[] GetDevTypes(string producer, int? resourceId, int? interfaceId)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetDevTypes(producer, resourceId, interfaceId);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// The DevType overload unpacks Producer, TypeId, SubType1 and SubType2 and checks under a
    /// reader lock. The four-part overload below calls without one.
    /// </summary>
    public bool CheckDevType(DevType devType)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.CheckDevType(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public bool CheckDevType(string producer, int typeId, int subType1, int subType2)
    {
      return _devTypesManager.CheckDevType(producer, typeId, subType1, subType2);
    }

    public DevType FillDevType(DevType devType)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.FillDevType(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public DevType FillDevType(string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.FillDevType(producer, typeId, subType1, subType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Both GetConfigHash overloads delegate without locking.
    /// </summary>
    public byte[] GetConfigHash(DevType devType)
    {
      return _devTypesManager.GetConfigHash(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    public byte[] GetConfigHash(string producer, int typeId, int subType1, int subType2)
    {
      return _devTypesManager.GetConfigHash(producer, typeId, subType1, subType2);
    }

    /// <summary>
    /// Looks up the types whose config hash matches the given bytes, under a reader lock.
    /// </summary>
    public DevType[] GetDevTypesByConfigHash(byte[] configHash)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetDevTypesByConfigHash(configHash);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public Config[] GetConfigs(DevType devType)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetConfigs(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }


    public Config[] GetConfigs(string producer, int typeId, int subType1, int subType2)
    {
      return _devTypesManager.GetConfigs(producer, typeId, subType1, subType2);
    }

    public Service[] GetServices(DevType devType)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetServices(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public Service[] GetServices(string producer, int typeId, int subType1, int subType2)
    {
      return _devTypesManager.GetServices(producer, typeId, subType1, subType2);
    }

    /// <summary>
    /// Returns the names gathered across all loaded types, not those of one type.
    /// </summary>
    public string[] GetAllConfigNames()
    {
      return _configsManager.GetAllConfigNames();
    }

    public string[] GetAllServicesNames()
    {
      return _serviceManager.GetAllServicesNames();
    }

    public x_ShortObjectInfo[] GetObjects(string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetObjects(producer, typeId, subType1, subType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetObjects(DevType devType)
    {
      return _devTypesManager.GetObjects(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    public x_ShortObjectInfo[] GetObjectsByLn(string producer, int typeId, int subType1, int subType2, byte[] ln)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetObjectsByLn(producer, typeId, subType1, subType2, ln);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetObjectsByLn(DevType devType, byte[] ln)
    {
      return _devTypesManager.GetObjectsByLn(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, ln);
    }

    public x_ShortObjectInfo[] GetObjectsByClass(string producer, int typeId, int subType1, int subType2, ushort classId)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetObjectsByClass(producer, typeId, subType1, subType2, classId);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetObjectsByClass(DevType devType, ushort classId)
    {
      return _devTypesManager.GetObjectsByClass(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, classId);
    }

    public x_ShortObjectInfo[] GetObjectsByCategory(string producer, int typeId, int subType1, int subType2, int category)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetObjectsByCategory(producer, typeId, subType1, subType2, category);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetObjectsByCategory(DevType devType, int category)
    {
      return _devTypesManager.GetObjectsByCategory(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, category);
    }

    public x_ShortObjectInfo[] GetRegisters(string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetRegisters(producer, typeId, subType1, subType2);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetRegisters(DevType devType)
    {
      return _devTypesManager.GetRegisters(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    public bool CheckCosemObject(string producer, int typeId, int subType1, int subType2,
      ushort classId, byte[] ln)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.CheckCosemObject(producer, typeId, subType1, subType2, classId, ln);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public bool CheckCosemObject(DevType devType, ushort classId, byte[] ln)
    {
      return _devTypesManager.CheckCosemObject(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, classId, ln);
    }

    public Cosem_Obj_Base GetCosemObject(string producer, int typeId, int subType1, int subType2,
     ushort classId, byte[] ln)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, classId, ln);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public Cosem_Obj_Base GetCosemObject(DevType devType, ushort classId, byte[] ln)
    {
      return _devTypesManager.GetCosemObject(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, classId, ln);
    }

    /// <summary>
    /// This attribute-level lookup locks in its DevType overload; the four-part overload below does
    /// not.
    /// </summary>
    public Cosem_Obj_Base GetCosemObject(DevType devType, ushort classId, byte[] ln, sbyte attributeId)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return _devTypesManager.GetCosemObject(devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2, classId, ln, attributeId);
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }


    public Cosem_Obj_Base GetCosemObject(string producer, int typeId, int subType1, int subType2,
     ushort classId, byte[] ln, sbyte attributeId)
    {
      return _devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, classId, ln, attributeId);
    }

    public string[] GetAllAlarms()
    {
      return _allarmsManager.GetAllAlarms();
    }

    public string[] GetAllAlarmsEx()
    {
      return _allarmsManager.GetAllAlarmsEx();
    }

    /// <summary>
    /// The alarm lookups pass _devTypesManager in, so AllarmsManager reads the current object
    /// definitions under its own reader lock.
    /// </summary>
    public string[] GetAlarms(string producer, int typeId, int subType1, int subType2)
    {
      return _allarmsManager.GetAlarms(_devTypesManager, producer, typeId, subType1, subType2);
    }

    public string[] GetAlarms(DevType devType)
    {
      return _allarmsManager.GetAlarms(_devTypesManager, devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    public string[] GetAlarmsEx(string producer, int typeId, int subType1, int subType2)
    {
      return _allarmsManager.GetAlarmsEx(_devTypesManager, producer, typeId, subType1, subType2);
    }

    public string[] GetAlarmsEx(DevType devType)
    {
      return _allarmsManager.GetAlarmsEx(_devTypesManager, devType.Producer, devType.TypeId, devType.SubType1, devType.SubType2);
    }

    /// <summary>
    /// Picks a ProfileKind for each profile by searching the loaded types in order. The first type
    /// that has the object as a Cosem_ProfileInfo supplies its Kind; otherwise the kind stays
    /// Periodical. An empty input gives an empty array.
    /// </summary>
    public ProfileKind[] GetDefaultProfileKinds(x_ShortObjectInfo[] profiles)
    {
      var result = new ProfileKind[profiles.Length];
      // The loaded types are copied once, so every profile is searched against the same list.
      var devTypes = GetLoadedTypes().ToArray();
      for (int i = 0; i < profiles.Length; i++)
      {
        var obj = profiles[i];
        result[i] = ProfileKind.Periodical; // default value
        foreach (var devType in devTypes)
        {
          // A type that has the object under a class other than Cosem_ProfileInfo is passed over,
          // and the search goes on with the next type.
          if (CheckCosemObject(devType, obj.class_id, obj.ln))
          {
            var profileObj = GetCosemObject(devType, obj.class_id, obj.ln) as Cosem_ProfileInfo;
            if (profileObj != null)
            {
              result[i] = profileObj.Kind;
              break;
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Splits a raw attribute value into bit-field parts using the field layout of the object's
    /// definition. It returns null when the attribute id is not 2, when the object is absent for
    /// the type, when the object is neither Data nor Register, or when no fields are defined.
    /// </summary>
    public IEnumerable<BitFieldInfo> GetBitFieldInfo(DevType devType, ushort classId, byte[] ln, sbyte attributeId, long value)
    {
      if (attributeId != 2)
        return null;

      if (!CheckCosemObject(devType, classId, ln))
        return null;

      var cosemObject = GetCosemObject(devType, classId, ln);

      x_Field[] fields = null;
      if (cosemObject is Cosem_DataInfo)
      {
        var dataInfo = cosemObject as Cosem_DataInfo;
        // A Data object must have exactly one data description; with two or more, which layout
        // applies is ambiguous, so null is returned.
        if (dataInfo.DataDescr.Length != 1)
          return null;
        fields = dataInfo.DataDescr[0].BitField;
      }

      // Registers keep their bit fields directly on the object rather than in a data description.
      if (cosemObject is Cosem_RegisterInfo)
      {
        fields = (cosemObject as Cosem_RegisterInfo).BitField;
      }

      if (fields == null)
        return null;

      // An empty field array returns null rather than an empty result.
      if (fields.Length == 0)
        return null;

      // Example: a register with three defined fields and value 5 passes those three fields and 5
      // to the parser, which returns the parsed parts.
      return BitFieldParser.BitFieldParser.Parse(fields, value);
    }
  }
}
