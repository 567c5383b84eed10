using System;

namespace Add.Interfaces
{
    /// <summary>
    /// Версия базы данных
    /// </summary>
    [Serializable]
    public struct DBVersion
    {
        /// <summary>
        /// Идентификатор версии
        /// </summary>
        public string Name;
        /// <summary>
        /// Номер версии
        /// </summary>
        public string Version;
        /// <summary>
        /// Преобразование версии в строку
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Missing parts print as ---. For example, Name "X" with no Version gives "X v.---".
            return string.Format("{0} v.{1}", Name ?? "---", Version ?? "---");
        }
    }
}
