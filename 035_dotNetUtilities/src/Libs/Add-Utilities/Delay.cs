/*
 * Runs the queued actions once, on a timer thread, after a timeout. Start registers the timer with
 * a DelayCancelation so Cancel can stop it before it fires. One static lock guards the action
 * lists of every Delay.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace Add.Utilities
{
	public class Delay
	{
		private readonly List<Action> _actions = new List<Action>();
		private static readonly object _actionsSyncRoot = new object();
		private Timer _timer;
		private TimeSpan _timeout;

		protected Delay(TimeSpan timeout)
		{
			_timeout = timeout;
		}

		public static Delay After(TimeSpan timeout)
		{
			return new Delay(timeout);
		}

		public Delay ContinueWith(Action action)
		{
			lock (_actionsSyncRoot)
			{
				_actions.Add(action);
			}
			return this;
		}

		public void Start(DelayCancelation cancelation)
		{
			// The timer is created with an infinite due time and armed afterwards, so _timer is
			// assigned before the callback, which disposes it, can run.
			_timer = new Timer(stateInfo =>
											{
												List<Action> actionsCopy;

												lock (_actionsSyncRoot)
												{
													actionsCopy = _actions.ToList();
												}

												foreach (var action in actionsCopy)
												{
													action();
												}
												_timer.Dispose();
											}, null, Timeout.Infinite, Timeout.Infinite);
			_timer.Change((long)_timeout.TotalMilliseconds, Timeout.Infinite);

			cancelation.AddTimer(_timer);
		}
	}
}
