/*
 * Holds two separate sets of x_ShortObjectInfo, one of all registers and one of non-alarm
 * registers, each kept as dictionary keys with a dummy 0 value. Each add method fills only its own
 * set, so an entry meant for both must be added to both. Adding and Clear take no lock. The two
 * getters take the reader side of the supplied lock and return copies.
 */
using System.Collections.Generic;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
    internal class RegistersManager
    {
        #region private fields

        private readonly Dictionary<x_ShortObjectInfo, int> _allRegisters = new Dictionary<x_ShortObjectInfo, int>();
        private readonly Dictionary<x_ShortObjectInfo, int> _allNonAlarmRegisters = new Dictionary<x_ShortObjectInfo, int>();

        private readonly ReaderWriterLock _storageLock;

        #endregion

        #region ctor

        public RegistersManager(ReaderWriterLock storageLock)
        {
            _storageLock = storageLock;
        }

        #endregion

        #region public methods

        public void Clear()
        {
            _allRegisters.Clear();
            _allNonAlarmRegisters.Clear();
        }

        #region internal methods

        /// <summary>
        /// An entry equal to one already stored is ignored; only the all-registers set grows.
        /// </summary>
        public void AddRegisterAtBeginning(x_ShortObjectInfo shortObjectInfo)
        {
            if (!_allRegisters.ContainsKey(shortObjectInfo))
            {
                _allRegisters.Add(shortObjectInfo, 0);
            }
        }

        /// <summary>
        /// Fills only the non-alarm set and leaves the all-registers set untouched.
        /// </summary>
        public void AddToNonAlarmRegistersAtBeginning(x_ShortObjectInfo shortObjectInfo)
        {
            if (!_allNonAlarmRegisters.ContainsKey(shortObjectInfo))
            {
                _allNonAlarmRegisters.Add(shortObjectInfo, 0);
            }
        }

        #endregion

        /// <summary>
        /// Copies the keys under the lock into a new array sized to the count; the order is
        /// dictionary enumeration order.
        /// </summary>
        public x_ShortObjectInfo[] GetAllRegisters()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var registers = new x_ShortObjectInfo[_allRegisters.Count];
                _allRegisters.Keys.CopyTo(registers, 0);
                return registers;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        public x_ShortObjectInfo[] GetAllNonAlarmRegisters()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var registers = new x_ShortObjectInfo[_allNonAlarmRegisters.Count];
                _allNonAlarmRegisters.Keys.CopyTo(registers, 0);
                return registers;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        #endregion
    }
}
