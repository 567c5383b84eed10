/*
 * Runs one-shot AES-GCM encryption and decryption for byte sequences through GCMAlgorithm, which
 * ApduEncryptor uses for all APDU ciphering. Each call sets up a new algorithm with a 128-bit key
 * and block and no padding, streams the whole input through a CryptoStream into a MemoryStream and
 * returns the bytes. Encrypt gives the authentication tag back through an out parameter, and
 * Decrypt takes the tag as an argument. In Encrypt, the presence of associated data is what
 * switches the tag on.
 */
namespace Add.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Wrapper containing Galois/Counter Mode encryption and decryption
    /// </summary>
    public class GCMWrapper
    {
        /// <summary>
        /// Key size (128)
        /// </summary>
        public const int KEY_SIZE = 128;
        /// <summary>
        /// Block size (128)
        /// </summary>
        public const int BLOCK_SIZE = 128;
        /// <summary>
        /// Authentication tag size (96)
        /// </summary>
        public const int TAG_SIZE = 96;
        /// <summary>
        /// Authentication tag length (12)
        /// </summary>
        public const int AUTHENTICATION_TAG_LENGTH = 12;

        /// <summary>
        /// Function encrypts plain text with Galois/Counter Mode
        /// </summary>
        /// <param name="plainText">Plain text for encryption</param>
        /// <param name="key">AES key</param>
        /// <param name="associatedData">Associated data</param>
        /// <param name="iv">Initialization vector</param>
        /// <param name="authenticationTag">Authentication tag</param>
        /// <returns>Cypher text</returns>
        public static IEnumerable<byte> Encrypt(IEnumerable<byte> plainText, IEnumerable<byte> key, IEnumerable<byte> associatedData, IEnumerable<byte> iv, out IEnumerable<byte> authenticationTag)
        {
            // Associated data may be null; key, IV and plain text may not, and an empty plain text
            // is valid for authentication only.
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            using (GCMAlgorithm algorithm = new GCMAlgorithm())
            {
                algorithm.BlockSize = GCMWrapper.BLOCK_SIZE;
                algorithm.KeySize = GCMWrapper.KEY_SIZE;
                algorithm.Padding = System.Security.Cryptography.PaddingMode.None;
                algorithm.Key = key.ToArray();
                algorithm.IV = iv.ToArray();
                // Without associated data the tag size is set to 0, so encryption-only callers get
                // no usable tag; with it the tag is 96 bits, the 12 bytes of
                // AUTHENTICATION_TAG_LENGTH.
                if (associatedData != null)
                {
                    algorithm.TagSize = GCMWrapper.TAG_SIZE;
                    algorithm.AuthenticatedData = associatedData.ToArray();
                }
                else
                {
                    algorithm.TagSize = 0;
                }

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (IAuthenticatedCryptoTransform encryptor = algorithm.CreateAuthenticatedEncryptor())
                    {
                        using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            // The whole input is written in one go, and FlushFinalBlock must run
                            // before the MemoryStream is read so that the last partial block is
                            // included.
                            byte[] buffer = plainText.ToArray();
                            cryptoStream.Write(buffer, 0, buffer.Length);
                            cryptoStream.FlushFinalBlock();
                            byte[] cypherText = memoryStream.ToArray();

                            // The tag is read from the encryptor only after the final block has
                            // been processed.
                            authenticationTag = encryptor.GetTag();

                            return cypherText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function decrypts cypher text with Galois/Counter Mode
        /// </summary>
        /// <param name="cypherText">Cypher text for decryption</param>
        /// <param name="key">AES key</param>
        /// <param name="associatedData">Associated data</param>
        /// <param name="iv">Initialization vector</param>
        /// <param name="authenticationTag">Authentication tag</param>
        /// <returns>Plain text</returns>
        public static IEnumerable<byte> Decrypt(IEnumerable<byte> cypherText, IEnumerable<byte> key, IEnumerable<byte> associatedData, IEnumerable<byte> iv, IEnumerable<byte> authenticationTag)
        {
            if (cypherText == null)
            {
                throw new ArgumentNullException("cypherText");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            // Settings mirror Encrypt so that a tag and associated data produced there verify
            // here.
            using (GCMAlgorithm algorithm = new GCMAlgorithm())
            {
                algorithm.BlockSize = GCMWrapper.BLOCK_SIZE;
                algorithm.KeySize = GCMWrapper.KEY_SIZE;
                algorithm.Padding = System.Security.Cryptography.PaddingMode.None;
                algorithm.Key = key.ToArray();
                algorithm.IV = iv.ToArray();
                // Associated data and tag are set only when given, so encryption-only callers pass
                // null for both.
                if (associatedData != null)
                {
                    algorithm.AuthenticatedData = associatedData.ToArray();
                }
                if (authenticationTag != null)
                {
                    algorithm.Tag = authenticationTag.ToArray();
                }

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor())
                    {
                        using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            byte[] buffer = cypherText.ToArray();
                            cryptoStream.Write(buffer, 0, buffer.Length);
                            // ApduEncryptor treats any CryptographicException raised while
                            // decrypting as a failed decryption and rolls back its stored frame
                            // counter.
                            cryptoStream.FlushFinalBlock();
                            byte[] plainText = memoryStream.ToArray();

                            return plainText;
                        }
                    }
                }
            }
        }
    }
}
