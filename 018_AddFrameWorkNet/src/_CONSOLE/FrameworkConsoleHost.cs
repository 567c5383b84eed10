/*
 * Runs a plugin framework as a console program and also serves as the IFrameWork object the
 * plugins call back into. Main takes host options (-n, -l, -p, -ss) out of the command line and
 * then calls Start. Start installs exception logging, opens optional XML settings, a logger whose
 * config file is watched and reloaded, and a language file. It then loads plugins from an XML
 * config and takes them through ConfigComplete, Init and StartupComplete in config order. Run
 * checks the remaining arguments as commands in one pass and executes them in a second, and Stop
 * cleans up and shuts plugins down and saves settings and language data. Window and menu members
 * return null, do nothing, or throw NotSupportedException.
 */
namespace Add.FrameWork
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.Serialization;
	using Interfaces.Windows;
	using Lng;
	using PlugIn;
	using DorlaNex;

    /// <summary>
    /// Main creates one instance. That instance drives the plugin lifecycle and is passed to each
    /// plugin's Init as its framework.
    /// </summary>
    public class FrameworkConsoleHost: IFrameWork
	{
		/// <summary>
		/// Process exit codes returned by Main and listed by ShowHelp. Run picks InvalidArgs,
		/// InvalidCommand or RunCommandError by the phase that failed. Exception covers anything
		/// thrown out of Start, Run or Stop.
		/// </summary>
		private enum ProgramResult
		{
			Success = 0,
			Exception = 1,
			InvalidArgs = 2,
			InvalidCommand = 3,
			RunCommandError = 4,
		}

		/// <summary>
		/// These static initializers run before Main's body. So LogName is built from the
		/// executable's own name, and a later -n changes ApplicationName but not LogName unless -l
		/// is also given.
		/// </summary>
		internal static string ApplicationName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
		internal static string LogName = Path.Combine("LOG", ApplicationName + ".log");
		internal static string ApplicationPath = Application.StartupPath;
		/// <summary>
		/// An empty or relative value is joined to ApplicationPath in Main. Empty therefore means
		/// the plugin DLLs sit in ApplicationPath itself.
		/// </summary>
		internal static string PluginPath = string.Empty;
		/// <summary>
		/// Set only by -ss. When it is false, CreateSettings leaves _settingsDoc null and every
		/// settings getter and setter falls back to defaults or does nothing.
		/// </summary>
		internal static bool AllowToLoadAndSaveSettings;

		/// <summary>
		/// One entry per PluginInfo in the config, at the same index. It stays null until
		/// LoadPlugins reads the config, which is why the cleanup methods check for null.
		/// </summary>
		private ComponentData[] _componentsData;
		/// <summary>
		/// Created by InitLogger and cleared at the end of Stop. The exception handlers check it
		/// for null because they can fire outside that window.
		/// </summary>
		private Logger _logger;
		/// <summary>
		/// Reads the link timestamp of the file that holds the assembly defining o's type.
		/// </summary>
		public static DateTime GetBuildTime(object o)
		{
			return GetBuildTime(o.GetType().Assembly.Location);
		}

		/// <summary>
		/// Reads the PE header's link timestamp rather than file system dates. Offset 60 of the DOS
		/// header holds the 32-bit position of the PE header, and 8 bytes past it lies the COFF
		/// TimeDateStamp, counted in seconds since 1970-01-01 UTC. Any I/O error propagates;
		/// LoadPlugins ignores such failures.
		/// </summary>
		public static DateTime GetBuildTime(string fileName)
		{
			var strm = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			var hdr = new byte[4];
			// seek to 60 to get the address of the PE header
			strm.Position = 60;
			strm.Read(hdr, 0, 4);
			// Loc is the address of the PE header
			var loc = ((hdr[0] + (hdr[1] << 8)) + (hdr[2] << 16)) + (hdr[3] << 24);
			// Skips the 4-byte "PE\0\0" signature, the 2-byte Machine field and the 2-byte
			// NumberOfSections field to reach TimeDateStamp.
			strm.Position = loc + 8;
			strm.Read(hdr, 0, 4);
			var secs = hdr[0] + (hdr[1] << 8) + (hdr[2] << 16) + (hdr[3] << 24);
			strm.Close();
			strm.Dispose();
			var dt = new DateTime(1970, 1, 1);
			// The epoch DateTime has Unspecified kind, which ToLocalTime treats as UTC. For
			// example, secs = 86400 is 1970-01-02 00:00 UTC shown in local time.
			return dt.AddSeconds(secs).ToLocalTime();
		}

		/// <summary>
		/// Returns the ProgramResult as the process exit code. Host options are case-sensitive
		/// apart from the listed variants, so "-Ss" is passed on to Run as a command.
		/// </summary>
		[MTAThread]
		private static int Main(string[] args)
		{
            // Collects every argument that is not a host option, in its original order. ParseArgs
            // later reads them as commands.
            var tmpArgs = new List<string>(args.Length);
		    for (int i = 0; i < args.Length; i++)
		    {
		        switch (args[i])
		        {
                // The value is split in two. For example, "-n C:\Apps\Svc.exe" sets
                // ApplicationPath to "C:\Apps" and ApplicationName to "Svc", while a bare "Svc"
                // changes only the name. If the option comes last with no value, it is dropped.
                case "-n":
                case "/n":
                case "-N":
                case "/N":
		            // Consumes the next argument as this option's value, so that value never
		            // reaches tmpArgs.
		            i++;
		            if (i < args.Length)
		            {
		                var tmpStr = Path.GetDirectoryName(args[i]);
                        if (!string.IsNullOrEmpty(tmpStr))
                            ApplicationPath = tmpStr;

		                ApplicationName = Path.GetFileNameWithoutExtension(args[i]);
		            }
		            break;
                case "-l":
                case "/l":
                case "-L":
                case "/L":
		            i++;
		            if (i < args.Length)
		            {
		                LogName = args[i];
		            }
		            break;
                case "-p":
                case "/p":
                case "-P":
                case "/P":
		            i++;
		            if (i < args.Length)
		            {
		                PluginPath = args[i];
		            }
		            break;
                // A flag with no value. It has to be set before Start, because CreateSettings
                // reads it there.
                case "-ss":
                case "/ss":
                case "-SS":
                case "/SS":
		            AllowToLoadAndSaveSettings = true;
		            break;
		            // Anything else, including "-h" or "-RM:?", is left for Run to handle.
		            default: tmpArgs.Add(args[i]);
		            break;
		        }
		    }

		    // Runs after every option is read, so -n and -p may come in either order. For example,
		    // "-p Plugins" becomes "<ApplicationPath>\Plugins".
		    if (!Path.IsPathRooted(PluginPath))
		    {
		        PluginPath = Path.Combine(ApplicationPath, PluginPath);
		    }

			var s = new FrameworkConsoleHost();

			ProgramResult rs;
			// When Start fails, it calls Stop itself before throwing. When Run throws, the Stop
			// below is skipped. When Run returns a failure code, Stop still runs.
			try
			{
				Console.WriteLine("----------------------------------------");
				s.Start();
				Console.WriteLine("========================================");
				rs = s.Run(tmpArgs);
				Console.WriteLine("========================================");
				s.Stop();
				Console.WriteLine("----------------------------------------");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unhandled exception: {0}", ex);
				rs = ProgramResult.Exception;
			}

			// Prints the numeric and named result. For example, "Result - 2 (InvalidArgs)".
			Console.WriteLine("Result - {0} ({1})", (int) rs, rs);

			return (int)rs;
		}

        /// <summary>
        /// Logs the exception and then rethrows it rather than marking it observed. The exception
        /// therefore leaves this handler on whichever thread raised the event.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (_logger != null)
                _logger.FatalError(ApplicationName, null, e.Exception, "Thread Exception");

            throw e.Exception;
        }

        /// <summary>
        /// Either prefix marks an argument as a command. The separator splits a plugin prefix from
        /// its command, as in "-RM:?".
        /// </summary>
        private const char COMMAND_PREFIX1 = '-';
	    private const char COMMAND_PREFIX2 = '/';
	    private const char COMMAND_SEPARATOR = ':';

	    /// <summary>
	    /// Maps each console plugin's CommandPrefix to its instance, filled in LoadPlugins. Keys
	    /// are unique and compared case-sensitively; a plugin whose prefix is already taken is
	    /// marked UNSUPPORTED_INTERFACE and never added.
	    /// </summary>
	    private readonly Dictionary<string, IConsolePlugin> _consolePlugins = new Dictionary<string, IConsolePlugin>();


        /// <summary>
        /// Guards that make Start and Stop no-ops when called again.
        /// </summary>
        internal bool Started;
		internal bool Stopped;
		/// <summary>
		/// The order matters. The logger must exist before anything logs, and the language file
		/// must exist before plugins can call GetLngString. The plugin phases run in sequence, and
		/// any phase returning false stops everything started so far and throws, which Main reports
		/// as Exception.
		/// </summary>
		private void Start()
		{
            if (Started) 
				return;

            // The handlers are attached only when no debugger is present. Under a debugger,
            // exceptions reach it without passing through these logging handlers.
            if (!Debugger.IsAttached)
			{
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				Application.ThreadException += Application_ThreadException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            }

			CreateSettings();

			InitLogger();
			

			_logger.Info(ApplicationName, null, "{0}/{1} (build {2}) Initialization", Path.GetFileNameWithoutExtension(Application.ExecutablePath), ApplicationName, Application.ProductVersion);

			CreateLng();

            // The plugin list lives next to the application. For example, ApplicationName "Svc"
            // reads "<ApplicationPath>\Svc.exe.cfg".
            if (!LoadPlugins(Path.Combine(ApplicationPath, ApplicationName) + ".exe.cfg", PluginPath))
			{
                Stop();
                throw new Exception("LoadPlugins Error");
			}
            // Returns false only when a plugin reports FATAL_RESULT or throws. ERROR_RESULT just
            // disables that plugin.
            if (!ConfigPlugins())
		    {
                Stop();
                throw new Exception("ConfigPlugins Error");
		    }

			if (!InitPlugins())
			{
				Stop();
				throw new Exception("Terminating by plugin");
			}

			if (!StartupPlugins())
			{
				Stop();
				throw new Exception("Terminating by plugin");
			}

			
			_logger.Info(ApplicationName, null, "Started");
			Started = true;
		}

        /// <summary>
        /// _logConfigSyncObject guards the reload countdown shared by watcher events and timer
        /// callbacks.
        /// </summary>
        private readonly object _logConfigSyncObject = new object();
        /// <summary>
        /// Caches one ILog per name for GetLog, so repeated requests for the same name share one
        /// wrapper.
        /// </summary>
        private readonly Dictionary<string, ILog> _loggers = new Dictionary<string, ILog>();

		/// <summary>
		/// Disposing the timer first ends periodic log reloads, but the logger itself stays usable
		/// until the end. Plugins get CleanupAttention before BeginShutdown. Settings and language
		/// data are saved after plugin shutdown, so values plugins write while shutting down are
		/// kept.
		/// </summary>
		private void Stop()
		{
            if (Stopped) 
				return;

            CleanupLogger();

			CleanupAttentionPlugins();

			ShutdownPlugins();

			SaveSettings();

			SaveLng();
			
			_logger.Info(ApplicationName, null, "Finish");
			// After this, the exception handlers and GetLog wrappers have no logger to use. The
			// handlers return early when it is null.
			_logger = null;

			Stopped = true;
		}

        /// <summary>
        /// Makes two passes over the same command list. The first, with verifyOnly set, checks
        /// every command without side effects; the second executes them. For example, "-msg hi
        /// -sleep x" fails in the first pass with InvalidCommand, and "hi" is never printed.
        /// </summary>
        private ProgramResult Run(List<string> args)
        {
            List<ConsoleCommand> commands;
            if (!ParseArgs(args, out commands))
                return ProgramResult.InvalidArgs;

            if (!RunCommands(commands, true))
                return ProgramResult.InvalidCommand;

            if (!RunCommands(commands, false))
                return ProgramResult.RunCommandError;

            return ProgramResult.Success;
        }

        /// <summary>
        /// Any argument starting with a prefix begins a new command, and the arguments without a
        /// prefix that follow belong to it. For example, ["-RM:run", "a", "b", "-wk"] gives (RM,
        /// run, [a, b]) and (null, wk, []).
        /// </summary>
        private bool ParseArgs(List<string> args, out List<ConsoleCommand> commands)
        {
            commands = new List<ConsoleCommand>();

            // With no arguments there are no commands, and Run reports Success.
            if (!args.Any())
                return true;

            // The first argument must be a command; otherwise the leading arguments would belong
            // to no command. An empty string has no first character, so FirstOrDefault yields '\0'
            // and it counts as a plain argument.
            if (args.First().FirstOrDefault() != COMMAND_PREFIX1 && args.First().FirstOrDefault() != COMMAND_PREFIX2)
            {
                Console.WriteLine("Invalid argument {0}", args.First());
                _logger.Error(ApplicationName, null, "Invalid argument {0}", args.First());
                return false;
            }

            string pluginPrefix = null;
            string command = null;
            List<string> commandArgs = new List<string>();

            foreach (var arg in args)
            {
                if (arg.FirstOrDefault() == COMMAND_PREFIX1 || arg.FirstOrDefault() == COMMAND_PREFIX2)
                {
                    // Closes the previous command with the arguments collected so far and starts a
                    // fresh argument list.
                    if (command != null)
                    {
                        commands.Add(new ConsoleCommand(pluginPrefix, command, commandArgs.ToArray()));
                        commandArgs = new List<string>();
                    }

                    // "-sleep" gives prefix null and command "sleep". "/RM:?" gives prefix "RM"
                    // and command "?". "-:x" gives an empty prefix, which RunCommand treats as a
                    // framework command.
                    var sepIndex = arg.IndexOf(COMMAND_SEPARATOR);
                    if (sepIndex < 0)
                    {
                        pluginPrefix = null;
                        command = arg.Substring(1, arg.Length - 1);
                    }
                    else
                    {
                        pluginPrefix = arg.Substring(1, sepIndex - 1);
                        command = arg.Substring(sepIndex + 1, arg.Length - (sepIndex + 1));
                    }
                }
                else
                {
                    commandArgs.Add(arg);
                }
            }

            // The last command has no following prefix to close it, so it is added here.
            if (command != null)
                commands.Add(new ConsoleCommand(pluginPrefix, command, commandArgs.ToArray()));

            return true;
        }

        /// <summary>
        /// Stops at the first command that fails, so later commands are neither checked nor run.
        /// </summary>
        private bool RunCommands(List<ConsoleCommand> commands, bool verifyOnly)
        {
            foreach (var c in commands)
            {
                if (!RunCommand(c.PluginPrefix, c.Command, c.CommandArgs, verifyOnly))
                    return false;
            }

            return true;
        }

        private bool RunCommand(string pluginPrefix, string command, string[] commandArgs, bool verifyOnly)
        {
            // A null, empty or whitespace prefix selects the built-in commands. Any other prefix
            // must match a registered CommandPrefix exactly, including case.
            if (string.IsNullOrWhiteSpace(pluginPrefix))
                return RunFrameworkCommand(command, commandArgs, verifyOnly);

            IConsolePlugin plugin;
            if (!_consolePlugins.TryGetValue(pluginPrefix, out plugin))
            {
                Console.WriteLine("ConsolePlugin {0} not found", pluginPrefix);
                _logger.Error(ApplicationName, null, "ConsolePlugin {0} not found", pluginPrefix);
                return false;
            }

            // The plugin receives the same verifyOnly flag, so it must skip side effects in the
            // checking pass.
            return plugin.RunCommand(command, commandArgs, verifyOnly);
        }

        /// <summary>
        /// An unknown command logs an error, prints help and fails during the checking pass, before
        /// any command has run. Help itself prints only in the executing pass.
        /// </summary>
        private bool RunFrameworkCommand(string command, string[] commandArgs, bool verifyOnly)
        {
            switch (command)
            {
                case "help":
                case "h":
                case "?":
                    if (!verifyOnly)
                        ShowHelp();
                    return true;
                case "wk":
                    return CommandWaitKeyPress(command, commandArgs, verifyOnly);
                case "msg":
                    return CommandMessage(command, commandArgs, verifyOnly);
                case "sleep":
                    return CommandSleep(command, commandArgs, verifyOnly);
                default:
                    ConsoleError(null, "Unkown command {0}", command);
                    ShowHelp();
                    return false;
            }
        }

        /// <summary>
        /// Never fails. Its arguments, if any, replace the default prompt line by line, and then it
        /// blocks until a key is pressed.
        /// </summary>
        private bool CommandWaitKeyPress(string command, string[] commandArgs, bool verifyOnly)
        {
            if (!verifyOnly)
            {
                if (commandArgs.Any())
                {
                    foreach (var m in commandArgs)
                        Console.WriteLine(m);
                }
                else
                    Console.WriteLine("Press a key");

                Console.ReadKey();
                Console.WriteLine();
            }
            return true;
        }

        private bool CommandMessage(string command, string[] commandArgs, bool verifyOnly)
        {
            // At least one line is required; an empty "-msg" fails in the checking pass.
            if (!commandArgs.Any())
            {
                ConsoleError(null, "Invalid arguments for command <{0}>", command);
                return false;
            }

            if (!verifyOnly)
            {
                foreach (var m in commandArgs)
                    Console.WriteLine(m);
            }
            return true;
        }

        /// <summary>
        /// No argument means 1 second, and exactly one argument must parse to a positive integer
        /// count of seconds. "-sleep 0", "-sleep -5" and "-sleep 1 2" are all rejected.
        /// </summary>
        private bool CommandSleep(string command, string[] commandArgs, bool verifyOnly)
        {
            var sleepSec = 1;
            switch (commandArgs.Length)
            {
                case 0:
                    break;
                case 1:
                    if (!int.TryParse(commandArgs[0], out sleepSec) || sleepSec <= 0)
                    {
                        ConsoleError(null, "Invalid timeout <{0}>", commandArgs[0]);
                        return false;
                    }
                    break;
                default:
                    ConsoleError(null, "Invalid arguments for command <{0}>", command);
                    return false;
            }

            if (!verifyOnly)
            {
                Console.WriteLine("Sleep {0} sec", sleepSec);
                Thread.Sleep(TimeSpan.FromSeconds(sleepSec));
            }
            return true;
        }

        /// <summary>
        /// Plugin entries use the DisplayName of a PlugInAttribute found on the type or its base
        /// types, otherwise the full type name. Exit codes are listed from the enum itself, so they
        /// stay in step with ProgramResult.
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine(@"-n - Application name");
            Console.WriteLine(@"-l - Log-file name (and path)");
            Console.WriteLine(@"-p - Plugins path");
            Console.WriteLine(@"-ss - Allow to load and save settings in file");
            Console.WriteLine(@"-h - Help");
            Console.WriteLine(@"-wk - Wait for a key press");
            Console.WriteLine(@"-sleep [TimeouSec] - sleep (default time: 1)");
            Console.WriteLine(@"-Plg:Cmd [Args] - ConsolePlugin command");
            Console.WriteLine(@"    For example -RM:? - Show RequestManager help");
            Console.WriteLine(@"    Available plugins ({0}):", _consolePlugins.Count);
            foreach (var p in _consolePlugins)
            {
                var pInfo = Attribute.GetCustomAttribute(p.Value.GetType(), typeof(PlugInAttribute), true) as PlugInAttribute;
                Console.WriteLine(@"        {0} - {1}", p.Key, pInfo == null ? p.Value.GetType().FullName : pInfo.DisplayName);
            }
            Console.WriteLine();
            Console.WriteLine("Program results:");
            foreach (var rs in Enum.GetValues(typeof(ProgramResult)))
                Console.WriteLine(@"    {0} - {1}", (int) rs, rs);
            Console.WriteLine();
        }

        /// <summary>
        /// Formats the message once, then logs it and prints it. It needs a live _logger, which
        /// holds for command handling between Start and Stop.
        /// </summary>
        private void ConsoleError(Exception ex, string format, params object[] args)
        {
            var m = string.Format(format, args);
            if (ex == null)
                _logger.Error(ApplicationName, null, m);
            else
                _logger.Error(ApplicationName, null, m, ex);
            Console.WriteLine(@"ERROR:       {0}", m);
        }

        /// <summary>
        /// Nothing is logged before InitLogger or after Stop, because _logger is null then.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			if (_logger == null)
				return;

			_logger.FatalError(ApplicationName, null, e.Exception, "Thread Exception");
		}

		/// <summary>
		/// ExceptionObject is an object, not an Exception, because code outside C# can throw other
		/// objects. Those are logged by their string form.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (_logger == null) 
				return;

            if (e.ExceptionObject == null)
            {
                _logger.FatalError(ApplicationName, null, "Unhandled Exception NULL");
                return;
            }

            var ex = e.ExceptionObject as Exception;
			if (ex != null)
				_logger.FatalError(ApplicationName, null, ex, "Unhandled Exception");
			else
				_logger.FatalError(ApplicationName, null, "Unhandled Exception {0}", e.ExceptionObject);
		}

   
        /// <summary>
        /// The log config is read from the executable's directory, not ApplicationPath, so the
        /// directory given with -n does not affect it. For example, "&lt;exe dir&gt;\Svc.log.cfg".
        /// The watcher arms a countdown and the timer, ticking every 1000 ms after a first wait of
        /// 1000 ms, performs the reload.
        /// </summary>
        private void InitLogger()
		{
			var exeFile = Application.ExecutablePath;
			var appPath = Path.GetDirectoryName(exeFile);
			if (appPath == null)
				throw new InvalidOperationException("Invalid ExecutablePath");

            var logConfigFile = ApplicationName + ".log.cfg";
            _logger = new Logger(Path.Combine(appPath, logConfigFile), new Type[0], new string[0], LogName);

			_logConfigurationWatcher = new FileSystemWatcher(appPath, logConfigFile)
			{
				NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
				IncludeSubdirectories = false
            };
            _logConfigurationWatcher.Created += (s, e) => OnLogConfigurationFileChanged();
            _logConfigurationWatcher.Changed += (s, e) => OnLogConfigurationFileChanged();
            _logConfigurationWatcher.EnableRaisingEvents = true;
            _logConfigTimer = new System.Threading.Timer(LogConfigTimerCallback, null, 1000, 1000);
        }

        /// <summary>
        /// Disposing the timer ends the periodic reload checks.
        /// </summary>
        private void CleanupLogger()
        {
            _logConfigTimer.Dispose();
        }

        private FileSystemWatcher _logConfigurationWatcher;
        private System.Threading.Timer _logConfigTimer;
        /// <summary>
        /// The countdown in timer ticks before a reload; -1 means idle. It starts at 0, so the
        /// first tick, about 1 s after start, reloads once. A change sets it to 5, and the sixth
        /// tick after that reloads, so a burst of writes that keeps resetting it causes a single
        /// reload.
        /// </summary>
        private int _logConfigChangeSec;


        private void OnLogConfigurationFileChanged()
        {
            _logger.Info(ApplicationName, null, "Log configuration file has been changed.");
            // Watcher events and timer callbacks arrive on thread-pool threads, so the shared
            // counter is changed only under the lock.
            lock (_logConfigSyncObject)
                _logConfigChangeSec = 5;
        }

        private void LogConfigTimerCallback(object state)
        {
            lock (_logConfigSyncObject)
            {
                if (_logConfigChangeSec < 0)
                    return;

                if (_logConfigChangeSec > 0)
                {
                    _logConfigChangeSec--;
                    return;
                }

                // Moving to -1 under the lock marks this reload as taken. UpdateConfig then runs
                // outside the lock, so a change made during the reload re-arms the countdown.
                _logConfigChangeSec--;
            }

            _logger.Info(ApplicationName, null, "Starting to update log configuration...");

            _logger.UpdateConfig(LogName);

            _logger.Info(ApplicationName, null, "Log configuration has been updated");
        }


	    /// <summary>
	    /// Returns null for members that are neither fields nor properties. The caller's try block
	    /// then ends in its catch, which marks the plugin INIT_ERROR.
	    /// </summary>
	    private static Type GetMemberType(MemberInfo mi)
		{
			Type tp = null;

			if (mi.MemberType == MemberTypes.Field)
				tp = ((FieldInfo)mi).FieldType;

			if (mi.MemberType == MemberTypes.Property)
				tp = ((PropertyInfo)mi).PropertyType;

			return tp;
		}

        /// <summary>
        /// Returns false only when the config file is missing or unreadable. A failure for one
        /// plugin is recorded in its Info.State and Info.Info and the loop moves on, so Start
        /// continues with the rest. For each entry it loads the assembly, creates the instance,
        /// registers a console prefix and may inject configuration.
        /// </summary>
        private bool LoadPlugins(string configFileName, string plugInPath)
        {
            if (!File.Exists(configFileName))
            {
                _logger.Error(ApplicationName, null, "Config File <{0}> not found!", configFileName);
                return false;
            }

            _logger.Info(ApplicationName, null, "Load Config-File <{0}>", configFileName);

            // The config's root is a serialized PluginInfo array. Each entry names a DLL relative
            // to plugInPath, a type name and, optionally, a member and the XML bytes for its
            // configuration.
            var xSer = new XmlSerializer(typeof(PluginInfo[]));
            PluginInfo[] piA;
            try
            {
                using (var rdr = new FileStream(configFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    piA = (PluginInfo[])xSer.Deserialize(rdr);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ApplicationName, null, ex, "Config File Exception");
                return false;
            }

            _componentsData = new ComponentData[piA.Length];

            _logger.Info(ApplicationName, null, "Found {0} Plugin(s)", piA.Length);
            for (var i = 0; i < piA.Length; i++)
            {
                _componentsData[i] =
                    new ComponentData(piA[i].DisplayName, Path.Combine(plugInPath, piA[i].DllPath));

                // When the display name is empty, the type name serves as the plugin's name in
                // logs and component info.
                if (String.IsNullOrEmpty(_componentsData[i].Info.Name))
                    _componentsData[i].Info.Name = piA[i].PluginTypeName;

                _logger.Info(ApplicationName, null, "{2}.  Load <{0}> From <{1}>",
                    _componentsData[i].Info.Name, piA[i].DllPath, i + 1);
                Assembly a;
                try
                {
                    _logger.Info(ApplicationName, null, "Load File");
                    a = Assembly.LoadFrom(_componentsData[i].Info.File);
                    _componentsData[i].Info.Version = a.GetName().Version.ToString();
                    _logger.Info(ApplicationName, null, "Version - {0}", _componentsData[i].Info.Version);
                    // A failed build time read is ignored, and BuildTime keeps whatever
                    // ComponentData gave it.
                    try
                    {
                        _componentsData[i].Info.BuildTime = GetBuildTime(_componentsData[i].Info.File);
                        _logger.Info(ApplicationName, null, "BuildTime - {0}", _componentsData[i].Info.BuildTime);
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    _componentsData[i].Info.State = ComponentState.LOAD_ERROR;
                    _componentsData[i].Info.Info = ex.Message;
                    if (ex.InnerException != null)
                        _componentsData[i].Info.Info += "\n\r" + ex.InnerException.Message;
                    _logger.Error(ApplicationName, null, ex, "Load File Exception {0}", _componentsData[i].Info);
                    continue;
                }

                try
                {
                    _logger.Info(ApplicationName, null, "Create Instance");
                    // Returns null both when the type is not found and when it does not implement
                    // IPlugIn. PlugIn then stays null, so every later phase skips the entry.
                    _componentsData[i].PlugIn = a.CreateInstance(piA[i].PluginTypeName) as IPlugIn;
                    if (_componentsData[i].PlugIn == null)
                    {
                        _logger.Error(ApplicationName, null, "Create Instance Failed");
                        _componentsData[i].Info.State = ComponentState.UNSUPPORTED_INTERFACE;
                        continue;
                    }

                    var consolePlugin = _componentsData[i].PlugIn as IConsolePlugin;
                    if (consolePlugin != null)
                    {
                        var ccPrefix = consolePlugin.CommandPrefix;
                        // On a duplicate prefix the instance stays in PlugIn but is marked
                        // UNSUPPORTED_INTERFACE. Init and StartupComplete skip it, but
                        // ConfigPlugins, CleanupAttention and ShutdownPlugins still call it
                        // because they do not check for OK.
                        if (_consolePlugins.ContainsKey(ccPrefix))
                        {
                            _logger.Error(ApplicationName, null, "Create Instance Failed");
                            _componentsData[i].Info.State = ComponentState.UNSUPPORTED_INTERFACE;
                            continue;
                        }
                        _consolePlugins.Add(ccPrefix, consolePlugin);
                    }
                }
                catch (Exception ex)
                {
                    _componentsData[i].Info.State = ComponentState.UNSUPPORTED_INTERFACE;
                    _componentsData[i].Info.Info = ex.Message;
                    if (ex.InnerException != null)
                        _componentsData[i].Info.Info += "\n\r" + ex.InnerException.Message;
                    _logger.Error(ApplicationName, null, ex, "Create Instance Exception: {0}", _componentsData[i].Info);
                    continue;
                }

                // Without a member name, the plugin keeps its own defaults. The same happens when
                // no public member matches; only the first match is used.
                if (piA[i].CfgMemberName == null)
                    continue;

                var mi = _componentsData[i].PlugIn.GetType().GetMember(piA[i].CfgMemberName);
                if (mi.Length == 0)
                    continue;

                try
                {
                    _logger.Info(ApplicationName, null, "Set Configuration");
                    // The stored bytes are deserialized into the member's declared type and
                    // assigned by reflection. The result is also kept in CfgValue.
                    var m = new MemoryStream();
                    var ser = new XmlSerializer(GetMemberType(mi[0]));
                    _logger.Info(ApplicationName, null, "Reading Config data");
                    m.Write(piA[i].CfgData, 0, piA[i].CfgData.Length);
                    // Write leaves the position at the end; without rewinding, Deserialize would
                    // find no data.
                    m.Seek(0, SeekOrigin.Begin);
                    _logger.Info(ApplicationName, null, "Deserialize Config data");
                    piA[i].CfgValue = ser.Deserialize(m);
                    _logger.Info(ApplicationName, null, "Setting Config data");
                    if (mi[0] is FieldInfo)
                        ((FieldInfo)mi[0]).SetValue(_componentsData[i].PlugIn, piA[i].CfgValue);
                    else if (mi[0] is PropertyInfo)
                        ((PropertyInfo)mi[0]).SetValue(_componentsData[i].PlugIn, piA[i].CfgValue, null);
                    else
                        throw new Exception("Only FieldInfo or PropertyInfo allowed");
                }
                catch (Exception ex)
                {
                    _componentsData[i].Info.State = ComponentState.INIT_ERROR;
                    _componentsData[i].Info.Info = ex.Message;
                    if (ex.InnerException != null)
                        _componentsData[i].Info.Info += "\n\r" + ex.InnerException.Message;
                    _logger.Error(ApplicationName, null, ex, "Set Configuration Exception: {0}",
                        _componentsData[i].Info);
                    continue;
                }
            }

            return true;
        }

	    /// <summary>
	    /// Calls ConfigComplete on every instantiated plugin, whatever its state. ERROR_RESULT
	    /// marks the plugin INIT_ERROR and begins its shutdown, ignoring any exception from that.
	    /// FATAL_RESULT or an exception makes Start abort.
	    /// </summary>
	    private bool ConfigPlugins()
		{
			_logger.Info(ApplicationName, null, "Configuring Plugins");
			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn == null)
					continue;

				_logger.Info(ApplicationName, null, "{1}.  Configuring <{0}>", _componentsData[i].Info.Name, i + 1);
				try
				{
					var rs = _componentsData[i].PlugIn.ConfigComplete();

					if (rs == PluginResult.ERROR_RESULT)
					{
						_logger.Warning(ApplicationName, null, "Error. Shutdown Plugin");
						try
						{
							_componentsData[i].Info.State = ComponentState.INIT_ERROR;
							_componentsData[i].PlugIn.BeginShutdown();
						}
						catch
						{
						}
					}
					else if (rs == PluginResult.FATAL_RESULT)
					{
						_logger.Error(ApplicationName, null, "Critical Error. Terminating");
					    return false;
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ApplicationName, null, ex, "Exception: {0}", _componentsData[i].Info);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The peer array is built once, before any Init call, from the plugins still in OK state.
		/// Every Init receives the same set, including plugins that fail their own Init earlier in
		/// this loop. Results are handled as in ConfigPlugins.
		/// </summary>
		private bool InitPlugins()
		{
			_logger.Info(ApplicationName, null, "Initialization Plugins");

			var plugIns = new List<IPlugIn>();

			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn != null && _componentsData[i].Info.State == ComponentState.OK)
					plugIns.Add(_componentsData[i].PlugIn);
			}
			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn == null 
					|| _componentsData[i].Info.State != ComponentState.OK)
					continue;

				_logger.Info(ApplicationName, null, "{1}.  Init <{0}>", _componentsData[i].Info.Name, i + 1);
				try
				{
					var rs = _componentsData[i].PlugIn.Init(this, plugIns.ToArray());

					if (rs == PluginResult.ERROR_RESULT)
					{
						_logger.Error(ApplicationName, null, "Error. Shutdown Plugin");
						try
						{
							_componentsData[i].Info.State = ComponentState.INIT_ERROR;
							_componentsData[i].PlugIn.BeginShutdown();
						}
						catch
						{
						}
					}
					else if (rs == PluginResult.FATAL_RESULT)
					{
						_logger.Error(ApplicationName, null, "Critical Error. Terminating");
					    return false;
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ApplicationName, null, ex, "Exception: {0}", _componentsData[i].Info);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only GOOD_RESULT moves a plugin to RUNNING. Other non-error results leave it in OK, and
		/// ERROR_RESULT and FATAL_RESULT are handled as in the earlier phases.
		/// </summary>
		private bool StartupPlugins()
		{
			_logger.Info(ApplicationName, null, "Starting Plugins");
			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn == null
					|| _componentsData[i].Info.State != ComponentState.OK)
					continue;

				_logger.Info(ApplicationName, null, "{1}.  Start <{0}>", 
					_componentsData[i].Info.Name, i + 1);
				try
				{
					var rs = _componentsData[i].PlugIn.StartupComplete();

					if (rs == PluginResult.ERROR_RESULT)
					{
						_logger.Error(ApplicationName, null, "Error. Shutdown Plugin");
						try
						{
							_componentsData[i].Info.State = ComponentState.INIT_ERROR;
							_componentsData[i].PlugIn.BeginShutdown();
						}
						catch
						{
						}
					}
					else if (rs == PluginResult.FATAL_RESULT)
					{
						_logger.Error(ApplicationName, null, "Critical Error. Terminating");
						return false;
					}
					else if (rs == PluginResult.GOOD_RESULT)
					{
						_componentsData[i].Info.State = ComponentState.RUNNING;
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ApplicationName, null, ex, "Exception: {0}", 
						_componentsData[i].Info.Name, _componentsData[i].Info.Info);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only plugins implementing IPluginEx take part, and only SHUTDOWN entries are skipped, so
		/// plugins marked INIT_ERROR or UNSUPPORTED_INTERFACE are included. An exception is logged
		/// and the loop continues with the next plugin.
		/// </summary>
		private void CleanupAttentionPlugins()
		{
			if (_componentsData == null) 
				return;

			_logger.Info(ApplicationName, null, "Cleanup Attention");
			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn == null || _componentsData[i].Info.State == ComponentState.SHUTDOWN) 
					continue;

				var pe = _componentsData[i].PlugIn as IPluginEx;
				if (pe == null) 
					continue;

				_logger.Info(ApplicationName, null, "{1}.  Cleanup Attention <{0}>", 
					_componentsData[i].Info.Name, i + 1);
				try
				{
					pe.CleanupAttention();
				}
				catch (Exception ex)
				{
					_logger.Error(ApplicationName, null, ex, "Cleanup Attention {0} Exception: {1}", 
						_componentsData[i].Info.Name, _componentsData[i].Info.Info);
				}
			}
		}

		/// <summary>
		/// Calls BeginShutdown on every instance not in SHUTDOWN, including ones already sent
		/// BeginShutdown after ERROR_RESULT. Their state is not changed here. Exceptions are logged
		/// and the method returns true.
		/// </summary>
		private bool ShutdownPlugins()
		{
			if (_componentsData == null) 
				return true;

			_logger.Info(ApplicationName, null, "Terminating Plugins");
			for (var i = 0; i < _componentsData.Length; i++)
			{
				if (_componentsData[i].PlugIn == null || _componentsData[i].Info.State == ComponentState.SHUTDOWN) 
					continue;

				_logger.Info(ApplicationName, null, "{1}.  Terminate <{0}>", 
					_componentsData[i].Info.Name, i + 1);
				try
				{
					_componentsData[i].PlugIn.BeginShutdown();
				}
				catch (Exception ex)
				{
					_logger.Error(ApplicationName, null, ex, "Terminating {0} Exception: {1}", 
						_componentsData[i].Info.Name, _componentsData[i].Info.Info);
				}
			}	
			return true;
		}

		/// <summary>
		/// Remains null unless -ss was given. Values set by plugins stay in memory until Stop saves
		/// the document.
		/// </summary>
		private XmlDocument _settingsDoc;
		/// <summary>
		/// The file is "&lt;ApplicationPath&gt;\&lt;ApplicationName&gt;.Settings". Setting
		/// XmlResolver to null keeps Load from resolving external resources. If loading fails,
		/// because the file is missing or malformed, an empty document with a Settings root
		/// overwrites the file and is read back. Any error there propagates out of Start.
		/// </summary>
		private void CreateSettings()
		{
			if (!AllowToLoadAndSaveSettings) return;

			var settFile = Path.Combine(ApplicationPath, ApplicationName) + ".Settings";

			try
			{
				_settingsDoc = new XmlDocument();
				_settingsDoc.XmlResolver = null;
				_settingsDoc.Load(settFile);
			}
			catch
			{
				_settingsDoc = new XmlDocument();
				var xlmDcl = _settingsDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='windows-1251'");
				_settingsDoc.AppendChild(xlmDcl);
				_settingsDoc.AppendChild(_settingsDoc.CreateElement("Settings"));
				_settingsDoc.Save(settFile);
				_settingsDoc.Load(settFile);
			}
		}

		/// <summary>
		/// Save errors are swallowed, so a failed write does not stop shutdown.
		/// </summary>
		private void SaveSettings()
		{
			if (_settingsDoc == null) return;
			var settFile = Path.Combine(ApplicationPath, ApplicationName) + ".Settings";
			try
			{
				_settingsDoc.Save(settFile);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Получить значение целой величины
		/// </summary>
		public int GetInt(string section, string subSection, string name, int defaultValue)
		{
			// Reads the node at the relative XPath section/subSection/name under the root element.
			// For example, ("Net", "Tcp", "Port", 80) reads Settings/Net/Tcp/Port. A missing node,
			// text that does not parse, or a name that is not valid XPath all return defaultValue.
			if (_settingsDoc == null) return defaultValue;

			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				return node == null ? defaultValue : int.Parse(node.InnerText);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Получить значение беззнаковой целой величины
		/// </summary>
		public ulong GetULong(string section, string subSection, string name, ulong defaultValue)
		{
			// Same lookup as GetInt, with a ulong parse. Negative or out-of-range text falls back
			// to defaultValue.
			if (_settingsDoc == null) return defaultValue;

			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				return node == null ? defaultValue : ulong.Parse(node.InnerText);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Получить значение логических величин
		/// </summary>
		public bool GetBool(string section, string subSection, string name, bool defaultValue)
		{
			// bool.Parse ignores case, so both "True" from SetBool and "true" typed by hand are
			// read.
			if (_settingsDoc == null) return defaultValue;

			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				return node == null ? defaultValue : bool.Parse(node.InnerText);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Получить значение строковых величин
		/// </summary>
		public string GetString(string section, string subSection, string name, string defaultValue)
		{
			// Returns the element's full InnerText, which is empty for an element that exists with
			// no text.
			if (_settingsDoc == null) return defaultValue;
			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				return node == null ? defaultValue : node.InnerText;
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Получить значение даты/времени
		/// </summary>
		public DateTime GetDateTime(string section, string subSection, string name, DateTime defaultValue)
		{
			// Expects the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, that SetDateTime writes; any
			// other layout returns defaultValue.
			if (_settingsDoc == null) return defaultValue;

			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				return node == null ? defaultValue : DateTime.ParseExact(node.InnerText, "s", null);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Получить информацию типа перечисления
		/// </summary>
		public Enum GetEnum(string section, string subSection, string name, Enum defaultValue)
		{
			// The enum type comes from defaultValue's runtime type, and names match regardless of
			// case. With a null defaultValue, GetType throws, and the catch returns that null.
			if (_settingsDoc == null) return defaultValue;

			try
			{
				var node = _settingsDoc.DocumentElement.SelectSingleNode(section + "/" + subSection + "/" + name);
				if (node == null)
					return defaultValue;

				var res = node.InnerText;
				return (Enum)Enum.Parse(defaultValue.GetType(), res, true);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Записать значение целой величины
		/// </summary>
		public void SetInt(string section, string subSection, string name, int value)
		{
			// Creates any missing section, subsection and value elements, then overwrites the text
			// with invariant-culture digits. CreateElement is outside any try, so a name that is
			// not valid in XML throws to the calling plugin.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Записать значение беззнаковой целой величины
		/// </summary>
		public void SetULong(string section, string subSection, string name, ulong value)
		{
			// Same path creation as SetInt, with the ulong written as invariant-culture digits.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Записать значение логической величины
		/// </summary>
		public void SetBool(string section, string subSection, string name, bool value)
		{
			// Writes "True" or "False", which GetBool parses back.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value.ToString();
		}

		/// <summary>
		/// Записать значение строковой величины
		/// </summary>
		public void SetString(string section, string subSection, string name, string value)
		{
			// Stores the text as given; XML escaping happens when the document is saved.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value;
		}

		/// <summary>
		/// Записать значение даты/времени
		/// </summary>
		public void SetDateTime(string section, string subSection, string name, DateTime value)
		{
			// The "s" format matches what GetDateTime parses. It carries no offset, so the value's
			// kind is not kept.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value.ToString("s");
		}

		/// <summary>
		/// Запись информации типа перечисления
		/// </summary>
		public void SetEnum(string section, string subSection, string name, Enum value)
		{
			// Stores the enum's name. For a combination of flags this is a comma-separated list
			// such as "A, B", which Enum.Parse in GetEnum reads back.
			if (_settingsDoc == null) return;

			var root = _settingsDoc.DocumentElement.SelectSingleNode(section)
				?? _settingsDoc.DocumentElement.AppendChild(_settingsDoc.CreateElement(section));

			var secNode = root.SelectSingleNode(subSection) ?? root.AppendChild(_settingsDoc.CreateElement(subSection));

			var node = secNode.SelectSingleNode(name) ?? secNode.AppendChild(_settingsDoc.CreateElement(name));
			node.InnerText = value.ToString();
		}



		/// <summary>
		/// This host has no window, so every menu, toolbar and container request returns null and
		/// the matching delete calls do nothing. Callers must handle the null.
		/// </summary>
		public IMenuItem AddMenu(MainMenuType menuType, string text, Image img)
		{
			return null;
		}

		public IMenuItem AddMenu(MainMenuType menuType, string text,
			Image img, string name)
		{
			return null;
		}

		public IMenuItem AddMenu(IMenuItem parentMenu, string text,
			bool enabled, bool isChecked, Image img)
		{
			return null;
		}

		public IMenuItem AddMenu(IMenuItem parentMenu, string text,
			bool enabled, bool isChecked, string groupName, Image img)
		{
			return null;
		}

		public IMenuItem AddMenu(IMenuItem parentMenu, string text,
			bool enabled, bool isChecked, Image img, string name)
		{
			return null;
		}

		public IMenuItem AddMenu(IMenuItem parentMenu, string text,
			bool enabled, bool isChecked, string groupName, Image img,
			string name)
		{
			return null;
		}

		public void DeleteMenu(IMenuItem menu)
		{
		}

		public IToolBar AddToolBar(string text)
		{
			return null;
		}

		public void DeleteToolBar(IToolBar toolBar)
		{
		}

		public IContainerBar AddContainerBar(string text)
		{
			return null;
		}

		public void DeleteContainerBar(IContainerBar containerBar)
		{
		}

		/// <summary>
		/// The getter always returns null, and the setter echoes the text to the console.
		/// </summary>
		public string StatusBarText
		{
			get { return null; }
			set { Console.WriteLine(value); }
		}

		/// <summary>
		/// Получить главное окно приложения
		/// </summary>
		/// <returns>Главное окно приложения</returns>
		public Form GetMdiParent()
		{
			// Always returns null, since no main form exists in a console process.
			return null;
		}

		/// <summary>
		/// Выводит текст в некоторую стандартное место вывода данных
		/// </summary>
		/// <param name="source">Источник данных</param>
		/// <param name="text">Данные</param>
		public void TextOut(string source, string text)
		{
			// Writes to both the console and the log. It needs _logger, so it is valid only
			// between InitLogger and the end of Stop.
			Console.WriteLine("{0} Wrote: {1}", source, text);
			_logger.Info(ApplicationName, null, "{0} Wrote: {1}", source, text);
		}

		/// <summary>
		/// Получить интерфейс для работы с "логом"
		/// </summary>
		/// <param name="name">Наименование "лога"</param>
		/// <returns>Интерфейс для работы с "логом"</returns>
		public ILog GetLog(string name)
		{
			// Returns the cached wrapper for a name already requested; otherwise it creates an
			// OldLogger over the shared _logger and caches it. The dictionary is not locked.
			ILog log;
			if (_loggers.TryGetValue(name, out log))
				return log;
			var newLog = new OldLogger(name, _logger);
			_loggers.Add(name, newLog);
			return newLog;
		}

		/// <summary>
		/// Получить всю информацию о компонентах работающих на данной платформе
		/// </summary>
		/// <returns>Информация о компонентах</returns>
		public ComponentInfo[] GetComponentsInfo()
		{
			// Valid only after LoadPlugins has filled _componentsData. Entries appear in config
			// order, with any failure recorded in their State and Info.
			var ci = new ComponentInfo[_componentsData.Length];
			for (var i = 0; i < _componentsData.Length; i++)
				ci[i] = _componentsData[i].Info;
			return ci;
		}

		public void ShowComponentsInfo(ComponentInfo[] ci)
		{
		}

		/// <summary>
		/// Сохраняет позицию окна формы
		/// </summary>
		/// <param name="name">Наименование "ключа"</param>
		/// <param name="form">Ссылка на форму</param>
		public void SaveFormLocation(string name, Form form)
		{
			// The four form placement methods throw NotSupportedException, so plugins must not
			// rely on them under this host.
			throw new NotSupportedException("Method <SaveFormLocation> not supported");
		}

		/// <summary>
		/// Сохраняет размер окна формы
		/// </summary>
		/// <param name="name">Наименование "ключа"</param>
		/// <param name="form">Ссылка на форму</param>
		public void SaveFormSize(string name, Form form)
		{
			throw new NotSupportedException("Method <SaveFormSize> not supported");
		}

		/// <summary>
		/// Сохраняет состояние окна формы
		/// </summary>
		/// <param name="name">Наименование "ключа"</param>
		/// <param name="form">Ссылка на форму</param>
		public void SaveFormWindowState(string name, Form form)
		{
			throw new NotSupportedException("Method <SaveFormWindowState> not supported");
		}

		/// <summary>
		/// Восстанавливает позицию окна формы
		/// </summary>
		/// <param name="name">Наименование "ключа"</param>
		/// <param name="form">Ссылка на форму</param>
		public void RestoreFormPlacement(string name, Form form)
		{
			throw new NotSupportedException("Method <RestoreFormPlacement> not supported");
		}


		#region Lng

		private LngFile _lngFile;
		/// <summary>
		/// The file is looked up in the executable's directory, not ApplicationPath. For example,
		/// "&lt;StartupPath&gt;\Svc.Lng" for ApplicationName "Svc".
		/// </summary>
		private void CreateLng()
		{
			var lngFile = Path.Combine(Application.StartupPath, ApplicationName) + ".Lng";
			_lngFile = new LngFile(lngFile);
			_lngFile.OpenOrCreate();
		}

		/// <summary>
		/// A failed save raising LngException is ignored; other exceptions propagate out of Stop.
		/// </summary>
		private void SaveLng()
		{
			if (_lngFile != null)
			{
				try
				{
					_lngFile.SaveLng();
				}
				catch (LngException)
				{
				}
			}
		}

		/// <summary>
		/// With no language file, this returns the caller's Default.
		/// </summary>
		public string GetLngString(string section, string subSection, string name, string Default)
		{
			if (_lngFile == null)
				return Default;
			return _lngFile.GetLngString(section, subSection, name, Default);
		}

		/// <summary>
		/// With no language file, this returns the key name itself.
		/// </summary>
		public string GetLngString(string section, string subSection, string name)
		{
			if (_lngFile == null)
				return name;
			return _lngFile.GetLngString(section, subSection, name);
		}

		#endregion
	}
}
