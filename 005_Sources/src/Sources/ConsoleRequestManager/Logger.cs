/*
 * Adapts an ILog to the ILogger interface. The module name, if one was given, is prepended to each
 * message format, and the current managed thread id is passed along with 0 as the first argument.
 * When no ILog was supplied, every write is silently skipped.
 */
using System;
using System.Threading;
using Add.Interfaces.Windows;
using Add.Security.Dlms.ClientApplicationLayer;

namespace SoldeMex.ConsoleRequestManager
{
	/// <summary>
	/// логгер
	/// </summary>
	public class Logger: ILogger
	{
		readonly ILog _logger;
		readonly string _module = string.Empty;

		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="module">имя модуля, который логгирует</param>
		/// <param name="logger">ссылка на обработчик сообщений</param>
		public Logger(string module, ILog logger)
		{
			// A null or empty module leaves the prefix empty, so formats pass through unchanged.
			// The name "Meter", for example, turns "x" into "Meter: x".
			if (!string.IsNullOrEmpty(module))
				_module = module + @": ";
			_logger = logger;
		}

		public void WriteError(string format, params object[] args)
		{
			if (_logger == null) return;
			_logger.WriteError(0, (ulong)Thread.CurrentThread.ManagedThreadId, _module + format, args);
		}


		public void WriteException(Exception exc, string format, params object[] args)
		{
			if (_logger == null) return;
			_logger.WriteException(0, (ulong)Thread.CurrentThread.ManagedThreadId, exc, _module + format, args);
		}


		public void WriteInfo(string format, params object[] args)
		{
			if (_logger == null) return;
			_logger.WriteInfo(0, (ulong)Thread.CurrentThread.ManagedThreadId, _module + format, args);
		}
	}
}
