using System;
using System.Collections.Generic;
using System.Net;

namespace Add.Utilities
{
	/// <summary>
	/// Чтение параметров модулей из файла конфигурации (Config/Module/Parameter)
	/// </summary>
	public interface IConfigReader
	{
		bool Exists(string module, string parameter);
		string GetString(string module, string parameter, string defaultValue);
		sbyte GetInt8(string module, string parameter, sbyte defaultValue);
		short GetInt16(string module, string parameter, short defaultValue);
		int GetInt32(string module, string parameter, int defaultValue);
		long GetInt64(string module, string parameter, long defaultValue);
		byte GetUInt8(string module, string parameter, byte defaultValue);
		ushort GetUInt16(string module, string parameter, ushort defaultValue);
		uint GetUInt32(string module, string parameter, uint defaultValue);
		ulong GetUInt64(string module, string parameter, ulong defaultValue);
		float GetFloat(string module, string parameter, float defaultValue);
		double GetDouble(string module, string parameter, double defaultValue);
		bool GetBoolean(string module, string parameter, bool defaultValue);
		IPAddress GetIPAddress(string module, string parameter, IPAddress defaultValue);
		TimeSpan GetTimeSpan(string module, string parameter, TimeSpan defaultValue);
		byte[] GetBytes(string module, string parameter, byte[] defaultValue);
		bool[] GetBools(string module, string parameter, bool[] defaultValue);
		int[] GetIntegers(string module, string parameter, int[] defaultValue);
		T GetEnum<T>(string module, string parameter, T defaultValue);
		Dictionary<string, string> GetParameters(string module);
		List<string> GetStringList(string module, string param, List<string> defaultValue);
		List<string> GetStringList(string module, string param);
		List<Type> GetTypesList(string module, string param);
		List<Dictionary<string, string>> GetListWithAttribs(string module, string parameter);
		string GetXml(string module, string param);
	}
}
