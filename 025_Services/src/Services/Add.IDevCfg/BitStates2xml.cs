namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// описание класса BitStates.
    /// </summary>
    [Serializable]
    public struct BitStates
    {
        /// <summary>
        /// состояния битов.
        /// </summary>
        public byte[] states;
    }
}
