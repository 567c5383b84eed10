/*
 * Base class that exposes an FTP command as an IAsyncResult. Begin only records the client,
 * callback and user state. Completion goes through Cleanup, either directly or via
 * ProcessException, which stores an exception first. Cleanup disconnects the client, signals the
 * wait handle, marks the command as cleaned up and then invokes the callback. End blocks until the
 * handle is signalled or the command is disposed, then translates a stored exception into
 * FtpClientException when it recognises the type. _locker and the two flags let Cleanup and
 * Dispose each do their work at most once.
 */
namespace Add.Utilities.Ftp.FtpCommands
{
    using System;
    using System.Net;
    using System.Reflection;
    using System.Threading;
// ReSharper disable CatchAllClause

    public abstract class InternalBaseAsyncCommand : IAsyncResult, IDisposable
    {
        /// <summary>
        /// Serialises Cleanup and Dispose so that they never disconnect the client or close the
        /// handle at the same time.
        /// </summary>
        protected readonly object _locker = new object();

// ReSharper disable InconsistentNaming
        protected volatile AsyncCallback _callback;
// ReSharper restore InconsistentNaming
// ReSharper disable InconsistentNaming
        protected volatile bool _isCleanuped;
// ReSharper restore InconsistentNaming
// ReSharper disable InconsistentNaming
        protected volatile bool _isDisposed;
// ReSharper restore InconsistentNaming
// ReSharper disable InconsistentNaming
        protected volatile Exception _exception;
// ReSharper restore InconsistentNaming

        protected ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private volatile object _userState;
        private volatile NetFtpClient.IFtpClient _client;
        private volatile bool _completedSynchronously;
        protected InternalBaseAsyncCommand()
        {
        }

        WaitHandle IAsyncResult.AsyncWaitHandle
        {
            get { return _waitHandle; }
        }

        /// <summary>
        /// A disposed command counts as completed, because its handle is already gone.
        /// </summary>
        bool IAsyncResult.IsCompleted
        {
// ReSharper disable ConvertToAutoPropertyWhenPossible
            get { return _isDisposed || _waitHandle.WaitOne(0, false); }
// ReSharper restore ConvertToAutoPropertyWhenPossible
        }

        object IAsyncResult.AsyncState
        {
// ReSharper disable ConvertToAutoPropertyWhenPossible
            get { return _userState; }
// ReSharper restore ConvertToAutoPropertyWhenPossible
        }

        bool IAsyncResult.CompletedSynchronously
        {
// ReSharper disable ConvertToAutoPropertyWhenPossible
            get { return _completedSynchronously; }
// ReSharper restore ConvertToAutoPropertyWhenPossible
        }

        public NetFtpClient.IFtpClient FtpClient
        {
            get { return _client; }
        }

        /// <summary>
        /// Only stores the values; no work starts here.
        /// </summary>
        protected void Begin(NetFtpClient.IFtpClient client, AsyncCallback callback, object state)
        {
            _client = client;
            _callback = callback;
            _userState = state;
        }

        /// <summary>
        /// Waits in 100 ms steps so that _isDisposed is checked at least that often, and stops
        /// waiting once the command is disposed. Afterwards it rethrows any recorded failure.
        /// </summary>
        public virtual void End()
        {
            while (!_isDisposed && !_waitHandle.WaitOne(100)) ;
            CheckException();
        }

        /// <summary>
        /// Sets the value reported by IAsyncResult.CompletedSynchronously; nothing in this class
        /// resets it.
        /// </summary>
        internal void EndBegin()
        {
            _completedSynchronously = true;
        }

        protected void CheckException()
        {
            if (_exception == null)
            {
                return;
            }

            NetFtpClient.FtpTrace.Debug("Check Exception: {0}.", _exception);

            // Unwraps one TargetInvocationException level. The original recorded exception is
            // still what is attached as the inner exception.
            var ex = _exception is TargetInvocationException ? _exception.InnerException : _exception;

            var commandException = ex as NetFtpClient.FtpCommandException;
            if (commandException != null)
            {
                int code;
                // A numeric reply code becomes the status, e.g. "530" gives
                // FtpStatusCode.NotLoggedIn. A non-numeric code leaves the status Undefined.
                if (int.TryParse(commandException.CompletionCode, out code))
                {
// ReSharper disable RedundantCast
                    throw new FtpClientException(_exception, (FtpStatusCode) code, "Execute ftp async command Error: {0}",
                                                 commandException.CompletionCode);
// ReSharper restore RedundantCast
                }

                throw new FtpClientException(_exception, "Execute ftp async command Error: {0}",
                                             commandException.CompletionCode);
            }

            // The checks run in this order and the first match throws. Types that match none are
            // rethrown as recorded.
            var securityException = ex as NetFtpClient.FtpSecurityNotAvailableException;
            if (securityException != null)
            {
                throw new FtpClientException(_exception, FtpStatusCode.NotLoggedIn, "Ftp security not available Error.");
            }

            var ftpException = ex as NetFtpClient.FtpException;
            if (ftpException != null)
            {
                throw new FtpClientException(_exception, "Execute ftp async command Error.");
            }

            var timeoutException = ex as TimeoutException;
            if (timeoutException != null)
            {
                throw new FtpClientException(_exception, "Execute command Timeout Error.");
            }

            var ioException = ex as System.IO.IOException;
            if (ioException != null)
            {
                throw new FtpClientException(_exception, "Ftp server communication Error.");
            }

            throw _exception;
        }

        protected void ProcessException(Exception ex)
        {
            NetFtpClient.FtpTrace.Warning(ex, "Process Exception.");
            // The exception is stored before Cleanup sets the handle, so a thread woken in End
            // already sees it.
            _exception = ex;
            Cleanup();
        }

        protected void Cleanup()
        {
            NetFtpClient.FtpTrace.Info("Start Cleanup.");

            lock (_locker)
            {
                // Only the first of Cleanup or Dispose does the work. Later calls return at once,
                // so the callback is never invoked twice.
                if (_isCleanuped || _isDisposed)
                {
                    return;
                }

                try
                {
                    if (_client != null)
                    {
                        _client.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    NetFtpClient.FtpTrace.Error(ex, "Failed Disconnect.");

                    // An earlier failure takes priority over a disconnect error.
                    if (_exception == null)
                    {
                        _exception = ex;
                    }
                }

                _waitHandle.Set();
                _isCleanuped = true;
            }

            // Called after the lock is released, so the callback never runs while _locker is held.
            if (_callback != null)
            {
                _callback(this);
            }

            NetFtpClient.FtpTrace.Info("Cleanup successfully.");
        }

        protected virtual void Dispose(bool disposing)
        {
            NetFtpClient.FtpTrace.Info("Disposing Ftp {0}.", GetType().Name);

            lock (_locker)
            {
                if (_isDisposed)
                    return;

                // On the finalizer path, where disposing is false, the client and handle are not
                // touched; only the references are dropped.
                if (disposing)
                {
                    if (_client != null && _client.IsConnected)
                        _client.Disconnect();

                    if (_waitHandle != null)
                        _waitHandle.Close();
                }

                // From here on, End's wait loop exits immediately and IsCompleted reports true.
                _client = null;
                _waitHandle = null;
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InternalBaseAsyncCommand()
        {
            Dispose(false);
        }
    }
}
