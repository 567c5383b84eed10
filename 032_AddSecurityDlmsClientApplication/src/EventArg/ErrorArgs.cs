using System;
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>Аргументы события ошибки</summary>
	/// <typeparam name="TServerReference">Тип информации о сервере</typeparam>
	public class ErrorArgs<TServerReference> : EventArgs
	{
		/// <summary>Информация о сервере</summary>
		public TServerReference ServerReference { get; private set; }

		/// <summary>Полученные данные</summary>
		public CosemApdu ResponseApdu { get; private set; }

		/// <summary>Информация об ошибке</summary>
		public string Message { get; private set; }

		/// <summary>Произвольный тег, помеченный при отправке сообщения</summary>
		public Object Tag { get; private set; }

		/// <summary>Инициализация</summary>
		/// <param name="serverReference"></param>
		/// <param name="responseApdu"></param>
		/// <param name="message"></param>
		/// <param name="tag"></param>
		public ErrorArgs(TServerReference serverReference, CosemApdu responseApdu, string message, object tag)
		{
			// All shorter constructors come here and pass null for a missing APDU or tag. Handlers
			// should therefore expect ResponseApdu and Tag to be null.
			ServerReference = serverReference;
			ResponseApdu = responseApdu;
			// Stored as is. Unlike AssociationRejectedArgs, no formatting is applied.
			Message = message;
			Tag = tag;
		}

		/// <inheritdoc cref="ErrorArgs{TServerReference}.ErrorArgs(TServerReference, CosemApdu, string, object)"/>
		public ErrorArgs(TServerReference serverReference, CosemApdu responseApdu, string message) : this(serverReference, responseApdu, message, null)
		{
		}

		/// <inheritdoc cref="ErrorArgs{TServerReference}.ErrorArgs(TServerReference, CosemApdu, string, object)"/>
		public ErrorArgs(TServerReference serverReference, string message, object tag) : this(serverReference, (CosemApdu)null, message, tag)
		{
		}

		/// <inheritdoc cref="ErrorArgs{TServerReference}.ErrorArgs(TServerReference, CosemApdu, string)"/>
		public ErrorArgs(TServerReference serverReference, string message) : this(serverReference, (CosemApdu)null, message, null)
		{
		}
	}
}
