/*
 * Turns each logging call into one formatted text line and raises it through the Message event
 * instead of writing anywhere itself. Every public ILogger method first checks that module and
 * message are non-empty. It then hands the severity, module, optional object, optional exception
 * and optional format arguments to one of two private Trace overloads. Trace builds a line of UTC
 * time, upper-cased severity, module, object text, message and exception, and passes it to
 * subscribers in a MessageEventArgs. Nothing is built or raised while no handler is attached, and
 * IsEnable reports every level as enabled.
 */
using System;
using System.Text;
using DorlaNex.Interfaces;

namespace DorlaNex.Tools
{
	/// <summary>
	/// Carries one finished log line from Trace to the Message subscribers; the text is fixed at
	/// construction because the setter is private.
	/// </summary>
	public class MessageEventArgs : EventArgs
	{
		public string Message { get; private set; }

		public MessageEventArgs(string message)
		{
			Message = message;
		}
	}

	public class AdaptiveLogger : ILogger
	{
		#region Properties

		/// <summary>
		/// Subscribers receive every accepted log line; with none attached, Trace returns without
		/// formatting anything.
		/// </summary>
		public event EventHandler<MessageEventArgs> Message;

		#endregion

		#region ILogger

		/// <summary>
		/// Validates module and message, then traces message at Info level with no object or
		/// exception attached.
		/// </summary>
		public void Write(string module, ExecuteFunction fn, string message, LogType successType, LogType failType, bool raiseException)
		{
			// Both checks throw ArgumentException naming the parameter before any handler is
			// consulted, so an empty module or message fails even when nobody is listening; every
			// public method below repeats this pair.
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Info, module, null, null, message);
		}

		/// <summary>
		/// The three-argument overloads differ only in the severity they pass to Trace; braces in
		/// message are kept literally because this Trace overload does no formatting.
		/// </summary>
		public void Info(string module, object @object, string message)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Info, module, @object, null, message);
		}

		public void Warning(string module, object @object, string message)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Warning, module, @object, null, message);
		}

		public void Error(string module, object @object, string message)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Error, module, @object, null, message);
		}

		public void FatalError(string module, object @object, string message)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.FatalError, module, @object, null, message);
		}

		public void Debug(string module, object @object, string message)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Debug, module, @object, null, message);
		}

		/// <summary>
		/// Exception-carrying overloads append the exception's ToString output, which includes its
		/// type, message and stack trace, after the message text.
		/// </summary>
		public void Info(string module, object @object, string message, Exception exception)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Info, module, @object, exception, message);
		}

		public void Warning(string module, object @object, string message, Exception exception)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Warning, module, @object, exception, message);
		}

		public void Error(string module, object @object, string message, Exception exception)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Error, module, @object, exception, message);
		}

		public void FatalError(string module, object @object, string message, Exception exception)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.FatalError, module, @object, exception, message);
		}

		public void Debug(string module, object @object, string message, Exception exception)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Debug, module, @object, exception, message);
		}

		/// <summary>
		/// Format overloads go to the Trace overload that runs message through AppendFormat with
		/// args, so placeholders such as {0} are filled.
		/// </summary>
		public void Info(string module, object @object, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

		    Trace(LogType.Info, module, @object, null, message, args);
		}

		public void Warning(string module, object @object, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

            Trace(LogType.Warning, module, @object, null, message, args);
		}

		public void Error(string module, object @object, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

            Trace(LogType.Error, module, @object, null, message, args);
		}

		public void FatalError(string module, object @object, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

            Trace(LogType.FatalError, module, @object, null, message, args);
		}

		public void Debug(string module, object @object, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

		    Trace(LogType.Debug, module, @object, null, message, args);
		}

		/// <summary>
		/// Here the exception comes before the format string, so it is not absorbed into args; it
		/// is still written after the formatted message.
		/// </summary>
		public void Info(string module, object @object, Exception exception, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Info, module, @object, exception, message, args);
		}

		public void Warning(string module, object @object, Exception exception, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Warning, module, @object, exception, message, args);
		}

		public void Error(string module, object @object, Exception exception, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Error, module, @object, exception, message, args);
		}

		public void FatalError(string module, object @object, Exception exception, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.FatalError, module, @object, exception, message, args);
		}

		public void Debug(string module, object @object, Exception exception, string message, params object[] args)
		{
			if (string.IsNullOrEmpty(module)) throw new ArgumentException("Should not be null or empty string.", "module");
			if (string.IsNullOrEmpty(message)) throw new ArgumentException("Should not be null or empty string.", "message");

			Trace(LogType.Debug, module, @object, exception, message, args);
		}

		/// <summary>
		/// Always true, so callers that test IsEnable before building expensive messages will
		/// always build them.
		/// </summary>
		public bool IsEnable(LogType type)
		{
			return true;
		}
		#endregion

		#region Helper method

		/// <summary>
		/// Renders the optional context object: null or an empty array gives an empty string, a
		/// non-empty array gives its non-null elements joined by commas plus one trailing space,
		/// and any other object is returned as-is or as "TypeName=value ". Example: new object[] {
		/// 5, null, "x" } gives "5,x " with writeObjectInfo false and "Int32=5,String=x " with
		/// true.
		/// </summary>
		private static object GetObjectInfo(object @object, bool writeObjectInfo)
		{
			if (@object == null)
			{
				return string.Empty;
			}

			var args = @object as object[];
			if (args != null)
			{
				var sb = new StringBuilder();
				if (args.Length == 0)
				{
					return string.Empty;
				}

				foreach (object arg in args)
				{
					if (arg != null)
					{
						if (writeObjectInfo)
						{
							sb.Append(arg.GetType().Name + "=" + (arg != null ? arg.ToString() : null) + ",");
						}
						else
						{
							sb.Append((arg != null ? arg.ToString() : null) + ",");
						}
					}
				}
				if (sb.Length > 0)
				{
					// Swaps the final comma for a space; when every element was null the builder
					// stays empty and the result is an empty string.
					sb.Remove(sb.Length - 1, 1);
					sb.Append(" ");
				}
				return sb.ToString();
			}

			if (!writeObjectInfo)
			{
				// The object itself is returned, so the caller's AppendFormat produces its text.
				return @object;
			}

			return String.Format("{0}={1} ", @object.GetType().Name, @object);
		}
		#endregion

		/// <summary>
		/// Plain-text variant: message is appended verbatim.
		/// </summary>
		private void Trace(LogType severity, string module, object @object, Exception exception, string message)
		{
			// Copying the delegate to a local keeps the null check and the invocation on the same
			// value even if another thread unsubscribes in between.
			var handler = Message;
			if (handler != null)
			{
				// Header example: a warning from module Net gives the UTC timestamp in the current
				// culture's default format followed by " WARNING Net ".
				var ms = new StringBuilder(string.Format("{0} {1} {2} ", DateTime.UtcNow, severity.ToString().ToUpper(), module));

				if (@object != null)
				{
					// Trace always asks for the plain form, so a single object appears as its
					// ToString output without a type name; an array result already ends in a
					// space, which gives two spaces before the message.
					ms.AppendFormat("{0} ", GetObjectInfo(@object, false));
				}

				ms.Append(message);
				// The separating space is added even when no exception follows, so every line ends
				// in at least one space.
				ms.Append(" ");

				if (exception != null)
				{
					ms.Append(exception);
				}

				handler(this, new MessageEventArgs(ms.ToString()));
			}
		}

		/// <summary>
		/// Format variant: the same as the plain Trace except that message is a composite format
		/// filled from args.
		/// </summary>
		private void Trace(LogType severity, string module, object @object, Exception exception, string message, params object[] args)
		{
			var handler = Message;
			if (handler != null)
			{
				var ms = new StringBuilder(string.Format("{0} {1} {2} ", DateTime.UtcNow, severity.ToString().ToUpper(), module));

				if (@object != null)
				{
					ms.AppendFormat("{0} ", GetObjectInfo(@object, false));
				}

				// Formatting happens only when a handler exists, so a malformed format string
				// throws FormatException to the caller only while someone is subscribed.
				ms.AppendFormat(message, args);
				ms.Append(" ");

				if (exception != null)
				{
					ms.Append(exception);
				}

				handler(this, new MessageEventArgs(ms.ToString()));
			}
		}
	}
}
