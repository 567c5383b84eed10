/*
 * Adapts the CSD transport base class to the plug-in host. It copies data-link and COM-port
 * settings from PluginConfiguration into base-class properties. It loads device addressing, COM
 * port, phone number, serial filter and message texts from the framework's stored settings, and
 * writes the transport settings back on shutdown. Init must run before StartupComplete,
 * BeginShutdown or any logging override, because all of them use the framework reference and
 * loggers it assigns. The base class's logging hooks go to two framework logs: one named after
 * this class and one named DataLinkLayerCsd.
 */
using System;
using System.IO.Ports;
using System.Threading;

using Add.Utilities;
using Add.PlugIn;
using Add.Interfaces.Windows;
using SoldeMex.Iec6205646Transport;

namespace SoldeMex.Iec6205646TransportPlugin
{
    // COM - port
    [PlugIn("IEC 62056-46 CSD transport", "Test & Prezentation")]
    public class Iec6205646CsdTransportPlugin : Iec6205646TransportCsd, IPlugIn
    {
        /// <summary>
        /// Settings object read by ConfigComplete. Its values are copied into the base class, so a
        /// later change to it reaches the base only when ConfigComplete runs again.
        /// </summary>
        [Config]
        public PluginConfigCsd PluginConfiguration = new PluginConfigCsd();

        #region Private Fields
        /// <summary>
        /// General log. It is null until Init assigns it, so every Log* override and the
        /// StartupComplete and BeginShutdown messages depend on Init having run.
        /// </summary>
        private ILog _logger;
        /// <summary>
        /// Data-link log, written only by the DlLog* overrides.
        /// </summary>
        private ILog _dlLogger;

        /// <summary>
        /// Kept from Init so that BeginShutdown can write the same settings back.
        /// </summary>
        private IFrameWork _frameWork;
        #endregion

        #region IPlugIn Members
        /// <summary>
        /// Copies every PluginConfiguration value into the base-class properties and reports Ok in
        /// every case. Second-based values become TimeSpans through the days, hours, minutes,
        /// seconds constructor, so TimeoutWaitResponseSec 10 gives a 10-second TimeSpan. The
        /// COM-port timeouts further down are passed on as plain ints in their own units.
        /// </summary>
        public PluginResult ConfigComplete()
        {
            // DL config
            DlTxMaxInfoLength = PluginConfiguration.TxMaxInfoLength;
            DlRxMaxInfoLength = PluginConfiguration.RxMaxInfoLength;
            DlTxWindowSize = PluginConfiguration.TxWindowSize;
            DlRxWindowSize = PluginConfiguration.RxWindowSize;
            DlMaxNumberOfRetries = PluginConfiguration.MaxNumberOfRetries;
            DlTimeoutWaitResponse = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutWaitResponseSec);
            DlTimeoutInactivity = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutInactivitySec);
            DlTimeoutTransferInactivity = new TimeSpan(0, 0, 0, PluginConfiguration.TimeoutTransferInactivitySec);
            DlDataNotReadyPause = new TimeSpan(0, 0, 0, PluginConfiguration.DataNotReadyPauseSec);
            DlApplicationTimeout = new TimeSpan(0, 0, 0, PluginConfiguration.ApplicationTimeoutSec);

            // COM port
            ConnectTimeoutSc = PluginConfiguration.ConnectTimeoutSc;
            DisconnectTimeoutSc = PluginConfiguration.DisconnectTimeoutSc;
            ModemResponseWaitTimeoutMsc = PluginConfiguration.ModemResponseWaitTimeoutMsc;

            // Line settings are copied one to one. A ReadTimeout or WriteTimeout of -1 stays -1,
            // which PluginConfigCsd describes as infinite.
            BaudRate = PluginConfiguration.BaudRate;
            Parity = PluginConfiguration.Parity;
            DataBits = PluginConfiguration.DataBits;
            StopBits = PluginConfiguration.StopBits;
            ReadTimeout = PluginConfiguration.ReadTimeout;
            WriteTimeout = PluginConfiguration.WriteTimeout;
            RequestToSend = PluginConfiguration.RequestToSend;
            DataTerminalReady = PluginConfiguration.DataTerminalReady;

            // IEC21
            Iec21Wrapping = PluginConfiguration.Iec21Wrapping;

            return PluginResult.Ok;
        }

        /// <summary>
        /// Reads addressing, COM port, phone number and serial filter from the TransportConfig
        /// section, and localized texts from the Messages section. Each read passes the property's
        /// current value as the default. It returns Ok even when a setting failed.
        /// </summary>
        public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
        {
            // GetType().Name is the runtime type name, so a subclass would keep its settings under
            // its own name. BeginShutdown builds the same key.
            string className = GetType().Name;

            _frameWork = frameWork;
            _logger = _frameWork.GetLog(className);
            _dlLogger = _frameWork.GetLog("DataLinkLayerCsd");

            // One try block covers all stored settings. The first read or cast that throws skips
            // the rest of the block, so later properties keep their earlier values. Only a single
            // warning without details is logged.
            try
            {
                // The int from the store is narrowed by the byte cast, and no range check is made
                // here. The two ushort addresses below are narrowed the same way.
                TransportConfiguration.PhysicalDeviceAddressLength =
                    (byte)_frameWork.GetInt(className, "TransportConfig", "PhysicalDeviceAddressLength", TransportConfiguration.PhysicalDeviceAddressLength);
                TransportConfiguration.PhysicalDeviceAddress =
                    (ushort)_frameWork.GetInt(className, "TransportConfig", "PhysicalDeviceAddress", TransportConfiguration.PhysicalDeviceAddress);
                TransportConfiguration.LogicalDeviceAddress =
                    (ushort)_frameWork.GetInt(className, "TransportConfig", "LogicalDeviceAddress", TransportConfiguration.LogicalDeviceAddress);

                ComPort = _frameWork.GetInt(className, "TransportConfig", "ComPort", ComPort);
                PhoneNumber = _frameWork.GetString(className, "TransportConfig", "PhoneNumber", PhoneNumber);
                // A null filter is offered as 0 for the default, which matches the 0 that
                // BeginShutdown stores for null. The value read is passed through Opt(0u) before
                // it is assigned.
                TransportConfiguration.DeviceSerialFilter =
                    _frameWork.GetULong(className, "TransportConfig", "DeviceSerialFilter", TransportConfiguration.DeviceSerialFilter ?? 0u)
                    .Opt(0u);
            }
            catch (Exception)
            {
                _logger.WriteWarning(0, 0, "Invalid settings");
            }

            // These texts are read outside the try block, so they still load when a
            // TransportConfig setting failed. BeginShutdown does not write them back.
            MsgDlConnect = _frameWork.GetLngString(className, "Messages", "MsgDlConnect", MsgDlConnect);
            MsgDlDisconnect = _frameWork.GetLngString(className, "Messages", "MsgDlDisconnect", MsgDlDisconnect);
            MsgDlRelease = _frameWork.GetLngString(className, "Messages", "MsgDlRelease", MsgDlRelease);

            MsgIpConnection = _frameWork.GetLngString(className, "Messages", "MsgIpConnection", MsgIpConnection);

            return PluginResult.Ok;
        }

        /// <summary>
        /// Logs the start with the assembly version next to the fixed text. This relies on _logger
        /// from Init.
        /// </summary>
        public PluginResult StartupComplete()
        {
            Version version = GetType().Assembly.GetName().Version;
            _logger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, "Iec46Transport V7.0 ({0}) Started", version);

            return PluginResult.Ok;
        }

        /// <summary>
        /// Writes back the TransportConfig keys that Init reads, under the same class name, so the
        /// next Init starts from the values current at shutdown.
        /// </summary>
        public void BeginShutdown()
        {
            _logger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, "Shutdown");

            string className = GetType().Name;

            _frameWork.SetInt(className, "TransportConfig", "PhysicalDeviceAddressLength", TransportConfiguration.PhysicalDeviceAddressLength);
            _frameWork.SetInt(className, "TransportConfig", "PhysicalDeviceAddress", TransportConfiguration.PhysicalDeviceAddress);
            _frameWork.SetInt(className, "TransportConfig", "LogicalDeviceAddress", TransportConfiguration.LogicalDeviceAddress);

            _frameWork.SetInt(className, "TransportConfig", "ComPort", ComPort);
            _frameWork.SetString(className, "TransportConfig", "PhoneNumber", PhoneNumber);
            // A null filter is stored as 0.
            _frameWork.SetULong(className, "TransportConfig", "DeviceSerialFilter", TransportConfiguration.DeviceSerialFilter ?? 0u);

            _logger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, "Finished");
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Debug output from the base class goes to the framework's WriteTest level. Each override
        /// tags the entry with the managed id of the calling thread.
        /// </summary>
        protected override void LogDebug(string format, params object[] args)
        {
            _logger.WriteTest(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void LogInfo(string format, params object[] args)
        {
            _logger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void LogWarning(string format, params object[] args)
        {
            _logger.WriteWarning(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void LogError(string format, params object[] args)
        {
            _logger.WriteError(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void LogException(Exception ex, string format, params object[] args)
        {
            _logger.WriteException(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, ex, format, args);
        }

        /// <summary>
        /// These mirror the overrides above but write to the DataLinkLayerCsd log instead of the
        /// class log.
        /// </summary>
        protected override void DlLogDebug(string format, params object[] args)
        {
            _dlLogger.WriteTest(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogInfo(string format, params object[] args)
        {
            _dlLogger.WriteInfo(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogWarning(string format, params object[] args)
        {
            _dlLogger.WriteWarning(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogError(string format, params object[] args)
        {
            _dlLogger.WriteError(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, format, args);
        }

        protected override void DlLogException(Exception ex, string format, params object[] args)
        {
            _dlLogger.WriteException(0, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, ex, format, args);
        }
        #endregion
    }
}
