using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Add.Security;
using Add.SecureStorage;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The security layer that the request manager's secure association rests on (032, 029, 031)
	/// and the key stores (001/030 secure storage).
	/// </summary>
	public class SecurityTests
	{
		static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
		static string Hex(IEnumerable<byte> b) => string.Concat(b.Select(x => x.ToString("X2")));

		// DLMS Green Book example: system title 4D4D4D0000BC614E, frame counter 01234567, a GET-request
		static readonly byte[] EK = Hex("000102030405060708090A0B0C0D0E0F"), AK = Hex("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
		static readonly byte[] IV = Hex("4D4D4D0000BC614E01234567");
		const string GetRequest = "C0010000080000010000FF0200";

		[Fact]
		public void GcmCiphersAuthenticatesAndChecksTheTag()
		{
			var aad = new byte[] { 0x30 }.Concat(AK).ToArray();
			IEnumerable<byte> tag;
			var ct = GCMWrapper.Encrypt(Hex(GetRequest), EK, aad, IV, out tag);
			Assert.Equal("411312FF935A47566827C467BC", Hex(ct));
			Assert.Equal("7D825C3BE4A77C3FCC056B6B", Hex(tag));
			Assert.Equal(GetRequest, Hex(GCMWrapper.Decrypt(ct, EK, aad, IV, tag)));
			// encryption only (tag size 0): the GCM counter stream alone
			Assert.Equal("411312FF935A47566827C467BC", Hex(GCMWrapper.Encrypt(Hex(GetRequest), EK, null, IV, out _)));
			Assert.Equal(GetRequest, Hex(GCMWrapper.Decrypt(ct, EK, null, IV, null)));
			// a changed byte fails the tag
			var bad = ct.ToArray();
			bad[3] ^= 1;
			Assert.Throws<System.Security.Cryptography.CryptographicException>(() => GCMWrapper.Decrypt(bad, EK, aad, IV, tag));
		}

		[Fact]
		public void SecureStorageWritesReadsBackAndDeletesARecord()
		{
			var storage = new SecureStorage.SecureStorage(SecureStorageMode.User);
			var name = "test-" + Guid.NewGuid().ToString("N");
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LSS", name + ".lss");
			var secret = Hex("00112233445566778899AABBCCDDEEFF");

			Assert.False(storage.HasRecord(name));
			storage.AddRecord(name, secret);
			Assert.True(storage.HasRecord(name));
			Assert.DoesNotContain(Hex(secret), Hex(File.ReadAllBytes(path)));
			Assert.Equal(secret, storage.GetRecord(name));

			Assert.True(storage.DeleteRecord(name));
			Assert.False(File.Exists(path));
			Assert.Null(storage.GetRecord(name));
			Assert.False(storage.DeleteRecord(name));
			Assert.Throws<ArgumentException>(() => storage.AddRecord("a/b", secret));
		}
	}
}
