using System;

namespace Add.Interfaces
{
    /// <summary>
    /// Дополнительная информация прибора учета
    /// </summary>
    [Serializable]
    public struct DeviceDataEx
    {
        /// <summary>
        /// Идентификатор прибора учета (взять из Devices таблицы)
        /// </summary>
        public int Id;

        /// <summary>
        /// Маркировка индикатора li300 (16 байт) для преобразования в соответствующий HEX 32 символа
        /// </summary>
        public byte[] Passport; 


        /// <summary>
        /// Версия SOM ПУ (заполняеть после сдачи ПУ - тех. гарантия))
        /// </summary>
        public string SomVersion;

        /// <summary>
        /// Расширенная информация для комбинированных приборов учета (не комбинированные ПУ значение пусто)
        /// </summary>
        public Add.DevTypeRef.CoMoInfo? CoMoInfo;


        public DeviceDataEx(int id, byte[] passport, string somVersion)
        {
            Id = id;
            Passport = passport;
            SomVersion = somVersion;
            // A struct constructor must assign every field, so CoMoInfo is set to null explicitly.
            // Use the four-argument overload for combined devices.
            CoMoInfo = null;
        }

        public DeviceDataEx(int id, byte[] passport, string somVersion, Add.DevTypeRef.CoMoInfo coMoInfo)
        {
            Id = id;
            Passport = passport;
            SomVersion = somVersion;
            CoMoInfo = coMoInfo;
        }

        /// <summary>
        /// The hash uses Id only. Default struct equality compares all fields, so equal values
        /// always share an Id and this hash stays consistent with it.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

    }
}
