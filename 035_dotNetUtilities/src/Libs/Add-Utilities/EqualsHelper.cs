using System.Linq;
using System.Collections.Generic;

namespace Add.Utilities
{
	public static class EqualsHelper
	{
		/// <summary>
		/// Сравнение двух списков по значениям
		/// </summary>
		/// <param name="firstIList">Первый элемент, необходимый для сравнения</param>
		/// <param name="secondIList">Второй элемент, необходимый для сравнения</param>
		/// <param name="withSorting">Предварительно отсортировать список (внимание: T должен наследовать IComparable</param>
		/// <returns>
		/// Если оба значения одинаковы, то true, иначе false.
		/// </returns>
		public static bool CompareByVal<T>(IList<T> firstIList, IList<T> secondIList, bool withSorting)
		{
			// Static Equals is true for the same reference or for both null.
			if (Equals(firstIList, secondIList))
			{
				return true;
			}

			// Here at most one side is null.
			if (firstIList == null || secondIList == null)
			{
				return false;
			}

			if (firstIList.Count != secondIList.Count)
			{
				return false;
			}

			IList<T> firstIListSorted;
			IList<T> secondIListSorted;
			// Sorting works on copies, so the caller's lists keep their order. Sort uses the
			// default comparer and throws InvalidOperationException when T is not comparable.
			// Duplicates still count: 1,1,2 differs from 1,2,2.
			if (withSorting)
			{
				var firstIListSortedL = new List<T>(firstIList);
				firstIListSortedL.Sort();
				firstIListSorted = firstIListSortedL;

				var secondIListSortedL = new List<T>(secondIList);
				secondIListSortedL.Sort();
				secondIListSorted = secondIListSortedL;
			}
			else
			{
				firstIListSorted = firstIList;
				secondIListSorted = secondIList;
			}

			for (int i = 0; i != firstIListSorted.Count; i++)
			{
				// Static Equals also accepts null elements on either side.
				if (!Equals(firstIListSorted[i], secondIListSorted[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Сравнение двух списков по значениям
		/// </summary>
		/// <param name="firstIList">Первый элемент, необходимый для сравнения</param>
		/// <param name="secondIList">Второй элемент, необходимый для сравнения</param>
		/// <returns>
		/// Если оба значения одинаковы, то true, иначе false.
		/// </returns>
		public static bool CompareByVal<T>(IList<T> firstIList, IList<T> secondIList)
		{
			return CompareByVal(firstIList, secondIList, withSorting: false);
		}

		/// <summary>
		/// Сравнение двух массивов по значениям
		/// </summary>
		public static bool CompareArray<T>(T[] firstArray, T[] secondArray)
		{
			// Arrays implement IList<T>, so the null and length checks apply here as well.
			return CompareByVal(firstArray, secondArray);
		}

		/// <summary>
		/// Сравнение двух списков по ссылкам
		/// </summary>
		/// <param name="firstIList">Первый элемент, необходимый для сравнения</param>
		/// <param name="secondIList">Второй элемент, необходимый для сравнения</param>
		/// <param name="withSorting">Предварительно отсортировать список (внимание: T должен наследовать IComparable</param>
		/// <returns>
		/// Если оба значения одинаковы, то true, иначе false.
		/// </returns>
		public static bool CompareByRef<T>(IList<T> firstIList, IList<T> secondIList, bool withSorting) 
			where T : class
		{
			if (Equals(firstIList, secondIList))
			{
				return true;
			}

			if (firstIList == null || secondIList == null)
			{
				return false;
			}

			if (firstIList.Count != secondIList.Count)
			{
				return false;
			}

			IList<T> firstIListSorted;
			IList<T> secondIListSorted;
			if (withSorting)
			{
				var firstIListSortedL = new List<T>(firstIList);
				// Sorting orders by value. The reference check below then matches only if elements
				// that compare equal end up in the same order in both copies.
				firstIListSortedL.Sort();
				firstIListSorted = firstIListSortedL;

				var secondIListSortedL = new List<T>(secondIList);
				secondIListSortedL.Sort();
				secondIListSorted = secondIListSortedL;
			}
			else
			{
				firstIListSorted = firstIList;
				secondIListSorted = secondIList;
			}

			for (int i = 0; i != firstIListSorted.Count; i++)
			{
				// Element identity, not value, decides the result.
				if (!ReferenceEquals(firstIListSorted[i], secondIListSorted[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Сравнение двух списков по ссылкам
		/// </summary>
		/// <param name="firstIList">Первый элемент, необходимый для сравнения</param>
		/// <param name="secondIList">Второй элемент, необходимый для сравнения</param>
		/// <returns>
		/// Если оба значения одинаковы, то true, иначе false.
		/// </returns>
		public static bool CompareByRef<T>(IList<T> firstIList, IList<T> secondIList) 
			where T : class
		{
			return CompareByRef(firstIList, secondIList, withSorting: false);
		}


        /// <summary>
        /// Сравнение двух списков, элементами которого, могут являться null'ы.
        /// </summary>
        public static bool NullableSequenceEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (Equals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Order matters. Null elements are compared by the default equality comparer.
            return first.SequenceEqual(second);

        }
	}
}
