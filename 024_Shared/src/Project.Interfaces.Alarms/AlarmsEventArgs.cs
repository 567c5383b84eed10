/*
 * Carries a batch of alarms to event handlers; the sequence is kept as given and is not copied.
 */
using System;
using System.Collections.Generic;

namespace Add.Interfaces
{
    public class AlarmsEventArgs : EventArgs
    {
        public AlarmsEventArgs(IEnumerable<Alarm> alarms)
        {
            Alarms = alarms;
        }

        public IEnumerable<Alarm> Alarms { get; private set; }
    }
}
