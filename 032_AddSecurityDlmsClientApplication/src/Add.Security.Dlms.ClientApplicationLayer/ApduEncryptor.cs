/*
 * Applies and removes AES-GCM ciphering on DLMS/COSEM APDUs for the client side of an association.
 * Encrypt sorts requests by type: association and release requests get only their user-information
 * field ciphered, while Get/Set/Action requests are wrapped whole into a glo- or ded- ciphered
 * APDU. Every encrypt path ends in EncryptInternal, which advances the key's encrypt frame
 * counter, fills in an HLS function-of-challenge where needed, runs GCMWrapper and prefixes the
 * security header. Decrypt reverses this through Decode, which checks the header, and
 * DecryptResponseToByteArray, which runs GCM under the context's policy. Both directions change
 * the frame counters held in the shared ISecurityContext key set in place, so calls must follow
 * message order.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SelraNix;

    /// <summary>
    /// Holds no state of its own besides the frame-counter check; all keys, counters and policies
    /// come from the ISecurityContext passed to each call.
    /// </summary>
    public class ApduEncryptor
    {
        /// <summary>
        /// Decides whether a received frame counter is acceptable for a key before the counter is
        /// stored; a null value accepts any counter.
        /// </summary>
        private readonly Func<ISecurityContext, SecurityKeyInfo, uint, bool> _verifyDecryptFrameCounter;

        /// <summary>
        /// Uses DefaultVerifyDecryptFrameCounter, which accepts counters no more than 10 above the
        /// last one received.
        /// </summary>
        public ApduEncryptor()
        {
            this._verifyDecryptFrameCounter = this.DefaultVerifyDecryptFrameCounter;
        }

        /// <summary>
        /// Passing null switches the received-counter check off completely, because
        /// VerifyDecryptFrameCounter then returns true.
        /// </summary>
        public ApduEncryptor(Func<ISecurityContext, SecurityKeyInfo, uint, bool> verifyDecryptFrameCounter)
        {
            this._verifyDecryptFrameCounter = verifyDecryptFrameCounter;
        }

        /// <summary>
        /// Returns either the same APDU object, changed in place, or a new ciphered APDU for
        /// service requests; APDU types not listed below pass through untouched.
        /// </summary>
        public CosemApdu Encrypt(CosemApdu apdu, ISecurityContext securityContext, bool isBroadcast)
        {
            switch (apdu.Type)
            {
                case ApduType.AARQ:
                    return this.EncryptCosemOpenRequestApdu(apdu as CosemOpenRequestApdu, securityContext);
                case ApduType.RLRQ:
                    return this.EncryptCosemReleaseRequestApdu(apdu as CosemReleaseRequestApdu, securityContext);
                case ApduType.GetRequest:
                case ApduType.SetRequest:
                case ApduType.ActionRequest:
                    return this.EncryptCosemApduLn(apdu, securityContext, isBroadcast);
                // Responses, already-ciphered APDUs and every other type are returned unchanged
                // and consume no frame counter.
                default:
                    return apdu;
            }
        }

        /// <summary>
        /// Only EncryptionException is turned into an ExceptionResponseApdu and reported to
        /// onInternalException; argument and other exceptions still propagate to the caller.
        /// </summary>
        public CosemApdu Decrypt(CosemApdu apdu, ISecurityContext securityContext, Action<Exception> onInternalException = null)
        {
            try
            {
                var aare = apdu as CosemOpenResponseApdu;
                if (aare != null)
                    return this.DecryptCosemOpenResponseApdu(aare, securityContext, onInternalException);

                var rlre = apdu as CosemReleaseResponseApdu;
                if (rlre != null)
                    return this.DecryptCosemReleaseResponseApdu(rlre, securityContext, onInternalException);

                // Plain APDUs that are neither AARE nor RLRE are returned as they are, without
                // checking them against the security policy.
                if (apdu.IsCiphered())
                {
                    // The ded- or glo- form of the received APDU selects the key, so the server's
                    // choice decides whether the dedicated or the global unicast key is used.
                    var key = apdu.IsDedCiphered()
                                  ? SecurityKeyInfo.DedicatedUnicastKey
                                  : SecurityKeyInfo.GlobalUnicastKey;
                    return ByteArrayToCosemApdu(this.DecryptResponseToByteArray(apdu, key, securityContext));
                }

                return apdu;
            }
            catch (EncryptionException ex)
            {
                if (onInternalException != null)
                    onInternalException(ex);

                // The caller receives a ciphering-error response in place of the APDU, so a failed
                // decryption looks like a server-side error rather than a thrown exception.
                return new ExceptionResponseApdu(ExceptionResponseApdu.StateError.ServiceNotAllowed, ExceptionResponseApdu.ServiceError.Ciphering);
            }
        }

        /// <summary>
        /// Ciphers the embedded initiate request and stores its encoding in UserInformation, so the
        /// AARQ goes out with only that field protected.
        /// </summary>
        private CosemApdu EncryptCosemOpenRequestApdu(CosemOpenRequestApdu aarq, ISecurityContext securityContext)
        {
            var isHighAuth5 = securityContext.AuthenticationLevel == AuthenticationLevel.High5
                              || securityContext.AuthenticationLevel == AuthenticationLevel.High6
                              || securityContext.AuthenticationLevel == AuthenticationLevel.High7
                              || securityContext.AuthenticationLevel == AuthenticationLevel.HighEcdsa;
            var hasKeyGuAndKeyGa = securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalUnicastKey) &&
                                   securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalAuthenticationKey);

            // Ciphering requires an initiate request and an application context name whose last
            // value is 3, plus either a dedicated key in the request or one of the listed high
            // authentication levels with both global keys present.
            if (aarq.InitiateRequestApdu != null &&
                (aarq.ApplicationContextName.LastValue == 3
                 && (aarq.InitiateRequestApdu.DedicatedKey != null || (isHighAuth5 && hasKeyGuAndKeyGa))))
            {
                // The initiate request always uses the global unicast key, even when it carries a
                // dedicated key.
                var ciphredApdu = this.EncryptInternal(aarq.InitiateRequestApdu, SecurityKeyInfo.GlobalUnicastKey, securityContext);
                aarq.UserInformation = ciphredApdu.Encode().ToList();
            }

            return aarq;
        }

        /// <summary>
        /// Ciphers the initiate request already encoded in the RLRQ's UserInformation; without both
        /// global keys, a matching authentication level and existing user information, the RLRQ is
        /// returned unchanged.
        /// </summary>
        private CosemApdu EncryptCosemReleaseRequestApdu(CosemReleaseRequestApdu rlrq, ISecurityContext securityContext)
        {
            var isHighAuth5 = securityContext.AuthenticationLevel == AuthenticationLevel.High5
                              || securityContext.AuthenticationLevel == AuthenticationLevel.High6
                              || securityContext.AuthenticationLevel == AuthenticationLevel.High7
                              || securityContext.AuthenticationLevel == AuthenticationLevel.HighEcdsa;

            if (securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalUnicastKey)
                && securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalAuthenticationKey)
                && (isHighAuth5 || securityContext.AuthenticationLevel == AuthenticationLevel.HighGmac)
                && rlrq.UserInformation != null)
            {
                // The stored bytes are decoded back into an APDU so that EncryptInternal can apply
                // its counter and policy rules before they are encoded again.
                var apdu = CosemApdu.Decode(rlrq.UserInformation.ToArray());
                var ciphredApdu = this.EncryptInternal(apdu, SecurityKeyInfo.GlobalUnicastKey, securityContext);
                rlrq.UserInformation = ciphredApdu.Encode().ToList();
            }

            return rlrq;
        }

        private CosemApdu EncryptCosemApduLn(CosemApdu apdu, ISecurityContext securityContext, bool isBroadcast)
        {
            var key = SecurityKeyInfo.GlobalUnicastKey;
            // The dedicated key is used for High6 and HighEcdsa, except on the HLS authentication
            // action itself, and always for the GMAC-ciphering level.
            if (((securityContext.AuthenticationLevel == AuthenticationLevel.High6 ||
                  securityContext.AuthenticationLevel == AuthenticationLevel.HighEcdsa) && !CosemHelper.IsHlsAuthenticationActionRequest(apdu)) ||
                (securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationGMacCiphering))
            {
                key = SecurityKeyInfo.DedicatedUnicastKey;
            }

            // Broadcast wins over every other choice, so broadcast requests are never sent under a
            // dedicated key.
            if (isBroadcast)
            {
                key = SecurityKeyInfo.GlobalBroadcastKey;
            }

            return this.EncryptInternal(apdu, key, securityContext);
        }

        /// <summary>
        /// Steps run in a fixed order: check inputs, advance the frame counter, rewrite any HLS
        /// challenge, then cipher and encode, so the challenge and the security header both see the
        /// new counter.
        /// </summary>
        private CosemApdu EncryptInternal(CosemApdu apdu, SecurityKeyInfo keyInfo, ISecurityContext securityContext)
        {
            if (apdu == null)
            {
                throw new ArgumentNullException("apdu");
            }

            // An APDU that is already ciphered is returned without advancing any frame counter.
            if (apdu.IsCiphered())
            {
                return apdu;
            }

            if (securityContext == null)
            {
                throw new ArgumentNullException("securityContext");
            }

            SecurityContextHelper.CheckIntegrity(securityContext);

            bool isHlsRequest = CosemHelper.IsHlsAuthenticationActionRequest(apdu);

            // Since && binds tighter than ||, this reads as (High5 or High6 level with an HLS
            // request), or any non-None policy, or a user-information case.
            if (this.IsAuthenticationLevelHigh5(securityContext) && isHlsRequest || securityContext.SecurityPolicy != SecurityPolicy.None || this.MustEncryptUserInformation(apdu, securityContext))
            {
                this.IncrementEncryptFrameCounter(keyInfo, securityContext);
            }

            // CalculateHlsFStoC works on the counter just advanced; for High5/High6 it may advance
            // it once more when the policy flag value is absent.
            if (isHlsRequest)
            {
                this.CalculateHlsFStoC(apdu, keyInfo, securityContext);
            }

            // With no security policy, only the user-information cases from
            // MustEncryptUserInformation get ciphered; everything else leaves here in plain form.
            if (securityContext.SecurityPolicy == SecurityPolicy.None && !this.MustEncryptUserInformation(apdu, securityContext))
            {
                return apdu;
            }

            byte[] buffer = apdu.Encode();

            try
            {
                IEnumerable<byte> tag;
                // Policy None reaches this branch only through MustEncryptUserInformation, so
                // those APDUs are always both authenticated and encrypted.
                if (securityContext.SecurityPolicy == SecurityPolicy.None || (securityContext.SecurityPolicy & (SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedRequest)) != 0 && (securityContext.SecurityPolicy & (SecurityPolicy.Encrypted | SecurityPolicy.EncryptedRequest)) != 0)
                {
                    var keyEntry = securityContext.KeySet[keyInfo];
                    var keyEntryAuthenticationKey = securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey];

                    // The additional authenticated data is the security control byte followed by
                    // the global authentication key, and the IV is built from the client system
                    // title and the key's current encrypt frame counter.
                    byte secControlByte = SecurityControl.ToRequestByte(
                        SecurityPolicy.Authenticated | SecurityPolicy.Encrypted,
                        keyInfo.UseScope,
                        securityContext.SecuritySuite);
                    List<byte> aad = new List<byte>() {secControlByte};
                    aad.AddRange(keyEntryAuthenticationKey.Value);
                    IEnumerable<byte> cypherText = GCMWrapper.Encrypt(
                        buffer,
                        keyEntry.Value,
                        aad,
                        InitializationVector.ToArray(securityContext.ClientSystemTitle, keyEntry.EncryptFrameCounter),
                        out tag);
                    return this.Encode(
                        apdu.Type,
                        SecurityPolicy.Authenticated | SecurityPolicy.Encrypted,
                        keyInfo,
                        securityContext,
                        cypherText,
                        tag);
                }
                // In authentication-only mode the whole plain APDU is appended to the additional
                // data and the GCM plaintext is empty, so only the tag is produced and the APDU
                // travels in clear.
                if ((securityContext.SecurityPolicy & (SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedRequest)) != 0)
                {
                    var keyEntry = securityContext.KeySet[keyInfo];
                    var keyEntryAuthenticationKey = securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey];

                    byte secControlByte = SecurityControl.ToRequestByte(
                        SecurityPolicy.Authenticated,
                        keyInfo.UseScope,
                        securityContext.SecuritySuite);
                    List<byte> aad = new List<byte>() {secControlByte};
                    aad.AddRange(keyEntryAuthenticationKey.Value);
                    aad.AddRange(buffer);
                    GCMWrapper.Encrypt(
                        new byte[0],
                        keyEntry.Value,
                        aad,
                        InitializationVector.ToArray(securityContext.ClientSystemTitle, keyEntry.EncryptFrameCounter),
                        out tag);
                    return this.Encode(
                        apdu.Type,
                        SecurityPolicy.Authenticated,
                        keyInfo,
                        securityContext,
                        buffer,
                        tag);
                }
                // With no additional data, GCMWrapper sets the tag size to 0, so no tag is
                // appended to the encrypted APDU.
                if ((securityContext.SecurityPolicy & (SecurityPolicy.Encrypted | SecurityPolicy.EncryptedRequest)) != 0)
                {
                    var keyEntry = securityContext.KeySet[keyInfo];
                    IEnumerable<byte> cypherText = GCMWrapper.Encrypt(
                        buffer,
                        keyEntry.Value,
                        null,
                        InitializationVector.ToArray(securityContext.ClientSystemTitle, keyEntry.EncryptFrameCounter),
                        out tag);

                    return this.Encode(
                        apdu.Type,
                        SecurityPolicy.Encrypted,
                        keyInfo,
                        securityContext,
                        cypherText,
                        null);
                }
                // Reached when the policy has none of the authenticated or encrypted request bits
                // set and is not None.
                throw new InvalidOperationException(string.Format("Unknown SecurityPolicy {0}", securityContext.SecurityPolicy));
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // Only cryptographic failures are wrapped; the frame counter already advanced
                // above is not rolled back.
                throw new EncryptionException(ExceptionType.EncryptError, "Can not encrypt apdu {0}", ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the user information starts with the GlobalInitiateResponse tag; the
        /// decrypted bytes replace the field in the same AARE object, which is then returned.
        /// </summary>
        private CosemApdu DecryptCosemOpenResponseApdu(CosemOpenResponseApdu aare, ISecurityContext securityContext, Action<Exception> onInternalException = null)
        {
            if (aare.UserInformation != null && aare.UserInformation.FirstOrDefault() == (byte)ApduType.GlobalInitiateResponse)
            {
                var apdu = (GloInitiateResponseApdu)CosemApdu.Decode(aare.UserInformation.ToArray());
                IEnumerable<byte> decodedApdu;
                try
                {
                    decodedApdu = this.DecryptResponseToByteArray(apdu, SecurityKeyInfo.GlobalUnicastKey, securityContext);
                }
                catch (EncryptionException ex)
                {
                    if (onInternalException != null)
                        onInternalException(ex);

                    // On failure the user information holds an encoded ciphering-error response,
                    // so the AARE itself is still returned and the caller finds the error inside
                    // it.
                    decodedApdu =
                        new ExceptionResponseApdu(ExceptionResponseApdu.StateError.ServiceNotAllowed,
                                                  ExceptionResponseApdu.ServiceError.Ciphering).Encode();
                }

                aare.UserInformation = decodedApdu.ToList();
            }

            return aare;
        }

        /// <summary>
        /// Handles the RLRE user information the same way as the AARE: decrypt under the global
        /// unicast key, or store an encoded ciphering-error response on failure.
        /// </summary>
        private CosemApdu DecryptCosemReleaseResponseApdu(CosemReleaseResponseApdu rlre, ISecurityContext securityContext, Action<Exception> onInternalException = null)
        {
            if (rlre.UserInformation != null && rlre.UserInformation.FirstOrDefault() == (byte)ApduType.GlobalInitiateResponse)
            {
                var apdu = (GloInitiateResponseApdu)CosemApdu.Decode(rlre.UserInformation.ToArray());
                IEnumerable<byte> decodedApdu;
                try
                {
                    decodedApdu = this.DecryptResponseToByteArray(apdu, SecurityKeyInfo.GlobalUnicastKey, securityContext);
                }
                catch (EncryptionException ex)
                {
                    if (onInternalException != null)
                        onInternalException(ex);
                    decodedApdu =
                        new ExceptionResponseApdu(ExceptionResponseApdu.StateError.ServiceNotAllowed,
                                                  ExceptionResponseApdu.ServiceError.Ciphering).Encode();
                }

                rlre.UserInformation = decodedApdu.ToList();
            }

            return rlre;
        }

        /// <summary>
        /// Returns plain bytes for a response; an unciphered APDU is accepted only when the policy
        /// asks for neither response authentication nor response encryption.
        /// </summary>
        private IEnumerable<byte> DecryptResponseToByteArray(CosemApdu apdu, SecurityKeyInfo keyInfo, ISecurityContext securityContext)
        {
            if (apdu == null)
            {
                throw new ArgumentNullException("apdu");
            }

            if (securityContext == null)
            {
                throw new ArgumentNullException("securityContext");
            }

            // Any authenticated or encrypted bit, whether general or response-only, makes a plain
            // APDU an error.
            if (!apdu.IsCiphered())
            {
                if ((securityContext.SecurityPolicy & (SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedResponse)) != 0
                       || (securityContext.SecurityPolicy & (SecurityPolicy.Encrypted | SecurityPolicy.EncryptedResponse)) != 0)
                {
                    throw new EncryptionException(ExceptionType.UncipheredApduInCipheredContext, "Incompatible {0} and {1}", apdu.Type, securityContext.SecurityPolicy);
                }

                return CosemApduToByteArray(apdu);
            }

            CheckKeyExists(keyInfo, securityContext);

            // Decode stores the received frame counter before GCM verifies the tag, so the old
            // value is kept for a rollback if verification fails.
            var previousDecryptFrameCounter = securityContext.KeySet[keyInfo].DecryptFrameCounter;
            IEnumerable<byte> tag;
            var payload = this.Decode(keyInfo, apdu, securityContext, out tag);

            try
            {
                var keyEntry = securityContext.KeySet[keyInfo];

                // Policy None falls into the combined branch, matching the encrypt side, which
                // ciphers user information under None with both authentication and encryption.
                if (securityContext.SecurityPolicy == SecurityPolicy.None || ((securityContext.SecurityPolicy & (SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedResponse)) != 0 && (securityContext.SecurityPolicy & (SecurityPolicy.Encrypted | SecurityPolicy.EncryptedResponse)) != 0))
                {
                    CheckKeyExists(SecurityKeyInfo.GlobalAuthenticationKey, securityContext);

                    var keyEntryAuthenticationKey = securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey];

                    byte secControlByte = SecurityControl.ToResponseByte(
                        SecurityPolicy.Authenticated | SecurityPolicy.Encrypted,
                        keyInfo.UseScope,
                        securityContext.SecuritySuite);
                    List<byte> aad = new List<byte>() {secControlByte};
                    aad.AddRange(keyEntryAuthenticationKey.Value);
                    // The IV uses the server system title and the counter that Decode just stored
                    // from the header.
                    return GCMWrapper.Decrypt(
                        payload, keyEntry.Value, aad, InitializationVector.ToArray(securityContext.ServerSystemTitle,
                        keyEntry.DecryptFrameCounter), tag);
                }
                // Authentication only: the received payload is part of the additional data, and
                // GCM decrypts an empty text just to check the tag, so the payload is returned
                // unchanged once the tag matches.
                if ((securityContext.SecurityPolicy & (SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedResponse)) != 0)
                {
                    CheckKeyExists(SecurityKeyInfo.GlobalAuthenticationKey, securityContext);

                    var keyEntryAuthenticationKey = securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey];

                    byte secControlByte = SecurityControl.ToResponseByte(
                        SecurityPolicy.Authenticated,
                        keyInfo.UseScope,
                        securityContext.SecuritySuite);
                    List<byte> aad = new List<byte>() {secControlByte};
                    aad.AddRange(keyEntryAuthenticationKey.Value);
                    aad.AddRange(payload);
                    GCMWrapper.Decrypt(new byte[0], keyEntry.Value, aad, InitializationVector.ToArray(securityContext.ServerSystemTitle, keyEntry.DecryptFrameCounter), tag);
                    return payload;
                }
                if ((securityContext.SecurityPolicy & (SecurityPolicy.Encrypted | SecurityPolicy.EncryptedResponse)) != 0)
                {
                    return GCMWrapper.Decrypt(payload, keyEntry.Value, null, InitializationVector.ToArray(securityContext.ServerSystemTitle, keyEntry.DecryptFrameCounter), tag);
                }
                throw new InvalidOperationException(string.Format("Unknown SecurityPolicy {0}", securityContext.SecurityPolicy));
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // Restoring the counter means a forged or damaged response does not move the
                // replay window forward.
                securityContext.KeySet[keyInfo].DecryptFrameCounter = previousDecryptFrameCounter;
                throw new EncryptionException(ExceptionType.DecryptError, "Can not decrypt apdu {0}", ex.Message);
            }
        }

        /// <summary>
        /// A ciphered response under a key the context lacks is reported as a ciphered APDU in an
        /// unciphered context.
        /// </summary>
        private void CheckKeyExists(SecurityKeyInfo keyInfo, ISecurityContext securityContext)
        {
            if (!securityContext.KeySet.ContainsKey(keyInfo))
            {
                throw new EncryptionException(ExceptionType.CipheredApduInUncipheredContext, "Ciphered apdu received, but key {0} is unavailable", keyInfo);
            }
        }

        /// <summary>
        /// Splits the ciphered content into a 5-byte security header, payload and optional tag, and
        /// checks the header against the context; it also updates the stored decrypt frame counter
        /// as a side effect.
        /// </summary>
        private IEnumerable<byte> Decode(SecurityKeyInfo keyInfo, CosemApdu apdu, ISecurityContext securityContext, out IEnumerable<byte> tag)
        {
            if (apdu == null)
            {
                throw new ArgumentNullException("apdu");
            }

            tag = null;
            // General-ciphering APDUs keep their bytes in CipheredContent; glo- and ded- APDUs
            // keep them in CipheredService.
            var cipheredApdu = apdu.IsGeneral() ? ((GeneralCipheringApdu)apdu).CipheredContent : ((CosemApduCiphered)apdu).CipheredService;
            var length = cipheredApdu.Count;
            // At least one byte must follow the 5-byte header.
            if (length <= 5)
            {
                throw new EncryptionException(ExceptionType.WrongApdu, "Incorrect lenght of apdu: {0}. Should be > {1}", length, 5);
            }

            var securityHeader = new SecurityHeader(cipheredApdu.GetRange(0, 5));

            // The counter is checked against the value stored before this call, so this check must
            // run before the assignment that follows.
            if (!this.VerifyDecryptFrameCounter(securityContext, keyInfo, securityHeader.FrameCounter))
            {
                throw new EncryptionException(ExceptionType.WrongFrameCounter, "FrameCounter verification fail");
            }

            // The counter is stored before the policy and use-scope checks, so a header that fails
            // them after this point has already moved the stored counter.
            securityContext.KeySet[keyInfo].DecryptFrameCounter = securityHeader.FrameCounter;

            var securityControl = new SecurityControl(securityHeader.SecurityControl);

            if (!securityControl.CheckSecurityPolicy(securityContext.SecurityPolicy))
            {
                throw new EncryptionException(ExceptionType.WrongSecurityPolicy, "Received security control byte is wrong. Received {0}, SecurityPolicy {1}", securityControl, securityContext.SecurityPolicy);
            }

            if (!securityControl.CheckUseScope(keyInfo.UseScope))
            {
                throw new EncryptionException(ExceptionType.WrongUseScope, "Received UseScope is wrong");
            }

            // With a tag, the last 12 bytes are the tag: for 30 bytes of content, restLen is 30 -
            // 5 - 12 = 13, the payload is bytes 5 to 17 and the tag is bytes 18 to 29; 17 bytes or
            // fewer leave no payload and are rejected.
            if (securityControl.HasAuthentication)
            {
                var restLen = length - 5 - GCMWrapper.AUTHENTICATION_TAG_LENGTH;
                if (restLen <= 0)
                {
                    throw new EncryptionException(ExceptionType.WrongApdu, "Incorrect lenght of apdu: {0}. Should be > {1}", length, 17);
                }

                var payload = cipheredApdu.GetRange(5, restLen);
                tag = cipheredApdu.GetRange(5 + restLen, GCMWrapper.AUTHENTICATION_TAG_LENGTH);
                return payload;
            }
            else
            {
                var restLen = length - 5;
                var payload = cipheredApdu.GetRange(5, restLen);
                return payload;
            }
        }

        /// <summary>
        /// Builds the ciphered APDU as security header, then payload, then tag if one is given, and
        /// chooses the glo- or ded- form from the key type.
        /// </summary>
        private CosemApdu Encode(
            ApduType apduType,
            SecurityPolicy securityPolicy,
            SecurityKeyInfo keyInfo,
            ISecurityContext securityContext,
            IEnumerable<byte> apdu,
            IEnumerable<byte> tag)
        {
            if (apdu == null)
            {
                throw new ArgumentNullException("apdu");
            }

            List<byte> cipheredApdu = new List<byte>();
            // The header carries the key's current encrypt frame counter, which must match the
            // counter used for the IV, so no increment may happen between ciphering and this call.
            cipheredApdu.AddRange(
                SecurityHeader.ToArray(
                    SecurityControl.ToRequestByte(securityPolicy, keyInfo.UseScope, securityContext.SecuritySuite),
                    securityContext.KeySet[keyInfo].EncryptFrameCounter));
            cipheredApdu.AddRange(apdu);
            if (tag != null)
            {
                cipheredApdu.AddRange(tag);
            }

            // Key types other than Global and Dedicated, such as any used for broadcast, can only
            // be encoded if they report one of these two types.
            switch (keyInfo.SecurityKeyType)
            {
                case SecurityKeyType.Global:
                    return CosemApduCiphered.MakeGloApdu(apduType, cipheredApdu);
                case SecurityKeyType.Dedicated:
                    return CosemApduCiphered.MakeDedApdu(apduType, cipheredApdu);
                default:
                    throw new InvalidOperationException(string.Format("Can not make cyphered apdu for apduType = {0} and SecurityKeyType = {1}", apduType, keyInfo.SecurityKeyType));
            }
        }

        /// <summary>
        /// Covers only High5 and High6, unlike the local isHighAuth5 flags above, which also
        /// include High7 and HighEcdsa.
        /// </summary>
        private bool IsAuthenticationLevelHigh5(ISecurityContext securityContext)
        {
            return securityContext.AuthenticationLevel == AuthenticationLevel.High5 ||
                   securityContext.AuthenticationLevel == AuthenticationLevel.High6;
        }

        /// <summary>
        /// True only for initiate or release request APDUs at level High5 or High6 when both the
        /// global unicast and global authentication keys are present.
        /// </summary>
        private bool MustEncryptUserInformation(CosemApdu apdu, ISecurityContext securityContext)
        {
            if ((apdu is CosemInitiateRequestApdu || apdu is CosemReleaseRequestApdu) && (this.IsAuthenticationLevelHigh5(securityContext) && securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalUnicastKey)))
            {
                return securityContext.KeySet.ContainsKey(SecurityKeyInfo.GlobalAuthenticationKey);
            }

            return false;
        }

        /// <summary>
        /// Replaces the HLS action's invocation parameter with the client's response to the server
        /// challenge; the APDU must be an ActionRequestNormalApdu or the cast fails.
        /// </summary>
        private void CalculateHlsFStoC(CosemApdu apdu, SecurityKeyInfo keyInfo, ISecurityContext securityContext)
        {
            var certRequest = ((ActionRequestNormalApdu)apdu).InvocationParameter;
            // The parameter counts as the security-policy flag only when it is a
            // double-long-unsigned equal to 0xABADBABE; that choice changes the control byte and
            // the extra counter step below.
            bool isSecurityPolicySet = certRequest.CosemTag == Data.Tag.DoubleLongUnsigned && certRequest.DoubleLongUnsigned == 0xABADBABE;
            switch (securityContext.AuthenticationLevel)
            {
                case AuthenticationLevel.High5:
                case AuthenticationLevel.High6:
                    // The control byte uses the context's own policy when the flag value is
                    // present, and plain Authenticated otherwise.
                    byte securityControlByte = SecurityControl.ToRequestByte(isSecurityPolicySet ? securityContext.SecurityPolicy : SecurityPolicy.Authenticated, UseScope.Unicast, securityContext.SecuritySuite);
                    ((ActionRequestNormalApdu)apdu).InvocationParameter = new Data(Data.Tag.OctetString, GMACHelper.CalculateFunctionOfChallenge(
                        securityControlByte,
                        securityContext.KeySet[keyInfo].Value,
                        securityContext.KeySet[keyInfo].EncryptFrameCounter,
                        securityContext.KeySet[SecurityKeyInfo.GlobalAuthenticationKey].Value,
                        securityContext.ApplicationContext.RespondingAuthenticationValue,
                        securityContext.ClientSystemTitle));
                    // When the flag value is absent the counter moves on once more, so the request
                    // is ciphered with a counter one above the one used in the challenge response.
                    if (!isSecurityPolicySet)
                    {
                        this.IncrementEncryptFrameCounter(keyInfo, securityContext);
                    }
                    break;
                // High4 computes the response from the password and the server challenge, without
                // keys or frame counters.
                case AuthenticationLevel.High4:
                    ((ActionRequestNormalApdu)apdu).InvocationParameter = new Data(Data.Tag.OctetString, AES.CalculateFunctionOfChallenge(securityContext.Password, securityContext.ApplicationContext.RespondingAuthenticationValue));
                    break;
                case AuthenticationLevel.High7:
                case AuthenticationLevel.HighEcdsa:
                    // The signed message is client system title, server system title, server
                    // challenge and client challenge, in that order, signed with the client's
                    // digital-signature key pair.
                    var asymmKeyPair = securityContext.EngineEcDsa.GetAsymmKeyPair(CertificateEntity.Client, CertificateType.Digital);
                    var toSign = new List<byte>();
                    toSign.AddRange(securityContext.ClientSystemTitle);
                    toSign.AddRange(securityContext.ServerSystemTitle);
                    toSign.AddRange(securityContext.ApplicationContext.RespondingAuthenticationValue);
                    toSign.AddRange(securityContext.CtoS);
                    var iv = toSign.ToArray();
                    ((ActionRequestNormalApdu)apdu).InvocationParameter = new Data(
                        Data.Tag.OctetString,
                        asymmKeyPair.SignMessage(iv, false));
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unexpected authentication level {0} on FStoC calculation", securityContext.AuthenticationLevel));
            }
        }

        /// <summary>
        /// checked arithmetic makes a counter at uint.MaxValue throw rather than wrap back to 0;
        /// the stored value then stays at its maximum.
        /// </summary>
        private void IncrementEncryptFrameCounter(SecurityKeyInfo keyInfo, ISecurityContext securityContext)
        {
            try
            {
                securityContext.KeySet[keyInfo].EncryptFrameCounter = checked(securityContext.KeySet[keyInfo].EncryptFrameCounter + 1U);
            }
            catch (OverflowException)
            {
                throw new EncryptionException(ExceptionType.FrameCounterOverflow, "Encrypt FrameCounter max value is reached");
            }
        }

        private bool VerifyDecryptFrameCounter(ISecurityContext securityContext, SecurityKeyInfo keyInfo, uint frameCounter)
        {
            if (this._verifyDecryptFrameCounter == null)
                return true;

            return this._verifyDecryptFrameCounter(securityContext, keyInfo, frameCounter);
        }

        /// <summary>
        /// A stored counter of 0 is treated as no frame received yet, and the helper decides alone;
        /// otherwise the new counter must be 1 to 10 above the stored one, so with 100 stored, 101
        /// to 110 pass and 100 or 111 fail.
        /// </summary>
        private bool DefaultVerifyDecryptFrameCounter(ISecurityContext securityContext, SecurityKeyInfo keyInfo, uint frameCounter)
        {
            if (securityContext.KeySet[keyInfo].DecryptFrameCounter == 0)
            {
                return SecurityContextHelper.CheckShieldOverflowOfReceivedFrameCounter(frameCounter);
            }

            return frameCounter > securityContext.KeySet[keyInfo].DecryptFrameCounter && frameCounter <= securityContext.KeySet[keyInfo].DecryptFrameCounter + 10;
        }

        /// <summary>
        /// Decoding errors become EncryptionException so that Decrypt turns them into a
        /// ciphering-error response as well.
        /// </summary>
        private static CosemApdu ByteArrayToCosemApdu(IEnumerable<byte> byteArray)
        {
            try
            {
                return CosemApdu.Decode(byteArray.ToArray());
            }
            catch (CosemException ex)
            {
                throw new EncryptionException(ExceptionType.CosemError, "Can not decode apdu {0}", ex.Message);
            }
        }

        /// <summary>
        /// Encoding errors also become EncryptionException, which Decrypt turns into a
        /// ciphering-error response.
        /// </summary>
        private static IEnumerable<byte> CosemApduToByteArray(CosemApdu apdu)
        {
            try
            {
                return apdu.Encode();
            }
            catch (CosemException ex)
            {
                throw new EncryptionException(ExceptionType.CosemError, "Can not encode apdu {0}", ex.Message);
            }
        }
    }
}
