/*
 * Runs the client side of an HDLC-style data link. It connects, disconnects and moves framed data
 * between a caller and a physical layer that subclasses provide through the abstract Do* methods.
 * Every public request checks and changes `_state` under `_lock`, then sends bytes through
 * `InternalDoPhDataRequest`, which restarts the response and transfer timers. Incoming bytes reach
 * `PhDataIndication`, which parses whole frames and routes each one by control-field value to a
 * per-frame-type handler. Those handlers return `InternalCallEventArguments` instead of calling
 * back directly, so that upward events are raised only after `_lock` is released.
 * `WaitResponseTimeout` drives retries and gives up once the attempt count or the application
 * deadline runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// Defines the class to underce the coreof the logic of the data link layer
    /// </summary>
    public abstract class DlLayerCore
    {
        /// <summary>
        /// Guards the state machine, sequence numbers, buffers and timer fields. C# `lock` is
        /// reentrant on the same thread, so `Reset` and `StartTimer` can take it again from inside
        /// an already locked block.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Limits how many SNRM, DISC or counted RR sends are made before `WaitResponseTimeout`
        /// gives up. `_attemptNumber` is compared against it with `&gt;=`.
        /// </summary>
        private uint _maxNumberOfRetries = 3;
        /// <summary>
        /// One-shot delay after each transmission; when it expires, `WaitResponseTimeout` retries
        /// or fails according to `_state`.
        /// </summary>
        private TimeSpan _timeoutWaitResponse = new TimeSpan(hours: 0, minutes: 0, seconds: 30);
        /// <summary>
        /// Restarted on every non-empty received chunk and after each SNRM; when it expires, only
        /// `DoInactivity` is called.
        /// </summary>
        private TimeSpan _timeoutInactivity = new TimeSpan(hours: 0, minutes: 2, seconds: 45);
        /// <summary>
        /// Started on every transmission and stopped only by `Reset` or by its own expiry, so it
        /// measures time since the last send.
        /// </summary>
        private TimeSpan _timeoutTransferInactivity = new TimeSpan(hours: 0, minutes: 1, seconds: 10);
        /// <summary>
        /// Pause taken in `RrFrameReceived` before polling again when the device acknowledged
        /// everything but has no data ready yet.
        /// </summary>
        private TimeSpan _dataNotReadyPause = new TimeSpan(hours: 0, minutes: 0, seconds: 5);
        /// <summary>
        /// Added to the current UTC time to set `_jobTtd` when a data request starts; retries stop
        /// once that deadline has passed.
        /// </summary>
        private TimeSpan _applicationTimeout = new TimeSpan(hours: 0, minutes: 2, seconds: 0);
        /// <summary>
        /// Requested (proposed) limits sent in the SNRM. The values actually used for framing are
        /// the negotiated `*Actual` fields below.
        /// </summary>
        private ushort _txMaxInfoLength = 128;
        private ushort _rxMaxInfoLength = 128;
        private uint _txWindowSize = 1;
        private uint _rxWindowSize = 1;

        /// <summary>
        /// Current protocol phase; every request and received frame is handled according to it.
        /// </summary>
        private DlLayerState _state;
        /// <summary>
        /// Absolute UTC deadline of the running data job, set by `DataRequest` and `UDataRequest`.
        /// </summary>
        private DateTime _jobTtd;
        /// <summary>
        /// Sequence number for the next outgoing I-frame, kept modulo 8. `IFrameReceived` also
        /// compares it with the peer's acknowledgement number.
        /// </summary>
        private byte _sendSequenceNumber;
        private byte _receiveSequenceNumber;
        /// <summary>
        /// Counts sends in the current connect, disconnect, check or ping phase. Callers zero it
        /// before the first send, and each send increments it.
        /// </summary>
        private uint _attemptNumber;
        protected readonly byte[] _destinationMsap;
        protected readonly byte[] _sourceMsap;
        /// <summary>
        /// Values negotiated from the UA answer. `Reset` puts them back to 128 and 1, so the limits
        /// before a connection are fixed at those defaults.
        /// </summary>
        private ushort _txMaxInfoLengthActual = 128;
        private ushort _rxMaxInfoLengthActual = 128;
        private uint _txWindowSizeActual = 1;
        private uint _rxWindowSizeActual = 1;
        /// <summary>
        /// Holds received bytes until `HdlcFrame.TryRead` can cut a whole frame off the front. It
        /// is emptied before each transmission so that only bytes arriving after that send are
        /// parsed.
        /// </summary>
        private List<byte> _inputPhBuffer = new List<byte>();
        /// <summary>
        /// I-frames accepted in order for the current response, possibly over several windows.
        /// Their information fields are joined once the last frame arrives.
        /// </summary>
        private List<HdlcFrame> _rxFrames = new List<HdlcFrame>();
        /// <summary>
        /// Set by any UI frame and cleared on each transmission. In `CheckMeterData` it decides
        /// whether to poll again or confirm the connection.
        /// </summary>
        private bool _wasUiFrameReceived;
        /// <summary>
        /// Frames of the last `DataRequest`, kept so that `RrFrameReceived` can resend from the
        /// frame the device asks for.
        /// </summary>
        private List<HdlcFrame> _txFrames = new List<HdlcFrame>();
        private Timer _timerWaitResponse;
        private Timer _timerInactivity;
        private Timer _timerTransferInactivity;
        /// <summary>
        /// Once an invalid frame is seen, all further incoming data is dropped until
        /// `WaitResponseTimeout` clears this flag.
        /// </summary>
        private bool _responseInvalidFrame;
        /// <summary>
        /// Marks that the current window had a bad or out-of-order I-frame, so the final frame
        /// triggers an RR for retransmission instead of delivery.
        /// </summary>
        private bool _rxFramesErrors;

        /// <summary>
        /// Called from a timer thread once `TimeoutInactivity` passes without new received data.
        /// </summary>
        protected abstract void DoInactivity();

        protected abstract void DoTransferInactivity();

        protected abstract void DoConnectConfirm(ConnectResult result);

        protected abstract void DoDisconnectConfirm(DisconnectResult result);

        protected abstract void DoDisconnectIndication(DisconnectIndicationReason reason);

        protected abstract void DoDataIndication(DataIndicationResult result, DataIndicationReason reason, byte[] data);

        /// <summary>
        /// Writes raw bytes to the physical layer. Called from inside `_lock` on most paths, and an
        /// exception it throws is logged and rethrown to the requester.
        /// </summary>
        protected abstract void DoPhDataRequest(byte[] data);

        /// <summary>
        /// Both addresses are validated by `MacAddressHelper.CheckAddress` and then copied with
        /// `ToArray`, so later changes to the caller's arrays do not reach the frames.
        /// </summary>
        protected DlLayerCore(byte[] destinationMsap, byte[] sourceMsap)
        {
            MacAddressHelper.CheckAddress(destinationMsap);
            MacAddressHelper.CheckAddress(sourceMsap);

            _destinationMsap = destinationMsap.ToArray();
            _sourceMsap = sourceMsap.ToArray();
        }

        /// <summary>
        /// Accepted range is 32 to 2030, and anything outside throws `ArgumentException`. A new
        /// value only affects the link at the next `Connect`, when it is proposed in the SNRM.
        /// </summary>
        public ushort TxMaxInfoLength
        {
            get { return _txMaxInfoLength; }
            set
            {
                if (value < 32)
                {
                    throw new ArgumentException(string.Format("The value must be greater than or equal to {0}", 32));
                }
                if (value > 2030)
                {
                    throw new ArgumentException(
                        string.Format("The value must be less than or equal to {0}", 2030));
                }
                _txMaxInfoLength = value;
            }
        }

        public ushort RxMaxInfoLength
        {
            get { return _rxMaxInfoLength; }
            set
            {
                if (value < 32)
                {
                    throw new ArgumentException(string.Format("The value must be greater than or equal to {0}", 32));
                }
                if (value > 2030)
                {
                    throw new ArgumentException(
                        string.Format("The value must be less than or equal to {0}", 2030));
                }
                _rxMaxInfoLength = value;
            }
        }

        /// <summary>
        /// Accepted range is 1 to 7. This stays below the modulo-8 sequence space used by
        /// `GetAndIncrementSendSequenceNumber`, so a full window never reuses an unacknowledged
        /// number.
        /// </summary>
        public uint TxWindowSize
        {
            get { return _txWindowSize; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentException(string.Format("The value must be greater than or equal to {0}", 1));
                }
                if (value > 7)
                {
                    throw new ArgumentException(string.Format("The value must be less than or equal to {0}", 7));
                }
                _txWindowSize = value;
            }
        }

        public uint RxWindowSize
        {
            get { return _rxWindowSize; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentException(string.Format("The value must be greater than or equal to {0}", 1));
                }
                if (value > 7)
                {
                    throw new ArgumentException(string.Format("The value must be less than or equal to {0}", 7));
                }
                _rxWindowSize = value;
            }
        }

        /// <summary>
        /// No range check: with 0, the first timeout in any retrying state already satisfies
        /// `_attemptNumber &gt;= 0` and gives up.
        /// </summary>
        public uint MaxNumberOfRetries
        {
            get { return _maxNumberOfRetries; }
            set { _maxNumberOfRetries = value; }
        }

        public TimeSpan TimeoutWaitResponse
        {
            get { return _timeoutWaitResponse; }
            set { _timeoutWaitResponse = value; }
        }

        public TimeSpan TimeoutInactivity
        {
            get { return _timeoutInactivity; }
            set { _timeoutInactivity = value; }
        }

        public TimeSpan TimeoutTransferInactivity
        {
            get { return _timeoutTransferInactivity; }
            set { _timeoutTransferInactivity = value; }
        }

        public TimeSpan DataNotReadyPause
        {
            get { return _dataNotReadyPause; }
            set { _dataNotReadyPause = value; }
        }

        public TimeSpan ApplicationTimeout
        {
            get { return _applicationTimeout; }
            set { _applicationTimeout = value; }
        }

        /// <summary>
        /// Returns the current number and advances it modulo 8. For example, 7 is returned and the
        /// counter wraps to 0 (`(7 + 1) &amp; 0x07 = 0`).
        /// </summary>
        private byte GetAndIncrementSendSequenceNumber()
        {
            byte current = _sendSequenceNumber;
            _sendSequenceNumber = (byte)((_sendSequenceNumber + 1) & 0x07);
            return current;
        }

        private void IncrementReceiveSequenceNumber()
        {
            _receiveSequenceNumber = (byte)((_receiveSequenceNumber + 1) & 0x07);
        }

        /// <summary>
        /// Stops all three timers and returns sequence numbers, negotiated limits, receive buffers
        /// and state to their idle values. `_txFrames`, `_attemptNumber`, `_responseInvalidFrame`,
        /// `_wasUiFrameReceived` and `_jobTtd` are left as they are.
        /// </summary>
        protected void Reset()
        {
            LogInfo("Resetting");
            lock (_lock)
            {
                this.StopWaitResponseTimer();
                this.StopInactivityTimer();
                this.StopTransferInactivityTimer();
                _sendSequenceNumber = 0;
                _receiveSequenceNumber = 0;
                _txMaxInfoLengthActual = 128;
                _rxMaxInfoLengthActual = 128;
                _txWindowSizeActual = 1;
                _rxWindowSizeActual = 1;
                _state = DlLayerState.Idle;
                _inputPhBuffer = new List<byte>();
                _rxFrames = new List<HdlcFrame>();
                _rxFramesErrors = false;
            }
            LogInfo("Reset complete");
        }

        /// <summary>
        /// Only valid from `Idle`. The SNRM is sent and the state set to `Connecting` while `_lock`
        /// is held, so a fast reply waits in `PhDataIndication` until the state is in place. From
        /// any other state, the caller gets `NokLocal` through `DoConnectConfirm`.
        /// </summary>
        public virtual void Connect()
        {
            LogInfo("Start Connect");
            lock (_lock)
            {
                if (_state == DlLayerState.Idle)
                {
                    LogDebug("TxMaxInfoLength = {0}", _txMaxInfoLength);
                    LogDebug("RxMaxInfoLength = {0}", _rxMaxInfoLength);
                    LogDebug("TxWindowSize = {0}", _txWindowSize);
                    LogDebug("RxWindowSize = {0}", _rxWindowSize);
                    _attemptNumber = 0;
                    InternalConnect();
                    _state = DlLayerState.Connecting;
                    LogInfo("Connecting...");
                    return;
                }
            }
            LogError("Connect error (state is {0})", _state);
            InternalDoConnectConfirm(ConnectResult.NokLocal);
        }

        /// <summary>
        /// Only valid from `Connected`. Otherwise `DoDisconnectConfirm` is called with `Nok`
        /// outside the lock, and the state is not changed.
        /// </summary>
        public virtual void Disconnect()
        {
            LogInfo("Start Disconnect");
            lock (_lock)
            {
                if (_state == DlLayerState.Connected)
                {
                    _attemptNumber = 0;
                    InternalDisconnect();
                    _state = DlLayerState.Disconnecting;
                    LogInfo("Disconnecting...");
                    return;
                }
            }
            LogError("Disconnect error (state is {0})", _state);
            InternalDoDisconnectConfirm(DisconnectResult.Nok);
        }

        /// <summary>
        /// Wraps the payload in the LLC header and splits it into I-frames, then sends the whole
        /// window back to back. Each send restarts the wait-response timer, so the timeout counts
        /// from the last frame. A payload too long for the negotiated window is reported as an
        /// Error data indication and the state stays `Connected`.
        /// </summary>
        public virtual void DataRequest(byte[] data)
        {
            LogInfo(data, "Data request");
            lock (_lock)
            {
                if (_state == DlLayerState.Connected)
                {
                    _jobTtd = DateTime.UtcNow.Add(_applicationTimeout);
                    byte[] information = LlcSublayerTools.Wrap(230, 230, default(byte), data);
                    try
                    {
                        _txFrames = this.MakeFrames(information);
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogException(ex, ex.Message);
                        InternalDoDataIndication(DataIndicationResult.Error, DataIndicationReason.Response, null);
                        return;
                    }
                    // Response collection starts fresh here, because `_rxFrames` can span several
                    // windows of a single response.
                    _rxFrames = new List<HdlcFrame>();
                    _rxFramesErrors = false;
                    _state = DlLayerState.WaitingResponse;
                    foreach (HdlcFrame item in _txFrames)
                    {
                        SendFrame(item);
                    }
                    return;
                }
            }
            LogError("Invalid state for DataRequest");
            InternalDoDataIndication(DataIndicationResult.Error, DataIndicationReason.Response, null);
        }

        /// <summary>
        /// From `Idle`, a UI frame is sent and the state becomes `WaitingUResponse`, so a reply UI
        /// frame or a timeout ends the job. From `Connected`, the UI frame is sent with no state
        /// change. Any other state gives an Error indication with reason `EventReport`.
        /// </summary>
        public virtual void UDataRequest(byte[] data)
        {
            LogInfo(data, "U-Data request");
            lock (_lock)
            {
                if (_state == DlLayerState.Idle)
                {
                    _jobTtd = DateTime.UtcNow.Add(_applicationTimeout);
                    byte[] information = LlcSublayerTools.Wrap(230, 230, default(byte), data);
                    _state = DlLayerState.WaitingUResponse;
                    this.SendUi(information);
                    return;
                }
                if (_state == DlLayerState.Connected)
                {
                    // unconfirmed data in NRM: a UI frame, no response awaited
                    this.SendUi(LlcSublayerTools.Wrap(230, 230, default(byte), data));
                    return;
                }
            }
            LogError("Invalid state for U-DataRequest");
            InternalDoDataIndication(DataIndicationResult.Error, DataIndicationReason.EventReport, null);
        }

        /// <summary>
        /// Sends a counted RR and moves to `Ping`. An RR answer gives an Ok Ping indication, and
        /// running out of retries gives a Timeout Ping indication. Both paths return to
        /// `Connected`.
        /// </summary>
        public virtual void Ping()
        {
            LogInfo("Ping");
            lock (_lock)
            {
                if (_state == DlLayerState.Connected)
                {
                    _state = DlLayerState.Ping;
                    _attemptNumber = 0;
                    this.TrySendRr();
                    return;
                }
            }
            LogError("Invalid state for Ping");
            InternalDoDataIndication(DataIndicationResult.Error, DataIndicationReason.Ping, null);
        }

        /// <summary>
        /// Largest payload `DataRequest` accepts, derived from the negotiated frame length and
        /// window. With the defaults, 128 * 1 - 3 = 125; with 128 and a window of 3, 381.
        /// </summary>
        public int GetMaxMessageSize()
        {
            lock (_lock)
            {
                return (int)_txMaxInfoLengthActual * (int)_txWindowSizeActual - 3;
            }
        }

        /// <summary>
        /// Splits the information field into I-frames of at most `_txMaxInfoLengthActual` bytes,
        /// each consuming a send sequence number. Every frame but the last is built with
        /// segmentation true and `MakeI` false, and the last with segmentation false and `MakeI`
        /// true. A field longer than one full window throws `InvalidOperationException`.
        /// </summary>
        internal List<HdlcFrame> MakeFrames(byte[] information)
        {
            if (information != null && information.Length > _txMaxInfoLengthActual * _txWindowSizeActual)
            {
                throw new InvalidOperationException("Information too long");
            }

            List<HdlcFrame> result = new List<HdlcFrame>();
            // A null or short field becomes a single frame. A length exactly equal to the frame
            // limit goes through the else branch but still produces one final frame, because the
            // loop condition `0 + 128 < 128` is false.
            if (information == null || information.Length < _txMaxInfoLengthActual)
            {
                HdlcFrame frame = new HdlcFrame(false, _destinationMsap, _sourceMsap, MacControlField.MakeI(_receiveSequenceNumber, true, GetAndIncrementSendSequenceNumber()), information);
                result.Add(frame);
            }
            else
            {
                int i = 0;
                // Example with limit 128 and 300 bytes: the loop emits bytes 0-127 and 128-255 as
                // segmented frames and stops at i = 256, because 384 < 300 is false. The tail step
                // then emits bytes 256-299 as the final frame.
                for (; i + _txMaxInfoLengthActual < information.Length; i += _txMaxInfoLengthActual)
                {
                    HdlcFrame frame = new HdlcFrame(true, _destinationMsap, _sourceMsap, MacControlField.MakeI(_receiveSequenceNumber, false, GetAndIncrementSendSequenceNumber()), information.Skip(i).Take(_txMaxInfoLengthActual));
                    result.Add(frame);
                }
                if (i < information.Length)
                {
                    HdlcFrame frame = new HdlcFrame(false, _destinationMsap, _sourceMsap, MacControlField.MakeI(_receiveSequenceNumber, true, GetAndIncrementSendSequenceNumber()), information.Skip(i).Take(_txMaxInfoLengthActual));
                    result.Add(frame);
                }
            }
            return result;
        }

        /// <summary>
        /// Unwraps the LLC header and checks the destination LSAP (230), the source LSAP (230 or
        /// 231) and quality (zero). An empty or null field counts as Ok with an empty payload. An
        /// unwrap failure returns arguments that raise no event, while a header mismatch yields
        /// `LocalError` with the unwrapped payload.
        /// </summary>
        private InternalCallEventArguments ProcessInformationField(DataIndicationReason reason, byte[] informationField)
        {
            byte[] informationSubfield = new byte[0];
            if (informationField != null && informationField.Length != 0)
            {
                byte da, sa, quality;
                try
                {
                    LlcSublayerTools.Unwrap(informationField, out da, out sa, out quality, out informationSubfield);
                }
                catch (InvalidOperationException ex)
                {
                    LogException(ex, "LLC unwrap exception. Discarded");
                    return new InternalCallEventArguments();
                }

                if (da != 230)
                {
                    LogError("Invalid destination LSAP 0x{0:X2}. Discarded", da);
                    return new InternalCallEventArguments(DataIndicationResult.LocalError, reason, informationSubfield);
                }

                if (sa != 231
                    && sa != 230)
                {
                    LogError("Invalid source LSAP 0x{0:X2}. Discarded", sa);
                    return new InternalCallEventArguments(DataIndicationResult.LocalError, reason, informationSubfield);
                }

                if (quality != default(byte))
                {
                    LogError("Invalid LLC quality 0x{0:X2}. Discarded", quality);
                    return new InternalCallEventArguments(DataIndicationResult.LocalError, reason, informationSubfield);
                }
            }
            return new InternalCallEventArguments(DataIndicationResult.Ok, reason, informationSubfield);
        }

        /// <summary>
        /// Each of these `InternalDo*` wrappers logs around the subclass callback and rethrows its
        /// exceptions, so a failing handler reaches whoever triggered the event, including timer
        /// threads.
        /// </summary>
        private void InternalDoConnectConfirm(ConnectResult result)
        {
            LogInfo("DL connect confirm {0}", result);
            try
            {
                this.DoConnectConfirm(result);
            }
            catch (Exception ex)
            {
                LogException(ex, "DoConnectConfirm exception");
                throw;
            }
            LogDebug("DL connect confirm complete");
        }

        private void InternalDoDisconnectConfirm(DisconnectResult result)
        {
            LogInfo("DL disconnect confirm {0}", result);
            try
            {
                this.DoDisconnectConfirm(result);
            }
            catch (Exception ex)
            {
                LogException(ex, "DoDisconnectConfirm exception");
                throw;
            }
            LogDebug("DL disconnect confirm complete");
        }

        private void InternalDoDisconnectIndication(DisconnectIndicationReason reason)
        {
            LogInfo("DL disconnect indication {0}", reason);
            try
            {
                this.DoDisconnectIndication(reason);
            }
            catch (Exception ex)
            {
                LogException(ex, "DoDisconnectIndication exception");
                throw;
            }
            LogDebug("DL disconnect indication complete");
        }

        private void InternalDoDataIndication(DataIndicationResult result, DataIndicationReason reason, byte[] data)
        {
            LogInfo(data, "DL data indication {0}-{1}", reason, result);
            try
            {
                this.DoDataIndication(result, reason, data);
            }
            catch (Exception ex)
            {
                LogException(ex, "DoDataIndication exception");
                throw;
            }
            LogInfo("DL data indication complete");
        }

        /// <summary>
        /// Empties the receive buffer and the UI flag before sending, so any response is parsed
        /// from a clean start. The transfer-inactivity timer starts before the write and the
        /// wait-response timer only after it succeeds. If `DoPhDataRequest` throws, no response
        /// timeout is armed.
        /// </summary>
        private void InternalDoPhDataRequest(byte[] data)
        {
            LogInfo(data, "PH data request");
            _inputPhBuffer = new List<byte>();
            _wasUiFrameReceived = false;
            this.StartTransferInactivityTimer();
            try
            {
                this.DoPhDataRequest(data);
            }
            catch (Exception ex)
            {
                LogException(ex, "DoPhDataRequest exception");
                throw;
            }
            this.StartWaitResponseTimer();
            LogDebug("PH data request complete");
        }

        /// <summary>
        /// Null or empty chunks return before the inactivity timer is restarted. Complete frames
        /// are then cut from the accumulated buffer and handled one by one under the lock. The
        /// events they produce are raised only after the lock is released.
        /// </summary>
        public virtual void PhDataIndication(byte[] data)
        {
            if (data == null)
            {
                LogDebug("Received PH Data = Null");
                return;
            }
            else if (data.Length == 0)
            {
                LogDebug("Received empty PH Data");
                return;

            }
            LogInfo(data, "Received PH Data");

            StartInactivityTimer();

            List<InternalCallEventArguments> internalCallEventArgumentsList = new List<InternalCallEventArguments>();
            lock (_lock)
            {
                if (_responseInvalidFrame)
                {
                    LogWarning("Data ignored");
                    return;
                }
                _inputPhBuffer.AddRange(data);
                HdlcFrame frame;
                // `TryRead` reports how many bytes it consumed, and 0 means no complete frame is
                // available yet, so the bytes stay buffered for the next chunk.
                int reads = HdlcFrame.TryRead(_inputPhBuffer, out frame);
                if (reads == 0)
                {
                    LogInfo("Waiting for more data");
                    return;
                }
                while (reads != 0 && !_responseInvalidFrame)
                {
                    // The consumed bytes are dropped before handling the frame, so the next
                    // `TryRead` starts at the following frame. The loop also stops as soon as a
                    // frame sets `_responseInvalidFrame`.
                    _inputPhBuffer = new List<byte>(_inputPhBuffer.Skip(reads));
                    internalCallEventArgumentsList.Add(FrameReceived(frame));
                    reads = HdlcFrame.TryRead(_inputPhBuffer, out frame);
                }
            }
            foreach (InternalCallEventArguments internalCallEventArguments in internalCallEventArgumentsList)
            {
                InternalCallEvents(internalCallEventArguments);
            }
        }

        /// <summary>
        /// Raises the stored events in a fixed order: connect confirm, disconnect confirm,
        /// disconnect indication, then the first and second data indications. A data indication is
        /// raised only when both its result and reason are set.
        /// </summary>
        private void InternalCallEvents(InternalCallEventArguments args)
        {
            if (args.ConnectResult.HasValue)
            {
                InternalDoConnectConfirm(args.ConnectResult.Value);
            }
            if (args.DisconnectResult.HasValue)
            {
                InternalDoDisconnectConfirm(args.DisconnectResult.Value);
            }
            if (args.DisconnectIndicationReason.HasValue)
            {
                this.InternalDoDisconnectIndication(args.DisconnectIndicationReason.Value);
            }
            if (args.DataIndicationResult.HasValue)
            {
                if (args.DataIndicationReason.HasValue)
                {
                    this.InternalDoDataIndication(args.DataIndicationResult.Value, args.DataIndicationReason.Value, args.DataIndicationBuffer);
                }
            }

            if (args.DataIndicationResult2.HasValue)
            {
                if (args.DataIndicationReason2.HasValue)
                {
                    this.InternalDoDataIndication(args.DataIndicationResult2.Value, args.DataIndicationReason2.Value, args.DataIndicationBuffer2);
                }
            }
        }

        /// <summary>
        /// Takes the link back to `Idle` and reports a `LocalPhy` disconnect, whatever the previous
        /// state was.
        /// </summary>
        public virtual void PhAbortIndication()
        {
            LogInfo("Received PH abort indication");
            lock (_lock)
            {
                Reset();
            }
            this.InternalDoDisconnectIndication(DisconnectIndicationReason.LocalPhy);
        }

        /// <summary>
        /// Replaces any previous timer with a one-shot timer. A period of -1 ms disables
        /// repetition, so each callback fires once per start.
        /// </summary>
        private void StartTimer(ref Timer timer, TimeSpan timeout, TimerCallback callback)
        {
            lock (_lock)
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
                // The new timer is stored through the `ref` parameter, which is why callers pass
                // the field itself rather than a copy.
                timer = new Timer(callback, null, timeout, new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: -1));
            }
        }

        private void StopTimer(ref Timer timer)
        {
            lock (_lock)
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        private void StartWaitResponseTimer()
        {
            LogDebug("Start Wait-Response Timer");
            this.StartTimer(ref _timerWaitResponse, _timeoutWaitResponse, WaitResponseTimeout);
        }

        private void StopWaitResponseTimer()
        {
            LogDebug("Stop Wait-Response Timer");
            this.StopTimer(ref _timerWaitResponse);
        }

        private void StartInactivityTimer()
        {
            LogDebug("Start Inactivity Timer");
            this.StartTimer(ref _timerInactivity, _timeoutInactivity, InactivityTimeout);
        }

        private void StopInactivityTimer()
        {
            LogDebug("Stop Inactivity Timer");
            this.StopTimer(ref _timerInactivity);
        }

        private void StartTransferInactivityTimer()
        {
            LogDebug("Start TransferInactivity Timer");
            this.StartTimer(ref _timerTransferInactivity, _timeoutTransferInactivity, TransferInactivityTimeout);
        }

        private void StopTransferInactivityTimer()
        {
            LogDebug("Stop TransferInactivity Timer");
            this.StopTimer(ref _timerTransferInactivity);
        }

        /// <summary>
        /// These private overloads forward with a null buffer to the protected virtual loggers.
        /// Those loggers are empty here, so nothing is logged unless a subclass overrides them.
        /// </summary>
        private void LogDebug(string format, params object[] args)
        {
            LogDebug(null, format, args);
        }

        private void LogInfo(string format, params object[] args)
        {
            LogInfo(null, format, args);
        }

        private void LogWarning(string format, params object[] args)
        {
            LogWarning(null, format, args);
        }

        private void LogError(string format, params object[] args)
        {
            LogError(null, format, args);
        }

        private void LogException(Exception ex, string format, params object[] args)
        {
            LogException(null, ex, format, args);
        }

        protected virtual void LogDebug(byte[] buffer, string format, params object[] args)
        {
        }

        protected virtual void LogInfo(byte[] buffer, string format, params object[] args)
        {
        }

        protected virtual void LogWarning(byte[] buffer, string format, params object[] args)
        {
        }

        protected virtual void LogError(byte[] buffer, string format, params object[] args)
        {
        }

        protected virtual void LogException(byte[] buffer, Exception ex, string format, params object[] args)
        {
        }

        /// <summary>
        /// Proposes the configured, not the negotiated, limits in the SNRM information field. It
        /// also restarts the inactivity timer, and each call counts as one connect attempt.
        /// </summary>
        private void InternalConnect()
        {
            _attemptNumber++;
            byte[] information = MacSublayerTools.EncodeConnectInformationField(
                txMaxInfoLength: _txMaxInfoLength,
                rxMaxInfoLength: _rxMaxInfoLength,
                txWindowSize: _txWindowSize,
                rxWindowSize: _rxWindowSize);
            if (information != null)
            {
                LogDebug(information, "Information Field");
            }
            byte[] data = MacSublayerTools.MakeSnrmFrame(_destinationMsap, _sourceMsap, information);
            LogInfo(data, "Send SNRM (attempt {0})", _attemptNumber);
            this.InternalDoPhDataRequest(data);
            this.StartInactivityTimer();
        }

        private void InternalDisconnect()
        {
            _attemptNumber++;
            byte[] data = MacSublayerTools.MakeDiscFrame(_destinationMsap, _sourceMsap);
            LogInfo(data, "Send DISC (attempt {0})", _attemptNumber);
            this.InternalDoPhDataRequest(data);
        }

        /// <summary>
        /// Runs on a timer thread. It clears `_responseInvalidFrame` so that parsing can resume,
        /// then either resends or gives up according to the state. Events are collected under the
        /// lock and raised after it.
        /// </summary>
        private void WaitResponseTimeout(object state)
        {
            LogWarning("WaitResponseTimeout");
            this.StopWaitResponseTimer();
            InternalCallEventArguments internalCallEventArguments = new InternalCallEventArguments();
            lock (_lock)
            {
                _responseInvalidFrame = false;
                switch (_state)
                {
                    case DlLayerState.Connecting:
                        // With the default of 3 retries: `Connect` sends attempt 1, the first two
                        // timeouts resend as attempts 2 and 3, and the third timeout (3 >= 3)
                        // resets and reports `NoResponse`.
                        if (_attemptNumber >= _maxNumberOfRetries)
                        {
                            Reset();
                            internalCallEventArguments.StoreConnectResultArg(ConnectResult.NoResponse);
                        }
                        else
                        {
                            InternalConnect();
                        }
                        break;
                    case DlLayerState.Disconnecting:
                        if (_attemptNumber >= _maxNumberOfRetries)
                        {
                            Reset();
                            internalCallEventArguments.StoreDisconnectResultArg(DisconnectResult.NoResponse);
                        }
                        else
                        {
                            InternalDisconnect();
                        }
                        break;
                    // A failure while checking after the UA is still reported as a connect result,
                    // because `Connected` has not yet been confirmed to the caller.
                    case DlLayerState.CheckMeterData:
                        if (_attemptNumber >= _maxNumberOfRetries)
                        {
                            Reset();
                            internalCallEventArguments.StoreConnectResultArg(ConnectResult.NoResponse);
                        }
                        else
                        {
                            this.TrySendRr();
                        }
                        break;
                    case DlLayerState.Ping:
                        if (_attemptNumber >= _maxNumberOfRetries)
                        {
                            _state = DlLayerState.Connected;
                            internalCallEventArguments.StoreDataIndicationArgs(DataIndicationResult.Timeout, DataIndicationReason.Ping, null);
                        }
                        else
                        {
                            this.TrySendRr();
                        }
                        break;
                    // Data jobs are not limited by `MaxNumberOfRetries`. An RR poll is resent on
                    // each timeout until the `ApplicationTimeout` deadline in `_jobTtd` has
                    // passed.
                    case DlLayerState.WaitingResponse:
                        if (DateTime.UtcNow > _jobTtd)
                        {
                            LogDebug("ApplicationTimeout");
                            _state = DlLayerState.Connected;
                            internalCallEventArguments.StoreDataIndicationArgs(DataIndicationResult.Timeout, DataIndicationReason.Response, null);
                        }
                        else
                        {
                            this.SendRr();
                        }
                        break;
                    // A UI request gets no retry: the first timeout returns to `Idle` with a
                    // Timeout `EventReport` and an empty payload.
                    case DlLayerState.WaitingUResponse:
                        LogDebug("UResponse");
                        _state = DlLayerState.Idle;
                        internalCallEventArguments.StoreDataIndicationArgs(DataIndicationResult.Timeout, DataIndicationReason.EventReport, new byte[0]);
                        break;
                }
            }
            InternalCallEvents(internalCallEventArguments);
        }

        /// <summary>
        /// Only stops the timer and calls `DoInactivity`. The link state is left to the subclass.
        /// </summary>
        private void InactivityTimeout(object state)
        {
            LogWarning("Inactivity timeout");
            this.StopInactivityTimer();
            try
            {
                this.DoInactivity();
            }
            catch (Exception ex)
            {
                LogException(ex, "Inactivity timeout exception");
                throw;
            }
            LogDebug("Inactivity timeout complete");
        }

        private void TransferInactivityTimeout(object state)
        {
            LogWarning("TransferInactivity timeout");
            this.StopTransferInactivityTimer();
            try
            {
                this.DoTransferInactivity();
            }
            catch (Exception ex)
            {
                LogException(ex, "TransferInactivity timeout exception");
                throw;
            }
            LogDebug("TransferInactivity timeout complete");
        }

        /// <summary>
        /// Brackets the serialized frame with a 0x7E byte on each side before handing it to the
        /// physical layer.
        /// </summary>
        private void SendFrame(HdlcFrame frame)
        {
            // Write frame
            List<byte> data = new List<byte>();
            data.Add(0x7E);
            frame.WriteFrame(data);
            data.Add(0x7E);
            this.InternalDoPhDataRequest(data.ToArray());
        }

        /// <summary>
        /// Uncounted RR used to poll or acknowledge. It carries `_receiveSequenceNumber`, so the
        /// peer knows which I-frame to send next.
        /// </summary>
        private void SendRr()
        {
            byte[] data = MacSublayerTools.MakeRrFrame(_destinationMsap, _sourceMsap, _receiveSequenceNumber);
            LogInfo(data, "Send RR");
            this.InternalDoPhDataRequest(data);
        }

        private void SendUi(byte[] information)
        {
            byte[] data = MacSublayerTools.MakeUiFrame(_destinationMsap, _sourceMsap, information);
            LogInfo(data, "Send UI");
            this.InternalDoPhDataRequest(data);
        }

        /// <summary>
        /// Counted variant of `SendRr` for phases bounded by `MaxNumberOfRetries` (check, ping).
        /// Callers zero `_attemptNumber` before the first try.
        /// </summary>
        private void TrySendRr()
        {
            _attemptNumber++;
            byte[] data = MacSublayerTools.MakeRrFrame(_destinationMsap, _sourceMsap, _receiveSequenceNumber);
            LogInfo(data, "Send RR (attempt {0})", _attemptNumber);
            this.InternalDoPhDataRequest(data);
        }

        /// <summary>
        /// Frames marked `HeaderOnly` are still dispatched and are judged later by their handler.
        /// Any other invalid validity, or an unknown control value, stops the parsing loop and
        /// makes later data be ignored until the next wait-response timeout.
        /// </summary>
        private InternalCallEventArguments FrameReceived(HdlcFrame frame)
        {

            if (frame.Validity != HdlcFrameValidity.OK)
            {
                if (frame.Validity == HdlcFrameValidity.HeaderOnly)
                {
                    LogError("Received frame validity = {0}", frame.Validity);
                }
                else
                {
                    LogError("Received frame validity = {0}", frame.Validity);
                    _responseInvalidFrame = true;
                    return new InternalCallEventArguments();
                }
            }
            switch (frame.ControlField.MaskedValue)
            {
                case 0:
                    return IFrameReceived(frame);
                case 1:
                    return RrFrameReceived(frame);
                case 5:
                    return RnrFrameReceived();
                case 99:
                    return UaFrameReceived(frame);
                case 15:
                    return DmFrameReceived();
                case 135:
                    return FrmrFrameReceived();
                case 3:
                    return UiFrameReceived(frame);
                default:
                    LogError("Received invalid frame");
                    _responseInvalidFrame = true;
                    return new InternalCallEventArguments();
            }

        }

        /// <summary>
        /// Accepted only in `WaitingResponse`. The acknowledgement must equal
        /// `_sendSequenceNumber`, meaning every frame sent has been received. Otherwise the link
        /// resets and a protocol-error disconnect indication is raised.
        /// </summary>
        private InternalCallEventArguments IFrameReceived(HdlcFrame frame)
        {
            LogInfo("I-frame received");
            if (_state != DlLayerState.WaitingResponse)
            {
                LogWarning("Unexpected response. Ignored");
                return new InternalCallEventArguments();
            }
            if (frame.ControlField.ReceiveSequenceNumber != _sendSequenceNumber)
            {
                LogError("Invalid ReceiveSequenceNumber in frame");
                Reset();
                return new InternalCallEventArguments(DisconnectIndicationReason.ProtocolError);
            }

            // Only an intact frame carrying the expected sequence number is kept. A gap or a
            // damaged frame just marks the window, so the final frame can request retransmission
            // from `_receiveSequenceNumber`.
            if (frame.Validity != HdlcFrameValidity.OK
                || frame.ControlField.SendSequenceNumber != _receiveSequenceNumber)
            {
                _rxFramesErrors = true;
            }
            else
            {
                _rxFrames.Add(frame);
                IncrementReceiveSequenceNumber();
            }

            // Only the final-bit frame ends a window. Earlier frames in the window just accumulate
            // and return no event.
            if (frame.ControlField.IsPoolFinal)
            {
                this.StopWaitResponseTimer();
                // A segmented final frame means more windows follow. The RR both acknowledges and
                // asks for the next window, and `_rxFrames` keeps growing until an unsegmented
                // final frame.
                if (frame.Segmentation)
                {
                    if (DateTime.UtcNow > _jobTtd)
                    {
                        LogDebug("ApplicationTimeout");
                        _state = DlLayerState.Connected;
                        return new InternalCallEventArguments(DataIndicationResult.Timeout, DataIndicationReason.Response, null);
                    }
                    else
                    {
                        SendRr();
                        _rxFramesErrors = false;
                        return new InternalCallEventArguments();
                    }
                }
                if (_rxFramesErrors)
                {
                    if (DateTime.UtcNow > _jobTtd)
                    {
                        LogDebug("ApplicationTimeout");
                        _state = DlLayerState.Connected;
                        return new InternalCallEventArguments(DataIndicationResult.Timeout, DataIndicationReason.Response, null);
                    }
                    else
                    {
                        SendRr();
                        _rxFramesErrors = false;
                        return new InternalCallEventArguments();
                    }
                }

                // The joined information fields of every accepted frame are unwrapped together,
                // because the LLC header sits only at the start of the first segment.
                List<byte> buffer = new List<byte>();
                foreach (HdlcFrame f in _rxFrames)
                {
                    buffer.AddRange(f.Information);
                }
                _state = DlLayerState.Connected;
                return ProcessInformationField(DataIndicationReason.Response, buffer.ToArray());
            }
            return new InternalCallEventArguments();
        }

        /// <summary>
        /// In `CheckMeterData`, the connection is confirmed only when no UI frame arrived since the
        /// last send; otherwise another counted RR is sent. In `WaitingResponse`, the RR tells
        /// which frame the device expects next. In `Ping`, it completes the ping.
        /// </summary>
        private InternalCallEventArguments RrFrameReceived(HdlcFrame frame)
        {
            LogInfo("RR-frame received");
            switch (_state)
            {
                case DlLayerState.CheckMeterData:
                    this.StopWaitResponseTimer();
                    if (_wasUiFrameReceived)
                    {
                        _attemptNumber = 0;
                        this.TrySendRr();
                    }
                    else
                    {
                        _state = DlLayerState.Connected;
                        return new InternalCallEventArguments(ConnectResult.Ok);
                    }
                    break;
                case DlLayerState.WaitingResponse:
                    this.StopWaitResponseTimer();
                    if (DateTime.UtcNow > _jobTtd)
                    {
                        LogDebug("ApplicationTimeout");
                        _state = DlLayerState.Connected;
                        return new InternalCallEventArguments(DataIndicationResult.Timeout, DataIndicationReason.Response, null);
                    }
                    else
                    {
                        bool resultFound = false;
                        // Example with frames numbered 2, 3, 4 and an RR carrying 3: frame 2 is
                        // skipped and frames 3 and 4 are resent in order. An RR carrying 5 matches
                        // none, which is handled below.
                        foreach (HdlcFrame item in _txFrames)
                        {
                            if (frame.ControlField.ReceiveSequenceNumber == item.ControlField.SendSequenceNumber)
                            {
                                resultFound = true;
                            }
                            if (resultFound)
                            {
                                SendFrame(item);
                            }
                        }

                        // No match means the device holds all frames but has no answer ready. The
                        // thread sleeps for `DataNotReadyPause` (5 s by default) while holding
                        // `_lock`, then polls again.
                        if (!resultFound)
                        {
                            Thread.Sleep(_dataNotReadyPause);
                            SendRr();
                        }
                    }
                    break;
                case DlLayerState.Ping:
                    this.StopWaitResponseTimer();
                    _state = DlLayerState.Connected;
                    return new InternalCallEventArguments(DataIndicationResult.Ok, DataIndicationReason.Ping, null);
                default:
                    LogWarning("Ignored");
                    break;
            }
            return new InternalCallEventArguments();
        }

        /// <summary>
        /// No action is taken, so the running wait-response timer decides the next step.
        /// </summary>
        private InternalCallEventArguments RnrFrameReceived()
        {
            LogInfo("RNR-frame received");
            return new InternalCallEventArguments();
        }

        /// <summary>
        /// In `Connecting`, the UA's parameters are decoded, the link limits negotiated and an RR
        /// sent to check for pending meter data before confirming. In `Disconnecting`, a UA
        /// completes the disconnect. A UA without an information field, or one that fails to
        /// decode, returns no event and leaves the state at `Connecting`.
        /// </summary>
        private InternalCallEventArguments UaFrameReceived(HdlcFrame frame)
        {
            LogInfo("UA-frame received");
            switch (_state)
            {
                case DlLayerState.Connecting:
                    this.StopWaitResponseTimer();
                    if (frame.Information == null)
                    {
                        LogWarning("Frame.Information field Is Empty - ignored.");
                        return new InternalCallEventArguments();
                    }
                    _sendSequenceNumber = 0;
                    _receiveSequenceNumber = 0;

                    ushort txMaxInfoLength, rxMaxInfoLength;
                    uint rxWindowSize, txWindowSize;

                    //Decode connect information field
                    try
                    {
                        MacSublayerTools.DecodeConnectInformationField(frame.Information, out txMaxInfoLength, out rxMaxInfoLength, out txWindowSize, out rxWindowSize);
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogException(ex, ex.Message);
                        return new InternalCallEventArguments();
                    }

                    LogDebug("Device TxMaxInfoLength = {0}", txMaxInfoLength);
                    LogDebug("Device RxMaxInfoLength = {0}", rxMaxInfoLength);
                    LogDebug("Device TxWindowSize = {0}", txWindowSize);
                    LogDebug("Device RxWindowSize = {0}", rxWindowSize);

                    // Each direction takes the smaller of what this side asked for and what the
                    // device offers the other way. For example, TxMaxInfoLength 128 against a
                    // device RxMaxInfoLength of 256 gives 128, and TxWindowSize 3 against a device
                    // RxWindowSize of 1 gives 1.
                    _txMaxInfoLengthActual = Math.Min(_txMaxInfoLength, rxMaxInfoLength);
                    _rxMaxInfoLengthActual = Math.Min(_rxMaxInfoLength, txMaxInfoLength);
                    _txWindowSizeActual = Math.Min(_txWindowSize, rxWindowSize);
                    _rxWindowSizeActual = Math.Min(_rxWindowSize, txWindowSize);

                    LogDebug("TxMaxInfoLength = {0}", _txMaxInfoLengthActual);
                    LogDebug("RxMaxInfoLength = {0}", _rxMaxInfoLengthActual);
                    LogDebug("TxWindowSize = {0}", _txWindowSizeActual);
                    LogDebug("RxWindowSize = {0}", _rxWindowSizeActual);

                    _attemptNumber = 0;
                    this.TrySendRr();
                    _state = DlLayerState.CheckMeterData;
                    break;
                case DlLayerState.Disconnecting:
                    Reset();
                    return new InternalCallEventArguments(DisconnectResult.Ok);
                default:
                    LogWarning("Ignored");
                    break;
            }
            return new InternalCallEventArguments();
        }

        /// <summary>
        /// A DM refuses the pending connect or disconnect, and in either case the link resets to
        /// `Idle`. In other states it is only logged.
        /// </summary>
        private InternalCallEventArguments DmFrameReceived()
        {
            LogInfo("DM-frame received");
            switch (_state)
            {
                case DlLayerState.Connecting:
                    Reset();
                    return new InternalCallEventArguments(ConnectResult.Nok);
                case DlLayerState.Disconnecting:
                    Reset();
                    return new InternalCallEventArguments(DisconnectResult.Nok);
                default:
                    LogWarning("Ignored");
                    break;
            }
            return new InternalCallEventArguments();
        }

        /// <summary>
        /// A frame-reject ends the link in every state and is reported as a disconnect indication,
        /// not as a confirm.
        /// </summary>
        private InternalCallEventArguments FrmrFrameReceived()
        {
            LogInfo("FRMR-frame received");
            Reset();
            return new InternalCallEventArguments(DisconnectIndicationReason.InvalidFrameReceivedByDevice);
        }

        /// <summary>
        /// The payload is always reported as an `EventReport`. When the final bit is set, the state
        /// decides the follow-up. In `WaitingResponse` with the deadline passed, the second event
        /// slot adds a Timeout response indication, which is raised after the event report.
        /// </summary>
        private InternalCallEventArguments UiFrameReceived(HdlcFrame frame)
        {
            LogInfo("UI-frame received");
            _wasUiFrameReceived = true;
            InternalCallEventArguments internalCallEventArguments = this.ProcessInformationField(DataIndicationReason.EventReport, frame.Information);
            // Without the final bit, the UI frame only yields its event report and neither stops
            // timers nor changes state.
            if (frame.ControlField.IsPoolFinal)
            {
                switch (_state)
                {
                    case DlLayerState.CheckMeterData:
                    case DlLayerState.Ping:
                        this.StopWaitResponseTimer();
                        SendRr();
                        return internalCallEventArguments;

                    case DlLayerState.WaitingResponse:
                        this.StopWaitResponseTimer();
                        if (DateTime.UtcNow > _jobTtd)
                        {
                            LogDebug("ApplicationTimeout");
                            _state = DlLayerState.Connected;
                            internalCallEventArguments.StoreDataIndicationArgs2(DataIndicationResult.Timeout, DataIndicationReason.Response, null);
                            return internalCallEventArguments;
                        }
                        else
                        {
                            SendRr();
                            return internalCallEventArguments;
                        }

                    // The reply to a UI request from `Idle` ends the job by returning to `Idle`.
                    case DlLayerState.WaitingUResponse:
                        this.StopWaitResponseTimer();
                        _state = DlLayerState.Idle;
                        return internalCallEventArguments;
                    default:
                        return internalCallEventArguments;
                }
            }
            return internalCallEventArguments;
        }
    }
}
