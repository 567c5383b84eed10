using System;

namespace Add.Interfaces.Windows
{
    /// <summary>
    /// Data stored by a service (DataAddedEventArgs).
    /// </summary>
    [Serializable]
    public class StoredData
    {
    }
}
