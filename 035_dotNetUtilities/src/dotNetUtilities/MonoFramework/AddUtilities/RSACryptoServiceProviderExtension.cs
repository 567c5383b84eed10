/*
 * Handles data larger than one RSA operation allows by splitting it into blocks. BlockEncrypt
 * encrypts consecutive blockSize chunks and concatenates the results. BlockDecrypt cuts the
 * ciphertext into key-size chunks, because each RSA output is as long as the modulus, and
 * concatenates the decrypted pieces.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Add.Utilities
{
    public static class RSACryptoServiceProviderExtension
    {
        /// <summary>
        /// Returns null instead of throwing when source is null or too short for the requested
        /// range.
        /// </summary>
        public static byte[] BlockCopy(byte[] source, int sourseOffset, int size)
        {
            if (source == null || source.Length < (sourseOffset + size))
                return null;

            byte[] result = new byte[size];

            Buffer.BlockCopy(source, sourseOffset, result, 0, size);

            return result;
        }

        /// <summary>
        /// blockSize must fit what csp.Encrypt accepts for the key and padding mode, or Encrypt
        /// throws. For example, 250 bytes with blockSize 100 are encrypted as chunks of 100, 100
        /// and 50; a 1024-bit key turns these into three 128-byte blocks, 384 bytes in all.
        /// </summary>
        public static byte[] BlockEncrypt(this RSACryptoServiceProvider csp, byte[] plainData, int blockSize, bool fOAEP)
        {
            int sourceIndex = 0;
            int aux = plainData.Length;

            int additionalMemory;

            // This only sets the stream's starting capacity: twice the input, rounded up to a
            // multiple of 128. For example, 100 bytes gives 200, rounded up to 256.
            if ((aux * 2) % 128 != 0)
            {
                additionalMemory = (aux * 2) + (128 - ((aux * 2) % 128));
            }
            else
            {
                additionalMemory = (aux * 2);
            }

            using (MemoryStream memdata = new MemoryStream(additionalMemory))
            {
                for (; aux > 0; aux -= blockSize)
                {
                    if (aux < blockSize)
                    {
                        blockSize = aux;
                    }

                    byte[] block = BlockCopy(plainData, sourceIndex, blockSize);
                    byte[] encryptedBlock = csp.Encrypt(block, fOAEP);

                    memdata.Write(encryptedBlock, 0, encryptedBlock.Length);

                    sourceIndex += blockSize;
                }

                memdata.Position = 0;

                return memdata.ToArray();
            }
        }

        public static byte[] BlockDecrypt(this RSACryptoServiceProvider csp, byte[] encryptedData, bool fOAEP)
        {
            // A 2048-bit key gives 256-byte blocks; the data must have been encrypted with the
            // same key size.
            int blockSize = csp.KeySize / 8;
            int sourceIndex = 0;
            int aux = encryptedData.Length;

            using (MemoryStream memdata = new MemoryStream(aux / 2))
            {
                while (aux > 0)
                {
                    if (aux < blockSize)
                    {
                        blockSize = aux;
                    }

                    byte[] block = BlockCopy(encryptedData, sourceIndex, blockSize);
                    byte[] decryptedBlock = csp.Decrypt(block, fOAEP);

                    memdata.Write(decryptedBlock, 0, decryptedBlock.Length);

                    sourceIndex += blockSize;
                    aux -= blockSize;
                }

                memdata.Position = 0;

                return memdata.ToArray();
            }
        }
    }
}
