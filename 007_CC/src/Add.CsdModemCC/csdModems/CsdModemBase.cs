/*
 * Drives a modem on a serial port through one call. Open starts a background reader; a dial thread
 * sends AT, optionally AT&D<n>, then ATD, and reports through a callback; Disconnect escapes with
 * +++ and sends ATH. The volatile _online flag is the shared switch: while it is false, the reader
 * appends incoming text to _response and signals _responseEvt for Command to scan, and while it is
 * true, every chunk goes to DataReceived instead. Subclasses set the protected settings before
 * Connect and override the logging and DataReceived hooks. Dispose closes the port and waits for
 * the reader to end.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Add.CsdModem
{
    /// <summary>
    /// CSD (circuit switched data) modem on a serial port: dials a phone number with AT commands,
    /// then carries the data of the call until it hangs up.
    /// </summary>
    public abstract class CsdModemBase : IDisposable
    {
        /// <summary>
        /// Characters of a dial string (ATD): digits, DTMF symbols, pauses and dial modifiers.
        /// </summary>
        public static readonly string AllowedPhoneNumberCharacters = "0123456789+*#ABCDPTW,;";

        protected string _portName = "COM1";
        /// <summary>
        /// Seconds; Connect multiplies this by 1000, so the default gives ATD 50000 ms to answer
        /// CONNECT.
        /// </summary>
        protected int _connectTimeoutSc = 50;
        protected int _disconnectTimeoutSc = 20;
        /// <summary>
        /// Milliseconds, unlike the two timeouts above; used for the AT and AT&amp;D commands.
        /// </summary>
        protected int _modemResponseWaitTimeoutMsc = 5000;
        protected int _baudRate = 9600;
        protected Parity _parity = Parity.None;
        protected int _dataBits = 8;
        protected StopBits _stopBits = StopBits.One;
        /// <summary>
        /// A negative value is replaced by 500 ms in Open; a non-negative one is used as given.
        /// </summary>
        protected int _readTimeout = -1;
        protected int _writeTimeout = -1;
        protected bool _requestToSend = true;
        protected int _dataTerminalReady = -1;   // AT&D<n>; -1 - the modem's own setting

        private SerialPort _port;
        private Thread _readThread;
        /// <summary>
        /// Set to true only after CONNECT, and set back to false first thing in Disconnect and
        /// Dispose, so the reader's routing of data changes at those points.
        /// </summary>
        private volatile bool _online;
        /// <summary>
        /// Locked by both the reader and Command; it also serves as its own lock object.
        /// </summary>
        private readonly StringBuilder _response = new StringBuilder();
        private readonly AutoResetEvent _responseEvt = new AutoResetEvent(false);

        /// <summary>
        /// Runs on the reader thread with the exact bytes of one read, only while online.
        /// </summary>
        protected virtual void DataReceived(byte[] data) {}

        protected virtual void LogInfo(string infoformat, params object[] args) {}
        protected virtual void LogWarning(string warnformat, params object[] args) {}
        protected virtual void LogError(string errorformat, params object[] args) {}
        protected virtual void LogFatalError(string fatalformat, params object[] args) {}
        protected virtual void LogDebug(string messageFormat, params object[] args) {}

        /// <summary>
        /// Opens the port and dials <paramref name="phoneNumber"/>; one of the callbacks is called from
        /// another thread when the call is connected or has failed.
        /// </summary>
        public void Connect(string phoneNumber, Action onConnected, Action onFailed)
        {
            // Opens synchronously, so port errors reach the caller as CsdModemException before any
            // callback is scheduled.
            Open();
            new Thread(() =>
                {
                    bool connected = false;
                    try
                    {
                        // Short-circuits: a failed AT skips the rest, and AT&D is skipped entirely
                        // when _dataTerminalReady is negative. For example, with 2 the modem gets
                        // AT, AT&D2, then ATD followed by the number.
                        connected = Command("AT", "OK", _modemResponseWaitTimeoutMsc)
                            && (_dataTerminalReady < 0 || Command("AT&D" + _dataTerminalReady, "OK", _modemResponseWaitTimeoutMsc))
                            && Command("ATD" + phoneNumber, "CONNECT", _connectTimeoutSc * 1000);
                    }
                    catch (CsdModemException e)
                    {
                        LogError("Dial failed: {0}", e.Message);
                    }
                    // Set before the callback, so Send works inside onConnected and the reader
                    // already hands the first data bytes to DataReceived.
                    _online = connected;
                    LogInfo(connected ? "Connected to {0}" : "Connect to {0} failed", phoneNumber);
                    (connected ? onConnected : onFailed)();
                }) { IsBackground = true }.Start();
        }

        public void Send(byte[] data)
        {
            // Fails before the connected callback, after a failed dial and after Disconnect.
            if (!_online)
                throw new CsdModemException("Not connected");
            Write(data);
        }

        /// <summary>
        /// Hangs up: escape to command mode (+++), then ATH.
        /// </summary>
        public void Disconnect()
        {
            // No port: the port was never opened, failed to open, or has already been disposed.
            if (_port == null)
                return;
            if (_online)
            {
                // Cleared before the escape so that the modem's OK after +++ and the ATH answer go
                // to the response buffer that Command reads.
                _online = false;
                Thread.Sleep(1000); // guard time before and after the escape sequence
                Write(Encoding.ASCII.GetBytes("+++"));
                Thread.Sleep(1000);
            }
            // Also runs when the call never got online; the port stays open, so Dispose is still
            // needed.
            if (!Command("ATH", "OK", _disconnectTimeoutSc * 1000))
                throw new CsdModemException("Hang up failed");
        }

        public void Dispose()
        {
            _online = false;
            if (_port != null)
            {
                try
                {
                    _port.Close();
                }
                catch (IOException e)
                {
                    LogWarning("Close {0}: {1}", _portName, e.Message);
                }
                _port = null;
            }
            // Skips the join when Dispose runs on the reader itself, for example from
            // DataReceived, where joining would wait forever.
            if (_readThread != null && _readThread != Thread.CurrentThread)
                _readThread.Join(); // else, under Mono, it stays in the closed port's read and takes the next port's data
            _readThread = null;
        }

        private void Open()
        {
            try
            {
                _port = new SerialPort(_portName, _baudRate, _parity, _dataBits, _stopBits)
                {
                    ReadTimeout = _readTimeout < 0 ? 500 : _readTimeout,   // finite: the reader sees Dispose
                    WriteTimeout = _writeTimeout,
                    RtsEnable = _requestToSend,
                    DtrEnable = true
                };
                _port.Open();
            }
            catch (IOException e)
            {
                // Cleared so that Disconnect and Dispose see no port after a failed open.
                _port = null;
                throw new CsdModemException(string.Format("Open {0}: {1}", _portName, e.Message), e);
            }
            catch (UnauthorizedAccessException e)
            {
                _port = null;
                throw new CsdModemException(string.Format("Open {0}: {1}", _portName, e.Message), e);
            }
            catch (InvalidOperationException e)
            {
                _port = null;
                throw new CsdModemException(string.Format("Open {0}: {1}", _portName, e.Message), e);
            }
            catch (ArgumentException e)
            {
                _port = null;
                throw new CsdModemException(string.Format("Open {0}: {1}", _portName, e.Message), e);
            }
            LogInfo("{0} opened", _portName);
            // Started only after a successful open; it exits once _port is null or the port
            // throws.
            _readThread = new Thread(ReadThread) { IsBackground = true };
            _readThread.Start();
        }

        private void Write(byte[] data)
        {
            try
            {
                _port.Write(data, 0, data.Length);
            }
            catch (IOException e)
            {
                throw new CsdModemException(string.Format("Write {0}: {1}", _portName, e.Message), e);
            }
            catch (TimeoutException e)
            {
                throw new CsdModemException(string.Format("Write {0}: {1}", _portName, e.Message), e);
            }
            catch (InvalidOperationException e)
            {
                throw new CsdModemException(string.Format("Write {0}: {1}", _portName, e.Message), e);
            }
            catch (NullReferenceException e)
            {
                // A port cleared by Dispose shows up as this exception and is reported like the
                // other write errors.
                throw new CsdModemException(string.Format("Write {0}: {1}", _portName, e.Message), e);
            }
        }

        /// <summary>
        /// Sends an AT command and waits for the answer line that starts with <paramref name="expected"/>;
        /// false on an error answer (ERROR, NO CARRIER, BUSY, ...) or when none comes in time.
        /// </summary>
        private bool Command(string command, string expected, int timeoutMs)
        {
            LogDebug("Modem <- {0}", command);
            // Clearing before writing means only answers to this command are scanned.
            lock (_response)
                _response.Length = 0;
            Write(Encoding.ASCII.GetBytes(command + "\r"));
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                lock (_response)
                {
                    // The whole buffer is split and scanned again after every wake-up, so a line
                    // that arrived in two chunks is matched once it is complete.
                    foreach (string line in _response.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        LogDebug("Modem -> {0}", line);
                        // A matching line is accepted before the error checks; the "NO " prefix
                        // covers NO CARRIER, NO DIALTONE and NO ANSWER.
                        if (line.StartsWith(expected))
                            return true;
                        if (line == "ERROR" || line.StartsWith("NO ") || line == "BUSY")
                        {
                            LogWarning("{0}: {1}", command, line);
                            return false;
                        }
                    }
                }
                TimeSpan left = end - DateTime.UtcNow;
                // Each chunk from the reader wakes the wait, and the time left shrinks each round,
                // so the timeout is the total budget, not a per-line limit.
                if (left <= TimeSpan.Zero || !_responseEvt.WaitOne(left))
                {
                    LogWarning("{0}: no answer", command);
                    return false;
                }
            }
        }

        private void ReadThread()
        {
            var buffer = new byte[1024];
            while (true)
            {
                int read;
                try
                {
                    // Local copy, so Dispose clearing _port between the check and Read cannot
                    // change the port used.
                    SerialPort port = _port;
                    if (port == null)
                        return;
                    read = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    // The finite read timeout brings the loop back here to re-check _port.
                    continue;
                }
                catch (IOException)
                {
                    return;
                }
                catch (InvalidOperationException)   // ObjectDisposedException too
                {
                    return;
                }
                catch (NullReferenceException)
                {
                    return;
                }
                // Copied so that the callback or the buffer gets only the bytes read and the
                // 1024-byte buffer can be reused.
                var data = new byte[read];
                Array.Copy(buffer, data, read);
                // _online is read per chunk, so bytes arriving just as the state changes go to
                // whichever side the flag names at that moment.
                if (_online)
                {
                    DataReceived(data);
                }
                else
                {
                    lock (_response)
                        _response.Append(Encoding.ASCII.GetString(data));
                    _responseEvt.Set();
                }
            }
        }
    }
}
