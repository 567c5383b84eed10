/*
 * Event arguments carrying one StoredData item in a public, writable field.
 */
using System;

namespace Add.Interfaces.Windows
{
    public class DataAddedEventArgs : EventArgs
    {
        public StoredData Data;

        public DataAddedEventArgs(StoredData data)
        {
	      this.Data = data; 
        }
    }
}
