using System;
using System.Xml.Serialization;

namespace Add.PlugIn
{
	/// <summary>
	/// Marks a plugin class with the name and the group that the host shows.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PlugInAttribute : Attribute
	{
		public PlugInAttribute(string displayName, string group)
		{
			DisplayName = displayName;
			Group = group;
		}

		public string DisplayName { get; private set; }
		public string Group { get; private set; }
	}

	/// <summary>
	/// Marks the member of a plugin that holds its configuration (PluginInfo.CfgMemberName).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ConfigAttribute : Attribute
	{
	}

	/// <summary>
	/// One plugin of the host's config file (&lt;App&gt;.exe.cfg, an XmlSerializer PluginInfo[]).
	/// </summary>
	public class PluginInfo
	{
		public string DisplayName;
		public string DllPath;
		public string PluginTypeName;
		public string CfgMemberName;
		public byte[] CfgData;

		/// <summary>
		/// The configuration deserialized from CfgData, set by the host.
		/// </summary>
		[XmlIgnore]
		public object CfgValue;
	}
}
