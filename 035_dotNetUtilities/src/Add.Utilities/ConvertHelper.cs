/*
 * Converts a value to DateTime, then relabels its Kind without shifting time.
 */
using System;

namespace Add.Utilities
{
	public static class ConvertHelper
	{
		public static DateTime ToDateTime(object value, DateTimeKind kind)
		{
			return DateTime.SpecifyKind(Convert.ToDateTime(value), kind);
		}
	}
}
