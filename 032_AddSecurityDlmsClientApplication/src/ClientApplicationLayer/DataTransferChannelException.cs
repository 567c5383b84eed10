using System;
using System.Runtime.Serialization;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Исключение канала данных
	/// </summary>
	[Serializable]
	public class DataTransferChannelException : Exception
	{
		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="message">Сообщение об исключении (Формат строки)</param>
		/// <param name="args">Аргументы исключения</param>
		public DataTransferChannelException(string message, params object[] args) : base(string.Format(message, args))
		{ }

		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="message">Сообщение об исключении</param>
		/// <param name="innerException">Информация об исключении</param>
		public DataTransferChannelException(string message, Exception innerException) : base(message, innerException)
		{ }

		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="info">Информация об исключении</param>
		/// <param name="context">Контекст сериализации</param>
		protected DataTransferChannelException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
