using SelraNix;
using System;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Аргументы события "Разрыв ассоциации"
	/// </summary>
	/// <typeparam name="TServerReference">Тип описания сервера</typeparam>
	public class AssociationRelisedArgs<TServerReference> : EventArgs
	{
		/// <summary>
		/// Информация о сервере
		/// </summary>
		public TServerReference ServerReference { get; private set; }

		/// <summary>
		/// Результат
		/// </summary>
		public SelraNix.CosemApdu ResponseApdu { get; private set; }

		/// <summary>
		/// Инициализация аргументов
		/// </summary>
		/// <param name="serverReference">Информация о сервере</param>
		/// <param name="responseApdu">Сервисный элемент уровня APDU приложения</param>
		public AssociationRelisedArgs(TServerReference serverReference, CosemApdu responseApdu)
		{
			// Both values are kept as given, null included. The order of the two assignments has
			// no effect.
			ResponseApdu = responseApdu;
			ServerReference = serverReference;
		}
	}
}
