/*
 * Collects the timers from Delay.Start, and Cancel disposes them all to stop pending callbacks.
 * Errors from Dispose are ignored, and a fresh list takes later timers.
 */
using System.Threading;
using System.Collections.Generic;

namespace Add.Utilities
{
	public class DelayCancelation
	{
		private readonly object _syncRoot = new object();

		public void Cancel()
		{
			lock (_syncRoot)
			{
				foreach (var t in _timers)
				{
					try
					{
						t?.Dispose();
					}
					catch
					{ }
				}
				_timers = new List<Timer>();
			}
		}

		internal void AddTimer(Timer timer)
		{
			lock (_syncRoot)
			{
				_timers.Add(timer);
			}
		}

		private List<Timer> _timers = new List<Timer>();
	}
}
