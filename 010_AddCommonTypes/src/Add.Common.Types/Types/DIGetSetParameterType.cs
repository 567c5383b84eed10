/*
 * Byte flag choosing get or set; Get is 0 and Set is 1 implicitly.
 */
namespace DorlaNex.Common.Types
{
    public enum DIGetSetParameterType : byte
    {
        Get,
        Set
    }
}
