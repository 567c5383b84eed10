/*
 * Keeps three id-to-name tables, for resources, interfaces and object categories, which
 * FillCommonRefs fills from each DevTypeFile it is given and the lookup methods read. Every getter
 * takes the reader side of a ReaderWriterLock handed to the constructor, so one lock instance can
 * be shared with other holders; Clear and FillCommonRefs take no lock here. Name lookups return an
 * empty string for unknown ids. The id lists are new arrays, so callers can keep them after the
 * lock is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
    /// <summary>
    ///     All named references like resource, interface, category
    /// </summary>
    internal class GeneralResources
    {
        #region private fields

        /// <summary>
        /// Supplied from outside; this class only ever enters it in reader mode.
        /// </summary>
        private readonly ReaderWriterLock _storageLock;

        /*! resource contains the name of resource */
        private readonly Dictionary<int, string> _resources = new Dictionary<int, string>();

        /*! resource contains the name of interface */
        private readonly Dictionary<int, string> _interfaces = new Dictionary<int, string>();

        /*! resource contains the name of category*/
        private readonly Dictionary<int, string> _categories = new Dictionary<int, string>();

        #endregion

        #region ctor

        /// <summary>
        /// Stores the given lock as it is; no lock is created here.
        /// </summary>
        public GeneralResources(ReaderWriterLock storageLock)
        {
            _storageLock = storageLock;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Empties all three tables together and acquires no lock.
        /// </summary>
        public void Clear()
        {
            _resources.Clear();
            _interfaces.Clear();
            _categories.Clear();
        }


        /// <summary>
        /// An unknown id gives string.Empty rather than null or an exception, e.g. id 5 with only
        /// ids 1 and 2 stored returns "".
        /// </summary>
        public string GetResourceName(int id)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                string name;
                if (!_resources.TryGetValue(id, out name))
                {
                    name = string.Empty;
                }
                return name;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Copies the keys into a new array sized to the current count while the lock is held; the
        /// order follows dictionary enumeration and is not sorted.
        /// </summary>
        public int[] GetResources()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var resId = new int[_resources.Keys.Count];
                _resources.Keys.CopyTo(resId, 0);
                return resId;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The result has one entry per input id, in the same position, and an unknown id leaves an
        /// empty string in its slot. The inner GetResourceName call takes the reader lock again on
        /// the same thread; ReaderWriterLock counts such nested reader acquisitions, and each one
        /// is matched by its own release. A null resId throws when its Length is read.
        /// </summary>
        public string[] GetResourceNames(int[] resId)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var resources = new string[resId.Length];
                for (var i = 0; i < resId.Length; i++)
                {
                    resources[i] = GetResourceName(resId[i]);
                }
                return resources;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        public string GetInterfaceName(int id)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                string name;
                if (!_interfaces.TryGetValue(id, out name))
                {
                    name = string.Empty;
                }
                return name;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        public int[] GetInterfaces()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var inf = new int[_interfaces.Keys.Count];
                _interfaces.Keys.CopyTo(inf, 0);
                return inf;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Mirrors GetResourceNames for interfaces, e.g. ids {7, 99} with only 7 known give {name
        /// of 7, ""}.
        /// </summary>
        public string[] GetInterfaceNames(int[] interfaceId)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var interfaces = new string[interfaceId.Length];
                for (var i = 0; i < interfaceId.Length; i++)
                {
                    interfaces[i] = GetInterfaceName(interfaceId[i]);
                }
                return interfaces;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Category counterpart of GetResourceName; a missing id also yields an empty string.
        /// </summary>
        public string GetObjCategoryName(int id)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                string name;
                if (!_categories.TryGetValue(id, out name))
                {
                    name = string.Empty;
                }
                return name;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        public int[] GetObjCategories()
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var objCategoryId = new int[_categories.Keys.Count];
                _categories.Keys.CopyTo(objCategoryId, 0);
                return objCategoryId;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        public string[] GetObjCategoryNames(int[] categoryId)
        {
            _storageLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                var objCategoryNames = new string[categoryId.Length];
                for (var i = 0; i < categoryId.Length; i++)
                {
                    objCategoryNames[i] = GetObjCategoryName(categoryId[i]);
                }
                return objCategoryNames;
            }
            finally
            {
                _storageLock.ReleaseReaderLock();
            }
        }

        #region internal methods

        /// <summary>
        /// Merges one file's three reference arrays into the tables. An id already present keeps
        /// its first name, so a later file with the same id but another name does not overwrite it.
        /// Reading Length throws if any of these arrays is null; Utils.DevTypeFileCorrection
        /// replaces such nulls with empty arrays.
        /// </summary>
        public void FillCommonRefs(DevTypeFile dtf)
        {
            for (var i = 0; i < dtf.Resources.Length; i++)
            {
                // The ContainsKey guard keeps Dictionary.Add from throwing on a duplicate id,
                // whether it repeats across files or within one file's array.
                if (!_resources.ContainsKey(dtf.Resources[i].Id))
                {
                    _resources.Add(dtf.Resources[i].Id, dtf.Resources[i].Name);
                }
            }
            for (var i = 0; i < dtf.Interfaces.Length; i++)
            {
                if (!_interfaces.ContainsKey(dtf.Interfaces[i].Id))
                {
                    _interfaces.Add(dtf.Interfaces[i].Id, dtf.Interfaces[i].Name);
                }
            }
            for (var i = 0; i < dtf.Categories.Length; i++)
            {
                if (!_categories.ContainsKey(dtf.Categories[i].Id))
                {
                    _categories.Add(dtf.Categories[i].Id, dtf.Categories[i].Name);
                }
            }
        }

        #endregion

        #endregion
    }
}
