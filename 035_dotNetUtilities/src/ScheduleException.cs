namespace Add.Utilities
{
	using System;
	using System.Globalization;
	using System.Runtime.Serialization;

	/// <summary>
	/// Schedule exceptions
	/// </summary>
	[Serializable]
	public class ScheduleException
		: Exception
	{
		#region Constructors

		/// <summary>
		/// Base exception constructor
		/// </summary>
		public ScheduleException()
			: base()
		{
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		protected ScheduleException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Exception message</param>
		public ScheduleException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="innerException">Inner exception</param>
		public ScheduleException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="args">Format arguments</param>
		public ScheduleException(string format, params object[] args)
			: base(string.Format(CultureInfo.InvariantCulture, format, args))
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="innerException">Inner exception</param>
		/// <param name="format">Message format</param>
		/// <param name="args">Format arguments</param>
		public ScheduleException(Exception innerException, string format, params object[] args)
			: base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
		{
		}

		#endregion
	}
}
