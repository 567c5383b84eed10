/*
 * Gathers the distinct config names found across loaded device types. Names are added without a
 * lock and read as a snapshot array under the shared reader lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
  # region ConfigsManager
  internal class ConfigsManager
  {
    /// <summary>
    /// A HashSet already ignores duplicate adds, so the set never holds a name twice.
    /// </summary>
    private readonly HashSet<string> _allConfigs = new HashSet<string>();

    private readonly ReaderWriterLock _storageLock;

    public ConfigsManager(ReaderWriterLock storageLock)
    {
      _storageLock = storageLock;
    }

    public void Clear()
    {
      _allConfigs.Clear();
    }

    public void AddNewConfigName(string configName)
    {
      if (!_allConfigs.Contains(configName))
      {
        _allConfigs.Add(configName);
      }
    }

    public string[] GetAllConfigNames()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Copies into a new array; its order follows HashSet enumeration, not insertion.
        return _allConfigs.ToArray();
      }

      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }
  }
  # endregion
}
