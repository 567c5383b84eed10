namespace Add.Utilities
{
	/// <summary>
	/// Тип cron-выражения: стандартный (до минуты) или расширенный (с секундами)
	/// </summary>
	public enum ScheduleCronType
	{
		Standart,
		Extended
	}
}
