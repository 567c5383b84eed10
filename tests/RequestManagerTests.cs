using System;
using System.IO;
using System.Linq;
using System.Threading;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using Add.PlugIn;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// Another plugin, as the host loads it (from Tests.dll): sends requests through the request manager
	/// (IDeviceRequestManager) and prints the answers. -SND:Get class ln attribute [class ln attribute ...]
	/// (more than one: GET with list), -SND:Set class ln attribute n (an octet string of the bytes 0, 1, .. n-1).
	/// </summary>
	public class SendPlugin : IPlugIn, IConsolePlugin, IDeviceRequestManagerCliEx
	{
		/// <summary>
		/// Signalled by Receive once the response and code are stored; RunCommand waits on it, so
		/// it carries one answer per command and resets itself for the next.
		/// </summary>
		private readonly AutoResetEvent _received = new AutoResetEvent(false);
		private IDeviceRequestManager _requestManager;
		private CosemApdu _response;
		private ResponseCode _code;

		public string CommandPrefix => "SND";
		public PluginResult ConfigComplete() => PluginResult.Success;
		public PluginResult StartupComplete() => PluginResult.Success;
		public void BeginShutdown() { }

		public PluginResult Init(IFrameWork frameWork, IPlugIn[] plugIns)
		{
			// Takes the first plugin that implements IDeviceRequestManager; First throws if the
			// host loaded none.
			_requestManager = plugIns.OfType<IDeviceRequestManager>().First();
			return PluginResult.Success;
		}

		public bool RunCommand(string command, string[] args, bool verifyOnly)
		{
			// The verification pass accepts any arguments; bad numbers only show up as parse
			// exceptions in the real run.
			if (verifyOnly)
				return true;
			var iid = new InvokeIdAndPriority(1, true, false);
			// Arguments are read in triples of class id, dotted logical name and attribute id.
			// args.Length / 3 drops a trailing remainder, so "-SND:Set 1 0.0.96.128.0.255 2 300"
			// yields one descriptor and leaves the 300 for the value.
			var attributes = Enumerable.Range(0, args.Length / 3).Select(i => new AttributeDescriptorWithSelection(new AttributeDescriptor(
				ushort.Parse(args[3 * i]), args[3 * i + 1].Split('.').Select(byte.Parse).ToArray(), sbyte.Parse(args[3 * i + 2])))).ToList();
			// For Set, args[3] is the length n and the value is the bytes 0 to n-1 cast to byte,
			// so with 300 they wrap after 255. A Get with more than one triple becomes a GET with
			// list; a single triple becomes a normal GET.
			var request = command == "Set" ? new SetRequestNormalApdu(iid, attributes[0], new Data(Data.Tag.OctetString, Enumerable.Range(0, int.Parse(args[3])).Select(i => (byte)i).ToList()))
				: attributes.Count > 1 ? new GetRequestWithListApdu(iid, attributes) : (CosemApdu)new GetRequestNormalApdu(iid, attributes[0]);
			// A zero from Send, or no answer within 60 seconds, counts as failure and nothing is
			// printed.
			if (_requestManager.Send(request, false, this) == 0 || !_received.WaitOne(60000))
				return false;
			// A normal GET answer is wrapped in a one-element list so both GET shapes print the
			// same way; any other response leaves results null.
			var results = _response is GetResponseNormalApdu ? new[] { ((GetResponseNormalApdu)_response).Result }.ToList()
				: (_response as GetResponseWithListApdu)?.Results;
			// A null result list is taken to be a SET answer and cast to one. GET results print as
			// dash-separated hex of the encoded Data, or as "error" with the numeric access
			// result.
			Console.WriteLine("SND {0}: {1} {2}", command, _code == ResponseCode.Success ? "answered" : "failed", results == null ? Result(((SetResponseNormalApdu)_response).Result)
				: string.Join("; ", results.Select(r => r.Result == DataAccessResult.Success ? BitConverter.ToString(r.Value.Encode()) : Result(r.Result))));
			// The command succeeds only when the request manager reported Success, even though the
			// line above was printed either way.
			return _code == ResponseCode.Success;
		}

		private static string Result(DataAccessResult r) => r == DataAccessResult.Success ? "success" : "error " + (int)r;

		public void Receive(ulong reqId, byte[] buf) { }

		/// <summary>
		/// The response is stored before Set so that RunCommand, woken by the event, reads the
		/// fields of this answer.
		/// </summary>
		public void Receive(ulong reqId, CosemApdu requestApdu, CosemApdu responseApdu, bool priority, bool isBroadcast, ResponseCode responseCode, string errorText)
		{
			_response = responseApdu;
			_code = responseCode;
			_received.Set();
		}
	}

	/// <summary>
	/// The console request manager (prefix RM) against the meter stand-in, through mono FrameWorkCon.exe.
	/// </summary>
	public class RequestManagerTests
	{
		private const string Guk = "000102030405060708090A0B0C0D0E0F";
		private const string Ak = "D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF";

		private static HostResult Run(HostRunner h, MeterStandInRunner meter, params string[] args)
		{
			return h.Run(new[] { "-T:Port", meter.Port.ToString() }.Concat(args).ToArray());
		}

		[Fact]
		public void LowestLevelConnectFindsTheDeviceTypeAndDisconnects()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				var r = Run(h, meter, "-RM:AL", "Lowest", "-RM:Connect", "-RM:Disconnect");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("AA Opened", r.Output);
				Assert.Contains("Device type ADD-1010.1.2 ADD 1010", r.Output);
				Assert.Contains("Device type is ADD-1010.1.2 ADD 1010", h.Log());
				Assert.Contains("Disconnected", r.Output);
				var m = meter.Output;
				Assert.Contains("client 16 associated", m);
				Assert.Contains("client 1 associated", m);
				Assert.Contains("association of client 1 released", m);
			}
		}

		[Fact]
		public void LowLevelPasswordsAreTriedAndAWrongOneIsRefused()
		{
			using (var meter = new MeterStandInRunner("Password = secret"))
			using (var h = new HostRunner())
			{
				var r = Run(h, meter, "-RM:AL", "Low", "-RM:Pwd", "secret", "-RM:Connect");
				Assert.True(r.ExitCode == 0, r.ToString());
				r = Run(h, meter, "-RM:AL", "Low", "-RM:Pwd", "wrong", "-RM:Connect", "4");
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("Open AA error", r.Output);
				Assert.Contains("ERROR:       Connect error", r.Output);
				Assert.Contains("association refused: AuthenticationFailure", meter.Output);
				// Several passwords given at once still connect when one of them matches.
				r = Run(h, meter, "-RM:AL", "Low", "-RM:Pwd", "a", "b", "secret", "-RM:Connect");
				Assert.True(r.ExitCode == 0, r.ToString());
			}
		}

		[Fact]
		public void HighLevelGmacWithACipheredPolicyAndTheFrameCounter()
		{
			using (var meter = new MeterStandInRunner("SecurityPolicy = 3", "InvocationCounter = 5000", "GlobalUnicastKey = " + Guk, "AuthenticationKey = " + Ak))
			using (var h = new HostRunner())
			{
				// without the keys the plugin refuses before it connects
				var r = Run(h, meter, "-RM:AL", "High", "-RM:SP", "AuthenticatedEncryption", "-RM:Connect", "1");
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("Invalid GlobalUnicastKey", r.Output);
				Assert.DoesNotContain("associated", meter.Output);

				r = Run(h, meter, "-RM:AL", "High", "-RM:SP", "AuthenticatedEncryption", "-RM:GUK", Guk, "-RM:AK", Ak, "-RM:Connect", "-RM:Disconnect");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("Security info received (5000, 0, ADD0000012345678)", r.Output);
				Assert.Contains("client 1 authenticated (high level GMAC)", meter.Output);

				// with a wrong authentication key the meter cannot authenticate the ciphered AARQ
				r = Run(h, meter, "-RM:AL", "High", "-RM:SP", "AuthenticatedEncryption", "-RM:GUK", Guk, "-RM:AK", Guk, "-RM:Connect", "4");
				// Passing the unicast key in place of the authentication key must make the open
				// fail with exit code 4.
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("Open AA error", r.Output);
			}
		}

		[Fact]
		public void HighLevelGmacWithoutAPolicyReadsTheFrameCounterForTheLevel()
		{
			// Unlike the test above, no policy is set on either side here.
			using (var meter = new MeterStandInRunner("InvocationCounter = 7000", "GlobalUnicastKey = " + Guk, "AuthenticationKey = " + Ak))
			using (var h = new HostRunner())
			{
				// the meter refuses an authenticated AARQ without sender-acse-requirements and a frame counter not above 7000
				var r = Run(h, meter, "-RM:AL", "High", "-RM:GUK", Guk, "-RM:AK", Ak, "-RM:Connect", "-RM:Disconnect");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("Security info received (7000, 0, ADD0000012345678)", r.Output);
				Assert.Contains("client 1 authenticated (high level GMAC)", meter.Output);
			}
		}

		[Fact]
		public void ASendFromAnotherPluginIsAnsweredLongAnswersInBlocks()
		{
			using (var meter = new MeterStandInRunner("MaxReceivePduSize = 64"))
			using (var h = new HostRunner())
			{
				// Builds a config named snd from the shipped one by appending a PluginInfo for
				// SendPlugin from this test assembly, plus a copy of the log config. With "-n snd"
				// the host then starts with the request manager and SendPlugin together.
				File.WriteAllText(h.Path2("snd.exe.cfg"), File.ReadAllText(h.Path2("FrameWorkCon.exe.cfg")).Replace("</ArrayOfPluginInfo>",
					"<PluginInfo><DisplayName>SND</DisplayName><DllPath>" + typeof(SendPlugin).Assembly.Location + "</DllPath>" +
					"<PluginTypeName>Add.Tests.SendPlugin</PluginTypeName></PluginInfo></ArrayOfPluginInfo>"));
				File.Copy(h.Path2("FrameWorkCon.log.cfg"), h.Path2("snd.log.cfg"));
				// Commands run in order: connect, SET of 300 bytes, GET of the same attribute, GET
				// with list of two attributes, disconnect.
				var r = Run(h, meter, "-n", "snd", "-RM:AL", "Lowest", "-RM:Connect",
					"-SND:Set", "1", "0.0.96.128.0.255", "2", "300", "-SND:Get", "1", "0.0.96.128.0.255", "2",
					"-SND:Get", "1", "0.0.42.0.0.255", "2", "1", "0.0.96.99.0.255", "2", "-RM:Disconnect");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("SND Set: answered success", r.Output);
				Assert.Contains("SND Get: answered 09-82-01-2C-00-01-02-03-04-05", r.Output);
				// Looks for bytes from further into the long value after the SND Get line, not
				// only at the start of the answer.
				Assert.Contains("-2A-2B", r.Output.Substring(r.Output.IndexOf("SND Get")));
				// The second attribute of the list answers with an access error, printed as "error
				// 4", while the first still succeeds.
				Assert.Contains("SND Get: answered 09-10-41-44-44-30-30-30-30-30-31-32-33-34-35-36-37-38; error 4", r.Output);
				var m = meter.Output;
				Assert.Contains("long SET of 304 bytes joined from", m);
				Assert.Contains("long GET answer of 304 bytes in", m);
			}
		}

		[Fact]
		public void SettingsCommandsRefuseBadValues()
		{
			using (var h = new HostRunner())
			{
				// Each entry is an RM command name followed by its arguments, separated by spaces.
				foreach (var bad in new[] { "Cli 300", "AAType Sometimes", "AL Highest", "SP Secret", "BTSizeAuto maybe", "BTSizeDef big",
					"GUK 0102", "GBK " + Guk, "AK zz", "Connect 0", "Disconnect x", "Nothing" })
				{
					var args = bad.Split(' ');
					var r = h.Run(new[] { "-RM:" + args[0] }.Concat(args.Skip(1)).ToArray());
					Assert.True(r.ExitCode == 3, bad + ": " + r);
				}
			}
		}
	}
}
