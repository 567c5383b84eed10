using System;

namespace Add.Utilities
{
	/// <summary>
	/// Действие без параметров
	/// </summary>
	public delegate void ParametersLessAction();

	public static class EventHandlerHelper
	{
		/// <summary>
		/// Получает делегат, для которого Target равен target, и возвращает его.
		/// </summary>
		/// <typeparam name="T">тип данных</typeparam>
		/// <param name="eventHandlers">делегат</param>
		/// <param name="target">цель</param>
		/// <param name="onNotFoundAction">действие, если цель не была найдена</param>
		/// <returns></returns>
		public static EventHandler<T> GetDelegateByTarget<T>(EventHandler<T> eventHandlers,
		                                                     object target,
		                                                     ParametersLessAction onNotFoundAction)
			where T : EventArgs
		{
			EventHandler<T> result = null;
			if (eventHandlers != null)
			{
				foreach (Delegate @delegate in eventHandlers.GetInvocationList())
				{
					// Equals is called on the handler's Target, so an override in that type
					// decides the match.
					if (@delegate.Target != null && @delegate.Target.Equals(target))
					{
						// Combining with += keeps the original invocation order.
						result += (EventHandler<T>)@delegate;
					}
				}
			}

			if (result == null)
			{
				if (onNotFoundAction != null)
				{
					result = (o, t) => onNotFoundAction();
				}
				else
				{
					result = (o, t) => { };
				}
			}

			return result;
		}

		/// <summary>
		/// Вызывает делегат, если он не равен null. В противном случае просто возвращает управление.
		/// </summary>
		/// <typeparam name="T">тип данных - наследник System.EventArgs</typeparam>
		/// <param name="handler">делегат</param>
		/// <param name="sender">источник</param>
		/// <param name="args">данные для события</param>
		public static void InvokeEvent<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
		{
			// handler is a parameter, so it cannot become null between the check and the call.
			if (handler != null)
			{
				handler(sender, args);
			}
		}

		/// <summary>
		/// Вызывает делегат, если он не равен null. В противном случае просто возвращает управление.
		/// </summary>
		/// <typeparam name="T">тип данных - наследник System.EventArgs</typeparam>
		/// <param name="handler">делегат</param>
		/// <param name="sender">источник</param>
		/// <param name="args">данные для события</param>
		/// <returns>bool: true - обработчик вызван, false - обработчик не вызван (null)</returns>
		public static bool TryInvokeEvent<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
		{
			if (handler != null)
			{
				handler(sender, args);
				return true;
			}
			return false;
		}
	}
}
