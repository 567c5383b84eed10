namespace SelraNix {
	using System;
	using System.Globalization;

	/// <summary>
	/// Содержит дату и время, а так же статус часов.
	/// </summary>
	public struct DateTimeAndClockStatus : IEquatable<DateTimeAndClockStatus> {
		#region Конструкторы
		/// <summary>
		/// Создает экземпляр структуры DateTimeAndClockStatus.
		/// </summary>
		/// <param name="dateTime">Дата и время.</param>
		/// <param name="clockStatus">Статус часов.</param>
		public DateTimeAndClockStatus(DateTime dateTime, CosemDateTime.Status clockStatus) {
			// Stored as given; the Kind of dateTime is neither checked nor converted.
			_dateTime = dateTime;
			_clockStatus = clockStatus;
		}
		#endregion

		private DateTime _dateTime;
		/// <summary>
		/// Дата и время.
		/// </summary>
		public DateTime DateTime {
			get {
				return _dateTime;
			}
			set {
				_dateTime = value;
			}
		}
		private CosemDateTime.Status _clockStatus;
		/// <summary>
		/// Статус часов.
		/// </summary>
		public CosemDateTime.Status ClockStatus {
			get {
				return _clockStatus;
			}
			set {
				_clockStatus = value;
			}
		}
		#region IEquatable<DateTimeAndClockStatus> Members
		/// <summary>
		/// Реализация интерфейса IEquatable<DateTimeAndClockStatus> для сравнения на равенство
		/// </summary>
		/// <param name="other">Сравниваемый объект.</param>
		/// <returns>True - равны, false - нет.</returns>
		public bool Equals(DateTimeAndClockStatus other) {
			// DateTime equality compares ticks only, so Local and Utc values with equal ticks
			// count as equal.
			return
			(
				_dateTime == other._dateTime
				&&
				_clockStatus == other._clockStatus
				);
		}
		#endregion
		#region object overrides
		/// <summary>
		/// Внутреннее использование
		/// </summary>
		/// <returns>Расширенный текст DateTimeAndClockStatus</returns>
		public override string ToString() {
			// Invariant culture keeps the output independent of the thread culture.
			return string.Format(CultureInfo.InvariantCulture, "{0} ClockStatus: {1}", DateTime, ClockStatus);
		}
		/// <summary>
		/// Возвращает hash код для объекта
		/// </summary>
		/// <returns>Хэш-код для ObjectName экземпляра</returns>
		public override int GetHashCode() {
			// Built from the same two fields Equals compares.
			return _dateTime.GetHashCode() ^ _clockStatus.GetHashCode();
		}
		/// <summary>
		/// Реализация equals для объекта
		/// </summary>
		/// <param name="obj">Другой объект</param>
		/// <returns>Returns а Boolen</returns>
		public override bool Equals(object obj) {
			if (obj is DateTimeAndClockStatus) {
				DateTimeAndClockStatus hs = (DateTimeAndClockStatus)obj;
				return Equals(hs);
			} else {
				return false;
			}
		}
		#endregion



	}
}
