/*
 * Meter security status byte codes; values run 2 to 9, then jump to 134 to 137.
 */
namespace DorlaNex.Common.Types
{
    public enum MeterSecurityStatus : byte
    {
	    A = 2,
        AE = 3,
        AKP0 = 4,
        AKP1 = 5,
        AKW2 = 6,
        AKW3 = 7,
        AKW4 = 8,
        AKW5 = 9,
        AKWP2 = 134,
        AKWP3 = 135,
        AKWP4 = 136,
        AKWP5 = 137
    }
}
