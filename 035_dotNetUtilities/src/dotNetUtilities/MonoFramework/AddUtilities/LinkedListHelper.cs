/*
 * Adds stack-like pops at either end of a LinkedList<T>. Each pop reads the end value before
 * removing that node, and throws ArgumentNullException for a null list or
 * InvalidOperationException for an empty one instead of failing on First or Last.
 */
using System;
using System.Collections.Generic;

namespace Add.Utilities
{
	public static class LinkedListHelper
    {
        public static T PopFirst<T>(this LinkedList<T> instance)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (instance.Count == 0)
				throw new InvalidOperationException("Trying to remove an item from the empty LinkedList.");

			T result = instance.First.Value;
			instance.RemoveFirst();
			return result;
		}

		public static T PopLast<T>(this LinkedList<T> instance)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (instance.Count == 0)
				throw new InvalidOperationException("Trying to remove an item from the empty LinkedList.");

			T result = instance.Last.Value;
			instance.RemoveLast();
			return result;
		}
    }
}
