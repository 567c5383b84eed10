using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Add.Tests
{
	/// <summary>
	/// The meter stand-in (stubs/MeterStandIn) run as a process on a free loopback port, with optional
	/// settings lines; Output holds what it logged.
	/// </summary>
	public sealed class MeterStandInRunner : IDisposable
	{
		private readonly Process _process;
		private readonly StringBuilder _output = new StringBuilder();
		private readonly string _settings;

		public int Port { get; }

		public MeterStandInRunner(params string[] settings)
		{
			var exe = Path.Combine(Path.GetDirectoryName(HostRunner.ProductDir), "stubs", "MeterStandIn", "bin", "MeterStandIn.exe");
			var args = "\"" + exe + "\" 0";
			if (settings.Length > 0)
			{
				_settings = Path.GetTempFileName();
				File.WriteAllLines(_settings, settings);
				args += " \"" + _settings + "\"";
			}
			_process = Process.Start(new ProcessStartInfo("mono", args)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardInput = true,
			});
			var first = _process.StandardOutput.ReadLine();
			if (first == null || !first.StartsWith("listening on "))
			{
				Dispose();
				throw new InvalidOperationException("MeterStandIn did not start: " + first);
			}
			// The port is what follows the last colon of the "listening on" line.
			Port = int.Parse(first.Split(':').Last());
			new Thread(() =>
			{
				string line;
				while ((line = _process.StandardOutput.ReadLine()) != null)
					lock (_output) _output.AppendLine(line);
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// What the stand-in logged so far (after a short wait for its last lines).
		/// </summary>
		public string Output
		{
			get
			{
				// Lines arrive on the reader thread; the wait lets the last ones land before the
				// copy.
				Thread.Sleep(200);
				lock (_output)
					return _output.ToString();
			}
		}

		public void Dispose()
		{
			// Kill throws InvalidOperationException when the process has already exited, and that
			// case is ignored.
			try { _process.Kill(); } catch (InvalidOperationException) { }
			_process.Dispose();
			if (_settings != null)
				File.Delete(_settings);
		}
	}
}
