using System;

namespace Add.Interfaces.Windows
{
	/// <summary>
	/// Menu item of the host's main window.
	/// </summary>
	public interface IMenuItem
	{
	}

	/// <summary>
	/// Tool bar of the host's main window.
	/// </summary>
	public interface IToolBar
	{
	}

	/// <summary>
	/// Container bar of the host's main window.
	/// </summary>
	public interface IContainerBar
	{
	}

	/// <summary>
	/// Main menu of the host's main window.
	/// </summary>
	public enum MainMenuType
	{
	}

	/// <summary>
	/// The framework as the plugins see it.
	/// </summary>
	public interface IFrameWork
	{
		int GetInt(string section, string subSection, string name, int defaultValue);
		ulong GetULong(string section, string subSection, string name, ulong defaultValue);
		string GetString(string section, string subSection, string name, string defaultValue);
		Enum GetEnum(string section, string subSection, string name, Enum defaultValue);
		void SetInt(string section, string subSection, string name, int value);
		void SetULong(string section, string subSection, string name, ulong value);
		void SetString(string section, string subSection, string name, string value);
		void SetEnum(string section, string subSection, string name, Enum value);

		void TextOut(string source, string text);
		ILog GetLog(string name);

		string GetLngString(string section, string subSection, string name, string Default);
	}

	/// <summary>
	/// A log of the framework.
	/// </summary>
	public interface ILog
	{
		string FileName { get; }
		int Verbosity { get; set; }
		void Write(int verbosity, Log.Message msg);
		void WriteError(int verbosity, ulong procId, string format, params object[] args);
		void WriteException(int verbosity, ulong procId, Exception ex, string format, params object[] args);
		void WriteInfo(int verbosity, ulong procId, string format, params object[] args);
		void WriteTest(int verbosity, ulong procId, string format, params object[] args);
		void WriteWarning(int verbosity, ulong procId, string format, params object[] args);
	}

	/// <summary>
	/// State of a component (plugin) of the framework.
	/// </summary>
	public enum ComponentState
	{
		OK = 0,
		RUNNING,
		LOAD_ERROR,
		UNSUPPORTED_INTERFACE,
		INIT_ERROR,
		SHUTDOWN,
	}

	/// <summary>
	/// What the framework knows of a component (plugin).
	/// </summary>
	public class ComponentInfo
	{
		public ComponentInfo(string name, string file)
		{
			Name = name;
			File = file;
		}

		public string Name { get; set; }
		public string File { get; set; }
		public string Version { get; set; }
		public DateTime BuildTime { get; set; }
		public ComponentState State { get; set; }
		public string Info { get; set; }

		public override string ToString()
		{
			return string.Format("{0} <{1}> Version {2} State {3} {4}", Name, File, Version, State, Info);
		}
	}
}
