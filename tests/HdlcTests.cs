using System;
using System.Collections.Generic;
using System.Linq;
using Add.HDLC.DLLayerCore;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The HDLC data link layer (019 DlLayerCore) that the IEC 62056-46 transports run: frames built and
	/// parsed (HCS/FCS), the SNRM/UA negotiation, I-frames with N(S)/N(R), LLC and segmentation.
	/// </summary>
	public class HdlcTests
	{
		private sealed class Dl : DlLayerCore
		{
			public readonly List<byte[]> Sent = new List<byte[]>();
			public readonly List<object> Events = new List<object>();

			/// <summary>
			/// Frame addresses are shifted left with the low bit set: client 0x10 becomes 0x21 and
			/// server 1 becomes 0x03.
			/// </summary>
			public Dl() : base(new byte[] { 1 }, new byte[] { 0x10 })
			{
				// Ten minutes is long enough that no timer fires during a test.
				TimeoutWaitResponse = TimeoutInactivity = TimeoutTransferInactivity = TimeSpan.FromMinutes(10);
			}

			protected override void DoInactivity() { }
			protected override void DoTransferInactivity() { }
			protected override void DoConnectConfirm(ConnectResult result) => Events.Add(result);
			protected override void DoDisconnectConfirm(DisconnectResult result) => Events.Add(result);
			protected override void DoDisconnectIndication(DisconnectIndicationReason reason) => Events.Add(reason);
			protected override void DoDataIndication(DataIndicationResult result, DataIndicationReason reason, byte[] data) =>
				Events.Add(result + " " + (data == null ? "" : BitConverter.ToString(data)));
			protected override void DoPhDataRequest(byte[] data) => Sent.Add(data);

			public string Last => BitConverter.ToString(Sent.Last());
		}

		// A frame from the meter (server 1, client 0x10): 7E, format, addresses, control, [HCS, info], FCS, 7E.
		internal static byte[] Frame(byte control, byte[] info, bool segmented = false, byte[] addresses = null)
		{
			var b = new List<byte>(addresses ?? new byte[] { 0x21, 0x03 }) { control };
			// Length is format (2) + addresses and control + FCS (2), plus HCS (2) and info when
			// present. Example: with no info, 3 + 4 = 7, the 0x07 of "A0-07".
			int length = b.Count + 4 + (info != null ? info.Length + 2 : 0);
			// 0xA0 is the type 3 format; 0x08 sets the segmentation bit. The length must fit in
			// one byte.
			b.InsertRange(0, new[] { (byte)(0xA0 | (segmented ? 8 : 0)), (byte)length });
			if (info != null)
			{
				// The HCS covers format, addresses and control; the final FCS also covers the
				// info.
				AddCrc(b);
				b.AddRange(info);
			}
			AddCrc(b);
			return new byte[] { 0x7E }.Concat(b).Concat(new byte[] { 0x7E }).ToArray();
		}

		// CRC-16/X.25, bit by bit
		private static void AddCrc(List<byte> b)
		{
			// Start value 0xFFFF, reflected polynomial 0x8408; the result is complemented and
			// stored low byte first.
			int crc = 0xFFFF;
			foreach (var x in b)
				for (int i = 0, v = x; i < 8; i++, v >>= 1)
					crc = ((crc ^ v) & 1) != 0 ? crc >> 1 ^ 0x8408 : crc >> 1;
			b.Add((byte)~crc);
			b.Add((byte)(~crc >> 8));
		}

		/// <summary>
		/// Group 0x81 0x80 of 12 bytes: parameter 5 = 64, 6 = 50, 7 = 1 and 8 = 1.
		/// </summary>
		private static readonly byte[] UaParameters = { 0x81, 0x80, 0x0C, 5, 1, 64, 6, 1, 50, 7, 1, 1, 8, 1, 1 };

		private static Dl Connected()
		{
			var dl = new Dl();
			dl.Connect();
			dl.PhDataIndication(Frame(0x73, UaParameters));
			// The connect is confirmed only after the meter's RR that follows the UA.
			dl.PhDataIndication(Frame(0x11, null));
			Assert.Equal(new object[] { ConnectResult.Ok }, dl.Events);
			dl.Events.Clear();
			return dl;
		}

		[Fact]
		public void SnrmUaAndRrNegotiateTheLink()
		{
			var dl = new Dl();
			dl.Connect();
			Assert.Equal("7E-A0-07-03-21-93-0F-01-7E", dl.Last); // the SNRM of IEC 62056-46 / the Green Book
			dl.PhDataIndication(Frame(0x73, null));               // a UA without its parameters is not taken
			Assert.Single(dl.Sent);
			dl.PhDataIndication(Frame(0x73, UaParameters));       // the meter sends 64, receives 50
			Assert.Equal(BitConverter.ToString(Frame(0x11, null, false, new byte[] { 0x03, 0x21 })), dl.Last); // RR
			Assert.Empty(dl.Events);
			dl.PhDataIndication(Frame(0x11, null));
			Assert.Equal(new object[] { ConnectResult.Ok }, dl.Events);
			// 50 is the receive length from the UA; 3 bytes go to the LLC header E6 E6 00.
			Assert.Equal(50 - 3, dl.GetMaxMessageSize());

			// non-default parameters are proposed in the SNRM; a DM refuses the link
			dl = new Dl { TxMaxInfoLength = 256, RxWindowSize = 2 };
			dl.Connect();
			// Parameter 5 is 0x0100 = 256 in 2 bytes; parameter 8 is 2 in 4 bytes.
			Assert.Contains("-81-80-0A-05-02-01-00-08-04-00-00-00-02-", dl.Last);
			// Control 0x1F is DM.
			dl.PhDataIndication(Frame(0x1F, null));
			Assert.Equal(new object[] { ConnectResult.Nok }, dl.Events);
		}

		[Fact]
		public void IFramesCarryLlcAndJoinSegmentsAndRefuseBadFcs()
		{
			var dl = Connected();
			dl.DataRequest(new byte[] { 0xC0, 0x01 });
			// Control 0x10 is an I-frame with N(S) = 0, N(R) = 0 and the poll bit set.
			Assert.Equal(BitConverter.ToString(Frame(0x10, new byte[] { 0xE6, 0xE6, 0x00, 0xC0, 0x01 }, false, new byte[] { 0x03, 0x21 })), dl.Last);

			// first segment: N(S)=0 N(R)=1; the client asks for the next with RR N(R)=1
			dl.PhDataIndication(Frame(0x30, new byte[] { 0xE6, 0xE7, 0x00, 0xC4, 0x01 }, true));
			// Byte 5 is the control byte: 0x31 is RR with N(R) = 1 and the poll bit set.
			Assert.Equal(0x31, dl.Sent.Last()[5]);
			// the last segment with a bad FCS is refused: RR again, nothing handed up
			var bad = Frame(0x32, new byte[] { 0xC1, 0x00 });
			// This flips the low FCS byte, the one just before the closing flag.
			bad[bad.Length - 2] ^= 0xFF;
			int sent = dl.Sent.Count;
			dl.PhDataIndication(bad);
			Assert.Equal(sent + 1, dl.Sent.Count);
			Assert.Equal(0x31, dl.Sent.Last()[5]);
			Assert.Empty(dl.Events);
			dl.PhDataIndication(Frame(0x32, new byte[] { 0xC1, 0x00 }));
			Assert.Equal(new object[] { "Ok C4-01-C1-00" }, dl.Events);

			// a wrong LLC header is reported as an error
			dl.Events.Clear();
			dl.DataRequest(new byte[] { 0xC0 });
			// An LLC control of 01 instead of 00 gives LocalError, yet the data after the header
			// is still handed up.
			dl.PhDataIndication(Frame(0x54, new byte[] { 0xE6, 0xE7, 0x01, 0xC4 }));
			Assert.Equal(DataIndicationResult.LocalError + " C4", dl.Events.Single());
		}

		[Fact]
		public void SequenceErrorsAndFrmrEndTheLink()
		{
			var dl = Connected();
			dl.DataRequest(new byte[] { 0xC0 });
			dl.PhDataIndication(Frame(0x10, new byte[] { 0xE6, 0xE7, 0x00 })); // N(R)=0: our frame not acknowledged
			Assert.Equal(new object[] { DisconnectIndicationReason.ProtocolError }, dl.Events);

			dl = Connected();
			// Control 0x97 is FRMR with the final bit set.
			dl.PhDataIndication(Frame(0x97, null));
			Assert.Equal(new object[] { DisconnectIndicationReason.InvalidFrameReceivedByDevice }, dl.Events);
		}
	}
}
