using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The broadcast image transfer (-IT:B) as a user runs it against the meter stand-in: the blocks go
	/// unconfirmed, in UI frames from the pre-established broadcast client (102), and are not answered.
	/// </summary>
	public class BroadcastImageTransferTests
	{
		[Fact]
		public void BroadcastTransferSendsTheBlocksUnansweredAndActivatesTheImage()
		{
			var image = ImageTransferRulesTests.Image(1000, 0, 1010, 2, 0, 0, 5);   // 16 blocks of 64 bytes
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				System.IO.File.WriteAllBytes(h.Path2("image.bin"), image);
				var r = h.Run("-T:N", "IEC 62056-46 TCP", "-T:Address", "127.0.0.1", "-T:Port", meter.Port.ToString(),
					"-RM:Connect", "-IT:Img", "image.bin", "-IT:B", "-IT:Run", "-RM:Disconnect");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("Image Transfer complete", r.Output);
				// Carriage returns are dropped so the "\n" patterns below match whatever line
				// ending the log uses.
				var log = meter.Output.Replace("\r", "");
				// Each of the 16 blocks must show as a UI frame followed by an ActionRequest, both
				// from the broadcast client 102.
				Assert.Equal(16, Regex.Matches(log, "<- UI from client 102\n<- ActionRequest from client 102\n").Count);
				// No ActionRequest from client 102 may be followed by a line the meter sends
				// ("->"), since broadcast blocks get no answer.
				Assert.DoesNotContain("<- ActionRequest from client 102\n->", log);
				// The meter log prints the MD5 as uppercase hex without dashes, so BitConverter's
				// dashes are removed.
				using (var md5 = MD5.Create())
					Assert.Contains("image activated: 1000 bytes, MD5 " + BitConverter.ToString(md5.ComputeHash(image)).Replace("-", ""), log);
			}
		}
	}
}
