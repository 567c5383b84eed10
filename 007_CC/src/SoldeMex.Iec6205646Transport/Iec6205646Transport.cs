/*
 * Serial-port transport for the IEC 62056-46 stack, with a configuration class that adds the port
 * choice and an access-protection level with password. PhConnect picks and opens the port.
 * PrepareConnect configures the line through ModeECore and, unless PreestablishedModeE is set,
 * negotiates mode E. AdvConnectSteps sends an ACTION request that sets the access level when IEC
 * 21 wrapping is active. Received bytes arrive in _serialPort_DataReceived on the port's event
 * thread and pass through ProcessComPortData. That method either forwards them as they are or,
 * with wrapping active, collects them in _inputPhBuffer until a whole frame can be unwrapped.
 * PhDisconnect sends a break, disposes the port and records the time, so the next PhConnect can
 * wait before reopening.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Linq;
using System.Text;
using SelraNix;
using Add.Utilities;
using Add.Iec62056_21.DirectLocalDataExchange;
using Add.Interfaces;
using Add.InterfacesEx;

namespace SoldeMex.Iec6205646Transport
{
    /// <summary>
    /// Adds to the base settings a COM port number (null means look one up at connect time), a
    /// protection mode and a password used by SetProtectonMode.
    /// </summary>
    public class TransportConfig : TransportConfigBase
    {
        private int? _comPort;

        /// <summary>
        /// Порт для обмена данными с прибором учета
        /// </summary>
        [Category("COM-port")]
        [TypeConverter(typeof(ComPortNullableTypeConverter))]
        public int? ComPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                _comPort = value;
            }
        }

        // Описание модели защиты
        private ProtectionMode _protection;
        [Category("Protection")]
        [Description("Mode")]
        public ProtectionMode Protection
        {
            get
            {
                return _protection;
            }
            set
            {
                // сброс пароля при смене режима защиты
                if (_protection != value)
                {
                    // The password is cleared whenever the mode changes, so Password must be
                    // assigned after Protection. Assigning the current mode again keeps the
                    // password.
                    _password = string.Empty;
                    _protection = value;
                }
            }
        }
        /// <summary>
        /// SetProtectonMode sends level 2 for ReadOnly and 3 for ReadWrite. NoProtection sends no
        /// request at all.
        /// </summary>
        public enum ProtectionMode { NoProtection, ReadOnly, ReadWrite }

        string _password = string.Empty;
        [Category("Protection")]
        [Description("Password")]
        [PasswordPropertyText(true)]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
    }

    public class Iec6205646Transport : Iec6205646TransportBase
    {
        /// <summary>
        /// The configuration created here is a TransportConfig, which the casts in the properties
        /// below rely on.
        /// </summary>
        public Iec6205646Transport()
            : base(new TransportConfig())
        {
        }

        protected int? ComPort
        {
            get
            { return ((TransportConfig)TransportConfiguration).ComPort; }
            set
            { ((TransportConfig)TransportConfiguration).ComPort = value; }
        }

        protected TransportConfig.ProtectionMode Protection
        {
            get
            { return ((TransportConfig)TransportConfiguration).Protection; }
            set
            { ((TransportConfig)TransportConfiguration).Protection = value; }
        }

        protected string Password
        {
            get
            { return ((TransportConfig)TransportConfiguration).Password; }
            set
            { ((TransportConfig)TransportConfiguration).Password = value; }
        }

        /// <summary>
        /// Starting rate handed to ModeECore. After mode E the rate actually reached is reported
        /// from _modeECore.Baudrate instead.
        /// </summary>
        protected Baudrate Baudrate = Baudrate.Baudrate_9600_bod;

        private SerialPort _serialPort;

        /// <summary>
        /// MinValue means no port has been closed yet, so the first PhConnect never waits.
        /// </summary>
        private DateTime _serialPortDisposeTime = DateTime.MinValue;
        private readonly TimeSpan _serialPortReopenPause = TimeSpan.FromMilliseconds(350);

        /// <summary>
        /// Created in PrepareConnect for the current port and dropped in PhDisconnect.
        /// </summary>
        private ModeECore _modeECore;

        /// <summary>
        /// Флаг указывает, что для данного виртуального прибора уже установлен режим E и повторно его устанавливать не нужно. 
        /// В изначальной реализации к данным виртуальным приборам относятся оптопорты.
        /// </summary>
        protected bool PreestablishedModeE;

        public override string Name
        {
            get { return PreestablishedModeE ? "IEC 62056-46 Direct" : "IEC 62056-46"; }
        }

        protected string MsgSetModeE = "Set mode E";
        protected string MsgSetModeError = "Set mode E error";
        protected string MsgSetModeComplete = "Set mode E complete";

        protected string MsgComPortConnection = " Connecting through COM Port";

        protected string MsgSetMode = "Set Mode";
        protected string MsgSetModeInvalidResponse = "Invalid SetMode response";
        protected string MsgSetModeException = "SetMode exception";

        protected string MsgBaudrate = "Baudrate";

        #region PH implementation
        protected override bool PhConnect()
        {
            // When no port is configured, the number comes from the first device whose friendly
            // name starts with "USB Serial Port"; if none is found, COM1 is used.
            int comPort = (ComPort != null) ? ComPort.Value : 1;
            if (ComPort == null)
            {
                // для USB Serial Port выделить известный COM порт (4 случая, однако не исключено появление новых)
                try
                {
                    comPort = SetupDiWraper.ComPortNumberFromFriendlyNamePrefix("USB Serial Port");
                }
                catch (InvalidOperationException)
                {
                    LogError("USB Serial Port not found");
                    comPort = 1;
                    // default port 
                }
            }
            else
            {
                comPort = (int) ComPort;
            }

            OnMessage("{0} : {1}", MsgComPortConnection, comPort);
            try
            {
                // A new SerialPort is built for every connect, e.g. port 3 becomes "COM3".
                // Handlers are attached before Open so no early data is missed.
                _serialPort = new SerialPort("COM" + comPort);
                // A fresh buffer drops any partial frame left from an earlier session.
                _inputPhBuffer = new List<byte>();
                _serialPort.DataReceived += _serialPort_DataReceived;
                _serialPort.ErrorReceived += _serialPort_ErrorReceived;

                // Некоторые COM-порты при переоткрытии делают это не мгновенно и выбрасывают исключение. 
                // Поэтому заводим за правило выдерживать паузу между closeport() и openport()
                DateTime now = DateTime.UtcNow;
                // Example: the port was disposed at T and it is now T+100 ms, so the pause ends at
                // T+350 ms and the thread sleeps 250 ms.
                DateTime pause = _serialPortDisposeTime + _serialPortReopenPause;
                if (now < pause)
                {
                    Thread.Sleep((pause - now));
                }

                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open(); // открытие COM-порта
                }
            }
            catch (TimeoutException e)
            {
                // The expected open failures only report false. _serialPort stays assigned, so
                // PhDisconnect can still detach its handlers and dispose it.
                LogException(e, "TimeoutException");
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                LogException(e, "UnauthorizedAccessException");
                return false;
            }
            catch (System.IO.IOException e)
            {
                LogException(e, "IOException");
                return false;
            }
            catch (InvalidOperationException e)
            {
                LogException(e, "InvalidOperationException");
                return false;
            }
            catch (Exception e)
            {
                LogException(e, "Unhandled exception");
                // Any other exception is logged and rethrown to the caller.
                throw;
            }
            return true;
        }

        protected override bool PrepareConnect()
        {
            LogInfo("Start preparing connection.");
            // Without an opened serial port there is nothing to configure, and the method reports
            // success.
            if (_serialPort != null)
            {
                OnMessage("{0} = {1}", MsgBaudrate, Baudrate);
                try
                {
                    // SetDlLayerPortOptions runs before mode E and again in SetModeE after a
                    // failed attempt.
                    _modeECore = new ModeECore(_serialPort, Baudrate, PortTimeout, x => LogInfo("ModeECore: " + x));
                    _modeECore.SetDlLayerPortOptions();

                    // Devices flagged with PreestablishedModeE skip the mode E exchange and keep
                    // the starting rate.
                    if (!PreestablishedModeE)
                    {
                        SetModeE();
                        OnMessage("{0} = {1}", MsgBaudrate, _modeECore.Baudrate);
                    }
                }
                catch (TimeoutException e)
                {
                    LogException(e, "PrepareConnect exception");
                    return false;
                }
                catch (InvalidOperationException e)
                {
                    LogException(e, "PrepareConnect exception");
                    return false;
                }
                catch (System.IO.IOException e)
                {
                    LogException(e, "PrepareConnect exception");
                    return false;
                }
                catch (UnauthorizedAccessException e)
                {
                    LogException(e, "PrepareConnect exception");
                    return false;
                }
                catch (Exception e)
                {
                    LogException(e, "PrepareConnect unhandled exception");
                    throw;
                }
            }
            // если нет СОМ порта, т.е. это какой-нибудь виртуальный порт - выходим
            LogInfo("Connection prepared");
            return true;
        }

        protected override void PhDisconnect()
        {
            // The handlers are removed first so no received data is processed while the port is
            // being torn down.
            _modeECore = null;
            if (_serialPort != null)
            {
                _serialPort.DataReceived -= _serialPort_DataReceived; // запретить обработку асинхронных сообщений
                _serialPort.ErrorReceived -= _serialPort_ErrorReceived; // запретить обработку асинхронных сообщений

                // формирование break символа. Время паузы рассчитывается по формуле 16 бит по текущей скорости плюс 1 мс
                try
                {
                    _serialPort.BreakState = true;
                    // At 9600 baud, 16000/9600 is about 1.67, which rounds to 2, plus 1 gives a 3
                    // ms break.
                    Thread.Sleep((int) Math.Round(16000d/_serialPort.BaudRate) + 1);
                    _serialPort.BreakState = false;
                }
                catch (TimeoutException)
                {
                    
                
                }
                catch (InvalidOperationException)
                {
                    
                
                }
                catch (System.IO.IOException)
                {

                }
                catch (UnauthorizedAccessException)
                {

                }

                // закрытие COM-порта
                try
                {
                    // Every listed exception is swallowed so disconnect always completes. The
                    // close time is recorded only when Dispose succeeded.
                    _serialPort.Dispose();
                    _serialPortDisposeTime = DateTime.UtcNow; // фиксация времени закрытия порта
                }
                catch (TimeoutException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (System.IO.IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {

                }
                // Clearing the field makes PrepareConnect skip configuration and makes a repeated
                // PhDisconnect do nothing.
                _serialPort = null;
            }
        }

        protected override void PhDataRequest(IList<byte> data)
        {
            // Without wrapping, bytes go out as they are. With wrapping, the receive buffer is
            // reset before sending so the reply is framed from a clean start.
            if (Iec21Wrapping == Iec21WrappingMode.Disabled || (Flags & TransportFlags.NoIec21Wrapping) != 0)
            {
                _serialPort.Write(data.ToArray(), 0, data.Count); //запись запроса
            }
            else
            {
                _inputPhBuffer = new List<byte>();
                byte[] wrapData = Wrapper.Wrap(data);
                _serialPort.Write(wrapData, 0, wrapData.Length); //запись запроса
            }
        }

        #endregion

        protected override bool AdvConnectSteps()
        {
            // The access level is set only when wrapping is active. A failure returns false
            // without running the base steps.
            if (Iec21Wrapping != Iec21WrappingMode.Disabled && (Flags & TransportFlags.NoIec21Wrapping) == 0)
            {
                if (!SetProtectonMode(Protection, Password))
                {
                    return false;
                }
            }

            return base.AdvConnectSteps();
        }

        protected bool SetProtectonMode(TransportConfig.ProtectionMode protection, string password)
        {
            sbyte newLevel;
            switch (protection)
            {
                case TransportConfig.ProtectionMode.ReadOnly:
                    newLevel = 2; // режим чтения
                    break;
                case TransportConfig.ProtectionMode.ReadWrite:
                    newLevel = 3; // режим записи
                    break;
                default:
                    // NoProtection needs no request and counts as success.
                    return true; // защита не требуется
            }

            LogInfo("Start set protecton mode");
            OnMessage(MsgSetMode);

            //Запрос на смену режима доступа
            var invokeIdAndPriority = new InvokeIdAndPriority(14, true, false);
            // Method 1 on the object with the logical name shown, taking the new level as its
            // argument; the request uses invoke id 14.
            var methodDescriptor = new MethodDescriptor(
                1, // SapSetProtectionMode 
                new byte[] { 0, 0, 134, 0, 0, 255 }, // логическое имя 0.0.134.0.0.255  
                newLevel);
            // The password is always sent as 16 bytes: ASCII bytes truncated to 16 or zero-padded.
            // For example, "1234" becomes 31 32 33 34 followed by 12 zero bytes.
            var passwordToWrite = new byte[16];
            byte[] passwordBuffer = Encoding.ASCII.GetBytes(password);
            Array.Copy(passwordBuffer, 0, passwordToWrite, 0, (passwordBuffer.Length > 16) ? 16 : passwordBuffer.Length);
            var data = new Data(Data.Tag.OctetString, passwordToWrite); // пароль, при отсутствии пароля пустой массив байтов (16 штук)
            byte[] requesttBytes = new ActionRequestNormalApdu(invokeIdAndPriority, methodDescriptor, data).Encode();
            byte[] responseBytes;
            // A null reply is treated as no answer from the device.
            responseBytes = SendAndWait(requesttBytes);
            if (responseBytes == null)
            {
                LogInfo("Fault setting protection mode");
                return false; // запрос на смену режим доступа не был выполнен
            }
            try
            {
                // The as-cast yields null for any other APDU type. Success needs all of the
                // following: an ACTION success result, return parameters present, a data access
                // success, an enum tag and an enum value of 0.
                var responseAapdu = CosemApdu.TryDecode(responseBytes) as ActionResponseNormalApdu;
                if (responseAapdu == null || responseAapdu.Response.Result != ActionResult.Success ||
                    (!responseAapdu.Response.ReturnParameters.HasValue) ||
                    responseAapdu.Response.ReturnParameters.Value.Result != DataAccessResult.Success ||
                    responseAapdu.Response.ReturnParameters.Value.Value.CosemTag != Data.Tag.Enum ||
                    responseAapdu.Response.ReturnParameters.Value.Value.Enum != 0  // result==0 - успех, do_confirmed или другой - неуспех
                    ) 
                {
                    OnMessage(MsgSetModeInvalidResponse);
                    return false; // запрос на смену режим доступа не был выполнен, возможно не верный пароль 
                }
            }
            catch (CosemException exc)
            {
                // A decode error is reported and turned into false instead of propagating.
                OnMessage("{2} {0} {1}", exc.Message, exc.StackTrace, MsgSetModeException);
                return false; // ошибка приема запроса на смену режима доступа, нет ответа или выполнение привело к ошибке, возможно не верный пароль 
            }

            LogInfo("Protection mode set");
            return true; // режим защиты изменен
        }

        // обработка ошибок порта
        void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Port errors are only logged; they do not abort the session.
            LogDebug("SerialPort received error {0}", e.EventType);
        }

        // обработка асинхронного события прихода байта в буефр СОМ-порта
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            LogDebug("SerialPort received data ({0})", e.EventType);
            try
            {
                // At most 4096 bytes are taken per event; anything beyond stays in the driver
                // buffer.
                int readed = Math.Min(4096, _serialPort.BytesToRead);
                if (readed > 0)
                {
                    var data = new byte[readed];
                    int actualyReaded = _serialPort.Read(data, 0, data.Length);
                    if (actualyReaded > 0)
                    {
                        // The array is trimmed to the number of bytes Read actually returned.
                        byte[] readedData = data.Take(actualyReaded).ToArray();
                        ProcessComPortData(readedData);
                    }
                }
            }
            catch (InvalidOperationException e2)
            {
                // The listed exceptions are logged and swallowed on the port's event thread. Any
                // other type is logged and rethrown at the end.
                LogException(e2, "SerialPort.DataReceived exception");
            }
            catch (TimeoutException e2)
            {
                LogException(e2, "SerialPort.DataReceived exception");
            }
            catch (NullReferenceException e2)
            {
                LogException(e2, "SerialPort.DataReceived exception");
            }
            catch (System.IO.IOException e2)
            {
                LogException(e2, "SerialPort.DataReceived exception");
            }
            catch (UnauthorizedAccessException e2)
            {
                LogException(e2, "SerialPort.DataReceived exception");
            }
            catch (Exception e2)
            {
                LogException(e2, "SerialPort.DataReceived unhandled exception");
                throw;
            }
        }

        /// <summary>
        /// With the handlers detached, ModeECore reads the mode E replies itself, and this class's
        /// handler cannot consume those bytes.
        /// </summary>
        private void SetModeE()
        {
            LogInfo("Start set mode E");
            OnMessage(MsgSetModeE);
            if (_serialPort != null && _modeECore != null)
            {
                // Для выполнения  установки режима Е запрещаем событийную обработку поступающих данных
                _serialPort.DataReceived -= _serialPort_DataReceived;
                // запретить обработку асинхронных сообщений
                _serialPort.ErrorReceived -= _serialPort_ErrorReceived;
                // запретить обработку асинхронных сообщений
                if (!_modeECore.PhConnect(string.Empty))
                {
                    LogWarning("Set mode E error");
                    OnMessage(MsgSetModeError);
                    // After a failed attempt, the data-link port options are applied again so the
                    // session can continue at the configured rate.
                    _modeECore.SetDlLayerPortOptions();
                    // возможно устройство нединамическое или имеет настройку запрещающую запрос скорости
                }
                else
                {
                    LogInfo("Set mode E complete");
                    OnMessage(MsgSetModeComplete);
                }
                // Для штатной работы транспорта разрешаем событийную обработку поступающих данных
                _serialPort.DataReceived += _serialPort_DataReceived;
                // разрешить обработку входящих байт из последовательного порта
                _serialPort.ErrorReceived += _serialPort_ErrorReceived; // разрешить обработку входящих байт из последовательного порта
                // Both handlers are reattached before this pause, so data arriving during it is
                // processed normally.
                Thread.Sleep(100); // задержка для учета прибором времени между запросом и ответом
            }
        }

        /// <summary>
        /// Replaced by PhConnect and by wrapped PhDataRequest calls, and filled by the DataReceived
        /// handler on the port's event thread.
        /// </summary>
        List<byte> _inputPhBuffer = new List<byte>();
        // буфер данных для обработки неполных пакетов, которые дробятся операционной системой для отправки сообщений фиксированного объема

        private void ProcessComPortData(byte[] data)
        {
            // Wrapping is tested the same way as in PhDataRequest, so send and receive always use
            // the same framing.
            if (Iec21Wrapping == Iec21WrappingMode.Disabled || (Flags & TransportFlags.NoIec21Wrapping) != 0)
            {
                PhDataIndication(data);
            }
            else
            {
                LogInfo("Received PH Data {0}", BitConverter.ToString(data));
                _inputPhBuffer.AddRange(data);
                // Four bytes are needed before the header and the length field can be checked.
                if (_inputPhBuffer.Count < 4)
                {
                    LogInfo("Waiting for more data");
                    return;
                }

                // The second byte must be the HDLC flag 0x7E and the high nibble of the third byte
                // the frame-format type 0xA. On a mismatch the whole buffer is dropped.
                if (_inputPhBuffer[0] != 0x02 || _inputPhBuffer[1] != 0x7E || _inputPhBuffer[2] >> 4 != 0xA)
                {
                    LogInfo("Invalid header. Ignored");
                    _inputPhBuffer = new List<byte>();
                    return;
                }

                // Bytes 2 and 3 are reversed to read them big-endian, and the low 11 bits plus 8
                // give the packet size. For example, A0 1F gives 0xA01F & 0x7FF = 31, so 39 bytes
                // are expected.
                int expectedLength = (BitConverter.ToUInt16(_inputPhBuffer.GetRange(2, 2).AsEnumerable().Reverse().ToArray(), 0)&0x07FF) + 8;
                if (_inputPhBuffer.Count < expectedLength)
                {
                    LogInfo("Waiting for more data");
                    return;
                }

                byte[] packet = _inputPhBuffer.Take(expectedLength).ToArray();
                // Only one packet is taken per call. Bytes after it stay buffered and are examined
                // on the next call.
                _inputPhBuffer = new List<byte>(_inputPhBuffer.Skip(expectedLength));

                byte[] phData;
                // A packet that fails to unwrap is dropped without notice.
                if (Wrapper.TryUnwrap(packet, out phData))
                {
                    PhDataIndication(phData);
                }
            }
        }
    }
}
