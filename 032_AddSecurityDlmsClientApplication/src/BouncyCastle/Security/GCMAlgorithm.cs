/*
 * Wraps BouncyCastle's AES-GCM as a .NET SymmetricAlgorithm whose encryptors and decryptors
 * collect all input and do the whole GCM run in TransformFinalBlock. Each transform captures the
 * key, nonce, authenticated data and tag settings when it is created. Encryption leaves its tag in
 * GetTag. Decryption appends the expected Tag to the ciphertext so GCM checks it, and a mismatch
 * surfaces as CryptographicException. A tag size of zero switches to the counter stream alone,
 * without authentication.
 */
namespace Add.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Engines;
    using Org.BouncyCastle.Crypto.Modes;
    using Org.BouncyCastle.Crypto.Parameters;

    /// <summary>
    /// AES in Galois/Counter Mode, on BouncyCastle's GCM.
    /// A tag size of 0 means encryption without a tag, which GCM itself does not allow: that is the GCM counter stream alone.
    /// </summary>
    public class GCMAlgorithm : SymmetricAlgorithm
    {
        private const int GCM_MAC_SIZE = 128;
        private const int NONCE_LENGTH = 12;

        public GCMAlgorithm()
        {
            LegalBlockSizesValue = new[] { new KeySizes(128, 128, 0) };
            // Allows 128-, 192- and 256-bit keys.
            LegalKeySizesValue = new[] { new KeySizes(128, 256, 64) };
            BlockSizeValue = 128;
            KeySizeValue = 128;
            // Encryptors produce a full 16-byte tag unless TagSize is changed.
            TagSize = GCM_MAC_SIZE;
        }

        /// <summary>
        /// Data authenticated but not encrypted
        /// </summary>
        public byte[] AuthenticatedData { get; set; }

        /// <summary>
        /// Tag checked on decryption (null: no tag, the counter stream alone)
        /// </summary>
        public byte[] Tag { get; set; }

        /// <summary>
        /// Tag size in bits on encryption (0: no tag, the counter stream alone)
        /// </summary>
        public int TagSize { get; set; }

        /// <summary>
        /// GCM nonce: any length (12 bytes in DLMS), not one block
        /// </summary>
        public override byte[] IV
        {
            get
            {
                // The first read makes a random 12-byte nonce, and later reads return that same
                // nonce until IV is set or GenerateIV is called again.
                if (IVValue == null)
                {
                    GenerateIV();
                }
                // Returned and stored as copies, so a caller changing its array does not change
                // the nonce.
                return (byte[])IVValue.Clone();
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                IVValue = (byte[])value.Clone();
            }
        }

        public IAuthenticatedCryptoTransform CreateAuthenticatedEncryptor()
        {
            // The Key and IV properties generate a random key or nonce when none is set;
            // AuthenticatedData is passed as the current array.
            return new GCMTransform(true, Key, IV, AuthenticatedData, TagSize, null);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new GCMTransform(true, rgbKey, rgbIV, AuthenticatedData, TagSize, null);
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // The tag length sets the checked tag size: a 12-byte Tag gives 96 bits, and a null
            // Tag gives 0, the unauthenticated counter stream.
            return new GCMTransform(false, rgbKey, rgbIV, AuthenticatedData, Tag == null ? 0 : Tag.Length * 8, Tag);
        }

        public override void GenerateIV()
        {
            IVValue = new byte[NONCE_LENGTH];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(IVValue);
            }
        }

        public override void GenerateKey()
        {
            KeyValue = new byte[KeySizeValue / 8];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(KeyValue);
            }
        }

        /// <summary>
        /// Collects the text and runs GCM on it at the final block, where the tag is known
        /// </summary>
        private sealed class GCMTransform : IAuthenticatedCryptoTransform
        {
            private readonly bool _encrypt;
            private readonly byte[] _key;
            private readonly byte[] _iv;
            private readonly byte[] _authenticatedData;
            private readonly int _tagSize;
            private readonly byte[] _tag;
            private readonly MemoryStream _text = new MemoryStream();
            private byte[] _computedTag;

            public GCMTransform(bool encrypt, byte[] key, byte[] iv, byte[] authenticatedData, int tagSize, byte[] tag)
            {
                _encrypt = encrypt;
                _key = key;
                _iv = iv;
                _authenticatedData = authenticatedData;
                _tagSize = tagSize;
                _tag = tag;
            }

            public int InputBlockSize { get { return 16; } }

            public int OutputBlockSize { get { return 16; } }

            public bool CanTransformMultipleBlocks { get { return true; } }

            public bool CanReuseTransform { get { return false; } }

            public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                _text.Write(inputBuffer, inputOffset, inputCount);
                // Nothing is output here; callers get all the text from TransformFinalBlock.
                return 0;
            }

            public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                _text.Write(inputBuffer, inputOffset, inputCount);
                int textLength = (int)_text.Length;

                // Without a tag: the counter stream of a GCM encryption, its tag dropped (the stream is its own inverse)
                bool counterStreamOnly = _tagSize == 0;
                var cipher = new GcmBlockCipher(new AesEngine());
                // In counter-stream mode, GCM always runs as encryption, since XOR with the same
                // counter stream both encrypts and decrypts; a 128-bit tag is computed and then
                // dropped.
                cipher.Init(_encrypt || counterStreamOnly,
                    new AeadParameters(new KeyParameter(_key), counterStreamOnly ? GCM_MAC_SIZE : _tagSize, _iv, _authenticatedData));
                if (!_encrypt && !counterStreamOnly)
                {
                    // BouncyCastle's GCM decryption expects the tag after the ciphertext and
                    // checks it in DoFinal.
                    _text.Write(_tag, 0, _tag.Length);
                }

                byte[] input = _text.ToArray();
                // Encrypting 20 bytes with a 128-bit tag gives 36 output bytes; decrypting 20
                // bytes plus a 12-byte tag gives 20.
                byte[] output = new byte[cipher.GetOutputSize(input.Length)];
                try
                {
                    int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
                    cipher.DoFinal(output, length);
                }
                catch (InvalidCipherTextException ex)
                {
                    throw new CryptographicException(ex.Message, ex);
                }
                finally
                {
                    // Emptied even on failure, so the collected text is not left in the buffer.
                    _text.SetLength(0);
                }

                if (_encrypt)
                {
                    // Stays null for a decryptor; empty in counter-stream mode.
                    _computedTag = counterStreamOnly ? new byte[0] : cipher.GetMac();
                }

                byte[] result = new byte[textLength];
                // Keeps only the text length, which cuts the tag off an encryption's output.
                Array.Copy(output, result, textLength);
                return result;
            }

            public byte[] GetTag()
            {
                return _computedTag;
            }

            public void Dispose()
            {
                _text.Dispose();
            }
        }
    }
}
