/*
 * Rule set for meter state handling: Sfsk is 0, Prime is 1.
 */
namespace DorlaNex.Common.Types
{
    public enum MeterStateRule : byte
    {
        Sfsk = 0,
        Prime
    }
}
