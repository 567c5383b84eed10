using System;
using SelraNix;
using Add.DevTypeRef;

namespace Add.Interfaces
{
    /// <summary>
    /// Получение результата пришедшего ответа от шлюза
    /// </summary>
    public class ReceivedMessageResultEventArgs : EventArgs
    {
        /// <summary>
        /// Идентификатор устройства (взять из Devices таблицы)
        /// </summary>
        public readonly int DeviceId;
        /// <summary>
        /// Тип устройства
        /// </summary>
        public readonly DevType DevType;
        /// <summary>
        /// Конфигурация(и), которая читались  
        /// </summary>
        public readonly int[] CfgHistIds;

        /// <summary>
        /// Тип конфигурации (устройств) 
        /// </summary>
        public readonly CfgType CfgType;
        /// <summary>
        /// Статус операции чтения: 0 - успешно; иначе - ошибка (с кодом ошибки в errCode)
        /// </summary>
        public readonly int Status;
        /// <summary>
        /// Код ошибки при Status отличном от 0
        /// </summary>
        public readonly byte[] ErrCode;
        /// <summary>
        /// Полученные данные при успешном чтении (при Status == 0)
        /// </summary>
        public readonly Data[] Data;
        /// <summary>
        /// Время активации задачи на опрос приборов учета QueuedTask.ActivatedDate
        /// </summary>
        public readonly DateTime ActivatedDate;

        /// <summary>
        /// All fields are readonly, so they cannot be reassigned after construction. The arrays are
        /// stored by reference, so their contents can still change. Data is read only when Status
        /// is 0, and ErrCode only otherwise.
        /// </summary>
        public ReceivedMessageResultEventArgs(int deviceId, DevType devType, int[] cfgHistIds, CfgType cfgType, int status, byte[] errCode, Data[] data, DateTime activatedDate)
        {
            DeviceId = deviceId;
            DevType = devType;
            CfgHistIds = cfgHistIds;
            CfgType = cfgType;
            Status = status;
            ErrCode = errCode;
            Data = data;
            ActivatedDate = activatedDate;

        }


    }
}
