/*
 * Checks the DLMS security layer directly, without the host. The ciphering tests encrypt a fixed
 * GET request under the keys, system title and frame counter in the constants, compare the exact
 * bytes, and decrypt them back. The association test drives ApplicationAssociation over a channel
 * that only records what is sent. The storage and contexts-file tests write real files, under the
 * user's application data folder or in a temp file, and remove them. Context, Key, Keys, Channel
 * and Log are minimal implementations of the interfaces these classes take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Add.DevicesSecurityContexts;
using Add.Patterns.Generic;
using Add.SecureStorage;
using Add.Security.Dlms.ClientApplicationLayer;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// What the request manager's secure association rests on: the DLMS ciphering and the association
	/// state machine (032, 029), the secure storage (001, 030) and the device security contexts file (015).
	/// </summary>
	public class SecurityTests
	{
		/// <summary>
		/// Reads pairs of hex digits; with an odd length the last digit is dropped.
		/// </summary>
		static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
		/// <summary>
		/// Upper-case hex with no separators, matching the form of the expected strings.
		/// </summary>
		static string Hex(IEnumerable<byte> b) => string.Concat(b.Select(x => x.ToString("X2")));

		// DLMS Green Book example: keys, system title 4D4D4D0000BC614E, frame counter 01234567 and a GET-request
		const string EK = "000102030405060708090A0B0C0D0E0F", AK = "D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF", Title = "4D4D4D0000BC614E";
		const string GetRequest = "C0010000080000010000FF0200";

		static CosemApdu Get() => new GetRequestNormalApdu(new InvokeIdAndPriority(0),
			new AttributeDescriptorWithSelection(new AttributeDescriptor(8, new byte[] { 0, 0, 1, 0, 0, 255 }, 2)));

		[Fact]
		public void GloCipheringEncryptsAuthenticatesAndDecryptsAnApdu()
		{
			// Each test builds a new Context, so the frame counter starts from 0x01234566 every
			// time.
			var sc = new Context(SecurityPolicy.Authenticated | SecurityPolicy.Encrypted);
			var glo = new ApduEncryptor().Encrypt(Get(), sc, false);
			// The encryptor raises the stored counter before use, so 0x01234566 appears as
			// 01234567 in the frame; the last 24 hex digits are the 12-byte authentication tag.
			Assert.Equal("C81E30" + "01234567" + "411312FF935A47566827C467BC" + "7D825C3BE4A77C3FCC056B6B", Hex(glo.Encode()));
			Assert.Equal(GetRequest, Hex(new ApduEncryptor().Decrypt(glo, sc).Encode()));

			// encryption only: the GCM counter stream alone, no tag; the next frame counter
			sc = new Context(SecurityPolicy.Encrypted);
			glo = new ApduEncryptor().Encrypt(Get(), sc, false);
			// Same ciphertext as above without the tag, because the counter and keys are the same.
			Assert.Equal("C81220" + "01234567" + "411312FF935A47566827C467BC", Hex(glo.Encode()));
			Assert.Equal(GetRequest, Hex(new ApduEncryptor().Decrypt(glo, sc).Encode()));
			// A second encryption with the same context carries 01234568, one above the first.
			Assert.Equal("C81220" + "01234568", Hex(new ApduEncryptor().Encrypt(Get(), sc, false).Encode()).Substring(0, 14));
		}

		[Fact]
		public void GmacTagFailsOnAChangedByte()
		{
			var sc = new Context(SecurityPolicy.Authenticated);
			var glo = (CosemApduCiphered)new ApduEncryptor().Encrypt(Get(), sc, false);
			// With authentication only, the GET request travels in clear after the header and
			// counter, so the first 40 hex digits match.
			Assert.Equal("C81E10" + "01234567" + GetRequest, Hex(glo.Encode()).Substring(0, 40));
			// Built with a callback that returns true for every call; the same encryptor decrypts
			// both the intact frame and the changed one.
			var encryptor = new ApduEncryptor((c, k, fc) => true);
			Assert.Equal(GetRequest, Hex(encryptor.Decrypt(glo, sc).Encode()));

			// Flipping one bit in the ciphered service must break the tag.
			glo.CipheredService[8] ^= 0x01;
			Exception error = null;
			// Decrypt does not throw here: it returns an exception response with a ciphering error
			// and passes the EncryptionException to the callback.
			var answer = encryptor.Decrypt(glo, sc, e => error = e);
			Assert.Equal(ExceptionResponseApdu.ServiceError.Ciphering, ((ExceptionResponseApdu)answer).AServiceError);
			Assert.Equal(ExceptionType.DecryptError, ((EncryptionException)error).ExceptionType);
		}

		[Fact]
		public void AssociationStateMachineOpensFromIdleAndRefusesAnotherTransition()
		{
			// Low level security sends the password, and SecurityPolicy.None keeps the AARQ
			// unciphered.
			var sc = new Context(SecurityPolicy.None) { AuthenticationLevel = AuthenticationLevel.LowLevelSecurity, Password = "12345678" };
			var channel = new Channel();
			using (var aa = new ApplicationAssociation<int>(0, sc, new Log(), channel, AssociationState.Idle))
			{
				aa.OpenAssociation();
				// Opening from Idle sends exactly one AARQ, whose calling authentication value is
				// the password in UTF-8; working state is reported although the channel never
				// answers.
				var aarq = (CosemOpenRequestApdu)channel.Sent.Single();
				Assert.Equal("12345678", System.Text.Encoding.UTF8.GetString(aarq.CallingAuthenticationValue.ToArray()));
				Assert.True(aa.IsInWorkingState);
			}
			// The channel is reused, so the count below also shows that the refused open sent
			// nothing.
			using (var aa = new ApplicationAssociation<int>(0, sc, new Log(), channel, AssociationState.WaitingForRLRE))
			{
				// From WaitingForRLRE an open is not a valid transition; the state machine's
				// exception arrives wrapped in an InvalidOperationException.
				var ex = Assert.Throws<InvalidOperationException>(() => aa.OpenAssociation());
				Assert.IsType<FiniteStateMachineException>(ex.InnerException);
				Assert.Single(channel.Sent);
			}
		}

		[Fact]
		public void SecureStorageWritesReadsBackAndDeletesARecord()
		{
			// User mode keeps records under the user's local application data in an LSS folder,
			// one .lss file per name; a random name keeps test runs apart.
			var storage = new SecureStorage.SecureStorage(SecureStorageMode.User);
			var name = "test-" + Guid.NewGuid().ToString("N");
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LSS", name + ".lss");
			var secret = Hex(EK);

			Assert.False(storage.HasRecord(name));
			storage.AddRecord(name, secret);
			Assert.True(storage.HasRecord(name));
			// The key's hex must not appear anywhere in the stored file.
			Assert.DoesNotContain(EK, Hex(File.ReadAllBytes(path)));
			Assert.Equal(secret, storage.GetRecord(name));

			// Deleting removes the file; afterwards the record reads back as null and a second
			// delete returns false.
			Assert.True(storage.DeleteRecord(name));
			Assert.False(File.Exists(path));
			Assert.Null(storage.GetRecord(name));
			Assert.False(storage.DeleteRecord(name));
			// A name containing a slash is refused.
			Assert.Throws<ArgumentException>(() => storage.AddRecord("a/b", secret));
		}

		[Fact]
		public void DevicesSecurityContextsFileParsesALineAndRefusesAMalformedOne()
		{
			var file = Path.GetTempFileName();
			try
			{
				// The meter id comes before '#', then semicolon fields whose third to sixth give
				// client id 48, the level, policy 3 and the password in hex; each '|' adds a key
				// entry of index, key and frame-counter object.
				const string context = "ABC000000012345#0000280000FF;00002B0000FF;48;HighLevelSecurityGmac;3;3132";
				// The line starting with // is skipped, so the meter ends up with a single client.
				File.WriteAllLines(file, new[] { "// meter#client", context + "|0;" + EK + ";00002B0100FF|2;" + AK + ";00002B0100FF" });
				var client = DevicesSecurityContextsFile.ParseConfigFile(file)["ABC000000012345"].Single();
				Assert.Equal(48, client.ClientId);
				Assert.Equal(AuthenticationLevel.HighLevelSecurityGmac, client.Level);
				// Policy 3 in the line maps to AuthenticatedEncryption.
				Assert.Equal(SecurityPolicy.AuthenticatedEncryption, client.Policy);
				Assert.Equal("3132", Hex(client.Password));
				// Index 0 maps to the global unicast encryption key and index 2 to the
				// authentication key, kept in the order listed.
				Assert.Equal("GlobalUnicastEncryptionKey AuthenticationKey", string.Join(" ", client.Keys.Select(k => k.KeyId)));
				Assert.Equal(AK, Hex(client.Keys[1].Key));
				Assert.Equal("00002B0100FF", client.Keys[1].FrameCounterInstanceId);

				// An unknown level name fails the whole file, and the message names the field.
				File.WriteAllLines(file, new[] { context.Replace("HighLevelSecurityGmac", "Unknown") });
				var ex = Assert.Throws<DevicesSecurityContextsException>(() => DevicesSecurityContextsFile.ParseConfigFile(file));
				Assert.Contains("AuthenticationLevel is not valid", ex.Message);
				// A key entry without its frame-counter object is refused as well.
				File.WriteAllLines(file, new[] { context + "|0;" + EK });
				Assert.Throws<DevicesSecurityContextsException>(() => DevicesSecurityContextsFile.ParseConfigFile(file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Holds one key value and its two frame counters.
		/// </summary>
		class Key : IKeyEntry
		{
			public SecurityKeyInfo KeyInfo { get; set; }
			public IEnumerable<byte> Value { get; set; }
			public uint EncryptFrameCounter { get; set; }
			public uint DecryptFrameCounter { get; set; }
		}

		class Keys : Dictionary<SecurityKeyInfo, IKeyEntry>, IKeySet { }

		/// <summary>The Green Book's keys and titles (the server answers with the client's title here).</summary>
		class Context : ISecurityContext
		{
			/// <summary>
			/// Only the unicast key gets a starting encrypt counter; the counters of the
			/// authentication key stay zero.
			/// </summary>
			public Context(SecurityPolicy policy)
			{
				SecurityPolicy = policy;
				KeySet.Add(SecurityKeyInfo.GlobalUnicastKey, new Key { Value = Hex(EK), EncryptFrameCounter = 0x01234566 });
				KeySet.Add(SecurityKeyInfo.GlobalAuthenticationKey, new Key { Value = Hex(AK) });
			}
			public byte ClientId { get; set; } = 0x30;
			public byte AssociationInstanceNumber { get; set; }
			public AuthenticationLevel AuthenticationLevel { get; set; } = AuthenticationLevel.LowestLevelSecurity;
			public SecuritySuiteId SecuritySuite { get; set; } = SecuritySuiteId.I;
			public SecurityPolicy SecurityPolicy { get; set; }
			public ushort ClientMaxReceivePduSize { get; set; } = 0x400;
			public CosemInitiateConformanceFlags ProposedConformance { get; set; }
			public IEnumerable<bool> SenderAcseRequirements { get; set; } = new[] { true };
			public IEnumerable<byte> ClientSystemTitle { get; set; } = Hex(Title);
			/// <summary>
			/// The server title is set to the client title, so a frame encrypted with this context
			/// decrypts with the same context.
			/// </summary>
			public IEnumerable<byte> ServerSystemTitle { get; set; } = Hex(Title);
			public string Password { get; set; }
			public IEcDsaEngine EngineEcDsa { get; set; }
			public CosemInitiateResponseApdu DlmsContext { get; set; }
			public CosemOpenResponseApdu ApplicationContext { get; set; }
			public byte[] CtoS { get; set; }
			/// <summary>
			/// Exposed as the interface type through ISecurityContext.KeySet below.
			/// </summary>
			public Keys KeySet { get; } = new Keys();
			IKeySet ISecurityContext.KeySet => KeySet;
			public List<byte> AarqInitiateRequestEncoded { get; set; }
			public void NewDedicatedKeyIfNeed() { }
		}

		/// <summary>
		/// Records every sent APDU and never raises Response or Error, so no answer ever reaches
		/// the association.
		/// </summary>
		class Channel : IDataTransferChannel<int>
		{
			public readonly List<CosemApdu> Sent = new List<CosemApdu>();
			public event Action<ResponseArgs<int>> Response;
			public event Action<ErrorArgs<int>> Error;
			public void SendRequest(CosemApdu apdu, object tag) => Sent.Add(apdu);
		}

		/// <summary>
		/// Discards all log output.
		/// </summary>
		class Log : Add.Security.Dlms.ClientApplicationLayer.ILogger
		{
			public void WriteInfo(string format, params object[] args) { }
			public void WriteError(string format, params object[] args) { }
			public void WriteException(Exception exc, string format, params object[] args) { }
		}
	}
}
