/*
 * Adapts the ILogger level methods (Info, Warning, Error, FatalError, Debug) onto an ILog, passing
 * 0 and the calling thread's managed id with every write. Each message is an optional
 * type-and-value prefix for the context object followed by the caller's text. Fatal messages use
 * the same error or exception writes as Error and are marked only by a leading FATAL. Exceptions
 * go to WriteException as a separate argument for Error and FatalError, and are appended as a
 * third formatted value for the other levels. Overloads that take a format and args build the
 * caller's text first.
 */
using System;
using System.Threading;
using DorlaNex.Interfaces;
using Add.Interfaces.Windows;

namespace Add.LoggerWrapper
{
    public class DcLogger : ILogger
    {
        private readonly ILog _logger;
        private readonly string _moduleName = string.Empty;

        public DcLogger(ILog log, string moduleName)
        {
            if (!String.IsNullOrEmpty(moduleName))
                _moduleName = moduleName;
            _logger = log;
        }
        /// <summary>
        /// Builds the prefix from the runtime type's short name and its ToString value, with a
        /// trailing space to separate it from the text; for example the int 42 gives "Int32=42 ",
        /// and null gives an empty string so no prefix appears.
        /// </summary>
        private static string ObjectToString(object o)
        {
            return o == null ? string.Empty : string.Format("{0}={1} ", o.GetType().Name, o);
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers have to use the level methods instead.
        /// </summary>
        public void Write(string modulename, ExecuteFunction fn, string info, LogType successType, LogType failType, bool raiseException)
        {
            throw new NotSupportedException();
        }

        public void Info(string modulename, object o, string info)
        {
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), info);
        }

        public void Warning(string modulename, object o, string warn)
        {
            _logger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), warn);
        }

        public void Error(string modulename, object o, string error)
        {
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), error);
        }

        public void FatalError(string modulename, object o, string fatal)
        {
            // Shares WriteError with Error; only the FATAL prefix in the format tells the two
            // apart in the output.
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, "FATAL {0}{1}", ObjectToString(o), fatal);
        }

        public void Debug(string modulename, object o, string message)
        {
            _logger.WriteTest(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), message);
        }

        public void Info(string modulename, object o, string info, Exception ex)
        {
            // The exception is rendered by the outer format as its {2} value, after a space
            // following the text.
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), info, ex);
        }

        public void Warning(string modulename, object o, string warn, Exception ex)
        {
            _logger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), warn, ex);
        }

        public void Error(string modulename, object o, string error, Exception ex)
        {
            // Unlike Info and Warning, the exception goes to WriteException as its own argument
            // rather than being folded into the message text.
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, ex, "{0}{1}", ObjectToString(o), error);
        }

        public void FatalError(string modulename, object o, string fatal, Exception ex)
        {
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, ex, "FATAL {0}{1}", ObjectToString(o), fatal);
        }

        public void Debug(string modulename, object o, string message, Exception ex)
        {
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), message, ex);
        }

        public void Info(string modulename, object o, string infoformat, params object[] args)
        {
            // Formatting here first means braces in the finished text reach the outer call only as
            // argument {1} and are not read again as placeholders; a null format, or too few args
            // for its placeholders, makes string.Format throw before anything is written.
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), string.Format(infoformat, args));
        }

        public void Warning(string modulename, object o, string warnformat, params object[] args)
        {
            _logger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), string.Format(warnformat, args));
        }

        public void Error(string modulename, object o, string errorformat, params object[] args)
        {
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), string.Format(errorformat, args));
        }

        public void FatalError(string modulename, object o, string fatalformat, params object[] args)
        {
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, "FATAL {0}{1}", ObjectToString(o), string.Format(fatalformat, args));
        }

        public void Debug(string modulename, object o, string messageFormat, params object[] args)
        {
            _logger.WriteTest(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1}", ObjectToString(o), string.Format(messageFormat, args));
        }

        public void Info(string modulename, object o, Exception exception, string infoformat, params object[] args)
        {
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), string.Format(infoformat, args), exception);
        }

        public void Warning(string modulename, object o, Exception exception, string warnformat, params object[] args)
        {
            _logger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), string.Format(warnformat, args), exception);
        }

        public void Error(string modulename, object o, Exception exception, string errorformat, params object[] args)
        {
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, exception, "{0}{1}", ObjectToString(o), string.Format(errorformat, args));
        }

        public void FatalError(string modulename, object o, Exception exception, string fatalformat, params object[] args)
        {
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, exception, "FATAL {0}{1}", ObjectToString(o), string.Format(fatalformat, args));
        }

        public void Debug(string modulename, object o, Exception exception, string messageFormat, params object[] args)
        {
            _logger.WriteTest(0, (ulong)Thread.CurrentThread.ManagedThreadId, "{0}{1} {2}", ObjectToString(o), string.Format(messageFormat, args), exception);
        }

        public bool IsEnable(LogType type)
        {
            // Reports every level as enabled, so a caller that checks before logging always goes
            // ahead.
            return true;
        }
    }

}
