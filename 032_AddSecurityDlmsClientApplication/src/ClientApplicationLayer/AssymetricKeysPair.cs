/*
 * Holds one ECDSA key pair, an X.509 certificate with its public key and an EC private key, tagged
 * with a certificate entity and type, and signs or verifies messages with SHA-256 ECDSA.
 * Signatures can be DER sequences or 64-byte raw r followed by s, and both methods convert between
 * the two forms.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using SelraNix;
using System.Linq;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	public class AssymetricKeysPair : IAsymmetricKeysPair
	{
		private X509Certificate _pubKeyCert;
		private ECPrivateKeyParameters _privKeyCert;

		public CertificateEntity CertificatEntity { get; private set; }
		public CertificateType CertificatType { get; private set; }
		public byte[] PubKeyCertificate { get { return _pubKeyCert.GetEncoded(); } }

		/// <summary>DER-encoded PrivateKeyInfo structure</summary>
		public byte[] ECPrivateKey { get { return PrivateKeyInfoFactory.CreatePrivateKeyInfo(_privKeyCert).GetDerEncoded(); } }

		public AssymetricKeysPair(CertificateEntity certEntity, CertificateType certType, X509Certificate pubKeyCert, ECPrivateKeyParameters privKeyCert)
		{
			CertificatEntity = certEntity;
			CertificatType = certType;

			_pubKeyCert = pubKeyCert;
			_privKeyCert = privKeyCert;
		}

		public bool HasCertificateTypeEntity(CertificateEntity certEntity, CertificateType certType)
		{
			return CertificatEntity == certEntity && CertificatType == certType;
		}

		public bool VerifySignature(byte[] message, byte[] signature)
		{
			// A 64-byte signature is taken as raw r then s, 32 bytes each, and rewrapped as a DER
			// sequence of two positive integers for the BouncyCastle verifier; any other length is
			// passed on as DER.
			if (signature.Length == 64)
				signature = new DerSequence(
					new DerInteger(new BigInteger(1, signature.Take(32).ToArray())),
					new DerInteger(new BigInteger(1, signature.Skip(32).ToArray()))).GetDerEncoded();
			var publicKeyParams = (ECPublicKeyParameters)_pubKeyCert.GetPublicKey();
			var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
			signer.Init(false, publicKeyParams);
			signer.BlockUpdate(message, 0, message.Length);
			return signer.VerifySignature(signature);
		}

		/// <param name="isDerSequenceEncoded">
		/// true: DER encoded Sequence
		/// false: r and s, each encoded as a 32 byte array
		/// </param>
		public byte[] SignMessage(byte[] message, bool isDerSequenceEncoded)
		{
			var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
			signer.Init(true, _privKeyCert);
			signer.BlockUpdate(message, 0, message.Length);
			var sign = signer.GenerateSignature();
			if (isDerSequenceEncoded)
			{
				return sign;
			}
			else
			{
				// The signer returns DER, so it is parsed back into r and s to build the
				// fixed-width form.
				var derSequence = (DerSequence)DerSequence.FromByteArray(sign);
				var r = (DerInteger)derSequence[0].ToAsn1Object();
				var s = (DerInteger)derSequence[1].ToAsn1Object();
				byte[] sign1 = new byte[64];
				var rBytes = r.Value.ToByteArrayUnsigned();
				var sBytes = s.Value.ToByteArrayUnsigned();
				// Each value is right-aligned in its 32-byte half with leading zeros; for example
				// a 31-byte r is copied from offset 1, giving 64 bytes in all.
				rBytes.CopyTo(sign1, 32 - rBytes.Length);
				sBytes.CopyTo(sign1, 64 - sBytes.Length);
				return sign1;
			}
		}
	}
}
