namespace Add.Utilities
{
	using System;

	/// <summary>
	/// Arguments passed to CommandExecute event
	/// </summary>
	public class ScheduleCommandEventArgs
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
		/// Schedule time
		/// </summary>
		public DateTime PrevTime { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="command">Command associated with executed task</param>
		/// <param name="time">execution time</param>
		/// <param name="prevTime">schedule time</param>
		public ScheduleCommandEventArgs(string command, DateTime time, DateTime prevTime)
		{
			// Values are stored as given. Setters are private, so handlers can't change the
			// arguments after construction.
			this.Command = command;
			this.Time = time;
			this.PrevTime = prevTime;
		}

		#endregion
	}
}
