/*
 * Holds a set of settings together with a read-only flag that each setter checks. New instances
 * start with tags shown, tab indentation, the platform newline, an empty item separator and all
 * octet-string conversion options off, and their settings can be changed freely. The shared
 * Default instance is locked during type initialization, so setting any property on it throws
 * InvalidOperationException.
 */
using System;

namespace SelraNix
{
	public class DataCulture
	{
		/// <summary>
		/// Only the static constructor sets this, and no member of the class clears it, so a locked
		/// instance stays locked.
		/// </summary>
		bool _isReadonly;
		DateTimeCulture _dateTimeCulture = new DateTimeCulture();
		bool _showTag = true;
		bool _alwaisShowTagForNullData = true;
		string _levelShiftString = "\t";
		string _lineSeparator = Environment.NewLine;
		string _itemsSeparator = string.Empty;
		bool _tryConvertOctetStringToVisibleString;
		bool _tryConvertOctetStringToDate;
		bool _tryConvertOctetStringToTime;
		bool _tryConvertOctetStringToDateTime;

		public static DataCulture Default;

		/// <summary>
		/// Writes the fields directly rather than through the setters, which is why the date-time
		/// culture can still be assigned after the flag is set.
		/// </summary>
		static DataCulture()
		{
			Default = new DataCulture();
			Default._isReadonly = true;
			Default._dateTimeCulture = DateTimeCulture.Default;
		}

		/// <summary>
		/// Called first in every setter, so a locked instance rejects the change before any field
		/// is touched.
		/// </summary>
		private void CheckReadonly()
		{
			if (_isReadonly)
				throw new InvalidOperationException("DataCulture is readonly");
		}

		public bool IsReadonly
		{
			get { return _isReadonly; }
		}

		public DateTimeCulture DateTimeCulture
		{
			get { return _dateTimeCulture; }
			set 
			{
				CheckReadonly();
				_dateTimeCulture = value; 
			}
		}

		public bool ShowTag
		{
			get { return _showTag; }
			set
			{
				CheckReadonly();
				_showTag = value;
			}
		}

		public bool AlwaisShowTagForNullData
		{
			get { return _alwaisShowTagForNullData; }
			set
			{
				CheckReadonly();
				_alwaisShowTagForNullData = value;
			}
		}

		public string LevelShiftString
		{
			get { return _levelShiftString; }
			set
			{
				CheckReadonly();
				_levelShiftString = value;
			}
		}

		public string LineSeparator
		{
			get { return _lineSeparator; }
			set
			{
				CheckReadonly();
				_lineSeparator = value;
			}
		}

		public string ItemsSeparator
		{
			get { return _itemsSeparator; }
			set
			{
				CheckReadonly();
				_itemsSeparator = value;
			}
		}

		public bool TryConvertOctetStringToVisibleString
		{
			get { return _tryConvertOctetStringToVisibleString; }
			set
			{
				CheckReadonly();
				_tryConvertOctetStringToVisibleString = value;
			}
		}

		public bool TryConvertOctetStringToDate
		{
			get { return _tryConvertOctetStringToDate; }
			set
			{
				CheckReadonly();
				_tryConvertOctetStringToDate = value;
			}
		}

		public bool TryConvertOctetStringToTime
		{
			get { return _tryConvertOctetStringToTime; }
			set
			{
				CheckReadonly();
				_tryConvertOctetStringToTime = value;
			}
		}

		public bool TryConvertOctetStringToDateTime
		{
			get { return _tryConvertOctetStringToDateTime; }
			set
			{
				CheckReadonly();
				_tryConvertOctetStringToDateTime = value;
			}
		}
	}
}
