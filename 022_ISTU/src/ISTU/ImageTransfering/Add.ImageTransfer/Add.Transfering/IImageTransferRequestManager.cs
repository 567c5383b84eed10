using System;
using SelraNix;
using DorlaNex.Common.Types;
namespace Add.Transfering
{
    /// <summary>
    /// Sends requests to devices one at a time or by broadcast. Answers and failures come back
    /// through OnResponse and OnError; the tag passed to Send links them to the request.
    /// </summary>
    public interface IImageTransferRequestManager
    {
        void Init();
        void Cleanup();

        /// <summary>
        /// Метод посылки кадров в COS
        /// </summary>
        /// <param name="device">идентификатор устройства</param>
        /// <param name="apdu">запрос</param>
        /// <param name="priority">приоритет кадра</param>
        /// <param name="clientId">идентификатор клиента - кто отправил апдейтер</param>
        /// <param name="tag">Произвольный номер, через который можно связать запрос с ответом</param>
        void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag);

        /// <summary>
        /// Overload with a flag that says whether to reset the device's last successful receive
        /// time.
        /// </summary>
        void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag, bool resetLastSuccessfullReceiveTime);

        /// <summary>
        /// Отправить широковещательный кадр
        /// </summary>
        void SendBroadcast(CosemApduLn apdu, byte priority, int tag);

        /// <summary>
        /// Получен ответ
        /// </summary>
        event EventHandler<ResponseEventArgs> OnResponse;

        /// <summary>
        /// Ошибка во время выполнения запроса
        /// </summary>
        event EventHandler<ErrorEventArgs> OnError;
    }
}
