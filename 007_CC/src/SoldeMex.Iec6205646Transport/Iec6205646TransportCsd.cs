/*
 * Transport that reaches the meter through a circuit-switched data modem. The base configuration
 * (TransportConfigCsd) supplies the port and phone number, while the modem and serial line
 * settings are properties of this class. Those settings are copied into a new CsdModem on each
 * PhConnect. PhConnect blocks until the modem reports success or failure. PhDataRequest forwards
 * bytes to the modem, and PhDisconnect hangs up and disposes it.
 */
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Add.CsdModem;
using Add.Interfaces;

namespace SoldeMex.Iec6205646Transport
{
    public class Iec6205646TransportCsd : Iec6205646TransportBase
    {
        public Iec6205646TransportCsd()
            : base(new TransportConfigCsd())
        {
        }

        protected int ComPort
        {
            get
            { return ((TransportConfigCsd) TransportConfiguration).ComPort; }
            set
            { ((TransportConfigCsd) TransportConfiguration).ComPort = value; }
        }

        protected string PhoneNumber
        {
            get
            { return ((TransportConfigCsd) TransportConfiguration).PhoneNumber; }
            set
            { ((TransportConfigCsd) TransportConfiguration).PhoneNumber = value; }
        }

        /// <summary>
        /// This value and the settings below are copied into the modem only in PhConnect, so
        /// changes take effect on the next connect.
        /// </summary>
        private int _connectTimeoutSc = 50;
        public int ConnectTimeoutSc
        {
            get { return _connectTimeoutSc; }
            set { _connectTimeoutSc = value; }
        }

        private int _disconnectTimeoutSc = 20;
        public int DisconnectTimeoutSc
        {
            get { return _disconnectTimeoutSc; }
            set { _disconnectTimeoutSc = value; }
        }

        private int _modemResponseWaitTimeoutMsc = 5000;
        public int ModemResponseWaitTimeoutMsc
        {
            get { return _modemResponseWaitTimeoutMsc; }
            set { _modemResponseWaitTimeoutMsc = value; }
        }
        
        private int _baudRate = 9600;
        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        private Parity _parity;
        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        private int _dataBits = 8;
        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        private StopBits _stopBits = StopBits.One;

        public StopBits StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        private int _readTimeout = -1;

        public int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        private int _writeTimeout = -1;

        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        private bool _requestToSend = true;

        public bool RequestToSend
        {
            get { return _requestToSend; }
            set { _requestToSend = value; }
        }

        private int _dataTerminalReady = -1;

        public int DataTerminalReady
        {
            get { return _dataTerminalReady; }
            set { _dataTerminalReady = value; }
        }

        private CsdModem _modem;

        public override string Name
        {
            get { return "IEC 62056-46 CSD"; }
        }

        protected string MsgIpConnection = " Connecting through CSD";

        protected override bool PhConnect()
        {
            // Any modem left from an earlier connect is hung up and disposed before the new one is
            // built.
            PhDisconnect();
            _modem = new CsdModem(ComPort, this)
                         {
                             ConnectTimeoutSc = ConnectTimeoutSc,
                             DisconnectTimeoutSc = DisconnectTimeoutSc,
                             ModemResponseWaitTimeoutMsc = ModemResponseWaitTimeoutMsc,
                             BaudRate = BaudRate,
                             Parity = Parity,
                             DataBits = DataBits,
                             StopBits = StopBits,
                             ReadTimeout = ReadTimeout,
                             WriteTimeout = WriteTimeout,
                             RequestToSend = RequestToSend,
                             DataTerminalReady = DataTerminalReady
                         };
            // Both locals are captured by the callbacks: the outcome is written before the event
            // is set, so the waiting thread reads the final value.
            bool result = false;
            AutoResetEvent wait = new AutoResetEvent(false);
            try
            {
                _modem.Connect(
                    PhoneNumber,
                    () =>
                    {
                        result = true;
                        wait.Set();
                    },
                    () =>
                    {
                        result = false;
                        wait.Set();
                    });
                // The wait has no timeout, so it returns only after one of the two callbacks has
                // run.
                wait.WaitOne();
                return result;
            }
            catch (CsdModemException e)
            {
                // Only CsdModemException is turned into false; other exceptions propagate.
                LogException(e, "PhConnect failed");
                return false;
            }
        }

        protected override bool PrepareConnect()
        {
            return true;
        }

        protected override void PhDataRequest(System.Collections.Generic.IList<byte> data)
        {
            // Without a modem, the data is discarded.
            if (_modem != null)
            {
                try
                {
                    _modem.Send(data.ToArray());
                }
                catch (CsdModemException e)
                {
                    // Send errors are only logged, so the caller gets no failure signal.
                    LogException(e, "Send failed");
                }
            }
        }

        protected override void PhDisconnect()
        {
            if (_modem != null)
            {
                try
                {
                    _modem.Disconnect();
                }
                catch (CsdModemException e)
                {
                    LogException(e, "PhDisconnect failed");
                }
                // Dispose runs even when Disconnect failed, and clearing the field makes a
                // repeated PhDisconnect do nothing.
                _modem.Dispose();
                _modem = null;
            }
        }
    }
}
