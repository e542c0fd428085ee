// STAND-IN (GUIDE decision 4): a simulator of AC-215 panels for tests and hand runs. It is not
// the product's panel firmware: it answers the frames the server's own message classes build
// (BaseProtocolMessage.CreateMessage) the way Network.Received reads them. A request answered with
// data gets its command byte + 0x81, every other one the acknowledge 0x80 (see the header of
// src/Brarenix/Musketeer/Shared/ACEntities/AC215Commands.cs). It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Ac215
{
	/// <summary>One simulated panel: what the server sets and what the panel reports.</summary>
	public sealed class SimPanel
	{
		public int Id;
		public byte PanelType = 2;            // 2 single door, 3 two doors (header byte 6)
		public string Firmware = "AC215 5.10";
		public string Bootloader = "BL 1.05";
		public byte Hardware = 1;             // payload byte 34 of the firmware answer
		public byte Board;                    // payload byte 35 (top 3 bits)
		public bool NoFirmware;               // answers the firmware request with the short frame
		public int EventNum = 100;            // number of the last event the panel reported
		public byte[] Status = new byte[18];
		public readonly Queue<byte[]> Events = new Queue<byte[]>();   // 16-byte records
		public TimeSpan ClockOffset;          // panel clock = now + offset
		public DateTime? ClockSet;            // last time the server set
		public string Password = "";
		public readonly Dictionary<int, int> UserCounters = new Dictionary<int, int>(); // slot -> counter (top bit = counter flag)
		public readonly List<byte[]> FirmwareBlocks = new List<byte[]>();
		public int RefuseBlock = -1;          // 0-based block answered with RefuseAck
		public byte RefuseAck = 3;            // eFirmwareAck.BadChecksum
		public bool Silent;                   // answers nothing
	}

	/// <summary>A request as received: panel, command byte and payload.</summary>
	public sealed class SimRequest
	{
		public int PanelId;
		public byte Command;
		public byte[] Data;
		public override string ToString() => $"panel {PanelId} cmd 0x{Command:X2} [{BitConverter.ToString(Data)}]";
	}

	/// <summary>
	/// The panels of one network and the frame handling, apart from the transport: Feed takes the
	/// bytes the server sent and returns the answer bytes.
	/// </summary>
	public sealed class Ac215Panels
	{
		// Command bytes of AC215Commands that get an answer with data.
		public const byte SetTime = 0x02, StartProgram = 0x03, RequestTime = 0x0A, UsersStatus = 0x0B,
			DataBlock = 0x0C, Challenge = 0x0D, RequestEvents = 0x0E, RequestFirmware = 0x6A, Ack = 0x80;

		private readonly object sync = new object();
		private readonly List<byte> pending = new List<byte>();
		public readonly Dictionary<int, SimPanel> Panels = new Dictionary<int, SimPanel>();
		public readonly List<SimRequest> Requests = new List<SimRequest>();
		public event Action<SimRequest> RequestReceived;

		public SimPanel Add(int id, bool twoDoors = false)
		{
			lock (sync) return Panels[id] = new SimPanel { Id = id, PanelType = (byte)(twoDoors ? 3 : 2) };
		}

		public SimRequest[] Received(byte cmd) { lock (sync) return Requests.Where(r => r.Command == cmd).ToArray(); }

		/// <summary>Every request received so far (a copy: Requests grows while the server polls).</summary>
		public SimRequest[] Received() { lock (sync) return Requests.ToArray(); }

		public byte[] Feed(byte[] data, int count)
		{
			var output = new List<byte>();
			lock (sync)
			{
				pending.AddRange(data.Take(count));
				while (true)
				{
					int start = IndexOfStart();
					if (start < 0) { if (pending.Count > 3) pending.RemoveRange(0, pending.Count - 3); break; }
					pending.RemoveRange(0, start);
					if (pending.Count < 11) break;
					int end = 9 + pending[9];              // last payload byte: the length byte counts the command and the payload
					if (pending.Count < end + 2) break;
					int sum = 0;
					for (int i = 4; i <= end; i++) sum += pending[i];
					// Checksum frames carry one byte after the payload, CRC frames two.
					int len = (byte)sum == pending[end + 1] ? end + 2 : end + 3;
					if (pending.Count < len) break;
					byte[] frame = pending.Take(len).ToArray();
					pending.RemoveRange(0, len);
					byte[] answer = Answer(frame);
					if (answer != null) output.AddRange(answer);
				}
			}
			return output.ToArray();
		}

		private int IndexOfStart()
		{
			for (int i = 0; i + 3 < pending.Count; i++)
				if (pending[i] == 0xFF && pending[i + 1] == 0xFF && pending[i + 2] == 0xFF && pending[i + 3] == 0x55) return i;
			return -1;
		}

		private byte[] Answer(byte[] f)
		{
			var req = new SimRequest { PanelId = f[5], Command = f[10], Data = f.Skip(11).Take(Math.Max(0, f[9] - 1)).ToArray() };
			Requests.Add(req);
			RequestReceived?.Invoke(req);
			SimPanel p;
			if (!Panels.TryGetValue(req.PanelId, out p) || p.Silent) return null;
			// A panel answers only when addressed with its own door type (header byte 4).
			if (f[4] != p.PanelType) return null;
			byte cmd = Ack;
			byte[] pl = new byte[0];
			switch (req.Command)
			{
				case RequestFirmware:
					cmd = RequestFirmware + 0x81;
					if (p.NoFirmware) { pl = new byte[8]; Ascii(p.Bootloader, pl, 0, 8); break; }
					pl = new byte[36];
					Ascii(p.Firmware, pl, 0, 16);
					Ascii(p.Bootloader, pl, 16, 16);
					pl[32] = (byte)(p.EventNum >> 8); pl[33] = (byte)p.EventNum;
					pl[34] = p.Hardware; pl[35] = p.Board;
					break;
				case RequestEvents:
					cmd = RequestEvents + 0x81;
					pl = new byte[54];
					Array.Copy(p.Status, pl, 18);
					for (int i = 0; i < 2 && p.Events.Count > 0; i++)
					{
						Array.Copy(p.Events.Dequeue(), 0, pl, 18 + 16 * i, 16);
						p.EventNum = p.EventNum >= 0xFFFF ? 1 : p.EventNum + 1;
						pl[50 + 2 * i] = (byte)(p.EventNum >> 8); pl[51 + 2 * i] = (byte)p.EventNum;
					}
					break;
				case RequestTime:
					cmd = RequestTime + 0x81;
					DateTime now = DateTime.Now + p.ClockOffset;
					pl = new[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.DayOfWeek, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
					break;
				case SetTime:
					if (req.Data.Length >= 7)
					{
						DateTime set = new DateTime(2000 + req.Data[0], req.Data[1], req.Data[3], req.Data[4], req.Data[5], req.Data[6]);
						p.ClockSet = set;
						p.ClockOffset = set - DateTime.Now;
					}
					break;
				case UsersStatus:
					cmd = UsersStatus + 0x81;
					pl = new byte[32];
					for (int i = 0; i < 8; i++)
					{
						int slot = (req.Data[2 * i] << 8) | req.Data[2 * i + 1];
						int counter;
						pl[4 * i] = (byte)(slot >> 8); pl[4 * i + 1] = (byte)slot;
						if (slot != 0 && p.UserCounters.TryGetValue(slot, out counter)) { pl[4 * i + 2] = (byte)(counter >> 8); pl[4 * i + 3] = (byte)counter; }
						else { pl[4 * i + 2] = 0xFF; pl[4 * i + 3] = 0xFF; }
					}
					break;
				case Challenge:
					cmd = Challenge + 0x81;
					pl = new byte[10];
					for (int i = 0; i < 8; i++) pl[2 + i] = (byte)(i < p.Password.Length ? p.Password[i] : '?');
					break;
				case DataBlock:
					cmd = DataBlock + 0x81;
					int block = p.FirmwareBlocks.Count;
					p.FirmwareBlocks.Add(req.Data);
					pl = new[] { block == p.RefuseBlock ? p.RefuseAck : (byte)0 };
					break;
			}
			return Frame(f, cmd, pl);
		}

		private static void Ascii(string s, byte[] dst, int at, int max)
		{
			byte[] b = Encoding.ASCII.GetBytes(s ?? "");
			Array.Copy(b, 0, dst, at, Math.Min(max, b.Length));
		}

		/// <summary>An answer frame to request f: addressed back to the sender, from the panel, same message number, with checksum.</summary>
		public static byte[] Frame(byte[] f, byte cmd, byte[] pl)
		{
			byte[] a = new byte[12 + pl.Length];
			a[0] = a[1] = a[2] = 0xFF; a[3] = 0x55;
			a[4] = f[6]; a[5] = f[7]; a[6] = f[4]; a[7] = f[5]; a[8] = f[8];
			a[9] = (byte)(pl.Length + 1); a[10] = cmd;
			Array.Copy(pl, 0, a, 11, pl.Length);
			int sum = 0;
			for (int i = 4; i < a.Length - 1; i++) sum += a[i];
			a[a.Length - 1] = (byte)sum;
			return a;
		}
	}

	/// <summary>The panels of a TCP network: a listener on 127.0.0.1 (port 0 picks a free port).</summary>
	public sealed class Ac215PanelSimulator : IDisposable
	{
		private TcpListener listener;
		private readonly List<TcpClient> clients = new List<TcpClient>();
		public readonly Ac215Panels Network = new Ac215Panels();
		public int Port { get; private set; }

		public Ac215PanelSimulator Start(int port = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(AcceptLoop) { IsBackground = true, Name = "Ac215Sim accept" }.Start();
			return this;
		}

		private void AcceptLoop()
		{
			try
			{
				while (true)
				{
					TcpClient c = listener.AcceptTcpClient();
					lock (clients) clients.Add(c);
					new Thread(() => Serve(c)) { IsBackground = true, Name = "Ac215Sim client" }.Start();
				}
			}
			catch (Exception) { }
		}

		private void Serve(TcpClient c)
		{
			try
			{
				NetworkStream s = c.GetStream();
				byte[] buf = new byte[4096];
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0)
				{
					byte[] answer = Network.Feed(buf, n);
					if (answer.Length > 0) s.Write(answer, 0, answer.Length);
				}
			}
			catch (Exception) { }
			finally { c.Close(); }
		}

		/// <summary>Stops listening and drops every connection (the panels go off line).</summary>
		public void Stop()
		{
			try { listener?.Stop(); } catch (Exception) { }
			lock (clients) { foreach (var c in clients) try { c.Client.Close(); c.Close(); } catch (Exception) { } clients.Clear(); }
		}

		public void Dispose() => Stop();
	}

	/// <summary>
	/// A Hayes modem on a serial line (a socat pseudo-terminal pair): answers OK to AT, +++, ATH,
	/// ATS0=… and the init strings, CONNECT to ATD…; once connected, the bytes go to the AC-215
	/// panels behind the modem, until +++ and ATH.
	/// </summary>
	public sealed class ModemStandIn : IDisposable
	{
		private readonly FileStream line;
		private readonly Ac215Panels panels;
		private bool online;
		public readonly List<string> Commands = new List<string>();

		public ModemStandIn(string device, Ac215Panels panels)
		{
			this.panels = panels;
			line = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			new Thread(Run) { IsBackground = true, Name = "Modem stand-in" }.Start();
		}

		private void Run()
		{
			byte[] buf = new byte[1024];
			var text = new StringBuilder();
			try
			{
				int n;
				while ((n = line.Read(buf, 0, buf.Length)) > 0)
				{
					string s = Encoding.ASCII.GetString(buf, 0, n);
					if (online && !s.Contains("+++"))
					{
						byte[] answer = panels.Feed(buf, n);
						if (answer.Length > 0) Write(answer);
						continue;
					}
					text.Append(s);
					string all = text.ToString();
					if (all.Contains("+++")) { online = false; Reply("OK"); text.Clear(); all = all.Replace("+++", ""); lock (Commands) Commands.Add("+++"); }
					int cut;
					while ((cut = all.IndexOfAny(new[] { '\r', '\n' })) >= 0)
					{
						string cmd = all.Substring(0, cut).Trim();
						all = all.Substring(cut + 1);
						if (cmd.Length == 0) continue;
						lock (Commands) Commands.Add(cmd);
						if (cmd.StartsWith("ATD", StringComparison.OrdinalIgnoreCase)) { Reply("CONNECT 9600"); online = true; }
						else Reply("OK");
					}
					text.Clear().Append(all);
				}
			}
			catch (Exception) { }
		}

		private void Reply(string s) => Write(Encoding.ASCII.GetBytes("\r\n" + s + "\r\n"));

		private void Write(byte[] b)
		{
			lock (line) { line.Write(b, 0, b.Length); line.Flush(); }
		}

		public void Dispose() { try { line.Dispose(); } catch (Exception) { } }
	}
}
