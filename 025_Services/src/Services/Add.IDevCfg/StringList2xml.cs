namespace Add.IDevCfg
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// описание класса stringlist2xml.
    /// </summary>
    [Serializable]
    public struct StringList
    {
        /// <summary>
        /// массив строк.
        /// </summary>
        [XmlArray]
        public string[] Strings;
    }
}
