// Stand-in for an HLX alarm panel (HLX20 or HLX40): a panel simulator on 127.0.0.1 that answers the HLX messages
// as the server's HlxProtocol classes expect them. Frames are those BaseProtocolMessage.CreateMessage builds
// (FF FF FF 55, addresses, number, length = data + command, command, data, checksum of bytes 4 to the end of the
// data). A request is answered by the request + 128 (see eHlxCommands), a download by the acknowledge 130 with one
// response byte (0 OK, 1 wrong authorization code, 2 wrong data), a firmware or file block it wants again by the
// negative acknowledge 131 with the block number, a restore to defaults by 230 when its erase ended. Each block it
// uploads has the layout of the download message that writes it, less the two authorization code bytes; panel
// information adds model (20/40), firmware and database versions; the system status is clock, two status bytes and
// the open and alarm zone bitmaps; the events log is read in pages of 31 eight-byte records.
// It keeps what it is sent (configuration, clock, arm state, bypassed zones, firmware image and files) and answers
// with it. Start by hand (a TCP port on 127.0.0.1, 0 for any; model 20 or 40):
//   mcs -d:HLX_SIMULATOR_MAIN -out:/tmp/hlxsim.exe stubs/HlxPanelSimulator.cs && mono /tmp/hlxsim.exe 5021 40
// It can also sit on a serial line: the panel's end of a pseudo-terminal pair (socat pty,raw,echo=0,link=A
// pty,raw,echo=0,link=B), the server opening the other end. A pseudo-terminal carries bytes at any speed, so the
// panel reads the speed the server set its end to (Linux termios) and, like a UART at another speed, loses every
// byte sent at a speed other than its own (Baudrate; ChangeBoudrateMessage changes it after the acknowledge).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs
{
	public sealed class HlxPanelSimulator : IDisposable
	{
		private readonly TcpListener listener;
		private readonly Thread acceptThread;
		private readonly List<TcpClient> clients = new List<TcpClient>();
		private readonly FileStream line;
		private readonly string serverEnd;
		private readonly object stateLock = new object();
		private volatile bool stopped;
		private bool nakSent;

		/// <summary>
		/// Every command received, in order (for whoever drives the simulator).
		/// </summary>
		public readonly BlockingCollection<byte> Commands = new BlockingCollection<byte>();

		/// <param name="port">TCP port on 127.0.0.1; 0 takes a free one (see Port)</param>
		/// <param name="model">20 or 40: the number of zones, and the model the panel information names</param>
		public HlxPanelSimulator(int port = 0, int model = 40)
		{
			Model = model;
			RestoreDefaults();
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "HLX panel simulator" };
			acceptThread.Start();
		}

		/// <param name="device">the panel's end of a pseudo-terminal pair</param>
		/// <param name="serverEnd">the end the server opens, whose speed the line runs at</param>
		/// <param name="baudrate">the panel's speed</param>
		/// <param name="model">20 or 40</param>
		public HlxPanelSimulator(string device, string serverEnd, int baudrate, int model = 40)
		{
			Model = model;
			Baudrate = baudrate;
			RestoreDefaults();
			this.serverEnd = serverEnd;
			line = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			new Thread(() => Serve(line)) { IsBackground = true, Name = "HLX panel simulator line" }.Start();
		}

		/// <summary>
		/// The TCP port (0 on a serial line).
		/// </summary>
		public int Port
		{
			get { return listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		#region Panel state

		public int Model { get; private set; }

		public byte[] AuthCode = { 0x12, 0x34 };
		public byte FirmwareMajor = 3, FirmwareMinor = 5, DbVersionMajor = 2, DbVersionMinor = 8;

		/// <summary>Date format, time format, owner's name, phone, mobile, address (16 bytes each).</summary>
		public byte[] PanelInformation;
		public byte[] InstallerCode;
		/// <summary>Activation, mode, pulse time, inverted, of PGM 0 and 1.</summary>
		public byte[][] Pgm;
		public byte KeyOption;
		/// <summary>Central station numbers, account codes, private numbers, two dial digits a byte (52 bytes).</summary>
		public byte[] Communications;
		public byte[] Gprs;
		public byte[] GlobalCommunication;
		/// <summary>Enrolment sections by number (history, building, devices, expanders).</summary>
		public Dictionary<byte, byte[]> Enrollment;
		public byte[] Security;
		public byte[] Messages;
		/// <summary>Zone type and partition of each zone.</summary>
		public byte[] Zones;
		public byte MaintenanceOption;

		/// <summary>The panel's clock, or null while it was never set.</summary>
		public DateTime? Clock
		{
			get { lock (stateLock) { return clockOffset.HasValue ? DateTime.Now + clockOffset.Value : (DateTime?)null; } }
			set { lock (stateLock) { clockOffset = value.HasValue ? value.Value - DateTime.Now : (TimeSpan?)null; } }
		}
		private TimeSpan? clockOffset;

		/// <summary>0 disarmed, 1 armed, 2 home armed.</summary>
		public byte ArmMode;
		public bool[] ZoneOpen, ZoneAlarm, ZoneBypassed;
		public bool[] PgmOn = new bool[2];
		public bool AcFail;

		/// <summary>The events log, oldest first: type, reporter, minute, hour, day of year (2 bytes, low first), year - 2000, 0.</summary>
		public readonly List<byte[]> Events = new List<byte[]>();

		/// <summary>The serial line speed (ChangeBoudrateMessage), and the link type named with it.</summary>
		public int Baudrate = 9600;
		public byte LinkType;

		public int ResetCount, RestoreCount;
		public byte LastDefaultLevel;

		/// <summary>A firmware or file block with this number is refused once with a negative acknowledge (0: none).</summary>
		public int NakBlockOnce;

		public int FirmwareBlockLength, FirmwareLastBlock;
		public ushort FirmwareCrc;
		public readonly SortedDictionary<int, byte[]> FirmwareBlocks = new SortedDictionary<int, byte[]>();
		/// <summary>The image of the last firmware upgrade that ended with a right CRC.</summary>
		public byte[] FirmwareImage;
		public bool FirmwareCancelled;

		public byte FileNumber;
		public readonly SortedDictionary<int, byte[]> FileBlocks = new SortedDictionary<int, byte[]>();
		/// <summary>The files downloaded, by file number.</summary>
		public readonly Dictionary<byte, byte[]> Files = new Dictionary<byte, byte[]>();

		/// <summary>
		/// What a panel holds after a restore to defaults.
		/// </summary>
		public void RestoreDefaults()
		{
			lock (stateLock)
			{
				PanelInformation = new byte[66];
				InstallerCode = new byte[] { 0x55, 0x55 };
				Pgm = new[] { new byte[4], new byte[4] };
				KeyOption = 0;
				Communications = Enumerable.Repeat((byte)0xFF, 52).ToArray();
				Gprs = new byte[55];
				GlobalCommunication = new byte[] { 3, 10, 24, 0, 1 };
				Enrollment = new Dictionary<byte, byte[]> { { 0, new byte[8] }, { 1, new byte[8] }, { 2, new byte[16] }, { 3, new byte[8] } };
				Security = new byte[] { 30, 60, 4, 12, 1 };
				Messages = new byte[128];
				Zones = new byte[Model * 2];
				ZoneOpen = new bool[Model];
				ZoneAlarm = new bool[Model];
				ZoneBypassed = new bool[Model];
				ArmMode = 0;
			}
		}

		/// <summary>
		/// Writes a record to the events log.
		/// </summary>
		public void AddEvent(byte type, byte reporter, DateTime when)
		{
			lock (stateLock)
			{
				Events.Add(new[] { type, reporter, (byte)when.Minute, (byte)when.Hour, (byte)(when.DayOfYear & 0xFF), (byte)(when.DayOfYear >> 8), (byte)(when.Year - 2000), (byte)0 });
			}
		}

		#endregion

		#region Connection

		private void AcceptLoop()
		{
			while (!stopped)
			{
				try
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (clients) { clients.Add(client); }
					new Thread(() => Serve(client.GetStream())) { IsBackground = true, Name = "HLX panel simulator link" }.Start();
				}
				catch (Exception)
				{
					if (stopped) return;
				}
			}
		}

		/// <summary>
		/// Reads frames from a link (a TCP connection, or the panel's end of a serial line) and answers each.
		/// </summary>
		private void Serve(Stream stream)
		{
			var input = new List<byte>();
			var buffer = new byte[4096];
			try
			{
				while (!stopped)
				{
					int n = stream.Read(buffer, 0, buffer.Length);
					if (n <= 0) return;
					// On a serial line, bytes sent at another speed than the panel's are lost.
					if (serverEnd != null && LineSpeed(serverEnd) != Baudrate) continue;
					input.AddRange(buffer.Take(n));
					byte[] frame;
					while ((frame = TakeFrame(input)) != null)
					{
						byte[] answer = Answer(frame);
						if (answer != null)
						{
							stream.Write(answer, 0, answer.Length);
							stream.Flush();
						}
					}
				}
			}
			catch (Exception)
			{
				// the link was closed
			}
		}

		/// <summary>
		/// The first whole frame with a right checksum, taken out of input; bytes before it are dropped.
		/// </summary>
		private static byte[] TakeFrame(List<byte> input)
		{
			while (true)
			{
				int startAt = -1;
				for (int i = 0; i + 3 < input.Count; i++)
				{
					if (input[i] == 0xFF && input[i + 1] == 0xFF && input[i + 2] == 0xFF && input[i + 3] == 0x55) { startAt = i; break; }
				}
				if (startAt < 0) return null;
				input.RemoveRange(0, startAt);
				if (input.Count < 11) return null;
				int length = input[9] + 11;
				if (input.Count < length) return null;
				byte[] frame = input.Take(length).ToArray();
				if ((byte)frame.Skip(4).Take(length - 5).Sum(b => b) == frame[length - 1])
				{
					input.RemoveRange(0, length);
					return frame;
				}
				input.RemoveAt(0);
			}
		}

		private static byte[] Frame(byte number, byte command, byte[] data)
		{
			var frame = new byte[data.Length + 12];
			frame[0] = frame[1] = frame[2] = 0xFF;
			frame[3] = 0x55;
			frame[4] = 1; frame[5] = 81; frame[6] = 1; frame[7] = 1;
			frame[8] = number;
			frame[9] = (byte)(data.Length + 1);
			frame[10] = command;
			data.CopyTo(frame, 11);
			frame[frame.Length - 1] = (byte)frame.Skip(4).Take(frame.Length - 5).Sum(b => b);
			return frame;
		}

		[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);
		[DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] private static extern uint cfgetospeed(byte[] termios);

		/// <summary>
		/// The speed a serial line (Linux termios) sends at, in bits a second; 0 if it can't be read.
		/// </summary>
		private static int LineSpeed(string device)
		{
			int fd = open(device, 2 | 0x100 | 0x800);   // O_RDWR | O_NOCTTY | O_NONBLOCK
			if (fd < 0) return 0;
			try
			{
				var termios = new byte[256];
				if (tcgetattr(fd, termios) != 0) return 0;
				switch (cfgetospeed(termios))
				{
					case 11: return 2400;
					case 12: return 4800;
					case 13: return 9600;
					case 14: return 19200;
					case 15: return 38400;
					case 0x1001: return 57600;
					case 0x1002: return 115200;
					default: return 0;
				}
			}
			finally
			{
				close(fd);
			}
		}

		#endregion

		#region Answers

		private const byte ACK = 130, NAK = 131;

		private byte[] Answer(byte[] frame)
		{
			byte number = frame[8];
			byte command = frame[10];
			byte[] data = frame.Skip(11).Take(frame[9] - 1).ToArray();
			Commands.Add(command);
			lock (stateLock)
			{
				byte[] reply;
				byte replyCommand = (byte)(command + 128);
				// Blocks carry no authorization code; the keep-alive carries no data.
				bool authorized = command == 28 || command == 25 || command == 30 || (data.Length >= 2 && data[0] == AuthCode[0] && data[1] == AuthCode[1]);
				if (!authorized)
				{
					return Frame(number, ACK, new byte[] { 1 });
				}
				switch (command)
				{
					// Requests: the block asked for.
					case 104: reply = PanelInformation.Concat(new[] { (byte)Model, FirmwareMajor, FirmwareMinor, DbVersionMajor, DbVersionMinor }).ToArray(); break;
					case 105: reply = InstallerCode; break;
					case 98: reply = new[] { data[2] }.Concat(Pgm[data[2] & 1]).ToArray(); break;
					case 109: reply = new[] { KeyOption }; break;
					case 100: reply = Communications; break;
					case 91: reply = Gprs; break;
					case 99: reply = GlobalCommunication; break;
					case 101: reply = new[] { data[2] }.Concat(Enrollment.ContainsKey(data[2]) ? Enrollment[data[2]] : new byte[0]).ToArray(); break;
					case 97: reply = Security; break;
					case 107: reply = Messages; break;
					case 108: reply = new[] { MaintenanceOption }; break;
					case 122: reply = Zones; break;
					case 115: reply = Status(); break;
					case 113: reply = Enumerable.Range(0, 51).Select(i => (byte)(sbyte)(-40 - i)).ToArray(); break;
					case 121: reply = new byte[] { (byte)((FirmwareMajor << 4) | FirmwareMinor), 1, 0, 7 }.Concat(Bitmap(ZoneBypassed)).ToArray(); break;
					case 114: reply = new[] { (byte)(Events.Count >> 8), (byte)(Events.Count & 0xFF) }; break;
					case 103: reply = EventsPage(data[2]); break;
					case 30: reply = KeepAlive(); replyCommand = 87; break;
					// Restore to defaults: the erase ends, then it is reported.
					case 102:
						LastDefaultLevel = data.Length > 2 ? data[2] : (byte)0;
						RestoreCount++;
						RestoreDefaults();
						reply = new byte[] { 0 };
						break;
					default:
						return Download(number, command, data);
				}
				return Frame(number, replyCommand, reply);
			}
		}

		/// <summary>
		/// A download, a command or a block: it is kept or carried out, then acknowledged.
		/// </summary>
		private byte[] Download(byte number, byte command, byte[] data)
		{
			byte[] block = data.Skip(2).ToArray();
			byte response = 0;
			switch (command)
			{
				case 72: PanelInformation = block.Take(66).ToArray(); break;
				case 73: InstallerCode = block.Take(2).ToArray(); break;
				case 66: Pgm[block[0] & 1] = block.Skip(1).Take(4).ToArray(); break;
				case 77: KeyOption = block[0]; break;
				case 68: Communications = block; break;
				case 59: Gprs = block; break;
				case 67: GlobalCommunication = block; break;
				case 69: Enrollment[block[0]] = block.Skip(1).ToArray(); break;
				case 65: Security = block; break;
				case 75: Messages = block; break;
				case 90: Zones = block; break;
				case 85: break;
				case 83:
					// minute, hour, day of year (low byte first), year - 2000
					Clock = new DateTime(2000 + block[4], 1, 1, block[1], block[0], 0).AddDays(((block[3] << 8) | block[2]) - 1);
					break;
				case 80: response = RemoteActivation(block); break;
				case 84:
					LinkType = block[0];
					Baudrate = (block[1] << 24) | (block[2] << 16) | (block[3] << 8) | block[4];
					break;
				case 106: ResetCount++; break;
				case 23: break;
				case 27:
					FirmwareBlockLength = block[0];
					FirmwareLastBlock = (block[1] << 8) | block[2];
					FirmwareCrc = (ushort)((block[3] << 8) | block[4]);
					FirmwareBlocks.Clear();
					FirmwareCancelled = false;
					nakSent = false;
					break;
				case 28:
				case 25:
					{
						int blockNumber = (data[0] << 8) | data[1];
						if (blockNumber == NakBlockOnce && !nakSent)
						{
							nakSent = true;
							return Frame(number, NAK, new[] { data[0], data[1] });
						}
						(command == 28 ? FirmwareBlocks : FileBlocks)[blockNumber] = data.Skip(2).ToArray();
						break;
					}
				case 29:
					{
						byte[] image = FirmwareBlocks.Values.SelectMany(b => b).ToArray();
						if (Crc(image) == FirmwareCrc) FirmwareImage = image;
						else response = 2;
						break;
					}
				case 31:
					FirmwareCancelled = true;
					FirmwareBlocks.Clear();
					break;
				case 24:
					FileNumber = block[3];
					FileBlocks.Clear();
					nakSent = false;
					break;
				case 26: Files[FileNumber] = FileBlocks.Values.SelectMany(b => b).ToArray(); break;
				default: response = 2; break;
			}
			return Frame(number, ACK, new[] { response });
		}

		/// <summary>
		/// Type (disarm, arm, home arm, bypass, unbypass, PGM on, PGM off), zone or PGM, partition: carried out and
		/// written to the events log (arm 2, disarm 3, home arm 4, bypass 5, reported by zone 0 or the zone).
		/// </summary>
		private byte RemoteActivation(byte[] block)
		{
			byte zone = block[1];
			switch (block[0])
			{
				case 0: ArmMode = 0; AddEvent(3, 0, Clock ?? DateTime.Now); return 0;
				case 1:
				case 2:
					// A panel with an open zone that is not bypassed does not arm.
					if (ZoneOpen.Where((open, i) => open && !ZoneBypassed[i]).Any()) return 2;
					ArmMode = block[0];
					AddEvent((byte)(block[0] == 1 ? 2 : 4), 0, Clock ?? DateTime.Now);
					return 0;
				case 3:
				case 4:
					if (zone < 1 || zone > Model) return 2;
					ZoneBypassed[zone - 1] = block[0] == 3;
					if (block[0] == 3) AddEvent(5, zone, Clock ?? DateTime.Now);
					return 0;
				case 5:
				case 6:
					if (zone > 1) return 2;
					PgmOn[zone] = block[0] == 5;
					return 0;
				default:
					return 2;
			}
		}

		private byte[] Status()
		{
			DateTime? clock = Clock;
			var answer = new List<byte>();
			if (clock.HasValue)
			{
				DateTime c = clock.Value;
				answer.AddRange(new[] { (byte)c.Minute, (byte)c.Hour, (byte)(c.DayOfYear & 0xFF), (byte)(c.DayOfYear >> 8), (byte)(c.Year - 2000) });
			}
			else
			{
				answer.AddRange(new byte[5]);
			}
			bool ready = !ZoneOpen.Where((open, i) => open && !ZoneBypassed[i]).Any();
			answer.Add((byte)((ready ? 1 : 0) | (ArmMode << 1) | (AcFail ? 0x08 : 0)));
			answer.Add((byte)(ArmMode != 0 && ZoneAlarm.Any(a => a) ? 0x08 : 0));
			answer.AddRange(Bitmap(ZoneOpen));
			answer.AddRange(Bitmap(ZoneAlarm));
			return answer.ToArray();
		}

		private byte[] EventsPage(byte page)
		{
			byte[][] records = Events.Skip(page * 31).Take(31).ToArray();
			return new[] { (byte)records.Length, page }.Concat(records.SelectMany(r => r)).ToArray();
		}

		private byte[] KeepAlive()
		{
			var answer = new byte[16];
			answer[0] = (byte)((ZoneOpen.Any(o => o) ? 0 : 1) | (ArmMode << 1) | (AcFail ? 0x08 : 0));
			return answer;
		}

		private static byte[] Bitmap(bool[] flags)
		{
			var bitmap = new byte[(flags.Length + 7) / 8];
			for (int i = 0; i < flags.Length; i++)
			{
				if (flags[i]) bitmap[i >> 3] |= (byte)(1 << (i & 7));
			}
			return bitmap;
		}

		/// <summary>
		/// The CRC an HLX panel checks a firmware image with (16 bits, folding 0xC001 by byte parity).
		/// </summary>
		private static ushort Crc(byte[] image)
		{
			int[] parity = { 0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0 };
			ushort crc = 0;
			foreach (byte b in image)
			{
				ushort x = (ushort)((b ^ crc) & 0xFF);
				crc >>= 8;
				if ((parity[x & 0xF] ^ parity[x >> 4]) != 0) crc ^= 0xC001;
				x = (ushort)(x << 6);
				crc ^= x;
				x = (ushort)(x << 1);
				crc ^= x;
			}
			return crc;
		}

		#endregion

		public void Dispose()
		{
			stopped = true;
			if (listener != null) listener.Stop();
			if (line != null) line.Dispose();
			lock (clients)
			{
				foreach (TcpClient client in clients) client.Close();
			}
		}

#if HLX_SIMULATOR_MAIN
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			int model = args.Length > 1 ? int.Parse(args[1]) : 40;
			using (var panel = new HlxPanelSimulator(port, model))
			{
				Console.WriteLine("HLX" + model + " panel simulator on 127.0.0.1:" + panel.Port + " (authorization code 12 34); Enter stops it");
				Console.ReadLine();
			}
		}
#endif
	}
}
