/*
 * Keeps two sets of short object descriptors, all Data objects and those that are not alarms. They
 * are filled while device types load and read as snapshot arrays under the shared reader lock.
 */
using System.Collections.Generic;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
  # region DataManager
  internal class DataManager
  {
    /// <summary>
    /// Used as a set: the int value is always 0. Duplicates are decided by the Equals and
    /// GetHashCode of x_ShortObjectInfo.
    /// </summary>
    private readonly Dictionary<x_ShortObjectInfo, int> _allDatas = new Dictionary<x_ShortObjectInfo, int>();
    private readonly Dictionary<x_ShortObjectInfo, int> _allNonAlarmDatas = new Dictionary<x_ShortObjectInfo, int>();

    private readonly ReaderWriterLock _storageLock;

    public DataManager(ReaderWriterLock storageLock)
    {
      _storageLock = storageLock;
    }

    /// <summary>
    /// Adds the descriptor only when an equal key is absent, and takes no lock.
    /// </summary>
    public void AddToDataAtBeginning(x_ShortObjectInfo shortObjectInfo)
    {
      if (!_allDatas.ContainsKey(shortObjectInfo))
      {
        _allDatas.Add(shortObjectInfo, 0);
      }
    }

    public void AddToNonAlarmDatasAtBeginning(x_ShortObjectInfo shortObjectInfo)
    {
      if (!_allNonAlarmDatas.ContainsKey(shortObjectInfo))
      {
        _allNonAlarmDatas.Add(shortObjectInfo, 0);
      }
    }

    public x_ShortObjectInfo[] GetAllDatas()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Returns a new array of the keys, so callers can keep or change it without touching the
        // stored set.
        var array = new x_ShortObjectInfo[_allDatas.Count];
        _allDatas.Keys.CopyTo(array, 0);
        return array;
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public x_ShortObjectInfo[] GetAllNonAlarmDatas()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        var array = new x_ShortObjectInfo[_allNonAlarmDatas.Count];
        _allNonAlarmDatas.Keys.CopyTo(array, 0);
        return array;
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }
  }
  # endregion
}
