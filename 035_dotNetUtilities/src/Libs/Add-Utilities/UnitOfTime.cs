namespace Add.Utilities
{
	/// <summary>
	/// Единица времени
	/// </summary>
	public enum UnitOfTime
	{
		Nanosecond,
		Millisecond,
		Second,
		Minute,
		Hour,
		Day,
		Month
	}
}
