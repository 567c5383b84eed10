// Stands in for a DLMS/COSEM electricity meter (a device) for FrameWorkCon's tests and trials:
// it listens on 127.0.0.1:<port> and speaks HDLC (IEC 62056-46) frames straight over TCP
// (HdlcLink), carrying the COSEM APDUs that its application layer answers (CosemServer).
//   mono MeterStandIn.exe <port> [settings]
// Port 0 takes a free port; the first line printed names the port. Every frame and APDU is logged to stdout.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeterStandIn
{
	public static class Program
	{
		private static readonly object LogLock = new object();

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: MeterStandIn.exe <port> [settings]");
				return 2;
			}
			var settings = Settings.Load(args.Length > 1 ? args[1] : null);
			var meter = new CosemServer(settings);
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Log("listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => new HdlcLink(client, settings, meter).Run()) { IsBackground = true }.Start();
			}
		}

		public static void Log(string format, params object[] args)
		{
			lock (LogLock)
			{
				Console.WriteLine(format, args);
				Console.Out.Flush();
			}
		}
	}
}
