/*
 * Defines schedule kinds that each work out, through NextActivate, the next activation time at or
 * after a given moment. Frequently, Daily and Weekly first pass the time through CheckBounds and
 * return the time as that call leaves it when the check fails. Monthly checks Enabled, EndDate and
 * StartDate itself. Once fires a single time, and AtSturtup never returns a time.
 * DateTime.MaxValue marks that no further activation exists.
 */
using System;
using System.Xml.Serialization;

namespace Add.MELTARIX
{
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Frequently : Schedule
    {
        /// <summary>
        /// Each constructor sets Type to its own kind. All these classes name the same Schedule
        /// table, so Type is what tells their rows apart.
        /// </summary>
        public Frequently()
        {
            Type = SchType.Frequently;
        }
        public TimeSpan Period;
        public override DateTime NextActivate(DateTime time)
        {
            if (!CheckBounds(ref time, false))
                return time;
            // Rounds up to the next whole multiple of Period counted from StartDate. With
            // StartDate at 00:00, Period 15 minutes and time 00:07, the remainder is 7 minutes and
            // the result is 00:15. A time that falls exactly on a multiple is returned as is.
            TimeSpan activatePeriod = time.Subtract(StartDate);
            if (activatePeriod.Ticks % Period.Ticks != 0)
                return time.AddTicks(Period.Ticks - (activatePeriod.Ticks % Period.Ticks));
            return time;
        }
        public override string ToString()
        {
            return base.ToString() + string.Format(" Period={0}", Period);
        }
    }
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Daily : Schedule
    {
        public Daily()
        {
            Type = SchType.Daily;
        }
        public int EveryNDays;
        public override DateTime NextActivate(DateTime time)
        {
            if (!CheckBounds(ref time, true))
                return time;
            // Counts whole calendar days from StartDate, so the time of day is kept. With
            // StartDate on the 1st, EveryNDays 3 and time on the 5th at 10:00, the gap is 4 days
            // and 4 % 3 = 1. Adding the remaining 2 days gives the 7th at 10:00.
            TimeSpan activatePeriod = time.Date.Subtract(StartDate.Date);
            if ((activatePeriod.TotalDays % EveryNDays) == 0)
                return time;
            return time.AddDays(EveryNDays - (activatePeriod.TotalDays % EveryNDays));
        }
    }
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Monthly : Schedule
    {
        public Monthly()
        {
            Type = SchType.Monthly;
        }
        public int? DayOfMonth;
        public int? WeekOfMonth;
        public int? DayOfWeek;

        public Months Months;
        public override DateTime NextActivate(DateTime time)
        {
            // A disabled schedule, or one with no months selected, never fires.
            if (!Enabled || Months == Months.None)
                return DateTime.MaxValue;
            if (time > EndDate) return DateTime.MaxValue;
            // Times before StartDate are moved to StartDate before the search begins.
            if (time < StartDate) time = StartDate;

            // Visits the first day of each month from the month of time onward, until a year past
            // time. Bit n-1 of Months selects month n, so bit 0 is January.
            for (DateTime date = new DateTime(time.Year, time.Month, 1); date < time.AddMonths(12); date = date.AddMonths(1))
            {
                if ((((int)Months & (1 << (date.Month - 1))) != 0))
                {
                    DateTime result = date;
                    // DayOfMonth picks that day of the month, counting the 1st as day 1.
                    if (DayOfMonth != null)
                        result = result.AddDays(DayOfMonth.Value - 1);
                    if (DayOfWeek != null)
                    {
                        // Moves forward to the weekday whose System.DayOfWeek number is DayOfWeek
                        // minus one. From a Wednesday (3) with DayOfWeek 2, addDays is 2 - 3 - 1 =
                        // -2, which becomes 5 and lands on Monday.
                        int addDays = DayOfWeek.Value - (int)result.DayOfWeek - 1;
                        if (addDays < 0) addDays += 7;
                        result = result.AddDays(addDays);
                    }
                    if (WeekOfMonth != null)
                        result = result.AddDays(WeekOfMonth.Value * 7);
                    // Skips a month when the offsets run past its end, such as day 31 in a 30-day
                    // month.
                    if (result.Month != date.Month) continue;

                    result = result + StartTime;
                    // Only a result strictly after time is accepted; a result equal to time moves
                    // the search on to the next selected month.
                    if (result > time)
                        return result;

                }
            }
            return DateTime.MaxValue;
        }
    }
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Weekly : Schedule
    {
        public Weekly()
        {
            Type = SchType.Weekly;
        }
        public int EveryNWeeks;
        public DaysOfWeek DaysOfWeek;
        public override DateTime NextActivate(DateTime time)
        {
            // Steps forward a day at a time, rechecking bounds each day. It returns the first day
            // whose weekday equals the single day held in DaysOfWeek.
            while (true)
            {
                if (!CheckBounds(ref time, true))
                    return time;
                if ((DaysOfWeek == DaysOfWeek.Sunday) && (time.DayOfWeek == System.DayOfWeek.Sunday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Monday) && (time.DayOfWeek == System.DayOfWeek.Monday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Tuesday) && (time.DayOfWeek == System.DayOfWeek.Tuesday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Wednesday) && (time.DayOfWeek == System.DayOfWeek.Wednesday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Thursday) && (time.DayOfWeek == System.DayOfWeek.Thursday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Friday) && (time.DayOfWeek == System.DayOfWeek.Friday)) return time;
                if ((DaysOfWeek == DaysOfWeek.Saturday) && (time.DayOfWeek == System.DayOfWeek.Saturday)) return time;
                time = time.AddDays(1);
            }
        }
    }
    
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Once : Schedule
    {
        public Once()
        {
            Type = SchType.Once;
        }
        public override DateTime NextActivate(DateTime time)
        {
            // The single activation is StartTime on the StartDate calendar day. It is returned
            // while time has not passed it; after that the schedule is spent.
            DateTime onceDt = StartDate.Date.Add(StartTime);
            return (time <= onceDt) ? onceDt : DateTime.MaxValue;
        }
    }
    
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class AtSturtup : Schedule
    {
        public AtSturtup()
        {
            Type = SchType.AtSturtup;
        }
        public override DateTime NextActivate(DateTime time)
        {
            // Never returns a time, so this kind is not activated by the clock.
            return DateTime.MaxValue;
        }
    }
}
