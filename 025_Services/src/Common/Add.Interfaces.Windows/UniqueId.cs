/*
 * Generates process-local 64-bit ids and wraps an ILog so callers can log with or without a
 * process id. UniqueId seeds its low 24 bits once from the clock and then raises only the upper
 * bits, and LoggerHelper hands those ids out through GetUniqueId. Logging overloads without a
 * device id forward straight to ILog; overloads with one build a Log.Message holding the device id
 * and the formatted text, pass it to ILog.Write and dispose it afterwards.
 */
using System;

namespace Add.Interfaces.Windows
{
    public class UniqueId
    {
        readonly object o = new object();
        ulong _num;

        public UniqueId()
        {
            DateTime dtm2000 = new DateTime(2000, 1, 1);
            // File times count 100 ns ticks, so dividing by 10,000,000 gives whole seconds since
            // 2000-01-01.
            _num = (ulong)((DateTime.Now.ToFileTimeUtc() - dtm2000.ToFileTimeUtc()) / 10000000);
            // Keeps the seconds modulo 2^24 (0 to 16,777,215) as a fixed seed; for example
            // 0x12345678 seconds becomes 0x345678.
            _num &= 0x00FFFFFF;
        }

        public ulong Get()
        {
            lock (o)
            {
                // Adds 2^24 under the lock, so the low 24 seed bits never change and the upper 40
                // bits count calls: with seed 0x345678 the first call returns 0x1345678, the
                // second 0x2345678.
                return _num += 0x1000000;
            }
        }
    }

    public class LoggerHelper
    {
        private readonly UniqueId _unique = new UniqueId();
        private readonly ILog _logger;

        public LoggerHelper(ILog logger)
        {
            _logger = logger;
        }

        public ulong GetUniqueId()
        {
            return _unique.Get();
        }

        public void WriteInfo(string format, params object[] args)
        {
            // With no process id given, the calling thread's managed id is used as the process id.
            _logger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        public void WriteInfo(ulong procId, string format, params object[] args)
        {
            _logger.WriteInfo(0, procId, format, args);
        }

        /// <summary>
        /// An int first argument binds to this device-id overload and a ulong to the process-id
        /// one, so WriteInfo(5, ...) logs device 5 under the current thread id.
        /// </summary>
        public void WriteInfo(int deviceId, string format, params object[] args)
        {
            WriteInfo(
                (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 
                deviceId, 
                format, 
                args);
        }

        public void WriteInfo(ulong procId, int deviceId, string format, params object[] args)
        {
            // The message gets two attachments, the device id first and the formatted text second;
            // the using block frees its unmanaged memory once ILog.Write returns.
            using (Log.Message m = new Log.Message(procId, Log.MessageType.Info))
            {
                m.AddDeviceId(deviceId);
                m.AddComment(string.Format(format, args));
                _logger.Write(0, m);
            }
        }

        public void WriteError(string format, params object[] args)
        {
            _logger.WriteError(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        public void WriteError(ulong procId, string format, params object[] args)
        {
            _logger.WriteError(0, procId, format, args);
        }

        public void WriteError(int deviceId, string format, params object[] args)
        {
            WriteError(
                (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId,
                deviceId,
                format,
                args);
        }

        public void WriteError(ulong procId, int deviceId, string format, params object[] args)
        {
            using (Log.Message m = new Log.Message(procId, Log.MessageType.Error))
            {
                m.AddDeviceId(deviceId);
                m.AddComment(string.Format(format, args));
                _logger.Write(0, m);
            }
        }

        public void WriteException(ulong procId, Exception exception, string format, params object[] args)
        {
            _logger.WriteException(0, procId, exception, format, args);
        }

        public void WriteException(Exception exception, string format, params object[] args)
        {
            _logger.WriteException(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, exception, format, args);
        }

        public void WriteException(int deviceId, Exception exception, string format, params object[] args)
        {
            WriteException(
                (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId,
                deviceId,
                exception,
                format,
                args);
        }

        public void WriteException(ulong procId, int deviceId, Exception exception, string format, params object[] args)
        {
            using (Log.Message m = new Log.Message(procId, Log.MessageType.Error))
            {
                m.AddDeviceId(deviceId);
                m.AddComment(string.Format(format, args));
                // Unlike ILog.WriteException, the whole exception text, inner exceptions included,
                // goes into one comment attachment, where AddComment rewrites backslashes and
                // angle brackets.
                m.AddComment(exception.ToString());
                _logger.Write(0, m);
            }
        }

        public void WriteWarning(string format, params object[] args)
        {
            _logger.WriteWarning(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        public void WriteWarning(ulong procId, string format, params object[] args)
        {
            _logger.WriteWarning(0, procId, format, args);
        }

        public void WriteWarning(int deviceId, string format, params object[] args)
        {
            WriteWarning(
                (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId,
                deviceId,
                format,
                args);
        }

        public void WriteWarning(ulong procId, int deviceId, string format, params object[] args)
        {
            using (Log.Message m = new Log.Message(procId, Log.MessageType.Warning))
            {
                m.AddDeviceId(deviceId);
                m.AddComment(string.Format(format, args));
                _logger.Write(0, m);
            }
        }
    }
}
