/*
 * Defines ACSE diagnostic codes reported by the service provider or service user, as explicit
 * signed-byte values.
 */
using SelraNix;

namespace SelraNix
{
    public enum AcseServiceProvider : sbyte
    {
        Null = 0,
        NoReasonGiven = 1,
        NoCommonAcseVersion = 2,
    }

    public enum AcseServiceUser : sbyte
    {
        Null = 0,
        NoReasonGiven = 1,
        ApplicationContextNameNotSupported = 2,
        AuthenticationMechanismNameNotRecognised = 11,
        AuthenticationMechanismNameRequired = 12,
        AuthenticationFailure = 13,
        AuthenticationRequired = 14
    }
}
