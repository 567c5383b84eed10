/*
 * Phase a device sits on, as a byte: 0 means unknown and 4 means ABC.
 */
namespace DorlaNex.Common.Types
{
    public enum Phase : byte
        {
            Unknown = 0,
            A = 1,
            B = 2,
            C = 3,
            ABC = 4
        }
}
