using System;

namespace SoldeMex.ConsoleRequestManager
{
	[Serializable]
	public class PluginConfig
	{
		/// <summary>
		/// The default is 25. Only the setter clamps, so this initial value must itself lie in
		/// 1..4000.
		/// </summary>
		private int _maxPriorityQueueSize = 25;
		/// <summary>
		/// максимальная длина очереди приоритетной очереди запросов в таблицу необработанных запросов
		/// </summary>
		public int MaxPriorityQueueSize
		{
			get { return _maxPriorityQueueSize; }
			// Values outside 1..4000 are clamped. For example, 0 becomes 1 and 5000 becomes 4000.
			set
			{
				_maxPriorityQueueSize = value;
				if (_maxPriorityQueueSize < 1)
					_maxPriorityQueueSize = 1;
				if (_maxPriorityQueueSize > 4000)
					_maxPriorityQueueSize = 4000;
			}
		}

		private int _maxNormalQueueSize = 200;
		/// <summary>
		/// максимальная длина очереди обыкновенной очереди запросов в таблицу необработанных запросов
		/// </summary>
		public int MaxNormalQueueSize
		{
			get { return _maxNormalQueueSize; }
			// This uses the same 1..4000 clamp as MaxPriorityQueueSize. The default of 200 lies
			// inside that range.
			set
			{
				_maxNormalQueueSize = value;
				if (_maxNormalQueueSize < 1)
					_maxNormalQueueSize = 1;
				if (_maxNormalQueueSize > 4000)
					_maxNormalQueueSize = 4000;
			}
		}

        public bool UsePreestablishedClientForBroadcast { get; set; } = true;

        /// <summary>
        /// Следует ли писать в журнал ключи для широковещательных команд
        /// </summary>
        public bool ShowBroadcastKey { get; set; }

		private byte _maxGbtWindowSize = 1;

/// <summary>
/// Максимальный размер окна для General Block Transfer.
/// </summary>
		public byte MaxGbtWindowSize
		{
			get { return _maxGbtWindowSize; }
			set
			{
				// Zero is raised to 1, so the stored window size is never 0.
				_maxGbtWindowSize = value == 0 ? (byte)1 : value;
			}
		}

		/// <summary>
		/// Режим передачи последовательности APDU
		/// </summary>
		public SoldeMex.RequestManager.BlockTransferMode HowToSendLongData { get; set; }
	}
}
