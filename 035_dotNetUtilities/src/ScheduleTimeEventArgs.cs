namespace Add.Utilities
{
	using System;

	/// <summary>
	/// Arguments passed to TimeExecute event
	/// </summary>
	public class ScheduleTimeEventArgs 
		: EventArgs
	{
		#region Properties

		/// <summary>
		/// Time of event
		/// </summary>
		public DateTime Dt { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dt">Time of event</param>
		public ScheduleTimeEventArgs(DateTime dt)
		{
			// Stored as given. The setter is private, so handlers can't change it.
			this.Dt = dt;
		}

		#endregion
	}
}
