/*
 * Provides mutual exclusion by string name across all instances in the process. Constructing a
 * NamedLock blocks until no other instance holds that name, and Dispose releases the name. The
 * static _list holds taken names under _listLock. Waiters subscribe to the static _listChanged
 * event, which Dispose raises so that each waiter rechecks the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Add.Utilities
{
    public class NamedLock : IDisposable
    {
        private readonly string _lockName;
        private readonly AutoResetEvent _listChangedEvt;
        private static readonly object _listLock = new object();
        private static readonly HashSet<string> _list = new HashSet<string>();

        private static event EventHandler _listChanged;

        private void NamedLockListChanged(object sender, EventArgs e)
        {
            _listChangedEvt.Set();
        }

        /// <summary>
        /// Not re-entrant: a thread constructing a second lock with a name it already holds waits
        /// on itself.
        /// </summary>
        public NamedLock(string lockName)
        {
            _lockName = lockName;

            lock (_listLock)
            {
                if (!_list.Contains(_lockName))
                {
                    _list.Add(_lockName);
                }
                else
                {
                    _listChangedEvt = new AutoResetEvent(false);
                    // The subscription happens under the same lock that saw the name held, so no
                    // release can slip in between. An AutoResetEvent set before WaitOne still lets
                    // the wait pass.
                    _listChanged += NamedLockListChanged;
                }
            }

            if (_listChangedEvt != null)
            {
                while (true)
                {
                    // A release of any name wakes every waiter; those whose name is still taken
                    // loop and wait again.
                    _listChangedEvt.WaitOne();

                    lock (_listLock)
                    {
                        if (!_list.Contains(_lockName))
                        {
                            _list.Add(_lockName);
                            _listChanged -= NamedLockListChanged;
                            break;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_listLock)
            {
                _list.Remove(_lockName);

                var handler = _listChanged;

                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
