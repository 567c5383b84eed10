/*
 * Copies the built product folder, found by walking up from the test's base directory to the first
 * folder holding out/FrameWorkCon.exe, into a new temporary folder without its LOG folders. It
 * then runs FrameWorkCon.exe there under mono and returns the exit code and output as a
 * HostResult. Dispose deletes the copy and ignores any failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Add.Tests
{
	/// <summary>
	/// A copy of the product folder out/ in a temporary folder, where the real host
	/// (mono FrameWorkCon.exe) is run as a user runs it.
	/// </summary>
	public sealed class HostRunner : IDisposable
	{
		public static readonly string ProductDir = FindProductDir();

		/// <summary>
		/// The GUID in format N gives 32 hex digits without hyphens, so each instance gets its own
		/// folder.
		/// </summary>
		public string Dir { get; } = Path.Combine(Path.GetTempPath(), "fwc-" + Guid.NewGuid().ToString("N"));

		public HostRunner()
		{
			Copy(ProductDir, Dir);
		}

		public string Path2(params string[] parts) => Path.Combine(new[] { Dir }.Concat(parts).ToArray());

		public HostResult Run(params string[] args) => RunWithInput(null, args);

		public HostResult RunWithInput(string input, params string[] args)
		{
			var psi = new ProcessStartInfo("mono", "FrameWorkCon.exe " + string.Join(" ", args.Select(Quote)))
			{
				WorkingDirectory = Dir,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true,
			};
			using (var p = Process.Start(psi))
			{
				// Standard error is drained in the background while standard output is read, so a
				// full error pipe cannot stall the process.
				var err = p.StandardError.ReadToEndAsync();
				if (input != null)
					p.StandardInput.Write(input);
				// Input is closed in every case, so a command that reads it sees end of stream
				// instead of waiting.
				p.StandardInput.Close();
				var output = p.StandardOutput.ReadToEnd();
				if (!p.WaitForExit(120000))
				{
					p.Kill();
					throw new TimeoutException("FrameWorkCon.exe did not end: " + output);
				}
				// Error text is appended after all of standard output, not interleaved.
				return new HostResult(p.ExitCode, output + err.Result);
			}
		}

		/// <summary>A TCP port on 127.0.0.1 that is free now.</summary>
		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public string Log(string name = "FrameWorkCon") => File.ReadAllText(Path2("LOG", name + ".log"));

		public void Dispose()
		{
			try { Directory.Delete(Dir, true); } catch { }
		}

		/// <summary>
		/// Only empty or space-holding arguments are quoted: IEC 62056-46 TCP becomes one quoted
		/// argument, while -T:N stays bare.
		/// </summary>
		private static string Quote(string a) => a.Length == 0 || a.Contains(' ') ? "\"" + a + "\"" : a;

		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			// The LOG filter applies at every level of the recursion.
			foreach (var d in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "LOG"))
				Copy(d, Path.Combine(to, Path.GetFileName(d)));
		}

		private static string FindProductDir()
		{
			for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			{
				var o = Path.Combine(d.FullName, "out");
				if (File.Exists(Path.Combine(o, "FrameWorkCon.exe")))
					return o;
			}
			throw new InvalidOperationException("out/FrameWorkCon.exe not found: build first");
		}
	}

	public sealed class HostResult
	{
		public HostResult(int exitCode, string output)
		{
			ExitCode = exitCode;
			Output = output;
		}

		public int ExitCode { get; }
		public string Output { get; }

		public override string ToString() => "exit " + ExitCode + ":\n" + Output;
	}
}
