using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.BlockTransferCore.SSBT
{
    /// <summary>
    /// Объект хранилища
    /// </summary>
    public class BlockTransferRamStorage : IBlockTransferStorage
    {
        /// <summary>
        /// Класс для адресации элементов хранилища
        /// </summary>
        /// <remarks>
        /// Observer==Device&amp;&amp;Client для уникальной характерности блока данных, 
        /// IsPriority для уникальности Хешкода (Observer==Device&amp;&amp;Client&amp;&amp;IsPriority)
        /// Observer==Device&amp;&amp;Client&amp;&amp;IsPriority для дополнительного механизма
        /// </remarks>
        private class DeviceAndPriority: IEquatable<DeviceAndPriority>
        {
            /// <summary>
            /// Адрес устройства
            /// </summary>
            internal readonly int Device;
            /// <summary>
            /// Адрес клиентской точки доступа
            /// </summary>
            private readonly int _client;
            /// <summary>
            /// Признак приоритетного сообщения
            /// </summary>
            private readonly bool _isPriority;
            /// <summary>
            /// When priority is not considered, the storage always passes false here, so each
            /// device and client pair has one slot. When it is considered, each pair has two slots,
            /// one per priority flag.
            /// </summary>
            public DeviceAndPriority(DeviceAndClient deviceAndClient, bool isPriority)
            {
                Device = deviceAndClient.Device;
                _client = deviceAndClient.Client;
                _isPriority = isPriority;
            }
            /// <summary>
            /// Any object that is not a DeviceAndPriority, including null, becomes null through the
            /// "as" cast and so compares unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return Equals(obj as DeviceAndPriority);
            }
            /// <summary>
            /// Вычисление признака эквивалентности
            /// </summary>
            /// <param name="other">Экземпляр, который сравнивается на эквивалентность</param>
            /// <returns>Признак эквивалентности</returns>
            /// <remarks>Device, Client и Prior должны быть эквивалентны</remarks>
            public bool Equals(DeviceAndPriority other)
            {
                if (other == null)
                {
                    return false;
                }
                if (Device.Equals(other.Device) &&
                    _client.Equals(other._client) &&
                    _isPriority.Equals(other._isPriority))
                {
                    return true;
                }
                return false;
            }
            public override int GetHashCode()
            {
                // The priority flag adds 1 or 0 to the hash, so the two slots of one pair differ
                // only in the lowest bit of the hash.
                return Device.GetHashCode() ^
                       _client.GetHashCode() ^
                       _isPriority.GetHashCode();
            }
            public override string ToString()
            {
                return string.Format("{0} - {1} - {2}", Device, _client, _isPriority);
            }
        }
        /// <summary>
        /// Признак учёта признака приоритетности
        /// </summary>
        private readonly bool _considerPriority;
        /// <summary>
        /// Контролёр монопольного доступа к хранилищу
        /// </summary>
        private readonly Object _storageLock = new Object();
        /// <summary>
        /// Хранилище текущих данных
        /// </summary>
        private readonly Dictionary<DeviceAndPriority, BlockTransferStorageItem> _storage =
            new Dictionary<DeviceAndPriority, BlockTransferStorageItem>();
        /// <summary>
        /// With considerPriority false, every key is built with the priority flag false. Priority
        /// and normal messages of one pair then share a slot, and SetMessage lets each replace the
        /// other.
        /// </summary>
        public BlockTransferRamStorage(bool considerPriority)
        {
            _considerPriority = considerPriority;
        }
        /// <summary>
        /// Проверка наличия отправленного блока
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="invokeId">Идентификатор по запросу</param>
        /// <returns>Признак найденного сообщения</returns>
        public bool IsExists(DeviceAndClient deviceAndClient, SelraNix.InvokeIdAndPriority invokeId)
        {
            lock (_storageLock)
            {
                var deviceAndPriority = new DeviceAndPriority(deviceAndClient, _considerPriority && invokeId.IsPriority);
                // A slot holds at most one message. A slot taken by a message with another invoke
                // id counts as absent.
                if (_storage.ContainsKey(deviceAndPriority))
                {
                    var item = _storage[deviceAndPriority];
                    // Only the invoke id number is compared; the priority flag is already part of
                    // the key.
                    return item.InitialInvokeId.InvokeId == invokeId.InvokeId;
                }
                return false;
            }
        }
        /// <summary>
        /// Проверка наличия отправленного блока
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="requestId">Идентификатор по запросу</param>
        /// <returns>Признак найденного сообщения</returns>
        public bool IsExists(DeviceAndClient deviceAndClient, uint requestId)
        {
            lock (_storageLock)
            {
                //  определение индекса
                var deviceAndPriority = new DeviceAndPriority(deviceAndClient, false);

                // The normal slot is checked before the priority slot.
                if (_storage.ContainsKey(deviceAndPriority) &&
                    _storage[deviceAndPriority].RequestId.Equals(requestId))
                {
                    return true;
                }

                // Priority slots are only created when priority is considered, so without it the
                // second lookup is skipped.
                if (_considerPriority)
                {
                    deviceAndPriority = new DeviceAndPriority(deviceAndClient, true);
                    if (_storage.ContainsKey(deviceAndPriority) &&
                        _storage[deviceAndPriority].RequestId.Equals(requestId))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Удаление из хранилища информации по сообщению
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="invokeId">Идентификатор по запросу</param>
        public void RemoveMessage(DeviceAndClient deviceAndClient, SelraNix.InvokeIdAndPriority invokeId)
        {
            lock (_storageLock)
            {
                var deviceAndPriority =
                    new DeviceAndPriority(deviceAndClient, _considerPriority && invokeId.IsPriority);
                // Removes whatever occupies the slot without checking that its invoke id matches.
                // A missing slot is a no-op.
                _storage.Remove(deviceAndPriority);
            }
        }
        /// <summary>
        /// Удаление из хранилища всей информации по устройству
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        public void RemoveDevice(DeviceAndClient deviceAndClient)
        {
            lock (_storageLock)
            {
                // Both possible slots of this pair are removed; other clients of the same device
                // keep theirs.
                _storage.Remove(new DeviceAndPriority(deviceAndClient, false));
                if (_considerPriority)
                {
                    _storage.Remove(new DeviceAndPriority(deviceAndClient, true));
                }
            }
        }
        /// <summary>
        /// Удаление из хранилища всей информации по устройству
        /// </summary>
        /// <param name="device">Адрес удаляемого устройства</param>
        public void RemoveDevice(int device)
        {
            // Unlike the overload above, this removes the slots of every client of the device.
            lock (_storageLock)
            {
                //  Удаление модифицирует коллекцию ключей, поэтому список удаляемых ключей нужно подготовить заранее
                var allKeys = _storage.Keys.Where(dc => dc.Device == device).ToList();
                foreach (var k in allKeys)
                {
                    _storage.Remove(k);
                }
            }
        }
        /// <summary>
        /// Получение сообщения из хранилища
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="invokeId">Идентификатор по запросу</param>
        /// <returns>Информация</returns>
        public BlockTransferStorageItem GetMessage(DeviceAndClient deviceAndClient, SelraNix.InvokeIdAndPriority invokeId)
        {
            // A missing slot raises KeyNotFoundException from the indexer, which is rethrown as
            // BlockTransferException. A slot holding another invoke id throws
            // BlockTransferException directly, outside the catch.
            try
            {
                lock (_storageLock)
                {
                    var deviceAndPriority =
                        new DeviceAndPriority(deviceAndClient, _considerPriority && invokeId.IsPriority);
                    // The item is a struct, so the caller gets a copy. Counters and flags changed
                    // through its methods stay out of the storage until written back with
                    // SetMessage. The block lists are still shared with the stored item.
                    var item = _storage[deviceAndPriority];
                    if (item.InitialInvokeId.InvokeId == invokeId.InvokeId)
                    {
                        return item;
                    }
                }
                throw new BlockTransferException("Message not found");
            }
            catch (KeyNotFoundException e)
            {
                throw new BlockTransferException("Message not found", e);
            }
        }
        /// <summary>
        /// Получение сообщения из хранилища по RequestId
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="requestId">Идентификатор по запросу</param>
        /// <returns>Информация</returns>
        public BlockTransferStorageItem GetMessage(DeviceAndClient deviceAndClient, uint requestId)
        {
            lock (_storageLock)
            {
                //  определение индекса
                var deviceAndPriority = new DeviceAndPriority(deviceAndClient, false);

                // The normal slot is checked first, so when both slots carry the same request id,
                // the normal-priority item is returned.
                if (_storage.ContainsKey(deviceAndPriority))
                {
                    var item = _storage[deviceAndPriority];
                    if (item.RequestId == requestId)
                    {
                        return item;
                    }
                }

                if (_considerPriority)
                {
                    deviceAndPriority = new DeviceAndPriority(deviceAndClient, true);
                    if (_storage.ContainsKey(deviceAndPriority))
                    {
                        var item = _storage[deviceAndPriority];
                        if (item.RequestId == requestId)
                        {
                            return item;
                        }
                    }
                }
            }
            //  ошибка при поиске по идентификатору
            throw new BlockTransferException("Message not found");
        }
        /// <summary>
        /// Запись в хранилище
        /// </summary>
        /// <param name="deviceAndClient">Адрес отправителя/получателя</param>
        /// <param name="invokeId">Идентификатор по запросу</param>
        /// <param name="item">Информация для записи</param>
        public void SetMessage(DeviceAndClient deviceAndClient, SelraNix.InvokeIdAndPriority invokeId,
                               BlockTransferStorageItem item)
        {
            lock (_storageLock)
            {
                var deviceAndPriority =
                    new DeviceAndPriority(deviceAndClient, _considerPriority && invokeId.IsPriority);
                // Overwrites any message already in the slot, so a new transfer for the same pair
                // and priority replaces the previous one.
                _storage[deviceAndPriority] = item;
            }
        }
        /// <summary>
        /// Установка признака паузы для несохранившихся сообщений
        /// </summary>
        /// <param name="device">адрес устропства</param>
        public void SetPause(int device)
        {
            lock (_storageLock)
            {
                var allKeys = _storage.Keys.Where(dc => dc.Device == device).ToList();
                foreach (var k in allKeys)
                {
                    // The indexer returns a copy of the struct. Without the write-back on the next
                    // lines, the stored item would stay unpaused.
                    var x = _storage[k];
                    x.IsPaused = true;
                    _storage[k] = x;
                }
            }
        }
    }
}
