/*
 * Keeps values with a UTC deadline for each key. Once StartExpiration runs, a worker thread scans
 * the entries every CheckInterval, optionally removes the expired ones, and raises ItemExpired for
 * each expired entry. Every dictionary access goes through _syncRoot; the worker collects expired
 * pairs under that lock and calls handlers only after releasing it. StopExpiration interrupts the
 * worker and waits for it to end, after which StartExpiration may be called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Add.Utilities
{
    public class ExpirationDictionary<TKey, TValue>
    {
        /// <summary>
        /// Guards _dictionary and the removal flag, and is also taken when CheckInterval is set.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Records are class instances, so SetTTD and AddTTL can change a deadline in place through
        /// the indexer.
        /// </summary>
        private readonly Dictionary<TKey, ItemRecord> _dictionary = new Dictionary<TKey, ItemRecord>();

        private TimeSpan _checkInterval;
        private Thread _thread;
        private bool _removeExpiredItems;

        public event EventHandler<DictionaryItemExpiredEventArgs<TKey, TValue>> ItemExpired;

        public TValue this[TKey key]
        {
            get
            {
                lock (_syncRoot)
                {
                    // A missing key makes the Dictionary indexer throw KeyNotFoundException;
                    // TryGetValue is the non-throwing path.
                    return _dictionary[key].Value;
                }
            }
        }

        /// <summary>
        /// The worker reads the interval before each sleep, so a new value applies from the next
        /// pass.
        /// </summary>
        public TimeSpan CheckInterval
        {
            get { return _checkInterval; }
            set { lock (_syncRoot) _checkInterval = value; }
        }

        private bool RemoveExpiredItems
        {
            get { lock (_syncRoot) return _removeExpiredItems; }
            set { lock (_syncRoot) _removeExpiredItems = value; }
        }

        public ExpirationDictionary(TimeSpan checkInterval, bool removeExpiredItems)
        {
            _checkInterval = checkInterval;
            _removeExpiredItems = removeExpiredItems;
        }

        public void StartExpiration()
        {
            // Only one worker may exist per instance; calling this twice without StopExpiration in
            // between throws.
            if (_thread != null)
            {
                throw new InvalidOperationException("Expiration thread is already exists.");
            }

            _thread = new Thread(ExpirationThreadMethod);
            _thread.Start();
        }

        public void StopExpiration()
        {
            if (_thread != null)
            {
                // Interrupt makes the worker's sleep, or any blocking call it is in, throw
                // ThreadInterruptedException, which the worker treats as a normal exit. Join then
                // waits, so no ItemExpired fires after this method returns.
                _thread.Interrupt();
                _thread.Join();
                // Clearing the field lets a later StartExpiration create a fresh thread.
                _thread = null;
            }
        }

        /// <summary>
        /// ttd is compared with DateTime.UtcNow, so it must be a UTC time. For example,
        /// DateTime.UtcNow.AddSeconds(30) is reported about 30 seconds later, within one
        /// CheckInterval.
        /// </summary>
        public void Add(TKey key, TValue value, DateTime ttd)
        {
            lock (_syncRoot)
            {
                if (_dictionary.ContainsKey(key))
                {
                    // The message is formatted with the key, so a duplicate key 5 reads "(5)".
                    throw new ExpirationDictionaryException("Item with the given key ({0}) has already been added.", key);
                }
                _dictionary.Add(key, new ItemRecord() { Value = value, TTD = ttd });
            }
        }

        public bool Remove(TKey key)
        {
            lock (_syncRoot)
            {
                return _dictionary.Remove(key);
            }
        }

        public bool Contains(TKey key)
        {
            lock (_syncRoot)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        public bool SetTTD(TKey key, DateTime ttd)
        {
            lock (_syncRoot)
            {
                if (_dictionary.ContainsKey(key))
                {
                    _dictionary[key].TTD = ttd;
                    return true;
                }
            }

            return false;
        }

        public bool SetTTD(TKey key, TimeSpan lifeTime)
        {
            // The deadline counts from now: a 5-minute lifeTime set at 12:00 UTC gives 12:05.
            return SetTTD(key, DateTime.UtcNow + lifeTime);
        }

        public bool AddTTL(TKey key, TimeSpan lifeTime)
        {
            lock (_syncRoot)
            {
                if (_dictionary.ContainsKey(key))
                {
                    // Extends the stored deadline, not the current time. A TTD of 12:00 plus 5
                    // minutes becomes 12:05 even at 12:03, and a deadline long past can stay in
                    // the past.
                    _dictionary[key].TTD += lifeTime;
                    return true;
                }
            }

            return false;
        }

        public bool TryExtractValue(TKey key, out TValue value)
        {
            lock (_syncRoot)
            {
                // Reading and removing under one lock means two threads extracting the same key
                // get the value at most once.
                if (_dictionary.ContainsKey(key))
                {
                    value = _dictionary[key].Value;
                    _dictionary.Remove(key);

                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_syncRoot)
            {
                if (_dictionary.ContainsKey(key))
                {
                    value = _dictionary[key].Value;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        public IEnumerable<TValue> GetValues()
        {
            lock (_syncRoot)
            {
                // ToArray copies the values while the lock is held, so callers can enumerate the
                // result without locking and don't see later changes.
                return _dictionary.Values.Select(record => record.Value).ToArray();
            }
        }

        public IEnumerable<TKey> GetKeys()
        {
            lock (_syncRoot)
            {
                // A snapshot of the keys, taken under the lock in the same way as GetValues.
                return _dictionary.Keys.Select(key => key).ToArray();
            }
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                _dictionary.Clear();
            }
        }

        private void ExpirationThreadMethod()
        {
            try
            {
                while (true)
                {
                    // Filled under the lock and read after it is released, so handlers run without
                    // holding _syncRoot.
                    List<KeyValuePair<TKey, ItemRecord>> list = new List<KeyValuePair<TKey, ItemRecord>>();
                    EventHandler<DictionaryItemExpiredEventArgs<TKey, TValue>> handler;

                    lock (_syncRoot)
                    {
                        foreach (KeyValuePair<TKey, ItemRecord> itemRecord in _dictionary)
                        {
                            // A deadline equal to the current time counts as expired.
                            if (itemRecord.Value.TTD <= DateTime.UtcNow)
                            {
                                list.Add(itemRecord);
                            }
                        }

                        // With removal off, expired entries stay in the dictionary and are
                        // reported again on every pass until removed or given a later TTD.
                        if (_removeExpiredItems)
                        {
                            foreach (var pair in list)
                            {
                                _dictionary.Remove(pair.Key);
                            }
                        }
                    }

                    // A local copy keeps a concurrent unsubscribe from nulling the delegate
                    // between the check and the calls.
                    handler = ItemExpired;
                    if (handler != null)
                    {
                        foreach (var pair in list)
                        {
                            try
                            {
                                handler(this, new DictionaryItemExpiredEventArgs<TKey, TValue>() { Key = pair.Key, Value = pair.Value.Value });
                            }
                            catch (ThreadInterruptedException)
                            {
                                // Rethrown so that an interrupt arriving during a handler still
                                // stops the worker.
                                throw;
                            }
                            catch (Exception)
                            {
                                // Ошибка обработчика не должна останавливать поток истечения
                            }
                        }
                    }

                    Thread.Sleep(_checkInterval);
                }
            }
            catch (ThreadInterruptedException)
            {
                // Нормальное завершение потока
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped and thrown on the worker thread, which ends
                // expiration.
                throw new ExpirationDictionaryException(ex, "Exception in expiration thread method.");
            }
        }

        private class ItemRecord
        {
            public TValue Value;
            public DateTime TTD;
        }
    }

    public class ExpirationDictionaryException : Exception
    {
        /// <summary>
        /// message is a format string filled from args, so literal braces in it must be doubled.
        /// </summary>
        public ExpirationDictionaryException(string message, params object[] args)
            : base(string.Format(message, args)) { }

        public ExpirationDictionaryException(Exception innerException, string message, params object[] args)
            : base(string.Format(message, args), innerException) { }
    }
}
