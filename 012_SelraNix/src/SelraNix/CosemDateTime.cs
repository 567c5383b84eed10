namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;

	#region CosemDateTime structure
	/// <summary>
	/// CosemDateTime структура описывает системное время.
	/// Класс может использоваться переходной структуры 
	/// для передачи скорректированных параметров времени.
	/// </summary>
	public struct CosemDateTime : IEquatable<CosemDateTime> {
		/// <summary>
		/// Условие совпадения для аттрибутов времени и даты.
		/// Обязательно для использования при совместном с date_time_base.
		/// </summary>
		public const short DeviationAny = unchecked((short)0x8000);	// FFFF8000h

		/// <summary>
		/// Статус времени
		/// </summary>
		[Flags]
		public enum Status : byte {
			/// <summary>
			/// Invalid value
			/// </summary>
			/// <remarks>
			/// Значения не проверены на достоверность.
			/// Они просто скопированы из регистра при считывании
			/// или из принятого APDU при записи. 
			/// </remarks>
			InvalidValue = 0x01,

			/// <summary>
			/// При установке устанавливается, если источник 
			/// 	часов доверия недостоин. Это также значение при считывании  
			/// 	если если часы находятся в спящем режиме .
			/// </summary>
			DoubtfulValue = 0x02,

			/// <summary>
			/// Установлен, если при установке даты, время и  
			/// 	значения deviation_value различны. Это значение при считывании  
			/// 	когда часы в спящем режиме .
			/// </summary>
			DifferentClockBase = 0x04,

			/// <summary>
			/// При установке устанавливается, когда источника 
			/// 	источник часов не соответствует requirements.
			/// 	Это также значение при чтении, если часы были остановлены. 
			/// </summary>
			InvalidClockStatus = 0x08,

			/// <summary>
			/// Показывает, что активно
			/// 	daylight_savings_deviation. 
			/// </summary>
			DaylightSavingActive = 0x80
		}

		/// <summary>
		/// not_specified or for the transitional APDU only
		/// </summary>
		public const
		Status STATUS_NOT_SPECIFIED = (Status)0xFF;

		#region internal methods

		// Prepares deviation value for assignment according to CheckDeviation setting
		private static short PrepareDeviation(short deviation) {
			// DeviationAny (-32768) skips the range check; it lies outside -720..720 and would
			// otherwise always be rejected or replaced.
			if (deviation != DeviationAny) {
				// The range is ±720 minutes (±12 hours). For example, 180 (UTC+3) passes and 780
				// fails.
				if ((deviation < -720) || (deviation > 720)) {
					// When CheckDeviation is true an out-of-range value throws. When it is false
					// the value is replaced by DeviationAny rather than stored.
					if (CheckDeviation) {
						throw new CosemException(
							string.Format(CultureInfo.InvariantCulture,
							"Invalid deviation value {0} in CosemDateTime", deviation));
					} else {
						// DeviationAny used as valid (compatible) value
						// when CheckDeviation is false
						return DeviationAny;
					}
				}
			}
			return deviation;
		}

		#endregion

		#region public fields and properties
		/// <summary>
		/// Получает или задает дату
		/// </summary>
		public CosemDate Date;

		/// <summary>
		/// Получает или задает время
		/// </summary>
		public CosemTime Time;

		/// <summary>
		/// Holds DeviationAny or a value in -720..720 when assigned through the property or the
		/// explicit-deviation constructors. The default struct value is 0.
		/// </summary>
		private short _deviation;
		/// <summary>
		/// Получает или задает смещение часового пояса в минутах от Гринвича.
		/// Должно быть задано значение от -720 до 720 или DeviationAny.
		/// </summary>
		public short Deviation {
			get {
				return _deviation;
			}
			set {
				// Every assignment goes through PrepareDeviation, so this setter can throw
				// CosemException when CheckDeviation is true.
				_deviation = PrepareDeviation(value);
			}
		}

		/// <summary>
		/// Статус системных часов
		/// </summary>
		public Status ClockStatus;
		#endregion

		#region constructors

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="year">Год</param>
		/// <param name="month">Месяц 1..12</param>
		/// <param name="day">Число месяца 1..31</param>
		/// <param name="weekDay">День недели 1..7</param>
		/// <param name="hour">Час</param>
		/// <param name="minute">Минута</param>
		/// <param name="second">Секунда</param>
		/// <param name="hundredths">Сотые доли секунды</param>
		/// <param name="deviation">Смещение часового пояса в минутах от Гринвича</param>
		/// <param name="clockStatus">Статус единицы измерения времени</param>
		public CosemDateTime(ushort year, byte month, byte day, byte weekDay,
			byte hour, byte minute, byte second, byte hundredths,
			short deviation, Status clockStatus) {

			// Типы для аргументов выбраны по минимальным требованиям спецификации. 
			// Выбирать ushort для week_day не имеет смысла, 
			// т.к. конструктор дат может преобразовать это число в byte

			Date = new CosemDate(year, month, day, weekDay);
			Time = new CosemTime(hour, minute, second, hundredths);
			// Same range rule as the Deviation setter; may throw CosemException.
			_deviation = PrepareDeviation(deviation);
			ClockStatus = clockStatus;
		}

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="date">Дата (день недели не вычисляется автоматически)</param>
		/// <param name="time">Время</param>
		/// <param name="deviation">Смещение часового пояса в минутах от Гринвича</param>
		/// <param name="clockStatus">Статус единицы измерения времени</param>
		public CosemDateTime(CosemDate date, CosemTime time,
			short deviation, Status clockStatus) {

			Date = date;
			Time = time;
			_deviation = PrepareDeviation(deviation);
			ClockStatus = clockStatus;
		}

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="localDateTime">Местное дата и время</param>
		/// <param name="deviation">Смещение часового пояса в минутах от Гринвича</param>
		/// <param name="clockStatus">Статус единицы измерения времени</param>
		public CosemDateTime(DateTime localDateTime,
			short deviation, Status clockStatus) {

			Date = new CosemDate(localDateTime);
			Time = new CosemTime(localDateTime.TimeOfDay);
			_deviation = PrepareDeviation(deviation);
			ClockStatus = clockStatus;
		}

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="dateTime">Дата и время</param>
		public CosemDateTime(DateTime dateTime)
			: this(dateTime, false) {
		}

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="dateTime">Дата и время</param>
		/// <param name="useCorrectDeviation">Если истина, то отклонение (deviation_value) будет учитывать переход на летнее время</param>
		public CosemDateTime(DateTime dateTime, bool useCorrectDeviation)
			: this(dateTime, useCorrectDeviation, TimeZone.CurrentTimeZone) {
		}

		/// <summary>
		/// Конструктор структуры CosemDateTime
		/// </summary>
		/// <param name="dateTime">Дата и время</param>
		/// <param name="useCorrectDeviation">Если истина, то отклонение (deviation_value) будет учитывать переход на летнее время</param>
		/// <param name="timeZone">Информация о часовых поясах указанного местоположения.</param>
		public CosemDateTime(DateTime dateTime, bool useCorrectDeviation, TimeZone timeZone) {
			try {
				// DST rules are taken for the calendar year of the given value, so a UTC value
				// close to New Year is judged by that year's rules.
				DaylightTime dlt = timeZone.GetDaylightChanges(dateTime.Year);
				TimeSpan deltaTime = dlt.Delta;

				// если есть переход на летнее время
				if ((deltaTime.Ticks != 0) // если разница в часах не равна нулю
					&& (dlt.Start.Ticks != 0) // задано начало летнего времени
					&& (dlt.End.Ticks != 0)) { // задан конец летнего времени

					// Converting the day before DST starts yields the UTC moment with the standard
					// offset. utcSutki is then the DST start expressed in UTC, e.g. start 02:00
					// local at standard offset +2 gives 00:00 UTC.
					DateTime utcStart = timeZone.ToUniversalTime(dlt.Start.AddDays(-1));
					DateTime utcSutki = utcStart.AddDays(1);

					// For UTC input the DST flag is derived by comparing ticks with the transition
					// instants. For Local or Unspecified input it comes from IsDaylightSavingTime
					// instead.
					if (dateTime.Kind == DateTimeKind.Utc) {
						ClockStatus = 0;
						// Start before End: daylight time lies inside one calendar year, so the
						// flag is set for UTC values from utcSutki up to the converted end.
						if ((dlt.Start.Ticks != dlt.End.Ticks)
							&& (dlt.Start.Ticks < dlt.End.Ticks)) {
							if (utcSutki.Ticks <= dateTime.Ticks) {
								// The upper bound is the end converted to UTC less Delta; values
								// at or after it are left without the DST flag.
								if ((timeZone.ToUniversalTime(dlt.End)).Subtract(dlt.Delta).Ticks
									>
									 dateTime.Ticks) {
									ClockStatus = Status.DaylightSavingActive;
								}
							}
						}

						// Start after End: daylight time spans New Year, so the flag is set before
						// the end bound or from utcSutki onwards.
						if ((dlt.Start.Ticks != dlt.End.Ticks)
							&& (dlt.Start.Ticks > dlt.End.Ticks)) {
							if ((dateTime.Ticks < timeZone.ToUniversalTime(dlt.End.Subtract(dlt.Delta)).Ticks)
								||
								(dateTime.Ticks >= utcSutki.Ticks)) {
								ClockStatus = Status.DaylightSavingActive;
							}
						}
						DateTime localDateTime = timeZone.ToLocalTime(dateTime);
						// If the local result equals the DST start exactly, the conversion is
						// redone one day later and stepped back a day, so the wall time uses the
						// offset in force on the following day.
						dateTime = (localDateTime.Equals(dlt.Start)) ?
							(timeZone.ToLocalTime(dateTime.AddDays(1))).AddDays(-1) :
							localDateTime;
					} else {
						// DateTime.IsDaylightSavingTime consults the process's current time zone,
						// not the timeZone argument.
						ClockStatus = (dateTime.IsDaylightSavingTime()) ? Status.DaylightSavingActive : (Status)0;
					}

					// если нет перехода при летнего времени
				} else {
					// No DST period in this zone and year: the status is cleared, and only UTC
					// input is converted; Local and Unspecified values are kept as given.
					ClockStatus = 0;

					// если передан параметр utc
					// то конвертируем его в местное время
					if (dateTime.Kind == DateTimeKind.Utc) {
						dateTime = timeZone.ToLocalTime(dateTime);
					}
				}

				// отклонение часового пояса в минутах от гринвича
				if (dlt.Start.Ticks == dlt.End.Ticks) {
					deltaTime = timeZone.GetUtcOffset(dateTime);
					// Assigned directly, bypassing PrepareDeviation, so CheckDeviation has no
					// effect here. The cast drops fractional minutes.
					_deviation = (short)deltaTime.TotalMinutes;
				} else {
					deltaTime = timeZone.GetUtcOffset(dlt.Start.AddDays(-1));
					_deviation = (short)deltaTime.TotalMinutes;
				}

				// если в системном классе задано учитывание летнего времени при отклонении
				if (useCorrectDeviation || UseCorrectDeviation) {
					if ((ClockStatus & Status.DaylightSavingActive) != 0) {
						_deviation += (short)dlt.Delta.TotalMinutes;
					}
				}

				// Date and time are built from the converted value, so they always describe local
				// wall time, never UTC.
				Date = new CosemDate(dateTime);
				Time = new CosemTime(dateTime.TimeOfDay);

			} catch (ArgumentOutOfRangeException ex) {
				// Only ArgumentOutOfRangeException is wrapped; other exceptions from the time zone
				// pass through unchanged.
				throw new CosemException("CosemDateTime exception", ex);
			}
		}
		#endregion

		#region ToString

		//! Значения, используемые для преобразования даты-времени в строку
		//! должны быть в классе настроек DateTimeCulture,
		//! а не в СДТ, чтобы можно было включать файл СДТ в проект
		//! с любым классом настроек.
		//! Dont follow Microsoft recommendation to use Locale Invariant Format
		//! for serialization and communication, since all text in COSEM
		//! chosen by local culture and used for communication in local culture

		/// <summary>
		/// Internal usage
		/// </summary>
		/// <returns>Extended text description for CosemDateTime</returns>
		public override string ToString() {
			// Uses the shared readonly DateTimeCulture.Default.
			return ToString(DateTimeCulture.Default);
		}

		/// <summary>
		/// Internal usage
		/// </summary>
		/// <param name="culture">Специальные символы
		/// and descriptors</param>
		/// <returns>Extended text description for CosemDateTime</returns>
		public string ToString(DateTimeCulture culture) {
			// Positional arguments: {0} date, {1} time, {2} deviation label, {3} deviation value
			// or its "any" text, {4} status label, {5} status text. A culture's DateTimeFormat
			// must use these indices.
			return string.Format(CultureInfo.InvariantCulture, culture.DateTimeFormat
				, Date.ToString(culture), Time.ToString(culture)
				, culture.Deviation, (Deviation == DeviationAny) ? culture.DeviationAny : Deviation.ToString(CultureInfo.InvariantCulture)
				, culture.ClockStatus, culture.ClockStatusToString(ClockStatus));
		}

		#endregion

		#region object overrides

		/// <summary>
		/// Возвращает hash код для объекта
		/// </summary>
		/// <returns>Хэш-код для ObjectName экземпляра</returns>
		public override int GetHashCode() {
			// Hashes the same four fields that Equals compares, keeping the two consistent.
			return Date.GetHashCode() ^ Time.GetHashCode()
				^ _deviation.GetHashCode() ^ ClockStatus.GetHashCode();
		}

		/// <summary>
		/// Реализация equals для объекта
		/// </summary>
		/// <param name="obj">Другой объект</param>
		/// <returns>Returns а Boolen</returns>
		public override bool Equals(object obj) {
			if (obj is CosemDateTime) {
				CosemDateTime hs = (CosemDateTime)obj;
				return Equals(hs);
			} else {
				return false;
			}
		}

		#endregion

		#region IEquatable<CosemDateTime> implementation

		/// <summary>
		/// Реализация интерфейса IEquatable<CosemDateTime> для сравнения на равенство
		/// </summary>
		/// <param name="other">Другой объект</param>
		/// <returns>Истина, если объекты равны, ложь в ином случае</returns>
		public bool Equals(CosemDateTime other) {
			return
			(
				Date.Equals(other.Date)
				&&
				Time.Equals(other.Time)
				&&
				Deviation == other.Deviation
				&&
				ClockStatus == other.ClockStatus
				);
		}

		#endregion

		#region encoding/decoding

		/// <summary>
		/// Кодирует дату.
		/// </summary>
		/// <param name="buf">Буфер</param>
		public void Encode(List<byte> buf) {
			// Field order must match Decode and the offsets in IsCompatible: date bytes 0-4, time
			// 5-8, deviation 9-10, status 11.
			Date.Encode(buf);
			Time.Encode(buf);
			AxdrHelper.EncodeInt16(Deviation, buf);
			AxdrHelper.EncodeUInt8((byte)ClockStatus, buf);
		}

		/// <summary>
		/// Кодирует дату в поток
		/// </summary>
		/// <param name="stream">Поток</param>
		public void Encode(Stream stream) {
			Date.Encode(stream);
			Time.Encode(stream);
			AxdrHelper.EncodeInt16(Deviation, stream);
			AxdrHelper.EncodeUInt8((byte)ClockStatus, stream);
		}

		/// <summary>
		/// Кодирует CosemDateTime.
		/// </summary>
		/// <returns>Результат кодирования.</returns>
		public byte[] Encode() {
			List<byte> buf = new List<byte>();
			Encode(buf);
			return buf.ToArray();
		}

		/// <summary>
		/// Декодирует CosemDateTime.
		/// </summary>
		/// <param name="en">Перечислитель для массива байтов.</param>
		/// <returns>Результат декодирования.</returns>
		public static CosemDateTime Decode(ref List<byte>.Enumerator en) {
			CosemDateTime result = new CosemDateTime();

			bool dataIsNotAvailable = false;

			// A CosemException in date, time or deviation is recorded instead of thrown, and
			// decoding moves on to the next part.
			try {
				result.Date = CosemDate.Decode(ref en);
			} catch (CosemException) {

				dataIsNotAvailable = true;
			}
			try {
				result.Time = CosemTime.Decode(ref en);
			} catch (CosemException) {
				dataIsNotAvailable = true;
			}
			try {
				// The property setter applies the range rule. With CheckDeviation true, an
				// out-of-range value throws here and marks the whole result as unavailable.
				result.Deviation = AxdrHelper.DecodeInt16(ref en);
			} catch (CosemException) {
				dataIsNotAvailable = true;
			}
			// Status decoding is not guarded; any exception from it propagates to the caller.
			result.ClockStatus = (Status)AxdrHelper.DecodeUInt8(ref en);

			// If any part failed, every field is replaced by the all-unspecified pattern with
			// InvalidValue, discarding the parts that did decode.
			if (dataIsNotAvailable) {
				result.Date = new CosemDate(0xFFFF, 0xFF, 0xFF, 0xFF);
				result.Time = new CosemTime(0xFF, 0xFF, 0xFF, 0xFF);
				result.Deviation = DeviationAny;
				result.ClockStatus = Status.InvalidValue;
			}

			return result;
		}

		/// <summary>
		/// Декодирует CosemDateTime из потока.
		/// </summary>
		/// <param name="stream">Поток</param>
		/// <returns>Результат декодирования.</returns>
		public static CosemDateTime Decode(Stream stream) {
			CosemDateTime result = new CosemDateTime();

			bool dataIsNotAvailable = false;

			// Same recovery rules as the enumerator overload.
			try {
				result.Date = CosemDate.Decode(stream);
			} catch (CosemException) {
				dataIsNotAvailable = true;
			}
			try {
				result.Time = CosemTime.Decode(stream);
			} catch (CosemException) {
				dataIsNotAvailable = true;
			}
			try {
				result.Deviation = AxdrHelper.DecodeInt16(stream);
			} catch (CosemException) {
				dataIsNotAvailable = true;
			}
			// Not guarded, as in the enumerator overload.
			result.ClockStatus = (Status)AxdrHelper.DecodeUInt8(stream);

			if (dataIsNotAvailable) {
				result.Date = new CosemDate(0xFFFF, 0xFF, 0xFF, 0xFF);
				result.Time = new CosemTime(0xFF, 0xFF, 0xFF, 0xFF);
				result.Deviation = DeviationAny;
				result.ClockStatus = Status.InvalidValue;
			}

			return result;
		}

		/// <summary>
		/// Декодирует CosemDateTime.
		/// </summary>
		/// <param name="buf">Массив байтов с данными.</param>
		/// <returns>Результат декодирования.</returns>
		public static CosemDateTime Decode(IEnumerable<byte> buf) {
			// The input is copied because the decoder needs a List<byte>.Enumerator. Bytes after
			// the structure are left unread.
			List<byte> list = new List<byte>(buf);
			List<byte>.Enumerator en = list.GetEnumerator();
			return Decode(ref en);
		}
		#endregion

		#region convertions

		/// <summary>
		/// Проверяет, содержит ли в себе структура с'ДатаВремя' допустимое
		/// представление UTC и (нет спецкодов в дате и времени)
		/// </summary>
		/// <returns>Истина, если структура может быть конвертирована в
		/// определенный DateTime</returns>
		public bool IsDeterminate() {
			return IsDeterminate(0);
		}

		/// <summary>
		/// Проверяет, содержит ли в себе структура с'ДатаВремя' допустимое
		/// представление UTC и (нет спецкодов в дате и времени)
		/// </summary>
		/// <param name="options">Опции для конвертирующего 
		/// DateTime.Weekday не учитывается</param>
		/// <returns>Истина, если структура содержит допустимое представление
		/// к моменту времени без спецкодов</returns>
		public bool IsDeterminate(DateTimeConvertOptions options) {
			// Only date and time decide determinacy; deviation and clock status are ignored.
			return (Date.IsDeterminate(options) && Time.IsDeterminate(options));
		}

		/// <summary>
		/// Преобразует строку в 'дата-время' в DateTime
		/// который замещает DateTario и день на текущий день, если используется
		/// DateTime convertion option
		/// секунд на 0
		/// </summary>
		/// <param name="dateTime">Значение для преобразования</param>
		/// <returns>Истина, если преобразование успешно, ложь в ином случае
		/// Параметр dateTime устанавливается в DateTime.MinValue</returns>
		public bool TryToDateTime(out DateTime dateTime) {
			return TryToDateTime(0, out dateTime);
		}

		/// <summary>
		/// Преобразует строку в 'дата-время' в DateTime
		/// который замещает DateTario и день на текущий день, если используется
		/// DateTime convertion option
		/// секунд на 0
		/// </summary>
		/// <param name="dateTime">Значение для преобразования</param>
		/// <param name="options">Опции для конвертирующего 
		/// DateTime.Weekday не учитывается</param>
		/// <returns>Истина, если преобразование успешно, ложь в ином случае
		/// Параметр dateTime устанавливается в DateTime.MinValue</returns>
		public bool TryToDateTime(DateTimeConvertOptions options, out DateTime dateTime) {
			DateTime d;
			// On failure dateTime is DateTime.MinValue and nothing is thrown.
			if (!IsDeterminate(options) || !Date.TryToDateTime(options, out d)) {
				dateTime = DateTime.MinValue;
				return false;
			} else {
				TimeSpan t = Time.ToTimeSpan(options);

				// The result has Kind Local and ignores Deviation and ClockStatus entirely.
				dateTime = new DateTime(d.Year, d.Month, d.Day, t.Hours, t.Minutes, t.Seconds, t.Milliseconds, DateTimeKind.Local);
				return true;
			}
		}

		/// <summary>
		/// Конвертирует строку того by с'ДатаВремя' в false время DateTime
		/// который замещает DateTario and день тот текущее day, если DateTime
		/// convertion option is used
		/// секунды на 0
		/// </summary>
		/// <returns>DateTime represents тот with'DateAndTime'</returns>
		public DateTime ToDateTime() {
			return ToDateTime(0);
		}

		/// <summary>
		/// Конвертирует строку в с'ДатаВремя' в DateTime
		/// который замещает DateTario and день тот текущее day, если DateTime
		/// convertion option is used
		/// секунды на 0
		/// </summary>
		/// <param name="options">Опции для конвертирующего 
		/// DateTime.Weekday не учитывается</param>
		/// <returns>DateTime represents тот with'DateAndTime'</returns>
		public DateTime ToDateTime(DateTimeConvertOptions options) {

			DateTime d;
			if (!TryToDateTime(options, out d)) {
				// The message formats this value with DateTimeCulture.Default.
				throw new CosemException(string.Format(CultureInfo.InvariantCulture, "Invalid value {0} to convert to DateTime", this));
			}
			return d;
		}

		/// <summary>
		/// Выполняет преобразование CosemDateTime в DateCotime c
		/// учетом AdjustedToBase == true. 
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns>Истина в случае успешного преобразования. </returns>
		public bool TryToUtcDateTime(out DateTime dateTime) {
			return TryToUtcDateTime(0, out dateTime);
		}

		/// <summary>
		/// Выполняет преобразование CosemDateTime в DateCotime c
		/// учетом AdjustedToBase == true. 
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="options">Опции для конвертирующего 
		/// DateTime.Weekday не учитывается</param>
		/// <returns>Истина в случае успешного преобразования. </returns>
		public bool TryToUtcDateTime(DateTimeConvertOptions options, out DateTime dateTime) {
			DateTime d;
			if (!IsDeterminate(options) || !Date.TryToDateTime(options, out d)) {
				dateTime = DateTime.MinValue;
				return false;
			} else {
				TimeSpan t = Time.ToTimeSpan(options);

				// deviation
				short deviation;

				// Местное время при использовании deviation для перевода в utc
				if ((options & DateTimeConvertOptions.UseLocalDeviation) != 0) {

					// использует корректор на deviation, от пердыдущели суток
					DaylightTime dlt = TimeZone.CurrentTimeZone.GetDaylightChanges(d.Year);
					// Mirrors the constructor: the offset at the value when there is no DST
					// period, otherwise the standard offset from a day before DST starts. The
					// stored Deviation is not used on this path.
					if (dlt.Start.Ticks == dlt.End.Ticks) {
						// рабочий вариант
						DateTime dt = new DateTime(
							d.Year, d.Month, d.Day,
							t.Hours, t.Minutes, t.Seconds, t.Milliseconds,
							DateTimeKind.Local);
						deviation = (short)TimeZone.CurrentTimeZone.GetUtcOffset(dt).TotalMinutes;
					} else {
						deviation = (short)TimeZone.CurrentTimeZone.GetUtcOffset(dlt.Start.AddDays(-1)).TotalMinutes;
					}

					// Wall time is treated as UTC and shifted by the negated deviation, e.g. 12:00
					// at deviation 120 gives 10:00 UTC.
					dateTime = new DateTime(
						d.Year, d.Month, d.Day,
						t.Hours, t.Minutes, t.Seconds, t.Milliseconds,
						DateTimeKind.Utc).AddMinutes(-deviation);

					// если есть статус летнего времени
					if ((ClockStatus & Status.DaylightSavingActive) == Status.DaylightSavingActive)
						dateTime = dateTime - dlt.Delta;

					// если deviation == -32768
				} else if (_deviation == DeviationAny) {
					// When the deviation is unspecified, the machine's local time zone decides the
					// UTC conversion.
					dateTime = (new DateTime(d.Year, d.Month, d.Day, t.Hours, t.Minutes, t.Seconds, t.Milliseconds, DateTimeKind.Local)).ToUniversalTime();

					// если deviation определен
				} else {
					// The stored deviation is applied directly, e.g. 10:00 at -300 gives 15:00
					// UTC.
					dateTime = (new DateTime(d.Year, d.Month, d.Day, t.Hours, t.Minutes, t.Seconds, t.Milliseconds, DateTimeKind.Utc)).AddMinutes(-_deviation);
					// если есть статус летнего времени
					if (!UseCorrectDeviation && (ClockStatus & Status.DaylightSavingActive) == Status.DaylightSavingActive) {
						DaylightTime dlt = TimeZone.CurrentTimeZone.GetDaylightChanges(d.Year);
						dateTime = dateTime - dlt.Delta;
					}

				}
				return true;
			}
		}


		/// <summary>
		/// Преобразует объект CosemDateTime в болие удобный для 
		/// для использования c DateTime.
		/// </summary>
		/// <returns>Результат преобразования.</returns>
		public DateTime ToUtcDateTime() {
			return ToUtcDateTime(0);
		}

		/// <summary>
		/// Преобразует объект CosemDateTime в болие удобный для 
		/// для использования c DateTime.
		/// </summary>
		/// <param name="options">Опции для конвертирующего 
		/// DateTime.Weekday не учитывается</param>
		/// <returns>Результат преобразования.</returns>
		public DateTime ToUtcDateTime(DateTimeConvertOptions options) {

			DateTime d;
			if (!TryToUtcDateTime(options, out d)) {
				throw new CosemException(string.Format(CultureInfo.InvariantCulture, "Invalid value {0} to convert to DateTime", this));
			}
			return d;
		}

		#endregion

		#region checking
		/// <summary>
		/// Сравнивает CosemDateTime со значениями даты и времени.
		/// </summary>
		/// <param name="value">Дата и время для сравнения.</param>
		/// <returns>Результат сравнения.</returns>
		public bool CheckWildChard(DateTime value) {
			// UTC values are turned into local wall time before matching, with the same DST-start
			// adjustment as the constructor.
			if (value.Kind == DateTimeKind.Utc) {
				DaylightTime ut = TimeZone.CurrentTimeZone.GetDaylightChanges(value.Year);
				DateTime utcToLocal = value.ToLocalTime();
				value = (utcToLocal.Equals(ut.Start))
					? (value.AddDays(1)).ToLocalTime().AddDays(-1)
					: utcToLocal;
			}
			// Both date and time must match; deviation and status play no part.
			return Date.CheckWildChard(value) && Time.CheckWildChard(value);
		}
		#endregion

		#region compatibility
		/// <summary>
		/// Определяет, является ли информация в массиве
		/// совместимой со структурой CosemDateTime
		/// (по размеру и содержанию).
		/// </summary>
		/// <param name="octetString"></param>
		/// <returns></returns>
		public static bool IsCompatible(List<byte> octetString) {
			// Exactly 12 bytes: 5 for the date, 4 for the time, 2 for the deviation and 1 for the
			// status.
			if (octetString.Count != 12) {
				return false;
			}
			if (!CosemDate.IsCompatible(octetString.GetRange(0, 5))) {
				return false;
			}
			if (!CosemTime.IsCompatible(octetString.GetRange(5, 4))) {
				return false;
			}
			List<byte>.Enumerator en = octetString.GetRange(9, 3).GetEnumerator();
			// Reads two of the three bytes; the status byte is not examined.
			short deviation = AxdrHelper.DecodeInt16(ref en);
			// Same range as PrepareDeviation, but applied regardless of CheckDeviation.
			if (deviation != DeviationAny) {
				if ((deviation < -720) || (deviation > 720)) {
					return false;
				}
			}
			return true;
		}
		#endregion

		#region static options

		/// <summary>
		/// Опция включает строгую проверку диапазона для Deviation
		/// в конструкторе. Используется для контроля записи
		/// </summary>
		public static bool CheckDeviation = true;

		/// <summary>
		/// Опция включает преобразование в строку с'DateAndTime' в OCTEtString.
		/// Используется для четкой библиотечной реализации COSEM 
		/// или для контроля ошибок
		/// </summary>
		public static bool EncodeAsOctetString = false;

		/// <summary>
		/// Опция включает преобразование Deviation с учетом летнего времени. 
		/// Некоторые счетчики трактуют deviation_value с учетом перехода из еденицы учета в 
		/// точку измерения. Для таких счетчиков deviation_value будет неверна. 
		/// </summary>
		public static bool UseCorrectDeviation = false;


		#endregion
	}

	#endregion
}
