using System;

namespace Add.MELTARIX
{
    /// <summary>
    /// Database stored task scheduling entry prototype. 
    /// To be inherited by real implementations.
	/// Inherited class must have default ctor.
    /// </summary>
    [Serializable]
    [SqlEx.Table("Schedule")]
    public class Schedule
    {
        [SqlEx.Identity]
        /// <summary>
        /// Unique schedule entry spin to be stored in database.
        /// Must be unique in database scheme.
        /// </summary>
        public int Id;

        /// <summary>
        /// Such as standard, log, .. Implementaion defined.
        /// </summary>
        public SchType Type;

        /// <summary>
        /// ID(s) of controlled object(s).
        /// Interpretation depends of service class implement this schedule.
        /// </summary>
        public int ClientId;

        /// <summary>
        /// Schedule entry unique reference name.
        /// </summary>
        [SqlEx.SqlType("varchar(50)")]
        public string Name;

        /// <summary>
        /// Missing part from start date to fully qualify start dateTime,
        /// means next start days selected from StartDate and
        /// time selected from StartTime. Note that if StartDate is null,
        /// simple timeOfDay is used to get next start.
        /// </summary>
        public TimeSpan StartTime;

        /// <summary>
        /// Set to this field datetime result of NextRun function to trigger
        /// for execution in suitable time (reduce real time DB poll).
        /// </summary>
        public DateTime ActivateTime;

        /// <summary>
        /// Client Identification for type light <= LightType
        /// </summary>
        [SqlEx.SqlType("varchar(50)")]
        public string Client;

        /// <summary>
        /// If schedule is valid(should fire) from specified date.
        /// If StartDate is null, this schedule is valid from eternity. If
        /// both StartDate and EndDate are null - common timeOfDay schuedule.
        /// </summary>
        public DateTime StartDate = System.DateTime.MinValue;

        /// <summary>
        /// If schedule should fire no longer then.
        /// If EndDate is null, this schedule is valid up to eternity.
        /// </summary>
        public DateTime EndDate = System.DateTime.MaxValue;

        /// <summary>
        /// Scheduler dont take care of disabled tasks
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// Similar to CRON expression
        /// </summary>
        /// <param name="dt"> DateTime(kind: local) for schedulign algo starting point.
        /// if given dt is {01.20.2007 11:00:00} and schedule {00:00:00}
        /// the result would be {01.21.2007 00:00:00}
        /// </param>
        /// <returns>
        /// Nearest DateTime(kind: local) for next schedule point, 
        /// DateTime.MaxValue if schedule is over, lightness.
        /// </returns>
        public virtual DateTime NextActivate(DateTime dt)
        {
            // The base type has no schedule rule, so every subclass that gets activated must
            // override this.
            throw new Exception("Schedule.NextRun is abstract method");
        }

        /// <summary>
        /// String to debug
        /// </summary>
        public override string ToString()
        {
            // ActivateTime is shown in the sortable "s" pattern, e.g. 2007-01-21T00:00:00.
            return String.Format("{0} '{1}' {2}. Next at {3:s}",
                Id, Name, Type, ActivateTime);
        }

        /// <summary>
        /// checks to lay between start and end if set.
        /// </summary>
        /// <param name="time">time to chek.</param>
        /// <returns>
        /// true if time is inside or tehere is not.
        /// </returns>
        protected bool CheckBounds(ref DateTime time, bool startTimeAlign)
        {
            // A disabled schedule becomes MaxValue, which the later steps leave unchanged, so the
            // result is false.
            if (this.Enabled == false)
                time = DateTime.MaxValue;

            // Times before StartDate move up to it; the MinValue default leaves no lower bound.
            if (time < this.StartDate)
                time = this.StartDate;

            // Aligns to StartTime: a time of day at or before StartTime keeps the same date, and a
            // later one moves to the next day. From 2007-01-20 11:00 with StartTime 00:00 the
            // result is 2007-01-21 00:00; from 09:00 with StartTime 10:00 it is 10:00 the same
            // day. MaxValue is not moved a day ahead, since AddDays(1) would throw.
            if (startTimeAlign)
                if (time.TimeOfDay <= this.StartTime)
                    time = time.Date.Add(this.StartTime);
                else
                    if (time != DateTime.MaxValue)
                        time = time.Date.AddDays(1).Add(this.StartTime);

            // Past EndDate means no further run; the MaxValue default leaves no upper bound.
            if (time > this.EndDate)
                time = System.DateTime.MaxValue;

            // False when disabled, past EndDate or already MaxValue; time is updated by reference
            // either way.
            return time != System.DateTime.MaxValue;
        }
    }
}
