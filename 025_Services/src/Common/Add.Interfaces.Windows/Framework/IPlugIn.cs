using System;

namespace Add.Interfaces.Windows
{
	/// <summary>
	/// Result of a plugin step (configuration, initialization, startup).
	/// Names of one outcome share one value.
	/// </summary>
	public enum PluginResult
	{
		GOOD_RESULT = 0,
		Success = GOOD_RESULT,
		OK = GOOD_RESULT,
		Ok = GOOD_RESULT,
		Warning = 1,
		ERROR_RESULT = 2,
		Error = ERROR_RESULT,
		FATAL_RESULT = 3,
		Terminate = FATAL_RESULT,
	}

	/// <summary>
	/// A plugin loaded by the framework host.
	/// </summary>
	public interface IPlugIn
	{
		/// <summary>
		/// Called after the configuration of the plugin has been set.
		/// </summary>
		PluginResult ConfigComplete();

		/// <summary>
		/// Called with the framework and every plugin that was loaded.
		/// </summary>
		PluginResult Init(IFrameWork frameWork, IPlugIn[] plugIns);

		/// <summary>
		/// Called once every plugin has been initialized.
		/// </summary>
		PluginResult StartupComplete();

		/// <summary>
		/// Called when the framework stops.
		/// </summary>
		void BeginShutdown();
	}

	/// <summary>
	/// A plugin that is told before the shutdown that the framework is about to stop.
	/// </summary>
	public interface IPluginEx : IPlugIn
	{
		void CleanupAttention();
	}

	/// <summary>
	/// A plugin that runs commands of the console host (-Prefix:Command args).
	/// </summary>
	public interface IConsolePlugin
	{
		string CommandPrefix { get; }

		bool RunCommand(string command, string[] commandArgs, bool verifyOnly);
	}
}
