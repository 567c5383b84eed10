/*
 * Gives mutual exclusion per key value. A thread that enters a key holds it until it has left as
 * many times as it entered, and other threads entering that key block meanwhile. _lock guards the
 * map of held keys, and each entry records the owning thread, a re-entry count and an event that
 * wakes waiters when the count reaches zero.
 */
using System.Collections.Generic;
using System.Threading;

namespace Add.Utilities
{
    public class KeyLock<T>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<T, EventAndThreadId> _lockedKeys = new Dictionary<T, EventAndThreadId>();

        internal class EventAndThreadId
        {
            public readonly ManualResetEvent Event;
            public readonly int ThreadId;
            public int Count = 1;

            public EventAndThreadId(ManualResetEvent @event, int threadId)
            {
                Event = @event;
                ThreadId = threadId;
            }
        }

        public void EnterLock(T key)
        {
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;

            while (true)
            {
                EventAndThreadId evt;

                lock (_lock)
                {
                    if (_lockedKeys.TryGetValue(key, out evt) == false)
                    {
                        _lockedKeys.Add(key, new EventAndThreadId(new ManualResetEvent(false), currentThreadId));
                        break;
                    }
                    // Re-entry by the owning thread only raises the count, so the owner never
                    // waits on itself.
                    if (evt.ThreadId == currentThreadId)
                    {
                        evt.Count++;
                        break;
                    }
                }
                // Waits outside _lock, then loops because another woken thread may claim the key
                // first. The event stays set, so a stale record returns immediately.
                evt.Event.WaitOne();
            }
        }

        public void LeaveLock(T key)
        {
            lock (_lock)
            {
                EventAndThreadId evt;
                // Unknown keys are ignored. Each call undoes one EnterLock, so two enters need two
                // leaves before waiters wake.
                if (_lockedKeys.TryGetValue(key, out evt) && --evt.Count == 0)
                {
                    _lockedKeys.Remove(key);
                    // Wakes every waiter at once; they race through EnterLock and one of them
                    // wins.
                    evt.Event.Set();
                }
            }
        }
    }
}
