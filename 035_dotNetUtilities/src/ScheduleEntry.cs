namespace Add.Utilities
{
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// One cron entry<br/>
	/// Contains properties useful for working with this value
	/// </summary>
	public class ScheduleEntry
	{
		#region Fields

		/// <summary>
		/// Parsed entry values collection
		/// </summary>
		private readonly List<int> _values;

		/// <summary>
		/// Parsed entry inverse values collection
		/// </summary>
		private readonly List<int> _inverseValues;

		/// <summary>
		/// Minimum value in entry diapazon
		/// </summary>
		private readonly int _minValue;

		/// <summary>
		/// Maximum value in entry diapazon
		/// </summary>
		private readonly int _maxValue;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="expression">Entry expression</param>
		/// <param name="minValue">Entry minimum value</param>
		/// <param name="maxValue">Entry maximum value</param>
		public ScheduleEntry(string expression, int minValue, int maxValue)
		{
			this._minValue = minValue;
			this._maxValue = maxValue;
			this._values = new List<int>();
			this._inverseValues = new List<int>();
			// Each comma-separated part is a value, a range "a-b" or "*", with an optional
			// "/step". Empty parts, as in "1,,2", are rejected.
			string[] parts = expression.Split(new[] { ',' });
			foreach (string entry in parts)
			{
				string currEntry = entry;
				if (string.IsNullOrEmpty(currEntry))
					throw new ScheduleException("Invalid expression: {0}. Entry is empty", expression);
				try
				{
					// The step is stripped first, so ParseEntry sees only the value or range.
					int period = this.ExtractPeriod(ref currEntry);
					this.ParseEntry(currEntry, period);
				}
				catch (ScheduleException ex)
				{
					// Rethrown so the message names the whole expression, not just the failing
					// part.
					throw new ScheduleException(ex, "Invalid expression: {0}. {1}", expression, ex.Message);
				}
			}
			if (this._values.Count <= 0)
				throw new ScheduleException("Invalid expression: {0}", expression);

			// Sort parsed values
			this._values.Sort();
			// Parse inverse values
			for (int i = _minValue; i <= _maxValue; i++)
			{
				// Inverse values are every unselected value in [min, max], in ascending order. For
				// example, minutes "0-29" give inverse 30..59.
				if (!this._values.Contains(i))
					this._inverseValues.Add(i);
			}
		}

		#endregion

		#region Parsing

		/// <summary>
		/// Extrac period from entry while it exists<br/>
		/// Returns 0 if period is not specified
		/// </summary>
		/// <param name="entry">Cron entry</param>
		/// <returns>Period</returns>
		private int ExtractPeriod(ref string entry)
		{
			int period = 0;
			// "5/10" gives value 5 and step 10. More than one slash is rejected, and the step must
			// be a positive integer.
			string[] parts = entry.Split(new[] { '/' });
			switch (parts.Length)
			{
				case 1:
					break;
				case 2:
					if (string.IsNullOrEmpty(parts[1]))
						throw new ScheduleException("Period is empty", entry);
					if (!int.TryParse(parts[1], out period))
						throw new ScheduleException("Bad period", entry);
					if (period < 1)
						throw new ScheduleException("Bad period", entry);
					entry = parts[0];
					// "/5" leaves an empty value here.
					if (string.IsNullOrEmpty(entry))
						throw new ScheduleException("Value is empty", entry);
					break;
				default:
					throw new ScheduleException("Invalid entry: {0}", entry);
			}
			return period;
		}

		/// <summary>
		/// Parse entry with specified period
		/// </summary>
		/// <param name="entry">Entry</param>
		/// <param name="period">Period</param>
		private void ParseEntry(string entry, int period)
		{
			// There is interval value
			string[] parts = entry.Split(new[] { '-' });
			// A range allows one dash, so negative numbers can't be written. "-5" becomes an empty
			// range start and fails to parse.
			if (parts.Length > 2)
				throw new ScheduleException("Invalid entry: {0}", entry);
			switch (parts.Length)
			{
				case 1:
					// There is a single value
					this.ParseSingleValue(entry, period);
					break;
				case 2:
					this.ParseIntervalValue(parts[0], parts[1], period);
					break;
				default:
					throw new ScheduleException("Invalid entry: {0}", entry);
			}
		}

		/// <summary>
		/// Parse single value
		/// </summary>
		/// <param name="entry">Cron entry</param>
		/// <param name="period">Entry period</param>
		private void ParseSingleValue(string entry, int period)
		{
			int i;

			// Check if value is "*"
			if (entry == "*")
			{
				if (period == 0)
					period = 1;
				for (i = _minValue; i <= _maxValue; i += period)
				{
					if (!this._values.Contains(i))
						this._values.Add(i);
				}
				return;
			}

			// Try to extract single value
			int value;
			if (!int.TryParse(entry, out value))
				throw new ScheduleException("Invalid entry: {0}", entry);
			if (value < _minValue)
				throw new ScheduleException("Invalid entry: {0}. Value is less than minimum expected", entry);
			if (value > _maxValue)
				throw new ScheduleException("Invalid entry: {0}. Value is greater than maximum expected", entry);
			
			// Check period
			if (period == 0)
			{
				// Single value case
				if (!this._values.Contains(value))
					this._values.Add(value);
				return;
			}

			// Scan period
			for (i = value; i <= _maxValue; i += period)
			{
				// The Contains checks keep values distinct when parts overlap, as in "1-5,3".
				if (!this._values.Contains(i))
					this._values.Add(i);
			}
		}

		/// <summary>
		/// Parse interval value
		/// </summary>
		/// <param name="from">From value</param>
		/// <param name="to">To value</param>
		/// <param name="period">Values period</param>
		private void ParseIntervalValue(string from, string to, int period)
		{
			int min, max;
			if (!int.TryParse(from, out min))
				throw new ScheduleException("Invalid value: {0}", from);
			if (!int.TryParse(to, out max))
				throw new ScheduleException("Invalid value: {0}", to);
			if (min < _minValue)
				throw new ScheduleException("Invalid value: {0}. Value is less than minimum expected", from);
			if (max > _maxValue)
				throw new ScheduleException("Invalid value: {0}. Value is greater than maximum expected", to);
			// Reversed ranges such as "10-5" are rejected rather than wrapped.
			if (min > max)
				throw new ScheduleException("Invalid entry: {0}-{1}. Maximum value less than minimum value", from, to);
			if (period == 0)
				period = 1;
			// In hours, "8-18/4" gives 8, 12, 16.
			for (int i = min; i <= max; i += period)
			{
				if (!this._values.Contains(i))
					this._values.Add(i);
			}
		}

		/// <summary>
		/// Weekdays are parsed over 0..7, and 7 is folded into 0 (Sunday, as in DayOfWeek), so only
		/// 0..6 remain. Inserting at index 0 keeps the list sorted.
		/// </summary>
		public void WeekDayCorrection()
		{
			if (this._values.Contains(7) && !this._values.Contains(0))
			{
				this._values.Insert(0, 0);
				this._inverseValues.Remove(0);
			}
			this._values.Remove(7);
			this._inverseValues.Remove(7);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// First value in entry
		/// </summary>
		public int First
		{
			// Values are sorted and never empty after construction, so First and Last are the
			// minimum and maximum.
			get { return this._values[0]; }
		}

		/// <summary>
		/// Last value in entry
		/// </summary>
		public int Last
		{
			get { return this._values[this._values.Count - 1]; }
		}

		/// <summary>
		/// Next value in entry starting from specified
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Next value -1 if not found</returns>
		public int Next(int start)
		{
			// Relies on sorted order. Returns the smallest value >= start, or -1 when start is
			// above every value.
			foreach (int value in this._values)
			{
				if (value >= start)
					return value;
			}
			return -1;
		}

		/// <summary>
		/// Previous value in entry starting from specified
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Previous value -1 if not found</returns>
		public int Previous(int start)
		{
			// Returns the largest value <= start, or -1 when start is below every value.
			for (int i = this._values.Count - 1; i >= 0; i--)
			{
				if (this._values[i] <= start)
					return this._values[i];
			}
			return -1;
		}

		/// <summary>
		/// Determine, does the entry containts specified value
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns></returns>
		public bool Contains(int value)
		{
			return this._values.Contains(value);
		}

		/// <summary>
		/// First inverse value in entry
		/// </summary>
		public int InverseFirst
		{
			get
			{
				// The inverse set is empty when the entry covers its whole range, as with "*". -1
				// signals that.
				if (this._inverseValues.Count == 0)
					return -1;
				return this._inverseValues[0];
			}
		}

		/// <summary>
		/// Last inverse value in entry
		/// </summary>
		public int InverseLast
		{
			get
			{
				if (this._inverseValues.Count == 0)
					return -1;
				return this._inverseValues[this._inverseValues.Count - 1];
			}
		}

		/// <summary>
		/// Next value in inverse values starting from specified
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Next value -1 if not found</returns>
		public int InverseNext(int start)
		{
			foreach (int value in this._inverseValues)
			{
				if (value >= start)
					return value;
			}
			return -1;
		}

		/// <summary>
		/// Previous value in inverse values starting from specified
		/// </summary>
		/// <param name="start">Start</param>
		/// <returns>Previous value -1 if not found</returns>
		public int InversePrevious(int start)
		{
			for (int i = this._inverseValues.Count - 1; i >= 0; i--)
			{
				if (this._inverseValues[i] <= start)
					return this._inverseValues[i];
			}
			return -1;
		}

		/// <summary>
		/// Determine, does the inverse values collection containts specified value
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns></returns>
		public bool InverseContains(int value)
		{
			return this._inverseValues.Contains(value);
		}

		/// <summary>
		/// String representation
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (int value in _values)
			{
				sb.Append(value);
				sb.Append(',');
			}
			// For example, values 1, 2, 3 give "1,2,3".
			return sb.ToString().TrimEnd(new[] { ',' });
		}

		#endregion
	}
}
