using System;

namespace Add.Utilities
{
	public static class OptExtension
	{
		/// <summary>
		/// The value, or null where it equals <paramref name="none"/> (the value that stands for "not set").
		/// </summary>
		public static T? Opt<T>(this T value, T none) where T : struct, IEquatable<T>
		{
			return value.Equals(none) ? (T?)null : value;
		}
	}
}
