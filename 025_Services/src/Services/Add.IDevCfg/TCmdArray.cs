namespace Add.IDevCfg
{
    using System;

    using System.Xml.Serialization;

    /// <summary>
    /// Описание структуры TCmdArray
    /// </summary>
    [Serializable]
    public struct TCmdArray
    {
        /// <summary>
        /// Массив идентификаторов команд
        /// </summary>
        [XmlArray]
        public int[] CmdIds;
    }
}
