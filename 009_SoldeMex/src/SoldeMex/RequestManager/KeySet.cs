using System.Collections.Generic;
using Add.Security.Dlms.ClientApplicationLayer;

namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Keyset
    /// </summary>
    public class KeySet : Dictionary<SecurityKeyInfo, IKeyEntry>, IKeySet
    {
        #region IKeySet Members

        /// <summary>
        /// Add key entry
        /// </summary>
        /// <param name="keyInfo">Key information</param>
        /// <param name="value">Value</param>
        public void Add(SecurityKeyInfo keyInfo, IEnumerable<byte> value)
        {
            // Dictionary.Add throws ArgumentException when keyInfo is already present. The entry
            // keeps its own copy of the key bytes.
            Add(keyInfo, new KeyEntry(keyInfo, value));
        }

        #endregion
    }

    /// <summary>
    /// Key entry
    /// </summary>
    public class KeyEntry:IKeyEntry
    {
        private readonly SecurityKeyInfo _keyInfo;
        private IEnumerable<byte> _value;

        /// <summary>
        /// Key entry
        /// </summary>
        /// <param name="keyInfo">Key information</param>
        /// <param name="value">Value</param>
        public KeyEntry(SecurityKeyInfo keyInfo, IEnumerable<byte> value)
        {
            _keyInfo = keyInfo;
            // Copies the bytes so later changes to the caller's sequence do not alter the stored
            // key. A null value throws ArgumentNullException.
            _value = new List<byte>(value);
        }

        /// <summary>
        /// Key information
        /// </summary>
        public SecurityKeyInfo KeyInfo { get { return _keyInfo; } }

        /// <summary>
        /// Value of key
        /// </summary>
        public IEnumerable<byte> Value
        {
            get { return _value; }
            // The setter copies as well, so Value never shares a list with the caller.
            set { _value = new List<byte>(value); }
        }

        /// <summary>
        /// Encrypt frame counter
        /// </summary>
        public uint EncryptFrameCounter { get; set; }

        /// <summary>
        /// Decrypt frame counter
        /// </summary>
        public uint DecryptFrameCounter { get; set; }
    }
}
