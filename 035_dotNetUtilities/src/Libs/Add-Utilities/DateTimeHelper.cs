using System;

namespace Add.Utilities
{
	public static class DateTimeHelper
	{
		/// <summary>
		/// Получает в формате MySql
		/// "'yyyy-MM-ddTHH:mm:ss'"
		/// </summary>
		/// <param name="value">Входное значение</param>
		/// <returns>Возвращает строку, подходящую для написания в Mysql-запросе</returns>
		public static string GetMySqlFormatInQuotes(DateTime value)
		{
			// Parts are not zero-padded: month 3 is written as -3-, not -03-.
			return string.Format("'{0}-{1}-{2}T{3}:{4}:{5}'", value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
		}

		/// <summary>
		/// Максимальная дата из двух.
		/// </summary>
		/// <param name="first">Первая дата.</param>
		/// <param name="second">Вторая дата.</param>
		/// <returns>Максимальная.</returns>
		public static TimeSpan Max(TimeSpan first, TimeSpan second)
		{
			// Equal values return second.
			return (TimeSpan.Compare(first, second) > 0) ? first : second;
		}

		/// <summary>
		/// Минимальная дата из двух.
		/// </summary>
		/// <param name="first">Первая дата.</param>
		/// <param name="second">Вторая дата.</param>
		/// <returns>Минимальная.</returns>
		public static TimeSpan Min(TimeSpan first, TimeSpan second)
		{
			return (TimeSpan.Compare(first, second) < 0) ? first : second;
		}

		/// <summary>
		/// Максимальная дата из двух.
		/// </summary>
		/// <param name="first">Первая дата.</param>
		/// <param name="second">Вторая дата.</param>
		/// <returns>Максимальная.</returns>
		public static DateTime Max(DateTime first, DateTime second)
		{
			return (DateTime.Compare(first, second) > 0) ? first : second;
		}

		/// <summary>
		/// Минимальная дата из двух.
		/// </summary>
		/// <param name="first">Первая дата.</param>
		/// <param name="second">Вторая дата.</param>
		/// <returns>Минимальная.</returns>
		public static DateTime Min(DateTime first, DateTime second)
		{
			return (DateTime.Compare(first, second) < 0) ? first : second;
		}

		/// <summary>
		/// Проверяет находится ли дата в рамках отрезка перехода на зимнее/летнее время +- interval
		/// </summary>
		/// <returns>bool</returns>
		public static bool IsCloseToDaylightChanges(DateTime dateTime, TimeSpan interval)
		{
			// interval is limited to 0 .. 31 days, both ends included.
			if (interval < TimeSpan.Zero)
			{
				throw new InvalidOperationException("Interval must be positive");
			}

			if (interval > new TimeSpan(31, 0, 0, 0))
			{
				throw new InvalidOperationException("Interval must be less than one month");
			}

			// Uses the local time zone of the machine and only the transitions of dateTime.Year.
			// dateTime.Kind is not taken into account.
			var daylightChange = TimeZone.CurrentTimeZone.GetDaylightChanges(dateTime.Year);

			// A start or end equal to MinValue means no transition that year, and the result is
			// then false.
			if (daylightChange.Start > DateTime.MinValue && daylightChange.End > DateTime.MinValue)
			{
				if (dateTime >= daylightChange.Start.Subtract(interval) && dateTime <= daylightChange.Start.Add(interval))
				{
					return true;
				}

				if (dateTime >= daylightChange.End.Subtract(interval) && dateTime <= daylightChange.End.Add(interval))
				{
					return true;
				}
			}

			return false;
		}

		public static string ToXsDateTime(DateTime dateTime)
		{
			// MinValue stands for "no value" and gives an empty string.
			if(dateTime==DateTime.MinValue)
				return string.Empty;
			
			// "s" has no offset, and "Z" is appended whatever the Kind, so the value is expected
			// to be UTC already.
			return dateTime.ToString("s") + "Z";
		}


	}
}
