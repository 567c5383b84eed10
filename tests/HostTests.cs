/*
 * Runs the real host on a fresh copied product folder per test and checks exit codes and printed
 * or logged text. The exit codes seen are 0 on success, 1 when start fails, 2 for an argument
 * without a leading dash, and 3 for bad command arguments, unknown commands or unknown prefixes.
 */
using System.IO;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The console host's own jobs, through mono out/FrameWorkCon.exe.
	/// </summary>
	public class HostTests
	{
		[Fact]
		public void StartsAndStopsWithTheShippedConfigAndWritesItsLog()
		{
			using (var h = new HostRunner())
			{
				var r = h.Run();
				Assert.Equal(0, r.ExitCode);
				// A run without arguments still prints both separator lines and the success
				// result.
				Assert.Contains("----------------------------------------", r.Output);
				Assert.Contains("========================================", r.Output);
				Assert.Contains("Result - 0 (Success)", r.Output);
				var log = h.Log();
				Assert.Contains("Started", log);
				Assert.Contains("Finish", log);
			}
		}

		[Fact]
		public void HelpListsOptionsPluginsAndResults()
		{
			using (var h = new HostRunner())
			{
				var r = h.Run("-h");
				Assert.Equal(0, r.ExitCode);
				Assert.Contains("-ss - Allow to load and save settings in file", r.Output);
				Assert.Contains("Available plugins (", r.Output);
				Assert.Contains("4 - RunCommandError", r.Output);
			}
		}

		[Fact]
		public void MsgPrintsItsArgumentsAndWantsOne()
		{
			using (var h = new HostRunner())
			{
				var r = h.Run("-msg", "first", "second");
				Assert.Equal(0, r.ExitCode);
				// Carriage returns are dropped so the check holds for either line ending; each
				// argument is printed on its own line.
				Assert.Contains("first\nsecond\n", r.Output.Replace("\r", ""));
				r = h.Run("-msg");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Invalid arguments for command <msg>", r.Output);
			}
		}

		[Fact]
		public void SleepTakesSecondsAndRefusesOthers()
		{
			using (var h = new HostRunner())
			{
				var r = h.Run("-sleep", "1");
				Assert.Equal(0, r.ExitCode);
				Assert.Contains("Sleep 1 sec", r.Output);
				r = h.Run("-sleep", "x");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("Invalid timeout <x>", r.Output);
			}
		}

		[Fact]
		public void WkWaitsForAKey()
		{
			using (var h = new HostRunner())
			{
				// The key is fed on standard input, which HostRunner then closes.
				var r = h.RunWithInput("k", "-wk", "Press");
				Assert.Equal(0, r.ExitCode);
				Assert.Contains("Press", r.Output);
			}
		}

		[Fact]
		public void BadArgumentsCommandsAndPrefixesAreRefused()
		{
			using (var h = new HostRunner())
			{
				Assert.Equal(2, h.Run("word").ExitCode);
				var r = h.Run("-nosuch");
				Assert.Equal(3, r.ExitCode);
				// The text must match the host's own spelling.
				Assert.Contains("Unkown command nosuch", r.Output);
				r = h.Run("-XX:cmd");
				Assert.Equal(3, r.ExitCode);
				Assert.Contains("ConsolePlugin XX not found", r.Output);
			}
		}

		[Fact]
		public void NameLogPluginPathAndSettingsOptions()
		{
			using (var h = new HostRunner())
			{
				// -n: another config; its plugin is looked for in the -p folder.
				File.WriteAllText(h.Path2("other.exe.cfg"),
					"<ArrayOfPluginInfo><PluginInfo><DisplayName>P</DisplayName><DllPath>P.dll</DllPath>" +
					"<PluginTypeName>P.Plugin</PluginTypeName></PluginInfo></ArrayOfPluginInfo>");
				File.Copy(h.Path2("FrameWorkCon.log.cfg"), h.Path2("other.log.cfg"));
				// -n selects other.exe.cfg with the copied log config, -l moves the log to
				// mine.log, -p makes plugins the folder P.dll is looked for in, and -ss leaves
				// other.Settings; the plugin fails to load, yet the run still ends with 0.
				var r = h.Run("-n", "other", "-l", "mine.log", "-p", "plugins", "-ss");
				Assert.Equal(0, r.ExitCode);
				var log = File.ReadAllText(h.Path2("mine.log"));
				Assert.Contains("other.exe.cfg", log);
				Assert.Contains("Load File Exception P <" + Path.Combine(h.Dir, "plugins", "P.dll"), log);
				Assert.True(File.Exists(h.Path2("other.Settings")));

				// without the config of that name, the start fails
				r = h.Run("-n", "missing");
				Assert.Equal(1, r.ExitCode);
				Assert.Contains("LoadPlugins Error", r.Output);
			}
		}
	}
}
