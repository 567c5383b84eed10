using System;
using System.Runtime.Serialization;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Класс исключения канала безопасности
	/// </summary>
	[Serializable]
	public class SecurityChannelException : Exception
	{
		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="message">Сообщение об исключении (Формат строки)</param>
		/// <param name="args">Аргументы исключения</param>
		public SecurityChannelException(string message, params object[] args) : base(string.Format(message, args))
		{
		}

		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="message">Сообщение об исключении</param>
		/// <param name="innerException">Порождающее исключение</param>
		public SecurityChannelException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Создает объект исключения
		/// </summary>
		/// <param name="info">Информация об исключении</param>
		/// <param name="context">Контекст сериализации</param>
		protected SecurityChannelException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
