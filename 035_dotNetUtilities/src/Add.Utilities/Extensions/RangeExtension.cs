namespace Add.Utilities.Extensions
{
	public static class RangeExtension
	{
		/// <summary>
		/// Значение лежит между min и max (inclusive - включая границы)
		/// </summary>
		public static bool Between(this int value, int min, int max, bool inclusive)
		{
			return inclusive ? value >= min && value <= max : value > min && value < max;
		}
	}
}
