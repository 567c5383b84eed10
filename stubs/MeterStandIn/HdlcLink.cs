using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace MeterStandIn
{
	/// <summary>
	/// The meter's HDLC data link layer (IEC 62056-46, frame format type 3) on one TCP connection:
	/// SNRM/UA with the negotiated parameters, DISC/UA, RR, I-frames with N(S)/N(R), segmentation both
	/// ways and the LLC header (E6 E6 00 in, E6 E7 00 out), UI frames (unconfirmed: not answered); frames
	/// with a bad HCS/FCS or for another address are dropped, as a meter drops them. A client's association
	/// outlasts a DISC (the request manager goes over to the broadcast client and back) and ends with the
	/// TCP connection.
	/// Settings: LogicalAddress (1), PhysicalAddress (32), MaxInfoLengthTransmit/Receive (128),
	/// WindowSizeTransmit/Receive (1).
	/// </summary>
	public sealed class HdlcLink
	{
		private const byte Flag = 0x7E;
		private const byte Snrm = 0x83, Disc = 0x43, Ua = 0x63, Dm = 0x0F, Frmr = 0x87, Ui = 0x03, Rr = 0x01, PollFinal = 0x10;

		private readonly TcpClient _tcp;
		private readonly Stream _stream;
		private readonly CosemServer _app;
		private readonly int _logical, _physical;
		private readonly int _maxTx, _maxRx, _windowTx, _windowRx;

		private int? _client;           // the connected client (NRM), null when disconnected (NDM)
		private readonly HashSet<int> _clients = new HashSet<int>();   // the clients that connected: their associations end with the link
		private int _txMax, _rxMax;     // negotiated at SNRM
		private byte _vs, _vr;          // V(S), V(R)
		private readonly List<byte> _received = new List<byte>();   // segments of the APDU being received
		private readonly Queue<byte[]> _toSend = new Queue<byte[]>(); // segments of the answer not yet sent
		private byte[] _lastInfo;       // the last I-frame sent and not yet acknowledged
		private bool _lastSegmented;
		private byte _lastNs;
		private Frame _peer;            // the frame being answered

		public HdlcLink(TcpClient tcp, Settings settings, CosemServer app)
		{
			_tcp = tcp;
			_stream = tcp.GetStream();
			_app = app;
			_logical = settings.Int("LogicalAddress", 1);
			_physical = settings.Int("PhysicalAddress", 32);
			_maxTx = settings.Int("MaxInfoLengthTransmit", 128);
			_maxRx = settings.Int("MaxInfoLengthReceive", 128);
			_windowTx = settings.Int("WindowSizeTransmit", 1);
			_windowRx = settings.Int("WindowSizeReceive", 1);
		}

		public void Run()
		{
			Program.Log("connection from {0}", _tcp.Client.RemoteEndPoint);
			var input = new List<byte>();
			var buffer = new byte[4096];
			try
			{
				int read;
				while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					input.AddRange(buffer.Take(read));
					Frame frame;
					while (TakeFrame(input, out frame))
					{
						if (frame != null)
							OnFrame(frame);
					}
				}
			}
			catch (IOException)
			{
			}
			Program.Log("connection closed");
			foreach (var client in _clients)
				_app.Release(client);
			_tcp.Close();
		}

		#region Frames

		private sealed class Frame
		{
			public int[] Destination;   // upper [, lower] HDLC address
			public byte[] AddressBytes;  // destination and source as sent
			public int Source;
			public byte Control;
			public bool Segmented;
			public byte[] Info;
		}

		/// <summary>
		/// Takes the next frame off the input: false when more bytes are needed; a null frame when the
		/// bytes were not a valid frame (they are dropped).
		/// </summary>
		private static bool TakeFrame(List<byte> input, out Frame frame)
		{
			frame = null;
			int start = input.IndexOf(Flag);
			if (start < 0)
			{
				input.Clear();
				return false;
			}
			input.RemoveRange(0, start);
			while (input.Count > 1 && input[1] == Flag)
				input.RemoveAt(0);
			if (input.Count < 3)
				return false;
			int format = input[1] << 8 | input[2];
			int length = format & 0x7FF;
			if (format >> 12 != 0xA || length < 7)
			{
				Program.Log("<- bad frame format {0:X4}", format);
				input.RemoveAt(0);
				return true;
			}
			if (input.Count < length + 2)
				return false;
			if (input[length + 1] != Flag)
			{
				Program.Log("<- bad frame length {0}", length);
				input.RemoveAt(0);
				return true;
			}
			byte[] bytes = input.GetRange(1, length).ToArray();
			input.RemoveRange(0, length + 1);   // the closing flag may open the next frame
			frame = Parse(bytes);
			return true;
		}

		private static Frame Parse(byte[] b)
		{
			int pos = 2;
			var destination = ReadAddress(b, ref pos);
			var source = ReadAddress(b, ref pos);
			if (destination == null || source == null || source.Length != 1 || pos + 3 > b.Length)
			{
				Program.Log("<- bad frame addresses {0}", BitConverter.ToString(b));
				return null;
			}
			var frame = new Frame
			{
				Destination = destination, AddressBytes = b.Skip(2).Take(pos - 2).ToArray(),
				Source = source[0], Control = b[pos++], Segmented = (b[0] & 0x08) != 0
			};
			if (b.Length > pos + 2)
			{
				if (Fcs(b, 0, pos) != (b[pos] | b[pos + 1] << 8))
				{
					Program.Log("<- bad HCS {0}", BitConverter.ToString(b));
					return null;
				}
				frame.Info = b.Skip(pos + 2).Take(b.Length - pos - 4).ToArray();
			}
			if (Fcs(b, 0, b.Length - 2) != (b[b.Length - 2] | b[b.Length - 1] << 8))
			{
				Program.Log("<- bad FCS {0}", BitConverter.ToString(b));
				return null;
			}
			return frame;
		}

		/// <summary>
		/// An HDLC address of 1, 2 or 4 bytes (the low bit of the last is 1): as [upper] or [upper, lower].
		/// </summary>
		private static int[] ReadAddress(byte[] b, ref int pos)
		{
			int start = pos;
			while (pos < b.Length && (b[pos] & 1) == 0)
				pos++;
			if (pos >= b.Length)
				return null;
			pos++;
			var a = b.Skip(start).Take(pos - start).Select(x => x >> 1).ToArray();
			switch (a.Length)
			{
				case 1: return new[] { a[0] };
				case 2: return new[] { a[0], a[1] };
				case 4: return new[] { a[0] << 7 | a[1], a[2] << 7 | a[3] };
				default: return null;
			}
		}

		private void Send(byte control, byte[] info, bool segmented = false)
		{
			// the addresses of the frame answered, the other way round
			var b = new List<byte>(_peer.AddressBytes.Skip(_peer.AddressBytes.Length - 1));
			b.AddRange(_peer.AddressBytes.Take(_peer.AddressBytes.Length - 1));
			b.Add(control);
			int length = 2 + b.Count + 2 + (info != null ? info.Length + 2 : 0);
			b.InsertRange(0, new[] { (byte)(0xA0 | (segmented ? 0x08 : 0) | length >> 8), (byte)length });
			if (info != null)
			{
				AddFcs(b);
				b.AddRange(info);
			}
			AddFcs(b);
			b.Insert(0, Flag);
			b.Add(Flag);
			_stream.Write(b.ToArray(), 0, b.Count);
		}

		private static void AddFcs(List<byte> b)
		{
			ushort fcs = Fcs(b.ToArray(), 0, b.Count);
			b.Add((byte)fcs);
			b.Add((byte)(fcs >> 8));
		}

		/// <summary>
		/// CRC-16/X.25 (RFC 1662), as IEC 62056-46 computes HCS and FCS.
		/// </summary>
		private static ushort Fcs(byte[] b, int offset, int count)
		{
			int fcs = 0xFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				fcs ^= b[i];
				for (int bit = 0; bit < 8; bit++)
					fcs = (fcs & 1) != 0 ? fcs >> 1 ^ 0x8408 : fcs >> 1;
			}
			return (ushort)~fcs;
		}

		#endregion

		#region Link procedures

		private void OnFrame(Frame f)
		{
			bool forMe = f.Destination[0] == _logical && (f.Destination.Length == 1 || f.Destination[1] == _physical);
			if (!forMe)
			{
				Program.Log("<- frame for {0} ignored", string.Join("/", f.Destination));
				return;
			}
			_peer = f;
			bool connected = _client == f.Source;
			if ((f.Control & 1) == 0)
			{
				if (connected) OnI(f); else SendDm(f);
				return;
			}
			if ((f.Control & 0x0F) == Rr)
			{
				if (connected) OnRr(f); else SendDm(f);
				return;
			}
			switch (f.Control & ~PollFinal & 0xFF)
			{
				case Snrm:
					OnSnrm(f);
					break;
				case Disc:
					Program.Log("<- DISC from client {0}", f.Source);
					if (!connected)
					{
						SendDm(f);
						break;
					}
					_client = null;
					Send(Ua | PollFinal, null);
					Program.Log("-> UA, disconnected");
					break;
				case Ui:
					// unconfirmed data (E6 E6 00 and an APDU): to the application layer, nothing is sent back
					Program.Log("<- UI from client {0}", f.Source);
					if (f.Info != null && f.Info.Length > 3 && f.Info[0] == 0xE6 && f.Info[1] == 0xE6 && f.Info[2] == 0x00)
						_app.Handle(f.Source, f.Info.Skip(3).ToArray());
					break;
				default:
					Program.Log("<- unknown control {0:X2}", f.Control);
					if (connected) Send(Frmr | PollFinal, null); else SendDm(f);
					break;
			}
		}

		private void SendDm(Frame f)
		{
			Program.Log("<- control {0:X2} from client {1}, not connected: -> DM", f.Control, f.Source);
			Send(Dm | PollFinal, null);
		}

		private void OnSnrm(Frame f)
		{
			Program.Log("<- SNRM from client {0}", f.Source);
			if (_client.HasValue && _client != f.Source)
			{
				SendDm(f);
				return;
			}
			// the client's proposal (its transmit is our receive), defaults 128 / 1
			int clientTx = 128, clientRx = 128, clientWindowTx = 1, clientWindowRx = 1;
			var info = f.Info ?? new byte[0];
			if (info.Length >= 3 && info[0] == 0x81 && info[1] == 0x80)
			{
				for (int i = 3; i + 1 < info.Length; i += 2 + info[i + 1])
				{
					int value = info.Skip(i + 2).Take(info[i + 1]).Aggregate(0, (v, x) => v << 8 | x);
					switch (info[i])
					{
						case 5: clientTx = value; break;
						case 6: clientRx = value; break;
						case 7: clientWindowTx = value; break;
						case 8: clientWindowRx = value; break;
					}
				}
			}
			_txMax = Math.Min(_maxTx, clientRx);
			_rxMax = Math.Min(_maxRx, clientTx);
			int windowTx = Math.Min(_windowTx, clientWindowRx), windowRx = Math.Min(_windowRx, clientWindowTx);
			if (_client.HasValue)
				_app.Release(f.Source);
			_client = f.Source;
			_clients.Add(f.Source);
			_vs = _vr = 0;
			_received.Clear();
			_toSend.Clear();
			_lastInfo = null;
			var ua = new List<byte> { 0x81, 0x80, 0 };
			AddParameter(ua, 5, _txMax);
			AddParameter(ua, 6, _rxMax);
			AddParameter(ua, 7, windowTx);
			AddParameter(ua, 8, windowRx);
			ua[2] = (byte)(ua.Count - 3);
			Send(Ua | PollFinal, ua.ToArray());
			Program.Log("-> UA: max info length tx {0} rx {1}, window tx {2} rx {3}", _txMax, _rxMax, windowTx, windowRx);
		}

		private static void AddParameter(List<byte> b, byte id, int value)
		{
			b.Add(id);
			if (value > 0xFF)
				b.AddRange(new byte[] { 2, (byte)(value >> 8), (byte)value });
			else
				b.AddRange(new byte[] { 1, (byte)value });
		}

		private void OnRr(Frame f)
		{
			int nr = f.Control >> 5;
			if (_lastInfo != null && nr == _lastNs)
			{
				Program.Log("<- RR N(R)={0}: -> I again", nr);
				SendI(_lastInfo, _lastSegmented, _lastNs);
				return;
			}
			_lastInfo = null;
			if (_toSend.Count > 0)
			{
				SendNextSegment();
				return;
			}
			if ((f.Control & PollFinal) != 0)
				Send((byte)(_vr << 5 | PollFinal | Rr), null);
		}

		private void OnI(Frame f)
		{
			int ns = f.Control >> 1 & 7, nr = f.Control >> 5;
			bool poll = (f.Control & PollFinal) != 0;
			if (ns != _vr)
			{
				Program.Log("<- I N(S)={0} out of sequence (V(R)={1})", ns, _vr);
				if (poll)
					Send((byte)(_vr << 5 | PollFinal | Rr), null);
				return;
			}
			_vr = (byte)((_vr + 1) & 7);
			if (_lastInfo != null && nr != _lastNs)
				_lastInfo = null;
			if (f.Info != null)
				_received.AddRange(f.Info);
			if (f.Segmented)
			{
				if (poll)
					Send((byte)(_vr << 5 | PollFinal | Rr), null);
				return;
			}
			var llc = _received.ToArray();
			_received.Clear();
			if (llc.Length < 3 || llc[0] != 0xE6 || llc[1] != 0xE6 || llc[2] != 0x00)
			{
				Program.Log("<- I without the LLC header E6 E6 00: {0}", BitConverter.ToString(llc));
				Send((byte)(_vr << 5 | PollFinal | Rr), null);
				return;
			}
			byte[] answer = _app.Handle(_client.Value, llc.Skip(3).ToArray());
			if (answer == null)
			{
				if (poll)
					Send((byte)(_vr << 5 | PollFinal | Rr), null);
				return;
			}
			var data = new byte[] { 0xE6, 0xE7, 0x00 }.Concat(answer).ToArray();
			for (int i = 0; i < data.Length; i += _txMax)
				_toSend.Enqueue(data.Skip(i).Take(_txMax).ToArray());
			SendNextSegment();
		}

		private void SendNextSegment()
		{
			var info = _toSend.Dequeue();
			SendI(info, _toSend.Count > 0, _vs);
			_vs = (byte)((_vs + 1) & 7);
		}

		private void SendI(byte[] info, bool segmented, byte ns)
		{
			_lastInfo = info;
			_lastSegmented = segmented;
			_lastNs = ns;
			Send((byte)(_vr << 5 | PollFinal | ns << 1), info, segmented);
		}

		#endregion
	}
}
