using System;

namespace Add.Interfaces
{
	/// <summary>
	/// Provides means for logging
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// The message is a format string with params args. Pass outside text as an argument rather
		/// than as format, so braces in it are not read as placeholders.
		/// </summary>
		void WriteInfo(string format, params object[] args);
		void WriteError(string format, params object[] args);
		void WriteException(Exception exc, string format, params object[] args);
	}
}
