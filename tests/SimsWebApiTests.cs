/*
 * Exercises the SIMS WebApi client plugin end to end. Each test gets an IWebApiService through
 * PluginLoader, with the config's BaseUri rewritten to a chosen loopback port, and then calls it
 * against one of three peers. A free port with nothing listening checks the error path. The
 * StandIn child process checks the answers and the records it prints. An in-process HttpListener
 * captures the raw method, URL and body of each call. Reading StandIn output closes the child's
 * input, so each test reads it only after its last call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.Security.Dlms.ClientApplicationLayer;
using Add.SIMS.WebApi;
using Add.SIMS.WebApi.Client;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The SIMS WebApi client plugin (033), loaded from the shipped config as the host loads it,
	/// against the SIMS stand-in (stubs/SimsStandIn) on a port the test picks. The plugin keeps its settings in
	/// statics (Services), so TransportTests, which Inits it too, is in the same collection and never runs alongside.
	/// </summary>
	[Collection("Plugins loaded in this process")]
	public class SimsWebApiTests
	{
		/// <summary>
		/// Hhu and Ip go into every call and reappear unchanged in the URIs and in the StandIn
		/// records asserted below.
		/// </summary>
		private const string Hhu = "AB01", Ip = "10.0.0.7", Meter = "ADD0000000001";

		[Fact]
		public void PluginLoadsFromTheShippedConfigAndStarts()
		{
			// Exit code 0 plus the three log lines show that the plugin was loaded from its DLL,
			// initialised and started.
			using (var h = new HostRunner())
			{
				var r = h.Run();
				Assert.Equal(0, r.ExitCode);
				var log = h.Log();
				Assert.Contains("Load <WebApi Client> From <Add.SIMS.WebApi.Client.dll>", log);
				Assert.Contains("Init <WebApi Client>", log);
				Assert.Contains("Start <WebApi Client>", log);
			}
		}

		[Fact]
		public void CallsReportTheErrorWithTheStandInDown()
		{
			// Nothing listens on a fresh free port, so the HTTP call itself fails, and the plugin
			// wraps the WebException in a WebApiException.
			var sims = LoadPlugin(HostRunner.FreePort());
			var e = Assert.Throws<WebApiException>(() => sims.GetHhuTasks(Hhu, Ip));
			Assert.IsType<WebException>(e.InnerException);
			// WriteEvent is a POST and fails the same way; only the outer exception type is
			// checked here.
			Assert.Throws<WebApiException>(() => sims.WriteEvent(Hhu, Ip, new HhuEvent()));
		}

		[Fact]
		public void GetContextAnswersTheMetersTheServerKnows()
		{
			using (var standIn = new StandIn())
			{
				var sims = LoadPlugin(standIn.Port);
				// Client 1 on the known meter yields GMAC high-level security with authenticated
				// encryption, and the system title and keys must match the served values byte for
				// byte.
				var c = sims.GetContext(Hhu, Ip, Meter, 1);
				Assert.Equal(1, c.ClientId);
				Assert.Equal(AuthenticationLevel.HighLevelSecurityGmac, c.AuthenticationLevel);
				Assert.Equal(SecurityPolicy.AuthenticatedEncryption, c.SecurityPolicy);
				Assert.Equal("4144440000000001", Hex(c.ServerSystemTitle));
				Assert.Equal("000102030405060708090A0B0C0D0E0F", Hex(c.KeySet[SecurityKeyInfo.GlobalUnicastKey].Value));
				Assert.Equal("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF", Hex(c.KeySet[SecurityKeyInfo.GlobalAuthenticationKey].Value));

				// An unknown meter surfaces as a WebApiException whose message carries the
				// server's code and text.
				var e = Assert.Throws<WebApiException>(() => sims.GetContext(Hhu, Ip, "ADD0000000009", 1));
				Assert.Contains("Code:NotFound, Message:Security context was not found for LDN(ADD0000000009) and clientId(1)", e.Message);

				c = ((IWebApiServiceClient)sims).GetContext(Meter, 16);
				Assert.Equal(AuthenticationLevel.LowestLevelSecurity, c.AuthenticationLevel);
				// Output closes the StandIn's input, so this check must come after the last call
				// on it.
				Assert.Contains("Context D028064C924BD951F799CF827740AD3A82760D824033F3E9A3CB47635F7D3041 ", standIn.Output());
			}
		}

		[Fact]
		public void EventsTasksAndTaskResultsGoToTheServer()
		{
			using (var standIn = new StandIn())
			{
				var sims = LoadPlugin(standIn.Port);
				sims.WriteEvent(Hhu, Ip, new HhuEvent { PluginName = "RM", Ldn = Meter, Message = "associated" });
				// Tasks 1 and 2 start out pending; the meter ADD0000000002 has exactly one task,
				// whose body is checked as hex.
				Assert.Equal(new long[] { 1, 2 }, sims.GetHhuTasks(Hhu, Ip).Tasks.Select(t => t.Id));
				var task = sims.GetDeviceTasks(Hhu, Ip, "ADD0000000002").Tasks.Single();
				Assert.Equal("0000010000FF", Hex(task.Body));
				// A result for task 2 removes it from both lists, which shows that the device task
				// was task 2.
				sims.SetTaskResult(Hhu, Ip, new HhuTaskResult { TaskId = 2, Result = true, Response = new byte[] { 9, 8 } });
				Assert.Equal(new long[] { 1 }, sims.GetHhuTasks(Hhu, Ip).Tasks.Select(t => t.Id));
				Assert.Empty(sims.GetDeviceTasks(Hhu, Ip, "ADD0000000002").Tasks);
				var output = standIn.Output();
				Assert.Contains("Event AB01 10.0.0.7 RM ADD0000000001 0 associated", output);
				Assert.Contains("Result AB01 10.0.0.7 2 True  09-08", output);
			}
		}

		[Fact]
		public void EachCallSendsTheUriAndBodyOfItsContract()
		{
			// The listener answers every request with 404, so every call throws, and the test sees
			// exactly what the plugin sent without relying on response parsing.
			using (var listener = new HttpListener())
			{
				var port = HostRunner.FreePort();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				var sims = LoadPlugin(port);
				Func<Action, string> sent = call =>
				{
					string got = null;
					// The accept is queued before the call runs, and serve.Wait after
					// Assert.Throws ensures got is written before it is returned.
					var serve = listener.GetContextAsync().ContinueWith(t =>
					{
						var rq = t.Result.Request;
						got = rq.HttpMethod + " " + rq.RawUrl + " " + new StreamReader(rq.InputStream).ReadToEnd();
						t.Result.Response.StatusCode = 404;
						t.Result.Response.Close();
					});
					Assert.Throws<WebApiException>(call);
					serve.Wait();
					return got;
				};
				// A fixed time makes the serialized EventDateTime predictable.
				var when = new DateTime(2024, 5, 6, 7, 8, 9);
				Assert.Equal("GET /Hhu/AB01/Contexts/ADD0000000001?ip=10.0.0.7&cli=1 ", sent(() => sims.GetContext(Hhu, Ip, Meter, 1)));
				// The test does not supply the ip value for this overload, so only its shape is
				// matched.
				Assert.Matches("^GET /Hhu/D028064C924BD951F799CF827740AD3A82760D824033F3E9A3CB47635F7D3041/Contexts/ADD0000000001\\?ip=[0-9.]+&cli=16 $",
					sent(() => ((IWebApiServiceClient)sims).GetContext(Meter, 16)));
				Assert.Equal("POST /Hhu/AB01/Events?ip=10.0.0.7 <HhuEvent xmlns=\"http://tempuri.org/\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
					"<Action/><EventDateTime>2024-05-06T07:08:09</EventDateTime><Ldn>ADD0000000001</Ldn><Message>m</Message><PluginName>P</PluginName></HhuEvent>",
					sent(() => sims.WriteEvent(Hhu, Ip, new HhuEvent { PluginName = "P", Ldn = Meter, Message = "m", EventDateTime = when })));
				Assert.Equal("GET /Hhu/AB01/Tasks/Pending?ip=10.0.0.7 ", sent(() => sims.GetHhuTasks(Hhu, Ip)));
				Assert.Equal("GET /Hhu/AB01/Tasks/Pending/ADD0000000001?ip=10.0.0.7 ", sent(() => sims.GetDeviceTasks(Hhu, Ip, Meter)));
				Assert.Equal("POST /Hhu/AB01/Tasks/Result?ip=10.0.0.7 <HhuTaskResult xmlns=\"http://tempuri.org/\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
					"<ErrorDetails>no answer</ErrorDetails><Response i:nil=\"true\"/><Result>false</Result><TaskId>5</TaskId></HhuTaskResult>",
					sent(() => sims.SetTaskResult(Hhu, Ip, new HhuTaskResult { TaskId = 5, ErrorDetails = "no answer" })));
			}
		}

		/// <summary>Loads the plugin of the shipped config as the host does, its BaseUri on the port.</summary>
		private static IWebApiService LoadPlugin(int port)
		{
			// The assert pins the shipped BaseUri, so any change to the config fails here before
			// reflection swaps in the test's port.
			return new PluginLoader(dllPath: "Add.SIMS.WebApi.Client.dll", configure: cfg =>
			{
				Assert.Equal("http://127.0.0.1:8080", cfg.GetType().GetProperty("BaseUri").GetValue(cfg));
				cfg.GetType().GetProperty("BaseUri").SetValue(cfg, "http://127.0.0.1:" + port);
			}).Get<IWebApiService>();
		}

		/// <summary>
		/// Gives uppercase hex with no separators; for example, bytes {9, 8} give "0908".
		/// </summary>
		private static string Hex(System.Collections.Generic.IEnumerable<byte> b) => BitConverter.ToString(b.ToArray()).Replace("-", "");

		/// <summary>mono SimsStandIn.exe PORT, stopped by closing its input.</summary>
		private sealed class StandIn : IDisposable
		{
			/// <summary>
			/// The port is picked when the instance is created and is passed to the process as its
			/// only argument.
			/// </summary>
			public readonly int Port = HostRunner.FreePort();
			private readonly Process _p;
			private readonly StringBuilder _out = new StringBuilder();

			public StandIn()
			{
				var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimsStandIn.exe");
				_p = Process.Start(new ProcessStartInfo("mono", exe + " " + Port)
					{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
				// ReadLine blocks until the banner appears, so no call is made before the process
				// has started.
				Assert.StartsWith("SIMS stand-in on", _p.StandardOutput.ReadLine());
			}

			public string Output()
			{
				// ReadToEnd returns only when the process closes its output, so closing input
				// first is what lets it end instead of blocking.
				_p.StandardInput.Close();
				_out.Append(_p.StandardOutput.ReadToEnd());
				return _out.ToString();
			}

			public void Dispose()
			{
				// Output may already have ended the process; otherwise the process gets the same
				// input close and up to ten seconds to exit.
				if (!_p.HasExited)
				{
					_p.StandardInput.Close();
					_p.WaitForExit(10000);
				}
				_p.Dispose();
			}
		}
	}
}
