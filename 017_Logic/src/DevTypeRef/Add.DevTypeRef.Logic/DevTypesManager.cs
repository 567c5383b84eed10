/*
 * Keeps a catalogue of device types read from XML type files and answers lookups of types,
 * configs, services and COSEM objects for each type. LoadTypes starts a background thread that
 * scans the file list and maps each type key to the index of its file. Every query that checks
 * _loadCompleteFlag waits on _loadComplete until that scan ends. File content is parsed lazily:
 * the first query for a type whose file is not loaded upgrades the shared ReaderWriterLock,
 * deserializes the file, indexes its objects in the FileInfo entry and passes names on to the
 * other managers. For producers ADD and ADX, a missing SubType1 falls back to lower values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Add.Interfaces;

namespace Add.DevTypeRef.Logic
{
    internal class DevTypesManager
    {
        /// <summary>
        /// One serializer for DevTypeFile, reused by DeserializeDevTypeFile for every file that is
        /// loaded lazily.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof (DevTypeFile));
        /// <summary>
        /// Maps each type key to its index in _fileInfos and is filled only by LoadTypesThread. The
        /// first file that declares a key keeps it; later duplicates are logged and dropped.
        /// </summary>
        private readonly SortedDictionary<StructDevTypeKey, int> _devTypesList = new SortedDictionary<StructDevTypeKey, int>();
        /// <summary>
        /// Collects the DevTypes of each file as LoadSingleFile finishes it, and is read by
        /// GetLoadedTypes.
        /// </summary>
        private readonly List<DevType> _loadedTypes = new List<DevType>();
        private int _loadedFilesCount;
        /// <summary>
        /// Holds one entry per XML file from FilesUtils.GetFiles, in the same order. FileInfo is a
        /// struct, so IsLoaded, DevTypes and the other fields are changed through the array
        /// element, never through a foreach copy.
        /// </summary>
        private FileInfo[] _fileInfos;
        private ObjectsManager _objectsManager;
        private GeneralResources _generalResources;
        private DataManager _dataManager;
        private RegistersManager _registersManager;
        private ConfigsManager _configsManager;
        private ServiceManager _serviceManager;
        private AllarmsManager _allarmsManager;
        /// <summary>
        /// Lock passed in by the owner. GetInfoByDevType upgrades it to writer while a file is
        /// parsed.
        /// </summary>
        private ReaderWriterLock _storageLock;
        /// <summary>
        /// Set, together with _loadCompleteFlag, in the finally block of LoadTypesThread. The flag
        /// lets queries skip WaitOne once the scan is done, and Clear resets both.
        /// </summary>
        private readonly ManualResetEvent _loadComplete = new ManualResetEvent(false);
        private bool _loadCompleteFlag;

        public ILogger Logger { get; set; }

        public DevTypesManager(ILogger logger, GeneralResources generalResourcesArg, ObjectsManager objectsManager,
            DataManager dataManager, RegistersManager registersManager, ConfigsManager configsManager, ServiceManager serviceManager, AllarmsManager allarmsManager, ReaderWriterLock storageLock)
        {
            Logger = logger;
            _generalResources = generalResourcesArg;
            _objectsManager = objectsManager;
            _dataManager = dataManager;
            _registersManager = registersManager;
            _configsManager = configsManager;
            _serviceManager = serviceManager;
            _allarmsManager = allarmsManager;
            _storageLock = storageLock;
        }

        /// <summary>
        /// Filters the types of every file whose DevTypes is not null; a null argument means that
        /// field is not filtered, so (null, null, null) returns every known type. Files whose
        /// header scan or full load failed have DevTypes null and are left out. No file content is
        /// loaded here.
        /// </summary>
        public DevType[] GetDevTypes(string producer, Int32? resourceId, Int32? interfaceId)
        {
            // Blocks until LoadTypesThread has filled _fileInfos. The event is only waited on
            // while the flag is still false.
            if (!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            var al = new List<DevType>();
            foreach (FileInfo fileInfo in _fileInfos)
            {
                if(fileInfo.DevTypes==null)
                {
                    continue;
                }
                foreach (DevType devType in fileInfo.DevTypes)
                {
                    if (producer != null && producer != devType.Producer)
                    {
                        continue;
                    }
                    if (resourceId != null && resourceId.Value != devType.ResourceId)
                    {
                        continue;
                    }
                    if (interfaceId != null && interfaceId.Value != devType.Interface)
                    {
                        continue;
                    }
                    al.Add(devType);
                }
            }
            return al.ToArray();
        }

        /// <summary>
        /// Answers from the key map alone and never loads the file.
        /// </summary>
        public Boolean CheckDevType(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            if (!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            // For ADD and ADX, SubType1 steps down, keeping its high bits, until its low byte
            // reaches 0. For 0x0105 the keys tried are 0x0105, 0x0104 and so on down to 0x0100,
            // six in all. Other producers need an exact match.
            if (producer == "ADD" || producer == "ADX")
            {
                int maxSubType1 = (skey.SubType1 & 0xFF);
                while (maxSubType1 >= 0)
                {
                    if (_devTypesList.ContainsKey(skey))
                    {
                        return true;
                    }
                    maxSubType1--;
                    skey.SubType1--;
                }
                return false;
            }
            {
                return _devTypesList.ContainsKey(skey);
            }
        }

        /// <summary>
        /// GetInfoByDevType leaves skey.SubType1 at the value that matched, so the loop finds that
        /// stored entry and then writes the requested subType1 into it. A request for 0x0105
        /// matched by 0x0100 returns a DevType carrying 0x0105.
        /// </summary>
        public DevType FillDevType(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            for (int i = 0; i < info.DevTypes.Length; i++)
			{
                DevType type = info.DevTypes[i];
			    if (skey.Equals(new StructDevTypeKey(type)))
			    {
			        type.SubType1 = subType1;
			        return type;
			    }
			}
            // Puts back the requested SubType1 so the exception names the type that was asked for.
            skey.SubType1 = subType1;
            throw new DevTypeRefException("Type {0} not supported", skey);
        }

        /// <summary>
        /// Loads the file if needed and returns its Md5. DeserializeDevTypeFile computes that value
        /// from the upper-cased folder and file name, not from the file content, and
        /// GetDevTypesByConfigHash matches against it.
        /// </summary>
        public Byte[] GetConfigHash(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            return info.Md5;
        }

        /// <summary>
        /// Returns the types of every loaded file whose Md5 equals configHash byte for byte.
        /// Unloaded files are skipped before Md5 is touched, so a file only matches after something
        /// has loaded it, such as GetConfigHash or LoadAll.
        /// </summary>
        public DevType[] GetDevTypesByConfigHash(Byte[] configHash)
        {
            if (!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            List<DevType> al = new List<DevType>();
            foreach (FileInfo fileInfo in _fileInfos)
            {
                if (!fileInfo.IsLoaded)
                {
                    continue;
                }
                if (fileInfo.DevTypes == null)
                {
                    continue;
                }
                // Comparing lengths first keeps the byte loop inside both arrays.
                if(fileInfo.Md5.Length != configHash.Length)
                {
                    continue;
                }
                bool ok = true;
                for (int i = 0; i < configHash.Length; i++)
                {
                    if (fileInfo.Md5[i] != configHash[i])
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    al.AddRange(fileInfo.DevTypes);
                }
            }
            return al.ToArray();
        }
 
        /// <summary>
        /// Returns the file's Configs array itself; the FileInfo copy shares it with the stored
        /// entry.
        /// </summary>
        public Config[] GetConfigs(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            return info.Configs;
        }

        /// <summary>
        /// Same as GetConfigs, but for the Services array.
        /// </summary>
        public Service[] GetServices(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            return info.Services;
        }

        /// <summary>
        /// Flattens ObjByClass, grouped by class id. AddObject puts each object into one class
        /// bucket, so each added object appears once.
        /// </summary>
        public x_ShortObjectInfo[] GetObjects(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            
            List<x_ShortObjectInfo> retList = new List<x_ShortObjectInfo>();
            foreach (var objList in info.ObjByClass.Values)
            {
                for (int j = 0; j < objList.Count; j++)
                {
                    retList.Add(new x_ShortObjectInfo(objList[j]));
                }
            }
            return retList.ToArray();
        }

        public x_ShortObjectInfo[] GetObjectsByLn(string producer, Int32 typeId, Int32 subType1, Int32 subType2,
            Byte[] ln)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);

            List<Cosem_Obj_Base> lst;
            // The logical name becomes a UInt64 key through the same ByteLnToUlong that AddObject
            // uses. An unknown name gives an empty array, while an unknown type throws from
            // GetInfoByDevType.
            if (!info.ObjByLn.TryGetValue(Cosem_Obj_Base.ByteLnToUlong(ln), out lst))
            {
                lst = new List<Cosem_Obj_Base>();
            }
            return Utils.ObjListToObjArray(lst);
        }

        public x_ShortObjectInfo[] GetObjectsByClass(string producer, Int32 typeId, Int32 subType1,
            Int32 subType2, UInt16 classId)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);

            List<Cosem_Obj_Base> lst;
            // A class id with no objects in the file gives an empty array.
            if (!info.ObjByClass.TryGetValue(classId, out lst))
            {
                lst = new List<Cosem_Obj_Base>();
            }
            return Utils.ObjListToObjArray(lst);
        }

        public x_ShortObjectInfo[] GetObjectsByCategory(string producer, Int32 typeId, Int32 subType1,
            Int32 subType2, Int32 category)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);

            List<Cosem_Obj_Base> lst;
            // A category with no objects in the file gives an empty array.
            if (!info.ObjByCategory.TryGetValue(category, out lst))
            {
                lst = new List<Cosem_Obj_Base>();
            }
            return Utils.ObjListToObjArray(lst);
        }

        /// <summary>
        /// Joins register, extended register and demand register objects, in that order. A class
        /// that is absent from the file adds nothing.
        /// </summary>
        public x_ShortObjectInfo[] GetRegisters(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            List<Cosem_Obj_Base> regList = new List<Cosem_Obj_Base>();
            List<Cosem_Obj_Base> lst;
            if (info.ObjByClass.TryGetValue((UInt16) CosemClasses.DLMS_CLASS_ID_REGISTER, out lst))
            {
                regList.AddRange(lst);
            }
            if (info.ObjByClass.TryGetValue((UInt16) CosemClasses.DLMS_CLASS_ID_EXTENDED_REGISTER, out lst))
            {
                regList.AddRange(lst);
            }
            if (info.ObjByClass.TryGetValue((UInt16) CosemClasses.DLMS_CLASS_ID_DEMAND_REGISTER, out lst))
            {
                regList.AddRange(lst);
            }
            return Utils.ObjListToObjArray(regList);
        }

        /// <summary>
        /// CheckDevType runs first, so an unknown type returns false instead of throwing; a file
        /// that fails to load still throws from GetInfoByDevType. Several objects can share a
        /// logical name, so the class id is checked in the list.
        /// </summary>
        public Boolean CheckCosemObject(string producer, Int32 typeId, Int32 subType1, Int32 subType2,
                                        UInt16 classId, Byte[] ln)
        {
            if (!CheckDevType(producer, typeId, subType1, subType2))
            {
                return false;
            }
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            List<Cosem_Obj_Base> lst;
            if (!info.ObjByLn.TryGetValue(Cosem_Obj_Base.ByteLnToUlong(ln), out lst))
            {
                return false;
            }
            foreach (var instance in lst)
            {
                if (instance.class_id == classId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the object up by logical name, then by class id, and returns Utils.CopyObject of
        /// the stored instance. An unknown name or class throws DevTypeRefException, and building
        /// that message reads six bytes of ln.
        /// </summary>
        public Cosem_Obj_Base GetCosemObject(string producer, Int32 typeId, Int32 subType1, Int32 subType2,
            UInt16 classId, Byte[] ln)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            FileInfo info = GetInfoByDevType(ref skey);
            List<Cosem_Obj_Base> lst;
            if (!info.ObjByLn.TryGetValue(Cosem_Obj_Base.ByteLnToUlong(ln), out lst))
            {
                throw new DevTypeRefException("Object ({1},{2},{3},{4},{5},{6}) not found in type {7}", classId, ln[0], ln[1], ln[2], ln[3], ln[4], ln[5], skey);
            }
            foreach (var instance in lst)
            {
                if (instance.class_id == classId)
                {
                    return (Cosem_Obj_Base)Utils.CopyObject(instance);
                }
            }
            throw new DevTypeRefException("Object ({0}:{1},{2},{3},{4},{5},{6}) not found in type {7}", classId, ln[0], ln[1], ln[2], ln[3], ln[4], ln[5], skey);
        }

        /// <summary>
        /// Appends ':' and an attribute name to the found object's Description, so "X" with the
        /// name "Event" becomes "X:Event". The name comes from Utils.GetDefaultAttributeName. The
        /// one exception is the parameter-list object 0,0,128,2,2,2, where attributeId -1 gives
        /// Event and -2 gives StartTime.
        /// </summary>
        public Cosem_Obj_Base GetCosemObject(string producer, Int32 typeId, Int32 subType1, Int32 subType2,
            UInt16 classId, Byte[] ln, SByte attributeId)
        {
            var found = GetCosemObject(producer, typeId, subType1, subType2, classId, ln);
            string attrName = Utils.GetDefaultAttributeName(classId, attributeId);
            // Исключение для события?
            if (classId == (UInt16) CosemClasses.DLMS_CLASS_ID_PARAMETERLIST
                && found.logical_name == "0,0,128,2,2,2"
                )
            {
                if (attributeId == -1)
                {
                    attrName = "Event";
                }
                if (attributeId == -2)
                {
                    attrName = "StartTime";
                }
            }

            // A null or empty name leaves Description unchanged.
            if (!String.IsNullOrEmpty(attrName))
            {
                found.Description += ":" + attrName;
            }
            return found;
        }

        /// <summary>
        /// Parses every file that has types but is not yet loaded, each under its own writer
        /// upgrade of the lock passed in. A file that fails is logged and its DevTypes set to null,
        /// which drops its types from the listing methods and from later LoadAll runs; the loop
        /// then moves on.
        /// </summary>
        public void LoadAll(ReaderWriterLock storageLock)
        {
            if (!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            Logger.WriteInfo("Load all typeInfos start");
            for (int i = 0; i < _fileInfos.Length; i++)
            {
                if (_fileInfos[i].IsLoaded || _fileInfos[i].DevTypes == null)
                {
                    continue;
                }
                try
                {
                    LockCookie lockCookie = storageLock.UpgradeToWriterLock(Timeout.Infinite);
                    try
                    {
                        // Checked again after the upgrade, because upgrading gives up the reader
                        // lock and another thread may have loaded the file in between.
                        if (!_fileInfos[i].IsLoaded)
                        {
                            LoadSingleFile(i, DeserializeDevTypeFile(i));
                        }
                    }
                    finally
                    {
                        // The cookie restores the lock state held before the upgrade, even when
                        // loading throws.
                        storageLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex, "Load File");
                    _fileInfos[i].DevTypes = null;
                }
            }
            Logger.WriteInfo("Load all typeInfos complete");
        }

        /// <summary>
        /// Lists the types of every file whose header scan succeeded, whether or not its content
        /// has been loaded.
        /// </summary>
        public IEnumerable<DevType> GetSupportedTypes()
        {
            if(!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            List<DevType> al = new List<DevType>();
            foreach (FileInfo fileInfo in _fileInfos)
            {
                if(fileInfo.DevTypes!=null)
                {
                    al.AddRange(fileInfo.DevTypes);

                }                
            }
            return al;
        }

        /// <summary>
        /// Forces the file of this type to load, and throws if the type is unknown or the load
        /// fails; the returned FileInfo is not needed.
        /// </summary>
        public void LoadType(DevType devType)
        {
            var skey = new StructDevTypeKey(devType);
            GetInfoByDevType(ref skey);
        }

        /// <summary>
        /// Number of files fully parsed by LoadSingleFile; Clear sets it back to zero.
        /// </summary>
        public int GetLoadedFilesCount()
        {
            return _loadedFilesCount;
        }
        public IEnumerable<DevType> GetLoadedTypes()
        {
            // Returns an array snapshot, so later loads that add to _loadedTypes do not change
            // what the caller holds.
            return _loadedTypes.ToArray();
        }
        /// <summary>
        /// Очищает данные, связанные с типами. Должен быть вызван до вызова LoadTypes
        /// </summary>
        public void Clear()
        {
            _loadComplete.Reset();
            _loadCompleteFlag = false;
            _loadedFilesCount = 0;
            _devTypesList.Clear();
            _fileInfos = null;
        }

        /// <summary>
        /// Returns as soon as the thread starts; true does not mean any file was read. Queries
        /// block on _loadComplete until the thread finishes.
        /// </summary>
        public Boolean LoadTypes(string xmlPath, string userXmlPath)
        {
            try
            {
                var t = new Thread(LoadTypesThread)
                        {
                            Name = "LoadTypesThread"
                        };
                t.Start(new[]{xmlPath, userXmlPath});
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "LoadTypesThread not started");
                return false;
            }
        }

        /// <summary>
        /// Reads the DevType headers of every file from FilesUtils.GetFiles and records, for each
        /// new key, the index of its file. User files come first, so a user type beats a same-key
        /// type in the main folder. A file whose headers cannot be read keeps DevTypes null, and
        /// the queries skip it.
        /// </summary>
        public void LoadTypesThread(Object param)
        {
            try
            {
                string[] paths = (string[]) param;
                string xmlPath = paths[0];
                string userXmlPath = paths[1];

                Logger.WriteInfo("Load types start");
                string[] files = FilesUtils.GetFiles(Logger, xmlPath, userXmlPath);
                _fileInfos = new FileInfo[files.Length];
                for (int i = 0; i < _fileInfos.Length; i++)
                {
                    // The array holds structs, so the name is written straight into element i.
                    _fileInfos[i].FileName = files[i];
                    IEnumerable<DevType> types;
                    try
                    {
                        types = FilesUtils.GetTypesFromFile(files[i]);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteException(ex, "GetTypesFromFile");
                        continue;
                    }
                    List<DevType> fih = new List<DevType>();
                    foreach (DevType t in types)
                    {
                        var s = new StructDevTypeKey(t);
                        if (_devTypesList.ContainsKey(s))
                        {
                            Logger.WriteInfo("Device type {0} already exists. Ignored.", t);
                            continue;
                        }
                        _devTypesList.Add(s, i);
                        fih.Add(t);
                    }
                    _fileInfos[i].DevTypes = fih.ToArray();
                }
                Logger.WriteInfo("Load types complete");
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "GetTypesFromFile");
                // If the folders could not be listed, an empty array is set so waiting queries
                // loop over nothing instead of hitting null.
                if (_fileInfos == null)
                {
                    _fileInfos = new FileInfo[0];
                }
            }
            finally
            {
                // Set after success and after failure alike, so no query keeps waiting.
                _loadCompleteFlag = true;
                _loadComplete.Set();
            }
        }

        /// <summary>
        /// Uses only the key map, so the file is not loaded. It does not wait for the scan and
        /// needs LoadTypes to have finished.
        /// </summary>
        public string GetFileNameByDevType(string producer, Int32 typeId, Int32 subType1, Int32 subType2)
        {
            var skey = new StructDevTypeKey(producer, typeId, subType1, subType2);
            int i = FindInfoByDevType(ref skey);
            return _fileInfos[i].FileName;

        }

        /// <summary>
        /// Logs the CryptoUtils MD5 of the file, then stores as Md5 the MD5 of the upper-cased
        /// ASCII text of parent folder name and file name joined by Path.Combine. A path ending in
        /// user/meter.xml hashes USER, the separator and METER.XML. The file is then opened
        /// read-only, with shared read access, and deserialized.
        /// </summary>
        private DevTypeFile DeserializeDevTypeFile(int i)
        {
            Logger.WriteInfo(CryptoUtils.MD5ToString(CryptoUtils.FileMD5(_fileInfos[i].FileName)), _fileInfos[i].FileName);
            string relName = Path.Combine(Path.GetFileName(Path.GetDirectoryName(_fileInfos[i].FileName)), Path.GetFileName(_fileInfos[i].FileName));
            byte[] bytes = Encoding.ASCII.GetBytes(relName.ToUpper());
            MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider();
            _fileInfos[i].Md5 = csp.ComputeHash(bytes);
            using (FileStream sr = new FileStream(_fileInfos[i].FileName, FileMode.Open, FileAccess.Read,FileShare.Read))
            {
                return (DevTypeFile)_serializer.Deserialize(sr);
            }
        }

        /// <summary>
        /// Both callers hold the writer lock when this runs. The steps are: correct the data,
        /// resolve common references, register config and service names, then walk each object
        /// list, indexing every object in FileInfo and adding an x_ShortObjectInfo of it to
        /// ObjectsManager. IsLoaded is set only at the end, so an exception partway through leaves
        /// the file unloaded.
        /// </summary>
        private void LoadSingleFile(int i, DevTypeFile dtf)
        {
            Utils.DevTypeFileCorrection(dtf);
                // Коррекция данных (например, размер rdTime может быть 0)
            _generalResources.FillCommonRefs(dtf);
            FillAllConfigsAndServices(dtf);
            _fileInfos[i].Configs = dtf.Configs;
            _fileInfos[i].Services = dtf.Services;

            // The indexes are created fresh here because AddObject expects them to exist already.
            _fileInfos[i].ObjByClass = new Dictionary<UInt16, List<Cosem_Obj_Base>>();
            _fileInfos[i].ObjByLn = new Dictionary<UInt64, List<Cosem_Obj_Base>>();
            _fileInfos[i].ObjByCategory = new Dictionary<Int32, List<Cosem_Obj_Base>>();
            x_ShortObjectInfo soi;
            foreach (Cosem_ObjInfo ci in dtf.ObjInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_DataInfo ci in dtf.DataInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                // A description starting with CodeEvent is registered as an alarm name.
                if (ci.Description.StartsWith("CodeEvent"))
                {
                    _allarmsManager.AddNewAllarmAtBeginning(ci.Description);
                }
                // A data object counts as discrete only when its first DataDescr has a non-empty
                // BitField and CheckAttrWrite(2) is false. The null and length checks come first
                // so the indexing in the else branch cannot fail.
                if (ci.DataDescr == null || ci.DataDescr.Length < 1 || ci.DataDescr[0].BitField == null || ci.DataDescr[0].BitField.Length == 0 || ci.CheckAttrWrite(2))
                {
                    // Не считается дискретным
                    _dataManager.AddToNonAlarmDatasAtBeginning(soi);
                }
                else
                {
                    // Если обнаружаем, что он дискретный, то добавляем еще и в _allarmsManager
                    // Заодно отделяем атрибуты, меняющие режим
                    for (var j = 0; j < ci.DataDescr[0].BitField.Length; j++)
                    {
                        // Every bit field name becomes an alarm, and is also added through
                        // AddNewAllarmExAtBeginning when any of its values has S equal to "A".
                        String name = ci.DataDescr[0].BitField[j].Name;
                        _allarmsManager.AddNewAllarmAtBeginning(name);
                        Boolean changeModeFlag = false;
                        foreach (x_Value v in ci.DataDescr[0].BitField[j].Values)
                        {
                            if (v.S == "A")
                            {
                                changeModeFlag = true;
                                break;
                            }
                        }
                        if (changeModeFlag)
                        {
                            _allarmsManager.AddNewAllarmExAtBeginning(name);
                        }
                    }
                }
                // Code events are read only when there is exactly one DataDescr. Each value name
                // becomes an alarm, and those with S equal to "A" are also added with the Ex call.
                if(ci.DataDescr != null && ci.DataDescr.Length == 1
                   && ci.DataDescr[0].CodeEvent != null && ci.DataDescr[0].CodeEvent.Length > 0)
                {
                    foreach (CodeEventValue v in ci.DataDescr[0].CodeEvent)
                    {
                        _allarmsManager.AddNewAllarmAtBeginning(v.Name);
                        if (v.S == "A")
                        {
                            _allarmsManager.AddNewAllarmExAtBeginning(v.Name);
                        }                        
                    }
                }

                // Every data object, discrete or not, goes into both the data and object lists.
                _dataManager.AddToDataAtBeginning(soi);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }

            foreach (Cosem_RegisterInfo ci in dtf.RegisterInfo)
            {
                if(ci.AttrAccess==null)
                {
                    ci.AttrAccess=new AttrAccess[]{};                    
                }
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                // Same discrete rule as for data objects, applied to the register's own BitField.
                if (ci.BitField == null || ci.BitField.Length == 0 || ci.CheckAttrWrite(2))
                {
                    // Не считается дискретным
                    _registersManager.AddToNonAlarmRegistersAtBeginning(soi);                    
                }
                else
                {
                    // Если обнаружаем, что он дискретный, то добавляем еще и в _allarmsManager
                    // Заодно отделяем атрибуты, меняющие режим
                    for (var j = 0; j < ci.BitField.Length; j++)
                    {
                        String name = ci.BitField[j].Name;
                        _allarmsManager.AddNewAllarmAtBeginning(name);
                        Boolean changeModeFlag = false;
                        foreach (x_Value v in ci.BitField[j].Values)
                        {
                            if (v.S == "A")
                            {
                                changeModeFlag = true;
                                break;
                            }
                        }
                        if (changeModeFlag)
                        {
                            _allarmsManager.AddNewAllarmExAtBeginning(name);
                        }
                    }
                }
                _registersManager.AddRegisterAtBeginning(soi);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }

            foreach (Cosem_RegMonInfo ci in dtf.RegMonInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_LIInfo ci in dtf.LIInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_RDCInfo ci in dtf.RDCInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_DisconCtrlInfo ci in dtf.DisconCtrlInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);


                // Проверим атрибуты status
                foreach (AttrAccess ai in ci.AttrAccess)
                {
                    // Проверим, что атрибут имеет маску битов и статус "на чтение" 
                    // (если статус только запись (есть такие атрибуты), то не важно, потому что всеравно
                    // в одном месте их может читать клиент, а в другом - ставить)
                    if (!(ai.BitField == null
                          || ai.BitField.Length == 0
                          || ai.Access == AccessFlag.W
                          )
                        )
                    {
                        // Если обнаружаем, что он дискретный, то добавляем еще и в _allarmsManager
                        // Заодно отделяем атрибуты, меняющие режим
                        for (Int32 j = 0; j < ai.BitField.Length; j++)
                        {
                            String name = ai.BitField[j].Name;
                            _allarmsManager.AddNewAllarmAtBeginning(name);
                            Boolean changeModeFlag = false;
                            foreach (x_Value v in ai.BitField[j].Values)
                            {
                                if (v.S == "A")
                                {
                                    changeModeFlag = true;
                                    break;
                                }
                            }
                            if (changeModeFlag)
                            {
                                _allarmsManager.AddNewAllarmExAtBeginning(name);
                            }
                        }
                    }
                }

                _objectsManager.AddToObjectsAtBeginning(soi);                
            }
            foreach (Cosem_ACInfo ci in dtf.ACInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_SDInfo ci in dtf.SDInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_STInfo ci in dtf.STInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_SASInfo ci in dtf.SASInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            foreach (Cosem_ProfileInfo ci in dtf.ProfileInfo)
            {
                _fileInfos[i].AddObject(ci);
                soi = new x_ShortObjectInfo(ci);
                _objectsManager.AddToObjectsAtBeginning(soi);
            }
            // Marked as loaded and counted only after every list has been processed.
            _fileInfos[i].IsLoaded = true;
            _loadedFilesCount++;
            _loadedTypes.AddRange(_fileInfos[i].DevTypes);
        }

        /// <summary>
        /// Registers each config and service name with its manager; LoadSingleFile stores the
        /// arrays themselves on FileInfo.
        /// </summary>
        private void FillAllConfigsAndServices(DevTypeFile dtf)
        {
            foreach (Config ci in dtf.Configs)
            {
                _configsManager.AddNewConfigName(ci.Name);
            }
            foreach (Service si in dtf.Services)
            {
                _serviceManager.AddNewServiceName(si.Name);
            }
        }

        /// <summary>
        /// Shared lookup for the per-type queries: wait for the scan, find the file index, and load
        /// the file on first use under a writer upgrade of _storageLock. The key comes back through
        /// ref, possibly with a lower SubType1. The returned FileInfo copy shares the arrays and
        /// dictionaries of the stored entry.
        /// </summary>
        private FileInfo GetInfoByDevType(ref StructDevTypeKey key)
        {
            if (!_loadCompleteFlag)
            {
                _loadComplete.WaitOne();
            }
            Int32 i = FindInfoByDevType(ref key);
            if (!_fileInfos[i].IsLoaded)
            {
                try
                {
                    LockCookie lockCookie = _storageLock.UpgradeToWriterLock(Timeout.Infinite);
                    try
                    {
                        if (!_fileInfos[i].IsLoaded)
                        {
                            LoadSingleFile(i, DeserializeDevTypeFile(i));
                        }
                    }
                    finally
                    {
                        _storageLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                }
                catch (Exception ex)
                {
                    // On failure, DevTypes is cleared to hide the file's types from the listing
                    // methods, and the error is rethrown naming the file. IsLoaded stays false, so
                    // a later call tries the load again.
                    Logger.WriteException(ex, "Load File");
                    _fileInfos[i].DevTypes = null;
                    throw new DevTypeRefException(ex, "Load file <{0}> error. {1}", _fileInfos[i].FileName, ex.Message);
                }
            }

            return _fileInfos[i];
        }

        /// <summary>
        /// Returns the _fileInfos index for the key. For ADD and ADX a match leaves the key at the
        /// SubType1 that matched; with no match the original SubType1 is put back before the throw,
        /// so the message names the requested type.
        /// </summary>
        private int FindInfoByDevType(ref StructDevTypeKey key)
        {
            Int32 tmpInt32;
            if (key.Producer == "ADD" || key.Producer == "ADX")
            {
                Int32 tmpSubType1 = key.SubType1;
                // The low byte of SubType1 sets the number of tries: 0x0203 tries 0x0203, 0x0202,
                // 0x0201 and 0x0200.
                Int32 maxSubType1 = (key.SubType1&0xFF);
                while (maxSubType1>=0)
                {
                    if (_devTypesList.TryGetValue(key, out tmpInt32))
                    {
                        return tmpInt32;
                    }
                    maxSubType1--;
                    key.SubType1--;
                }
                key.SubType1 = tmpSubType1;
            }
            else
            {
                if (_devTypesList.TryGetValue(key, out tmpInt32))
                {
                    return tmpInt32;
                }
            }
            throw new DevTypeRefException("Type {0} not supported", key);
        }
    }
}
