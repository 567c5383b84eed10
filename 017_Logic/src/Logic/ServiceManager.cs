/*
 * Gathers distinct service names in a string set and hands out a copy of them under the reader
 * side of the supplied lock; adding and Clear take no lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
    internal class ServiceManager
    {
        #region private fields

        private readonly HashSet<string> _allServices = new HashSet<string>();

        private readonly ReaderWriterLock _storageLock;

        #endregion

        #region ctor

        public ServiceManager(ReaderWriterLock storageLock)
        {
            _storageLock = storageLock;
        }

        #endregion

        #region public methods

        public void Clear()
        {
            _allServices.Clear();
        }

        #region internal methods

        /// <summary>
        /// Names compare with the default ordinal, case-sensitive string comparer, so "A" and "a"
        /// are kept as two entries.
        /// </summary>
        public void AddNewServiceName(string serviceName)
        {
            if (!_allServices.Contains(serviceName))
            {
                _allServices.Add(serviceName);
            }
        }

        #endregion

        /// <summary>
        /// ToArray copies the set while the lock is held, so the caller's array does not change
        /// with later additions.
        /// </summary>
        public string[] GetAllServicesNames()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return _allServices.ToArray();
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }
        #endregion
    }
}
