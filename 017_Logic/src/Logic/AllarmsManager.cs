/*
 * Holds two sets of alarm names, filled while device types load, and builds alarm name lists for
 * one device type on demand. Both dictionaries act as sets: entries are added with value 0 and
 * only the keys are ever read. Clear empties them and puts "DeviceConnection" back into each. The
 * read methods hold a reader lock on the ReaderWriterLock passed to the constructor, which is
 * shared with the other managers. GetAlarms and GetAlarmsEx ignore the stored sets and instead ask
 * the given DevTypesManager for one type's Data and register objects, collecting bit-field and
 * code-event names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Add.DevTypeRef.Logic
{
  # region AllarmsManager
  internal class AllarmsManager
  {
    /// <summary>
    /// Alarm names seen across loaded types; GetAllAlarms returns its keys, and the byte value is
    /// always 0.
    /// </summary>
    private readonly Dictionary<string, byte> _allAlarms = new Dictionary<string, byte>();
    /// <summary>
    /// Second name set with the same rules, returned by GetAllAlarmsEx.
    /// </summary>
    private readonly Dictionary<string, byte> _allAlarmsEx = new Dictionary<string, byte>();

    /// <summary>
    /// Lock shared with the sibling managers; it is only taken for reading here.
    /// </summary>
    private readonly ReaderWriterLock _storageLock;

    public AllarmsManager(ReaderWriterLock readerWriterLock)
    {
      _storageLock = readerWriterLock;
    }

    /// <summary>
    /// Adds the name only when it is absent, so repeated descriptions are ignored. No lock is taken
    /// inside.
    /// </summary>
    public void AddNewAllarmAtBeginning(string cosemObjectDescription)
    {
      if (!_allAlarms.ContainsKey(cosemObjectDescription))
      {
        _allAlarms.Add(cosemObjectDescription, 0);
      }
    }

    public void AddNewAllarmExAtBeginning(string cosemObjectDescription)
    {
      if (!_allAlarmsEx.ContainsKey(cosemObjectDescription))
      {
        _allAlarmsEx.Add(cosemObjectDescription, 0);
      }
    }

    /// <summary>
    /// After Clear each set holds exactly one name, "DeviceConnection". Nothing here takes the
    /// lock.
    /// </summary>
    public void Clear()
    {
      _allAlarms.Clear();
      AddNewAllarmAtBeginning("DeviceConnection");
      _allAlarmsEx.Clear();
      AddNewAllarmExAtBeginning("DeviceConnection");
    }

    public string[] GetAllAlarms()
    {
      // The reader lock waits without a timeout. The finally block releases it even if copying
      // throws.
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Returns a new array, so callers can keep or change it without touching the stored set.
        // An empty set gives an empty array.
        var array = new string[_allAlarms.Count];
        _allAlarms.Keys.CopyTo(array, 0);
        return array;
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    public string[] GetAllAlarmsEx()
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        var array = new string[_allAlarmsEx.Count];
        _allAlarmsEx.Keys.CopyTo(array, 0);
        return array;
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Lists one device type's alarm names, without duplicates and in the order first met. Data
    /// objects come first, then register bit fields. Each name goes through a linear List.Contains
    /// check, so the cost grows with the square of the name count.
    /// </summary>
    public string[] GetAlarms(DevTypesManager devTypesManager, string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        var list = new List<string>();
        foreach (var obj in devTypesManager.GetObjectsByClass(producer, typeId, subType1, subType2, (ushort) CosemClassId.Data))
        {
          // Expects every Data-class object of the type to resolve to a Cosem_DataInfo, since the
          // result is cast straight to that type.
          var cosemObject = (Cosem_DataInfo) devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, obj.class_id, obj.ln);
          // A description that begins with "CodeEvent" is itself listed as an alarm name.
          if (cosemObject.Description.StartsWith("CodeEvent") && !list.Contains(cosemObject.Description))
          {
            list.Add(cosemObject.Description);
          }
          if (cosemObject.DataDescr != null && cosemObject.DataDescr.Length >= 1)
          {
            // Only the first data description is read for bit fields, and each field name counts
            // as one alarm.
            if (cosemObject.DataDescr[0].BitField != null && cosemObject.DataDescr[0].BitField.Length != 0)
            {
              for (var index = 0; index < cosemObject.DataDescr[0].BitField.Length; index++)
              {
                var text = cosemObject.DataDescr[0].BitField[index].Name;
                if (!list.Contains(text))
                {
                  list.Add(text);
                }
              }
            }
          }
          // Code events are read only when there is exactly one data description, while the
          // bit-field step above accepts one or more.
          if (cosemObject.DataDescr != null && cosemObject.DataDescr.Length == 1 && cosemObject.DataDescr[0].CodeEvent != null &&
              cosemObject.DataDescr[0].CodeEvent.Length != 0)
          {
            foreach (var codeEventValue in cosemObject.DataDescr[0].CodeEvent)
            {
              if (!list.Contains(codeEventValue.Name))
              {
                list.Add(codeEventValue.Name);
              }
            }
          }
        }
        // Register bit-field names come after all names taken from Data objects.
        foreach (var obj in devTypesManager.GetRegisters(producer, typeId, subType1, subType2))
        {
          var cosemObject = (Cosem_RegisterInfo)devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, obj.class_id, obj.ln);
          if (cosemObject.BitField != null && cosemObject.BitField.Length != 0)
          {
            for (var index = 0; index < cosemObject.BitField.Length; index++)
            {
              var text = cosemObject.BitField[index].Name;
              if (!list.Contains(text))
              {
                list.Add(text);
              }
            }
          }
        }
        return list.ToArray();
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Runs the same walk as GetAlarms but keeps only names flagged with S == "A". A bit field
    /// qualifies if any of its values carries "A", and a code event if its own S is "A".
    /// Descriptions that begin with "CodeEvent" are not added here.
    /// </summary>
    public string[] GetAlarmsEx(DevTypesManager devTypesManager, string producer, int typeId, int subType1, int subType2)
    {
      _storageLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        var list = new List<string>();
        var datas = devTypesManager.GetObjectsByClass(producer, typeId, subType1, subType2, (ushort) CosemClassId.Data);
        foreach (var obj in datas)
        {
          var cosemObject = (Cosem_DataInfo) devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, obj.class_id, obj.ln);
          if (cosemObject.DataDescr != null && cosemObject.DataDescr.Length >= 1)
          {
            if (cosemObject.DataDescr[0].BitField != null && cosemObject.DataDescr[0].BitField.Length != 0)
            {
              for (var index = 0; index < cosemObject.DataDescr[0].BitField.Length; index++)
              {
                var values = cosemObject.DataDescr[0].BitField[index].Values;
                for (var index1 = 0; index1 < values.Length; index1++)
                {
                  // Values not flagged "A" are skipped. At the first "A" value the field name is
                  // added if new, and the inner loop stops either way. Example: values with S = N,
                  // A, A add the name once, at the second value.
                  if (values[index1].S != "A") continue;
                  {
                    var text = cosemObject.DataDescr[0].BitField[index].Name;
                    if (list.Contains(text))
                    {
                      break;
                    }
                    list.Add(text);
                    break;
                  }
                }
              }
            }
          }
          if (cosemObject.DataDescr != null && cosemObject.DataDescr.Length == 1 && cosemObject.DataDescr[0].CodeEvent != null &&
              cosemObject.DataDescr[0].CodeEvent.Length != 0)
          {
            foreach (var codeEventValue in cosemObject.DataDescr[0].CodeEvent)
            {
              // Code events are filtered by their own S flag rather than by a list of values.
              if (codeEventValue.S == "A")
              {
                var text = codeEventValue.Name;
                if (!list.Contains(text))
                {
                  list.Add(text);
                }
              }
            }
          }
        }
        foreach (var obj in devTypesManager.GetRegisters(producer, typeId, subType1, subType2))
        {
          var cosemObject = (Cosem_RegisterInfo)devTypesManager.GetCosemObject(producer, typeId, subType1, subType2, obj.class_id, obj.ln);
          if (cosemObject.BitField != null && cosemObject.BitField.Length != 0)
          {
            for (var index = 0; index < cosemObject.BitField.Length; index++)
            {
              var values = cosemObject.BitField[index].Values;
              for (var index1 = 0; index1 < values.Length; index1++)
              {
                // Register bit fields use the same first-"A" rule as the Data bit fields above.
                if (values[index1].S != "A") continue;
                {
                  var text = cosemObject.BitField[index].Name;
                  if (list.Contains(text))
                  {
                    break;
                  }
                  list.Add(text);
                  break;
                }
              }
            }
          }
        }
        return list.ToArray();
      }
      finally
      {
        _storageLock.ReleaseReaderLock();
      }
    }
  }
  # endregion
}
