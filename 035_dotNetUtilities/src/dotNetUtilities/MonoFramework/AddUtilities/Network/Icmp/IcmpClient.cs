/*
 * Sends and receives ICMP messages over a raw socket bound to one local endpoint, choosing ICMP or
 * ICMPv6 by the endpoint's address family. The constructor binds and starts an asynchronous
 * receive. Each completion parses the datagram into an IcmpPacket, raises Receive, then starts the
 * next receive on the same buffer, so the loop runs until the socket is closed. _tcpSocketSyncRoot
 * serializes the receive calls with Send and Disconnect. Failures inside the loop go to the Error
 * event, while setup and Send throw IcmpClientException.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Add.Utilities
{
    public class IcmpClient : IDisposable
    {
        /// <summary>
        /// Length of the IPv4 header that this code strips from the front of raw IPv4 reads.
        /// </summary>
        private const int IP_HEADER_LENGHT = 20;

        private readonly Socket _tcpSocket;
        private readonly object _tcpSocketSyncRoot = new object();

        /// <summary>
        /// One instance serves the whole listening loop and its buffer is reused by every receive,
        /// so ProcessResponse copies the bytes before parsing them.
        /// </summary>
        private class AsyncContext
        {
            public Socket Socket;
            public const int BufferSize = 4096;
            public readonly byte[] Buffer = new byte[BufferSize];
        }

        public IcmpClient(IPEndPoint localEndPoint)
        {
            if (localEndPoint == null)
            {
                throw new ArgumentNullException("localEndPoint");
            }

            LocalEndPoint = localEndPoint;

            ProtocolType protocolType = (LocalEndPoint.AddressFamily == AddressFamily.InterNetwork) ? ProtocolType.Icmp : ProtocolType.IcmpV6;
            _tcpSocket = new Socket(localEndPoint.AddressFamily, SocketType.Raw, protocolType);

            _tcpSocket.Bind(localEndPoint);
            StartListening();
        }

        ~IcmpClient()
        {
            // Passing false releases nothing; only an explicit Dispose closes the socket.
            Dispose(false);
        }

        public IPEndPoint LocalEndPoint { get; private set; }

        private void RaiseReceive(IPEndPoint remoteEndPoint, IcmpPacket responsePacket)
        {
            var handler = Receive;
            if (handler != null)
            {
                handler(remoteEndPoint, responsePacket);
            }
        }

        private void RaiseError(IPEndPoint remoteEndPoint, string message, params object[] args)
        {
            var handler = Error;
            if (handler != null)
            {
                handler(remoteEndPoint, string.Format(message, args));
            }
        }

        private void StartListening()
        {
            var ctx = new AsyncContext() { Socket = _tcpSocket };

            try
            {
                // BeginReceiveFrom needs an endpoint of the right address family; EndReceiveFrom
                // later replaces it with the sender's address.
                EndPoint remote = LocalEndPoint;
                _tcpSocket.BeginReceiveFrom(ctx.Buffer, 0, AsyncContext.BufferSize, SocketFlags.None, ref remote, ReceiveCallback, ctx);
            }
            catch (SocketException ex)
            {
                throw new IcmpClientException(LocalEndPoint, ex, "Can't start listening");
            }
            catch (ObjectDisposedException ex)
            {
                throw new IcmpClientException(LocalEndPoint, ex, "Can't start listening");
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                EndPoint remote = LocalEndPoint;
                AsyncContext ctx = (AsyncContext)ar.AsyncState;

                int readBytes;
                lock (_tcpSocketSyncRoot)
                {
                    readBytes = ctx.Socket.EndReceiveFrom(ar, ref remote);
                }

                if (readBytes > 0)
                {
                    // Handlers run here on the callback thread before the next receive starts, so
                    // a slow handler delays further reads.
                    ProcessResponse((IPEndPoint)remote, ctx.Buffer, readBytes);
                }

                lock (_tcpSocketSyncRoot)
                {
                    // Re-arming under the lock keeps it from interleaving with a concurrent Send
                    // or Disconnect.
                    ctx.Socket.BeginReceiveFrom(ctx.Buffer, 0, AsyncContext.BufferSize, SocketFlags.None, ref remote, ReceiveCallback, ctx);
                }
            }
            catch (ObjectDisposedException)
            {
                // Если сокет был закрыт
                return;
            }
            catch (Exception ex)
            {
                // After this, no receive is pending, so listening ends; the error text goes to
                // Error handlers.
                RaiseError(LocalEndPoint, "Async receive error: {0}", ex.Message);
            }
        }

        private void ProcessResponse(IPEndPoint remoteEndPoint, byte[] response, int count)
        {
            byte[] icmpPacket;

            // если пришёл ipv4 него нужно отрезать первых 20 байт
            if (remoteEndPoint.AddressFamily == AddressFamily.InterNetwork)
            {
                // A read no longer than the header carries no ICMP bytes and is dropped silently.
                if (count <= IP_HEADER_LENGHT)
                    return;

                // For example, a 28-byte IPv4 read yields an 8-byte ICMP message: a 4-byte header
                // plus 4 data bytes.
                icmpPacket = new byte[count - IP_HEADER_LENGHT];
                Buffer.BlockCopy(response, IP_HEADER_LENGHT, icmpPacket, 0, count - IP_HEADER_LENGHT);
            }
            else
            {
                icmpPacket = new byte[count];
                Buffer.BlockCopy(response, 0, icmpPacket, 0, count);
            }

            IcmpPacket responsePacket;
            try
            {
                // Fewer than four bytes makes parsing throw; such packets are dropped without
                // raising Error.
                responsePacket = new IcmpPacket(icmpPacket);
            }
            catch (Exception)
            {
                return;
            }

            RaiseReceive(remoteEndPoint, responsePacket);
        }

        /// <summary>
        /// A shutdown failure on a timed-out or already closed socket is ignored, so Dispose still
        /// goes on to Close.
        /// </summary>
        public void Disconnect()
        {
            lock (_tcpSocketSyncRoot)
            {
                try
                {
                    // говорим, что больше не собираемся никуда ни отправлять. ни принимать
                    _tcpSocket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // такое возникает, когда сокет отвалился по таймауту
                    return;
                }
                catch (ObjectDisposedException)
                {
                    // если сокет был закрыт
                    return;
                }
            }
        }

        public void Send(IPAddress destinationAddress, IcmpPacket packet, TimeSpan timeOut)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }

            lock (_tcpSocketSyncRoot)
            {
                try
                {
                    // The timeout is set in whole milliseconds on every send; fractions are
                    // truncated.
                    _tcpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)timeOut.TotalMilliseconds);

                    byte[] requestBytes = packet.ToBytes();
                    // ICMP has no ports; 0 is given only because IPEndPoint requires one.
                    _tcpSocket.SendTo(requestBytes, requestBytes.Length, SocketFlags.None, new IPEndPoint(destinationAddress, 0));
                }
                catch (SocketException ex)
                {
                    throw new IcmpClientException(LocalEndPoint, ex, "Can't sent request");
                }
                catch (ObjectDisposedException ex)
                {
                    throw new IcmpClientException(LocalEndPoint, ex, "Can't sent request to disposed socket");
                }
            }
        }

        public event Action<IPEndPoint, IcmpPacket> Receive;
        public event Action<IPEndPoint, string> Error;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The ObjectDisposedException catch in ReceiveCallback covers a receive that completes
        /// after the Close here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
                _tcpSocket.Close();
            }
        }
    }
}
