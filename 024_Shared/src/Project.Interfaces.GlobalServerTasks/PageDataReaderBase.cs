/*
 * Streams query results to a caller page by page through one shared buffer. A background thread
 * runs Work and fills Page; when the page is full it sets PageFull and waits for PageFree.
 * GetDataPage waits for PageFull or Finished, copies the filled part and sets PageFree, so the two
 * sides take turns on the buffer. PageDataReader supplies Work for a SqlDataReader: Start hands
 * over the connection and command, and FillStruct turns each row into a T. Dispose sets StopWork,
 * stops the thread and closes the reader and connection.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace Add.Interfaces
{
    public abstract class PageDataReaderBase<T> : MarshalByRefObject, IDisposable where T : struct
    {
        protected object Param;
        protected T[] Page;
        protected int CountOnPage;
        protected Exception Ex;
        protected Thread Tr;
        protected readonly TimeSpan LifeTime;
        protected abstract void Work(object cmd);
        /// <summary>
        /// Manual reset: once Dispose sets it, it stays set, so the worker sees it on every later
        /// wait.
        /// </summary>
        protected readonly EventWaitHandle StopWork = new ManualResetEvent(false);
        protected readonly EventWaitHandle Finished = new ManualResetEvent(false);
        /// <summary>
        /// These auto reset events pass the buffer back and forth. PageFree starts signaled so the
        /// first page is filled without waiting for the caller.
        /// </summary>
        protected readonly EventWaitHandle PageFull = new AutoResetEvent(false);
        protected readonly EventWaitHandle PageFree = new AutoResetEvent(true);

        protected PageDataReaderBase(int pageSz, object param, TimeSpan lifeTime)
        {
            LifeTime = lifeTime;
            Param = param;
            Page = new T[pageSz];
        }

        #region Disposing
        private bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// StopWork is set before the disposed check, so a running worker is told to stop even on a
        /// repeated call or from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            StopWork.Set();
            if (!_disposed)
            {
                if (disposing)
                {
                    // Освобождаем управляемые ресурсы
                    try
                    {
                        if (Tr != null)
                        {
                            // Interrupt wakes the worker if it is blocked in a wait, and Join then
                            // waits for it to end. Exceptions from either call are ignored.
                            Tr.Interrupt();
                            Tr.Join();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    ManagedFree();
                }
                // Освобождаем неуправляемые объекты
                UnmanagedFree();
                // Тут укажем, что объект уже удален
                _disposed = true;
            }
        }
        /// <summary>
        /// Runs only when Dispose was not called. It signals StopWork and frees unmanaged resources
        /// but leaves the thread and managed objects alone.
        /// </summary>
        ~PageDataReaderBase()
        {
            Dispose(false);
        }
        #endregion

        #region .NET remoting support
        public override object InitializeLifetimeService()
        {
            var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Only a lease still in its initial state can have its times changed. The lease then
            // lasts an hour and is renewed to at least an hour on each call.
            if (null != lease && System.Runtime.Remoting.Lifetime.LeaseState.Initial == lease.CurrentState)
            {
                var span = TimeSpan.FromHours(1);
                lease.InitialLeaseTime = span;
                lease.SponsorshipTimeout = span;
                lease.RenewOnCallTime = span;
            }
            return lease;
        }
        #endregion 

        protected void StartThread(object cmd)
        {
            // A background thread does not keep the process alive if the reader is never disposed.
            Tr = new Thread(Work) { IsBackground = true };
            Tr.Start(cmd);
        }
        protected virtual void UnmanagedFree()
        {
        }
        protected virtual void ManagedFree()
        {
            if (Tr != null)
            {
                // Gives the worker ten seconds to end, then aborts it.
                if (!Tr.Join(10000))
                {
                    Tr.Abort();
                    Tr.Join();
                }
                Tr = null;
            }
        }
        public T[] GetDataPage(out bool lastPage)
        {
            // Wakes when a page is full or the worker has ended. Finished is then tested without
            // waiting, to tell the caller whether more pages will follow.
            WaitHandle.WaitAny(new WaitHandle[] { PageFull, Finished });
            //очередной раз проверяем состояние потока чтения
            lastPage = Finished.WaitOne(0, false);
            // An error stored by the worker is rethrown here, wrapped in a new exception whose
            // message is the original's full text.
            if (Ex != null)
                throw (new Exception(Ex.ToString(), Ex));
            PageComplete();
            // Copies only the filled slots and resets the count before freeing the buffer, so the
            // worker starts the next page at slot zero.
            var p = new T[CountOnPage];
            Array.Copy(Page, p, CountOnPage);
            CountOnPage = 0;
            PageFree.Set();
            return p;
        }
        /// <summary>
        /// Hook called before the page is copied out; it does nothing here.
        /// </summary>
        protected virtual void PageComplete()
        {
        }
    }

    /// <summary>
    /// Базовый класс для чтения +-одного запроса в стиле page reading.
    /// </summary>
    public abstract class PageDataReader<T> : PageDataReaderBase<T> where T : struct
    {
        /// <summary>
        /// Guards the connection and reader fields, which both the worker thread and Dispose touch.
        /// </summary>
        readonly object _connLock = new object();
        private System.Data.SqlClient.SqlConnection _connection;
        private SqlDataReader _reader;

        protected SqlConnection Connection
        {
            get { lock (_connLock) { return _connection; } }
            set { lock (_connLock) { _connection = value; } }
        }
        protected SqlDataReader Reader
        {
            get { lock (_connLock) { return _reader; } }
            set { lock (_connLock) { _reader = value; } }
        }
        protected PageDataReader(int pageSz, object param, TimeSpan lifeTime)
            : base(pageSz, param, lifeTime)
        {
        }

        /// <summary>
        /// Старт запроса
        /// </summary>
        public void Start(SqlConnection connection, System.Data.SqlClient.SqlCommand cmd)
        {
            Connection = connection;
            cmd.Connection = Connection;
            // The command timeout is LifeTime in whole seconds, the same span the worker waits for
            // the caller between pages.
            cmd.CommandTimeout = (int)LifeTime.TotalSeconds;
            StartThread(cmd);
        }
        /// <summary>
        /// Заполнение одного элемента
        /// </summary>
        protected abstract bool FillStruct(SqlDataReader r, ref T str);
        /// <summary>
        /// Called once when the rows run out, with the next free slot; returning true adds that
        /// element to the last page. By default nothing is added.
        /// </summary>
        protected virtual bool FinishFillStruct(SqlDataReader r, ref T str)
        {
            return false;
        }

        protected override void ManagedFree()
        {
            base.ManagedFree();
            CloseDataAccess();
        }
        protected void CloseDataAccess()
        {
            // Closes the reader before the connection and clears both, ignoring SqlException on
            // close. Monitor lets the same thread re-enter the lock through the properties.
            lock (_connLock)
            {
                try
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                        Reader = null;
                    }
                    if (Connection != null)
                    {
                        Connection.Close();
                        Connection = null;
                    }
                }
                catch (SqlException)
                {
                }
            }
        }

        protected override void Work(object cmd)
        {
            try
            {
                var command = (System.Data.SqlClient.SqlCommand)cmd;
                // Opens the connection only when it is not already open, so a caller may pass an
                // open one.
                if (Connection.State != System.Data.ConnectionState.Open)
                    command.Connection.Open();
                Reader = command.ExecuteReader();
                WaitHandle[] waitHandle = { PageFree, StopWork };
                while (true)
                {
                    // Waits for the caller to take the last page or for a stop request. A timeout
                    // records a TimeoutException, and any result other than PageFree ends the
                    // loop.
                    int index = WaitHandle.WaitAny(waitHandle, LifeTime, false);
                    if (index == WaitHandle.WaitTimeout)
                        Ex = new TimeoutException();
                    if (index != 0)
                        break;
                    // Rows for which FillStruct returns false are skipped, and their slot is
                    // reused for the next row. With a page of 100 and 250 rows, two full pages go
                    // out through PageFull. The remaining 50 rows reach the caller with lastPage
                    // true once Read returns false and Finished is set. With exactly 200 rows, the
                    // third call returns an empty array with lastPage true, unless
                    // FinishFillStruct adds an element.
                    while (CountOnPage < Page.Length)
                    {
                        if (!Reader.Read())
                        {
                            if (FinishFillStruct(Reader, ref Page[CountOnPage]))
                                CountOnPage++;

                            // Returning here leaves the partial page for the caller; the finally
                            // block closes the reader and sets Finished.
                            return;
                        }
                        if (FillStruct(Reader, ref Page[CountOnPage]))
                            CountOnPage++;
                    }
                    PageFull.Set();
                }
            }
            catch (Exception e)
            {
                // The error is kept for GetDataPage to rethrow, rather than ending the thread with
                // it.
                try { Ex = e; }
                catch (Exception) { }
            }
            finally
            {
                // Closes the reader and connection before Finished is set, whether the worker
                // succeeded, failed or was stopped.
                CloseDataAccess();
                Finished.Set();
            }
        }
    }
}
