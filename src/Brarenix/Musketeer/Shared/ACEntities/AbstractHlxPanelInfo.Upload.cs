using System;
using System.Linq;
using System.Text;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel is reached, and the blocks it uploads. Every configuration block a panel uploads has the layout
	/// of the download message that writes it, less that message's two authorization code bytes; data is the whole
	/// frame received and start the position of its first data byte (HlxNetwork.Received). A parser replaces the
	/// configuration objects it fills instead of changing them, so a shallow Clone of the panel can be parsed into
	/// without touching the original.
	/// </summary>
	public partial class AbstractHlxPanelInfo : ICloneable
	{
		/// <summary>
		/// The lowest database version of an HLX panel the server works with; a panel reporting a lower one is locked.
		/// </summary>
		public const double MIN_DB_VERSION = 2.0;

		/// <summary>
		/// The line speeds a baud-rate search tries, in order.
		/// </summary>
		public static readonly int[] BAUDRATES = { 9600, 19200, 38400, 57600, 115200, 4800, 2400 };

		public eHlxNetworkType wType;

		/// <summary>
		/// The panel's four address bytes (IP), or the bytes of the address the GPRS link reports.
		/// </summary>
		public byte[] wIp = new byte[4];

		/// <summary>
		/// The TCP port (IP), or the number of the serial line (Serial, GPRS).
		/// </summary>
		public int iPort;

		/// <summary>
		/// The speed of the serial line.
		/// </summary>
		public int iSpeed = 9600;

		/// <summary>
		/// Whether the network asks the panel for its status, information and events by itself.
		/// </summary>
		public bool bPooling;

		/// <summary>
		/// The panel's database version, e.g. 2.8; 0 until the panel reported it.
		/// </summary>
		public double fDBVersion;

		/// <summary>
		/// The panel's firmware version as text, e.g. "3.05".
		/// </summary>
		public string tFWVersion = string.Empty;

		/// <summary>
		/// The configuration of each zone, from zone 1.
		/// </summary>
		public HlxZoneInfo[] zonesInfo = new HlxZoneInfo[0];

		/// <summary>
		/// The number of zones: 40 for an HLX40, 20 for an HLX20. The panel information a panel uploads names its model
		/// by this number.
		/// </summary>
		public int ZoneNumber
		{
			get { return this is HLX40PanelInfo ? 40 : 20; }
		}

		/// <summary>
		/// Whether the panel reported a database version the server works with.
		/// </summary>
		public bool IsVersionValid
		{
			get { return fDBVersion >= MIN_DB_VERSION; }
		}

		public string IPAddress()
		{
			return string.Join(".", wIp.Select(b => b.ToString()));
		}

		#region Communication blocks of both models

		private AbstractHlxCommunicationInfo Communication
		{
			get { return this is HLX40PanelInfo ? ((HLX40PanelInfo)this).commInfo : ((HLX20PanelInfo)this).commInfo; }
			set
			{
				if (this is HLX40PanelInfo) ((HLX40PanelInfo)this).commInfo = value;
				else ((HLX20PanelInfo)this).commInfo = value;
			}
		}

		private HlxSecurityInfo Security
		{
			set
			{
				if (this is HLX40PanelInfo) ((HLX40PanelInfo)this).securityInfo = value;
				else ((HLX20PanelInfo)this).securityInfo = value;
			}
		}

		private HlxEnrollmentInfo Enrollment
		{
			get { return this is HLX40PanelInfo ? ((HLX40PanelInfo)this).enrollmentInfo : ((HLX20PanelInfo)this).enrollmentInfo; }
			set
			{
				if (this is HLX40PanelInfo) ((HLX40PanelInfo)this).enrollmentInfo = value;
				else ((HLX20PanelInfo)this).enrollmentInfo = value;
			}
		}

		#endregion

		#region Upload parsers

		/// <summary>
		/// The panel information (PanelInformationDownloadMessage): date format, time format, owner's name, phone,
		/// mobile and address in 16 bytes each; then what only the panel writes: its model (20 or 40, see ZoneNumber),
		/// firmware version major and minor, database version major and minor (71 bytes).
		/// </summary>
		/// <returns>false when the panel is of the other model; nothing is read then</returns>
		public bool ParsePanelInfoUpload(byte[] data, int start)
		{
			if (data[start + 66] != ZoneNumber)
			{
				return false;
			}
			eDateFormat = (eHlxDateFormat)data[start];
			eTimeFormat = (eHlxTimeFormat)data[start + 1];
			tOwnerName = ReadText(data, start + 2);
			tOwnerPhone = ReadText(data, start + 18);
			tOwnerMobile = ReadText(data, start + 34);
			tOwnerAddress = ReadText(data, start + 50);
			tFWVersion = data[start + 67] + "." + data[start + 68].ToString("00");
			fDBVersion = data[start + 69] + (data[start + 70] / 10d);
			return true;
		}

		/// <summary>
		/// The installer code (InstallerCodeDownloadMessage): its two bytes.
		/// </summary>
		public void ParseInstallerCodeUpload(byte[] data, int start)
		{
			InstallerCode = new[] { data[start], data[start + 1] };
		}

		/// <summary>
		/// One automation block (AutomationConfigurationDownloadMessage): the PGM (0 or 1), its activation, mode, pulse
		/// time and 1 when inverted.
		/// </summary>
		public void ParseAutomationConfigurationUpload(byte[] data, int start)
		{
			HlxAutomationSettingsInfo settings = (HlxAutomationSettingsInfo)autoSettingsInfo.Clone();
			settings.PGM = (HlxPGMInfo[])settings.PGM.Clone();
			settings.PGM[data[start]] = new HlxPGMInfo
			{
				wActivation = data[start + 1],
				wMode = data[start + 2],
				wPulseTime = data[start + 3],
				bInverted = data[start + 4] != 0
			};
			autoSettingsInfo = settings;
		}

		/// <summary>
		/// The automation key option (AutomationKeyOptionDownloadMessage): 1 when the PGMs are switched from the keypad.
		/// </summary>
		public void ParseAutomationKeyOptionUpload(byte[] data, int start)
		{
			HlxAutomationSettingsInfo settings = (HlxAutomationSettingsInfo)autoSettingsInfo.Clone();
			settings.bPanelKeypadPGM = data[start] != 0;
			autoSettingsInfo = settings;
		}

		/// <summary>
		/// The communication numbers and codes (CommunicationNumbersAndCodesDownloadMessage): two central station
		/// numbers of 8 bytes, two account codes of 2 bytes, four private numbers of 8 bytes, two dial digits a byte.
		/// </summary>
		public void ParseCommunicationsUpload(byte[] data, int start)
		{
			AbstractHlxCommunicationInfo comm = (AbstractHlxCommunicationInfo)Communication.Clone();
			comm.tCentralStationPhones = new string[AbstractHlxCommunicationInfo.CENTRAL_STATIONS];
			comm.tAccountCodes = new string[AbstractHlxCommunicationInfo.CENTRAL_STATIONS];
			comm.tPrivatePhones = new string[AbstractHlxCommunicationInfo.PRIVATE_PHONES];
			for (int i = 0; i < AbstractHlxCommunicationInfo.CENTRAL_STATIONS; i++)
			{
				comm.tCentralStationPhones[i] = ReadDialString(data, start + (i * 8), 16);
				comm.tAccountCodes[i] = ReadDialString(data, start + 16 + (i * 2), 4);
			}
			for (int i = 0; i < AbstractHlxCommunicationInfo.PRIVATE_PHONES; i++)
			{
				comm.tPrivatePhones[i] = ReadDialString(data, start + 20 + (i * 8), 16);
			}
			Communication = comm;
		}

		/// <summary>
		/// The GPRS settings (GPRSSettingsDownloadMessage): 1 when enabled, the server's four address bytes, its port
		/// (big-endian 16 bits), then APN, user and password in 16 bytes each.
		/// </summary>
		public void ParseGPRSSettingsUpload(byte[] data, int start)
		{
			AbstractHlxCommunicationInfo comm = (AbstractHlxCommunicationInfo)Communication.Clone();
			comm.GPRSSettings = new HlxGPRSSettingsInfo
			{
				bEnabled = data[start] != 0,
				wServerIp = new[] { data[start + 1], data[start + 2], data[start + 3], data[start + 4] },
				iServerPort = (data[start + 5] << 8) + data[start + 6],
				tAPN = ReadText(data, start + 7),
				tUser = ReadText(data, start + 23),
				tPassword = ReadText(data, start + 39)
			};
			Communication = comm;
		}

		/// <summary>
		/// The global communication settings (GlobalCommunicationSettingsDownloadMessage): dial attempts, rings to
		/// answer, test report period, 1 for pulse dialling, reporting protocol.
		/// </summary>
		public void ParseGlobalCommunicationSettingsUpload(byte[] data, int start)
		{
			AbstractHlxCommunicationInfo comm = (AbstractHlxCommunicationInfo)Communication.Clone();
			comm.wDialAttempts = data[start];
			comm.wRingsToAnswer = data[start + 1];
			comm.wTestReportPeriod = data[start + 2];
			comm.bPulseDialing = data[start + 3] != 0;
			comm.wReportingProtocol = data[start + 4];
			Communication = comm;
		}

		/// <summary>
		/// One enrolment section (EnrollingDownloadMessage): the section (EnrollmentType's number), then its bytes up to
		/// the end of the data.
		/// </summary>
		public void ParseEnrollingUpload(byte[] data, int start)
		{
			HlxEnrollmentInfo enrollment = (HlxEnrollmentInfo)Enrollment.Clone();
			byte[] section = data.Skip(start + 1).Take(DataLength(data, start) - 1).ToArray();
			switch (data[start])
			{
				case 0: enrollment.History = section; break;
				case 1: enrollment.Building = section; break;
				case 2: enrollment.Devices = section; break;
				default: enrollment.Expanders = section; break;
			}
			Enrollment = enrollment;
		}

		/// <summary>
		/// The security configuration (SecurityInfoDownloadMessage): entry delay, exit delay, siren time, supervision
		/// time, 1 when critical failures are reported.
		/// </summary>
		public void ParseSecurityUpload(byte[] data, int start)
		{
			Security = new HlxSecurityInfo
			{
				wEntryDelay = data[start],
				wExitDelay = data[start + 1],
				wSirenTime = data[start + 2],
				wSupervisionTime = data[start + 3],
				bCriticalFail = data[start + 4] != 0
			};
		}

		/// <summary>
		/// The messages configuration (MessagesConfigurationDownloadMessage): each text in 16 bytes, in order.
		/// </summary>
		public void ParseMessageUpload(byte[] data, int start)
		{
			HlxMessageInfo messages = (HlxMessageInfo)messageInfo.Clone();
			messages.tMessages = new string[HlxMessageInfo.MESSAGES];
			for (int i = 0; i < HlxMessageInfo.MESSAGES; i++)
			{
				messages.tMessages[i] = ReadText(data, start + (i * 16));
			}
			messageInfo = messages;
		}

		/// <summary>
		/// The zones (ZoneInformationDownloadMessage): zone type and partition of each zone, from zone 1, as many as
		/// the data holds.
		/// </summary>
		public void ParseZoneInformationUpload(byte[] data, int start)
		{
			int zones = DataLength(data, start) / 2;
			zonesInfo = Enumerable.Range(0, zones).Select(i => new HlxZoneInfo
			{
				ID = i + 1,
				wZoneType = data[start + (i * 2)],
				wPartition = data[start + (i * 2) + 1]
			}).ToArray();
		}

		/// <summary>
		/// The system status. Its clock has the layout SystemStatusDownloadMessage writes: minute, hour, 1-based day of
		/// the year (little-endian 16 bits), year less 2000; a day 0 is a clock never set (DEFAULT_DATE). Then the
		/// status bits as a keep-alive record has them: Ready (bit 0), the arm mode (bits 1 and 2), AC fail, low
		/// battery, tamper, supervision, RF jamming (bits 3 to 7); no telephone line, panic, memory alarm and the siren
		/// (bits 0 to 3 of the next byte); then a bitmap of the open zones and one of the zones in alarm, ZoneNumber
		/// bits each, zone 1 in bit 0. The panel itself is not changed.
		/// </summary>
		public HlxSystemStatusInfo ParseSystemStatusUpload(byte[] data, int start)
		{
			int day = (data[start + 3] << 8) + data[start + 2];
			byte flags = data[start + 5];
			byte flags2 = data[start + 6];
			int bitmapLength = (ZoneNumber + 7) / 8;
			return new HlxSystemStatusInfo
			{
				ID = ID,
				PanelTime = day == 0 ? DEFAULT_DATE : new DateTime(2000 + data[start + 4], 1, 1, data[start + 1] % 24, data[start] % 60, 0).AddDays(day - 1),
				Ready = (flags & 1) != 0,
				Arm = (eArmMode)((flags >> 1) & 0x3),
				AcFail = (flags & 0x08) != 0,
				LowBattery = (flags & 0x10) != 0,
				SystemTamper = (flags & 0x20) != 0,
				SystemSupervision = (flags & 0x40) != 0,
				RFJamming = (flags & 0x80) != 0,
				NoTelephoneLine = (flags2 & 1) != 0,
				Panic = (flags2 & 2) != 0,
				MemoryAlarm = (flags2 & 4) != 0,
				hSkSiRen = (flags2 & 8) != 0,
				ZoneOpen = ReadBitmap(data, start + 7, ZoneNumber),
				ZoneAlarm = ReadBitmap(data, start + 7 + bitmapLength, ZoneNumber)
			};
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The number of data bytes of the frame: its length byte, two before the data, counts the command too.
		/// </summary>
		private static int DataLength(byte[] data, int start)
		{
			return data[start - 2] - 1;
		}

		/// <summary>
		/// A text of 16 bytes, one character a byte, ended by the first zero byte (BaseHlxMessage.Convert2ByteArray).
		/// </summary>
		private static string ReadText(byte[] data, int offset)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < 16 && data[offset + i] != 0; i++)
			{
				text.Append((char)data[offset + i]);
			}
			return text.ToString();
		}

		/// <summary>
		/// Dial digits two a byte, the first in the low nibble; A is read as '*', C as '#', and F pads the rest
		/// (CommunicationNumbersAndCodesDownloadMessage.WriteDialString).
		/// </summary>
		private static string ReadDialString(byte[] data, int offset, int length)
		{
			StringBuilder digits = new StringBuilder();
			for (int i = 0; i < length / 2; i++)
			{
				digits.Append(FlipNibbels(data[offset + i]).ToString("X2"));
			}
			return digits.ToString().TrimEnd('F').Replace('A', '*').Replace('C', '#');
		}

		/// <summary>
		/// count flags from a bitmap, flag i in bit (i &amp; 7) of byte (i &gt;&gt; 3).
		/// </summary>
		private static bool[] ReadBitmap(byte[] data, int offset, int count)
		{
			return Enumerable.Range(0, count).Select(i => (data[offset + (i >> 3)] & (1 << (i & 7))) != 0).ToArray();
		}

		#endregion
	}
}
