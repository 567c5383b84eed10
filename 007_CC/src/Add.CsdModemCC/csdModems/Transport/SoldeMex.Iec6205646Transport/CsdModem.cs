/*
 * Connects the CsdModemBase modem driver to an Iec6205646TransportBase. The constructor stores the
 * transport and builds the serial port name. The properties read and write serial and timeout
 * settings held in fields of the base class. The overridden hooks pass received bytes and every
 * log message on to the transport, so the modem has no output path of its own.
 */
using System.IO.Ports;
using Add.CsdModem;

namespace SoldeMex.Iec6205646Transport
{
    class CsdModem : CsdModemBase
    {
        /// <summary>
        /// Receives every byte block and log call from this modem, and is set once in the
        /// constructor.
        /// </summary>
        private readonly Iec6205646TransportBase _transport;

        public CsdModem(int comPort, Iec6205646TransportBase transport)
        {
            _transport = transport;
            // The port number becomes a port name, for example 3 gives "COM3".
            _portName = "COM" + comPort;
        }

        public int ConnectTimeoutSc
        {
            get { return _connectTimeoutSc; }
            set { _connectTimeoutSc = value; }
        }

        public int DisconnectTimeoutSc
        {
            get { return _disconnectTimeoutSc; }
            set { _disconnectTimeoutSc = value; }
        }

        public int ModemResponseWaitTimeoutMsc
        {
            get { return _modemResponseWaitTimeoutMsc; }
            set { _modemResponseWaitTimeoutMsc = value; }
        }

        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        public StopBits StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        public int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        public bool RequestToSend
        {
            get { return _requestToSend; }
            set { _requestToSend = value; }
        }

        public int DataTerminalReady
        {
            get { return _dataTerminalReady; }
            set { _dataTerminalReady = value; }
        }

        /// <summary>
        /// Bytes read from the modem enter the transport as physical-layer data, which the
        /// transport can then pass up the stack.
        /// </summary>
        protected override void DataReceived(byte[] data)
        {
            _transport.PhDataIndication(data);
        }

        protected override void LogInfo(string infoformat, params object[] args)
        {
            _transport.LogInfo(infoformat, args);
        }

        protected override void LogWarning(string warnformat, params object[] args)
        {
            _transport.LogWarning(warnformat, args);
        }

        protected override void LogError(string errorformat, params object[] args)
        {
            _transport.LogError(errorformat, args);
        }

        /// <summary>
        /// Fatal messages are written at the transport's error level, so in the transport's log
        /// they look the same as LogError output.
        /// </summary>
        protected override void LogFatalError(string fatalformat, params object[] args)
        {
            _transport.LogError(fatalformat, args);
        }

        protected override void LogDebug(string messageFormat, params object[] args)
        {
            _transport.LogDebug(messageFormat, args);
        }
    }
}
