/*
 * Stores key pairs by certificate entity and type, verifies SHA-256 ECDSA signatures against a
 * certificate given as DER bytes, and passes certificate checks to a delegate set by the
 * constructor or a subclass. AddAsymmKeyPair refuses a second pair for the same entity and type.
 * GetAsymmKeyPair returns the first match or null, and CosemHelper throws when it gets null while
 * building an ECDSA AARQ.
 */
using System;
using System.Collections.Generic;
using SelraNix;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Linq;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	public class EcDsaEngineBase : IEcDsaEngine
	{
		private List<IAsymmetricKeysPair> _listAKP;

		/// <summary>
		/// Must be set before VerifyCertificateByCaCerts is called, since that method invokes it
		/// directly.
		/// </summary>
		protected Func<byte[], bool> _verifyCertificateByCa;

		public EcDsaEngineBase(Func<byte[], bool> verifyCertificateByCa)
		{
			_verifyCertificateByCa = verifyCertificateByCa;
			_listAKP = new List<IAsymmetricKeysPair>();
		}

		/// <summary>
		/// Parses the certificate and builds the private key from the raw scalar D bytes, then adds
		/// the pair through the overload below.
		/// </summary>
		public bool AddAsymmKeyPair(CertificateEntity certEntity, CertificateType certType, byte[] derEncodedX509, byte[] privKeyD)
		{
			var pubKeyCert = ECDsaHelper.ParseX509Certificate(derEncodedX509);
			var privKeyCert = ECDsaHelper.CreatePrivateKeyParamsByBytesOfD(privKeyD);
			return AddAsymmKeyPair(certEntity, certType, pubKeyCert, privKeyCert);
		}

		public bool AddAsymmKeyPair(CertificateEntity certEntity, CertificateType certType, X509Certificate pubKeyCert, ECPrivateKeyParameters privKeyCert)
		{
			if (pubKeyCert == null)
				throw new ArgumentNullException(nameof(pubKeyCert));
			if (privKeyCert == null)
				throw new ArgumentNullException(nameof(privKeyCert));
			lock (_listAKP)
			{
				// A duplicate entity and type is rejected with false, and the pair added first is
				// kept.
				if (GetAsymmKeyPair(certEntity, certType) != null)
					return false;
				_listAKP.Add(new AssymetricKeysPair(certEntity, certType, pubKeyCert, privKeyCert));
			}
			return true;
		}

		public IAsymmetricKeysPair GetAsymmKeyPair(CertificateEntity certEntity, CertificateType certType)
		{
			IAsymmetricKeysPair vv = null;
			foreach (var item in _listAKP)
			{
				if (item.HasCertificateTypeEntity(certEntity, certType))
				{
					vv = item;
					break;
				}
			}
			return vv;
		}

		/// <param name="derEncodedX509">DER-encoded X.509 certificate</param>
		/// <param name="message">DER-encoded User Information</param>
		/// <param name="signature">signature</param>
		public bool VerifySignature(byte[] message, byte[] signature, byte[] derEncodedX509)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			if (signature == null)
				throw new ArgumentNullException(nameof(signature));
			
			// As in AssymetricKeysPair, a 64-byte raw r then s signature becomes a DER sequence,
			// and other lengths are taken as DER already.
			if (signature.Length == 64)
				signature = new DerSequence(
					new DerInteger(new BigInteger(1, signature.Take(32).ToArray())),
					new DerInteger(new BigInteger(1, signature.Skip(32).ToArray()))).GetDerEncoded();
			var publicKeyParams = (ECPublicKeyParameters)ECDsaHelper.ParseX509Certificate(derEncodedX509).GetPublicKey();
			var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
			signer.Init(false, publicKeyParams);
			signer.BlockUpdate(message, 0, message.Length);
			return signer.VerifySignature(signature);
		}

		/// <param name="derEncodedX509">DER-encoded X.509 certificate</param>
		public bool VerifyCertificateByCaCerts(byte[] derEncodedX509)
		{
			return _verifyCertificateByCa(derEncodedX509);
		}
	}
}
