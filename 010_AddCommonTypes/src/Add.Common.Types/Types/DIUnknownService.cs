/*
 * Byte code set whose only member, Unknown, is 0.
 */
namespace DorlaNex.Common.Types
{
    public enum DIUnknownService : byte
    {
        Unknown = 0x00
    }
}
