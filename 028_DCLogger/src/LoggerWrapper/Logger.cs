/*
 * Forwards info, error and exception messages to an ILog, tagging each with the current managed
 * thread id. The optional module name is put in front of the format string. Calls do nothing when
 * no ILog was supplied.
 */
using System.Threading;
using Add.Interfaces;
using Add.Interfaces.Windows;

namespace Add.LoggerWrapper
{
    public class Logger : ILogger
    {
        private readonly ILog _logger;
        private readonly string _moduleName = string.Empty;

        public Logger(ILog log)
            : this(log, null)
        {
        }

        public Logger(ILog log, string moduleName)
        {
            if (!string.IsNullOrEmpty(moduleName))
                _moduleName = moduleName;
            _logger = log;
        }

        public void WriteInfo(string format, params object[] args)
        {
            // A null log turns every write into a no-op rather than an exception.
            if (_logger == null) return;
            // The module name is joined with no separator, so "Net" and "up {0}" give the format
            // "Netup {0}".
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, _moduleName + format, args);
        }

        public void WriteError(string format, params object[] args)
        {
            if (_logger == null) return;
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, _moduleName + format, args);
        }

        public void WriteException(System.Exception exc, string format, params object[] args)
        {
            if (_logger == null) return;
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, exc, _moduleName + format, args);
        }
    }
}
