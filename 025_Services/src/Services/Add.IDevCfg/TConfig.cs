namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;
    using Add.Interfaces;

    #endregion

    /// <summary>
    /// Структура для конфигурации
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TConfig
    {
        /// <summary>
        /// Идентификатор истории
        /// </summary>
        public int Id;

        /// <summary>
        /// Номер команды последнего запроса
        /// </summary>
        public int CmdId;

        /// <summary>
        /// тип запроса. (элемент перечисления CfgType)
        /// </summary>
        public int CmdType;

        /// <summary>
        /// Дата и время установки конфигурации
        /// </summary>
        public DateTime SetDate;

        /// <summary>
        /// Дата и время записи результата
        /// </summary>
        public DateTime ResultDate;

        /// <summary>
        /// Дата для которой создан вариант конфигурации
        /// </summary>
        public DateTime RefTime;

        /// <summary>
        /// идентификатор варианта конфигурации
        /// </summary>
        public int RefId;

        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        public int ClientId;

        /// <summary>
        /// статус (0 - конфигурация успешно завершена; 1 - конфигурация успешно отправлена, но еще не установлена; 2 - конфигурация отправлена, но завершилась ошибкой; 3 - конфигурация отправлена, но в теч. Timeout прибор не ответил; 4 - конфигурация отправлена, но в теч. Timeout DCU не смог получить ответ; 5 - конфигурация отложена из-за наличия аварии; 6 - конфигурация отложена - нет связи)
        /// </summary>
        public int status;

        /// <summary>
        /// массив идентификаторов устройств
        /// </summary>
        public TDeviceIds[] UIDs;

        /// <summary>
        /// Приоритет отправки
        /// </summary>
        public int Priority;

        /// <summary>
        /// Тело конфигурации
        /// </summary>
        public object[] oBody;

        /// <summary>
        /// Состояние, которое нужно установить на устройстве "сейчас"
        /// </summary>
        public byte Now;

        /// <summary>
        /// Массив идентификаторов запросов, по которым считывалась информация для создания дампа
        /// </summary>
        public int[] CmdIds;

        /// <summary>
        /// Массив логических имен объектов, для которых создавалась конфигурация
        /// </summary>
        public TLogName[] LogicalNames;
    }
}
