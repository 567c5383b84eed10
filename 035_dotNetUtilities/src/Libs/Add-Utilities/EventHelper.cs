using System;
using System.Threading;
using System.Collections.Generic;

namespace Add.Utilities
{
	/// <summary>
	/// Помощник для асинхронной отсылки событий
	/// </summary>
	public static class EventHelper
	{
		/// <summary>
		/// Исключение, возникшее в обработчике события
		/// </summary>
		public class EventHandlerExceptionEventArgs : EventArgs
		{
			/// <summary>
			/// Возникшее исключение
			/// </summary>
			public Exception Exception { get; set; }

			public EventHandlerExceptionEventArgs(Exception exception)
			{
				Exception = exception;
			}
		}

		/// <summary>
		/// Обработчик исключения в обработчике события
		/// </summary>
		/// <param name="sender">Источник события</param>
		/// <param name="args">Данные об исключении</param>
		/// <returns>True - если исключение обработано</returns>
		public delegate bool EventExceptionHandler(object sender, EventHandlerExceptionEventArgs args);

		/// <summary>
		/// Событие для асинхронной посылки
		/// </summary>
		private interface IAsyncEvent
		{
			/// <summary>
			/// The worker thread uses this to decide whether an exception from Notify is swallowed
			/// or rethrown.
			/// </summary>
			EventExceptionHandler ExceptionHandler { get; }
			object Sender { get; }

			void Notify();
		}

		/// <summary>
		/// Событие
		/// </summary>
		private class AsyncEvent<T> : IAsyncEvent
			where T : EventArgs
		{
			#region IAsyncEvent Members
			public EventExceptionHandler ExceptionHandler { get; private set; }

			public object Sender { get; private set; }

			public AsyncEvent(object sender, EventHandler<T> @event, T args, EventExceptionHandler exceptionHandler)
			{
				_event = @event;
				_args = args;
				Sender = sender;
				ExceptionHandler = exceptionHandler;
			}

			public void Notify()
			{
				if (_event != null)
				{
					_event(Sender, _args);
				}
			}
			#endregion

			private readonly EventHandler<T> _event;
			private readonly T _args;
		}

		/// <summary>
		/// One queue and one worker thread serve the whole process. They start in the static
		/// constructor, on first use of EventHelper.
		/// </summary>
		private static readonly object _asyncEventSyncObject;
		private static readonly AutoResetEvent _asyncEventPosted;
		private static readonly Queue<IAsyncEvent> _asyncEvents;
		private static Thread _thread;

		static EventHelper()
		{
			_asyncEventSyncObject = new object();
			_asyncEventPosted = new AutoResetEvent(false);
			_asyncEvents = new Queue<IAsyncEvent>();
			// A background thread, so it does not keep the process alive.
			_thread = new Thread(AsyncEventNotificationThread) { Name = "EventHelper", IsBackground = true };
			_thread.Start();
		}

		/// <summary>
		/// Посылает событие
		/// </summary>
		/// <typeparam name="T">Тип данных события</typeparam>
		/// <param name="sender">Отправитель</param>
		/// <param name="eventHandler">Событие</param>
		/// <param name="args">Данные события</param>
		/// <returns>True - событие разослано</returns>
		public static bool Notify<T>(object sender, EventHandler<T> eventHandler, T args)
			where T : EventArgs
		{
			if (eventHandler != null)
			{
				eventHandler(sender, args);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Посылает событие
		/// </summary>
		/// <typeparam name="T">Тип данных события</typeparam>
		/// <param name="sender">Отправитель</param>
		/// <param name="eventHandler">Событие</param>
		/// <param name="args">Данные события</param>
		/// <param name="exceptionHandler">Обработчик исключения при рассылке события</param>
		/// <returns>True - событие разослано</returns>
		public static bool Notify<T>(object sender, EventHandler<T> eventHandler, T args,
									 EventHandler<EventHandlerExceptionEventArgs> exceptionHandler)
			where T : EventArgs
		{
			// The handler only observes the exception, which is always rethrown.
			if (eventHandler != null)
			{
				try
				{
					eventHandler(sender, args);
				}
				catch (Exception e)
				{
					if (exceptionHandler != null)
					{
						exceptionHandler(sender, new EventHandlerExceptionEventArgs(e));
					}

					throw;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Посылает событие
		/// </summary>
		/// <typeparam name="T">Тип данных события</typeparam>
		/// <param name="sender">Отправитель</param>
		/// <param name="eventHandler">Событие</param>
		/// <param name="args">Данные события</param>
		/// <param name="exceptionHandler">Обработчик исключения при рассылке события</param>
		/// <returns>True - событие разослано</returns>
		public static bool Notify<T>(object sender, EventHandler<T> eventHandler, T args,
									 EventExceptionHandler exceptionHandler)
			where T : EventArgs
		{
			if (eventHandler != null)
			{
				try
				{
					eventHandler(sender, args);
				}
				catch (Exception e)
				{
					if (exceptionHandler != null)
					{
						// A handler returning true swallows the exception, and Notify still
						// returns true.
						if (!exceptionHandler(sender, new EventHandlerExceptionEventArgs(e)))
						{
							throw;
						}
					}
					else
					{
						throw;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Поставить в очередь событие
		/// </summary>
		/// <typeparam name="T">Тип данных события</typeparam>
		/// <param name="sender">Отправитель</param>
		/// <param name="eventHandler">Событие</param>
		/// <param name="args">Данные события</param>
		/// <param name="exceptionHandler">Обработчик исключения при рассылке события</param>
		public static void NotifyAsync<T>(object sender, EventHandler<T> eventHandler, T args,
										  EventExceptionHandler exceptionHandler)
			where T : EventArgs
		{
			if (eventHandler == null)
			{
				return;
			}

			// Queued events must carry args. A null handler is ignored before this check.
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			lock (_asyncEventSyncObject)
			{
				_asyncEvents.Enqueue(new AsyncEvent<T>(sender, eventHandler, args, exceptionHandler));
				// Several Set calls before the worker wakes collapse into one signal. That is fine
				// because the worker drains the whole queue on every pass.
				_asyncEventPosted.Set();
			}
		}

		/// <summary>
		/// Завершить поток расылки событий
		/// </summary>
		public static void Stop()
		{
			// Interrupt takes effect only when the worker next blocks, so events already taken
			// from the queue are still sent. Events left in the queue are dropped. Nothing
			// restarts the thread, so later NotifyAsync calls are queued but never delivered.
			lock (_asyncEventSyncObject)
			{
				if (_thread != null)
				{
					_thread.Interrupt();
					_thread.Join();
					_thread = null;
				}
			}
		}

		/// <summary>
		/// Послать все асинхронные события
		/// </summary>
		private static void AsyncEventNotificationThread()
		{
			try
			{
				while (true)
				{
					// The one-second timeout only adds an idle pass, since an empty queue sends
					// nothing.
					_asyncEventPosted.WaitOne(1000);

					//
					// Выгружаем очередь событий
					//
					IAsyncEvent[] asyncEvents;
					lock (_asyncEventSyncObject)
					{
						// Snapshot and clear under the lock, so handlers run without holding it
						// and may call NotifyAsync themselves.
						asyncEvents = _asyncEvents.ToArray();
						_asyncEvents.Clear();
					}

					//
					// Посылаем все из очереди
					//
					foreach (IAsyncEvent asyncEvent in asyncEvents)
					{
						try
						{
							asyncEvent.Notify();
						}
						catch (Exception e)
						{
							if (asyncEvent.ExceptionHandler != null)
							{
								if (!asyncEvent.ExceptionHandler(asyncEvent.Sender, new EventHandlerExceptionEventArgs(e)))
								{
									// An unhandled rethrow ends this loop, drops the rest of the
									// snapshot, and escapes the thread, which terminates the
									// process.
									throw;
								}
							}
							else
							{
								throw;
							}
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
		}
	}
}
