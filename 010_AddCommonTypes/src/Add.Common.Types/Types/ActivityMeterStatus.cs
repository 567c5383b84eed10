/*
 * Activity states of a meter, stored as integer codes 0 to 2.
 */
namespace DorlaNex.Common.Types
{
    public enum ActivityMeterStatus
    {
        Active = 0x0,
        TF = 0x1,
        PF = 0x2
    }
}
