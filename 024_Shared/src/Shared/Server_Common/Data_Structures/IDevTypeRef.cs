/*
 * Declares the lookup service for device type descriptions. It loads type files and lists
 * resources, interfaces and object categories by id. For each type it returns configs, services,
 * COSEM objects, registers, alarms and a config hash. Most per-type queries come as two overloads,
 * one taking a DevType and one taking producer, type id and two subtype numbers, so a caller
 * holding either form reaches the same query. LoadAll and LoadType bring types in,
 * GetLoadedFilesCount and GetLoadedTypes report what is loaded, and GetSupportedTypes is a
 * separate list.
 */
using System;
using System.Collections.Generic;
using Add.DevTypeRef;
using Add.DevTypeRef.BitFieldParser;

namespace Add.Interfaces
{
	public interface IDevTypeRef : IUniqueService
	{
		void LoadAll();
		void LoadType(DevType devType);

		int GetLoadedFilesCount();
		IEnumerable<DevType> GetLoadedTypes();
		IEnumerable<DevType> GetSupportedTypes();

		/// <summary>
		/// Resources, interfaces and object categories each follow the same triple: name by id, all
		/// ids, and names for an id array.
		/// </summary>
		string GetResourceName(int id);
		int[] GetResources();
		string[] GetResourceNames(int[] resId);

		string GetInterfaceName(int id);
		int[] GetInterfaces();
		string[] GetInterfaceNames(int[] interfaceId);

		string GetObjCategoryName(int id);
		int[] GetObjCategories();
		string[] GetObjCategoryNames(int[] categoryId);

		/// <summary>
		/// The default attribute name is keyed only by COSEM class and attribute id, with no device
		/// type involved.
		/// </summary>
		string GetDefaultAttributeName(ushort classId, SByte attributeId);
		x_ShortObjectInfo[] GetAllRegisters();
		x_ShortObjectInfo[] GetAllNonAlarmRegisters();
		x_ShortObjectInfo[] GetAllDatas();
		x_ShortObjectInfo[] GetAllNonAlarmDatas();
		x_ShortObjectInfo[] GetAllObjects();
		x_ShortObjectInfo[] GetAllObjects(int category);
		x_ShortObjectInfo[] GetAllObjects(ushort classId);


		/// <summary>
		/// Nullable resource and interface ids let a caller leave either filter unset.
		/// </summary>
		DevType[] GetDevTypes(string producer, int? resourceId, int? interfaceId);

		bool CheckDevType(DevType devType);
		bool CheckDevType(string producer, int typeId, int subType1, int subType2);

		DevType FillDevType(DevType devType);
		DevType FillDevType(string producer, int typeId, int subType1, int subType2);

		byte[] GetConfigHash(DevType devType);
		byte[] GetConfigHash(string producer, int typeId, int subType1, int subType2);

		/// <summary>
		/// This is the reverse of GetConfigHash, and it returns an array because one hash can match
		/// several types.
		/// </summary>
		DevType[] GetDevTypesByConfigHash(byte[] configHash);

		Config[] GetConfigs(DevType devType);
		Config[] GetConfigs(string producer, int typeId, int subType1, int subType2);

		Service[] GetServices(DevType devType);
		Service[] GetServices(string producer, int typeId, int subType1, int subType2);

		string[] GetAllConfigNames();
		string[] GetAllServicesNames();

		x_ShortObjectInfo[] GetObjects(DevType devType);
		x_ShortObjectInfo[] GetObjects(string producer, int typeId, int subType1, int subType2);

		x_ShortObjectInfo[] GetObjectsByLn(DevType devType, byte[] ln);
		x_ShortObjectInfo[] GetObjectsByLn(string producer, int typeId, int subType1, int subType2, byte[] ln);

		x_ShortObjectInfo[] GetObjectsByClass(DevType devType, UInt16 classId);
		x_ShortObjectInfo[] GetObjectsByClass(string producer, int typeId, int subType1, int subType2, UInt16 classId);

		x_ShortObjectInfo[] GetObjectsByCategory(DevType devType, int catrgory);
		x_ShortObjectInfo[] GetObjectsByCategory(string producer, int typeId, int subType1, int subType2, int catrgory);

		x_ShortObjectInfo[] GetRegisters(DevType devType);
		x_ShortObjectInfo[] GetRegisters(string producer, int typeId, int subType1, int subType2);

		bool CheckCosemObject(DevType devType, UInt16 classId, byte[] ln);
		bool CheckCosemObject(string producer, int typeId, int subType1, int subType2, UInt16 classId, byte[] ln);

		Cosem_Obj_Base GetCosemObject(DevType devType, UInt16 classId, byte[] ln);
		Cosem_Obj_Base GetCosemObject(string producer, int typeId, int subType1, int subType2, UInt16 classId, byte[] ln);
		/// <summary>
		/// These overloads narrow the object from class and logical name down to one attribute,
		/// whose id is signed.
		/// </summary>
		Cosem_Obj_Base GetCosemObject(DevType devType, UInt16 classId, byte[] ln, SByte attributeId);
		Cosem_Obj_Base GetCosemObject(string producer, int typeId, int subType1, int subType2, UInt16 classId, byte[] ln, SByte attributeId);

		string[] GetAllAlarms();
		string[] GetAllAlarmsEx();

		string[] GetAlarms(DevType devType);
		string[] GetAlarms(string producer, int typeId, int subType1, int subType2);
        
		string[] GetAlarmsEx(DevType devType);
		string[] GetAlarmsEx(string producer, int typeId, int subType1, int subType2);

		ProfileKind[] GetDefaultProfileKinds(x_ShortObjectInfo[] profiles);

		//All types bits with values
		IEnumerable<BitFieldInfo> GetBitFieldInfo(DevType devType, UInt16 classId, byte[] ln, SByte attributeId, Int64 value);
	}
}
