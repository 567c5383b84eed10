/*
 * Defines the settings objects behind the transport plug-ins. PluginConfigBase holds the data-link
 * sizes, retries, timeouts and the IEC 62056-21 wrapping mode used by both plug-ins.
 * PluginConfigCsd adds serial-line and modem timing, PluginConfigTcp adds nothing, and
 * PluginConfig adds a Baudrate enum. Category and Description attributes group and label each
 * property. Only the info-field lengths and window sizes are range-limited, and only inside their
 * setters; every other value is accepted as given and copied on by the plug-ins' ConfigComplete.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using Add.InterfacesEx;
using Add.Iec62056_21.DirectLocalDataExchange;
using SoldeMex.Iec6205646Transport;

namespace SoldeMex.Iec6205646TransportPlugin
{
    /// <summary>
    /// Adds a single Baudrate enum setting on top of the base data-link settings.
    /// </summary>
    [Serializable]
    public class PluginConfig : PluginConfigBase
    {
        #region variables
        /// <summary>
        /// Defaults to Baudrate.Baudrate9600.
        /// </summary>
        private Baudrate _baudrate = Baudrate.Baudrate9600;
        #endregion Variables

        #region Properties
        //********************************************************************************
        [Category("COM-port properties")]
        [Description("Baudrate")]
        //********************************************************************************
        public Baudrate Baudrate
        {
            get { return _baudrate; }
            set { _baudrate = value; }
        }
        #endregion
    }

    /// <summary>
    /// Serial-line and modem settings for the CSD plug-in. ConnectTimeoutSc and DisconnectTimeoutSc
    /// are seconds and ModemResponseWaitTimeoutMsc is milliseconds; the plug-in passes all three on
    /// as ints without conversion.
    /// </summary>
    [Serializable]
    public class PluginConfigCsd : PluginConfigBase
    {
        #region Properties
        [Category("COM-port properties")]
        [Description("Connect time-out (seconds)")]
        public int ConnectTimeoutSc
        {
            get { return _connectTimeoutSc; }
            set { _connectTimeoutSc = value; }
        }

        [Category("COM-port properties")]
        [Description("Disconnect time-out (seconds)")]
        public int DisconnectTimeoutSc
        {
            get { return _disconnectTimeoutSc; }
            set { _disconnectTimeoutSc = value; }
        }

        [Category("COM-port properties")]
        [Description("Wait response time-out (milliseconds)")]
        public int ModemResponseWaitTimeoutMsc
        {
            get { return _modemResponseWaitTimeoutMsc; }
            set { _modemResponseWaitTimeoutMsc = value; }
        }

        /// <summary>
        /// Plain int rather than the Baudrate enum used by PluginConfig, so any number is accepted.
        /// The default is 9600.
        /// </summary>
        [Category("COM-port properties")]
        [Description("Baud rate")]
        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        /// <summary>
        /// _parity has no initializer, so it starts at Parity.None, the zero member of
        /// System.IO.Ports.Parity.
        /// </summary>
        [Category("COM-port properties")]
        [Description("Parity")]
        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        [Category("COM-port properties")]
        [Description("Data bits")]
        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        [Category("COM-port properties")]
        [Description("Stop bits")]
        public StopBits StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        /// <summary>
        /// Defaults to -1, as does WriteTimeout.
        /// </summary>
        [Category("COM-port properties")]
        [Description("Read time-out (milliseconds). -1 - infinite")]
        public int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        [Category("COM-port properties")]
        [Description("Write time-out (milliseconds). -1 - infinite")]
        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        [Category("COM-port properties")]
        [Description("Request to Send (RTS) signal is enabled")]
        public bool RequestToSend
        {
            get { return _requestToSend; }
            set { _requestToSend = value; }
        }

        /// <summary>
        /// Kept as an int with a default of -1, unlike RequestToSend, which is a bool.
        /// </summary>
        [Category("COM-port properties")]
        [Description("DTR modem command")]
        public int DataTerminalReady
        {
            get { return _dataTerminalReady; }
            set { _dataTerminalReady = value; }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Defaults are 50 s to connect, 20 s to disconnect and 5000 ms for a modem response. The
        /// line defaults are 9600 baud, 8 data bits, one stop bit and RTS on.
        /// </summary>
        private int _connectTimeoutSc = 50;
        private int _disconnectTimeoutSc = 20;
        private int _modemResponseWaitTimeoutMsc = 5000;

        private int _baudRate = 9600;
        private int _dataBits = 8;
        private StopBits _stopBits = StopBits.One;
        private int _readTimeout = -1;
        private int _writeTimeout = -1;
        private bool _requestToSend = true;
        private int _dataTerminalReady = -1;
        private Parity _parity;
        #endregion
    }

    /// <summary>
    /// Adds no members; the TCP plug-in works with the base settings only.
    /// </summary>
    [Serializable]
    public class PluginConfigTcp : PluginConfigBase
    {
    }

    /// <summary>
    /// Settings shared by every transport. The range checks live only in the setters, so each
    /// assignment through a property is clamped, while the field initializers below set the
    /// defaults directly.
    /// </summary>
    [Serializable]
    public abstract class PluginConfigBase
    {
        #region Properties

        [Category("DL RX/TX properties")]
        [Description("Max info-field length transmit")]
        public ushort TxMaxInfoLength
        {
            get => _dlTxMaxInfoLength;
            // Silently clamps to 32..2030: 10 is stored as 32, 4000 as 2030, and 128 is kept.
            // Reading the property back can therefore give a different value than the one set.
            set
            {
                if (value < 32) value = 32;
                if (value > 2030) value = 2030;
                _dlTxMaxInfoLength = value;
            }
        }

        [Category("DL RX/TX properties")]
        [Description("Max info-field length receive")]
        public ushort RxMaxInfoLength
        {
            get => _dlRxMaxInfoLength;
            // Same 32..2030 clamp as the transmit length, applied on its own.
            set
            {
                if (value < 32) value = 32;
                if (value > 2030) value = 2030;
                _dlRxMaxInfoLength = value;
            }
        }

        [Category("DL RX/TX properties")]
        [Description("Window size transmit")]
        public uint TxWindowSize
        {
            get => _dlTxWindowSize;
            // Clamps to 1..7. Since the type is uint, only 0 falls below 1 and becomes 1, while 8
            // or more becomes 7.
            set
            {
                if (value < 1) value = 1;
                if (value > 7) value = 7;
                _dlTxWindowSize = value;
            }
        }

        [Category("DL RX/TX properties")]
        [Description("Window size receive")]
        public uint RxWindowSize
        {
            get => _dlRxWindowSize;
            // Same 1..7 clamp as the transmit window.
            set
            {
                if (value < 1) value = 1;
                if (value > 7) value = 7;
                _dlRxWindowSize = value;
            }
        }

        [Category("DL properties")]
        [Description("Maximum number of retries")]
        public uint MaxNumberOfRetries
        {
            get => _dlMaxNumberOfRetries;
            // No limit is applied; 0 is accepted as is.
            set => _dlMaxNumberOfRetries = value;
        }

        [Category("DL timeouts")]
        [Description("Response time-out (seconds)")]
        public int TimeoutWaitResponseSec
        {
            get => _dlTimeoutWaitResponseSec;
            set => _dlTimeoutWaitResponseSec = value;
        }

        /// <summary>
        /// With the defaults, the recommendation works out to 30 + 3 * 10 = 60 seconds plus a
        /// margin. The default of 65 follows it.
        /// </summary>
        [Category("DL timeouts")]
        [Description("Disconnect on device silence (seconds). Recommanded TimeoutTransferInactivitySec + MaxNumberOfRetries * TimeoutWaitResponseSec + small")]
        public int TimeoutInactivitySec
        {
            get => _dlTimeoutInactivitySec;
            set => _dlTimeoutInactivitySec = value;
        }

        [Category("DL timeouts")]
        [Description("Keep connection (ping) time (seconds)")]
        public int TimeoutTransferInactivitySec
        {
            get => _dlTimeoutTransferInactivitySec;
            set => _dlTimeoutTransferInactivitySec = value;
        }

        [Category("DL timeouts")]
        [Description("Pause on DataNotReady (seconds)")]
        public int DataNotReadyPauseSec
        {
            get => _dlDataNotReadyPauseSec;
            set => _dlDataNotReadyPauseSec = value;
        }

        [Category("DL timeouts")]
        [Description("Application time-out (seconds)")]
        public int ApplicationTimeoutSec
        {
            get => _dlApplicationTimeoutSec;
            set => _dlApplicationTimeoutSec = value;
        }

        /// <summary>
        /// _iec21WrappingMode has no initializer, so it starts at the enum's zero value.
        /// </summary>
        [Category("Config")]
        public Iec21WrappingMode Iec21Wrapping
        {
            get => _iec21WrappingMode;
            set => _iec21WrappingMode = value;
        }
        #endregion

        #region Variables
        /// <summary>
        /// These defaults bypass the setters, but 128 and 1 already lie inside the clamped ranges.
        /// </summary>
        private ushort _dlTxMaxInfoLength = 128;
        private ushort _dlRxMaxInfoLength = 128;
        private uint _dlTxWindowSize = 1;
        private uint _dlRxWindowSize = 1;
        private uint _dlMaxNumberOfRetries = 3;

        private int _dlTimeoutWaitResponseSec = 10;
        private int _dlTimeoutInactivitySec = 65;
        private int _dlTimeoutTransferInactivitySec = 30;
        private int _dlDataNotReadyPauseSec = 5;
        private int _dlApplicationTimeoutSec = 60;
        private Iec21WrappingMode _iec21WrappingMode;
        #endregion
    }
}
