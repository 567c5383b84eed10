/*
 * Builds BouncyCastle objects for the P-256 suite: parses DER X.509 certificates, makes a private
 * key from its D bytes, and matches a certificate's serial number or issuer against strings.
 */
using System;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Add.Security.Dlms.ClientApplicationLayer.Exceptions;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>Сертификаты и ключи ECDSA (набор безопасности 1: кривая P-256, SHA-256)</summary>
	public static class ECDsaHelper
	{
		/// <param name="derEncodedX509">DER-encoded X.509 certificate</param>
		public static X509Certificate ParseX509Certificate(byte[] derEncodedX509)
		{
			if (derEncodedX509 == null)
				throw new ArgumentNullException(nameof(derEncodedX509));
			X509Certificate cert;
			try
			{
				cert = new X509CertificateParser().ReadCertificate(derEncodedX509);
			}
			catch (Exception ex)
			{
				// Any parser exception is wrapped together with its message.
				throw new EcDsaException(ex, "Can not parse X.509 certificate: {0}", ex.Message);
			}
			// A null result from the parser is reported as its own error.
			if (cert == null)
				throw new EcDsaException("Can not parse X.509 certificate: no certificate");
			return cert;
		}

		/// <summary>Закрытый ключ P-256 по значению D (big-endian)</summary>
		public static ECPrivateKeyParameters CreatePrivateKeyParamsByBytesOfD(byte[] privKeyD)
		{
			if (privKeyD == null)
				throw new ArgumentNullException(nameof(privKeyD));
			// Sign 1 keeps D positive even when its first byte has the high bit set.
			return new ECPrivateKeyParameters("EC", new BigInteger(1, privKeyD), SecObjectIdentifiers.SecP256r1);
		}

		/// <param name="serialNumber">серийный номер в 16-ричном виде</param>
		public static bool HasSerialNumber(X509Certificate certificate, string serialNumber)
		{
			// Compares hex digits without leading zeros and ignoring case, so "00A1" matches a
			// serial printed as "a1".
			return !string.IsNullOrEmpty(serialNumber)
				&& string.Equals(certificate.SerialNumber.ToString(16), serialNumber.TrimStart('0'), StringComparison.OrdinalIgnoreCase);
		}

		/// <param name="issuer">имя издателя, например "CN=CA, O=Org"</param>
		public static bool HasIssuer(X509Certificate certificate, string issuer)
		{
			// An empty issuer never matches; otherwise names are compared by X509Name.Equivalent.
			return !string.IsNullOrEmpty(issuer) && certificate.IssuerDN.Equivalent(new X509Name(issuer));
		}
	}
}
