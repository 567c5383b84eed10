/*
 * Builds the client-side DLMS/COSEM request APDUs: association open (AARQ), xDLMS initiate
 * request, release (RLRQ), and the action that invokes reply_to_HLS_authentication. It also
 * recognises that action in an incoming APDU. AARQ and the initiate request read from an
 * ISecurityContext: the authentication level picks the calling authentication value, ECDSA levels
 * add the client certificate, and the security policy decides whether a dedicated key is sent. The
 * user information given to AARQ and RLRQ is encoded at once, so it must be complete before these
 * calls.
 */
using System;
using System.Collections.Generic;
using SelraNix;
using Add.Utilities;
using System.Linq;
using System.Text;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	public class CosemHelper
	{
		public const uint CTOS_ERROR_CODE = 0xABADBABE;
		/// <summary>Создание данных A-ASSOCIATION.request</summary>
		///<param name="securityContext"></param>
		///<inheritdoc cref="ISecurityContext"/>
		public static CosemOpenRequestApdu CreateAARQ(ISecurityContext securityContext, CosemApdu userInformation)
		{
			return CreateAARQ(securityContext, userInformation, ApplicationContextNameMode.Auto);
		}
		///<inheritdoc cref="CreateAARQ(ISecurityContext, CosemApdu)"/>
		///<param name="applicationContextNameMode"></param>
		///<inheritdoc cref="ApplicationContextNameMode"/>
		public static CosemOpenRequestApdu CreateAARQ(ISecurityContext securityContext, CosemApdu userInformation, ApplicationContextNameMode applicationContextNameMode)
		{
			// The application context name and the mechanism name come from SecurityContextHelper,
			// the latter from the authentication level alone.
			CosemOpenRequestApdu result = new CosemOpenRequestApdu(SecurityContextHelper.GetApplicationContextName(securityContext, applicationContextNameMode))
			{
				UserInformation = userInformation.Encode().ToList(),
				SenderAcseRequirements = securityContext.SenderAcseRequirements.ToList(),
				MechanismName = SecurityContextHelper.GetMechanismName(securityContext.AuthenticationLevel)
			};
			// Low-level security sends the password as UTF-8 bytes and each listed HLS level sends
			// the client challenge CtoS; any other level leaves the calling authentication value
			// unset.
			switch (securityContext.AuthenticationLevel)
			{
				case AuthenticationLevel.LowLevelSecurityESA:
				case AuthenticationLevel.LowLevelSecurity:
					result.CallingAuthenticationValue = Encoding.UTF8.GetBytes(securityContext.Password);
					break;

				case AuthenticationLevel.HLS_MD5:
				case AuthenticationLevel.HLS_GMAC:
				case AuthenticationLevel.HLS_SHA1:
				case AuthenticationLevel.HLS_ECDSA:
				case AuthenticationLevel.HLS_ECDSA_ESA:
					result.CallingAuthenticationValue = securityContext.CtoS.ToArray();
					break;
			}
			// For ECDSA the client's digital-signature certificate goes into the calling AE
			// qualifier; a missing engine or key pair throws EncryptionException instead of
			// producing an AARQ without a certificate.
			if (securityContext.AuthenticationLevel == AuthenticationLevel.HLS_ECDSA || securityContext.AuthenticationLevel == AuthenticationLevel.HLS_ECDSA_ESA) //ECDSA
			{
				if (securityContext.EngineEcDsa == null)
					throw new EncryptionException(ExceptionType.EncryptError, "EngineEcDsa is null");
				var keyPair = securityContext.EngineEcDsa.GetAsymmKeyPair(CertificateEntity.Client, CertificateType.DigitalSignature);
				if (keyPair == null)
					throw new EncryptionException(ExceptionType.EncryptError, "IAsymmetricKeysPair is null: CertificateEntity.Client, CertificateType.DigitalSignature");
				result.CallingAEQualifier = new List<byte>(keyPair.PubKeyCertificate);
			}

			// A system title that is already a List<byte> is used as is; any other sequence is
			// copied into a new list.
			if (securityContext.ClientSystemTitle != null)
				result.CallingAPTitle = securityContext.ClientSystemTitle is List<byte> ? (List<byte>)securityContext.ClientSystemTitle : securityContext.ClientSystemTitle.ToList();

			return result;
		}

		/// <summary>Создание данных xDLMS-Initiate.request</summary>
		///<param name="securityContext"></param>
		///<inheritdoc cref="ISecurityContext"/>
		public static CosemInitiateRequestApdu CreateInitiateRequest(ISecurityContext securityContext)
		{
			CosemInitiateRequestApdu result = new CosemInitiateRequestApdu
			{
				ResponseAllowed = true,
				ClientMaxReceivePduSize = securityContext.ClientMaxReceivePduSize,
				ProposedConformance = securityContext.ProposedConformance,
			};

			// The dedicated key is sent only when a security policy is active and the key set
			// holds a dedicated unicast key.
			if (securityContext.SecurityPolicy != SecurityPolicy.NoSecurity && securityContext.KeySet.ContainsKey(SecurityKeyInfo.DedicatedUnicastKey))
				result.DedicatedKey = securityContext.KeySet[SecurityKeyInfo.DedicatedUnicastKey].Value.ToArray();
			return result;
		}

		/// <summary>Создание данных A-ASSOCIATION.release</summary>
		public static CosemReleaseRequestApdu CreateRLRQ(CosemApdu userInformation)
		{
			return new CosemReleaseRequestApdu(ReleaseRequestReason.Normal, userInformation.Encode().ToList());
		}

		public static CosemApdu CreateActionReplyToHlsAuthentication()
		{
			return new ActionRequestNormalApdu(
				new InvokeIdAndPriority(0, true, true),
				new MethodDescriptor(15, ASSOCIATION_LN_INSTANCE_ID, 1),
				new Data());
		}

		/// <summary>
		/// Sends CTOS_ERROR_CODE as a double-long-unsigned parameter in place of empty data.
		/// </summary>
		public static CosemApdu CreateActionReplyToHlsAuthenticationOld()
		{
			return new ActionRequestNormalApdu(
				new InvokeIdAndPriority(0, true, true),
				new MethodDescriptor(15, ASSOCIATION_LN_INSTANCE_ID, 1),
				new Data(Data.Tag.DoubleLongUnsigned, CTOS_ERROR_CODE));
		}

		public static bool IsHlsAuthenticationActionRequest(CosemApdu apdu)
		{
			if (apdu.Type == ApduType.ActionRequest)
			{
				ActionRequestNormalApdu acrq = apdu as ActionRequestNormalApdu;
				// Matches class id 15, the six-byte instance id compared by value, and method 1,
				// the same values the two creator methods build.
				if (acrq != null && acrq.Method.Object.ClassId == 15 && EqualsHelper.CompareByVal(acrq.Method.Object.InstanceId, ASSOCIATION_LN_INSTANCE_ID) && acrq.Method.MethodId == 1)
					return true;
			}
			return false;
		}

		private static readonly byte[] ASSOCIATION_LN_INSTANCE_ID = { 0, 0, 40, 0, 0, 255 };
	}
}
