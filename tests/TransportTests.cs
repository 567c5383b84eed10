/*
 * Drives the transport plugins in two ways: in-process through PluginLoader, and out of process
 * through HostRunner command-line runs. In-process tests cast the loaded IConsolePlugin to
 * ITransport, set options with RunCommand and call BeginConnect. They then wait on the Events
 * helper's AutoResetEvents for the asynchronous Connected, Received and Disconnected callbacks.
 * MeterStandInRunner supplies a peer with configurable link limits, and its printed log is checked
 * for the frames exchanged. Host runs check the help text and the exit codes: 0 on success and 3
 * on bad names, arguments or commands.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The IEC 62056-46 transports (007, 008) and ConsoleTransport (006, prefix T): through the host
	/// (mono out/FrameWorkCon.exe) and, for the meter connection, through the plugins as the host loads them.
	/// </summary>
	[Collection("Plugins loaded in this process")]
	public class TransportTests
	{
		// AARQ of the lowest level (LN referencing, no ciphering): conformance 00 7E 1F, max PDU 0x04B0
		private static readonly byte[] Aarq =
		{
			0x60, 0x1D, 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0xBE, 0x10, 0x04, 0x0E,
			0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, 0x00, 0x7E, 0x1F, 0x04, 0xB0
		};
		/// <summary>
		/// Release request sent after an accepted Aarq; the answer must decode as a
		/// CosemReleaseResponseApdu.
		/// </summary>
		private static readonly byte[] Rlrq = { 0x62, 0x03, 0x80, 0x01, 0x00 };

		/// <summary>
		/// Handlers are attached in the constructor, before any BeginConnect, so no early Connected
		/// or Disconnected callback is missed.
		/// </summary>
		private sealed class Events
		{
			/// <summary>
			/// Each Set releases exactly one WaitOne, so every exchange waits for its own answer
			/// rather than an earlier one.
			/// </summary>
			public readonly AutoResetEvent Connected = new AutoResetEvent(false), Disconnected = new AutoResetEvent(false), Received = new AutoResetEvent(false);
			public OnConnectedEventArgs ConnectedArgs;
			/// <summary>
			/// Data holds only the latest payload; Exchange decodes it right after Received is
			/// signalled.
			/// </summary>
			public byte[] Data;

			public Events(ITransport t)
			{
				t.Connected += (s, e) => { ConnectedArgs = e; Connected.Set(); };
				t.Disconnected += (s, e) => Disconnected.Set();
				t.Received += (s, e) => { Data = e.Data; Received.Set(); };
			}

			public CosemApdu Exchange(ITransport t, byte[] request)
			{
				t.Send(request, false);
				// A missing answer fails after twenty seconds with "no answer" instead of hanging
				// the run.
				Assert.True(Received.WaitOne(20000), "no answer");
				return CosemApdu.Decode(Data);
			}
		}

		[Fact]
		public void TcpTransportConnectsAssociatesAndDisconnects()
		{
			// frames of at most 32 bytes: the AARE comes in two segments, and the AARQ too, in a window of 2
			using (var meter = new MeterStandInRunner("MaxInfoLengthTransmit = 32", "MaxInfoLengthReceive = 32", "WindowSizeReceive = 2"))
			{
				// The ?. sets TxWindowSize to 2 only on configs that have the property and skips
				// the others.
				var plugins = new PluginLoader(configure: c => c.GetType().GetProperty("TxWindowSize")?.SetValue(c, 2u));
				var console = plugins.Get<IConsolePlugin>();
				var t = (ITransport)console;
				var events = new Events(t);
				Assert.True(console.RunCommand("Port", new[] { meter.Port.ToString() }, false));
				t.BeginConnect(TransportFlags.Empty);
				Assert.True(events.Connected.WaitOne(20000), plugins.Log);

				var aare = (CosemOpenResponseApdu)events.Exchange(t, Aarq);
				Assert.Equal(AssociationResult.Accepted, aare.AssociationResult);
				// The negotiated conformance must equal 0x001E1D, narrower than the 00 7E 1F
				// proposed in Aarq.
				Assert.Equal((CosemInitiateConformanceFlags)0x001E1D, aare.InitiateResponseApdu.NegotiatedConformance);
				Assert.IsType<CosemReleaseResponseApdu>(events.Exchange(t, Rlrq));

				// another client on the same connection: DISC, then SNRM from client 1
				((IMultiClientTransport)console).ClientId = 1;
				aare = (CosemOpenResponseApdu)events.Exchange(t, Aarq);
				Assert.Equal(AssociationResult.Accepted, aare.AssociationResult);

				// Client 1 is never released explicitly; the meter log shows its association
				// ending only when the connection closes.
				t.BeginDisconnect();
				Assert.True(events.Disconnected.WaitOne(20000));
				var log = meter.Output;
				// The UA line echoes the limits handed to MeterStandInRunner.
				Assert.Contains("-> UA: max info length tx 32 rx 32, window tx 1 rx 2", log);
				Assert.Contains("client 16 associated", log);
				Assert.Contains("association of client 16 released", log);
				// Carriage returns are stripped so that the multi-line sequences match whatever
				// line endings the log uses.
				Assert.Contains("<- DISC from client 16\n-> UA, disconnected\n<- SNRM from client 1\n", log.Replace("\r", ""));
				Assert.Contains("client 1 associated", log);
				Assert.Contains("<- DISC from client 1\n-> UA, disconnected\nconnection closed\nassociation of client 1 released", log.Replace("\r", ""));
			}
		}

		[Fact]
		public void TcpTransportReportsARefusedConnection()
		{
			// The free port has nothing listening, so BeginConnect must end in Disconnected with
			// Connected never firing, and the socket error must be logged.
			var plugins = new PluginLoader();
			var console = plugins.Get<IConsolePlugin>();
			var t = (ITransport)console;
			var events = new Events(t);
			Assert.True(console.RunCommand("Port", new[] { HostRunner.FreePort().ToString() }, false));
			t.BeginConnect(TransportFlags.Empty);
			Assert.True(events.Disconnected.WaitOne(20000));
			Assert.Null(events.ConnectedArgs);
			Assert.Contains("WriteException SocketException", plugins.Log);
		}

		[Fact]
		public void TcpTransportReportsAConnectionThePeerClosed()
		{
			var plugins = new PluginLoader();
			var console = plugins.Get<IConsolePlugin>();
			var t = (ITransport)console;
			var events = new Events(t);
			using (var meter = new MeterStandInRunner())
			{
				Assert.True(console.RunCommand("Port", new[] { meter.Port.ToString() }, false));
				t.BeginConnect(TransportFlags.Empty);
				Assert.True(events.Connected.WaitOne(20000), plugins.Log);
			}   // the meter ends: it closes the idle connection
			// No BeginDisconnect is issued here, so Disconnected can only come from the transport
			// noticing that the peer closed the socket.
			Assert.True(events.Disconnected.WaitOne(20000), plugins.Log);
			Assert.Contains("Connection closed by the peer", plugins.Log);
		}

		[Fact]
		public void ModeSetThroughTheConsoleReachesTheTransport()
		{
			var plugins = new PluginLoader();
			var console = plugins.Get<IConsolePlugin>();
			var t = (ITransport)console;
			var events = new Events(t);
			var port = HostRunner.FreePort();
			// Mode accepts Server and rejects an unknown name by returning false; the rejected
			// call leaves Server in place, as ConnectedArgs.Mode later shows.
			Assert.True(console.RunCommand("Mode", new[] { "Server" }, false));
			Assert.True(console.RunCommand("ListenerPort", new[] { port.ToString() }, false));
			Assert.False(console.RunCommand("Mode", new[] { "Nothing" }, false));
			t.BeginConnect(TransportFlags.Empty);
			Assert.True(events.Connected.WaitOne(20000), plugins.Log);
			Assert.Equal(TransportMode.Server, events.ConnectedArgs.Mode);
			using (var c = new TcpClient())
				c.Connect(IPAddress.Loopback, port);   // it listens for the meter's notifications
			// The client connection above succeeds only if the transport is listening on
			// ListenerPort.
			t.BeginDisconnect();
			Assert.True(events.Disconnected.WaitOne(20000));
		}

		[Fact]
		public void TransportCommandsThroughTheHost()
		{
			using (var h = new HostRunner())
			{
				// -T:h prints each loaded transport's help and exits with 0.
				var r = h.Run("-T:h");
				Assert.Equal(0, r.ExitCode);
				Assert.Contains("For transport <IEC 62056-46 TCP>", r.Output);
				Assert.Contains("-T:Port Value - configure transport", r.Output);

				// -T:DeviceSerialFilter given with no value is still accepted.
				r = h.Run("-T:N", "IEC 62056-46 TCP", "-T:Port", "4061", "-T:Address", "127.0.0.1", "-T:DeviceSerialFilter");
				Assert.Equal(0, r.ExitCode);

				r = h.Run("-T:N", "nosuch");
				// Exit code 3 covers an unknown transport name, an invalid argument value and an
				// unknown command.
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Transport <nosuch> Not found. Available transport names:\n    IEC 62056-46 TCP", r.Output.Replace("\r", ""));

				r = h.Run("-T:Port", "x");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Invalid argument for command <Port>", r.Output);
				// Two values for Port are rejected by argument count; this run's exit code is not
				// checked.
				r = h.Run("-T:Port", "1", "2");
				Assert.Contains("Invalid arguments for command <Port>. Expected one argument.", r.Output);
				r = h.Run("-T:Nosuch", "1");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Unkown command Nosuch", r.Output);
			}
		}

		[Fact]
		public void SerialDirectAndCsdTransportsLoadAndStart()
		{
			using (var h = new HostRunner())
			{
				// -n selects the FrameWorkConSerial config and -l writes the log to serial.log,
				// which is read back below.
				var r = h.Run("-n", "FrameWorkConSerial", "-l", "serial.log", "-T:h", "-T:N", "IEC 62056-46 CSD", "-T:h");
				Assert.Equal(0, r.ExitCode);
				Assert.Contains("For transport <IEC 62056-46>\n    -T:ComPort Value", r.Output.Replace("\r", ""));
				Assert.Contains("For transport <IEC 62056-46 CSD>\n    -T:ComPort Value - configure transport\n    -T:PhoneNumber", r.Output.Replace("\r", ""));
				var log = System.IO.File.ReadAllText(h.Path2("serial.log"));
				// Each of the three plugins must log its own Started line carrying the same
				// version text.
				foreach (var name in new[] { "Iec6205646TransportPlugin", "Iec6205646DirectTransportPlugin", "Iec6205646CsdTransportPlugin" })
					Assert.Contains("<mod:" + name + "/:mod>Iec46Transport V7.0 (0.0.0.0) Started", log);
				Assert.DoesNotContain("Invalid settings", log);

				// the check pass looks PhoneNumber up on the transport -T:N names; the config loads RM and IT too
				r = h.Run("-n", "FrameWorkConSerial", "-T:N", "IEC 62056-46 CSD", "-T:PhoneNumber", "0123", "-RM:h", "-IT:h");
				// Passing r.ToString() as the message shows the whole run when the exit code is
				// not 0.
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("-RM:Connect", r.Output);
				Assert.Contains("-IT:Run", r.Output);
				// Password is not a CSD command, so the same check rejects it with exit code 3.
				r = h.Run("-n", "FrameWorkConSerial", "-T:N", "IEC 62056-46 CSD", "-T:Password", "x");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Unkown command Password", r.Output);
			}
		}
	}
}
