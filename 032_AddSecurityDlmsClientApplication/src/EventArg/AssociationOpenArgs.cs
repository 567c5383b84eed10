using SelraNix;
using System;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Аргументы события "Возниктовение ассоциации"
	/// </summary>
	/// <typeparam name="TServerReference">Тип описания сервера</typeparam>
	public class AssociationOpenedArgs<TServerReference> : EventArgs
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
		/// Инициализация аргументов
		/// </summary>
		/// <param name="serverReference">Информация о сервере</param>
		/// <param name="responseApdu">Сервисный элемент уровня APDU приложения</param>
		public AssociationOpenedArgs(TServerReference serverReference, CosemApdu responseApdu)
		{
			// Both values are stored as given. Null is accepted for either.
			ServerReference = serverReference;
			ResponseApdu = responseApdu;
		}
	}
}
