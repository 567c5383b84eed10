/*
 * Provides byte-array AES encryption and decryption with a 128-bit key and block and no padding,
 * each with an overload that uses an all-zero IV. Because no padding is added or removed, input
 * lengths must be whole 16-byte blocks, and output length equals input length.
 * CalculateFunctionOfChallenge builds a one-block key and input from a password and a challenge,
 * then encrypts through the zero-IV path.
 */
using System;

using System.IO;
using System.Security.Cryptography;





namespace Add.Security
{
    public class AES
    {
        const int KEY_SIZE = 128;
        const int BLOCK_SIZE = 128;

        static byte[] CreateZeroIV(int blockSize)
        {
            // Converts the block size from bits to bytes: 128 >> 3 gives a 16-byte IV.
            byte[] array = new byte[blockSize >> 3];

            for (int i = 0; i < array.Length; i++)
            {
                array[i] = 0;
            }

            return array;
        }

        public static byte[] Encrypt(byte[] plainText, byte[] key)
        {
            return Encrypt(plainText, key, CreateZeroIV(BLOCK_SIZE));
        }

        public static byte[] Encrypt(byte[] plainText, byte[] key, byte[] initializationVector)
        {
            byte[] encryptedBytes;
            
            using (AesManaged cipher = new AesManaged())
            {
                // With no padding, the plaintext must be an exact multiple of 16 bytes, or the
                // final block cannot be completed.
                cipher.Padding = PaddingMode.None;
                cipher.BlockSize = BLOCK_SIZE;
                cipher.KeySize = KEY_SIZE;
                cipher.Key = key;
                cipher.IV = initializationVector;

                using (ICryptoTransform encryptor = cipher.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(plainText, 0, plainText.Length);
                            // Flushing here, before ToArray, writes the last block into the memory
                            // stream; without it the output could lack its final block.
                            csEncrypt.FlushFinalBlock();

                            encryptedBytes = ms.ToArray();
                        }
                    }
                }
                cipher.Clear();
            }
            return encryptedBytes;
        }

        public static byte[] Decrypt(byte[] cipherText, byte[] key)
        {
            return Decrypt(cipherText, key, CreateZeroIV(BLOCK_SIZE));
        }

        public static byte[] Decrypt(byte[] cipherText, byte[] key, byte[] initializationVector)
        {
            var cipher = new AesManaged();
            cipher.Padding = PaddingMode.None;
            cipher.BlockSize = BLOCK_SIZE;
            cipher.KeySize = KEY_SIZE;
            cipher.Key = key;
            cipher.IV = initializationVector;

            int decryptedByteCount;
            // Without padding the plaintext is as long as the ciphertext, so one buffer of that
            // size holds it; only the count reported by the single Read is kept by the trim below.
            byte[] decryptedBytes = new byte[cipherText.Length];

            using (ICryptoTransform decryptor = cipher.CreateDecryptor())
            {
                using (MemoryStream ms = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        decryptedByteCount = csDecrypt.Read(decryptedBytes, 0, decryptedBytes.Length);
                    }
                }
            }

            cipher.Clear();

            byte[] trimmedDecryptedBytes = new byte[decryptedByteCount];
            Array.Copy(decryptedBytes, trimmedDecryptedBytes, decryptedByteCount);

            return trimmedDecryptedBytes;
        }

        /// <summary>
        /// Does a simple AES based bijective function of the challenge based on the password provided.
        /// It is useful for obfuscating challenges.  It is an example of a very simple function.
        /// </summary>
        public static byte[] CalculateFunctionOfChallenge(string password, byte[] challenge)
        {
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
           
            // Truncates or zero-extends the password to a 16-byte AES-128 key, e.g. "abc" becomes
            // 3 bytes plus 13 zeros.
            Array.Resize(ref passwordBytes, 16);
            // The challenge likewise becomes exactly one block, so bytes past the sixteenth are
            // dropped.
            Array.Resize(ref challenge, 16);

            // One block with a fixed IV gives a 16-byte result that is the same for equal inputs
            // and reversible with Decrypt and the same key.
            return AES.Encrypt(challenge, passwordBytes);
        }
    }
}
