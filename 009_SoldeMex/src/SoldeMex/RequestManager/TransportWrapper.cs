/*
 * Adapts an ITransport to the IDataTransferChannel<int> contract. The constructor subscribes to
 * the transport's events and Cleanup removes them. The handlers decode received bytes into
 * CosemApdu objects and raise them as Response or Error, and pass Message, DeviceId and
 * Disconnected through. Connect turns the transport's BeginConnect into a blocking call by waiting
 * on manual-reset events that the handlers and Disconnect set. SendRequest encodes an APDU and
 * sends it with flags from RequestParams.
 */
using System;
using System.Linq;
using SelraNix;
using Add.InterfacesEx;
using System.Threading;
using Add.Security.Dlms.ClientApplicationLayer;

namespace  SoldeMex.RequestManager
{
    /// <summary>
    /// Transport wrapper
    /// </summary>
    public class TransportWrapper : IDataTransferChannel<int>
    {
        private readonly ITransport _transport;
        private readonly ILogger _logger;
        /// <summary>
        /// Written by TransportConnected and read by Connect after its wait; if the attempt fails,
        /// Connect reports whatever mode the previous connection left here.
        /// </summary>
        private TransportMode _transportMode;

        /// <summary>
        /// Set by TransportConnected, TransportDisconnected and Disconnect respectively; Connect
        /// waits on all three, and Disconnect waits on the second.
        /// </summary>
        private readonly ManualResetEvent _evtConnected = new ManualResetEvent(false);
        private readonly ManualResetEvent _evtDisconnected = new ManualResetEvent(false);
        private readonly ManualResetEvent _evtDisconnect = new ManualResetEvent(false);
        /// <summary>
        /// Used only when the transport is not an IMultiClientTransport; otherwise the transport
        /// holds the client id.
        /// </summary>
        private int _clientId = 0x10;

        /// <summary>
        /// Transport wrapper
        /// </summary>
        /// <param name="transport">Transport</param>
        /// <param name="logger">Logger</param>
        public TransportWrapper(ITransport transport, ILogger logger)
        {
            if (transport == null) throw new ArgumentNullException("transport");
            // The logger is used only by the ClientId setter, when a multi-client transport's
            // client changes.
            _logger = logger;
            _transport = transport;
            // Each handler attached here is detached in Cleanup, which stops the transport's
            // events reaching this wrapper.
            _transport.Connected += TransportConnected;
            _transport.Disconnected += TransportDisconnected;
            _transport.Received += TransportReceived;
            _transport.Error += TransportError;
            _transport.Message += TransportMessage;
            _transport.DeviceId += TransportDeviceId;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Cleanup()
        {
            _transport.Connected -= TransportConnected;
            _transport.Disconnected -= TransportDisconnected;
            _transport.Received -= TransportReceived;
            _transport.Error -= TransportError;
            _transport.Message -= TransportMessage;
            _transport.DeviceId -= TransportDeviceId;
        }

        private void TransportConnected(object sender, OnConnectedEventArgs e)
        {
            _transportMode = e.Mode;
            _evtConnected.Set();
        }

        private void TransportDisconnected(object sender, OnDisconnectedEventArgs e)
        {
            // Set before forwarding, so a thread blocked in Connect or Disconnect is released
            // before subscribers run.
            _evtDisconnected.Set();
            if (Disconnected != null) Disconnected(sender, e);
        }

        private void TransportReceived(object sender, OnReceivedEventArgs e)
        {
            // With no Response subscriber, received data is dropped without decoding, so malformed
            // data raises no Error either.
            if (Response != null)
            {
                CosemApdu apdu = null;
                // Null or empty data skips decoding and raises Response with a null apdu.
                if (e.Data != null && e.Data.Length > 0)
                {
                    try
                    {
                        apdu = CosemApdu.Decode(e.Data);
                    }
                    catch (CosemException ex)
                    {
                        // Decode failures raise Error with the received priority and both other
                        // flags false, then return so no Response follows.
                        if (Error != null) Error(new ErrorArgs<int>(0, ex.Message, new RequestParams(e.Priority, false, false)));
                        return;
                    }
                }
                Response(new ResponseArgs<int>(0, apdu, new RequestParams(e.Priority, false, false)));
            }
        }

        private void TransportError(object sender, OnErrorEventArgs e)
        {
            if (Error != null) Error(new ErrorArgs<int>(0, e.Error.ToString(), new RequestParams(e.Priority, false, false)));
        }

        private void TransportMessage(object sender, OnMessageEventArgs e)
        {
            if (Message != null) Message(sender, e);
        }

        private void TransportDeviceId(object sender, OnMessageEventArgs e)
        {
            if (DeviceId != null) DeviceId(sender, e);
        }

        #region IDataTransferChannel implementation

        /// <summary>
        /// Transport name.
        /// </summary>
        public string Name { get { return _transport.Name; } }
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="stopEvent">Stop event</param>
        /// <param name="flags">Connection flags</param>
        /// <param name="mode">Transport mode</param>
        /// <returns>True, if Connecting was successfull</returns>
        public bool Connect(WaitHandle stopEvent, TransportFlags flags, out TransportMode mode)
        {
            // Clearing all three events first keeps signals left from an earlier connection or
            // disconnect from ending the wait at once.
            _evtDisconnect.Reset();
            _evtDisconnected.Reset();
            _evtConnected.Reset();
            // ITransportEx2 also gets stopEvent, so the transport itself can abandon the attempt.
            if (_transport is ITransportEx2)
                ((ITransportEx2)_transport).BeginConnect(flags, stopEvent);
            else _transport.BeginConnect(flags);
            // WaitAny has no timeout and returns the index of the first signalled handle: 0
            // connected, 1 transport disconnected, 2 Disconnect called, 3 stopEvent. Only 0 counts
            // as success; a Disconnected event during the attempt gives 1 and a false result.
            var result = WaitHandle.WaitAny(new WaitHandle[] { _evtConnected, _evtDisconnected, _evtDisconnect, stopEvent });
            mode = _transportMode;
            return result == 0;
        }
        /// <summary>
        /// Disconnect.
        /// </summary>
        public void Disconnect()
        {
            // Signalling first makes a Connect blocked on another thread return false; the
            // following wait has no timeout and ends only when the transport raises Disconnected.
            _evtDisconnect.Set();
            _transport.BeginDisconnect();
            _evtDisconnected.WaitOne();
        }
        /// <summary>
        /// Client ID
        /// </summary>
        public int ClientId
        {
            // On a multi-client transport the id lives in the transport and the local field is
            // ignored.
            get { return _transport is IMultiClientTransport ? (_transport as IMultiClientTransport).ClientId : _clientId; }
            set
            {
                var ti = _transport as IMultiClientTransport;
                if (ti != null)
                {
                    // Writes and logs only when the id actually changes.
                    if (ti.ClientId != value)
                    {
                        _logger.WriteInfo("Transport Client change from {0} to {1}", ti.ClientId, value);
                        ti.ClientId = value;
                    }
                }
                else
                    _clientId = value;
            }
        }
        /// <summary>
        /// Send request APDU over the transport.
        /// </summary>
        /// <param name="apdu">Request APDU to send</param>
        /// <param name="tag">Tag value</param>
        public void SendRequest(CosemApdu apdu, object tag)
        {
            // A tag that is not RequestParams, null included, means not priority, not broadcast,
            // confirmed.
            var prms = tag as RequestParams ?? new RequestParams(false, false, true);
            try
            {
                // A plain ITransport takes only the priority flag; broadcast and confirmed are not
                // passed.
                if (_transport is ITransportEx)
                    (_transport as ITransportEx).Send(apdu.Encode(), prms.IsPriority, prms.IsBroadcast, prms.IsConfirmed);
                else
                    _transport.Send(apdu.Encode(), prms.IsPriority);
                return;
            }
            catch (ThreadInterruptedException)
            {
                // Rethrown unchanged so an interrupted sending thread still ends; every other
                // exception is wrapped with the original as inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new DataTransferChannelException("Send request exception", ex);
            }
        }

        /// <summary>
        /// Device filter.
        /// </summary>
        public ulong? DeviceSerialFilter { get { return _transport.DeviceSerialFilter; } }

        /// <summary>
        /// Disconnecting done event.
        /// </summary>
        public event EventHandler<OnDisconnectedEventArgs> Disconnected;
        /// <summary>
        /// Server message event.
        /// </summary>
        public event EventHandler<OnMessageEventArgs> Message;
        /// <summary>
        /// Device ID event.
        /// </summary>
        public event EventHandler<OnMessageEventArgs> DeviceId;
        /// <summary>
        /// Asynchronous request result.
        /// </summary>
        public event Action<ResponseArgs<int>> Response;
        /// <summary>
        /// Asynchronous request error event.
        /// </summary>
        public event Action<ErrorArgs<int>> Error;

        #endregion
    }
}
