/*
 * Joins up to maxCount items of a sequence with a delimiter when ToString is called. A null
 * sequence gives an empty string, and the defaults are ", " with int.MaxValue as the limit.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Add.Utilities
{
	public class EnumerableStringBuilder<T>
	{
		private readonly IEnumerable<T> _enumerable;
		private readonly string _delimiter;
		private readonly int _maxCount;

		public EnumerableStringBuilder(IEnumerable<T> enumerable)
			: this(enumerable, ", ", int.MaxValue) { }

		public EnumerableStringBuilder(IEnumerable<T> enumerable, string delimiter)
			: this(enumerable, delimiter, int.MaxValue) { }
		
		public EnumerableStringBuilder(IEnumerable<T> enumerable, string delimiter, int maxCount)
		{
			_enumerable = enumerable;
			_delimiter = delimiter;
			_maxCount = maxCount;
		}

		public override string ToString()
		{
			if (_enumerable == null)
			{
				return string.Empty;
			}

			var stringBuilder = new StringBuilder();
			int count = 0;
			foreach (T item in _enumerable.TakeWhile(item => count++ < _maxCount))
			{
				stringBuilder.Append(item);
				stringBuilder.Append(_delimiter);
			}
			if (count > 0)
			{
				// Drops the delimiter left after the last item: items 1, 2, 3 with maxCount 2
				// build "1, 2, " and end as "1, 2".
				stringBuilder.Length -= _delimiter.Length;
			}
			return stringBuilder.ToString();
		}
	}
}
