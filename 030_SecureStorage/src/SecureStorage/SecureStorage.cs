/*
 * Stores named byte records as files under a per-user or machine-wide folder, encrypting each one
 * with Windows DPAPI through ProtectedData. AddRecord draws random entropy, protects the payload
 * with it, interleaves ciphertext and entropy through MixBytes and writes the result behind a
 * version byte. GetRecord reads the file back, checks that byte, splits it with UnmixBytes and
 * calls Unprotect. Record names map directly to file names with a fixed extension, so AddRecord,
 * GetRecord, HasRecord and DeleteRecord share the same name validation and path rule. The
 * constructor, AddRecord and GetRecord rethrow the library and IO exceptions they catch as
 * SecureStorageException.
 */
using Add.SecureStorage.Interface;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace Add.SecureStorage
{
    public class SecureStorage : ISecureStorage
    {
        /// <summary>
        /// Appended to the record name to form the file name, so record "token" is stored as
        /// token.lss inside the storage folder.
        /// </summary>
        private const string EXTENSION = ".lss";
        /// <summary>
        /// Number of entropy bytes per record; UnmixBytes relies on this same length to split a
        /// stored file, so changing it makes existing records unreadable.
        /// </summary>
        private const int ENTROPY_LENGTH = 16;
        /// <summary>
        /// Written into byte 0 of every record file; GetRecord rejects any file whose first byte
        /// differs.
        /// </summary>
        private const byte VERSION = 0;

        /// <summary>
        /// Fixed after construction; every record path is built under it.
        /// </summary>
        private readonly string _storageFolder;
        private readonly char[] _invalidFilenameChars;

        public SecureStorage(SecureStorageMode mode)
        {
            try
            {
                // User mode selects local application data; any other mode selects the
                // machine-wide common application data, and both get an LSS subfolder.
                Environment.SpecialFolder specialFolder = (mode == SecureStorageMode.User) ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.CommonApplicationData;
                _storageFolder = Path.Combine(Environment.GetFolderPath(specialFolder), "LSS");

                if (!Directory.Exists(_storageFolder))
                {
                    Directory.CreateDirectory(_storageFolder);
                }
                
                // Cached once per instance and reused by every name check below.
                _invalidFilenameChars = Path.GetInvalidFileNameChars();
            }
            catch (PlatformNotSupportedException e)
            {
                throw new SecureStorageException("Failed to get special folder path", e);
            }
            catch (IOException e)
            {
                throw new SecureStorageException("Failed to create working folder", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new SecureStorageException("Failed to create working folder", e);
            }
        }

        public void AddRecord(string recordName, byte[] recordBytes)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("recordName cannot be null or empty");
            }
            
            // Names with characters the platform forbids in file names are rejected before a path
            // is built, which also keeps directory separators out of record names.
            if (recordName.IndexOfAny(_invalidFilenameChars) >= 0)
            {
                throw new ArgumentException("recordName contains invalid characters");
            }

            if (recordBytes == null)
            {
                throw new ArgumentNullException("recordBytes");
            }

            if (recordBytes.Length == 0)
            {
                throw new ArgumentException("recordBytes cannot be empty");
            }
            
            // Example: name "token" becomes "token.lss" inside _storageFolder.
            string recordPath = Path.Combine(_storageFolder, recordName) + EXTENSION;

            try
            {
                // Fresh random entropy for every write; Unprotect needs the same bytes later, so
                // they are stored inside the file itself.
                var entropy = new byte[ENTROPY_LENGTH];
                new RNGCryptoServiceProvider().GetBytes(entropy);

                // LocalMachine scope is used whatever mode the constructor received.
                var encryptedBytes = ProtectedData.Protect(recordBytes, entropy, DataProtectionScope.LocalMachine);
                // MixBytes returns one byte more than ciphertext plus entropy and leaves index 0
                // free for the version set next.
                var finalBytes = MixBytes(encryptedBytes, entropy);
                finalBytes[0] = VERSION;

                // File.WriteAllBytes replaces an existing file, so adding an existing name
                // overwrites that record.
                WriteAllBytes(recordPath, finalBytes);
            }
            catch (CryptographicException e)
            {
                throw new SecureStorageException("Failed to encrypt record", e);
            }
            catch (PlatformNotSupportedException e)
            {
                throw new SecureStorageException("Failed to encrypt record", e);
            }
            catch (IOException e)
            {
                throw new SecureStorageException("Failed to store record", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new SecureStorageException("Failed to store record", e);
            }
            catch (NotSupportedException e)
            {
                throw new SecureStorageException("Failed to store record", e);
            }
            catch (SecurityException e)
            {
                throw new SecureStorageException("Failed to store record", e);
            }
        }

        public byte[] GetRecord(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("recordName cannot be null or empty");
            }

            if (recordName.IndexOfAny(_invalidFilenameChars) >= 0)
            {
                throw new ArgumentException("recordName contains invalid characters");
            }

            string recordPath = Path.Combine(_storageFolder, recordName) + EXTENSION;

            // A missing record yields null rather than an exception, so callers must check the
            // result.
            if (!File.Exists(recordPath))
            {
                return null;
            }
            
            try
            {
                var finalBytes = ReadAllBytes(recordPath);

                if (finalBytes[0] != VERSION)
                {
                    throw new SecureStorageException("Record version is not supported");
                }

                byte[] encryptedBytes;
                byte[] entropy;
                // ENTROPY_LENGTH tells UnmixBytes how many bytes are entropy; everything else
                // after byte 0 is ciphertext.
                UnmixBytes(finalBytes, ENTROPY_LENGTH, out encryptedBytes, out entropy);

                return ProtectedData.Unprotect(encryptedBytes, entropy, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException e)
            {
                throw new SecureStorageException("Failed to decrypt record", e);
            }
            catch (PlatformNotSupportedException e)
            {
                throw new SecureStorageException("Failed to decrypt record", e);
            }
            catch (IOException e)
            {
                throw new SecureStorageException("Failed to get record", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new SecureStorageException("Failed to get record", e);
            }
            catch (NotSupportedException e)
            {
                throw new SecureStorageException("Failed to get record", e);
            }
            catch (SecurityException e)
            {
                throw new SecureStorageException("Failed to get record", e);
            }
        }

        public bool DeleteRecord(string recordName)
        {
            // HasRecord performs the name validation, so invalid names throw ArgumentException
            // here as well; exceptions from File.Delete are not wrapped.
            if (HasRecord(recordName))
            {
                File.Delete(Path.Combine(_storageFolder, recordName) + EXTENSION);
                return true;
            }
            return false;
        }

        public bool HasRecord(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("recordName cannot be null or empty");
            }

            if (recordName.IndexOfAny(_invalidFilenameChars) >= 0)
            {
                throw new ArgumentException("recordName contains invalid characters");
            }

            string recordPath = Path.Combine(_storageFolder, recordName) + EXTENSION;
            return File.Exists(recordPath);
        }
        
        /// <summary>
        /// Builds an array of 1 + first + second bytes with index 0 left zero: the excess bytes of
        /// whichever array is longer go first, then the remaining bytes alternate first, second.
        /// Example: first a0..a4 and second b0, b1 give diff 3 and the layout [_, a0, a1, a2, a3,
        /// b0, a4, b1].
        /// </summary>
        private static byte[] MixBytes(byte[] firstArray, byte[] secondArray)
        {
            var finalArray = new byte[1 + firstArray.Length + secondArray.Length];
            var diff = firstArray.Length - secondArray.Length;

            int firstArrayCount = 0;
            int secondArrayCount = 0;

            if (diff > 0)
            {
                Array.Copy(firstArray, 0, finalArray, 1, diff);
                firstArrayCount = diff;
            }
            else if (diff < 0)
            {
                Array.Copy(secondArray, 0, finalArray, 1, -diff);
                secondArrayCount = -diff;
            }

            // After the prefix both arrays have the shorter length left, so the remaining span is
            // even and i + 1 always stays inside finalArray.
            for (int i = Math.Abs(diff) + 1; i < finalArray.Length; i += 2)
            {
                finalArray[i] = firstArray[firstArrayCount++];
                finalArray[i + 1] = secondArray[secondArrayCount++];
            }
            return finalArray;
        }

        /// <summary>
        /// Inverse of MixBytes, given only the second array's length: the first array receives
        /// every other byte apart from byte 0. With the 8-byte example and secondArrayLength 2,
        /// first gets 5 bytes, a0 to a2 from the prefix and a3, a4 from the pairs.
        /// </summary>
        private static void UnmixBytes(byte[] bytes, int secondArrayLength, out byte[] firstArray, out byte[] secondArray)
        {
            firstArray = new byte[bytes.Length - 1 - secondArrayLength];
            secondArray = new byte[secondArrayLength];
            var diff = firstArray.Length - secondArray.Length;

            int firstArrayCount = 0;
            int secondArrayCount = 0;

            if (diff > 0)
            {
                Array.Copy(bytes, 1, firstArray, 0, diff);
                firstArrayCount = diff;
            }
            else if (diff < 0)
            {
                Array.Copy(bytes, 1, secondArray, 0, -diff);
                secondArrayCount = -diff;
            }

            // Pairs are read in the same order MixBytes wrote them, first then second, so both
            // arrays fill exactly.
            for (int i = Math.Abs(diff) + 1; i < bytes.Length; i += 2)
            {
                firstArray[firstArrayCount++] = bytes[i];
                secondArray[secondArrayCount++] = bytes[i + 1];
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only paths before delegating to File.WriteAllBytes;
        /// record paths built above always contain the storage folder.
        /// </summary>
        private void WriteAllBytes(string path, byte[] bytes)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException();
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException();
            }
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Applies the same path guards as WriteAllBytes, then reads the whole file into memory.
        /// </summary>
        private byte[] ReadAllBytes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException();
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException();
            }
            return File.ReadAllBytes(path);
        }
    }
}
