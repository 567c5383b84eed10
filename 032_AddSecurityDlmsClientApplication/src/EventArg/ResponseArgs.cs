using System;
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>Аргументы события ResponseRecieved</summary>
	/// <typeparam name="TServerReference">Тип информации о сервере</typeparam>
	public class ResponseArgs<TServerReference> : EventArgs
	{
		/// <summary>Информация о сервере</summary>
		public TServerReference ServerReference { get; private set; }

		/// <summary>Полученные данные</summary>
		public CosemApdu Response { get; private set; }

		/// <summary>Произолльный тег, помеченный при отправве сообщения</summary>
		public Object Tag { get; private set; }

		/// <summary>Инициализация</summary>
		/// <param name="serverReference"></param>
		/// <param name="tag"></param>
		/// <param name="response"></param>
		public ResponseArgs(TServerReference serverReference, CosemApdu response, Object tag)
		{
			// Response is stored as given. Tag holds whatever the sender attached and is null when
			// the two-argument constructor is used.
			ServerReference = serverReference;
			Response = response;
			Tag = tag;
		}

		/// <inheritdoc cref="ResponseArgs{TServerReference}.ResponseArgs(TServerReference, CosemApdu, object)"/>
		public ResponseArgs(TServerReference serverReference, CosemApdu response) : this(serverReference, response, null)
		{
		}
	}
}
