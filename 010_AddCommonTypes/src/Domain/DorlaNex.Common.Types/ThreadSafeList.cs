/*
 * Wraps a List<T> behind IList<T> and runs every member under one lock object, so each single call
 * executes exclusively. Sequences of calls, such as reading Count and then indexing, are not
 * atomic as a whole. A subclass can take the protected SyncRoot to group them. Enumeration holds
 * the lock for the whole loop, so other threads block on any member until the loop ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DorlaNex.Common.Types
{
    public class ThreadSafeList<T> : IList<T>
    {
        /// <summary>
        /// Protected so derived classes can lock on the same object. Monitor locks are reentrant,
        /// so nested calls by the holding thread do not deadlock.
        /// </summary>
        protected Object SyncRoot = new Object();
        readonly List<T> _internalList = new List<T>();

        public int IndexOf(T item)
        {
            lock (SyncRoot)
            {
                return _internalList.IndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (SyncRoot)
            {
                _internalList.Insert(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                _internalList.RemoveAt(index);
            }
        }

        public T this[int index]
        {
            get
            {
                lock (SyncRoot)
                {
                    return _internalList[index];
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    _internalList[index] = value;
                }
            }
        }

        public void Add(T item)
        {
            lock (SyncRoot)
            {
                _internalList.Add(item);
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                _internalList.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (SyncRoot)
            {
                return _internalList.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot)
            {
                _internalList.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return _internalList.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            lock (SyncRoot)
            {
                return _internalList.Remove(item);
            }
        }

        /// <summary>
        /// As an iterator, this takes the lock at the first MoveNext and releases it when the loop
        /// finishes or the enumerator is disposed; an undisposed, abandoned enumerator keeps it
        /// held. Changing the list inside the loop on the same thread re-enters the lock, and
        /// List&lt;T&gt; then throws InvalidOperationException. Monitor must be released by the
        /// thread that took it, so an enumeration must stay on one thread.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (SyncRoot)
            {
                foreach (var item in _internalList)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (SyncRoot)
            {
                foreach (var item in _internalList)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The predicate runs while the lock is held, so it must not wait on another thread that
        /// uses this list.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            lock (SyncRoot)
            {
                return _internalList.Find(match);
            }
        }

        /// <summary>
        /// The whole range is added in one locked step, so other threads never see only part of it.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            lock (SyncRoot)
            {
                _internalList.AddRange(collection);
            }
        }
    }
}
