using System;
using System.Drawing;
using System.Windows.Forms;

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
		bool GetBool(string section, string subSection, string name, bool defaultValue);
		string GetString(string section, string subSection, string name, string defaultValue);
		DateTime GetDateTime(string section, string subSection, string name, DateTime defaultValue);
		Enum GetEnum(string section, string subSection, string name, Enum defaultValue);
		void SetInt(string section, string subSection, string name, int value);
		void SetULong(string section, string subSection, string name, ulong value);
		void SetBool(string section, string subSection, string name, bool value);
		void SetString(string section, string subSection, string name, string value);
		void SetDateTime(string section, string subSection, string name, DateTime value);
		void SetEnum(string section, string subSection, string name, Enum value);

		IMenuItem AddMenu(MainMenuType menuType, string text, Image img);
		IMenuItem AddMenu(MainMenuType menuType, string text, Image img, string name);
		IMenuItem AddMenu(IMenuItem parentMenu, string text, bool enabled, bool isChecked, Image img);
		IMenuItem AddMenu(IMenuItem parentMenu, string text, bool enabled, bool isChecked, string groupName, Image img);
		IMenuItem AddMenu(IMenuItem parentMenu, string text, bool enabled, bool isChecked, Image img, string name);
		IMenuItem AddMenu(IMenuItem parentMenu, string text, bool enabled, bool isChecked, string groupName, Image img, string name);
		void DeleteMenu(IMenuItem menu);
		IToolBar AddToolBar(string text);
		void DeleteToolBar(IToolBar toolBar);
		IContainerBar AddContainerBar(string text);
		void DeleteContainerBar(IContainerBar containerBar);
		string StatusBarText { get; set; }
		Form GetMdiParent();

		void TextOut(string source, string text);
		ILog GetLog(string name);
		ComponentInfo[] GetComponentsInfo();
		void ShowComponentsInfo(ComponentInfo[] ci);

		void SaveFormLocation(string name, Form form);
		void SaveFormSize(string name, Form form);
		void SaveFormWindowState(string name, Form form);
		void RestoreFormPlacement(string name, Form form);

		string GetLngString(string section, string subSection, string name, string Default);
		string GetLngString(string section, string subSection, string name);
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
