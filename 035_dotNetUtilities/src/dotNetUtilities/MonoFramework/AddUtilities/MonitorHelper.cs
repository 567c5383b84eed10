using System;
using System.Threading;

namespace Add.Utilities
{
	/// <summary>
	/// Класс для организации безопасного кода
	/// </summary>
	public class MonitorHelper
	{
		/// <summary>
		/// Default lock object. Passing a shared object to the second constructor serializes this
		/// helper with other code that locks the same object.
		/// </summary>
		public object SyncRoot { get; private set; }
		/// <summary>
		/// This nested delegate hides System.Action inside the class. Lambdas convert to it
		/// directly.
		/// </summary>
		public delegate void Action();

		/// <summary>
		/// Время ожидания освобождения критической секции
		/// </summary>
		private readonly int _enterWaitTimeout;

        /// <summary>
        /// The timeout is in milliseconds. Timeout.Infinite (-1) waits forever, and 0 tries once
        /// without waiting.
        /// </summary>
        public MonitorHelper(int enterWaitTimeout)
            : this(new object(), enterWaitTimeout)
		{
		}

		public MonitorHelper(object syncRoot, int enterWaitTimeout)
		{
			if (syncRoot == null)
				throw new ArgumentNullException("syncRoot");

            // Zero and Timeout.Infinite are accepted. Every other negative value is rejected.
            if (enterWaitTimeout < 0 && enterWaitTimeout != Timeout.Infinite)
				throw new ArgumentException("enterWaitTimeout parameter should be a positive number or Timeout.Infinite value", "enterWaitTimeout");

			SyncRoot = syncRoot;
			_enterWaitTimeout = enterWaitTimeout;
		}

        /// <summary>
        /// Заходим в монитор, выполняем действие <paramref name="action"/>
        /// иначе выполняем <paramref name="failAction"/>
        /// </summary>
        public void Invoke(Action action, Action failAction)
        {
            // failAction is checked before the attempt, so a null is reported even when the
            // monitor would have been entered.
            if (failAction == null)
                throw new ArgumentNullException("failAction");

            if (!Invoke(action))
                failAction();
        }

		/// <summary>
		/// Заходим в монитор, выполняем действие <paramref name="action"/>
		/// </summary>
		public bool Invoke(Action action)
		{
			return Invoke(SyncRoot, _enterWaitTimeout, action);
		}

        /// <summary>
        /// Заходим в монитор, выполняем действие <paramref name="action"/>
        /// иначе выполняем <paramref name="failAction"/>
        /// </summary>
        public void Invoke(object syncObject, Action action, Action failAction)
        {
            if (failAction == null)
                throw new ArgumentNullException("failAction");

            if (!Invoke(syncObject, action))
                failAction();
        }

		/// <summary>
		/// Заходим в монитор на объекте <paramref name="syncObject"/>,
		/// выполняем действие <paramref name="action"/>
		/// </summary>
		public bool Invoke(object syncObject, Action action)
		{
			return Invoke(syncObject, _enterWaitTimeout, action);
		}

        /// <summary>
        /// Заходим в монитор на объекте <paramref name="syncObject"/>,
        /// выполняем действие <paramref name="action"/>
        /// иначе выполняем <paramref name="failAction"/>
        /// </summary>
        public static void Invoke(object syncObject, int enterWaitTimeout, Action action, Action failAction)
        {
            if (failAction == null)
                throw new ArgumentNullException("failAction");

            if (!Invoke(syncObject, enterWaitTimeout, action))
                failAction();
        }

		/// <summary>
		/// Заходим в монитор на объекте <paramref name="syncObject"/>,
		/// выполняем действие <paramref name="action"/>
		/// </summary>
        public static bool Invoke(object syncObject, int enterWaitTimeout, Action action)
		{
			if (syncObject == null)
				throw new ArgumentNullException("syncObject");

			if (action == null)
				throw new ArgumentNullException("action");

            if (enterWaitTimeout < 0 && enterWaitTimeout != Timeout.Infinite)
				throw new ArgumentException("enterWaitTimeout parameter should be a positive number or Timeout.Infinite value", "enterWaitTimeout");

            // If the monitor is not acquired within the timeout, action does not run and false is
            // returned. The finally releases the monitor even when action throws; the exception
            // then propagates instead of true being returned.
            if (Monitor.TryEnter(syncObject, enterWaitTimeout))
			{
				try
				{
					action();
				}
				finally
				{
					Monitor.Exit(syncObject);
				}
	
                return true;
			}
	
            return false;
		}
	}
}
