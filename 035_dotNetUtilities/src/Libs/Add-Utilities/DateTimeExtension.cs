/*
 * Truncate extensions for DateTime: the unit cases subtract the remainder of the tick count below
 * a boundary, or rebuild the date at the start of a month or year. Every result keeps the original
 * Kind.
 */
using System;

namespace Add.Utilities
{
	/// <summary>
	/// Расширения для типа DateTime
	/// </summary>
	public static class DateTimeExtension
	{
		public static DateTime Truncate(this DateTime dateTime, UnitOfTime unit)
		{
			switch (unit)
			{
				case UnitOfTime.Nanosecond:
					// The Nanosecond case drops the ticks below a whole millisecond: from
					// 10,000,005 ticks it subtracts 10,000,005 % 10,000 = 5, giving 10,000,000.
					return dateTime.Truncate(dateTime.Ticks % TimeSpan.TicksPerMillisecond);

				case UnitOfTime.Millisecond:
					return dateTime.Truncate(dateTime.Ticks % TimeSpan.TicksPerSecond);

				case UnitOfTime.Second:
					return dateTime.Truncate(dateTime.Ticks % TimeSpan.TicksPerMinute);

				case UnitOfTime.Minute:
					return dateTime.Truncate(dateTime.Ticks % TimeSpan.TicksPerHour);

				case UnitOfTime.Hour:
					return dateTime.Truncate(dateTime.Ticks % TimeSpan.TicksPerDay);

				// Day resets to midnight on the first of the month and Month to January 1, unlike
				// the tick-based cases above.
				case UnitOfTime.Day:
					return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, dateTime.Kind);

				case UnitOfTime.Month:
					return new DateTime(dateTime.Year, 1, 1, 0, 0, 0, dateTime.Kind);

				default:
					return dateTime;
			}
		}

		public static DateTime Truncate(this DateTime dateTime, long ticks)
		{
			return new DateTime(dateTime.Ticks - ticks, dateTime.Kind);
		}

		/// <summary>
		/// Удаляет milleseconds из DateTime
		/// </summary>
		/// <param name="dateTime">Текущая дата</param>
		/// <returns>Новый объект</returns>
		[Obsolete("Use Truncate extension")]
		public static DateTime WithoutMsc(this DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
		}

		public static TimeSpan GetAbsoluteDifference(this DateTime dateTime, DateTime other)
		{
			// The result is never negative, and equal dates give TimeSpan.Zero.
			return dateTime > other ? dateTime.Subtract(other) : other.Subtract(dateTime);
		}
	}
}
