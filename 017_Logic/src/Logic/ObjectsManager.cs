/*
 * Collects distinct x_ShortObjectInfo entries as the keys of a dictionary whose values are always
 * 0, and returns them either whole or filtered. Adding and Clear take no lock. Each read takes the
 * reader side of the supplied ReaderWriterLock and returns a fresh array, so callers never hold
 * the live key collection. Which entries count as duplicates depends on the equality
 * x_ShortObjectInfo gives the dictionary.
 */
using System.Collections.Generic;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
    internal class ObjectsManager
    {
        private readonly Dictionary<x_ShortObjectInfo, int> _allObjects = new Dictionary<x_ShortObjectInfo, int>();
        private readonly ReaderWriterLock _storageLock;

        public ObjectsManager(ReaderWriterLock storageLock)
        {
            _storageLock = storageLock;
        }

        /// <summary>
        /// Adding an entry that is already present is silently ignored, so repeated calls with
        /// equal objects keep a single key.
        /// </summary>
        public void AddToObjectsAtBeginning(x_ShortObjectInfo shortObjectInfo)
        {
            if (!_allObjects.ContainsKey(shortObjectInfo))
            {
                _allObjects.Add(shortObjectInfo, 0);
            }
        }

        public void Clear()
        {
            _allObjects.Clear();
        }

        public x_ShortObjectInfo[] GetAllObjects()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var allObjects = new x_ShortObjectInfo[_allObjects.Count];
                _allObjects.Keys.CopyTo(allObjects, 0);
                return allObjects;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Scans every key and keeps those whose Category matches; no match gives an empty array. A
        /// call with an int literal, such as GetAllObjects(3), binds here and not to the ushort
        /// overload.
        /// </summary>
        public x_ShortObjectInfo[] GetAllObjects(int category)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var objByCategory = new List<x_ShortObjectInfo>();
                foreach (var obj in _allObjects.Keys)
                {
                    if (obj.Category == category)
                    {
                        objByCategory.Add(obj);
                    }
                }
                return objByCategory.ToArray();
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Chosen only when the argument is typed ushort, e.g. a ushort variable holding 3; it
        /// filters on class_id with the same linear scan.
        /// </summary>
        public x_ShortObjectInfo[] GetAllObjects(ushort classId)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var objByCategory = new List<x_ShortObjectInfo>();
                foreach (var obj in _allObjects.Keys)
                {
                    if (obj.class_id == classId)
                    {
                        objByCategory.Add(obj);
                    }
                }
                return objByCategory.ToArray();
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }
    }
}
