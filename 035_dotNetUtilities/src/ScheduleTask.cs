namespace Add.Utilities
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Schedule task<br/>
	/// Each task is based on cron tasks, but it is extended with command textual value
	/// </summary>
	public class ScheduleTask
	{
		#region Fields
		/// <summary>
		/// Standart has five fields starting at minutes. Extended adds a leading seconds field, and
		/// _secondEntry stays null otherwise.
		/// </summary>
		public ScheduleCronType CronType { get; set; }
		/// <summary>
		/// Second schedule entry
		/// </summary>
		private ScheduleEntry _secondEntry;

		/// <summary>
		/// Minute schedule entry
		/// </summary>
		private ScheduleEntry _minuteEntry;

		/// <summary>
		/// Hour schedule entry
		/// </summary>
		private ScheduleEntry _hourEntry;

		/// <summary>
		/// Day schedule entry
		/// </summary>
		private ScheduleEntry _dayEntry;

		/// <summary>
		/// Month schedule entry
		/// </summary>
		private ScheduleEntry _monthEntry;

		/// <summary>
		/// Weekday schedule entry
		/// </summary>
		private ScheduleEntry _weekDayEntry;

		/// <summary>
		/// Schedule task command
		/// </summary>
		private string _command;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task">Task expression</param>
		/// <param name="isOnlyCron">True if task should be without command</param>
		/// <param name="cronType">Cron expression type</param>
		public ScheduleTask(string task, bool isOnlyCron = false, ScheduleCronType cronType = ScheduleCronType.Standart)
		{
			CronType = cronType;
			if (CronType == ScheduleCronType.Extended)
				InitializeExtendedCronScheduleTask(task, isOnlyCron);
			else
			{
				InitializeDefaultScheduleTask(task, isOnlyCron);
			}
		}

		private void InitializeDefaultScheduleTask(string task, bool isOnlyCron)
		{
			// The split limit keeps the command as one string even if it has spaces: "0 12 * * 1
			// run it now" gives the command "run it now". Repeated spaces between fields are
			// ignored.
			string[] parts = task.Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
			switch (parts.Length)
			{
				case 5:
					_command = string.Empty;
					break;
				case 6:
					// isOnlyCron requires a bare schedule with no command.
					if (isOnlyCron)
						throw new ScheduleException("Invalid cron format: {0}", task);
					_command = parts[5];
					break;
				default:
					throw new ScheduleException("Invalid task: {0}", task);
			}

			// Compile task expression
			try
			{
				// Ranges are minute 0-59, hour 0-23, day 1-31, month 1-12 and weekday 0-7, with
				// the weekday folded to 0-6.
				_minuteEntry = new ScheduleEntry(parts[0], 0, 59);
				_hourEntry = new ScheduleEntry(parts[1], 0, 23);
				_dayEntry = new ScheduleEntry(parts[2], 1, 31);
				_monthEntry = new ScheduleEntry(parts[3], 1, 12);
				_weekDayEntry = new ScheduleEntry(parts[4], 0, 7);
				_weekDayEntry.WeekDayCorrection();
			}
			catch (ScheduleException ex)
			{
				throw new ScheduleException(ex, "Invalid task: {0}. {1}", task, ex.Message);
			}
		}

		private void InitializeExtendedCronScheduleTask(string task, bool isOnlyCron)
		{
			string[] parts = task.Split(new[] { ' ' }, 7, StringSplitOptions.RemoveEmptyEntries);
			switch (parts.Length)
			{
				case 6:
					_command = string.Empty;
					break;
				case 7:
					if (isOnlyCron)
						throw new ScheduleException("Invalid cron format: {0}", task);
					_command = parts[6];
					break;
				default:
					throw new ScheduleException("Invalid task: {0}", task);
			}

			// Compile task expression
			try
			{
				_secondEntry = new ScheduleEntry(parts[0], 0, 59);
				_minuteEntry = new ScheduleEntry(parts[1], 0, 59);
				_hourEntry = new ScheduleEntry(parts[2], 0, 23);
				_dayEntry = new ScheduleEntry(parts[3], 1, 31);
				_monthEntry = new ScheduleEntry(parts[4], 1, 12);
				_weekDayEntry = new ScheduleEntry(parts[5], 0, 7);
				_weekDayEntry.WeekDayCorrection();
			}
			catch (ScheduleException ex)
			{
				throw new ScheduleException(ex, "Invalid task: {0}. {1}", task, ex.Message);
			}
		}

		#endregion

		#region Public

		#region GetNextTime

		/// <summary>
		/// Get next task execution time by specified start
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Next task execution time</returns>
		public DateTime GetNextTime(DateTime start)
		{
			// Steps forward one unit, so the result is always later than start. For Standart
			// tasks, seconds and sub-second parts of start are dropped, because the result is
			// rebuilt from fields with second 0.
			start = CronType == ScheduleCronType.Standart ? start.AddMinutes(1) : start.AddSeconds(1);
			int newSecondStart = 0;
			int newMinuteStart = start.Minute;
			int newHourStart = start.Hour;
			int newDayStart = start.Day;
			int newMonthStart = start.Month;
			int newYearStart = start.Year;

			if (_secondEntry != null)
			{
				int secondStart = start.Second;
				newSecondStart = _secondEntry.Next(secondStart);
				if (newSecondStart < 0)
				{
					newSecondStart = _secondEntry.First;
					// Carries into the minute. newMinuteStart may reach 60, which no entry holds,
					// so Next fails and the carry moves on to the hour. Hour 24 carries to the day
					// the same way.
					newMinuteStart++;
				}
			}

			// Find minutes from start to needed minute value
			int newMinStart = this._minuteEntry.Next(newMinuteStart);
			// Each carry resets lower fields to their first values, so the earliest time in the
			// new unit is chosen.
			if (newMinStart < 0)
			{
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHourStart++;
			}

			// Find hours from start to needed hour value
			int newHrStart = this._hourEntry.Next(newHourStart);
			if (newHrStart < 0)
			{
				// New hour is not found, therefore a first possible hour is get and day is incremented
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDayStart++;
			}
			else if (newHrStart > newHourStart)
			{
				// Find some hour greater than hour start, mininute no needed
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
			}

			// Find days from start to needed day value
			int newDyStart = this._dayEntry.Next(newDayStart);
			// A day past the last allowed one rolls into the next month, and December wraps to
			// January of the next year.
			while (newDyStart < 0)
			{
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDyStart = this._dayEntry.First;
				newMonthStart++;
				if (newMonthStart > 12)
				{
					newMonthStart = 1;
					newYearStart++;
				}
			}
			// The day moved forward, so the time restarts from the first allowed values.
			if (newDyStart > newDayStart)
			{
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
			}

			// There are 28-31 days in month, therefore correct a day entry value
			while (newDyStart > DateTime.DaysInMonth(newYearStart, newMonthStart))
			{
				// The day doesn't exist in this month, as with 31 in April. Move to the next month
				// and take the first allowed day.
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDyStart = this._dayEntry.First;
				newMonthStart++;
			}

			// Find months from start to needed month value
			int newMthStart = this._monthEntry.Next(newMonthStart);
			// No allowed month remains this year, so take the first allowed month of the next
			// year.
			if (newMthStart < 0)
			{
				// New month is not found, therefore increment year
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDyStart = this._dayEntry.First;
				newMthStart = this._monthEntry.First;
				newYearStart++;
			}
			else if(newMthStart > newMonthStart)
			{
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDyStart = this._dayEntry.First;
			}

			// There are 28-31 days in month, therefore correct a day entry value
			while (newDyStart > DateTime.DaysInMonth(newYearStart, newMthStart))
			{
				newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
				newMinStart = this._minuteEntry.First;
				newHrStart = this._hourEntry.First;
				newDyStart = this._dayEntry.First;
				// With day 30 and months "*", February fails, so the loop tries later allowed
				// months and then the next year.
				newMthStart = this._monthEntry.Next(newMthStart + 1);
				if (newMthStart < 0)
				{
					newSecondStart = _secondEntry != null ? _secondEntry.First : newSecondStart;
					newMinStart = this._minuteEntry.First;
					newHrStart = this._hourEntry.First;
					newDyStart = this._dayEntry.First;
					newMthStart = this._monthEntry.First;
					newYearStart++;
				}
			}

			// Create new task time
			DateTime res = new DateTime(newYearStart, newMthStart, newDyStart, newHrStart, newMinStart, newSecondStart, 0, start.Kind);
			// Weekday is checked last, against the assembled date. On a mismatch the search
			// restarts from 23:59:59 of that day, and the step forward lands on the next day. This
			// recurses once per skipped day.
			if (this._weekDayEntry.Contains((int)res.DayOfWeek))
				return res;

			// Task is scheduled for non week day, therefore needed task is recursively find
			return GetNextTime(new DateTime(newYearStart, newMthStart, newDyStart, 23, 59, 59, 0, start.Kind));
		}

		#endregion

		#region GetPreviousTime

		/// <summary>
		/// Get previous task execution time by specified start
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Previous task execution time</returns>
		public DateTime GetPreviousTime(DateTime start)
		{
			// Mirrors GetNextTime: step back one unit so the result is always earlier than start.
			start = CronType == ScheduleCronType.Standart ? start.AddMinutes(-1) : start.AddSeconds(-1);
			int newSecondStart = 0;
			int newMinuteStart = start.Minute;
			int newHourStart = start.Hour;
			int newDayStart = start.Day;
			int newMonthStart = start.Month;
			int newYearStart = start.Year;

			if (_secondEntry != null)
			{
				int secondStart = start.Second;
				newSecondStart = _secondEntry.Previous(secondStart);
				if (newSecondStart < 0)
				{
					newSecondStart = _secondEntry.Last;
					// newMinuteStart may become -1. Previous then fails and the borrow continues
					// into the hour.
					newMinuteStart--;
				}
			}

			// Find previous minutes by needed minute value
			int newMinStart = this._minuteEntry.Previous(newMinuteStart);
			if (newMinStart < 0)
			{
				newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
				newMinStart = this._minuteEntry.Last;
				newHourStart--;
			}

			// Find previous hours by needed hour value
			int newHrStart = this._hourEntry.Previous(newHourStart);
			if (newHrStart < 0)
			{
				// New hour is not found, therefore a last possible hour is get and day is decremented
				newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
				newMinStart = this._minuteEntry.Last;
				newHrStart = this._hourEntry.Last;
				newDayStart--;
			}
			else if (newHrStart < newHourStart)
			{
				// Find some hour less than hour start, mininute no needed
				newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
				newMinStart = this._minuteEntry.Last;
			}

			// Repeats until the chosen day exists in the chosen month.
			while (true)
			{
				// Find previous days by needed day value
				int newDyStart = this._dayEntry.Previous(newDayStart);
				if (newDyStart < 0)
				{
					newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
					newMinStart = this._minuteEntry.Last;
					newHrStart = this._hourEntry.Last;
					newDyStart = this._dayEntry.Last;
					newMonthStart--;
					if (newMonthStart < 1)
					{
						newMonthStart = 12;
						newYearStart--;
					}
				}
				else if (newDyStart < newDayStart)
				{
					newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
					newMinStart = this._minuteEntry.Last;
					newHrStart = this._hourEntry.Last;
				}

				// There are 28-31 days in month, therefore correct a day entry value
				if (newDyStart > DateTime.DaysInMonth(newYearStart, newMonthStart))
				{
					// The day is too large for this month, so try the next lower allowed day.
					newDayStart = newDyStart - 1;
					continue;
				}

				// Find previous month by needed month value
				int newMthStart = this._monthEntry.Previous(newMonthStart);
				if (newMthStart < 0)
				{
					newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
					newMinStart = this._minuteEntry.Last;
					newHrStart = this._hourEntry.Last;
					newDyStart = this._dayEntry.Last;
					newMthStart = this._monthEntry.Last;
					newYearStart--;
				}
				else if (newMthStart < newMonthStart)
				{
					newSecondStart = _secondEntry != null ? _secondEntry.Last : newSecondStart;
					newMinStart = this._minuteEntry.Last;
					newHrStart = this._hourEntry.Last;
					newDyStart = this._dayEntry.Last;
				}
				newMonthStart = newMthStart;

				// There are 28-31 days in month, therefore correct a day entry value
				if (newDyStart <= DateTime.DaysInMonth(newYearStart, newMthStart))
				{
					// Create new task time
					DateTime res = new DateTime(newYearStart, newMthStart, newDyStart, newHrStart, newMinStart, newSecondStart, 0, start.Kind);
					if (this._weekDayEntry.Contains((int)res.DayOfWeek))
						return res;
					// On a weekday mismatch, restart from midnight of that day. The step back
					// lands on the previous day.
					return GetPreviousTime(new DateTime(newYearStart, newMthStart, newDyStart, 0, 0, 0, 0, start.Kind));
				}
				// The day doesn't fit the month just chosen, so look for a lower day.
				newDayStart = newDyStart - 1;
			}
		}

		#endregion

		#region GetInverseNextTime

		/// <summary>
		/// Parse next inverse task time by second entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeBySecond(DateTime start)
		{
			if (_secondEntry == null)
				throw new InvalidOperationException("SecondEntry is null. Task setted with standart cron type.");
			// Finds an unscheduled second at or after start's, keeping other fields. If none
			// remains, it takes the first free second of the next minute. MaxValue means every
			// second is scheduled.
			int nextSecond = _secondEntry.InverseNext(start.Second);
			if (nextSecond >= 0)
				return start.AddSeconds(nextSecond - start.Second);
			nextSecond = _secondEntry.InverseFirst;
			if (nextSecond < 0)
				return DateTime.MaxValue;
			return start.AddSeconds(nextSecond - start.Second).AddMinutes(1);
		}

		/// <summary>
		/// Parse next inverse task time by minute entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeByMinute(DateTime start)
		{
			int nextMinute = _minuteEntry.InverseNext(start.Minute);
			if (nextMinute >= 0)
				return start.AddMinutes(nextMinute - start.Minute);
			nextMinute = _minuteEntry.InverseFirst;
			if (nextMinute < 0)
				return DateTime.MaxValue;
			return start.AddMinutes(nextMinute - start.Minute).AddHours(1);
		}

		/// <summary>
		/// Parse next inverse task time by hour entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeByHour(DateTime start)
		{
			int nextHour = _hourEntry.InverseNext(start.Hour);
			if (nextHour >= 0)
				return start.AddHours(nextHour - start.Hour);
			nextHour = _hourEntry.InverseFirst;
			if (nextHour < 0)
				return DateTime.MaxValue;
			return start.AddHours(nextHour - start.Hour).AddDays(1);
		}

		/// <summary>
		/// Parse next inverse task time by day entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeByDay(DateTime start)
		{
			int nextDay = _dayEntry.InverseNext(start.Day);
			// Days start at 1, so > 0 and >= 0 mean the same here.
			if (nextDay > 0)
				return start.AddDays(nextDay - start.Day);
			nextDay = _dayEntry.InverseFirst;
			if (nextDay <= 0)
				return DateTime.MaxValue;
			return start.AddDays(nextDay - start.Day).AddMonths(1);
		}

		/// <summary>
		/// Parse next inverse task time by week day entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeByWeekDay(DateTime start)
		{
			int nextWeekDay = _weekDayEntry.InverseNext((int)start.DayOfWeek);
			if (nextWeekDay >= 0)
				return start.AddDays(nextWeekDay - (int)start.DayOfWeek);
			nextWeekDay = _weekDayEntry.InverseFirst;
			if (nextWeekDay < 0)
				return DateTime.MaxValue;
			// Wraps into the next week. From Friday (5), with Monday (1) as the first free day,
			// this is 7 + 1 - 5 = 3 days ahead.
			return start.AddDays(7 + nextWeekDay - (int)start.DayOfWeek);
		}

		/// <summary>
		/// Parse next inverse task time by month entries
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		private DateTime GetInverseNextTimeByMonth(DateTime start)
		{
			int nextMonth = _monthEntry.InverseNext(start.Month);
			if (nextMonth > 0)
				return start.AddMonths(nextMonth - start.Month);
			nextMonth = _monthEntry.InverseFirst;
			if (nextMonth <= 0)
				return DateTime.MaxValue;
			return start.AddMonths(nextMonth - start.Month).AddYears(1);
		}

		/// <summary>
		/// Parse next inverse task time
		/// </summary>
		/// <param name="start">Start point</param>
		/// <returns>Next task time</returns>
		public DateTime GetInverseNextTime(DateTime start)
		{
			// Round to minute (to second for extended task)
			long ticks = start.Ticks % (CronType == ScheduleCronType.Standart ? TimeSpan.TicksPerMinute : TimeSpan.TicksPerSecond);
			start = new DateTime(start.Ticks - ticks, start.Kind);
			start = CronType == ScheduleCronType.Standart ? start.AddMinutes(1) : start.AddSeconds(1);
			// If the next step is already outside the schedule, that is where the current interval
			// ends.
			if (!Check(start))
				return start;

			// Collect all possible values and return minimal
			List<DateTime> possibleTimes = new List<DateTime>(5);
			if (CronType == ScheduleCronType.Extended)
			{
				// Each candidate is computed after clearing lower fields, so it is the start of a
				// unit where that field is unscheduled. The order of clearing matters.
				possibleTimes.Add(GetInverseNextTimeBySecond(start));
				start = start.AddSeconds(-start.Second);
			}
			possibleTimes.Add(GetInverseNextTimeByMinute(start));
			start = start.AddMinutes(-start.Minute);
			possibleTimes.Add(GetInverseNextTimeByHour(start));
			// Day and weekday search from midnight, and month from the 1st.
			start = start.Date;
			possibleTimes.Add(GetInverseNextTimeByDay(start));
			possibleTimes.Add(GetInverseNextTimeByWeekDay(start));
			start = start.AddDays(1 - start.Day);
			possibleTimes.Add(GetInverseNextTimeByMonth(start));

			// Find minimal
			possibleTimes.Sort();
			// MaxValue candidates sort last, so the result is MaxValue only when every field
			// covers its whole range.
			return possibleTimes[0];
		}
		#endregion

		/// <summary>
		/// Used in actions with task with nonsingle entry<br/>
		/// Get begin of nearest next interval
		/// </summary>
		/// <param name="start">Time</param>
		/// <returns>Interval begin</returns>
		public DateTime GetIntervalBeginNextTime(DateTime start)
		{
			// Inside an interval, skip to its end and then to the next scheduled time. MaxValue
			// passes through, since such an interval never ends.
			if (Check(start))
			{
				DateTime inverseNextTime = GetInverseNextTime(start);
				return inverseNextTime < DateTime.MaxValue ? GetNextTime(inverseNextTime) : inverseNextTime;
			}
			return GetNextTime(start);
		}

		/// <summary>
		/// Used in actions with task with nonsingle entry<br/>
		/// Returns interval end next time from specified start<br/>
		/// If time belongs to interval, returns interval end
		/// </summary>
		/// <param name="start">Time</param>
		/// <returns>Interval end</returns>
		public DateTime GetIntervalEndNextTime(DateTime start)
		{
			// Outside an interval, find the next start and then its end.
			if (!Check(start))
			{
				DateTime nextTime = this.GetNextTime(start);
				return nextTime < DateTime.MaxValue ? this.GetInverseNextTime(nextTime) : nextTime;
			}
			return this.GetInverseNextTime(start);
		}

		/// <summary>
		/// Determine according to a task does the time value belongs to
		/// </summary>
		/// <param name="value">Time</param>
		/// <returns>True if time belongs to a task</returns>
		public bool Check(DateTime value)
		{
			// Seconds are tested only for Extended tasks. Weekday uses DayOfWeek with Sunday = 0,
			// matching the folded weekday entry.
			return (this._secondEntry == null || this._secondEntry.Contains(value.Second))
				&& this._minuteEntry.Contains(value.Minute)
				&& this._hourEntry.Contains(value.Hour)
				&& this._dayEntry.Contains(value.Day)
				&& this._monthEntry.Contains(value.Month)
				&& this._weekDayEntry.Contains((int)value.DayOfWeek);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Associated command
		/// </summary>
		public string Command
		{
			// An empty string when the task has no command.
			get { return _command; }
		}

		#endregion
	}
}
