/*
 * Hashes files with MD5 and formats a 16-byte digest as text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace Add.DevTypeRef.Logic {
    public static class CryptoUtils {
        /// <summary>
        /// Prints 32 uppercase hex digits in four groups of eight joined by hyphens. Bytes 00..0F
        /// give "00010203-04050607-08090A0B-0C0D0E0F". A null input gives null, and any length
        /// other than 16 gives "".
        /// </summary>
        public static string MD5ToString(byte[] md5) {
            if (md5 == null) {
                return null;
            }
            if (md5.Length != 16) {
                return "";
            }
            return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}-{4:X2}{5:X2}{6:X2}{7:X2}-{8:X2}{9:X2}{10:X2}{11:X2}-{12:X2}{13:X2}{14:X2}{15:X2}"
                , md5[0], md5[1], md5[2], md5[3], md5[4], md5[5], md5[6], md5[7]
                , md5[8], md5[9], md5[10], md5[11], md5[12], md5[13], md5[14], md5[15]
                );
        }

        /// <summary>
        /// Opens the file read-only, letting other readers share it, and hashes the whole stream.
        /// The using blocks dispose the stream and the hasher even if reading throws.
        /// </summary>
        public static byte[] FileMD5(string fileName) {
            using (var md5 = new MD5CryptoServiceProvider()) {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    return md5.ComputeHash(fs);
                }
            }
        }
    }
}
