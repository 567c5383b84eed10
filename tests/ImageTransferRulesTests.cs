/*
 * Checks the parts the image transfer is built from, with no host or meter. Image builds a test
 * image with a known identification, ImageReader splits it into blocks, and IdentificationClass
 * classifies it. ImageTransfer sends missing blocks to FakeRequestManager, which acts as request
 * manager, logger and device manager at once. FakeRequestManager only records and queues requests,
 * and Pump answers them later in order, so the transfer's follow-up requests join the same queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Add.ImageFileReader;
using Add.ImageTransferCli.Logic;
using Add.Transfering;
using DorlaNex.Common.Types;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The rules the image transfer rests on: reading an image in blocks, the image identification,
	/// and the completeness check that picks the missing blocks.
	/// </summary>
	public class ImageTransferRulesTests
	{
		/// <summary>An image of <paramref name="length"/> bytes whose identification (16 bytes at offset 6)
		/// has the given version, device type, subtype, hardware config and soft version range.</summary>
		public static byte[] Image(int length, byte version, ushort devType, byte subType = 0, uint hardConfig = 0, byte minSoft = 0, byte maxSoft = 255)
		{
			// Filler byte i is the low byte of i * 7 + 1, so 0 gives 1, 1 gives 8, and 37 gives
			// 260, stored as 4.
			var image = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
			// Identification bytes: 0 version, 1 and 2 device type, 3 subtype, 4 to 7 hardware
			// config, 10 and 11 the soft version range, the rest zero, all in machine byte order.
			// Copied to image bytes 6 to 21, it leaves 22 to 37 as filler, which
			// GetImageToActivateInfo returns as the signature.
			var id = new byte[16];
			id[0] = version;
			BitConverter.GetBytes(devType).CopyTo(id, 1);
			id[3] = subType;
			BitConverter.GetBytes(hardConfig).CopyTo(id, 4);
			id[10] = minSoft;
			id[11] = maxSoft;
			id.CopyTo(image, 6);
			return image;
		}

		/// <summary>
		/// 50 bytes in blocks of 16 give full blocks 0 to 2 and a block 3 with the last 2 bytes,
		/// after which IsLastBlock turns true; GetImageBlock and a new StartRead then reach earlier
		/// blocks by number.
		/// </summary>
		[Fact]
		public void ImageReaderReadsBlocksInOrderAndByNumber()
		{
			var image = Image(50, 0, 120);
			var reader = new ImageReader(new MemoryStream(image));

			var block = reader.StartRead(16, 0);
			Assert.Equal(image.Take(16), block.image_block_value);
			Assert.False(reader.IsLastBlock());
			Assert.Equal(image.Skip(16).Take(16), reader.GetNextImageBlock().image_block_value);
			Assert.Equal(image.Skip(32).Take(16), reader.GetNextImageBlock().image_block_value);
			block = reader.GetNextImageBlock();
			Assert.Equal(3u, block.image_block_number);
			Assert.Equal(image.Skip(48), block.image_block_value);
			Assert.True(reader.IsLastBlock());

			Assert.Equal(image.Skip(16).Take(16), reader.GetImageBlock(1, 16).image_block_value);
			Assert.Equal(image.Skip(48), reader.GetImageBlock(3, 16).image_block_value);
			block = reader.StartRead(16, 2);
			Assert.Equal(image.Skip(32).Take(16), block.image_block_value);

			var info = reader.GetImageToActivateInfo();
			Assert.Equal(50u, info.image_size);
			Assert.Equal(image.Skip(6).Take(16), info.image_identification);
			Assert.Equal(image.Skip(22).Take(16), info.image_signature);
		}

		[Fact]
		public void ImageIdentificationDecidesTheImageType()
		{
			IdentificationClass.IdentificationAndName ident;
			var cases = new[]
			{
				(devType: (ushort)120, version: (byte)0, type: ImageType.Passport),
				(devType: (ushort)65534, version: (byte)3, type: ImageType.Passport),
				(devType: (ushort)7001, version: (byte)5, type: ImageType.Som),
				(devType: (ushort)7009, version: (byte)0, type: ImageType.Usb),
				(devType: (ushort)8004, version: (byte)0, type: ImageType.GprsModem),
			};
			foreach (var c in cases)
			{
				Assert.True(IdentificationClass.TryGetImageIdentification(new ImageAndName { Name = "a", Image = Image(40, c.version, c.devType) }, out ident));
				Assert.Equal(c.type, ident.Identification.ImageType);
			}

			Assert.True(IdentificationClass.TryGetImageIdentification(new ImageAndName { Image = Image(40, 0, 1234, 7, 0x0A0B0C0D, 3, 9) }, out ident));
			Assert.Equal(1234, ident.Identification.DevType);
			Assert.Equal(7, ident.Identification.DevSubType);
			Assert.Equal(0x0A0B0C0Du, ident.Identification.HardConfig);
			Assert.Equal(3, ident.Identification.MinSoftVer);
			Assert.Equal(9, ident.Identification.MaxSoftVer);

			Assert.False(IdentificationClass.TryGetImageIdentification(new ImageAndName { Image = Image(40, 4, 120) }, out ident));     // version
			Assert.False(IdentificationClass.TryGetImageIdentification(new ImageAndName { Image = Image(40, 0, 7005) }, out ident));    // type
			// Cut to 20 bytes, the image ends before the identification's last two bytes.
			Assert.False(IdentificationClass.TryGetImageIdentification(new ImageAndName { Image = Image(40, 0, 120).Take(20).ToArray() }, out ident));
		}

		[Fact]
		public void CompletenessCheckResendsOnlyTheMissingBlocks()
		{
			// 38 bytes in blocks of 8 make full blocks 0 to 3 and a block 4 of 6 bytes.
			var image = Image(38, 0, 120);
			var meter = new FakeRequestManager();
			var transfer = new ImageTransfer(0, 0, 0, new ImageReader(new MemoryStream(image)), meter, meter, meter, 1, TimeSpan.FromSeconds(1), 3,
				null, false, 8, new image_to_activate_info(38, image.Skip(6).Take(16).ToArray(), image.Skip(22).Take(16).ToArray()),
				ImageType.Passport, false, true, 1, true);

			// The list holds one entry per block: the zeros at positions 1, 3 and 4 are the blocks
			// sent again, and the ones at 0 and 2 are skipped.
			transfer.TransferMissingBlocks(3, 0, new List<byte> { 1, 0, 1, 0, 0 });
			meter.Pump();

			// Each block request's structure holds the block number first and the block bytes
			// second.
			var blocks = meter.Sent.OfType<ActionRequestNormalApdu>().Where(a => a.Method.MethodId == 2).Select(a => a.InvocationParameter.Structure).ToList();
			Assert.Equal(new uint[] { 1, 3, 4 }, blocks.Select(b => b[0].DoubleLongUnsigned));
			Assert.Equal(image.Skip(8).Take(8), blocks[0][1].OctetString);
			Assert.Equal(image.Skip(32), blocks[2][1].OctetString);
			// then the first not transferred block (attr 4) is checked and, all there, the image verified (method 3)
			Assert.Equal(4, ((GetRequestNormalApdu)meter.Sent[3]).Attribute.Attribute.AttributeId);
			Assert.Equal(3, ((ActionRequestNormalApdu)meter.Sent[4]).Method.MethodId);
		}

		/// <summary>Answers the image transfer's requests the way a meter that has every block would,
		/// one at a time (as the request manager does), and keeps what it was sent.</summary>
		private sealed class FakeRequestManager : IImageTransferRequestManager, IImageTransferLogger, IImageTransferDeviceManager
		{
			public readonly List<CosemApduLn> Sent = new List<CosemApduLn>();
			private readonly Queue<Tuple<CosemApduLn, int>> _pending = new Queue<Tuple<CosemApduLn, int>>();

			public event EventHandler<ResponseEventArgs> OnResponse;
			public event EventHandler<Transfering.ErrorEventArgs> OnError;

			/// <summary>
			/// Each queued Get is answered with the value 5 and any other request with a successful
			/// action, tagged as the request was. Answers can make the transfer send more, which
			/// joins the queue; the loop stops once 10 requests have been sent.
			/// </summary>
			public void Pump()
			{
				while (_pending.Count > 0 && Sent.Count < 10)
				{
					var r = _pending.Dequeue();
					var iip = new InvokeIdAndPriority(0, true, false);
					CosemApdu answer = r.Item1 is GetRequestNormalApdu
						? new GetResponseNormalApdu(iip, new GetDataResult(new Data(Data.Tag.DoubleLongUnsigned, 5u)))
						: (CosemApdu)new ActionResponseNormalApdu(iip, new ActionResponseWithOptionalData(ActionResult.Success));
					OnResponse?.Invoke(this, new ResponseEventArgs(answer, r.Item2));
				}
			}

			/// <summary>
			/// Nothing is answered here; the request is only recorded and queued until Pump.
			/// </summary>
			public void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag)
			{
				Sent.Add(apdu);
				_pending.Enqueue(Tuple.Create(apdu, tag));
			}

			public void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag, bool reset) => Send(device, apdu, priority, clientId, tag);
			/// <summary>
			/// Broadcast requests take the same path with a default device id and client 0.
			/// </summary>
			public void SendBroadcast(CosemApduLn apdu, byte priority, int tag) => Send(default(InternalDeviceId), apdu, priority, 0, tag);
			public void Init() { }
			public void Cleanup() { }
			public void WriteInfo(string format, params object[] args) { }
			public void WriteWarning(string format, params object[] args) { }
			public void WriteError(string format, params object[] args) { }
			public void ResetDeviceAttributes(ushort device) { }
			public void RequestDeviceAttributes(ushort device) { }
			public void RequestDeviceAttributesScheduled(ushort device, DateTime requestTime) { }
			public byte[] GetPassport(ushort device) => null;
			public byte[] GetPlm(ushort device) => null;
		}
	}
}
