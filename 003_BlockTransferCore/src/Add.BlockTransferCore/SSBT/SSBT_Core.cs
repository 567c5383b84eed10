using System;
using System.Collections.Generic;
using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
    /// <summary>
    /// Адреса приёмника и передатчика
    /// </summary>
    public class DeviceAndClient: IEquatable<DeviceAndClient>
    {
        /// <summary>
        /// Адрес устройства
        /// </summary>
        public readonly int Device;
        /// <summary>
        /// Адрес клиентской точки доступа
        /// </summary>
        public readonly int Client;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="device">смысл: Observer для LnBlockTransfer, SAB для SnBlockTransfer</param>
        /// <param name="client">смысл: Subject для LnBlockTransfer, CAB для SnBlockTransfer</param>
        public DeviceAndClient(int device, int client)
        {
            // Equality and hashing use only these two numbers; what they mean depends on the
            // transfer kind, as the parameter notes say.
            Device = device;
            Client = client;
        }
        /// <summary>
        /// Метод для определения эквивалентности
        /// </summary>
        /// <param name="other">Экземпляр для сравнения</param>
        /// <returns>Признак эквивалентности</returns>
        public bool Equals(DeviceAndClient other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Device == other.Device && Client == other.Client;
        }
        public override int GetHashCode()
        {
            // Device is multiplied before mixing, so swapped pairs hash differently. Device 1 with
            // Client 2 gives 397 ^ 2 = 399, while Device 2 with Client 1 gives 794 ^ 1 = 795.
            return Device*397 ^ Client;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance, even with the same addresses.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DeviceAndClient) obj);
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", Device, Client);
        }
    }
    /// <summary>
    /// Элемент хранилища
    /// </summary>
    public struct BlockTransferStorageItem
    {
        #region Private members
        /// <summary>
        /// тип блока
        /// </summary>
        private readonly ApduType _apduType;
        #endregion

        #region Constructors
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="apduType">тип сообщения</param>
        /// <param name="invokeId">адрес, которому адресован ответ</param>
        /// <param name="withListCount">количество вложенных данных</param>
        /// <param name="requestId">искусственый адрес</param>
        /// <param name="blocks">блоки для хранения</param>
        /// <param name="cliTag">тэг пользователя</param>
        public BlockTransferStorageItem(ApduType apduType, InvokeIdAndPriority invokeId, int withListCount,
                                        uint requestId, IEnumerable<CosemApdu> blocks, object cliTag)
        {
            // Only this constructor creates the lists. In default(BlockTransferStorageItem) they
            // are null, and every count property and block method throws NullReferenceException.
            _apduType = apduType;
            _withListCount = withListCount;
            _requestId = requestId;
            _blocksToSend = new List<CosemApdu>();
            _blocksReceived = new List<CosemApdu>();
            // The blocks are copied into a list owned by the item, so later changes to the source
            // sequence do not reach it. A null sequence makes AddRange throw
            // ArgumentNullException.
            _blocksToSend.AddRange(blocks);
            _cliTag = cliTag;
            _initialInvokeId = invokeId;
            // The response invoke id starts equal to the initial one and can be replaced through
            // its setter. InitialInvokeId never changes and is what the storage matches against.
            _responseInvokeId = invokeId;
            _lastResponseTime = null;
            _errorCode = null;
            _errorCount = 0;
            _isPaused = false;
            _isSent = false;
            _isComplete = false;
            _srvTag = null;
            _sentBlocksCount = 0;
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Тип сообщения
        /// </summary>
        public ApduType AType
        {
            get { return _apduType; }
        }
        /// <summary>
        /// количество вложенных данных
        /// </summary>
        private readonly int _withListCount;
        /// <summary>
        /// количество вложенных данных
        /// </summary>
        public int WithListCount
        {
            get { return _withListCount; }
        }
        /// <summary>
        /// Искуственый идентификатор
        /// </summary>
        private readonly uint _requestId;
        /// <summary>
        /// Искуственый идентификатор
        /// </summary>
        public uint RequestId
        {
            get { return _requestId; }
        }
        /// <summary>
        /// Адрес ответа устройства
        /// </summary>
        private readonly InvokeIdAndPriority _initialInvokeId;
        /// <summary>
        /// Адрес ответа устройства
        /// </summary>
        public InvokeIdAndPriority InitialInvokeId
        {
            get { return _initialInvokeId; }
        }
        /// <summary>
        /// Адрес ответа устройства
        /// </summary>
        private InvokeIdAndPriority _responseInvokeId;
        /// <summary>
        /// Адрес ответа устройства
        /// </summary>
        public InvokeIdAndPriority ResponseInvokeId
        {
            get { return _responseInvokeId; }
            set { _responseInvokeId = value; }
        }
        /// <summary>
        /// Указатель на очередной блок для отправки
        /// </summary>
        private uint _sentBlocksCount;
        /// <summary>
        /// Указатель на очередной блок для отправки
        /// </summary>
        public uint SentBlocksCount
        {
            get { return _sentBlocksCount; }
        }
        /// <summary>
        /// Буфер с блоками данных для отправки
        /// </summary>
        private readonly List<CosemApdu> _blocksToSend;
        /// <summary>
        /// Количество блоков для отправки
        /// </summary>
        public uint TotalBlocksCount
        {
            get { return (uint) _blocksToSend.Count; }
        }
        /// <summary>
        /// Буфер с принятыми блоками
        /// </summary>
        private readonly List<CosemApdu> _blocksReceived;
        /// <summary>
        /// Количество принятых блоков
        /// </summary>
        public uint ReceivedBlocksCount
        {
            get { return (uint) _blocksReceived.Count; }
        }
        /// <summary>
        /// Буфер с блоками команды
        /// </summary>
        public IEnumerable<CosemApdu> BlocksReceived
        {
            get { return _blocksReceived; }
        }
        /// <summary>
        /// Время последней отправки/приёма блока в хранилище
        /// </summary>
        private DateTime? _lastResponseTime;
        /// <summary>
        /// Время последней отправки в хранилище
        /// </summary>
        public DateTime? LastResponseTime
        {
            get { return _lastResponseTime; }
        }
        /// <summary>
        /// Тэг (данные) клиента
        /// </summary>
        private Object _cliTag;
        /// <summary>
        /// Тэг (данные) клиента
        /// </summary>
        public Object CliTag
        {
            get { return _cliTag; }
        }
        /// <summary>
        /// Тэг (данные) сервиса
        /// </summary>
        private Object _srvTag;
        /// <summary>
        /// Тэг (данные) сервиса
        /// </summary>
        public Object SrvTag
        {
            get { return _srvTag; }
        }
        /// <summary>
        /// Признак состояния SLEEP
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Признак состояния SLEEP
        /// </summary>
        public bool IsPaused
        {
            get { return _isPaused; }
            set { _isPaused = value; }
        }
        /// <summary>
        /// признак загрузки сервиса
        /// </summary>
        private bool _isSent;
        /// <summary>
        /// признак загрузки сервиса
        /// </summary>
        public bool IsSent
        {
            get { return _isSent; }
        }
        /// <summary>
        /// признак состояния DONE
        /// </summary>
        private bool _isComplete;
        /// <summary>
        /// признак состояния DONE
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
        }
        /// <summary>
        /// Код последней ошибки
        /// </summary>
        private Enum _errorCode;
        /// <summary>
        /// Код последней ошибки
        /// </summary>
        public Enum ErrorCode
        {
            get { return _errorCode; }
        }
        /// <summary>
        /// Количество ошибок в сеансе
        /// </summary>
        private byte _errorCount;
        /// <summary>
        /// Количество ошибок в сеансе
        /// </summary>
        public byte ErrorCount
        {
            get { return _errorCount; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Возвращает блок для отправки
        /// </summary>
        /// <returns>Блок для отпрввки</returns>
        public CosemApdu GetBlockToSend()
        {
            // Call only while SentBlocksCount < TotalBlocksCount. The counter advances before
            // indexing, so with 3 blocks the first call returns block 0 and leaves SentBlocksCount
            // at 1.
            var idx = _sentBlocksCount;
            _sentBlocksCount++;
            // IsSent marks a block in flight until a confirmation, received block, result or error
            // clears it.
            _isSent = true;
            return _blocksToSend[(int) idx];
        }
        /// <summary>
        /// Обновить время отправки
        /// </summary>
        /// <param name="responseTime">время отправки</param>
        private void UpdateLastResponseTime(DateTime? responseTime)
        {
            // The stored time only moves forward: null, or a time not later than the stored one,
            // is ignored. A response at second 5 arriving after one at second 7 leaves second 7.
            if (responseTime == null)
            {
                return;
            }
            if (_lastResponseTime != null)
            {
                if (_lastResponseTime.Value < responseTime.Value)
                {
                    _lastResponseTime = responseTime;    
                }
            }
            else
            {
                _lastResponseTime = responseTime;
            }
        }
        /// <summary>
        /// Сохранить код ошибки
        /// </summary>
        /// <param name="errorCode">код ошибки</param>
        /// <param name="responseTime">время отправки</param>
        /// <param name="srvTag">сервисная информация</param>
        public void SetErrorCode(Enum errorCode, DateTime? responseTime, Object srvTag)
        {
            _errorCode = errorCode;
            // ErrorCount is a byte; in the default unchecked context the 256th error without a
            // confirmation in between wraps it to 0.
            _errorCount++;
            _srvTag = srvTag;
            // An error ends the in-flight state but leaves SentBlocksCount advanced;
            // ResetErrorCode is what rewinds it.
            _isSent = false;
            UpdateLastResponseTime(responseTime);
        }
        /// <summary>
        /// Сбросить код ошибки
        /// </summary>
        /// <param name="cliTag">Информация от клиента</param>
        /// <remarks>Суть: что-то изменилось снаружи и ошибка вполне может не возникнуть</remarks>
        public void ResetErrorCode(Object cliTag)
        {
            _cliTag = cliTag;
            // Rewinding happens only while nothing has been received; once any block arrives, the
            // pointer is kept. The SentBlocksCount > 0 guard keeps the unsigned counter from
            // wrapping below zero.
            if (_isSent)
            {
                _isSent = false;
                if (SentBlocksCount > 0 && ReceivedBlocksCount == 0)
                {
                    _sentBlocksCount--;
                }
            }
            // This check is independent of the one above, so an item both in flight and holding an
            // error code is rewound by two. With 2 blocks sent and an error recorded, one rewind
            // leaves SentBlocksCount at 1, and the next GetBlockToSend resends block 1.
            if (_errorCode != null)
            {
                _errorCode = null;
                if (SentBlocksCount > 0 && ReceivedBlocksCount == 0)
                {
                    _sentBlocksCount--;
                }
            }
        }
        /// <summary>
        /// Подтверждение передачи блока данных
        /// </summary>
        /// <param name="responseTime">время отправки</param>
        /// <param name="srvTag">сервисная информация</param>
        public void ConfirmBlock(DateTime? responseTime, Object srvTag)
        {
            // ErrorCode is left as it is; in this struct only ResetErrorCode clears it.
            _errorCount = 0;
            _srvTag = srvTag;
            _isSent = false;
            UpdateLastResponseTime(responseTime);
        }
        /// <summary>
        /// Добавить к хранилищу полученный блок
        /// </summary>
        /// <param name="block">полученный блок</param>
        /// <param name="responseTime">время отправки</param>
        /// <param name="srvTag">сервисная информация</param>
        public void AddReceivedBlock(CosemApdu block, DateTime? responseTime, Object srvTag)
        {
            _errorCount = 0;
            _blocksReceived.Add(block);
            _srvTag = srvTag;
            _isSent = false;
            UpdateLastResponseTime(responseTime);
        }
        /// <summary>
        /// Добавить к хранилищу последний полученный блок
        /// </summary>
        /// <param name="block">полученный блок</param>
        /// <param name="responseTime">время отправки</param>
        /// <param name="srvTag">сервисная информация</param>
        public void AddLastReceivedBlock(CosemApdu block, DateTime? responseTime, Object srvTag)
        {
            _errorCount = 0;
            _blocksReceived.Add(block);
            _srvTag = srvTag;
            _isSent = false;
            // Only this method and SetResult set IsComplete, and nothing in this struct clears it
            // again.
            _isComplete = true;
            UpdateLastResponseTime(responseTime);
        }
        /// <summary>
        /// Расставить признаки времени и окончания передачи
        /// </summary>
        /// <param name="apdu">последняя полученная карта данных</param>
        /// <param name="responseTime">время отправки</param>
        /// <param name="srvTag">сервисная информация</param>
        public void SetResult(CosemApdu apdu, DateTime? responseTime, Object srvTag)
        {
            // Earlier received blocks are discarded, leaving ReceivedBlocksCount at 1.
            _blocksReceived.Clear();
            _blocksReceived.Add(apdu);
            _srvTag = srvTag;
            _isSent = false;
            _isComplete = true;
            UpdateLastResponseTime(responseTime);
        }
        #endregion
    }
}
