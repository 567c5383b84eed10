namespace Add.Utilities
{
	using System;

	/// <summary>
	/// Arguments passed to CommandInvertalExecute event
	/// </summary>
	public class IntervalScheduleCommandEventArgs 
		: EventArgs
	{
		#region Properties

		/// <summary>
		/// Command associated with executed task
		/// </summary>
		public string Command { get; private set; }

		/// <summary>
		/// Time for which this command is executed
		/// </summary>
		public DateTime Time { get; private set; }

		/// <summary>
		/// End of the specified interval<br/>
		/// Time property sets to the maximum value if the context is no end of the interval
		/// </summary>
		public DateTime EndTime { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="command">Command associated with executed task</param>
		/// <param name="time">Interval start</param>
		/// <param name="endTime">Interval end</param>
		public IntervalScheduleCommandEventArgs(string command, DateTime time, DateTime endTime)
		{
			// Values are stored as given. Setters are private, so handlers can't change start or
			// end after construction.
			this.Command = command;
			this.Time = time;
			this.EndTime = endTime;
		}

		#endregion
	}
}
