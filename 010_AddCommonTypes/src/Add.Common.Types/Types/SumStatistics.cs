/*
 * Running success and error totals held in long, so many ushort batches added through Increase can
 * grow far past 65535.
 */
namespace DorlaNex.Common.Types
{
    public class SumStatistics
    {
        public long SuccessCount { get; private set; }
        public long ErrorCount { get; private set; }

        public SumStatistics(long successCount, long errorCount)
        {
            SuccessCount = successCount;
            ErrorCount = errorCount;
        }

		public SumStatistics()
        {
            SuccessCount = 0;
            ErrorCount = 0;
        }

        /// <summary>
        /// A capped StatisticsItem count passed in here adds as 65535.
        /// </summary>
        public void Increase(ushort successCount, ushort errorCount)
        {
            SuccessCount += successCount;
            ErrorCount += errorCount;
        }
    }
}
