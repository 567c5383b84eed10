/*
 * Accumulates success and error counts and times for sends, saturating rather than wrapping:
 * counts cap at 65535 and times at uint.MaxValue. AppendSuccess and AppendError grow the totals,
 * and AppendRepetitionLevel tracks the min, max, sum and count of repetition levels. The derived
 * properties turn the totals into percentages and averages, returning NaN once an input is zero or
 * capped. Instances combine with +.
 */
using System;

namespace DorlaNex.Common.Types
{
    public class StatisticsItem
	{
		/// <summary>
		/// Running totals; a value sitting at its cap means "at least this much", not an exact
		/// figure.
		/// </summary>
		private ushort _successCount;
		private ushort _errorCount;
		private uint _successTime;
		private uint _errorTime;

		public StatisticsItem(
			ushort successCount, 
			ushort errorCount, 
			uint successTime, 
			uint errorTime, 
			DateTime lastSentTime, 
			DateTime lastSuccessTime, 
			DateTime lastUnsuccessTime)
		{
			_successCount = successCount;
			_errorCount = errorCount;
			_successTime = successTime;
			_errorTime = errorTime;

			LastSendTime = lastSentTime;
			LastSuccessTime = lastSuccessTime;
			LastUnsuccessTime = lastUnsuccessTime;
		}

		public StatisticsItem()
			: this(0, 0, 0, 0, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue)
        {
		}

		public StatisticsItem(ushort successCount, ushort errorCount, uint successTime, uint errorTime)
			: this(successCount, errorCount, successTime, errorTime, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue)
		{
        }		

		/// <summary>
		/// Copies counts, times and last times; NonRequestedPackets and the repetition figures
		/// start at their defaults in the copy.
		/// </summary>
		public StatisticsItem(StatisticsItem value)
		    : this(value._successCount,
		        value._errorCount,
		        value._successTime,
		        value._errorTime,
		        value.LastSendTime,
		        value.LastSuccessTime,
		        value.LastUnsuccessTime)
		{
		}

		public ushort NonRequestedPackets { get; set; }
		public ushort SuccessCount => _successCount;
		public ushort ErrorCount => _errorCount;
		/// <summary>
		/// Adds in ulong so the sum cannot wrap, then clamps: 60000 successes plus 10000 errors
		/// gives 65535, not 4464.
		/// </summary>
		public ushort TotalCount => (ulong) _successCount + (ulong) _errorCount > ushort.MaxValue
			? ushort.MaxValue
            : (ushort)(_successCount + _errorCount);

		public uint SuccessTime => _successTime;
		/// <summary>
		/// Whole seconds from the stored time divided by 1000, capped: 70,000,000 gives 70000,
		/// which is returned as 65535.
		/// </summary>
		public ushort SuccessTimeSec
		{
			get
			{
				const uint maxValueUshort = ushort.MaxValue;
				uint val = (_successTime / 1000); 
				return val >= maxValueUshort ? ushort.MaxValue : (ushort) val;
			}
		}
		public uint ErrorTime => _errorTime;
		public ushort ErrorTimeSec
		{
			get
			{
				const uint maxValueUshort = ushort.MaxValue;
				uint val = (_errorTime / 1000);
				return val >= maxValueUshort ? ushort.MaxValue : (ushort)val;
			}
		}
		/// <summary>
		/// Same clamping as TotalCount, widened to ulong: a sum past uint.MaxValue reports
		/// uint.MaxValue.
		/// </summary>
		public uint TotalTime => (ulong) _successTime + (ulong) _errorTime > uint.MaxValue
			? uint.MaxValue
            : _successTime + _errorTime;

		/// <summary>
		/// NaN when there is nothing to divide by or a count is capped, since a capped count is no
		/// longer exact; 3 successes and 1 error give 75.0.
		/// </summary>
		public double SuccessPercent => TotalCount == 0 ||
		                                _successCount == ushort.MaxValue || 
		                                TotalCount == ushort.MaxValue
            ? double.NaN
			: (_successCount * 100.0D) / TotalCount;

		public double ErrorPercent => TotalCount == 0 ||
		                              _errorCount == ushort.MaxValue ||
		                              TotalCount == ushort.MaxValue
			? double.NaN
			: (_errorCount * 100.0D) / TotalCount;

		/// <summary>
		/// Mean time per success, NaN on zero or capped inputs; 4 successes totalling 1000 give
		/// 250.
		/// </summary>
		public double AverageSuccessTime => _successCount == 0 ||
		                                    _successTime == uint.MaxValue ||
		                                    _successCount == ushort.MaxValue
			? double.NaN
			: (double) _successTime / _successCount;

		public double AverageErrorTime => _errorCount == 0 ||
		                                  _errorTime == uint.MaxValue ||
		                                  _errorCount == ushort.MaxValue
			? double.NaN
			: (double)_errorTime / _errorCount;

		public double AverageTotalTime => TotalCount == 0 ||
		                                  TotalTime == uint.MaxValue ||
		                                  TotalCount == ushort.MaxValue
			? double.NaN
			: (double) TotalTime/TotalCount;

		/// <summary>
		/// Set only by AppendRepetitionLevel and the + operator; all stay 0 until the first level
		/// arrives.
		/// </summary>
		public byte RepetitionMax { get; private set; }
		public byte RepetitionMin { get; private set; }
		public uint RepetitionTotal { get; private set; }
		public uint RepetitionCount { get; private set; }

		public DateTime LastSendTime { get; set; }
		public DateTime LastSuccessTime { get; set; }
		public DateTime LastUnsuccessTime { get; set; }

		/// <summary>
		/// The overflow test is written as _successTime &lt;= uint.MaxValue - time so that the test
		/// cannot itself overflow; a sum that would pass the cap is clamped to it.
		/// </summary>
		public void AppendSuccess(uint time)
		{
            if (_successCount < ushort.MaxValue)
                _successCount++;
            
			if (_successTime <= uint.MaxValue - time)
				_successTime += time;
			else
				_successTime = uint.MaxValue;
		}

		public void AppendError(uint time)
		{
			if(_errorCount < ushort.MaxValue)
				_errorCount++;
			
            if (_errorTime <= uint.MaxValue - time)
				_errorTime += time;
			else
				_errorTime = uint.MaxValue;
		}
	
		/// <summary>
		/// The first level sets both min and max, since their starting 0 would otherwise pin the
		/// minimum; levels 3, 1, 5 give min 1, max 5, total 9 and count 3.
		/// </summary>
		public void AppendRepetitionLevel(byte repetitionLevel)
		{
			if (RepetitionCount > 0)
			{
				if (repetitionLevel < RepetitionMin)
				{
					RepetitionMin = repetitionLevel;
				}
				if (repetitionLevel > RepetitionMax)
				{
					RepetitionMax = repetitionLevel;
				}
			}
			else
			{
				RepetitionMin = RepetitionMax = repetitionLevel;
			}

			RepetitionTotal += repetitionLevel;
			RepetitionCount++;
		}

		/// <summary>
		/// A null operand yields the other operand itself, not a copy, and two nulls yield null.
		/// Counts are summed in int and times in ulong before clamping. Repetition figures are
		/// merged, while NonRequestedPackets and the last times stay at their defaults in the
		/// result.
		/// </summary>
		public static StatisticsItem operator +(StatisticsItem a, StatisticsItem b)
		{
			if (a == null && b == null)
				return null;
		    if (a == null)
		        return b;
		    if (b == null)
		        return a;
            int successCount = a.SuccessCount + b.SuccessCount;
		    int errorCount = a.ErrorCount + b.ErrorCount;
			return new StatisticsItem(
                successCount >= ushort.MaxValue ? ushort.MaxValue : (ushort)successCount,
                errorCount >= ushort.MaxValue ? ushort.MaxValue : (ushort)errorCount,
                (ulong)a.SuccessTime + b.SuccessTime > uint.MaxValue ? uint.MaxValue : a.SuccessTime + b.SuccessTime,
				(ulong)a.ErrorTime + b.ErrorTime > uint.MaxValue ? uint.MaxValue : a.ErrorTime + b.ErrorTime)
			{
				RepetitionMin = Math.Min(a.RepetitionMin, b.RepetitionMin),
				RepetitionMax = Math.Max(a.RepetitionMax, b.RepetitionMax),
				RepetitionCount = a.RepetitionCount + b.RepetitionCount,
				RepetitionTotal = a.RepetitionTotal + b.RepetitionTotal
			};
		}

		/// <summary>
		/// Prints each count followed by its time, and the timestamps with milliseconds.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Suc: {0}-{1}; " +
			                     "Err: {2}-{3}; " +
			                     "Non requested: {4}; " +
			                     "LasSendTime: {5}; " +
			                     "LastSuccessTime: {6}; " +
			                     "LastUnsuccessTime: {7}", 
				_successCount, 
				_successTime, 
				_errorCount, 
				_errorTime, 
				NonRequestedPackets,
                LastSendTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                LastSuccessTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                LastUnsuccessTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
		}
	}
}
