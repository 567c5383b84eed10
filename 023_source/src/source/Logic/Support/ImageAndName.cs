using System;

namespace Add.ImageTransferCli.Logic
{
    /// <summary>
    /// Struktura zawierająca nazwę i obraz.
    /// </summary>
    [Serializable]
    public struct ImageAndName
    {
        public string Name;
        /// <summary>
        /// Copies of this struct share the same Image array, not separate bytes.
        /// </summary>
        public byte[] Image;
    }
}
