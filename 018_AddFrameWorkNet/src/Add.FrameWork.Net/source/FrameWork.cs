/*
 * Adapts the ILog interface onto an ILogger by forwarding every call with the stored file name as
 * the source and null as the second argument. Write chooses the ILogger level from the message
 * type, while each format-style method maps to one fixed level. Verbosity and process-id arguments
 * are ignored, and the Verbosity property always reads 0 and discards assignments.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Xml.XPath;

using DorlaNex;
using DorlaNex.Interfaces;
using Add.Interfaces.Windows;

using Add.FrameWork;


namespace Add.FrameWork {
    /// <summary>
    /// Simple ILog interface implementation delegating real logging code to <see cref="ILogger"/> instance.
    /// </summary>
    internal class OldLogger : ILog {

        private readonly ILogger _logger;

        public string FileName { get; }
        public int Verbosity { get => 0; set { } }

        public OldLogger(string fileName, ILogger logger) {
            // Both arguments are required and a null throws here, so the forwarding methods never
            // see a null name or logger.
            FileName = fileName ?? throw new ArgumentNullException("fileName");
            _logger = logger ?? throw new ArgumentNullException("logger");
        }

        /// <summary>
        /// Release, Info and Important all become Info, and any unlisted type also falls back to
        /// Info, so no message is dropped; the message is forwarded as its ToString text.
        /// </summary>
        public void Write(int verbosity, Log.Message msg) {
            switch (msg.Type) {
                case Log.MessageType.Debug:
                    _logger.Debug(FileName, null, msg.ToString());
                    break;
                case Log.MessageType.Release:
                case Log.MessageType.Info:
                case Log.MessageType.Important:
                    _logger.Info(FileName, null, msg.ToString());
                    break;
                case Log.MessageType.Warning:
                    _logger.Warning(FileName, null, msg.ToString());
                    break;
                case Log.MessageType.Error:
                    _logger.Error(FileName, null, msg.ToString());
                    break;
                default:
                    _logger.Info(FileName, null, msg.ToString());
                    break;
            }
        }

        public void WriteError(
            int verbosity, ulong procId, string format, params object[] args) {

            _logger.Error(FileName, null, format, args);
        }

        /// <summary>
        /// Unlike WriteError, this passes the exception as its own argument alongside the format
        /// and args.
        /// </summary>
        public void WriteException(
            int verbosity, ulong procId, Exception ex, string format, params object[] args) {

            _logger.Error(FileName, null, ex, format, args);
        }

        public void WriteInfo(
            int verbosity, ulong procId, string format, params object[] args) {

            _logger.Info(FileName, null, format, args);
        }

        /// <summary>
        /// Test output goes to the Debug level.
        /// </summary>
        public void WriteTest(
            int verbosity, ulong procId, string format, params object[] args) {

            _logger.Debug(FileName, null, format, args);
        }

        public void WriteWarning(
            int verbosity, ulong procId, string format, params object[] args) {

            _logger.Warning(FileName, null, format, args);
        }

    }

}
