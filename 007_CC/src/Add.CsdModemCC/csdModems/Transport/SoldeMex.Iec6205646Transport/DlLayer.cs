/*
 * Wraps the DlLayerCore HDLC data-link logic for the transport. PhDataIndication queues each
 * incoming physical-layer block, and one background thread feeds the blocks to the core in arrival
 * order. DataRequest and PhAbortIndication hand their work to thread-pool threads and return at
 * once. Core callbacks for connect, disconnect, data, inactivity and outgoing frames, and all log
 * calls, go to the transport. Received blocks are only processed after Initialize starts the
 * worker thread; Cleanup empties the queue, resets the core and interrupts the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Add.HDLC.DLLayerCore;

namespace SoldeMex.Iec6205646Transport
{
    class DlLayer : DlLayerCore
    {
        private readonly Iec6205646TransportBase _transport;
        /// <summary>
        /// Null until Initialize starts the thread; Cleanup sets it back to null so that a later
        /// Initialize starts a new one.
        /// </summary>
        private Thread _phDataQueueThread;
        private readonly object _phDataQueueLock = new object();
        /// <summary>
        /// Guarded by _phDataQueueLock. Initialize and Cleanup replace it with a new queue, which
        /// drops any blocks still pending from the earlier session.
        /// </summary>
        private Queue<byte[]> _phDataQueue = new Queue<byte[]>();
        /// <summary>
        /// Auto-reset event that wakes the worker after an enqueue; each Set releases one wait.
        /// </summary>
        private readonly AutoResetEvent _phDataQueueEvt = new AutoResetEvent(false);

        public DlLayer(byte[] destinationMsap, byte[] sourceMsap, Iec6205646TransportBase transport)
            : base(destinationMsap, sourceMsap)
        {
            _transport = transport;
        }

        #region Init/cleanup

        public void Initialize()
        {
            // Drops blocks queued before the reset so that a freshly reset core never sees data
            // from the earlier link.
            lock(_phDataQueueLock)
                _phDataQueue = new Queue<byte[]>();

            Reset();

            // A second Initialize keeps the thread that is already running rather than starting
            // another.
            if (_phDataQueueThread == null)
            {
                _phDataQueueThread = new Thread(PhDataQueueThread){ IsBackground = true };
                _phDataQueueThread.Start();
            }
        }

        public void Cleanup()
        {
            lock(_phDataQueueLock)
                _phDataQueue = new Queue<byte[]>();

            Reset();

            if (_phDataQueueThread != null)
            {
                // Interrupt raises ThreadInterruptedException in the worker at its next blocking
                // wait. The worker catches it and leaves its loop.
                _phDataQueueThread.Interrupt();
                _phDataQueueThread = null;
            }
        }
        #endregion

        #region Callbacks

        protected override void DoInactivity()
        {
            _transport.DlInactivity();
        }

        protected override void DoTransferInactivity()
        {
            _transport.DlTransferInactivity();
        }

        protected override void DoConnectConfirm(ConnectResult result)
        {
            _transport.DlConnectConfirm(result);
        }

        protected override void DoDisconnectConfirm(DisconnectResult result)
        {
            _transport.DlDisconnectConfirm(result);
        }

        protected override void DoDisconnectIndication(DisconnectIndicationReason reason)
        {
            _transport.DlDisconnectIndication(reason);
        }

        protected override void DoDataIndication(DataIndicationResult result, DataIndicationReason reason, byte[] data)
        {
            _transport.DlDataIndication(result, reason, data);
        }

        protected override void DoPhDataRequest(byte[] data)
        {
            _transport.DlPhDataRequest(data);
        }
        #endregion

        #region log0

        protected override void LogDebug(byte[] buffer, string format, params object[] args)
        {
            // The formatted message is followed by the buffer as hyphen-separated hex, for example
            // bytes 0x7E,0xA0 give "7E-A0"; a null buffer adds nothing after the space.
            _transport.DlLogDebug("{0} {1}",
                string.Format(format, args),
                buffer == null ? string.Empty : BitConverter.ToString(buffer));
        }

        protected override void LogInfo(byte[] buffer, string format, params object[] args)
        {
            _transport.DlLogInfo("{0} {1}",
                string.Format(format, args), 
                buffer == null ? string.Empty : BitConverter.ToString(buffer));
        }

        protected override void LogWarning(byte[] buffer, string format, params object[] args)
        {
            _transport.DlLogWarning("{0} {1}",
                string.Format(format, args), 
                buffer == null ? string.Empty : BitConverter.ToString(buffer));
        }

        protected override void LogError(byte[] buffer, string format, params object[] args)
        {
            _transport.DlLogError("{0} {1}",
                string.Format(format, args),
                buffer == null ? string.Empty : BitConverter.ToString(buffer));
        }

        protected override void LogException(byte[] buffer, Exception ex, string format, params object[] args)
        {
            _transport.DlLogException(ex, "{0} {1}",
                string.Format(format, args),
                buffer == null ? string.Empty : BitConverter.ToString(buffer));
        }
        #endregion

        #region PhLayer

        public override void PhAbortIndication()
        {
             // Runs the core abort on a pool thread so the caller is not blocked. The catch logs
             // errors, because an exception left unhandled on a pool thread would end the process.
             ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    base.PhAbortIndication();
                }
                catch (Exception ex)
                {
                    LogException(null, ex, "PhAbortIndication error");
                }
            });
        }

        public override void PhDataIndication(byte[] data)
        {
            lock (_phDataQueueLock)
            {
                // Set is called inside the lock after the enqueue, so the worker always finds the
                // block when it wakes.
                _phDataQueue.Enqueue(data);
                _phDataQueueEvt.Set();
            }
        }

        private void PhDataQueueThread()
        {
            LogInfo(null, "PhDataQueueThread start");

            try
            {
                while (true)
                {
                    // The 500 ms timeout means the queue is checked at least twice a second even
                    // if a signal is missed.
                    _phDataQueueEvt.WaitOne(500, false);

                    lock (_phDataQueueLock)
                    {
                        // Drains every queued block in FIFO order while holding the lock.
                        // base.PhDataIndication runs under the lock, so a producer calling
                        // PhDataIndication waits until the drain finishes.
                        while (_phDataQueue.Any())
                        {
                            var d = _phDataQueue.Dequeue();

                            try
                            {
                                base.PhDataIndication(d);
                            }
                            catch (Exception ex)
                            {
                                // The catch is per block, so one failing block is logged and the
                                // thread goes on with the next.
                                LogException(null, ex, "PhDataIndication error");
                            }
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ThreadAbortException)
            {
            }

            // Reached only after Cleanup interrupts the thread or the thread is aborted.
            LogInfo(null, "PhDataQueueThread stopped");
        }
        #endregion

        #region DlLayer

        public override void DataRequest(byte[] data)
        {
            // Returns before the core handles the data; errors from the core are logged here and
            // never reach the caller.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    base.DataRequest(data);
                }
                catch (Exception ex)
                {
                    LogException(null, ex, "DataRequest error");
                }
            });
        }

        #endregion
    }
}
