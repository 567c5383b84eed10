/*
 * Tests the DLMS APDU library and the block splitter and joiner without any device. Fixed byte
 * strings are decoded, checked for their type and fields, and must encode back to the same bytes.
 * Long SET, ACTION and GET answers are split into blocks of at most 100 bytes and joined again.
 * Truncated buffers and unknown tags must throw CosemException. Both Decode overloads, the array
 * one and the List<byte> one, are exercised each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Add.BlockTransferCore.SSBT;
using SelraNix;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The DLMS library (012) and the service-specific block transfer (003): APDUs and their Data
	/// through Encode/Decode, splitting into blocks and joining them again, decoding errors.
	/// </summary>
	public class SelraNixTests
	{
		static byte[] Hex(string s)
		{
			// Each space-separated token is read as one byte in hex.
			return s.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
		}

		static T RoundTrip<T>(string hex) where T : CosemApdu
		{
			// A byte-exact round trip shows the decoder keeps everything the encoder writes; the
			// type check catches a wrong APDU before the cast at the end.
			var bytes = Hex(hex);
			var apdu = CosemApdu.Decode(bytes);
			Assert.IsType<T>(apdu);
			Assert.Equal(bytes, apdu.Encode());
			// Decoding from a List<byte> must give the same encoding as decoding from the array.
			Assert.Equal(bytes, CosemApdu.Decode(new List<byte>(bytes)).Encode());
			return (T)apdu;
		}

		[Fact]
		public void ApdusAndTheirDataRoundTripThroughEncodeAndDecode()
		{
			// GET clock.time / its answer: a structure of many data types
			var get = RoundTrip<GetRequestNormalApdu>("C0 01 C1 00 08 00 00 01 00 00 FF 02 00");
			// The attribute descriptor reads back as class 8 with the six-byte logical name.
			Assert.Equal(8, get.Attribute.Attribute.Object.ClassId);
			Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 255 }, get.Attribute.Attribute.Object.InstanceId);
			var gr = RoundTrip<GetResponseNormalApdu>("C4 01 C1 00 02 0C 03 01 05 00 00 10 00 0F FF 10 FE 0C 11 05 12 01 00 14 00 00 00 00 00 00 00 01 16 03 0A 02 41 42 00 01 01 12 00 2A 04 0C 80 F0");
			// The answer is one structure with an element per data type, indexed in encoding
			// order.
			var s = gr.Result.Value.Structure;
			Assert.True(s[0].Boolean);
			Assert.Equal(4096, s[1].DoubleLong);
			Assert.Equal(-1, s[2].Integer);
			Assert.Equal(-500, s[3].Long);
			Assert.Equal(5, s[4].Unsigned);
			Assert.Equal(256, s[5].LongUnsigned);
			Assert.Equal(1L, s[6].Long64);
			Assert.Equal(3, s[7].Enum);
			Assert.Equal("AB", s[8].VisibleString);
			Assert.Equal(Data.Tag.NullData, s[9].CosemTag);
			Assert.Equal(Data.Tag.array, s[10].CosemTag);
			Assert.Equal(42, s[10].Array[0].LongUnsigned);
			Assert.Equal(Data.Tag.BitString, s[11].CosemTag);
			// SET clock.time with a date-time octet string, and its answer
			var set = RoundTrip<SetRequestNormalApdu>("C1 01 C1 00 08 00 00 01 00 00 FF 02 00 09 0C 07 E0 01 01 05 0A 00 00 FF 80 00 00");
			// The date-time travels as a 12-byte octet string, not as a separate type.
			Assert.Equal(12, set.Value.OctetString.Count);
			Assert.Equal(DataAccessResult.ReadWriteDenied, RoundTrip<SetResponseNormalApdu>("C5 01 C1 03").Result);
			// ACTION image_transfer_initiate(identifier, size), and its answer
			var act = RoundTrip<ActionRequestNormalApdu>("C3 01 C1 00 12 00 00 2C 00 00 FF 01 01 02 02 09 03 41 42 43 06 00 00 10 00");
			Assert.Equal(1, act.Method.MethodId);
			Assert.Equal(4096u, act.InvocationParameter.Structure[1].DoubleLongUnsigned);
			Assert.Equal(ActionResult.TemporaryFailure, RoundTrip<ActionResponseNormalApdu>("C7 01 C1 02 00").Response.Result);
			// AARQ / AARE (LN, no ciphering, lowest security) with their xDLMS-Initiate
			var aarq = RoundTrip<CosemOpenRequestApdu>("60 1D A1 09 06 07 60 85 74 05 08 01 01 BE 10 04 0E 01 00 00 00 06 5F 1F 04 00 00 7E 1F 04 B0");
			// The context name reads back as LnNoCiphering, and the max receive PDU 0x04B0 and
			// conformance 0x7E1F as given.
			Assert.Equal(ApplicationContextName.LnNoCiphering, aarq.ApplicationContextName.LastValue);
			Assert.Equal((ushort)0x04B0, aarq.InitiateRequestApdu.ClientMaxReceivePduSize);
			Assert.Equal((CosemInitiateConformanceFlags)0x7E1F, aarq.InitiateRequestApdu.ProposedConformance);
			var aare = RoundTrip<CosemOpenResponseApdu>("61 29 A1 09 06 07 60 85 74 05 08 01 01 A2 03 02 01 01 A3 05 A1 03 02 01 02 BE 10 04 0E 08 00 06 5F 1F 04 00 00 50 1F 01 F4 00 07");
			// This AARE carries a rejected result, so the rejected case round-trips too.
			Assert.Equal(AssociationResult.Rejected, aare.AssociationResult);
			// RLRQ / RLRE
			Assert.Equal(ReleaseRequestReason.Normal, RoundTrip<CosemReleaseRequestApdu>("62 03 80 01 00").Reason);
			Assert.Equal(ReleaseResponseReason.Normal, RoundTrip<CosemReleaseResponseApdu>("63 03 80 01 00").Reason);
			// block transfer: general block transfer, and a GET answer in data blocks
			var gbt = RoundTrip<GeneralBlockTransferApdu>("E0 81 00 02 00 01 04 C5 01 C1 00");
			// LastBlock, block number 2 and the inner block data are all read from the general
			// block transfer.
			Assert.True(gbt.LastBlock);
			Assert.Equal(2, gbt.BlockNumber);
			Assert.Equal(Hex("C5 01 C1 00"), gbt.BlockData);
			var gdb = RoundTrip<GetResponseWithDatablockApdu>("C4 02 C1 01 00 00 00 07 00 04 01 02 03 04");
			Assert.True(gdb.Datablock.IsLastBlock);
			Assert.Equal(7u, gdb.Datablock.BlockNumber);
		}

		[Fact]
		public void LongServicesAreSplitIntoBlocksThatJoinBackToTheSameApdu()
		{
			// 300 bytes cannot fit in 100-byte blocks, so each of the three APDUs must split.
			var big = new List<byte>(Enumerable.Range(0, 300).Select(i => (byte)i));
			var descr = new AttributeDescriptorWithSelection(new AttributeDescriptor(1, new byte[] { 0, 0, 96, 1, 0, 255 }, 2));
			var apdus = new CosemApdu[]
			{
				new SetRequestNormalApdu(new InvokeIdAndPriority(1, true, true), descr, new Data(Data.Tag.OctetString, big)),
				new ActionRequestNormalApdu(new InvokeIdAndPriority(2, true, true), new MethodDescriptor(18, new byte[] { 0, 0, 44, 0, 0, 255 }, 2),
					new Data(Data.Tag.Structure, new List<Data> { new Data(Data.Tag.DoubleLongUnsigned, 0u), new Data(Data.Tag.OctetString, big) })),
				new GetResponseNormalApdu(new InvokeIdAndPriority(3, true, true), new GetDataResult(new Data(Data.Tag.OctetString, big))),
			};
			foreach (var apdu in apdus)
			{
				// Every block must encode to at most 100 bytes and be a block APDU, and more than
				// three blocks are needed.
				var blocks = Splitter.Split(apdu, 100).ToList();
				Assert.True(blocks.Count > 3);
				Assert.All(blocks, b => Assert.True(b.Encode().Length <= 100));
				Assert.All(blocks, b => Assert.True(b.IsBlockApdu()));
				// Blocks are encoded and decoded before joining; the joiner gets the count that
				// WithListCount reports for the original APDU.
				var decoded = blocks.Select(b => CosemApdu.Decode(b.Encode())).ToList();
				Assert.Equal(apdu.Encode(), Joiner.Join(decoded, apdu.WithListCount()).Encode());
			}
			// small enough: no split
			var get = CosemApdu.Decode(Hex("C0 01 C1 00 08 00 00 01 00 00 FF 02 00"));
			// A short GET comes back as a single block that encodes like the original.
			Assert.Equal(get.Encode(), Splitter.Split(get, 100).Single().Encode());
		}

		[Fact]
		public void TruncatedApdusAndUnknownTagsAreRejected()
		{
			// Each buffer maps to the text that its CosemException message must contain.
			var cases = new Dictionary<string, string>
			{
				{ "C0 01 C1 00 08 00 00 01", "Unexpected end of buffer" },	// GET cut in its attribute
				{ "C4 01 C1 00 09 0C 07 E0", "Unexpected end of buffer" },	// octet string shorter than its length
				{ "60 1D A1 09 06 07 60 85", "Unexpected end of buffer" },	// AARQ cut
				{ "E0 81 00 02 00 01 04 C5", "Unexpected end of buffer" },	// block shorter than its length
				{ "77 01 02", "Invalid APDU tag 119" },
				{ "C4 01 C1 00 63 00", "Invalid Tag" },						// unknown Data tag
			};
			foreach (var c in cases)
			{
				// Both Decode overloads must reject each buffer with the same message.
				Assert.Contains(c.Value, Assert.Throws<CosemException>(() => CosemApdu.Decode(Hex(c.Key))).Message);
				Assert.Contains(c.Value, Assert.Throws<CosemException>(() => CosemApdu.Decode(new List<byte>(Hex(c.Key)))).Message);
			}
		}
	}
}
