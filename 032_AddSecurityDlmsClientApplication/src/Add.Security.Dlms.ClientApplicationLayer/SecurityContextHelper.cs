/*
 * Static helpers for the security steps of opening a DLMS/COSEM association, all working on one
 * ISecurityContext. GetApplicationContextName and GetMechanismName build object identifiers that
 * share the prefix 2.16.756.5.8 and differ in the arcs after it. GenerateCtoS stores the client
 * challenge in the context. CheckAare then validates the AARE's mechanism name, server challenge
 * and, for ECDSA, the server certificate. VerifyFCtoS checks the server's answer to the client
 * challenge, reading CtoS and the AARE values kept in the context, so it must come after the other
 * two steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraNix;
using Add.Security.Dlms.ClientApplicationLayer.Exceptions;
using Add.Utilities;
using Add.Utilities.Extensions;
using Add.Utilities.Security;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public static class SecurityContextHelper
    {
        /// <summary>
        /// These six arcs form the prefix 2.16.756.5.8.1 of every application context name; the
        /// mechanism name keeps the first five and puts AUTHENTICATION_MECHANISM_NAME in the sixth
        /// place.
        /// </summary>
        public const uint JOINT_ISO_CCITT = 2;                                                                      // AARE = AARQ = 2
        public const uint COUNTRY = 16;                                                                             // AARE = AARQ = 16
        public const uint COUNTRY_NAME = 756;                                                                       // AARE = AARQ = 756
        public const uint IDENTIFIED_ORGANISATION = 5;                                                              // AARE = AARQ = 5
        public const uint DLMS_UA = 8;                                                                              // AARE = AARQ = 8
        public const uint APPLICATION_CONTEXT = 1;                                                                  // AARE = AARQ = 1

        /// <summary>
        /// Last arc of the application context name; GetApplicationContextName picks one of these
        /// two values.
        /// </summary>
        public const uint LN_CONTEXT_ID = 1;                                                                        // Logical Name without ciphering
        public const uint LN_CIPHERING_CONTEXT_ID = 3;                                                              // Logical Name with ciphering

        public const uint AUTHENTICATION_MECHANISM_NAME = 2;

        public const uint COSEM_LOWEST_LEVEL_SECURITY_MECHANISM_NAME = 0;                                           // Lowest level
        public const uint COSEM_LOW_LEVEL_SECURITY_MECHANISM_NAME = 1;                                              // Low level
        public const uint COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_MANUFACTURER_SPECIFIC = 2;                       // High level Manufacturer specific
        public const uint COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_USING_GMAC = 5;                                  // High level using GMAC
        public const uint COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_USING_ECDSA = 7;                                 // High level using ECDSA

        /// <summary>
        /// Received frame counters at or above 0xFFFF0000 fail
        /// CheckShieldOverflowOfReceivedFrameCounter, which leaves 65536 values of headroom below
        /// the 32-bit maximum.
        /// </summary>
        private const UInt32 FRAME_COUNTER_OVERFLOW_SHIELD = 0xFFFF0000;
        /// <summary>
        /// CheckMaxLimitOfReceivedFrameCounter accepts only counters below 0x7FFFFFFF, so at most
        /// 2147483646.
        /// </summary>
        private const UInt32 FRAME_COUNTER_MAX_LIMIT = 0x7FFFFFFF;

        // PASSWORD CLIENT ID
        private const byte CLIENT_SPODES_READER = 0x20;
        private const byte CLIENT_SPODES_CONFIGURATOR = 0x30;
        private const byte CLIENT_INDIAN_PUSH = 0x40;
        private const byte CLIENT_INDIAN_FIRMWAREUPGRADE = 0x50;
        private const byte CLIENT_INDIAN_IHD = 0x60;

        /// <summary>
        /// CheckAare uses these two values as the bounds for the server challenge length, and
        /// GenerateCtoS uses the minimum as its default password length.
        /// </summary>
        private const byte MIN_CHALLENGE_LENGTH = 8;
        private const byte MAX_CHALLENGE_LENGTH = 64;
        /// <summary>
        /// GenerateCtoS uses this length for the manufacturer-specific level only.
        /// </summary>
        private const byte HIGH_ID2_CHALLENGE_LENGTH = 16;

        private const byte FCTOS_LENGTH = 17;                                                               // 1 byte = Security Control, 4 bytes = Frame counter, 12 byte = GMAC 
        /// <summary>
        /// The manufacturer-specific level expects exactly 16 bytes, which are compared whole
        /// against the AES result, unlike the 17 bytes expected for the GMAC levels.
        /// </summary>
        private const byte FCTOS_LENGTH_ID2 = 16;

        /// <summary>
        /// Uses Auto mode, so every level except lowest gets the ciphering id 3, apart from the
        /// client id exception handled below.
        /// </summary>
        public static ObjectIdentifier GetApplicationContextName(ISecurityContext securityContext)
        {
            return GetApplicationContextName(securityContext, ApplicationContextNameMode.Auto);
        }

        /// <summary>
        /// Builds 2.16.756.5.8.1.x, where x comes from the authentication level, the mode and, for
        /// one level, the client id.
        /// </summary>
        public static ObjectIdentifier GetApplicationContextName(ISecurityContext securityContext, ApplicationContextNameMode applicationContextNameMode)
        {
            // LowestLevelSecurity always gives 1. The seven listed levels give 1 only in
            // LnNoCiphering mode and 3 in Auto or LnCiphering. Any other level throws. For
            // example, HighLevelSecurityGmac in Auto yields 2.16.756.5.8.1.3.
            var contextId = securityContext.AuthenticationLevel == AuthenticationLevel.LowestLevelSecurity ? LN_CONTEXT_ID :
                                            securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.LowLevelSecurity ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityGmac ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2 ||
                                                securityContext.AuthenticationLevel == AuthenticationLevel.ECDSAWithoutClientChallenge
                                            ? (uint)(applicationContextNameMode == ApplicationContextNameMode.LnNoCiphering ? LN_CONTEXT_ID : LN_CIPHERING_CONTEXT_ID)
                                            : throw new InvalidOperationException($"Can not get ApplicationContextName for AuthenticationLevel {securityContext.AuthenticationLevel}");

            // For the manufacturer-specific level with one of the five client ids from 0x20 to
            // 0x60, the id drops back to 1 even when LnCiphering was requested.
            if (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific)
            {
                if (securityContext.ClientId == CLIENT_SPODES_READER
                        || securityContext.ClientId == CLIENT_SPODES_CONFIGURATOR
                        || securityContext.ClientId == CLIENT_INDIAN_PUSH
                        || securityContext.ClientId == CLIENT_INDIAN_FIRMWAREUPGRADE
                        || securityContext.ClientId == CLIENT_INDIAN_IHD)
                {
                    contextId = LN_CONTEXT_ID;     // Password but application context without authentication
                }
            }

            return new ObjectIdentifier(new[] { SecurityContextHelper.JOINT_ISO_CCITT, COUNTRY, COUNTRY_NAME, IDENTIFIED_ORGANISATION, DLMS_UA, APPLICATION_CONTEXT, contextId });
        }

        /// <summary>
        /// Maps the level to the last arc of 2.16.756.5.8.2.x: lowest gives 0; low and
        /// ECDSAWithoutClientChallenge give 1; manufacturer-specific gives 2; both GMAC levels give
        /// 5; both ECDSA high levels give 7; any other level throws. For example,
        /// HighLevelSecurityEcdsaV2 yields 2.16.756.5.8.2.7.
        /// </summary>
        public static ObjectIdentifier GetMechanismName(AuthenticationLevel authenticationLevel)
        {
            var mechanismNameValue = authenticationLevel == AuthenticationLevel.LowestLevelSecurity
                                        ? COSEM_LOWEST_LEVEL_SECURITY_MECHANISM_NAME
                                        : authenticationLevel == AuthenticationLevel.LowLevelSecurity ||
                                              authenticationLevel == AuthenticationLevel.ECDSAWithoutClientChallenge
                                            ? COSEM_LOW_LEVEL_SECURITY_MECHANISM_NAME
                                            : authenticationLevel == AuthenticationLevel.HighLevelSecurityGmac ||
                                                  authenticationLevel == AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge
                                                ? COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_USING_GMAC
                                                : authenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa ||
                                                      authenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2
                                                    ? COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_USING_ECDSA
                                                    : authenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific
                                                        ? COSEM_HIGH_LEVEL_SECURITY_MECHANISM_NAME_MANUFACTURER_SPECIFIC
                                                        : throw new InvalidOperationException($"Can not get MechanismName for AuthenticationLevel {authenticationLevel}");

            return new ObjectIdentifier(new[] { JOINT_ISO_CCITT, COUNTRY, COUNTRY_NAME, IDENTIFIED_ORGANISATION, DLMS_UA, AUTHENTICATION_MECHANISM_NAME, mechanismNameValue });
        }

        /// <summary>
        /// These five levels make CheckAare demand a mechanism name and a server challenge;
        /// ECDSAWithoutClientChallenge and the low levels are not among them.
        /// </summary>
        public static bool IsAuthenticationLevelHigh(AuthenticationLevel authenticationLevel)
        {
            return authenticationLevel == AuthenticationLevel.HighLevelSecurityGmac
                || authenticationLevel == AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge
                || authenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific
                || authenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa
                || authenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2;
        }

        /// <summary>
        /// True for exactly three levels: ECDSAWithoutClientChallenge,
        /// HighLevelSecurityGMACwithoutClientChallenge and HighLevelSecurityEcdsaV2.
        /// </summary>
        public static bool IsUsedDedicatedKey(AuthenticationLevel authenticationLevel)
        {
            return authenticationLevel == AuthenticationLevel.ECDSAWithoutClientChallenge ||
                   authenticationLevel == AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge ||
                   authenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2;
        }

        /// <summary>
        /// Only LowLevelSecurity and ECDSAWithoutClientChallenge are listed; the
        /// manufacturer-specific level still reads Password when computing its expected FCtoS.
        /// </summary>
        public static bool IsPasswordRequired(AuthenticationLevel authenticationLevel)
        {
            return authenticationLevel == AuthenticationLevel.LowLevelSecurity ||
                authenticationLevel == AuthenticationLevel.ECDSAWithoutClientChallenge;
        }

        /// <summary>
        /// Throws ArgumentException at the first failure, in this order: zero
        /// ClientMaxReceivePduSize, then null SenderAcseRequirements, then null client system
        /// title, then null server system title. It returns normally when all pass.
        /// </summary>
        public static void CheckIntegrity(ISecurityContext securityContext)
        {
            if (securityContext.ClientMaxReceivePduSize == 0)
            {
                throw new ArgumentException("ClientMaxReceivePduSize can not be 0");
            }

            if (securityContext.SenderAcseRequirements == null)
            {
                throw new ArgumentException("SenderAcseRequirements must have value");
            }

            if (securityContext.ClientSystemTitle == null)
            {
                throw new ArgumentException("ClientSystemTitle must have value");
            }

            if (securityContext.ServerSystemTitle == null)
            {
                throw new ArgumentException("ServerSystemTitle must have value");
            }
        }

        /// <summary>
        /// True while the counter is below 0xFFFF0000: 0xFFFEFFFF passes and 0xFFFF0000 fails.
        /// </summary>
        public static bool CheckShieldOverflowOfReceivedFrameCounter(uint frameCounter)
        {
            return frameCounter < FRAME_COUNTER_OVERFLOW_SHIELD;
        }

        public static bool CheckMaxLimitOfReceivedFrameCounter(uint frameCounter)
        {
            return frameCounter < FRAME_COUNTER_MAX_LIMIT;
        }

        /// <summary>
        /// Overwrites securityContext.CtoS with a new challenge; CheckAare and VerifyFCtoS both
        /// read that value, so generate it once before them.
        /// </summary>
        public static void GenerateCtoS(ISecurityContext securityContext)
        {
            // The length matters only for the generated password: 16 characters for
            // manufacturer-specific, 8 otherwise. The ECDSA branch ignores it.
            byte length = securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific ?
                    HIGH_ID2_CHALLENGE_LENGTH : MIN_CHALLENGE_LENGTH;
            if(securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa ||
               securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2)
            {
                securityContext.CtoS = PasswordGenerator.GenerateHLS7CtoS();
            }
            else
            {
                // At the 8-character length the four minimums of two each fill every position, so
                // each class appears exactly twice.
                var generateSettings = new GenerateSettings()
                {
                    Length = length,
                    MinLowercaseCount = 2,
                    MinUppercaseCount = 2,
                    MinNumbersCount = 2,
                    MinSpecialCount = 2
                };

                // The challenge is the UTF-8 encoding of the generated string, not raw random
                // bytes.
                securityContext.CtoS = System.Text.Encoding.UTF8.GetBytes(PasswordGenerator.Generate(generateSettings));
            }
        }

        /// <summary>
        /// Returns false with the reason in message at the first failing check, or true with
        /// message left null; the context is only read.
        /// </summary>
        public static bool CheckAare(CosemOpenResponseApdu aare, ISecurityContext securityContext, out string message)
        {
            message = null;

            var mechanismName = SecurityContextHelper.GetMechanismName(securityContext.AuthenticationLevel);
            // A missing mechanism name is tolerated only below high levels, but a name that is
            // present must equal the expected one at every level.
            if (aare.MechanismName.HasValue)
            {
                if (aare.MechanismName.Value.Equals(mechanismName) == false)
                {
                    message = string.Format("Unexpected AARE.MechanismName {0}. Expected {1}", aare.MechanismName.Value, mechanismName);
                    return false;
                }
            }
            else if (IsAuthenticationLevelHigh(securityContext.AuthenticationLevel))
            {
                message = string.Format("AARE.MechanismName not specified. Expected {0}", mechanismName);
                return false;
            }

            if (IsAuthenticationLevelHigh(securityContext.AuthenticationLevel))
            {
                // Null or empty StoC is rejected here first, so the length and equality checks
                // below never read a null value.
                if (aare.RespondingAuthenticationValue == null || aare.RespondingAuthenticationValue.Length == 0)
                {
                    message = "Received empty StoC in application context with High authentication level";
                    return false;
                }
            }

            // A StoC whose length falls outside the bounds set by MIN_CHALLENGE_LENGTH and
            // MAX_CHALLENGE_LENGTH, 8 and 64, is rejected.
            if (IsAuthenticationLevelHigh(securityContext.AuthenticationLevel)
                && aare.RespondingAuthenticationValue.Length.Between(MIN_CHALLENGE_LENGTH, MAX_CHALLENGE_LENGTH, true) == false)
            {
                message = "Received StoC has incorrect length in application context with High authentication level";
                return false;
            }

            // A server challenge equal to the client's own CtoS is refused, so an echoed challenge
            // never passes.
            if (IsAuthenticationLevelHigh(securityContext.AuthenticationLevel)
                && aare.RespondingAuthenticationValue.SequenceEqual(securityContext.CtoS))
            {
                message = string.Format("Received StoC({0}) same as CtoS({1}) in application context with High authentication level",
                                                                    BitConverter.ToString(aare.RespondingAuthenticationValue),
                                                                    BitConverter.ToString(securityContext.CtoS));
                return false;
            }

            // Both ECDSA high levels need the server certificate in RespondingAEQualifier, and it
            // must pass the CA check; VerifyFCtoS later verifies the signature with this
            // certificate.
            if (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa
                || securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2)
            {
                if (aare.RespondingAEQualifier == null)
                {
                    message = string.Format("Received aare does not contain public certificate. RespondingAEQualifier is null");
                    return false;
                }

                if (securityContext.EngineEcDsa.VerifyCertificateByCaCerts(aare.RespondingAEQualifier.ToArray()) == false)
                {
                    message = string.Format("Received meters's Certificate did not pass authentification by root CA certificates");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Expected server reply for the client challenge. For the GMAC levels the control byte
        /// uses AuthenticatedOnly, unicast and the context's suite, keyed with the global unicast
        /// and authentication keys and bound to the received frame counter and server system title.
        /// For manufacturer-specific it is AES over CtoS with the password. Other levels throw.
        /// </summary>
        private static List<byte> CalculateExpectedFCtoSAccordingToGreenBook(uint frameCounter, ISecurityContext securityContext)
        {
            switch (securityContext.AuthenticationLevel)
            {
                case AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge:
                case AuthenticationLevel.HighLevelSecurityGmac:
                    return GMACHelper.CalculateFunctionOfChallenge(SecurityControl.ToResponseByte(SecurityPolicy.AuthenticatedOnly, UseScope.Unicast, securityContext.SecuritySuite),
                                                                    securityContext.KeySet[SecurityKeyInfo.GlobalUnicastKey].Value,
                                                                    frameCounter,
                                                                    securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey].Value,
                                                                    securityContext.CtoS.ToArray(),
                                                                    securityContext.ServerSystemTitle).ToList();
                case AuthenticationLevel.HighLevelSecurityManufacturerSpecific:
                    return AES.CalculateFunctionOfChallenge(securityContext.Password, securityContext.CtoS.ToArray()).ToList();
                default:
                    throw new InvalidOperationException($"Unexpected authentication level {securityContext.AuthenticationLevel} on calculating expected FCtoS");
            }
        }

        /// <summary>
        /// Same as the method above, except that the GMAC control byte takes the context's own
        /// SecurityPolicy instead of AuthenticatedOnly; VerifyFCtoS accepts a match with either.
        /// </summary>
        private static List<byte> CalculateExpectedFCtoSForOldMeters(uint frameCounter, ISecurityContext securityContext)
        {
            switch (securityContext.AuthenticationLevel)
            {
                case AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge:
                case AuthenticationLevel.HighLevelSecurityGmac:
                    return GMACHelper.CalculateFunctionOfChallenge(SecurityControl.ToResponseByte(securityContext.SecurityPolicy, UseScope.Unicast, securityContext.SecuritySuite),
                                                                    securityContext.KeySet[SecurityKeyInfo.GlobalUnicastKey].Value,
                                                                    frameCounter,
                                                                    securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey].Value,
                                                                    securityContext.CtoS.ToArray(),
                                                                    securityContext.ServerSystemTitle).ToList();
                case AuthenticationLevel.HighLevelSecurityManufacturerSpecific:
                    return AES.CalculateFunctionOfChallenge(securityContext.Password, securityContext.CtoS.ToArray()).ToList();
                default:
                    throw new InvalidOperationException($"Unexpected authentication level {securityContext.AuthenticationLevel} on calculating expected FCtoS");
            }
        }

        /// <summary>
        /// Checks the server's answer to the client challenge, carried as an octet string in a
        /// successful ActionResponseNormalApdu. The APDU type, both result codes, the value's
        /// presence and its octet-string type are checked in turn, then level-specific length and
        /// header checks, then the signature or the computed value.
        /// </summary>
        public static bool VerifyFCtoS(CosemApdu associationLnResponse, ISecurityContext securityContext, out string message)
        {
            // Any other APDU type fails at once; a null argument would throw when its Type is read
            // for the message.
            var actionResponseNormalApdu = associationLnResponse as ActionResponseNormalApdu;
            if (actionResponseNormalApdu == null)
            {
                message = string.Format("Verify FCtoS fails: Unexpected AssociationLnResponse Apdu type {0}", associationLnResponse.Type);
                return false;
            }

            if (actionResponseNormalApdu.Response.Result != ActionResult.Success)
            {
                message = string.Format("Verify FCtoS fails: Bad action result {0}", actionResponseNormalApdu.Response.Result);
                return false;
            }

            if (actionResponseNormalApdu.Response.ReturnParameters.HasValue == false)
            {
                message = string.Format("Verify FCtoS fails: Action response do not has value");
                return false;
            }

            if (actionResponseNormalApdu.Response.ReturnParameters.Value.Result != DataAccessResult.Success)
            {
                message = string.Format("Verify FCtoS fails: Bad action response result {0}", actionResponseNormalApdu.Response.ReturnParameters.Value.Result);
                return false;
            }

            if (actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString == null)
            {
                message = string.Format("Verify FCtoS fails: Action response value is not OctetString");
                return false;
            }

            // Stays 0 unless the level is one of the two GMAC levels, where it is read from the
            // reply.
            uint frameCounter = 0;
            if (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityGMACwithoutClientChallenge ||
                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityGmac)
            {
                if (actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString.Count() != FCTOS_LENGTH)
                {
                    message = string.Format("Verify FCtoS fails: Length of received FCtoS not equal to {0}", FCTOS_LENGTH);
                    return false;
                }

                // Byte 0 of the 17-byte reply is the security control byte; bytes 1 to 4 hold the
                // frame counter and the rest the tag.
                SecurityControl securityControl = new SecurityControl(actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString[0]);

                // The control byte passes if it satisfies either AuthenticatedOnly or the
                // context's own policy.
                if (securityControl.CheckSecurityPolicy(SecurityPolicy.AuthenticatedOnly) == false &&
                    securityControl.CheckSecurityPolicy(securityContext.SecurityPolicy) == false)
                {
                    message = string.Format("Verify FCtoS fails: Received SecurityPolicy is wrong");
                    return false;
                }

                // Fails if the broadcast bit is set.
                if (securityControl.CheckUseScope(UseScope.Unicast) == false)                             // HighLevelSecurityGMAC response with unicast  
                {
                    message = string.Format("Verify FCtoS fails: Received UseScope is wrong");
                    return false;
                }

                var fcBytes = new byte[4];
                // The counter is big-endian; reversing it before BitConverter gives the right
                // value on a little-endian host, so 00 00 01 02 yields 258.
                Array.Copy(actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString.ToArray(), 1, fcBytes, 0, 4);
                frameCounter = BitConverter.ToUInt32(fcBytes.Reverse().ToArray(), 0);

                if (securityContext.SecurityPolicy == SecurityPolicy.NoSecurity)
                {
                    if (frameCounter <= securityContext.KeySet[SecurityKeyInfo.GlobalUnicastKey].DecryptFrameCounter)
                    {
                        message = string.Format("Verify FCtoS fails: FrameCounter verification fail");
                        return false;
                    }

                    // Stored before the tag is compared, so the counter moves forward even if the
                    // comparison below then fails.
                    securityContext.KeySet[SecurityKeyInfo.GlobalUnicastKey].DecryptFrameCounter = frameCounter;
                }
            }

            if (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityManufacturerSpecific)
            {
                // Manufacturer-specific replies must be exactly 16 bytes; the ECDSA levels have no
                // length check here.
                if (actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString.Count() != FCTOS_LENGTH_ID2)
                {
                    message = string.Format("Verify FCtoS fails: Length of received FCtoS not equal to {0}", FCTOS_LENGTH_ID2);
                    return false;
                }
            }

            // stoc is the whole octet string, and for the GMAC levels it still contains the
            // control byte and the frame counter.
            var stoc = actionResponseNormalApdu.Response.ReturnParameters.Value.Value.OctetString.ToList();

            // From here on message stays empty, including when the computed value does not match,
            // so a mismatch comes back as false with no reason.
            message = string.Empty;

            // Ecdsa
            if (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsa ||
                securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityEcdsaV2)
            {
                // The signed data is the server system title, the client system title, CtoS, then
                // the StoC stored in ApplicationContext, in that order. The received octet string
                // is the signature, checked against the server certificate from
                // RespondingAEQualifier.
                var dataList = new List<byte>();
                dataList.AddRange(securityContext.ServerSystemTitle);
                dataList.AddRange(securityContext.ClientSystemTitle);
                dataList.AddRange(securityContext.CtoS);
                dataList.AddRange(securityContext.ApplicationContext.RespondingAuthenticationValue);

                var data = dataList.ToArray();
                return securityContext.EngineEcDsa.VerifySignature(data, stoc.ToArray(), securityContext.ApplicationContext.RespondingAEQualifier.ToArray());
            }

            // The AuthenticatedOnly form is tried first, then the form using the context's policy;
            // a match with either passes. For manufacturer-specific both compute the same AES
            // value.
            if (EqualsHelper.CompareByVal(CalculateExpectedFCtoSAccordingToGreenBook(frameCounter, securityContext), stoc))
            {
                return true;
            }

            if (EqualsHelper.CompareByVal(CalculateExpectedFCtoSForOldMeters(frameCounter, securityContext), stoc))
            {
                return true;
            }

            return false;
        }
    }
}
