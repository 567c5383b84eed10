/*
 * Runs the host's image transfer commands against the meter of a MeterStandInRunner on a copied
 * product folder, then checks the host's output and the meter's log. Run wraps each command list
 * in the TCP transport options, with -RM:Connect before and -RM:Disconnect after, so every list
 * runs within one connection. File writes an image into the copy, and Activated builds the meter's
 * log line for an image.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The console image transfer (prefix IT) as a user runs it: mono out/FrameWorkCon.exe against the
	/// meter stand-in, whose log tells what it received, activated and scheduled.
	/// </summary>
	public class ImageTransferTests
	{
		// an image for the stand-in's meter (passport: type 1010, sub type 2, hardware 0, software 1)
		private static readonly byte[] Fitting = ImageTransferRulesTests.Image(1000, 0, 1010, 2, 0, 0, 5);

		private static HostResult Run(HostRunner h, MeterStandInRunner meter, params string[] args)
		{
			return h.Run(new[] { "-T:N", "IEC 62056-46 TCP", "-T:Address", "127.0.0.1", "-T:Port", meter.Port.ToString(), "-RM:Connect" }
				.Concat(args).Concat(new[] { "-RM:Disconnect" }).ToArray());
		}

		/// <summary>
		/// The bare name is enough because the host runs with the copy as its working directory.
		/// </summary>
		private static string File(HostRunner h, string name, byte[] image)
		{
			System.IO.File.WriteAllBytes(h.Path2(name), image);
			return name;
		}

		private static string Activated(byte[] image)
		{
			// BitConverter gives uppercase hex pairs joined by hyphens; dropping the hyphens
			// leaves 32 digits.
			using (var md5 = MD5.Create())
				return "image activated: " + image.Length + " bytes, MD5 " + BitConverter.ToString(md5.ComputeHash(image)).Replace("-", "");
		}

		[Fact]
		public void UnicastTransferVerifiesAndActivatesTheImage()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				var r = Run(h, meter, "-IT:Img", File(h, "image.bin", Fitting), "-IT:Run");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains("Image Transfer complete", r.Output);
				Assert.Contains(Activated(Fitting), meter.Output);
			}
		}

		[Fact]
		public void ZipImageIsTransferredFromTheArchive()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				// Disposing the zip stream completes the archive before the host reads it.
				using (var zip = new ZipOutputStream(System.IO.File.Create(h.Path2("image.zip"))))
				{
					zip.PutNextEntry(new ZipEntry("firmware.bin"));
					zip.Write(Fitting, 0, Fitting.Length);
				}
				var r = Run(h, meter, "-IT:Img", "image.zip", "-IT:Run");
				Assert.True(r.ExitCode == 0, r.ToString());
				Assert.Contains(Activated(Fitting), meter.Output);
			}
		}

		[Fact]
		public void ActivationDateIsScheduledInTheMeter()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				// The date is given as 2030.01.01 and 12:00 and appears in the meter's log as
				// 2030-01-01 12:00.
				var r = Run(h, meter, "-IT:Img", File(h, "image.bin", Fitting), "-IT:Act", "2030.01.01", "12:00", "-IT:Run");
				Assert.True(r.ExitCode == 0, r.ToString());
				var log = meter.Output;
				Assert.Contains("activation schedule execution time 2030-01-01 12:00", log);
				Assert.Contains("image transfer status 3", log);   // verified
				Assert.DoesNotContain("image transfer status 5", log);   // not activated
			}
		}

		[Fact]
		public void StopAfterActivationStartDoesNotWaitForIt()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				var r = Run(h, meter, "-IT:SA", "-IT:Img", File(h, "image.bin", Fitting), "-IT:Run");
				Assert.True(r.ExitCode == 0, r.ToString());
				var log = meter.Output;
				Assert.Contains("image transfer status 5", log);   // activation initiated
				Assert.DoesNotContain("image activated", log);
			}
		}

		[Fact]
		public void CheckImageTakesAnImageForTheDeviceTypeOnly()
		{
			using (var meter = new MeterStandInRunner())
			using (var h = new HostRunner())
			{
				var other = ImageTransferRulesTests.Image(1000, 0, 1010, 3, 0, 0, 5);   // another sub type
				// -IT:CI and both image runs share one host invocation; the second image, with sub
				// type 3, is refused, and the invocation ends with exit code 4.
				var r = Run(h, meter, "-IT:CI", "-IT:Img", File(h, "image.bin", Fitting), "-IT:Run",
					"-IT:Img", File(h, "other.bin", other), "-IT:Run");
				Assert.True(r.ExitCode == 4, r.ToString());
				Assert.Contains("Inappropriate 'other.bin' image!", r.Output);
				var log = meter.Output;
				Assert.Contains(Activated(Fitting), log);
				// Splitting on the phrase yields one more part than it has occurrences, so 2 parts
				// mean exactly one activation.
				Assert.Equal(1, log.Split(new[] { "image activated" }, StringSplitOptions.None).Length - 1);   // the refused image does not send the previous one again
				Assert.DoesNotContain(Activated(other), log);

				// A new invocation repeats -IT:CI, and this run must fail before any transfer
				// starts.
				r = Run(h, meter, "-IT:CI", "-IT:Img", File(h, "usb.bin", ImageTransferRulesTests.Image(1000, 0, 7009)), "-IT:Run");   // a USB image: the type has no USB object
				Assert.True(r.ExitCode == 4, r.ToString());
				Assert.Contains("Get USB version failed: not supported by device type!", r.Output);
				Assert.DoesNotContain("TransferIsRunning = True", r.Output);
			}
		}

		[Fact]
		public void MissingOrInvalidImageIsRefused()
		{
			using (var h = new HostRunner())
			{
				// No transport options are given; the missing file is reported with exit code 4.
				var r = h.Run("-IT:Img", "nosuch.bin", "-IT:Run");
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("nosuch.bin", r.Output);
				Assert.Contains("IT ERROR:   Image Transfer error", r.Output);

				r = h.Run("-IT:Img", File(h, "bad.bin", ImageTransferRulesTests.Image(1000, 4, 1010)), "-IT:Run");   // version 4
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("Image Identification not valid!", r.Output);
				Assert.DoesNotContain("Started", r.Output);   // no transfer of what was loaded before
			}
		}

		[Fact]
		public void RunWithoutAConnectedMeterReportsTheError()
		{
			using (var h = new HostRunner())
			{
				// Without -RM:Connect, the transfer has no connected device.
				var r = h.Run("-IT:Img", File(h, "image.bin", Fitting), "-IT:Run");
				Assert.Equal(4, r.ExitCode);
				Assert.Contains("device is not connected", r.Output);
			}
		}
	}
}
