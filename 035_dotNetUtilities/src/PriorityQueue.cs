/*
 * Keeps items grouped by priority in a sorted dictionary of FIFO queues, where the reversed
 * comparer puts the highest priority first. Enqueue creates a queue for a new priority on demand.
 * Peek and Dequeue read from the first entry, and Dequeue and Remove drop any priority whose queue
 * becomes empty, so HasItems only needs to check for keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.Utilities
{
	/// <summary>
	/// PriorityQueue
	/// </summary>
	public class PriorityQueue<TPriority, T>
		where TPriority : IComparable
	{
		public bool HasItems
		{
			get { return _priorityToQueue.Any(); }
		}

		public int Count
		{
			get { return _priorityToQueue.Sum(x=>x.Value.Count); }
		}

		public void Clear()
		{
			_priorityToQueue.Clear();
		}

		private class Comparer : IComparer<TPriority>
		{
			public int Compare(TPriority x, TPriority y)
			{
				// Swapping the arguments reverses the order, so with priorities 1 and 5 the items
				// at 5 come out first.
				return y.CompareTo(x);
			}
		}

		private readonly SortedDictionary<TPriority, Queue<T>> _priorityToQueue = new SortedDictionary<TPriority, Queue<T>>(new Comparer());

		public void Enqueue(TPriority priority, T item)
		{
			Queue<T> q;
			if (!_priorityToQueue.TryGetValue(priority, out q))
			{
				q = new Queue<T>();
				_priorityToQueue.Add(priority, q);
			}
			q.Enqueue(item);
		}

		public T Peek()
		{
			if(!_priorityToQueue.Any())
				throw new InvalidOperationException("Queue is empty");
			Queue<T> first = _priorityToQueue.Values.First();
			return first.Peek();
		}

		public T Dequeue()
		{
			if (!_priorityToQueue.Any())
				throw new InvalidOperationException("Queue is empty");
			var first = _priorityToQueue.First();
			T t = first.Value.Dequeue();
			// Dropping the emptied queue keeps every stored key paired with a nonempty queue,
			// which Peek depends on.
			if(!first.Value.Any())
				_priorityToQueue.Remove(first.Key);
			return t;
		}

		public IEnumerable<T> Items
		{
			get
			{
				List<T> result = new List<T>();
				foreach (Queue<T> q in _priorityToQueue.Values)
					result.AddRange(q);
				return result;
			}
		}

		public IEnumerable<T> Remove(Func<T, bool> predicate)
		{
			List<T> result = new List<T>();
			List<TPriority> emptyPriorities = new List<TPriority>();
			foreach (var pair in _priorityToQueue)
			{
				Queue<T> q = pair.Value;
				// Items are copied out, the queue is cleared, and the kept items are re-enqueued,
				// so survivors keep their FIFO order.
				T[] vals = q.ToArray();
				q.Clear();
				foreach (T t in vals)
				{
					if(predicate(t))
						result.Add(t);
					else
						q.Enqueue(t);
				}
				if(!q.Any())
					emptyPriorities.Add(pair.Key);
			}
			// Empty keys are removed only after the loop, because changing the dictionary while
			// enumerating it would throw.
			foreach (var priority in emptyPriorities)
				_priorityToQueue.Remove(priority);
			return result;
		}
	}
}
