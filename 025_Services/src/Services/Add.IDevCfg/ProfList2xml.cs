namespace Add.IDevCfg
{
    using System;

    using Add.MELTARIX;

    /// <summary>
    /// The prof list
    /// </summary>
    [Serializable]
    public struct ProfList
    {
        /// <summary>
        /// Идентификатор запроса
        /// </summary>
        public int cmdid;

        /// <summary>
        /// Идентификатор профиля
        /// </summary>
        public byte[] profId;

        /// <summary>
        /// Class id
        /// </summary>
        public ushort classId;

        /// <summary>
        /// Attr id
        /// </summary>
        public sbyte attrId;

        /// <summary>
        /// Определения объекта для записи в профиль
        /// </summary>
        public DLMS_APDU.capture_object_definition[] cap_obj_def;
        /// <summary>
        /// Данные для сохранения
        /// </summary>
        public object objdata;
    }
}
