using SelraNix;
using System;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Аргументы события "Отклонение ассоциации"
	/// </summary>
	/// <typeparam name="TServerReference">Тип описания сервера</typeparam>
	public class AssociationRejectedArgs<TServerReference> : EventArgs
	{
		/// <summary>
		/// Информация о сервере
		/// </summary>
		public TServerReference ServerReference { get; private set; }

		/// <summary>
		/// Сервисный элемент уровня APDU приложения
		/// </summary>
		public CosemApdu ResponseApdu { get; private set; }

		/// <summary>
		/// Сообщение от сервера
		/// </summary>
		public String Message { get; private set; }

		/// <summary>
		/// Инициализация аргументов
		/// </summary>
		/// <param name="serverReference">Информация о сервере</param>
		/// <param name="responseApdu">Сервисный элемент уровня APDU приложения</param>
		/// <param name="format">Сообщение от сервера (формат строки)</param>
		/// <param name="args">Аргументы сообщения от сервера</param>
		public AssociationRejectedArgs(TServerReference serverReference, CosemApdu responseApdu, string format, params object[] args)
		{
			ServerReference = serverReference;
			ResponseApdu = responseApdu;
			// The message is formatted once, here. Literal braces in format must be doubled, and a
			// null format throws ArgumentNullException.
			Message = string.Format(format, args);
		}
	}
}
