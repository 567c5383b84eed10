/*
 * Extends the ECDSA engine with a locked list of CA certificates and plugs its own certificate
 * check into the base class delegate, so VerifyCertificateByCaCerts runs VerifyCertificate here. A
 * CA certificate is added only if no equal one is stored, and certificates are removed by issuer
 * and serial number.
 */
using System;
using System.Collections.Generic;
using SelraNix;
using Org.BouncyCastle.X509;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>Реализация контроллера алгоритма цифровой подписи, основанная на сценарии использования сертификатов ЦУС</summary>
	public class EcDsaEngine : EcDsaEngineBase
	{
		private List<X509Certificate> _listCaCerts;

		public EcDsaEngine() : base(null)
		{
			_listCaCerts = new List<X509Certificate>();
			// The delegate is assigned in the body because an instance method cannot be passed to
			// the base constructor call.
			_verifyCertificateByCa = new Func<byte[], bool>(VerifyCertificate);
		}

		public bool AddCaCertificate(byte[] derEncodedX509)
		{
			var caCertificat = ECDsaHelper.ParseX509Certificate(derEncodedX509);
			return AddCaCertificate(caCertificat);
		}

		public bool AddCaCertificate(X509Certificate caCertificat)
		{
			if (caCertificat == null)
				throw new ArgumentNullException(nameof(caCertificat));
			lock (_listCaCerts)
			{
				if (HasCaCertificate(caCertificat))
					return false;
				_listCaCerts.Add(caCertificat);
			}
			return true;
		}

		/// <summary>Проверка наличия сертификата ЦУС</summary>
		/// <param name="certificate">сертификат</param>
		/// <returns>true - сертификат присутствует</returns>
		public bool HasCaCertificate(X509Certificate certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));
			lock (_listCaCerts)
				foreach (var item in _listCaCerts)
					if (item.Equals(certificate))
						return true;
			return false;
		}

		/// <summary>
		/// Only the first certificate matching both serial number and issuer is removed; false
		/// means none matched.
		/// </summary>
		public bool RemoveEcCaCertificate(string issuer, string serialNumber)
		{
			bool result = false;
			X509Certificate cetr = null;
			lock (_listCaCerts)
			{
				foreach (var item in _listCaCerts)
					if (ECDsaHelper.HasSerialNumber(item, serialNumber) && ECDsaHelper.HasIssuer(item, issuer))
					{
						cetr = item;
						break;
					}
				if (cetr != null)
					result = _listCaCerts.Remove(cetr);
			}
			return result;
		}

		/// <param name="derEncodedX509">DER-encoded X.509 certificate</param>
		private bool VerifyCertificate(byte[] derEncodedX509)
		{
			bool result = false;

			var cert = ECDsaHelper.ParseX509Certificate(derEncodedX509);

			// A certificate passes only if its key usage has the digital signature bit, it is
			// within its validity period, and its signature verifies with the public key of at
			// least one stored CA.
			if (!cert.GetKeyUsage()[0]) // Проверяет флаг цифровой подписи KEY.KeyUsage.digitalSignature
				return false;

			if (!cert.IsValidNow) //Проверка по времени
				return false;

			if (cert != null)
				lock (_listCaCerts)
					foreach (var item in _listCaCerts)
					{
						// Verify throws when the signature does not match, so a caught exception
						// just moves on to the next CA.
						try
						{
							cert.Verify(item.GetPublicKey());
						}
						catch
						{
							continue;
						}
						result = true;
						break;
					}
			return result;
		}
	}
}
