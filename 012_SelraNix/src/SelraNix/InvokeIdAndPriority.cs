namespace SelraNix {
	using System;
	using System.Globalization;

	/// <summary>
	/// Структура содержит информацию об ID вызова, приоритете и
	/// завершенности (подтвержденности) APDU-пакета
	/// </summary>
	[Serializable]
	public struct InvokeIdAndPriority : IEquatable<InvokeIdAndPriority> {


		/// <summary>
		/// Кодированное значение ID вызова и приоритета
		/// </summary>
		public byte Value;

		/// <summary>
		/// ID вызова; из полей хранится только в первых 4 битах
		/// </summary>
		public byte InvokeId {
			// The id occupies the low 4 bits, 0..15. Bits 4-5 stay in Value but have no accessor.
			get { return (byte)(Value & 0xF); }
			// Keeps the upper four bits and discards id bits above 0x0F, e.g. 0x13 becomes 3.
			set { Value = (byte)((Value & 0xF0) | (value & 0xF)); }
		}

		/// <summary>
		/// Определяет подтвержденность APDU-пакета; хранится
		/// в 6-м бите 
		/// </summary>
		public bool IsConfirmed {
			get { return (Value & 0x40) != 0; }
			set {
				if (value) {
					Value |= 0x40;
				} else {
					// 0xBF clears only bit 6 (0x40).
					Value &= 0xBF;
				}
			}
		}

		/// <summary>
		/// Определяет приоритет APDU-пакета; хранится в 7-м бите
		/// </summary>
		public bool IsPriority {
			get { return (Value & 0x80) != 0; }
			set {
				if (value) {
					Value |= 0x80;
				} else {
					// 0x7F clears only bit 7 (0x80).
					Value &= 0x7F;
				}
			}
		}

		/// <summary>
		/// Конструктор структуры InvokeIdAndPriority
		/// </summary>
		/// <param name="value">Закодированная ID вызова</param>
		public InvokeIdAndPriority(byte value) {
			// Stores the byte as given, including bits 4-5.
			Value = value;
		}

		/// <summary>
		/// Конструктор структуры InvokeIdAndPriority
		/// </summary>
		/// <param name="invokeId">ID вызова из 4-х битов</param>
		/// <param name="isConfirmed">Завершенность APDU-пакета (бит подтвержденности)</param>
		/// <param name="isPriority">Приоритет APDU-пакета (бит приоритетности)</param>
		public InvokeIdAndPriority(
			byte invokeId,
			bool isConfirmed, bool isPriority) {

			// Bits 4-5 of the result are always zero, unlike the byte constructor.
			Value = (byte)(invokeId & 0xF);

			if (isConfirmed) {
				Value |= 0x40;
			}
			if (isPriority) {
				Value |= 0x80;
			}
		}

		/// <summary>
		/// Формат для вывода на печать для InvokeIdPriority типов данных.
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
			// Example: 0xC5 prints as "0xC5 (5 CP)".
			return string.Format(CultureInfo.InvariantCulture, "{0}0x{1:X2} ({2} {3}{4})", s, Value, InvokeId, IsConfirmed ? 'C' : 'U', IsPriority ? 'P' : 'N');
		}

		/// <summary>
		/// Метод сравнения объектов
		/// </summary>
		/// <param name="other">Другой объект</param>
		/// <returns>Результат сравнения</returns>
		public bool Equals(InvokeIdAndPriority other) {
			// Compares the whole byte, so values that differ only in bits 4-5 are not equal.
			return Value.Equals(other.Value);
		}

		/// <summary>
		/// Определяет hash код объекта
		/// </summary>
		/// <returns>Hash код</returns>
		public override int GetHashCode() {
			return Value.GetHashCode();
		}

		/// <summary>
		/// Реализация equals для объекта.
		/// </summary>
		/// <param name="obj">Другой объект.</param>
		/// <returns>Результат сравнения.</returns>
		public override bool Equals(object obj) {
			if (!(obj is InvokeIdAndPriority)) {
				return false;
			}
			return Equals((InvokeIdAndPriority)obj);
		}

		/// <summary>
		/// Операция сравнения объектов
		/// </summary>
		/// <param name="a">Левое операнда</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Результат сравнения операндов</returns>
		public static bool operator ==(InvokeIdAndPriority a, InvokeIdAndPriority b) {
			return a.Equals(b);
		}

		/// <summary>
		/// Операция неравно
		/// </summary>
		/// <param name="a">Левое операнда</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Результат сравнения операндов на неравенство</returns>
		public static bool operator !=(InvokeIdAndPriority a, InvokeIdAndPriority b) {
			return !a.Equals(b);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с
		/// измененным флагом подтверждения запроса
		/// </summary>
		/// <returns>InvokeIdAndPriority со значением confirmed</returns>
		public InvokeIdAndPriority ToConfirmed() {
			// Rebuilt through the field constructor, so bits 4-5 are cleared in the result.
			return new InvokeIdAndPriority(InvokeId, true, IsPriority);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с
		/// измененным флагом подтверждения запроса
		/// </summary>
		/// <returns>InvokeIdAndPriority со значением без подтверждения</returns>
		public InvokeIdAndPriority ToUnconfirmed() {
			return new InvokeIdAndPriority(InvokeId, false, IsPriority);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с
		/// измененным флагом приоритета запроса
		/// </summary>
		/// <returns></returns>
		public InvokeIdAndPriority ToHighPriority() {
			return new InvokeIdAndPriority(InvokeId, IsConfirmed, true);
		}

		/// <summary>
		/// Возвращает новое значение InvokeIdAndPriority с
		/// измененным флагом приоритета запроса
		/// </summary>
		/// <returns></returns>
		public InvokeIdAndPriority ToLowPriority() {
			return new InvokeIdAndPriority(InvokeId, IsConfirmed, false);
		}

		/// <summary>
		/// Увеличивает ID вызова на 1
		/// </summary>
		/// <returns>Закодированная ID вызова после инкремента</returns>
		public InvokeIdAndPriority Increment() {
			// Wraps from 15 to 0 and keeps both flags; the receiver is not modified.
			return new InvokeIdAndPriority(InvokeId == 0x0F ? (byte)0 : (byte)(InvokeId + 1), IsConfirmed, IsPriority);
		}

		/// <summary>
		/// Уменьшает ID вызова на 1
		/// </summary>
		/// <returns>Закодированная ID вызова после декремента</returns>
		public InvokeIdAndPriority Decrement() {
			// Wraps from 0 to 15.
			return new InvokeIdAndPriority(InvokeId == 0 ? (byte)0x0F : (byte)(InvokeId - 1), IsConfirmed, IsPriority);
		}

		/// <summary>
		/// Операция инкремента для InvokeIdAndPriority
		/// </summary>
		/// <param name="val">Значение для инкремента</param>
		/// <returns>Увеличенное значение</returns>
		public static InvokeIdAndPriority operator ++(InvokeIdAndPriority val) {
			// Returns a new value; x++ works by assigning that value back to x.
			return val.Increment();
		}

		/// <summary>
		/// Операция декремента для InvokeIdAndPriority
		/// </summary>
		/// <param name="val">Значение для декремента</param>
		/// <returns>Уменьшенное значение</returns>
		public static InvokeIdAndPriority operator --(InvokeIdAndPriority val) {
			return val.Decrement();
		}

	}
}
