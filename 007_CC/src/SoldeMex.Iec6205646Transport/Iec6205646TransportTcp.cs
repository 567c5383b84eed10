/*
 * TCP transport that works either as a client connecting out or as a listener waiting for one
 * incoming connection, chosen by TransportConfiguration._mode. Outgoing bytes are written straight
 * to the NetworkStream. The first write for each client starts an asynchronous read loop in
 * OnEndRead that passes every received chunk to PhDataIndication. The loop ends when the peer
 * closes, the client is dropped or a read fails. ListenerTick serves another pattern: it accepts a
 * pending connection, runs ReadEvents on it and disconnects. ListenerStart and ListenerStop manage
 * the single TcpListener shared by both paths.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using Add.Interfaces;
using Add.InterfacesEx;

namespace SoldeMex.Iec6205646Transport
{
    public class Iec6205646TransportTcp : Iec6205646TransportBase
    {
        public Iec6205646TransportTcp()
            : base(new TransportConfigTcp())
        {
        }

        protected int Port
        {
            get
            { return ((TransportConfigTcp) TransportConfiguration).Port; }
            set
            { ((TransportConfigTcp) TransportConfiguration).Port = value; }
        }

        protected IPAddress IpAddress
        {
            // The address string is parsed on every read, so an invalid string throws from
            // IPAddress.Parse at connect time.
            get
            { return IPAddress.Parse(((TransportConfigTcp) TransportConfiguration).Address); }
            set
            { ((TransportConfigTcp) TransportConfiguration).Address = value.ToString(); }
        }

        protected int ListenerPort
        {
            get
            { return ((TransportConfigTcp) TransportConfiguration).ListenerPort; }
            set
            { ((TransportConfigTcp) TransportConfiguration).ListenerPort = value; }
        }

        protected IPAddress ListenerIpAddress
        {
            get
            {
                return ((TransportConfigTcp) TransportConfiguration).ListenerIpAddressValue;
            }
            set
            {
                ((TransportConfigTcp) TransportConfiguration).ListenerIpAddressValue = value;
            }
        }

        protected TransportMode Mode
        {
            get
            { return ((TransportConfigTcp)TransportConfiguration).Mode; }
            set
            { ((TransportConfigTcp)TransportConfiguration).Mode = value; }
        }

        public override string Name
        {
            get { return "IEC 62056-46 TCP"; }
        }

        protected override void OnConnected()
        {
            // Server mode passes the mode in the event arguments; every other mode passes
            // DevType.NullValue.
            DoOnConnected(Mode == TransportMode.Server ? new OnConnectedEventArgs(Mode) : new OnConnectedEventArgs(Add.DevTypeRef.DevType.NullValue));
        }

        protected string MsgIpConnection = " Connecting through IP";
        protected string MsgIpStartListening = " Start listening";
        protected string MsgIpStopListening = " Stop listening";
        protected string MsgConnectionAccepted = "Connection accepted from";
        protected string MsgConnectionClosed = "Connection closed from";

        private TcpClient _client;
        private TcpListener _tcpListener;

        /// <summary>
        /// Reused by every read; the check on _readClient keeps one read outstanding per client.
        /// </summary>
        private readonly byte[] _buffer = new byte[256]; // 256 байт сетевой буфер для получения. 
        /// <summary>
        /// Compared with _client so a new read loop starts only for a client that has none yet.
        /// </summary>
        private TcpClient _readClient; // клиент, для которого запущен цикл чтения

        /// <summary>
        /// Connect blocks until connected. A SocketException is caught in PhConnect and turned into
        /// false.
        /// </summary>
        private bool PhConnectClient()
        {
            var endPoint = new IPEndPoint(IpAddress, Port);
            OnMessage("{0} : {1}", MsgIpConnection, endPoint);
            _client = new TcpClient();
            _client.Connect(IpAddress, Port);
            return true;
        }

        private bool PhConnectListener()
        {
            ListenerStart();
            // Polls every 100 ms until a connection is pending or the stop or disconnect event is
            // set. Only the first connection is accepted; the listener is then stopped.
            while (!_stopClientEvt.WaitOne(0) && !_disconnectEvt.WaitOne(0))
            {
                // обработка пришедших соединений
                if (_tcpListener.Pending())
                {
                    _client = _tcpListener.AcceptTcpClient();
                    var remoteIPEndPoint = (IPEndPoint)_client.Client.RemoteEndPoint;
                    LogInfo("Connection accepted from {0}", remoteIPEndPoint);
                    OnMessage("{0} : {1}", MsgConnectionAccepted, remoteIPEndPoint);
                    ListenerStop();
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        protected override bool PhConnect()
        {
            try
            {
                // An unsupported mode throws NotSupportedException, which is not caught here
                // because only SocketException is handled.
                switch (TransportConfiguration._mode) 
                {
                    case TransportMode.Client://client mode
                        return PhConnectClient();
                    case TransportMode.Listener://server mode
                        return PhConnectListener();
                    default:
                        throw new NotSupportedException(string.Format("Mode {0} not supported", TransportConfiguration._mode));
                }
            }
            catch (SocketException e)
            {
                LogException(e, "SocketException");
            }
            return false;
        }

    protected override bool PrepareConnect()
    {
        return true;
    }

    protected override void PhDisconnect()
    {
        if (_client != null)
        {
            // The closing timer is one-shot, since a period of -1 disables repeats. It captures
            // its own reference so it can dispose itself, and it uses a local copy because _client
            // is cleared right away.
            if (TransportConfiguration._mode == TransportMode.Listener)
            {
                // Из-за дефекта в утилите WINAC-CL, которая закрывает сначала входящий поток, и только затем исходящий, 
                // организуем закрытие не сразу, а через 10 секунд, отдельно от основного потока
                var tmpClient = _client;
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(senderstate =>
                    {
                        try
                        {
                            tmpClient.Close();
                            tmpClient = null;
                        }
                        catch
                        {
                            // тут мы не сообщаем ошибку, потому что мы не в основном потоке
                        }
                        timer.Dispose();
                        timer = null;
                    }, null, TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(-1));
            }
            else
            {
                    _client.Close();
            }
            // With _client null, a pending OnEndRead returns at its first check instead of
            // reading.
            _client = null;
        }

        // The listener is stopped even when no client was accepted; ListenerStop does nothing if
        // none is running.
        if (TransportConfiguration._mode == TransportMode.Listener)
        {
            ListenerStop();
        }
    }

        protected override void PhDataRequest(System.Collections.Generic.IList<byte> data)
        {
            // Requires a connected _client; the read loop is started only after the first write.
            NetworkStream stream = _client.GetStream();
            stream.Write(data.ToArray(), 0, data.Count);
            if (_readClient != _client)
            {
                _readClient = _client;
                // The client is passed as state so a failing read can tell whether it belongs to
                // the current loop.
                stream.BeginRead(_buffer, 0, _buffer.Length, OnEndRead, _client);
            }
        }

        
        private void OnEndRead(IAsyncResult result)
        {
            // The read is abandoned without EndRead once the client is gone or disconnected.
            if ((_client == null) || (!_client.Connected))
            {
                return; // в процессе ожидания завершения приема был разорван сеанс с клиентом и объект TcpClient уничтожен
            }
            try
            {
                // получение принятых байт 
                NetworkStream stream = _client.GetStream();
                int read = stream.EndRead(result);
                if (read > 0)
                {
                    PhDataIndication(_buffer.Take(read).ToArray());
                }
                else
                {
                    // 0 байт: соединение закрыто другой стороной; сообщаем, как при ошибке записи
                    LogWarning("Connection closed by the peer");
                    // A zero-byte read means the peer closed. The data-link layer is told to
                    // abort, and the loop ends without a new read.
                    DlLayer dlLayer = GetDlLayer();
                    if (dlLayer != null)
                    {
                        dlLayer.PhAbortIndication();
                    }
                    return;
                }
                // продолжение чтения до получения еще каких-либо принятых данных или сигнала остановки
                stream.BeginRead(_buffer, 0, _buffer.Length, OnEndRead, result.AsyncState);
            }
            catch (Exception e)
            {
                // _readClient is cleared only when the failed loop belongs to it, so the next
                // PhDataRequest on that client restarts reading.
                if (result.AsyncState == _readClient)
                {
                    _readClient = null;
                }
                LogException(e, "Read exception");
            }
        }

        /// <summary>
        /// Checks for a pending connection once per call without blocking. An accepted client is
        /// served synchronously through ReadEvents and then closed through PhDisconnect.
        /// </summary>
        protected override void ListenerTick()
        {
            try
            {
                if ((_tcpListener != null) && (_tcpListener.Pending()))
                {
                    _client = _tcpListener.AcceptTcpClient();
                    var remoteIPEndPoint = (IPEndPoint)_client.Client.RemoteEndPoint;
                    LogInfo("Connection accepted from {0}", remoteIPEndPoint);
                    OnMessage("{0} : {1}", MsgConnectionAccepted, remoteIPEndPoint);
                    ReadEvents();
                    PhDisconnect();
                    LogInfo("Connection closed {0}", remoteIPEndPoint);
                    OnMessage("{0} : {1}", MsgConnectionClosed, remoteIPEndPoint);
                }
            }
            catch (SocketException exception)
            {
                LogException(exception, "Listening exception");
                // Socket errors are rethrown as InvalidOperationException; other exceptions are
                // rethrown unchanged.
                throw new InvalidOperationException(exception.Message, exception);
            }
            catch (Exception exception)
            {
                LogException(exception, "Listening exception");
                throw;
            }
        }

        protected override void ListenerStart()
        {
            // Any previous listener is stopped first, so only one socket is bound at a time.
            ListenerStop();
            try
            {
                _tcpListener = new TcpListener(ListenerIpAddress, ListenerPort);
                _tcpListener.Start(); // запуск слушающего сокета    
            }
            catch (ArgumentException e)
            {
                LogException(e, "StartListening exception");
                // Argument and socket errors from creating or starting the listener become
                // InvalidOperationException, and _tcpListener keeps the unstarted instance.
                throw new InvalidOperationException(e.Message, e);
            }
            catch (SocketException e)
            {
                LogException(e, "StartListening exception");
                throw new InvalidOperationException(e.Message, e);
            }
            catch (Exception e)
            {
                LogException(e, "StartListening exception");
                throw;
            }
            // Reported only after Start succeeded.
            OnMessage("{0} : {1}", MsgIpStartListening, new IPEndPoint(ListenerIpAddress, ListenerPort));
        }

        protected override void ListenerStop()
        {
            if (_tcpListener != null)
            {
                var endPoint = new IPEndPoint(ListenerIpAddress, ListenerPort);
                OnMessage("{0} : {1}", MsgIpStopListening, endPoint);
                try
                {
                    _tcpListener.Stop();
                }
                catch (ArgumentException e)
                {
                    LogException(e, "StopListening exception");
                    throw new InvalidOperationException(e.Message, e);
                }
                catch (SocketException e)
                {
                    LogException(e, "StopListening exception");
                    throw new InvalidOperationException(e.Message, e);
                }
                catch (Exception e)
                {
                    LogException(e, "StopListening exception");
                    throw;
                }
                finally
                {
                    // The field is cleared even when Stop throws, so later calls do nothing and
                    // ListenerStart can create a new listener.
                    _tcpListener = null;
                }
            }
        }
    }
}
