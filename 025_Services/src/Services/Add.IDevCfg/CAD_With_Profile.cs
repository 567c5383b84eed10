namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// The cad_with_ profile
    /// </summary>
    [Serializable]
    public struct CAD_With_Profile
    {
        /// <summary>
        /// тип устройства.
        /// </summary>
        public Add.DevTypeRef.DevType? devType;

        /// <summary>
        /// идентификатор профиля.
        /// </summary>
        public byte[] profileId;

        /// <summary>
        /// Описание объекта.
        /// </summary>
        public Add.MELTARIX.Cosem_Attribute_Descriptor cad;
    }
}
