// Stand-in for an AC-825 door-controller panel (with its AC-805 extensions) on 127.0.0.1, for the
// server's Ac825Network. It speaks the AC-825 frame that BaseAc825ProtocolMessage and
// Ac825ByteBuffer describe (FF FF FF 55, length, panel id, ticket code, panel type, form,
// sequence, command, payload, CRC-16/0x1021 of bytes 4.. high byte first):
//  - it listens on Port and takes the server's outbound connection; every request is answered
//    there in the short form with the request's sequence number: requests that return data with
//    request + 0x81 (or the byte AC215Commands names: firmware 0xEB, clock 0x8B, user counters
//    0x8C, firmware block 0x8D, log level 0x90, HEX version 0x91, extension block 0x92,
//    extension programming 0x93; status, full upload and keep-alive with the keep-alive 0xC9),
//    every other command with the acknowledge 0x80; each payload it acknowledges is kept as its
//    configuration (Configuration);
//  - once the server has connected it connects back to the server's listener on Port + 1 (as
//    Ac825Network.OpenReceiveConnection expects) and sends its own frames there: keep-alive 0xC9
//    every KeepAliveInterval, events and status 0xA0 (event form), extension count 0xA1, end of
//    upload 0xA2, log lines 0xA3; the server's acknowledges there (0x50, 0x43, 0xD1) are recorded;
//  - it holds a run ticket (stamped as ticket code once its firmware answer went out), a clock, a
//    log level, user counters, and a full configuration to upload: the events it logged, sent
//    again from the asked index on a full upload (0x07), closed by 0xA2.
// Only the bytes the server's own message classes read are filled; everything else is 0.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public sealed class Ac825PanelSimulator : IDisposable
	{
		/// <summary>
		/// A frame the simulator received: where, its sequence number, command and payload.
		/// </summary>
		public sealed class Frame
		{
			public bool OnEventConnection { get; set; }
			public byte PanelId { get; set; }
			public byte TicketCode { get; set; }
			public byte Sequence { get; set; }
			public byte Command { get; set; }
			public byte[] Payload { get; set; }
		}

		/// <summary>
		/// An AC-805 extension: hardware id 2 to 17, type 1 to 4 (D, R, S, P), 5-character firmware.
		/// </summary>
		public sealed class Extension
		{
			public int HardwareId { get; set; }
			public byte Type { get; set; } = 1;
			public bool Double { get; set; }
			public string Firmware { get; set; } = "v1.00";
		}

		public const byte ACK = 0x80, NACK = 0x82, KEEPALIVE = 0xC9, EVENTS = 0xA0, FIRMWARE_OPTIONS = 0xA1,
			UPLOAD_FINISH = 0xA2, LOG_LINE = 0xA3;

		private readonly TcpListener listener;
		private readonly object sendLock = new object();
		private readonly List<Thread> threads = new List<Thread>();
		private volatile bool stopped;
		private volatile bool firmwareSent;
		private TcpClient main;
		private TcpClient events;
		private byte eventSequence;

		public int Port { get; }
		public int ServerPort { get; }

		// What the panel reports.
		public bool DoublePanel { get; set; } = true;
		public string Firmware { get; set; } = "ac825v20_945";
		public string Bootloader { get; set; } = "BL825v01";
		public byte HardwareType { get; set; }
		public byte McuType { get; set; } = 1;
		public bool SdCard { get; set; } = true;
		public byte[] Ticket { get; set; } = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
		public List<Extension> Extensions { get; } = new List<Extension>();
		public byte LogSeverity { get; set; }
		public TimeSpan ClockOffset { get; set; }
		public byte FirmwareAck { get; set; }
		public byte[] HexFileVersion { get; set; } = { 1, 0, 0, 0, 0, 0 };
		public ConcurrentDictionary<int, ushort> UserCounters { get; } = new ConcurrentDictionary<int, ushort>();

		/// <summary>
		/// Interval of the panel's keep-alive frames on its own connection; zero sends none.
		/// </summary>
		public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(1);

		/// <summary>
		/// While set the panel answers nothing on the server's connection (a silent panel).
		/// </summary>
		public bool Silent { get; set; }

		/// <summary>
		/// The configuration the server downloaded: per command byte, each payload acknowledged.
		/// </summary>
		public ConcurrentDictionary<byte, List<byte[]>> Configuration { get; } = new ConcurrentDictionary<byte, List<byte[]>>();

		/// <summary>
		/// The events the panel logged (32 data bytes each), numbered from 1; a full upload sends
		/// them again.
		/// </summary>
		public List<byte[]> EventLog { get; } = new List<byte[]>();

		public BlockingCollection<Frame> Received { get; } = new BlockingCollection<Frame>();

		public bool ServerConnected => main?.Connected == true;
		public bool EventConnectionOpen => events?.Connected == true;

		/// <param name="port">port the panel listens on; the server's listener is port + 1</param>
		public Ac825PanelSimulator(int port, int serverPort = 0)
		{
			Port = port;
			ServerPort = serverPort > 0 ? serverPort : port + 1;
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void Start()
		{
			listener.Start();
			Run("accept", AcceptLoop);
			Run("keep-alive", KeepAliveLoop);
		}

		public void Dispose()
		{
			stopped = true;
			try { listener.Stop(); } catch { }
			Close(ref main);
			Close(ref events);
			foreach (var t in threads)
				t.Join(2000);
		}

		/// <summary>
		/// Drops both connections, as a panel that lost power; it takes the next connection again.
		/// </summary>
		public void DropConnections()
		{
			Close(ref main);
			Close(ref events);
		}

		/// <summary>
		/// Waits for a received frame with the given command; null after the timeout.
		/// </summary>
		public Frame WaitFor(byte command, TimeSpan timeout, Func<Frame, bool> match = null)
		{
			var end = DateTime.Now + timeout;
			while (DateTime.Now < end)
			{
				if (Received.TryTake(out Frame f, end - DateTime.Now < TimeSpan.Zero ? TimeSpan.Zero : end - DateTime.Now)
					&& f.Command == command && (match == null || match(f)))
					return f;
			}
			return null;
		}

		public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
		{
			var end = DateTime.Now + timeout;
			while (DateTime.Now < end)
			{
				if (condition())
					return true;
				Thread.Sleep(50);
			}
			return condition();
		}

		/// <summary>
		/// An event record of 32 bytes as Ac825Network reads it: the hardware id of the panel that
		/// logged it spread over the top bits of bytes 2 to 4, the event type at 5, the location at 7;
		/// other bytes from data (up to 32).
		/// </summary>
		public static byte[] EventRecord(int hardwareId, byte eventType, byte location, byte[] data = null)
		{
			byte[] ev = new byte[32];
			if (data != null)
				Array.Copy(data, ev, Math.Min(32, data.Length));
			ev[2] = (byte)((ev[2] & 0x3F) | ((hardwareId & 0x60) << 1));
			ev[3] = (byte)((ev[3] & 0x3F) | ((hardwareId & 0x18) << 3));
			ev[4] = (byte)((ev[4] & 0x1F) | ((hardwareId & 0x07) << 5));
			ev[5] = eventType;
			ev[7] = location;
			return ev;
		}

		/// <summary>
		/// Logs the events and sends them with the status block (322 bytes) on the panel's own
		/// connection, up to four a frame; returns the sequence numbers used.
		/// </summary>
		public List<byte> SendEvents(byte[] status, params byte[][] records)
		{
			var seqs = new List<byte>();
			int first;
			lock (EventLog)
			{
				first = EventLog.Count + 1;
				EventLog.AddRange(records);
			}
			for (int i = 0; i < records.Length || i == 0; i += 4)
				seqs.Add(SendEventFrame(status, records.Skip(i).Take(4).ToArray(), first + i));
			return seqs;
		}

		/// <summary>
		/// Sends a log line (0xA3): destination flags, severity, text.
		/// </summary>
		public byte SendLog(byte destination, byte severity, string text)
		{
			byte[] t = Encoding.ASCII.GetBytes(text);
			byte[] p = new byte[2 + t.Length];
			p[0] = destination;
			p[1] = severity;
			Array.Copy(t, 0, p, 2, t.Length);
			return SendOwn(LOG_LINE, p, false);
		}

		/// <summary>
		/// Sends the number of extensions (0xA1, 3 bytes high first), which makes the server start a
		/// full upload.
		/// </summary>
		public byte SendFirmwareOptions(int extensions)
		{
			return SendOwn(FIRMWARE_OPTIONS, new[] { (byte)(extensions >> 16), (byte)(extensions >> 8), (byte)extensions }, false);
		}

		public byte SendKeepAlive() => SendOwn(KEEPALIVE, new byte[0], false);

		// ---------------------------------------------------------------------------------------

		private void Run(string name, ThreadStart body)
		{
			var t = new Thread(body) { IsBackground = true, Name = "AC-825 simulator " + Port + " " + name };
			threads.Add(t);
			t.Start();
		}

		private static void Close(ref TcpClient c)
		{
			try { c?.Close(); } catch { }
			c = null;
		}

		private void AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient c;
				try { c = listener.AcceptTcpClient(); }
				catch { if (stopped) return; continue; }
				Close(ref main);
				main = c;
				var conn = c;
				new Thread(() => ReadLoop(conn, false)) { IsBackground = true }.Start();
				new Thread(() => ConnectBack(conn)) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// Connects to the server's listener while the server's connection is open (bounded tries).
		/// </summary>
		private void ConnectBack(TcpClient forMain)
		{
			for (int i = 0; i < 600 && !stopped && main == forMain; i++)
			{
				if (EventConnectionOpen)
				{
					Thread.Sleep(100);
					continue;
				}
				try
				{
					var c = new TcpClient();
					c.Connect(IPAddress.Loopback, ServerPort);
					events = c;
					new Thread(() => ReadLoop(c, true)) { IsBackground = true }.Start();
				}
				catch
				{
					Thread.Sleep(200);
				}
			}
		}

		private void KeepAliveLoop()
		{
			while (!stopped)
			{
				Thread.Sleep(KeepAliveInterval > TimeSpan.Zero ? KeepAliveInterval : TimeSpan.FromMilliseconds(200));
				if (KeepAliveInterval > TimeSpan.Zero && EventConnectionOpen && !Silent)
					SendKeepAlive();
			}
		}

		private void ReadLoop(TcpClient c, bool eventConnection)
		{
			var buf = new List<byte>();
			var chunk = new byte[4096];
			try
			{
				var s = c.GetStream();
				while (!stopped)
				{
					int n = s.Read(chunk, 0, chunk.Length);
					if (n <= 0)
						break;
					buf.AddRange(chunk.Take(n));
					Frame f;
					while ((f = TakeFrame(buf)) != null)
					{
						f.OnEventConnection = eventConnection;
						Handle(f, c);
						Received.Add(f);
					}
				}
			}
			catch { }
			if (eventConnection)
			{
				if (events == c) Close(ref events);
			}
			else if (main == c)
				Close(ref main);
		}

		private static Frame TakeFrame(List<byte> buf)
		{
			while (buf.Count >= 4 && !(buf[0] == 0xFF && buf[1] == 0xFF && buf[2] == 0xFF && buf[3] == 0x55))
				buf.RemoveAt(0);
			if (buf.Count < 11)
				return null;
			int shift = buf[8] == 1 ? 6 : 0;
			int len = buf[4] + (shift > 0 ? buf[9] << 8 : 0);
			int total = 11 + shift + len + 2;
			if (buf.Count < total)
				return null;
			byte[] frame = buf.Take(total).ToArray();
			buf.RemoveRange(0, total);
			ushort crc = Crc(frame, 4, total - 6);
			if (crc != (frame[total - 2] << 8 | frame[total - 1]))
				return null;
			return new Frame
			{
				PanelId = frame[5],
				TicketCode = frame[6],
				Sequence = frame[9 + shift],
				Command = frame[10 + shift],
				Payload = frame.Skip(11 + shift).Take(len).ToArray()
			};
		}

		private void Handle(Frame f, TcpClient c)
		{
			if (f.OnEventConnection)
				return;	// the server's acknowledges of the panel's own frames
			if (Silent)
				return;
			byte[] answer;
			byte cmd;
			switch (f.Command)
			{
				case 0x6A:	// firmware version
				case 0x6B:
					cmd = 0xEB;
					answer = FirmwareAnswer();
					break;
				case 0x0A:	// clock
					cmd = 0x8B;
					var now = DateTime.Now + ClockOffset;
					answer = new[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.DayOfWeek, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
					break;
				case 0x0B:	// user counters: 8 slots of 3 bytes asked, 8 records of 5 answered
					cmd = 0x8C;
					answer = new byte[40];
					for (int i = 0; i < 8 && i * 3 + 2 < f.Payload.Length; i++)
					{
						int slot = f.Payload[i * 3] << 16 | f.Payload[i * 3 + 1] << 8 | f.Payload[i * 3 + 2];
						if (slot == 0)
							continue;
						UserCounters.TryGetValue(slot, out ushort counter);
						answer[i * 5] = f.Payload[i * 3];
						answer[i * 5 + 1] = f.Payload[i * 3 + 1];
						answer[i * 5 + 2] = f.Payload[i * 3 + 2];
						answer[i * 5 + 3] = (byte)(0x80 | (counter >> 8) & 0x7F);
						answer[i * 5 + 4] = (byte)counter;
					}
					break;
				case 0x0C:	// firmware block
					cmd = 0x8D;
					answer = new[] { FirmwareAck };
					break;
				case 0x0F:	// log level
					cmd = 0x90;
					answer = new[] { LogSeverity };
					break;
				case 0x10:	// HEX file version of an extension
					cmd = 0x91;
					answer = HexFileVersion;
					break;
				case 0x11:	// extension HEX block
					cmd = 0x92;
					answer = new[] { FirmwareAck };
					break;
				case 0x12:	// program one extension: its id and the result (0 = success)
					cmd = 0x93;
					answer = new[] { f.Payload.Length > 0 ? f.Payload[0] : (byte)0, FirmwareAck };
					break;
				case 0x48:	// status request
				case 0xD0:	// keep-alive request
				case 0xD1:	// keep-alive acknowledge
					cmd = KEEPALIVE;
					answer = new byte[0];
					break;
				case 0x07:	// full upload from an index (3 bytes) or a date
					cmd = KEEPALIVE;
					answer = new byte[0];
					Keep(f);
					Send(c, f.PanelId, f.Sequence, cmd, answer, false);
					new Thread(() => FullUpload(f.Payload)) { IsBackground = true }.Start();
					return;
				case 0x06:	// set the log level
					LogSeverity = f.Payload.Length > 0 ? f.Payload[0] : (byte)0;
					goto default;
				case 0x02:	// set the clock: yy MM dow dd hh mm ss
					if (f.Payload.Length >= 7)
					{
						try
						{
							var set = new DateTime(2000 + f.Payload[0], f.Payload[1], f.Payload[3], f.Payload[4], f.Payload[5], f.Payload[6]);
							ClockOffset = set - DateTime.Now;
						}
						catch (ArgumentException) { }
					}
					goto default;
				default:
					cmd = ACK;
					answer = new byte[0];
					Keep(f);
					break;
			}
			Send(c, f.PanelId, f.Sequence, cmd, answer, false);
			if (cmd == 0xEB)
				firmwareSent = true;
		}

		private void Keep(Frame f)
		{
			Configuration.GetOrAdd(f.Command, _ => new List<byte[]>()).Add(f.Payload);
		}

		private void FullUpload(byte[] request)
		{
			int from = request.Length >= 3 ? request[0] << 16 | request[1] << 8 | request[2] : 1;
			byte[][] log;
			lock (EventLog)
				log = EventLog.Skip(Math.Max(0, from - 1)).ToArray();
			for (int i = 0; i < log.Length; i += 4)
				SendEventFrame(new byte[322], log.Skip(i).Take(4).ToArray(), from + i);
			SendOwn(UPLOAD_FINISH, new byte[0], false);
		}

		private byte[] FirmwareAnswer()
		{
			byte[] p = new byte[149];
			Encoding.ASCII.GetBytes(Firmware.PadRight(16, '\0').Substring(0, 16)).CopyTo(p, 0);
			Encoding.ASCII.GetBytes(Bootloader.PadRight(16, '\0').Substring(0, 16)).CopyTo(p, 16);
			int counter;
			lock (EventLog)
				counter = EventLog.Count + 1;
			p[32] = McuType;	// firmware 20945 and later: processor type, which shares byte 32 with the counter
			p[33] = (byte)(counter >> 8);
			p[34] = (byte)counter;
			p[35] = HardwareType;
			foreach (var ext in Extensions.Where(e => e.HardwareId >= 2 && e.HardwareId <= 17))
			{
				int o = 36 + (ext.HardwareId - 2) * 6;
				p[o] = (byte)((ext.Double ? 0x30 : 0x20) | ext.Type);
				Encoding.ASCII.GetBytes(ext.Firmware.PadRight(5).Substring(0, 5)).CopyTo(p, o + 1);
			}
			p[132] = (byte)(SdCard ? 1 : 0);
			if (Ticket != null)
				Array.Copy(Ticket, 0, p, 133, 16);
			return p;
		}

		private byte SendEventFrame(byte[] status, byte[][] records, int firstNumber)
		{
			byte[] p = new byte[472];
			Array.Copy(status ?? new byte[0], p, Math.Min(322, status?.Length ?? 0));
			for (int i = 0; i < records.Length && i < 4; i++)
			{
				int n = firstNumber + i;
				int o = 323 + i * 36;
				p[o] = (byte)(n >> 16);
				p[o + 1] = (byte)(n >> 8);
				p[o + 2] = (byte)n;
				Array.Copy(records[i], 0, p, o + 3, 32);
			}
			return SendOwn(EVENTS, p, true);
		}

		private byte SendOwn(byte cmd, byte[] payload, bool eventForm)
		{
			byte seq;
			lock (sendLock)
				seq = ++eventSequence;
			Send(events, 1, seq, cmd, payload, eventForm);
			return seq;
		}

		private void Send(TcpClient c, byte panelId, byte seq, byte cmd, byte[] payload, bool eventForm)
		{
			if (c == null)
				return;
			int shift = eventForm ? 6 : 0;
			byte[] frame = new byte[11 + shift + payload.Length + 2];
			frame[0] = frame[1] = frame[2] = 0xFF;
			frame[3] = 0x55;
			frame[4] = (byte)payload.Length;
			frame[5] = panelId;
			frame[6] = firmwareSent && Ticket != null ? (byte)(Ticket.Sum(b => b) & 0xFF) : (byte)0;
			frame[7] = (byte)(DoublePanel ? 3 : 2);
			frame[8] = (byte)(eventForm ? 1 : 0);
			if (eventForm)
				frame[9] = (byte)(payload.Length >> 8);
			frame[9 + shift] = seq;
			frame[10 + shift] = cmd;
			payload.CopyTo(frame, 11 + shift);
			ushort crc = Crc(frame, 4, frame.Length - 6);
			frame[frame.Length - 2] = (byte)(crc >> 8);
			frame[frame.Length - 1] = (byte)crc;
			try
			{
				lock (sendLock)
					c.GetStream().Write(frame, 0, frame.Length);
			}
			catch { }
		}

		/// <summary>
		/// CRC-16, polynomial 0x1021, initial value 0, most significant bit first.
		/// </summary>
		private static ushort Crc(byte[] arr, int start, int count)
		{
			ushort num = 0;
			for (int i = 0; i < count; i++)
			{
				num ^= (ushort)(arr[start + i] << 8);
				for (int j = 0; j < 8; j++)
					num = (ushort)((num & 0x8000) != 0 ? (num << 1) ^ 0x1021 : num << 1);
			}
			return num;
		}
	}
}
