namespace SelraNix {
	using System;
	using System.Globalization;

	/// <summary>
	/// Структура содержит информацию об ID вызова, приоритете и
	/// завершенности (подтвержденности) пакета.
	/// </summary>
	[Serializable]
	public struct LongInvokeIdAndPriority : IEquatable<LongInvokeIdAndPriority> {
		/// <summary>
		/// Кодированное значение ID вызова и приоритета.
		/// </summary>
		public uint Value;

		/// <summary>
		/// ID вызова; хранится в младших 24 битах.
		/// </summary>
		public uint LongInvokeId {
			// The id occupies the low 24 bits, 0..16777215. Bits 24-27 have no accessor.
			get { return Value & 0xFFFFFF; }
			// Keeps the whole top byte, flags and bits 24-27, and discards id bits above 24.
			set { Value = (Value & 0xFF000000U) | (value & 0xFFFFFF); }
		}

		/// <summary>
		/// Определяет самоописательность.
		/// </summary>
		public bool IsSelfDescriptive {
			get { return (Value & 0x10000000) != 0; }
			set {
				if (value) {
					Value |= 0x10000000;
				} else {
					// 0xFFFFFFFF - 0x10000000 is 0xEFFFFFFF, clearing only this bit; the other
					// clear masks follow the same pattern.
					Value &= (0xFFFFFFFF - 0x10000000);
				}
			}
		}

		/// <summary>
		/// Определяет прерывание при ошибке.
		/// </summary>
		public bool BreakOnError {
			get { return (Value & 0x20000000) != 0; }
			set {
				if (value) {
					Value |= 0x20000000;
				} else {
					Value &= (0xFFFFFFFF - 0x20000000);
				}
			}
		}

		/// <summary>		
		/// Определяет подтвержденность.
		/// </summary>
		public bool IsConfirmed {
			get { return (Value & 0x40000000) != 0; }
			set {
				if (value) {
					Value |= 0x40000000;
				} else {
					Value &= (0xFFFFFFFF - 0x40000000);
				}
			}
		}

		/// <summary>		
		/// Определяет наличие приоритета.
		/// </summary>
		public bool IsPriority {
			get { return (Value & 0x80000000) != 0; }
			set {
				if (value) {
					Value |= 0x80000000;
				} else {
					Value &= (0xFFFFFFFF - 0x80000000);
				}
			}
		}

		/// <summary>
		/// Конструктор структуры.
		/// </summary>
		/// <param name="value">Закодированная ID вызова.</param>
		public LongInvokeIdAndPriority(uint value) {
			// Stores the value as given, including bits 24-27.
			Value = value;
		}

		/// <summary>
		/// Конструктор структуры.
		/// </summary>
		/// <param name="invokeId">ID вызова из 24-х битов.</param>
		/// <param name="isSelfDescriptive">Самоописательности.</param>
		/// <param name="breakOnError">Прерывание при ошибке.</param>
		/// <param name="isConfirmed">Завершенность APDU-пакета (бит подтвержденности).</param>
		/// <param name="isPriority">Приоритет APDU-пакета (бит приоритетности).</param>
		public LongInvokeIdAndPriority(
			uint invokeId, bool isSelfDescriptive, bool breakOnError,
			bool isConfirmed, bool isPriority) {

			// Bits 24-27 of the result are always zero, unlike the uint constructor.
			Value = (uint)(invokeId & 0xFFFFFF);

			if (isSelfDescriptive) {
				Value |= (uint)0x10000000;
			}
			if (breakOnError) {
				Value |= (uint)0x20000000;
			}
			if (isConfirmed) {
				Value |= (uint)0x40000000;
			}
			if (isPriority) {
				Value |= (uint)0x80000000;
			}
		}

		#region object overrides
		/// <summary>
		/// Формат для вывода на печать для LongInvokeIdPriority типов данных.
		/// </summary>
		/// <returns>Строка с корректно отформатированными данными.</returns>
		public override string ToString() {
			return ToString(0);
		}

		/// <summary>
		/// Внутреннее использование.
		/// </summary>
		/// <param name="level">Уровень отступа в начале каждой строки.</param>
		/// <returns>Строковое представление</returns>
		public string ToString(int level) {
			string s = new string('\t', level);
			// X2 is only a minimum width; the full value prints, e.g. 0xC0000001 gives "0xC0000001
			// (1 --CP)".
			return string.Format(CultureInfo.InvariantCulture, "{0}0x{1:X2} ({2} {3}{4}{5}{6})", s, Value, LongInvokeId, IsSelfDescriptive ? 'D' : '-', BreakOnError ? 'B' : '-', IsConfirmed ? 'C' : 'U', IsPriority ? 'P' : 'N');
		}

		/// <summary>
		/// Метод сравнения объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Результат сравнения.</returns>
		public bool Equals(LongInvokeIdAndPriority other) {
			// Compares all 32 bits, including bits 24-27.
			return Value.Equals(other.Value);
		}

		/// <summary>
		/// Определяет hash код объекта.
		/// </summary>
		/// <returns>Hash код.</returns>
		public override int GetHashCode() {
			return Value.GetHashCode();
		}

		/// <summary>
		/// Реализация equals для объекта.
		/// </summary>
		/// <param name="obj">Другой объект.</param>
		/// <returns>Результат сравнения.</returns>
		public override bool Equals(object obj) {
			if (!(obj is LongInvokeIdAndPriority)) {
				return false;
			}
			return Equals((LongInvokeIdAndPriority)obj);
		}

		/// <summary>
		/// Операция сравнения объектов.
		/// </summary>
		/// <param name="a">Левое операнда.</param>
		/// <param name="b">Правый операнд.</param>
		/// <returns>Результат сравнения операндов.</returns>
		public static bool operator ==(LongInvokeIdAndPriority a, LongInvokeIdAndPriority b) {
			return a.Equals(b);
		}

		/// <summary>
		/// Операция неравно
		/// </summary>
		/// <param name="a">Левое операнда.</param>
		/// <param name="b">Правый операнд.</param>
		/// <returns>Результат сравнения операндов на неравенство.</returns>
		public static bool operator !=(LongInvokeIdAndPriority a, LongInvokeIdAndPriority b) {
			return !a.Equals(b);
		}
		#endregion

		#region простые операции

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с измененным
		/// флагом подтверждения запроса.
		/// </summary>
		/// <returns>InvokeIdAndPriority со значением confirmed.</returns>
		public LongInvokeIdAndPriority ToConfirmed() {
			// Rebuilt through the field constructor, so bits 24-27 are cleared while the other
			// flags are kept.
			return new LongInvokeIdAndPriority(LongInvokeId, IsSelfDescriptive, BreakOnError, true, IsPriority);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с измененным
		/// флагом неподтверждения запроса.
		/// </summary>
		/// <returns>InvokeIdAndPriority без подтверждения.</returns>
		public LongInvokeIdAndPriority ToUnconfirmed() {
			return new LongInvokeIdAndPriority(LongInvokeId, IsSelfDescriptive, BreakOnError, false, IsPriority);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с измененным
		/// флагом приоритета запроса.
		/// </summary>
		/// <returns></returns>
		public LongInvokeIdAndPriority ToHighPriority() {
			return new LongInvokeIdAndPriority(LongInvokeId, IsSelfDescriptive, BreakOnError, IsConfirmed, true);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с измененным
		/// флагом низкого приоритета запроса.
		/// </summary>
		/// <returns></returns>
		public LongInvokeIdAndPriority ToLowPriority() {
			return new LongInvokeIdAndPriority(LongInvokeId, IsSelfDescriptive, BreakOnError, IsConfirmed, false);
		}
		#endregion
	}
}
