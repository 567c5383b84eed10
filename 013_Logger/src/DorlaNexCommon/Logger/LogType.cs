/*
 * Five severities stored as a byte, mapped by Logger onto log4net levels.
 */
namespace DorlaNex.Interfaces
{
	public enum LogType : byte
	{
		Info,
		Warning,
		Error,
		FatalError,
		Debug
	}
}
