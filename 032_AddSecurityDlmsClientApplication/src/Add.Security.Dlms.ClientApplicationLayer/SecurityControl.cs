/*
 * Reads and builds the one-byte security control field. Bits 0 to 3 hold the security suite, bit 4
 * authentication, bit 5 encryption, bit 6 broadcast and bit 7 compression. The struct wraps a
 * received byte for checks such as those in VerifyFCtoS. The static builders turn a
 * SecurityPolicy, UseScope and suite into a byte for requests or for expected responses.
 */
using System.Globalization;
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public struct SecurityControl
    {
        private const byte SECURITY_SUITE_MASK = 15;
        private const byte AUTHENTICATION_FLAG = 16;
        private const byte ENCRYPTION_FLAG = 32;
        private const byte BROADCAST_FLAG = 64;
        private const byte COMPRESSION_FLAG = 128;

        private readonly byte _byteValue;

        public byte SecuritySuite
        {
            get
            {
                // For example, 0x35 gives suite 5, with the authentication and encryption bits
                // set.
                return (byte)(_byteValue & SECURITY_SUITE_MASK);
            }
        }

        public bool HasAuthentication
        {
            get
            {
                return (_byteValue & AUTHENTICATION_FLAG) != 0;
            }
        }

        public bool HasEncryption
        {
            get
            {
                return (_byteValue & ENCRYPTION_FLAG) != 0;
            }
        }

        public bool IsBroadcast
        {
            get
            {
                return (_byteValue & BROADCAST_FLAG) != 0;
            }
        }

        public bool Compression
        {
            get
            {
                return (_byteValue & COMPRESSION_FLAG) != 0;
            }
        }

        public SecurityControl(byte byteValue)
        {
            _byteValue = byteValue;
        }

        /// <summary>
        /// A set broadcast bit means Broadcast and a clear one Unicast; any other scope, such as
        /// Authentication, never matches.
        /// </summary>
        public bool CheckUseScope(UseScope useScope)
        {
            return useScope == (IsBroadcast ? UseScope.Broadcast : UseScope.Unicast);
        }

        /// <summary>
        /// Only checks that required bits are present: authentication for AuthenticatedOnly or
        /// AuthenticatedResponse, and encryption for EncryptedOnly or EncryptedResponse. Extra bits
        /// are accepted, and a policy with none of these flags passes any byte.
        /// </summary>
        public bool CheckSecurityPolicy(SecurityPolicy securityPolicy)
        {
            if ((securityPolicy & (SecurityPolicy.AuthenticatedOnly | SecurityPolicy.AuthenticatedResponse)) != 0 && !HasAuthentication)
            {
                return false;
            }

            if ((securityPolicy & (SecurityPolicy.EncryptedOnly | SecurityPolicy.EncryptedResponse)) != 0 && !HasEncryption)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            // Two uppercase hex digits, so 0x30 shows as 30.
            return _byteValue.ToString("X2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads the ...Request policy flags where ToResponseByte reads the ...Response ones;
        /// otherwise the two match. For example, AuthenticatedOnly with Broadcast and no suite
        /// gives 16 | 64 = 0x50.
        /// </summary>
        public static byte ToRequestByte(SecurityPolicy securityPolicy, UseScope useScope, SecuritySuiteId secSuiteId = SecuritySuiteId.Reseved)
        {
            byte securityControl = default(byte);

            if ((securityPolicy & (SecurityPolicy.AuthenticatedOnly | SecurityPolicy.AuthenticatedRequest)) != 0)
            {
                securityControl |= AUTHENTICATION_FLAG;
            }

            if ((securityPolicy & (SecurityPolicy.EncryptedOnly | SecurityPolicy.EncryptedRequest)) != 0)
            {
                securityControl |= ENCRYPTION_FLAG;
            }

            if (useScope == UseScope.Broadcast)
            {
                securityControl |= BROADCAST_FLAG;
            }

            // The suite id is ORed in without masking, so it must fit in the low four bits to
            // leave the flag bits untouched.
            if (secSuiteId != SecuritySuiteId.Reseved)
                securityControl |= (byte)secSuiteId;

            return securityControl;
        }

        /// <summary>
        /// Used by the expected-FCtoS calculations with UseScope.Unicast, so the broadcast bit
        /// stays clear there.
        /// </summary>
        public static byte ToResponseByte(SecurityPolicy securityPolicy, UseScope useScope, SecuritySuiteId secSuiteId = SecuritySuiteId.Reseved)
        {
            // for secSuiteId default value is Reseved since server response didn not contain security id
            byte securityControl = default(byte);

            if ((securityPolicy & (SecurityPolicy.AuthenticatedOnly | SecurityPolicy.AuthenticatedResponse)) != 0)
                securityControl |= AUTHENTICATION_FLAG;

            if ((securityPolicy & (SecurityPolicy.EncryptedOnly | SecurityPolicy.EncryptedResponse)) != 0)
                securityControl |= ENCRYPTION_FLAG;

            if (useScope == UseScope.Broadcast)
                securityControl |= BROADCAST_FLAG;

            if (secSuiteId != SecuritySuiteId.Reseved)
                securityControl |= (byte)secSuiteId;

            return securityControl;
        }
    }
}
