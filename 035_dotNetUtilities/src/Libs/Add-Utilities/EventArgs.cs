using System;

namespace Add.Utilities
{
	/// <summary>
	/// Аргументы события удаления элемента из словаря по истечению срока жизни
	/// </summary>
	/// <typeparam name="TKey">Тип ключа</typeparam>
	/// <typeparam name="TValue">Тип значения</typeparam>
	public class DictionaryItemExpiredEventArgs<TKey, TValue> : EventArgs
	{
		/// <summary>
		/// Ключ удаляемого элмента словаря
		/// </summary>
		public TKey Key { get; set; }

		/// <summary>
		/// Удаляемое значение словаря
		/// </summary>
		public TValue Value { get; set; }
	}
}
