/*
 * Maps four bytes from a single shared cryptographic generator onto an integer between min and
 * max.
 */
using System;
using System.Security.Cryptography;
namespace Add.Utilities.Security
{
    /// <summary>
    /// Генерация случайных чисел на основе  
    /// криптографического генератора  
    /// </summary>
    public static class CryptoRangomGenerator
    {
        private static readonly RNGCryptoServiceProvider _random = new RNGCryptoServiceProvider();
        public static int Generate(int min, int max)
        {
            uint next = UInt32.MaxValue;
            while (next == UInt32.MaxValue)
            {
                byte[] bytes = new byte[4];
                _random.GetBytes(bytes);
                next = BitConverter.ToUInt32(bytes, 0);
            }
            // Redrawing UInt32.MaxValue keeps the fraction below 1; e.g. min 1, max 7 and fraction
            // 0.5 give 1 + 6 × 0.5 = 4.
            return (int)(min + (max - min) * (next / 4294967295.0));
        }
    }
}
