namespace Add.Utilities.Serializers {
    /// <summary>
    /// Код типа сериализованных данных (байт T).
    /// Big-варианты строки/массива - тот же код с флагом BIG_VARIABLE_DATA_FLAG.
    /// </summary>
    public enum BitSerializableType : byte {
        Null = 0,
        Byte = 1,
        Boolean = 2,
        Char = 3,
        Double = 4,
        Int16 = 5,
        Int32 = 6,
        Int64 = 7,
        Single = 8,
        UInt16 = 9,
        UInt32 = 10,
        UInt64 = 11,
        String = 12,
        DateTime = 13,
        ByteArray = 14,
        IBitSerializable = 15,
        BigString = String | BitSerializerConstants.BIG_VARIABLE_DATA_FLAG,
        BigByteArray = ByteArray | BitSerializerConstants.BIG_VARIABLE_DATA_FLAG
    }

    /// <summary>
    /// Версия формата (первый байт сериализованных данных).
    /// </summary>
    public enum BitSerializationVersion : byte {
        Default = 1,
        Compact = 2
    }
}
