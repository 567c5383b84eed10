/*
 * Turns a day's activity string into an ordered list of active and inactive periods covering
 * 00:00:00 to 23:59:59, and answers which period holds a given time of day. The ScheduledDay
 * constructor validates each start-finish entry and fills the gaps between and around them with
 * inactive periods. GetCurrentPeriod then scans that list with a cursor kept between calls.
 * SpecialDay ties a schedule to a date, and Week holds one schedule per weekday.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorlaNex.Common.Types
{
    /// <summary>
    /// Both bounds count as inside when GetCurrentPeriod tests a time; the setters are private, so
    /// a value is fixed once built.
    /// </summary>
    public struct ScheduledPeriod
    {
        public TimeSpan StartTime { get; private set; }

        public TimeSpan FinishTime { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Calling this() first zeroes all fields, so the property setters run on a fully assigned
        /// struct.
        /// </summary>
        public ScheduledPeriod(TimeSpan startTime, TimeSpan finishTime, bool isActive)
            : this()
        {
            StartTime = startTime;
            FinishTime = finishTime;
            IsActive = isActive;
        }

        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (!(obj is ScheduledPeriod))
            {
                return false;
            }

            var period = (ScheduledPeriod) obj;

            return period.StartTime.Equals(StartTime) && period.FinishTime.Equals(FinishTime) &&
                   period.IsActive.Equals(IsActive);
        }

        public override int GetHashCode()
        {
            return ((StartTime.GetHashCode()*397) ^ FinishTime.GetHashCode())*397 ^ IsActive.GetHashCode();
        }

        /// <summary>
        /// Parts are not zero-padded: a period from 08:00:00 to 12:30:00 prints as 8:0:0-12:30:0
        /// IsActive = True.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}:{2}-{3}:{4}:{5} IsActive = {6}", StartTime.Hours, StartTime.Minutes,
                                 StartTime.Seconds, FinishTime.Hours, FinishTime.Minutes, FinishTime.Seconds, IsActive);
        }
    }

    public class ScheduledDay
    {        
        /// <summary>
        /// A single entry spanning the whole day, so the constructor adds no inactive fillers.
        /// </summary>
        public const string ACTIVITY_QUEUE_DEFAULT = "00:00:00-23:59:59";

        private readonly List<ScheduledPeriod> _activityQueue = new List<ScheduledPeriod>();

        /// <summary>
        /// Index of the period found by the last GetCurrentPeriod call; each instance keeps its own
        /// across calls.
        /// </summary>
        private int _currrentIndex;

        private readonly TimeSpan _bottomBound = new TimeSpan(0, 0, 0);
        private readonly TimeSpan _topBound = new TimeSpan(23, 59, 59);

        public ScheduledDay(string activityTime)
        {
            List<ScheduledPeriod> queue = new List<ScheduledPeriod>();

            // Null, empty, or a string of only semicolons all yield one active all-day period.
            if (string.IsNullOrEmpty(activityTime))
            {
                activityTime = string.Empty;
            }

            string [] parts = activityTime.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                queue.Add(new ScheduledPeriod(_bottomBound, _topBound, true));
            }
            else
            {
                TimeSpan? previousTime = null;
                foreach (string element in parts)
                {
                    // Each entry must split on '-' into exactly two times; bad time text makes
                    // TimeSpan.Parse throw FormatException or OverflowException.
                    string [] decomposeParts = element.Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
                    if (decomposeParts.Length != 2)
                    {
                        throw new ArgumentException("activityTime must be in the following format: 00:00:00-00:01:00;...");
                    }

                    TimeSpan firstTime = TimeSpan.Parse(decomposeParts[0]);
                    if (firstTime < _bottomBound || firstTime > _topBound)
                    {
                        throw new ArgumentException(string.Format("{0} must be between {1} and {2}", firstTime,
                                                                  _bottomBound,
                                                                  _topBound));
                    }

                    TimeSpan secondTime = TimeSpan.Parse(decomposeParts[1]);
                    if (secondTime < _bottomBound || secondTime > _topBound)
                    {
                        throw new ArgumentException(string.Format("{0} must be between {1} and {2}", secondTime,
                                                                  _bottomBound,
                                                                  _topBound));
                    }

                    // A period must end strictly after it starts.
                    if (firstTime >= secondTime)
                    {
                        throw new ArgumentException(string.Format("in period {0} first time must be < second time", secondTime));
                    }

                    // Entries must come in ascending order with no overlap or shared endpoint: the
                    // previous finish must be earlier than this start.
                    if (previousTime.HasValue && previousTime >= firstTime)
                    {
                        throw new ArgumentException(string.Format("previous finish time {0} >= start time {1}",
                            previousTime.Value, firstTime));
                    }

                    if (previousTime.HasValue)
                    {
                        // The gap between two active periods, trimmed by one second at each end,
                        // becomes inactive only while its start stays below its finish. A previous
                        // finish of 12:00:00 and a next start of 13:00:00 add 12:00:01–12:59:59,
                        // while 12:00:00 and 12:00:02 add nothing.
                        var startTime = previousTime.Value.Add(new TimeSpan(0, 0, 1));
                        var finishTime = firstTime.Add(new TimeSpan(0, 0, -1));

                        if (startTime < finishTime)
                        {
                            queue.Add(new ScheduledPeriod(startTime, finishTime, false));
                        }
                    }

                    previousTime = secondTime;
                    queue.Add(new ScheduledPeriod(firstTime, secondTime, true));
                }
            }

            // Sorting keeps the already ascending order. The list is never empty here, because
            // both branches add at least one period or throw.
            _activityQueue = queue.OrderBy(x => x.StartTime).ToList();
            // Leading filler: a first start of 08:00:00 inserts 00:00:00–07:59:59 as inactive.
            if (_activityQueue[0].StartTime > _bottomBound)
            {
                _activityQueue.Insert(0, new ScheduledPeriod(_bottomBound, 
                    _activityQueue[0].StartTime.Add(new TimeSpan(0, 0, -1)), false));
            }

            // Trailing filler: a last finish of 17:00:00 appends 17:00:01–23:59:59 as inactive.
            if (_activityQueue[_activityQueue.Count - 1].FinishTime < _topBound)
            {
                _activityQueue.Add(new ScheduledPeriod(_activityQueue[_activityQueue.Count - 1].FinishTime.Add(
                    new TimeSpan(0, 0, 1)), _topBound, false));
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers alter what GetCurrentPeriod
        /// scans.
        /// </summary>
        public List<ScheduledPeriod> ActivityQueue
        {
            get { return _activityQueue; }
        }

        public static ScheduledDay CreateDefault()
        {
            return new ScheduledDay(ACTIVITY_QUEUE_DEFAULT);
        }

        /// <summary>
        /// Scans forward from the remembered index, then once more from 0, so calls with rising
        /// times mostly resume where the last one stopped. A match leaves the index on that period.
        /// A time in no period gets a new active all-day period, for example 12:00:00.5 between
        /// periods ending 12:00:00 and starting 12:00:01, or 23:59:59.5. Every call moves the
        /// shared index.
        /// </summary>
        public ScheduledPeriod GetCurrentPeriod(TimeSpan now)
        {
            while (_currrentIndex != _activityQueue.Count) 
            {
                if (_activityQueue[_currrentIndex].StartTime <= now && now <= _activityQueue[_currrentIndex].FinishTime)
                {
                    return _activityQueue[_currrentIndex];
                }

                _currrentIndex++;
            }

           _currrentIndex = 0;
            while (_currrentIndex != _activityQueue.Count) 
            {
                if (_activityQueue[_currrentIndex].StartTime <= now && now <= _activityQueue[_currrentIndex].FinishTime)
                {
                    return _activityQueue[_currrentIndex];
                }

                _currrentIndex++;
            }            

            return new ScheduledPeriod(_bottomBound, _topBound, true);
        }
    }

    /// <summary>
    /// Pairs a date with the schedule to use on it; the constructor sets both once.
    /// </summary>
    public class SpecialDay
    {
        public DateTime Date { get; private set; }

        public ScheduledDay Day { get; private set; }

        public SpecialDay(DateTime date, ScheduledDay scheduledDay)
        {
            Date = date;
            Day = scheduledDay;
        }
    }

    /// <summary>
    /// Holds the seven schedules as passed in, without null checks. Days given the same instance
    /// also share its GetCurrentPeriod cursor.
    /// </summary>
    public class Week
    {
        public ScheduledDay Monday { get; private set; }

        public ScheduledDay Tuesday { get; private set; }

        public ScheduledDay Wednesday { get; private set; }

        public ScheduledDay Thursday { get; private set; }

        public ScheduledDay Friday { get; private set; }

        public ScheduledDay Saturday { get; private set; }

        public ScheduledDay Sunday { get; private set; }

        public Week(ScheduledDay monday, ScheduledDay tuesday, ScheduledDay wednesday, ScheduledDay thursday, ScheduledDay friday, ScheduledDay saturday, ScheduledDay sunday)
        {
            Monday = monday;
            Tuesday = tuesday;
            Wednesday = wednesday;
            Thursday = thursday;
            Friday = friday;
            Saturday = saturday;
            Sunday = sunday;
        }
    }
}
