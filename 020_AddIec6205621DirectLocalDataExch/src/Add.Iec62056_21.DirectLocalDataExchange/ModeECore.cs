/*
 * Runs the mode E opening handshake over a serial port and then leaves the port set up for the
 * data link layer. PhConnect starts at 300 baud with 7 data bits and even parity, sends the
 * request and reads the identification. It then takes the lower of the caller's rate and the
 * device's offer, sends the ACK, and switches to that rate. It checks the device's acknowledgement
 * before moving to 8 data bits without parity. The chosen rate lives in _zBaudrate, which
 * SetDlLayerPortOptions and the Baudrate property both read, so they report the negotiated value
 * only after PhConnect has run.
 */
using System;
using System.IO.Ports;
using System.Text;
using Add.Utilities;

namespace Add.Iec62056_21.DirectLocalDataExchange
{
    public class ModeECore
    {
        private readonly SerialPort _serialPort;
        /// <summary>
        /// Starts as the highest rate the caller wants and may be lowered during PhConnect; it is
        /// never raised.
        /// </summary>
        private Baudrate _zBaudrate;
        private Action<string> _actionLogWrite;
        /// <summary>
        /// A 400 millisecond wait, held as a TimeSpan despite the name.
        /// </summary>
        private readonly TimeSpan _changeBaudratePauseMs = new TimeSpan(0, 0, 0, 0, 400);

        public ModeECore(SerialPort serialPort, Baudrate zBaudrate, TimeSpan portTimeout, Action<string> actionLogWrite)
        {
            if (serialPort == null) throw new ArgumentNullException("serialPort");
            if (actionLogWrite == null) throw new ArgumentNullException("actionLogWrite");

            _serialPort = serialPort;
            _zBaudrate = zBaudrate;
            _actionLogWrite = actionLogWrite;
            // The cast truncates fractional milliseconds.
            _serialPort.ReadTimeout = (int) portTimeout.TotalMilliseconds;
            _serialPort.WriteTimeout = (int) portTimeout.TotalMilliseconds;
        }

        private void SetPortOptions(Baudrate baudrate, int dataBits, Parity parity)
        {
            _actionLogWrite(string.Format("SetPortOptions {0}, {1}, {2}", baudrate, dataBits, parity));
            // Maps each enum member to its bit rate. The 9600 aliases share Bd9600's value, so
            // they hit the same case, and any other value throws ArgumentException.
            switch (baudrate)
            {
                case Baudrate.Bd300:
                    _serialPort.BaudRate = 300;
                    break;
                case Baudrate.Bd600:
                    _serialPort.BaudRate = 600;
                    break;
                case Baudrate.Bd1200:
                    _serialPort.BaudRate = 1200;
                    break;
                case Baudrate.Bd2400:
                    _serialPort.BaudRate = 2400;
                    break;
                case Baudrate.Bd4800:
                    _serialPort.BaudRate = 4800;
                    break;
                case Baudrate.Bd9600:
                    _serialPort.BaudRate = 9600;
                    break;
                case Baudrate.Bd19200:
                    _serialPort.BaudRate = 19200;
                    break;
                case Baudrate.Bd38400:
                    _serialPort.BaudRate = 38400;
                    break;
                case Baudrate.Bd57600:
                    _serialPort.BaudRate = 57600;
                    break;
                case Baudrate.Bd115200:
                    _serialPort.BaudRate = 115200;
                    break;
                case Baudrate.Bd230400:
                    _serialPort.BaudRate = 230400;
                    break;
                case Baudrate.Bd460800:
                    _serialPort.BaudRate = 460800;
                    break;
                case Baudrate.Bd921600:
                    _serialPort.BaudRate = 921600;
                    break;
                default:
                    throw new ArgumentException("Invalid baudrate value");
            }

            _serialPort.DataBits = dataBits;
            _serialPort.Parity = parity;
        }

        public bool PhConnect(string deviceAddress)
        {
            // ReadLine and WriteLine depend on these settings, so every message is ASCII text
            // ending in CR LF.
            _serialPort.Encoding = ASCIIEncoding.ASCII;
            _serialPort.NewLine = "\r\n";
            try
            {
                SetPortOptions(Baudrate.Bd300, 7, Parity.Even);

                //request message -> identification message
                string requestMessage = MessagesHelper.MakeRequestMessage(deviceAddress);
                // The request goes out as /?address! plus CR LF. An invalid address makes
                // MakeRequestMessage throw ArgumentException, which none of the catch clauses
                // below handle.
                _actionLogWrite(string.Format("PH connect request - {0}", ReadableByteConverter.ByteArrayToHexString(Encoding.ASCII.GetBytes(requestMessage))));
                _serialPort.WriteLine(requestMessage);

                //identification message received
                string identMessage = _serialPort.ReadLine();
                _actionLogWrite(string.Format("PH connect response - {0}", ReadableByteConverter.ByteArrayToHexString(Encoding.ASCII.GetBytes(identMessage))));
                // Leading '?' characters are stripped because the parser requires the text to
                // begin with '/'.
                identMessage = identMessage.TrimStart('?');
                string manufacturer;
                Baudrate baudrate;
                string wMode;
                string identification;
                MessagesHelper.ParseIdentificationMessage(identMessage, out manufacturer, out baudrate, out wMode,
                    out identification);
                _actionLogWrite(string.Format("IdentificationMessage: {0}{1}, {2}, {3}", manufacturer, identification,
                    baudrate, wMode));

                //is mode E supported?
                if (!wMode.Contains("2"))
                    return false;

                // The comparison uses the enum's character values, which rise with speed: '0' to
                // '9', then 'A' to 'C'. If the device offers '5' (9600) and the caller asked for
                // Bd19200 ('6'), then 9600 is used.
                if (baudrate < _zBaudrate) _zBaudrate = baudrate;

                //send ACK
                string ackMessage = MessagesHelper.MakeAckMessage('2', _zBaudrate, '2');
                _actionLogWrite(string.Format("ACK request - {0}", ReadableByteConverter.ByteArrayToHexString(Encoding.ASCII.GetBytes(ackMessage))));
                _serialPort.WriteLine(ackMessage);
                // The ACK itself still goes out at the old 300 baud; the port moves to the agreed
                // rate only after this wait.
                System.Threading.Thread.Sleep(_changeBaudratePauseMs); // pause required because of changing baud rate

                SetPortOptions(_zBaudrate, 7, Parity.Even);

                //received ACK
                string ackMessageRetrieved = _serialPort.ReadLine();
                _actionLogWrite(string.Format("ACK response - {0}", ReadableByteConverter.ByteArrayToHexString(Encoding.ASCII.GetBytes(ackMessageRetrieved))));
                char protoCtrl;
                Baudrate baudrateRetrieved;
                char modeCtrl;
                MessagesHelper.ParseAckMessage(ackMessageRetrieved, out protoCtrl, out baudrateRetrieved, out modeCtrl);
                // The acknowledgement read back must carry the same protocol, rate and mode
                // characters that were sent, otherwise PhConnect returns false with the port left
                // at the agreed rate and 7E settings.
                if (protoCtrl != '2' || baudrateRetrieved != _zBaudrate || modeCtrl != '2')
                    return false;

                // communication start

                SetDlLayerPortOptions();
            }
            catch (TimeoutException ex)
            {
                // Timeouts, port I/O errors, parse failures and access errors all end in a log
                // entry and false; any other exception reaches the caller.
                _actionLogWrite(ex.ToString());
                return false;
            }
            catch (System.IO.IOException ex)
            {
                _actionLogWrite(ex.ToString());
                return false;
            }
            catch (InvalidOperationException ex)
            {
                _actionLogWrite(ex.ToString());
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                _actionLogWrite(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets 8 data bits and no parity at the negotiated rate. PhConnect calls this as its last
        /// step, and it can be called again to restore these settings.
        /// </summary>
        public void SetDlLayerPortOptions()
        {
            SetPortOptions(_zBaudrate, 8, Parity.None);
        }

        /// <summary>
        /// Holds the constructor's value until PhConnect lowers it.
        /// </summary>
        public Baudrate Baudrate
        {
            get { return _zBaudrate; }
        }
    }
}
