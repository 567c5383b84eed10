namespace SelraNix
{
    /// <summary>
    /// Security Policy
    /// </summary>
    [System.Flags]
    public enum SecurityPolicy : byte
    {
        /// <summary>
        /// Not Imposed
        /// </summary>
        NotImposed                   = 0x00,
        /// <summary>
        /// Authentication Only
        /// </summary>
        AuthenticationOnly           = 0x01,
        /// <summary>
        /// Encryption Only
        /// </summary>
        EncryptionOnly               = 0x02,
        /// <summary>
        /// Authenticated Encryption
        /// </summary>
        AuthenticatedEncryption      = 0x03, //AuthenticationOnly + EncryptionOnly

        /* for High Level Security, authenticated*/
        /// <summary>
        /// AuthenticatedRequest
        /// </summary>
        AuthenticatedRequest         = 0x04,
        /// <summary>
        /// EncryptedRequest
        /// </summary>
        EncryptedRequest             = 0x08,
        /// <summary>
        /// DigitallySignedRequest
        /// </summary>
        DigitallySignedRequest       = 0x10,

        /// <summary>
        /// AuthenticatedResponse
        /// </summary>
        AuthenticatedResponse        = 0x20,
        /// <summary>
        /// EncryptedResponse
        /// </summary>
        EncryptedResponse            = 0x40,
        /// <summary>
        /// DigitallySignedResponse
        /// </summary>
        DigitallySignedResponse      = 0x80,
        /// <summary>
        /// DigitallySigned
        /// </summary>
        DigitallySigned              = 0x90, //DigitallySignedRequest + DigitallySignedResponse

        /* AuthenticationOnly + AuthenticatedRequest */
        /// <summary>
        /// AuthenticationRequestMask
        /// </summary>
        AuthenticationRequestMask    = 0x05,
        /// <summary>
        /// EncryptionRequestMask
        /// </summary>
        EncryptionRequestMask        = 0x0A,

        /// <summary>
        /// AuthenticationResponseMask
        /// </summary>
        AuthenticationResponseMask   = 0x21,
        /// <summary>
        /// EncryptionResponseMask
        /// </summary>
        EncryptionResponseMask       = 0x42,

        /// <summary>
        /// AuthenticationMask
        /// </summary>
        AuthenticationMask           = 0x25, // AuthenticationRequestMask + AuthenticationResponseMask
        /// <summary>
        /// EncryptionMask
        /// </summary>
        EncryptionMask               = 0x4A, // EncryptionRequestMask + EncryptionResponseMask

        /* the same policies under other names */
        None                         = NotImposed,
        /// <summary>
        /// These alias 0x00, 0x01 and 0x02. Because NotImposed is 0, HasFlag(None) holds for every
        /// value. HasFlag with a mask such as 0x25 is true only when all three of its bits are set.
        /// A combined value equal to a named member, e.g. 0x05, prints as that name rather than as
        /// its bits.
        /// </summary>
        Nothing                      = NotImposed,
        NoSecurity                   = NotImposed,
        Authenticated                = AuthenticationOnly,
        AuthenticatedOnly            = AuthenticationOnly,
        Encrypted                    = EncryptionOnly,
        EncryptedOnly                = EncryptionOnly,
        RequestConfidentialityProtected = EncryptedRequest,
        ResponseConfidentialityProtected = EncryptedResponse,
        /// <summary>
        /// 0x08 | 0x04 = 0x0C.
        /// </summary>
        RequestConfidentialityAndRequestAuthenticationProtected = EncryptedRequest | AuthenticatedRequest,
        /// <summary>
        /// 0x40 | 0x20 = 0x60.
        /// </summary>
        ResponseConfidentialityAndResponseAuthenticationProtected = EncryptedResponse | AuthenticatedResponse,
        /// <summary>
        /// 0x08 | 0x04 | 0x20 = 0x2C.
        /// </summary>
        RequestConfidentialityAndRequestAuthenticationProtectedWithResponseAuthenticationVerification = EncryptedRequest | AuthenticatedRequest | AuthenticatedResponse,
        /// <summary>
        /// 0x40 | 0x20 | 0x04 = 0x64, which holds the AuthenticatedRequest bit 0x04 besides the two
        /// response bits.
        /// </summary>
        ResponseConfidentialityAndResponseAuthenticationProtectedWithResponseAuthenticationVerification = EncryptedResponse | AuthenticatedResponse | AuthenticatedRequest
    }
}
