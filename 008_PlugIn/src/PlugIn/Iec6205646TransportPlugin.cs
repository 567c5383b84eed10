using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Add.Interfaces.Windows;
using SoldeMex.Iec6205646Transport;
using Add.PlugIn;
using Add.Utilities;

namespace SoldeMex.Iec6205646TransportPlugin
{
    /// <summary>
    /// Plugin wrapper for <see cref="SoldeMex.Iec6205646Transport.Iec6205646Transport"/>. 
    /// </summary>
    [PlugInAttribute("IEC 62056-46 transport", "Test & Prezentation")]
    public class Iec6205646TransportPlugin : SoldeMex.Iec6205646Transport.Iec6205646Transport, IPlugIn
    {
        /// <summary>
        /// Plugin configuration
        /// </summary>
        [ConfigAttribute]
        public PluginConfig PluginConfiguration = new PluginConfig();
        private ILog _logger;
        private ILog _dlLogger;

        private IFrameWork _frameWork;


        #region IPlugIn Members

        /// <summary>
        /// The Framework calls this method when all configuration variables are set by the configuration tool.
        /// </summary>
        public PluginResult ConfigComplete()
        {
            // apply configuration into properties
            DlTxMaxInfoLength = PluginConfiguration.TxMaxInfoLength;
            DlRxMaxInfoLength = PluginConfiguration.RxMaxInfoLength;
            DlTxWindowSize = PluginConfiguration.TxWindowSize;
            DlRxWindowSize = PluginConfiguration.RxWindowSize;
            DlMaxNumberOfRetries = PluginConfiguration.MaxNumberOfRetries;
            // The seconds argument may exceed 59, so 90 gives 00:01:30.
            DlTimeoutWaitResponse = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutWaitResponseSec);
            DlTimeoutInactivity = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutInactivitySec);
            DlTimeoutTransferInactivity = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutTransferInactivitySec);
            DlDataNotReadyPause = new TimeSpan(0, 0, 0, PluginConfiguration.DataNotReadyPauseSec);
            DlApplicationTimeout = new TimeSpan(0, 0, 0, PluginConfiguration.ApplicationTimeoutSec);
            DlTxMaxInfoLength = PluginConfiguration.TxMaxInfoLength;
            Baudrate = PluginConfiguration.Baudrate;
            Iec21Wrapping = PluginConfiguration.Iec21Wrapping;

            return PluginResult.OK;
        }

        /// <summary>
        /// The Framework calls this method all plug-in constructors are called. 
        /// </summary>
        /// <param name="frameWork">Provides access to the Framework. Only to framework interfaces may be used during this method call. </param>
        /// <param name="components">Provides references to the components this plug-in depends on. </param>
        public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
        {
            // The type name is the persistence section and log name, so renaming the class or
            // deriving from it leaves previously stored settings unread.
            string logName = GetType().Name;
            _frameWork = frameWork;
            _logger = _frameWork.GetLog(logName);
            // Data link layer messages go to their own log, and the Dl* overrides below write to
            // it.
            _dlLogger = _frameWork.GetLog("DataLinkLayer");


            #region Load persistent configuration

            // The first failure skips every setting after it. Values read before the failure keep
            // their loaded values, and the rest keep their defaults.
            try
            {
                // Load configuration from persistence
                TransportConfiguration.PhysicalDeviceAddressLength = (byte)_frameWork.GetInt(logName, "TransportConfig", "PhysicalDeviceAddressLength", 
                    TransportConfiguration.PhysicalDeviceAddressLength);
                // The casts keep only the low bits, so a stored 70000 becomes 4464 as a ushort.
                TransportConfiguration.PhysicalDeviceAddress = (ushort)_frameWork.GetInt(logName, "TransportConfig", "PhysicalDeviceAddress", TransportConfiguration.PhysicalDeviceAddress);
                TransportConfiguration.LogicalDeviceAddress = (ushort)_frameWork.GetInt(logName, "TransportConfig", "LogicalDeviceAddress", TransportConfiguration.LogicalDeviceAddress);

                this.Protection = (SoldeMex.Iec6205646Transport.TransportConfig.ProtectionMode)_frameWork.GetEnum(logName, "TransportConfig", "ProtectionMode", Protection);

                // A port that is already set is kept, and the stored setting is not read.
                if (ComPort == null)
                {
                    const string tag = "COMPort";
                    const string prefix = "USB Serial Port";
                    var port = _frameWork.GetString(logName, "TransportConfig", tag, null);
                    try
                    {
                        // A null value means the setting was never stored, so the port is searched
                        // by its friendly name prefix. An empty string means no port was chosen at
                        // shutdown and leaves ComPort null. A stored number whose COM name is not
                        // currently present, for example "5" with no COM5, is also searched by
                        // prefix.
                        if (port == null || (port != string.Empty && !SerialPort.GetPortNames().Contains("COM" + port)))
                        {
                            ComPort = SetupDiWraper.ComPortNumberFromFriendlyNamePrefix(prefix);
                        }
                        else
                        {
                            // The setting holds only the number, without the "COM" prefix.
                            // Non-numeric text throws FormatException, which the outer catch
                            // handles, so DeviceSerialFilter is then not loaded either.
                            ComPort = !string.IsNullOrEmpty(port) ? int.Parse(port) : (int?)null;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // If the port lookup throws InvalidOperationException, no port is selected
                        // and loading continues with the serial filter.
                        ComPort = null;
                    }
                }

                var deviceSerialFilter = TransportConfiguration.DeviceSerialFilter ?? 0;
                deviceSerialFilter = _frameWork.GetULong(logName, "TransportConfig", "DeviceSerialFilter", deviceSerialFilter);
                // Persistence cannot hold null, so 0 stands for "no filter" in both directions. A
                // stored 0 yields null here, and a null filter is saved as 0 at shutdown.
                TransportConfiguration.DeviceSerialFilter = (deviceSerialFilter == 0) ? (ulong?)null : deviceSerialFilter;
            }
            catch (Exception)
            {
                _logger.WriteWarning(0, 0, "Invalid settings");
            }

            #endregion

            // The current text is the default, so a message missing from the language resources
            // keeps the built-in wording.
            MsgDlConnect = _frameWork.GetLngString(logName, "Messages", "MsgDlConnect", MsgDlConnect);            
            MsgDlDisconnect = _frameWork.GetLngString(logName, "Messages", "MsgDlDisconnect", MsgDlDisconnect);
            MsgDlRelease = _frameWork.GetLngString(logName, "Messages", "MsgDlRelease", MsgDlRelease);
            MsgSetModeE = _frameWork.GetLngString(logName, "Messages", "MsgSetModeE", MsgSetModeE);
            MsgSetModeError = _frameWork.GetLngString(logName, "Messages", "MsgSetModeError", MsgSetModeError);
            MsgSetModeComplete = _frameWork.GetLngString(logName, "Messages", "MsgSetModeComplete", MsgSetModeComplete);
            MsgComPortConnection = _frameWork.GetLngString(logName, "Messages", "MsgComPortConnection", MsgComPortConnection);
            MsgSetMode = _frameWork.GetLngString(logName, "Messages", "MsgSetMode", MsgSetMode);
            MsgSetModeInvalidResponse = _frameWork.GetLngString(logName, "Messages", "MsgSetModeInvalidResponse", MsgSetModeInvalidResponse);
            MsgSetModeException = _frameWork.GetLngString(logName, "Messages", "MsgSetModeException", MsgSetModeException);
            MsgBaudrate = _frameWork.GetLngString(logName, "Messages", "MsgBaudrate", MsgBaudrate);
            return PluginResult.OK;
        }

        /// <summary>
        /// This method called by the framework when Init for all plugins is called and autorun automation's was executed.
        /// </summary>
        public PluginResult StartupComplete()
        {
            var version = GetType().Assembly.GetName().Version;
            // The managed thread id is passed as the second logging argument, as in all log calls
            // of this class, so entries can be grouped by thread.
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "Iec46Transport V7.0 ({0}) Started", version);
            return PluginResult.OK;
        }

        /// <summary>
        /// This method called by the framework when the framework is closing, i.E. the user closes the win32 application.
        /// </summary>
        public void BeginShutdown()
        {
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "Shutdown");

            #region Save presisted configuration

            // This must produce the same section name used in Init, or saved values are not found
            // on the next start.
            string logName = GetType().Name;
            _frameWork.SetInt(logName, "TransportConfig", "PhysicalDeviceAddressLength", TransportConfiguration.PhysicalDeviceAddressLength);
            _frameWork.SetInt(logName, "TransportConfig", "PhysicalDeviceAddress", TransportConfiguration.PhysicalDeviceAddress);
            _frameWork.SetInt(logName, "TransportConfig", "LogicalDeviceAddress", TransportConfiguration.LogicalDeviceAddress);
            _frameWork.SetEnum(logName, "TransportConfig", "ProtectionMode", this.Protection);
            // An empty string records "no port" explicitly, so the next Init does not search by
            // friendly name. Invariant culture keeps the digits readable by int.Parse.
            _frameWork.SetString(logName, "TransportConfig", "COMPort", ComPort.HasValue ? ComPort.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);

            // Null is stored as 0, which Init maps back to null.
            var deviceSerialFilter = TransportConfiguration.DeviceSerialFilter ?? 0;
            _frameWork.SetULong(logName, "TransportConfig", "DeviceSerialFilter", deviceSerialFilter);
            #endregion

            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, "Finished");
        }

        #endregion

        #region ILogContext Members

        /// <summary>
        ///  Method to log debug messages
        /// </summary>
        /// <param name="format">C-style format string. No trailing FormatCrlf characters will be added. </param>
        /// <param name="args">Parameters for <paramref name="format"/></param>
        protected override void LogDebug(string format, params object[] args)
        {
            _logger.WriteTest(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        /// <summary>
        /// Method to log information messages when the are required from customer. 
        /// </summary>
        /// <param name="format">C-style format string. No trailing FormatCrlf characters will be added. </param>
        /// <param name="args">Parameters for <paramref name="format"/></param>
        protected override void LogInfo(string format, params object[] args)
        {
            _logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }


        /// <summary>
        /// Method to log warning messages 
        /// </summary>
        /// <param name="format">C-style format string. No trailing FormatCrlf characters will be added. </param>
        /// <param name="args">Parameters for <paramref name="format"/></param>
        protected override void LogWarning(string format, params object[] args)
        {
            _logger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        /// <summary>
        ///  Method to log error messages
        /// </summary>
        /// <param name="format">C-style format string. No trailing FormatCrlf characters will be added. </param>
        /// <param name="args">Parameters for <paramref name="format"/></param>
        protected override void LogError(string format, params object[] args)
        {
            _logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        /// <summary>
        /// Method to log exceptions
        /// </summary>
        /// <param name="format">C-style format string. No trailing FormatCrlf characters will be added. </param>
        /// <param name="args">Parameters for <paramref name="format"/></param>
        /// <param name="ex"><see cref="System.Exception" /> to log <paramref name="ex"/></param>
        protected override void LogException(Exception ex, string format, params object[] args)
        {
            _logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, ex, format, args);
        }

        protected override void DlLogDebug(string format, params object[] args)
        {
            _dlLogger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogInfo(string format, params object[] args)
        {
            _dlLogger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogWarning(string format, params object[] args)
        {
            _dlLogger.WriteWarning(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogError(string format, params object[] args)
        {
            _dlLogger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogException(Exception ex, string format, params object[] args)
        {
            _dlLogger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, ex, format, args);
        }
        #endregion

    }


}
