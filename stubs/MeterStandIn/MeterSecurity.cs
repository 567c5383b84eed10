using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using SelraNix;

namespace MeterStandIn
{
	/// <summary>
	/// The meter's security (DLMS security suite 0, AES-GCM-128): who may associate and how - lowest level,
	/// low level with the password it holds (Password, empty by default), high level GMAC with the keys it holds
	/// (GlobalUnicastKey, GlobalBroadcastKey, AuthenticationKey: 16 bytes hex); a client other than the public and
	/// the broadcast one at least LLS where a password is set, HLS GMAC in the ciphered context where a policy is -,
	/// the glo- and ded-ciphering of the APDUs as its security policy asks (SecurityPolicy: SelraNix SecurityPolicy
	/// bits, in the ciphered application context), and the frame counters: those it received last
	/// (InvocationCounter, the value of its invocation counter objects 0.b.43.1.e.255) and its own.
	/// </summary>
	public sealed class MeterSecurity
	{
		public const int CipheringOverhead = 21;  // tag, length, security control, frame counter, tag

		private const int MechanismLowest = 0;
		private const int MechanismLow = 1;
		private const int MechanismHighGmac = 5;
		private const int PublicClient = 0x10;

		private sealed class Session
		{
			public bool CipheredContext;
			public byte[] ClientTitle = new byte[8];
			public byte[] CtoS;
			public byte[] StoC;
			public byte[] DedicatedKey;
			public bool HlsPending;
			public byte Suite;
		}

		private readonly byte[] _password;
		private readonly byte[] _guk, _gbk, _ak;
		private readonly SecurityPolicy _policy;
		private readonly Dictionary<int, Session> _sessions = new Dictionary<int, Session>();
		private uint _receivedUnicast, _receivedBroadcast, _sent;
		private uint _receivedBefore;  // the unicast frame counter received last before the APDU at hand

		public readonly byte[] SystemTitle;

		public MeterSecurity(Settings settings, byte[] systemTitle)
		{
			SystemTitle = systemTitle;
			_password = Encoding.UTF8.GetBytes(settings.Text("Password", ""));
			_guk = Key(settings, "GlobalUnicastKey", "000102030405060708090A0B0C0D0E0F");
			_gbk = Key(settings, "GlobalBroadcastKey", "101112131415161718191A1B1C1D1E1F");
			_ak = Key(settings, "AuthenticationKey", "D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
			_policy = (SecurityPolicy)settings.Int("SecurityPolicy", 0);
			_receivedUnicast = _receivedBroadcast = (uint)settings.Int("InvocationCounter", 100);
		}

		private static byte[] Key(Settings settings, string name, string defaultValue)
		{
			var hex = settings.Text(name, defaultValue);
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
		}

		/// <summary>
		/// The frame counter that the meter received last (unicast, or broadcast with group 2).
		/// </summary>
		public uint InvocationCounter(bool broadcast)
		{
			return broadcast ? _receivedBroadcast : _receivedUnicast;
		}

		/// <summary>
		/// Checks the authentication of an AARQ and deciphers its xDLMS InitiateRequest; fills the AARE's
		/// security fields and returns the (ciphered where the request was) InitiateResponse that the
		/// initiate function makes. Null with the reason where the association is refused.
		/// </summary>
		public List<byte> Associate(int client, CosemOpenRequestApdu aarq, CosemOpenResponseApdu aare,
			Func<CosemInitiateRequestApdu, CosemInitiateResponseApdu> initiate, out AcseServiceUser refusal)
		{
			_sessions.Remove(client);
			var session = new Session { CipheredContext = aarq.ApplicationContextName.LastValue == 3 };
			if (aarq.CallingAPTitle != null && aarq.CallingAPTitle.Count == 8)
				session.ClientTitle = aarq.CallingAPTitle.ToArray();
			refusal = AcseServiceUser.Null;
			var mechanism = aarq.MechanismName.HasValue ? (int)aarq.MechanismName.Value.LastValue : MechanismLowest;
			// the public and the broadcast client aside, a password asks for at least LLS, a security policy for HLS GMAC in the ciphered context
			var required = client == PublicClient || client == CosemServer.BroadcastClient ? MechanismLowest
				: _policy != 0 ? MechanismHighGmac : _password.Length > 0 ? MechanismLow : MechanismLowest;
			if (mechanism < required || required == MechanismHighGmac && !session.CipheredContext)
				refusal = AcseServiceUser.AuthenticationRequired;
			else if (mechanism != MechanismLowest && (aarq.SenderAcseRequirements == null || !aarq.SenderAcseRequirements.FirstOrDefault()))
				refusal = AcseServiceUser.AuthenticationMechanismNameRequired;   // authenticated without the authentication functional unit
			if (refusal != AcseServiceUser.Null)
				return null;
			switch (mechanism)
			{
				case MechanismLowest:
					break;
				case MechanismLow:
					if (aarq.CallingAuthenticationValue == null || !aarq.CallingAuthenticationValue.SequenceEqual(_password))
						refusal = AcseServiceUser.AuthenticationFailure;
					break;
				case MechanismHighGmac:
					session.CtoS = aarq.CallingAuthenticationValue;
					if (session.CtoS == null || session.CtoS.Length < 8 || session.CtoS.Length > 64)
						refusal = AcseServiceUser.AuthenticationFailure;
					session.StoC = Random(16);
					session.HlsPending = true;
					break;
				default:
					refusal = AcseServiceUser.AuthenticationMechanismNameNotRecognised;
					break;
			}
			if (refusal != AcseServiceUser.Null)
				return null;

			var userInformation = aarq.UserInformation ?? new List<byte>();
			byte sc = 0;
			CosemInitiateRequestApdu request;
			try
			{
				if (userInformation.Count > 0 && userInformation[0] == 0x21)
				{
					var plain = Unprotect(session, 0x21, userInformation.ToArray(), out sc);
					request = plain == null ? null : CosemApdu.Decode(plain) as CosemInitiateRequestApdu;
				}
				else
					request = aarq.InitiateRequestApdu;
			}
			catch (CosemException)
			{
				request = null;
			}
			if (request == null)
			{
				refusal = AcseServiceUser.NoReasonGiven;
				return null;
			}
			session.DedicatedKey = request.DedicatedKey;
			session.Suite = (byte)(sc & 0x0F);
			var response = initiate(request).Encode();
			_sessions[client] = session;
			if (mechanism == MechanismHighGmac)
			{
				aare.ResultSourceDiagnostic = new AssociateSourceDiagnostic(AcseServiceUser.AuthenticationRequired);
				aare.MechanismName = aarq.MechanismName;
				aare.RespondingAuthenticationValue = session.StoC;
			}
			if (session.CipheredContext || mechanism == MechanismHighGmac)
				aare.RespondingAPTitle = SystemTitle.ToList();
			return sc == 0 ? response.ToList() : Protect(0x28, sc, _guk, response).ToList();
		}

		/// <summary>
		/// A pre-established association (no AARQ) in the ciphered context; the client's system title unknown: zeros.
		/// </summary>
		public void PreEstablish(int client)
		{
			_sessions[client] = new Session { CipheredContext = true };
		}

		public void Release(int client)
		{
			_sessions.Remove(client);
		}

		/// <summary>
		/// True while the client's high level authentication waits for reply_to_HLS_authentication.
		/// </summary>
		public bool HlsPending(int client)
		{
			Session s;
			return _sessions.TryGetValue(client, out s) && s.HlsPending;
		}

		/// <summary>
		/// reply_to_HLS_authentication (association LN, method 1): checks f(StoC) = SC || FC || GMAC(SC || AK || StoC)
		/// and answers f(CtoS); null where it does not hold.
		/// </summary>
		public byte[] ReplyToHlsAuthentication(int client, Data parameter)
		{
			Session s;
			if (!_sessions.TryGetValue(client, out s) || s.StoC == null || parameter.CosemTag != Data.Tag.OctetString)
				return null;
			var f = parameter.OctetString.ToArray();
			if (f.Length != 17)
				return null;
			var fc = FrameCounter(f, 1);
			if (fc <= _receivedBefore || !Gmac(f[0], fc, s.ClientTitle, s.StoC).SequenceEqual(f.Skip(5)))
			{
				Program.Log("reply_to_HLS_authentication of client {0} refused", client);
				return null;
			}
			_receivedUnicast = Math.Max(_receivedUnicast, fc);
			s.HlsPending = false;
			var sc = (byte)(0x10 | (f[0] & 0x0F));
			var own = ++_sent;
			Program.Log("client {0} authenticated (high level GMAC)", client);
			return new[] { sc }.Concat(FrameCounterBytes(own)).Concat(Gmac(sc, own, SystemTitle, s.CtoS)).ToArray();
		}

		/// <summary>
		/// A glo- or ded-ciphered request deciphered (its security control in sc), the plain request as it
		/// came, or null where it fails: wrong key or tag, a frame counter not above the last one, less
		/// protection than the security policy asks in a ciphered context.
		/// </summary>
		public byte[] Unprotect(int client, byte[] apdu, out byte sc)
		{
			sc = 0;
			_receivedBefore = _receivedUnicast;
			Session s;
			_sessions.TryGetValue(client, out s);
			var ciphered = apdu[0] >= 0xC8 && apdu[0] <= 0xCB || apdu[0] >= 0xD0 && apdu[0] <= 0xD3;
			var plain = ciphered ? (s == null ? null : Unprotect(s, apdu[0], apdu, out sc)) : apdu;
			if (plain == null || s == null || !s.CipheredContext)
				return plain;
			var wanted = ((_policy & (SecurityPolicy.AuthenticationOnly | SecurityPolicy.AuthenticatedRequest)) != 0 ? 0x10 : 0)
				| ((_policy & (SecurityPolicy.EncryptionOnly | SecurityPolicy.EncryptedRequest)) != 0 ? 0x20 : 0);
			if ((sc & wanted) != wanted)
			{
				Program.Log("request of client {0} less protected than the security policy {1}", client, _policy);
				return null;
			}
			return plain;
		}

		/// <summary>
		/// An answer ciphered as the security policy asks (with the key that the request came with).
		/// </summary>
		public byte[] Protect(int client, byte[] response, bool dedicated)
		{
			Session s;
			if (!_sessions.TryGetValue(client, out s) || !s.CipheredContext || response[0] == 0xD8)
				return response;
			var sc = (byte)(s.Suite
				| ((_policy & (SecurityPolicy.AuthenticationOnly | SecurityPolicy.AuthenticatedResponse)) != 0 ? 0x10 : 0)
				| ((_policy & (SecurityPolicy.EncryptionOnly | SecurityPolicy.EncryptedResponse)) != 0 ? 0x20 : 0));
			if ((sc & 0x30) == 0)
				return response;
			dedicated &= s.DedicatedKey != null;
			return Protect((byte)(response[0] + (dedicated ? 0x10 : 0x08)), sc, dedicated ? s.DedicatedKey : _guk, response);
		}

		private byte[] Unprotect(Session s, byte tag, byte[] apdu, out byte sc)
		{
			sc = 0;
			var pos = 1;
			var length = Length(apdu, ref pos);
			if (length < 5 || pos + length != apdu.Length)
				return null;
			sc = apdu[pos];
			var fc = FrameCounter(apdu, pos + 1);
			var body = apdu.Skip(pos + 5).ToArray();
			var broadcast = (sc & 0x40) != 0;
			var key = tag >= 0xD0 ? s.DedicatedKey : broadcast ? _gbk : _guk;
			if (key == null || fc <= (broadcast ? _receivedBroadcast : _receivedUnicast))
			{
				Program.Log("ciphered APDU refused: frame counter {0} or no key", fc);
				return null;
			}
			var iv = s.ClientTitle.Concat(FrameCounterBytes(fc)).ToArray();
			byte[] plain;
			try
			{
				switch (sc & 0x30)
				{
					case 0x30:
						plain = Gcm(false, key, iv, new[] { sc }.Concat(_ak).ToArray(), body);
						break;
					case 0x10:
						plain = body.Take(body.Length - 12).ToArray();
						if (!Gcm(true, key, iv, new[] { sc }.Concat(_ak).Concat(plain).ToArray(), new byte[0]).SequenceEqual(body.Skip(plain.Length)))
							return null;
						break;
					case 0x20:
						plain = Ctr(key, iv, body);
						break;
					default:
						return null;
				}
			}
			catch (InvalidCipherTextException)
			{
				Program.Log("ciphered APDU refused: authentication tag");
				return null;
			}
			if (broadcast)
				_receivedBroadcast = fc;
			else
				_receivedUnicast = fc;
			return plain;
		}

		private byte[] Protect(byte tag, byte sc, byte[] key, byte[] plain)
		{
			var fc = ++_sent;
			var iv = SystemTitle.Concat(FrameCounterBytes(fc)).ToArray();
			byte[] body;
			switch (sc & 0x30)
			{
				case 0x30:
					body = Gcm(true, key, iv, new[] { sc }.Concat(_ak).ToArray(), plain);
					break;
				case 0x10:
					body = plain.Concat(Gcm(true, key, iv, new[] { sc }.Concat(_ak).Concat(plain).ToArray(), new byte[0])).ToArray();
					break;
				default:
					body = Ctr(key, iv, plain);
					break;
			}
			var content = new[] { sc }.Concat(FrameCounterBytes(fc)).Concat(body).ToList();
			var result = new List<byte> { tag };
			AxdrHelper.EncodeLength(content.Count, result);
			result.AddRange(content);
			return result.ToArray();
		}

		private byte[] Gmac(byte sc, uint fc, byte[] systemTitle, byte[] challenge)
		{
			var iv = systemTitle.Concat(FrameCounterBytes(fc)).ToArray();
			return Gcm(true, _guk, iv, new[] { sc }.Concat(_ak).Concat(challenge).ToArray(), new byte[0]);
		}

		/// <summary>
		/// AES-GCM with a 12-byte tag (appended when encrypting, checked when decrypting).
		/// </summary>
		private static byte[] Gcm(bool encrypt, byte[] key, byte[] iv, byte[] aad, byte[] input)
		{
			var gcm = new GcmBlockCipher(new AesEngine());
			gcm.Init(encrypt, new AeadParameters(new KeyParameter(key), 96, iv, aad));
			var output = new byte[gcm.GetOutputSize(input.Length)];
			var n = gcm.ProcessBytes(input, 0, input.Length, output, 0);
			gcm.DoFinal(output, n);
			return output;
		}

		/// <summary>
		/// Encryption without authentication: the GCM counter stream alone (counter 2 onwards).
		/// </summary>
		private static byte[] Ctr(byte[] key, byte[] iv, byte[] input)
		{
			var ctr = new BufferedBlockCipher(new SicBlockCipher(new AesEngine()));
			ctr.Init(true, new ParametersWithIV(new KeyParameter(key), iv.Concat(new byte[] { 0, 0, 0, 2 }).ToArray()));
			return ctr.DoFinal(input);
		}

		private static int Length(byte[] apdu, ref int pos)
		{
			if (pos >= apdu.Length)
				return -1;
			int first = apdu[pos++];
			if (first < 0x80)
				return first;
			var length = 0;
			for (var i = 0; i < (first & 0x7F); i++)
				length = (length << 8) | (pos < apdu.Length ? apdu[pos++] : 0);
			return length;
		}

		private static uint FrameCounter(byte[] b, int pos)
		{
			return (uint)(b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3]);
		}

		private static byte[] FrameCounterBytes(uint fc)
		{
			return new[] { (byte)(fc >> 24), (byte)(fc >> 16), (byte)(fc >> 8), (byte)fc };
		}

		private static byte[] Random(int length)
		{
			var b = new byte[length];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(b);
			return b;
		}
	}
}
