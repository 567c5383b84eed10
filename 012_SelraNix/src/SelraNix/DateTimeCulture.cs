namespace SelraNix {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Класс содержи св-ва, который используются для локализации
	/// </summary>
	public class DateTimeCulture {
		// Значения, используемые для формирования строкового представления
		private string _yearAny = "XXXX";
		private string _monthDaylightSavingsEnd = "SE";
		private string _monthDaylightSavingsBegin = "SB";
		private string _monthAny = "XX";
		private string _monthCatholicEaster = "CatholicEaster";
		private string _monthOrthodoxEaster = "OrthodoxEaster";
		private string _daySecondLast = "SL";
		private string _dayLast = "DL";
		private string _dayAny = "XX";
		private string _weekDayAny = "X";
		private string _hourAny = "XX";
		private string _minuteAny = "XX";
		private string _secondAny = "XX";
		private string _hundredthsAny = "XXX";
		private string _deviationAny = "X";
		private string _clockStatusAny = "XX";
		private string _deviation = "Deviation";
		private string _clockStatus = "ClockStatus";
		private string _clockStatusInvalidValue = "InvalidValue";
		private string _clockStatusDoubtfulValue = "DoubtfulValue";
		private string _clockStatusDifferentClockBase = "DifferentClockBase";
		private string _clockStatusInvalidClockStatus = "InvalidClockStatus";
		private string _clockStatusDaylightSavingActive = "DaylightSavingActive";
		#region время и дата
		/// <summary>
		/// {0}-{2} are the date parts and {3} the weekday.
		/// </summary>
		private string _dateFormat = "{0}.{1}.{2}({3})";
		private string _timeFormat = "{0}:{1}:{2}.{3}";
		/// <summary>
		/// Placeholders run {0}..{5} in the order date, time, deviation label, deviation, status
		/// label, status. A format that uses a higher index makes string.Format throw
		/// FormatException.
		/// </summary>
		private string _dateTimeFormat = "{0}  {1}  {2}: {3}  {4}: {5}";
		#endregion
		/// <summary>
		/// Set only through the Default initializer and never cleared, so Default stays readonly
		/// for its whole life.
		/// </summary>
		private bool _isReadonly;
		/// <summary>
		/// Проверяет, что класс настроек можно менять
		/// </summary>
		private void CheckReadonly() {
			// Every setter calls this before assigning, so changing the shared Default throws
			// InvalidOperationException.
			if (_isReadonly) {
				throw new InvalidOperationException("DateTimeCulture is readonly");
			}
		}

		/// <summary>
		/// Вкл./выкл возможность изменения класса
		/// </summary>
		public bool IsReadonly {
			get {
				return _isReadonly;
			}
		}

		#region свойства
		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого года
		/// по умолчанию "XXXX"
		/// </summary>
		public string YearAny {
			get {
				return _yearAny;
			}
			set {
				// Values are not validated; null is stored as given.
				CheckReadonly();
				_yearAny = value;
			}
		}


		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения месяца конца летнего времени
		/// по умолчанию "SE"
		/// </summary>
		public string MonthDaylightSavingsEnd {
			get {
				return _monthDaylightSavingsEnd;
			}
			set {
				CheckReadonly();
				_monthDaylightSavingsEnd = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения месяца начала летнего времени
		/// по умолчанию "SB"
		/// </summary>
		public string MonthDaylightSavingsBegin {
			get {
				return _monthDaylightSavingsBegin;
			}
			set {
				CheckReadonly();
				_monthDaylightSavingsBegin = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого месяца
		/// по умолчанию "XX"
		/// </summary>
		public string MonthAny {
			get {
				return _monthAny;
			}
			set {
				CheckReadonly();
				_monthAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения пасхи в католическом календаре
		/// по умолчанию "CatholicEaster"
		/// </summary>
		public string MonthCatholicEaster {
			get {
				return _monthCatholicEaster;
			}
			set {
				CheckReadonly();
				_monthCatholicEaster = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения пасхи в православном календаре
		/// по умолчанию "OrthodoxEaster"
		/// </summary>
		public string MonthOrthodoxEaster {
			get {
				return _monthOrthodoxEaster;
			}
			set {
				CheckReadonly();
				_monthOrthodoxEaster = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения второго с конца дня в месяце
		/// по умолчанию "SL"
		/// </summary>
		public string DaySecondLast {
			get {
				return _daySecondLast;
			}
			set {
				CheckReadonly();
				_daySecondLast = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения последнего дня в месяце
		/// по умолчанию "DL"
		/// </summary>
		public string DayLast {
			get {
				return _dayLast;
			}
			set {
				CheckReadonly();
				_dayLast = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого дня в месяце
		/// по умолчанию "XX"
		/// </summary>
		public string DayAny {
			get {
				return _dayAny;
			}
			set {
				CheckReadonly();
				_dayAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого дня недели
		/// по умолчанию "X"
		/// </summary>
		public string WeekDayAny {
			get {
				return _weekDayAny;
			}
			set {
				CheckReadonly();
				_weekDayAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого часа
		/// по умолчанию "XX"
		/// </summary>
		public string HourAny {
			get {
				return _hourAny;
			}
			set {
				CheckReadonly();
				_hourAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любой минуты
		/// по умолчанию "XX"
		/// </summary>
		public string MinuteAny {
			get {
				return _minuteAny;
			}
			set {
				CheckReadonly();
				_minuteAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любой секунды
		/// по умолчанию "XX"
		/// </summary>
		public string SecondAny {
			get {
				return _secondAny;
			}
			set {
				CheckReadonly();
				_secondAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения сотых доли секунды
		/// по умолчанию "XXX"
		/// </summary>
		public string HundredthsAny {
			get {
				return _hundredthsAny;
			}
			set {
				CheckReadonly();
				_hundredthsAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого смещения часового пояса
		/// по умолчанию "X"
		/// </summary>
		public string DeviationAny {
			get {
				return _deviationAny;
			}
			set {
				CheckReadonly();
				_deviationAny = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения любого статуса часов
		/// по умолчанию "XX"
		/// </summary>
		public string ClockStatusAny {
			get {
				return _clockStatusAny;
			}
			set {
				CheckReadonly();
				_clockStatusAny = value;
			}
		}



		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения смещения часового пояса
		/// по умолчанию "Deviation"
		/// </summary>
		public string Deviation {
			get {
				return _deviation;
			}
			set {
				CheckReadonly();
				_deviation = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов
		/// по умолчанию "ClockStatus"
		/// </summary>
		public string ClockStatus {
			get {
				return _clockStatus;
			}
			set {
				CheckReadonly();
				_clockStatus = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов со значением "InvalidValue"
		/// по умолчанию "InvalidValue"
		/// </summary>
		public string ClockStatusInvalidValue {
			get {
				return _clockStatusInvalidValue;
			}
			set {
				CheckReadonly();
				_clockStatusInvalidValue = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов со значением "DoubtfulValue"
		/// по умолчанию "DoubtfulValue"
		/// </summary>
		public string ClockStatusDoubtfulValue {
			get {
				return _clockStatusDoubtfulValue;
			}
			set {
				CheckReadonly();
				_clockStatusDoubtfulValue = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов со значением "DifferentClockBase"
		/// по умолчанию "DifferentClockBase"
		/// </summary>
		public string ClockStatusDifferentClockBase {
			get {
				return _clockStatusDifferentClockBase;
			}
			set {
				CheckReadonly();
				_clockStatusDifferentClockBase = value;
			}
		}

		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов со значением "InvalidClockStatus"
		/// по умолчанию "InvalidClockStatus"
		/// </summary>
		public string ClockStatusInvalidClockStatus {
			get {
				return _clockStatusInvalidClockStatus;
			}
			set {
				CheckReadonly();
				_clockStatusInvalidClockStatus = value;
			}
		}


		/// <summary>
		/// Получает или задает строковое представление символа
		/// для обозначения статуса часов со значением "DaylightSavingActive"
		/// по умолчанию "DaylightSavingActive"
		/// </summary>
		public string ClockStatusDaylightSavingActive {
			get {
				return _clockStatusDaylightSavingActive;
			}
			set {
				CheckReadonly();
				_clockStatusDaylightSavingActive = value;
			}
		}

		/// <summary>
		/// Получает или задает формат отображения даты 
		/// по умолчанию "{0}.{1}.{2}({3})" 
		/// где для даты {0}.{1}.{2}, для дня недели ({3})
		/// </summary>
		public string DateFormat {
			get {
				return _dateFormat;
			}
			set {
				CheckReadonly();
				_dateFormat = value;
			}
		}

		/// <summary>
		/// Получает или задает формат отображения времени
		/// по умолчанию "{0}:{1}:{2}.{3}" 
		/// где для времени {0}:{1}:{2}, для сотых секунды {3}
		/// </summary>
		public string TimeFormat {
			get {
				return _timeFormat;
			}
			set {
				CheckReadonly();
				_timeFormat = value;
			}
		}

		/// <summary>
		/// Получает или задает формат отображения даты и времени при выводе
		/// значения статуса часов, смещения для 
		/// по умолчанию "{0}  {1}  {2}: {3}  {4}: {5}" 
		/// где {0} - дата
		/// {1} - время
		/// {2} - для смещения часового пояса от гриниция
		/// {3} - значение смещения
		/// {4} - для статуса часов
		/// {5} - значения статуса часов
		/// </summary>
		public string DateTimeFormat {
			get {
				return _dateTimeFormat;
			}
			set {
				CheckReadonly();
				_dateTimeFormat = value;
			}
		}

		#endregion

		/// <summary>
		/// Преобразует статус часов в строковое представление
		/// </summary>
		/// <param name="clockStatus"></param>
		/// <returns>Возвращает конвертированный статус в качестве строки,
		/// если статус = 0xFF - "XX". 
		/// Все остальное - статусы через ','
		/// </returns>
		public string ClockStatusToString(CosemDateTime.Status clockStatus) {

			// Добавляет в список все статусы, согласно параметрам
			List<string> list = new List<string>();
			// Если ничего не выбрано, это Any
			if (clockStatus == CosemDateTime.STATUS_NOT_SPECIFIED) {
				// 0xFF means not specified and prints as the single "any" text, even though its
				// bits would match every flag.
				list.Add(_clockStatusAny);
			} else {
				// Flags are listed in ascending bit order. Bits 0x10-0x40 have no text and are
				// dropped, and a status of 0 yields an empty string.
				if ((clockStatus & CosemDateTime.Status.InvalidValue) != 0) {
					list.Add(_clockStatusInvalidValue);
				}
				if ((clockStatus & CosemDateTime.Status.DoubtfulValue) != 0) {
					list.Add(_clockStatusDoubtfulValue);
				}
				if ((clockStatus & CosemDateTime.Status.DifferentClockBase) != 0) {
					list.Add(_clockStatusDifferentClockBase);
				}
				if ((clockStatus & CosemDateTime.Status.InvalidClockStatus) != 0) {
					list.Add(_clockStatusInvalidClockStatus);
				}
				if ((clockStatus & CosemDateTime.Status.DaylightSavingActive) != 0) {
					list.Add(_clockStatusDaylightSavingActive);
				}
			}

			// Example: 0x81 gives "InvalidValue, DaylightSavingActive".
			return string.Join(", ", list.ToArray());
		}

		/// <summary>
		/// Объект Culture, который применяется по-умолчанию
		/// Всегда IsRedonly == true
		/// </summary>
		public static DateTimeCulture Default = new DateTimeCulture() { _isReadonly = true };


	}
}
