/*
 * Writes log lines through one named log4net logger, configured from an XML file given at
 * construction. Public calls funnel into InternalWriteLogMessage. It drops the entry when log4net
 * has the level disabled or when the module is in the disabled-module list. Otherwise it prefixes
 * the text with a module tag and the context object and hands it to WriteLog or
 * WriteLogWithException. Format overloads fill placeholders first, and objects whose exact runtime
 * type is in the disabled-type list are left out. A FormatException from a bad format string is
 * caught, and the raw format and argument values are logged instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorlaNex.Interfaces;
using log4net;
using log4net.Config;

namespace DorlaNex
{
	public sealed class Logger : ILogger
	{
		/// <summary>
		/// ExtLogInfo wraps the module name between these two tags at the start of each message.
		/// </summary>
		private const string MODULE_TAG_BEGIN = "<mod:";
		private const string MODULE_TAG_END = "/:mod>";
		private const string LOG_FORMAT_EXCEPTION = " Log Format Exception: ";
		private const string LOG_NULL_PARAMETERS = " null parameters ";

		/// <summary>
		/// Only exact runtime-type matches are filtered; instances of types derived from a listed
		/// type are still written.
		/// </summary>
		private readonly List<Type> _disabledTypes = new List<Type>();
		/// <summary>
		/// Scanned with List.Contains on every call, so each check costs time in proportion to the
		/// list length.
		/// </summary>
		private readonly List<string> _disabledModules = new List<string>();
		private readonly string _configFileName;
		/// <summary>
		/// Fetched from log4net by name, so every Logger instance writes to the same named logger
		/// and shares its configuration.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger("DorlaNexLog");

		public Logger(string configFileName, IEnumerable<Type> dsblTps, IEnumerable<string> dsblMod) :
			this(configFileName, dsblTps, dsblMod, null)
		{
		}

		/// <summary>
		/// Both lists are copied in, and passing null for either makes AddRange throw
		/// ArgumentNullException; configuration is loaded before the constructor returns, so the
		/// logger can be used at once.
		/// </summary>
		public Logger(string configFileName, IEnumerable<Type> dsblTps, IEnumerable<string> dsblMod, string logName)
		{
			_configFileName = configFileName;
			_disabledTypes.AddRange(dsblTps);
			_disabledModules.AddRange(dsblMod);
			UpdateConfig(logName);
		}

		public void UpdateConfig()
        {
            UpdateConfig(null);
        }

        /// <summary>
        /// LogName is set before Configure so that the configuration read from the file can refer
        /// to it; a null or empty logName leaves any earlier value in place, and because
        /// GlobalContext is process-wide the value is shared by all loggers.
        /// </summary>
        public void UpdateConfig(string logName)
        {
            if (!String.IsNullOrEmpty(logName))
            {
                log4net.GlobalContext.Properties["LogName"] = logName;
            }
            XmlConfigurator.Configure(new FileInfo(_configFileName));
		}

		/// <summary>
		/// Reads log4net's current level thresholds, so the answer can change after UpdateConfig; a
		/// LogType value outside the enum counts as disabled.
		/// </summary>
		public bool IsEnable(LogType type)
		{
			switch (type)
			{
				case LogType.Info:
					return _log.IsInfoEnabled;
				case LogType.Warning:
					return _log.IsWarnEnabled;
				case LogType.Error:
					return _log.IsErrorEnabled;
				case LogType.FatalError:
					return _log.IsFatalEnabled;
				case LogType.Debug:
					return _log.IsDebugEnabled;
				default:
					return false;
			}
		}

		/// <summary>
		/// Maps LogType to the matching log4net method; a value outside the enum writes nothing.
		/// </summary>
		private void WriteLog(string mess, LogType logtype)
		{
			switch (logtype)
			{
				case LogType.Info:
					_log.Info(mess);
					break;
				case LogType.Warning:
					_log.Warn(mess);
					break;
				case LogType.Error:
					_log.Error(mess);
					break;
				case LogType.FatalError:
					_log.Fatal(mess);
					break;
				case LogType.Debug:
					_log.Debug(mess);
					break;
			}
		}

		private void WriteLogWithException(string mess, Exception ex, LogType logtype)
		{
			switch (logtype)
			{
				case LogType.Info:
					_log.Info(mess, ex);
					break;
				case LogType.Warning:
					_log.Warn(mess, ex);
					break;
				case LogType.Error:
					_log.Error(mess, ex);
					break;
				case LogType.FatalError:
					_log.Fatal(mess, ex);
					break;
				case LogType.Debug:
					_log.Debug(mess, ex);
					break;
			}
		}

		/// <summary>
		/// Runs fn and logs logMessage at successType if it returns, or logs it with the exception
		/// at failType if it throws; raiseException decides whether that exception then propagates
		/// with its original stack. Because the success log call sits inside the try, an exception
		/// thrown by logging itself is handled the same way as one from fn.
		/// </summary>
		public void Write(string modulename, ExecuteFunction fn, string logMessage,
			LogType successType, LogType failType, bool raiseException)
		{
			try
			{
				fn(); InternalWriteLogMessage(modulename, logMessage, successType);
			}
			catch (Exception e)
			{
				InternalWriteLogMessage(modulename, logMessage, e, failType);
				if (raiseException) throw;
			}
		}

		/// <summary>
		/// Plain overloads go straight to InternalWriteLogMessage, which makes the enabled and
		/// module check itself.
		/// </summary>
		public void Info(string modulename, object o, string info)
		{
			InternalWriteLogMessage(modulename, o, info, LogType.Info);
		}

		public void Warning(string modulename, object o, string warn)
		{
			InternalWriteLogMessage(modulename, o, warn, LogType.Warning);
		}

		public void Error(string modulename, object o, string error)
		{
			InternalWriteLogMessage(modulename, o, error, LogType.Error);
		}

		public void FatalError(string modulename, object o, string fatal)
		{
			InternalWriteLogMessage(modulename, o, fatal, LogType.FatalError);
		}

		public void Debug(string modulename, object o, string info)
		{
			InternalWriteLogMessage(modulename, o, info, LogType.Debug);
		}

		public void Info(string modulename, object o, string info, Exception ex)
		{
			InternalWriteLogMessage(modulename, o, info, ex, LogType.Info);
		}

		public void Warning(string modulename, object o, string warn, Exception ex)
		{
			InternalWriteLogMessage(modulename, o, warn, ex, LogType.Warning);
		}

		public void Error(string modulename, object o, string error, Exception ex)
		{
			InternalWriteLogMessage(modulename, o, error, ex, LogType.Error);
		}

		public void FatalError(string modulename, object o, string fatal, Exception ex)
		{
			InternalWriteLogMessage(modulename, o, fatal, ex, LogType.FatalError);
		}

		public void Debug(string modulename, object o, string info, Exception ex)
		{
			InternalWriteLogMessage(modulename, o, info, ex, LogType.Debug);
		}


		/// <summary>
		/// Format overloads go through InternalWriteLogFormat, which screens every argument against
		/// the disabled types before formatting.
		/// </summary>
		public void Info(string modulename, object o, string infoformat, params object[] args)
		{
			InternalWriteLogFormat(modulename, o, infoformat, LogType.Info, args);
		}

		public void Warning(string modulename, object o, string warnformat, params object[] args)
		{
			InternalWriteLogFormat(modulename, o, warnformat, LogType.Warning, args);
		}

		public void Error(string modulename, object o, string errorformat, params object[] args)
		{
			InternalWriteLogFormat(modulename, o, errorformat, LogType.Error, args);
		}

		public void FatalError(string modulename, object o, string fatalformat, params object[] args)
		{
			InternalWriteLogFormat(modulename, o, fatalformat, LogType.FatalError, args);
		}

		public void Debug(string modulename, object o, string debugformat, params object[] args)
		{
			InternalWriteLogFormat(modulename, o, debugformat, LogType.Debug, args);
		}

		/// <summary>
		/// Checking first skips formatting for entries that would be dropped, and
		/// InternalWriteLogMessage checks again. Unlike the overloads above, these pass args to
		/// string.Format untouched, so disabled types are not filtered out of them.
		/// </summary>
		public void Info(string modulename, object o, Exception exception, string infoformat, params object[] args)
		{
			if (CheckLogEnabled(LogType.Info, modulename))
			{
				InternalWriteLogMessage(modulename, o, FormatOrDescribe(infoformat, args), exception, LogType.Info);
			}
		}

		public void Warning(string modulename, object o, Exception exception, string warnformat, params object[] args)
		{
			if (CheckLogEnabled(LogType.Warning, modulename))
			{
				InternalWriteLogMessage(modulename, o, FormatOrDescribe(warnformat, args), exception, LogType.Warning);
			}
		}

		public void Error(string modulename, object o, Exception exception, string errorformat, params object[] args)
		{
			if (CheckLogEnabled(LogType.Error,modulename))
			{
				InternalWriteLogMessage(modulename, o, FormatOrDescribe(errorformat, args), exception, LogType.Error);
			}
		}

		public void FatalError(string modulename, object o, Exception exception, string fatalformat, params object[] args)
		{
			if (CheckLogEnabled(LogType.FatalError, modulename))
			{
				InternalWriteLogMessage(modulename, o, FormatOrDescribe(fatalformat, args), exception, LogType.FatalError);
			}
		}

		public void Debug(string modulename, object o, Exception exception, string debugformat, params object[] args)
		{
			if (CheckLogEnabled(LogType.Debug, modulename))
			{
				InternalWriteLogMessage(modulename, o, FormatOrDescribe(debugformat, args), exception, LogType.Debug);
			}
		}

		/// <summary>
		/// Joins the ToString results of the arguments with commas.
		/// </summary>
		private static string GetParamsList(IList<object> args)
		{
			string[] ss = new string[args.Count];
			for (int i = 0; i < args.Count; i++)
			{
				ss[i] = args[i].ToString();
			}
			return string.Join(",", ss);
		}

		/// <summary>
		/// Returns the formatted text or, on FormatException, a fallback made of the marker, the
		/// raw format and the joined arguments.
		/// </summary>
		private static string FormatOrDescribe(string format, object[] args)
		{
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				// Example: format "{0} {1" with args 1 and 2 gives " Log Format Exception: {0}
				// {11,2", since nothing separates the format from the argument list.
				return LOG_FORMAT_EXCEPTION + format + GetParamsList(args);
			}
		}

		private bool CheckLogEnabled(LogType logType, string modulename)
		{
			// this comparison is not case insensitive
			return IsEnable(logType) && !_disabledModules.Contains(modulename);
		}

		/// <summary>
		/// Example: module "Net" becomes "&lt;mod:Net/:mod&gt;".
		/// </summary>
		private static string ExtLogInfo(string modulename)
		{
			return MODULE_TAG_BEGIN + modulename + MODULE_TAG_END;
		}

		/// <summary>
		/// Like the renderer in AdaptiveLogger, except that any element or object whose exact type
		/// is disabled is skipped, and a skipped single object gives an empty string. Example: with
		/// string disabled, new object[] { 5, "x" } and writeObjectInfo true gives "Int32=5 ".
		/// </summary>
		private object GetObjectInfo(object o, bool writeObjectInfo)
		{
			if (o == null)
			{
				return string.Empty;
			}

			object[] args = o as object[];
			if (args != null)
			{
				if(args.Length == 0)
				{
					return String.Empty;
				}
								
				StringBuilder sb = new StringBuilder();
				foreach (object arg in args)
				{
					if (arg != null && !_disabledTypes.Contains(arg.GetType()))
					{
						sb.Append(writeObjectInfo ? String.Format("{0}={1},", arg.GetType().Name, arg) : String.Format("{0},", arg));
					}
				}
				if (sb.Length > 0)
				{
					sb.Remove(sb.Length - 1, 1);
					sb.Append(" ");
				}
				return sb.ToString();
			}

			if (!_disabledTypes.Contains(o.GetType()))
			{
				if(writeObjectInfo)
				{
					return String.Format("{0}={1} ", o.GetType().Name, o);	
				}
				else
				{
					// Returning the object rather than its text lets a specifier such as {0:N2}
					// still apply to the original value when CheckType's result goes to
					// String.Format.
					return o;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Replaces each argument in place with its rendered form, so an array the caller passed
		/// directly is changed; a disabled-type argument becomes an empty string and an array
		/// argument becomes its comma-joined text.
		/// </summary>
		private object[] CheckType(params object[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = GetObjectInfo(args[i], false);
			}
			return args;
		}

		/// <summary>
		/// Example: module Net, object 42 and text "started" give "&lt;mod:Net/:mod&gt;Int32=42
		/// started"; a null object adds nothing.
		/// </summary>
		private string BuildLogMessage(string modulename, object o, string additionInfo)
		{
			return ExtLogInfo(modulename) + GetObjectInfo(o, true) + additionInfo;
		}

		private void InternalWriteLogFormat(string modulename, object o, string formatstring, LogType logtype, params object[] args)
		{
			// A null args array is logged at Info whatever logtype was requested, with the marker
			// in front of the raw format string, and it is still subject to the Info and module
			// checks.
			if (args == null)
			{
				InternalWriteLogMessage(modulename, o, LOG_NULL_PARAMETERS + formatstring, LogType.Info);
				return;
			}

			// Returning before CheckType means disabled entries cost no formatting work.
			if (!CheckLogEnabled(logtype, modulename))
			{
				return;
			}
			
			try
			{
				object[] param = CheckType(args);
				string message = String.Format(formatstring, param);
				InternalWriteLogMessage(modulename, o, message, logtype);
			}
			catch (FormatException)
			{
				// CheckType has already rewritten args in place, so the listed values are the
				// rendered ones, with disabled types appearing as empty entries.
				InternalWriteLogMessage(modulename, o, LOG_FORMAT_EXCEPTION + formatstring + GetParamsList(args), logtype);
			}
		}

		private void InternalWriteLogMessage(string modulename, string additionInfo, LogType logType)
		{
			InternalWriteLogMessage(modulename, null, additionInfo, logType);
		}

		/// <summary>
		/// This check decides in the end whether anything reaches log4net; every public path passes
		/// through here or through the exception overload below.
		/// </summary>
		private void InternalWriteLogMessage(string modulename, object o, string additionInfo, LogType logType)
		{
			if (!CheckLogEnabled(logType, modulename))
			{
				return;
			}
			
			string mess = BuildLogMessage(modulename, o, additionInfo);
			WriteLog(mess, logType);
		}

		private void InternalWriteLogMessage(string modulename, string additionInfo, Exception ex, LogType logType)
		{
			InternalWriteLogMessage(modulename, null, additionInfo, ex, logType);
		}

		/// <summary>
		/// Same gate as above, but the exception goes to log4net as a separate argument instead of
		/// being appended to the text.
		/// </summary>
		private void InternalWriteLogMessage(string modulename, object o, string additionInfo, Exception ex, LogType logType)
		{
			if (!CheckLogEnabled(logType, modulename))
			{
				return;
			}
			
			string mess = BuildLogMessage(modulename, o, additionInfo);
			WriteLogWithException(mess, ex, logType);
		}
	}
}
