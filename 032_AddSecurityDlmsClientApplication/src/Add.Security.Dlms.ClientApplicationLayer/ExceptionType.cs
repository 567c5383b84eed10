/*
 * Categories of security failure; Unknown is pinned to zero so an unset value reads as Unknown,
 * and the others count up from 1.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    public enum ExceptionType
    {
        Unknown = 0,

        EncryptError,
        DecryptError,
        CosemError,

        CipheredApduInUncipheredContext,
        UncipheredApduInCipheredContext,
        FrameCounterOverflow,
        WrongFrameCounter,

        WrongApdu,
        WrongSecurityPolicy,
        WrongUseScope
    }
}
