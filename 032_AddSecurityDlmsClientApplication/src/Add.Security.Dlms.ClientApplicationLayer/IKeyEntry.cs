/*
 * Key bytes with their SecurityKeyInfo and settable frame counters for encrypting and decrypting;
 * VerifyFCtoS reads and advances DecryptFrameCounter.
 */
using System.Collections.Generic;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public interface IKeyEntry
    {
        SecurityKeyInfo KeyInfo { get; }
        IEnumerable<byte> Value { get; }

        uint EncryptFrameCounter { get; set; }
        uint DecryptFrameCounter { get; set; }
    }
}
