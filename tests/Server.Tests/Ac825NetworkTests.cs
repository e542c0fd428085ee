/*
 * Tests Ac825Network end to end against an AC-825 panel simulator listening on 127.0.0.1. Each
 * test starts the simulator on a port from FreePortPair, stores a network and its panels through
 * Open, and waits in Connected until both the command connection and the panel's event connection
 * are up. It then drives one IAcNetwork member and checks the frames the simulator recorded, the
 * events the network raised and the database rows left behind. Frames narrows the simulator's
 * record to the command connection, HexText builds Intel HEX input for the firmware tests, and
 * ConfigModeSetting switches the engine's configuration mode. Every test disposes the network in a
 * finally block before the simulator's using block ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Properties;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Stubs;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The AC-825 network (Ac825Network) against the AC-825 panel simulator on 127.0.0.1,
	/// driven through the IAcNetwork members NetworkManagement and MainEngine use.
	/// </summary>
	[Collection("Database")]
	public class Ac825NetworkTests : NetworkTestsBase
	{
		public Ac825NetworkTests(DatabaseFixture db) : base(db) { }

		/// <summary>
		/// A single enabled panel whose version is marked as accepted. Open stores it in the
		/// database, and net[1] returns it afterwards.
		/// </summary>
		private static Ac825PanelInfo NewPanel() =>
			new Ac825PanelInfo { tDesc = "ac825", IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true, bDoublePanel = true,
				tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 };

		/// <summary>
		/// A TCP network to the simulator with the panels stored and loaded, as NetworkManagement
		/// does, and polled.
		/// </summary>
		private Ac825Network Open(Ac825PanelSimulator sim, params BasePanelInfo[] panels)
		{
			var ni = new Ac825NetworkInfo { tDesc = "net825", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true };
			// InsertNetwork returns the stored record carrying its database ID, which the panels
			// below need as their IdNetwork.
			ni = (Ac825NetworkInfo)NetworksDB.Instance.InsertNetwork(ni);
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i].IdNetwork = ni.ID;
				// The stored record replaces the entry in the params array but not a caller's own
				// variable, so tests that need the panel's ID read it back as net[1].BaseInfo.
				panels[i] = PanelsDB.Instance.InsertPanel(panels[i], new bool[8], new bool[8], new PanelFilterInfo[0]);
				// Clears any download rows left for this panel ID, so a test sees only the rows it
				// creates itself.
				db.DB.DeleteDownloadByPanel(panels[i].ID);
			}
			var net = new Ac825Network(ni);
			// The panels are loaded before Pool starts polling, the same order NetworkManagement
			// uses, so the first poll already knows the panel.
			net.UpdatePanels(panels, new LinksPanelInfo[0]);
			net.Pool();
			return net;
		}

		private static void Connected(Ac825Network net, Ac825PanelSimulator sim)
		{
			// Both simulator sides must be up: the server's connection to the panel and the
			// panel's own event connection. Only then is the network expected to report Connected,
			// each within 10 seconds.
			Assert.True(Wait(() => sim.ServerConnected && sim.EventConnectionOpen, 10000), "panel not connected both ways");
			Assert.True(Wait(() => net.Connected, 10000), "network not connected: status " + net.Info.wStatus);
		}

		[Fact]
		public void ConnectsListensForThePanelKeepsAliveAndGoesOfflineOnLoss()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				try
				{
					Connected(net, sim);
					// The panel's keep-alive on its own connection is answered there.
					Assert.NotNull(sim.WaitFor(0xD1, TimeSpan.FromSeconds(8), f => f.OnEventConnection));
					// Stopping the simulator early drops both connections. The using block's later
					// Dispose call repeats this on an already stopped simulator.
					sim.Dispose();
					// Detecting the loss is given 20 seconds, twice the connect timeout, because
					// it depends on the network noticing the missing keep-alive exchange.
					Assert.True(Wait(() => !net.Connected, 20000), "still connected: status " + net.Info.wStatus);
				}
				finally { net.Dispose(); }
			}
		}
		[Fact]
		public void ADownloadRowReachesThePanelAndLeavesTheQueueWhenAcknowledged()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				BasePanelInfo panel = NewPanel();
				Ac825Network net = Open(sim, panel);
				try
				{
					Connected(net, sim);
					// The panel is re-read so that panel.ID is the stored ID, which the download
					// query below filters on.
					panel = net[1].BaseInfo;
					var tz = new TimezoneInfo { tDesc = "Mornings" };
					tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = new DateTime(2000, 1, 1, 7, 0, 0), tEnd = new DateTime(2000, 1, 1, 12, 0, 0) });
					// Storing a time zone is what creates the UpdateTimezone download rows;
					// Assert.NotEmpty on the next line checks that.
					tz.ID = db.DB.InsertTimezone(tz);
					DownloadInfo[] rows = db.DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone);
					Assert.NotEmpty(rows);
					Assert.True(net.AddMessages(rows));
					// The simulator keeps configuration keyed by command byte, so a key for
					// UpdateTimezone means the frame arrived.
					Assert.True(Wait(() => sim.Configuration.ContainsKey((byte)AC215Commands.UpdateTimezone)), "no time zone frame");
					// Rows leave the database only after the panel acknowledges them, so an empty
					// query proves the acknowledgement was handled.
					Assert.True(Wait(() => db.DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone).Length == 0), "rows left");
					Assert.True(Wait(() => net.DownloadsNum == 0));
					db.DB.DeleteTimezone(tz.ID);
				}
				finally { net.Dispose(); }
			}
		}

		[Fact]
		public void EventsAndStatusAreAcknowledgedAndRaisedDecoded()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				var raised = new List<AnswerEventsEventArgs>();
				net.AnswerEvents += (s, a) => { lock (raised) raised.Add(a); };
				try
				{
					Connected(net, sim);
					byte[] record = Ac825PanelSimulator.EventRecord(1, (byte)eEventCategory.EC_INPUT, 3, new byte[] { 0x19, 0x05 });
					// 34 status bytes numbered 1 to 34, so any reordering or truncation in
					// decoding would show.
					byte[] status = Enumerable.Range(1, 34).Select(i => (byte)i).ToArray();
					sim.SendEvents(status, record);
					// Byte 5 of a raw record holds the event category; events matching EC_INPUT
					// identify the injected record among any others raised.
					Func<AnswerEventsEventArgs> got = () => { lock (raised) return raised.FirstOrDefault(a => a.Events.Any(e => e != null && e[5] == (byte)eEventCategory.EC_INPUT)); };
					Assert.True(Wait(() => got() != null), "no event raised");
					byte[] ev = got().Events.First(e => e != null);
					Assert.Equal(record, ev);
					// Rebuilds a 7-bit number from the top bits of bytes 2 to 4: two bits from
					// ev[2] become bits 6–5, two from ev[3] become bits 4–3, and three from ev[4]
					// become bits 2–0. The expected 1 is the first argument given to EventRecord,
					// meaning only bit 5 of ev[4] is set.
					Assert.Equal(1, ((ev[2] & 0xC0) >> 1) | ((ev[3] & 0xC0) >> 3) | ((ev[4] & 0xE0) >> 5));
					// Either of the two command bytes counts as the acknowledgement, but only when
					// it is sent on the event connection.
					Assert.True(Wait(() => sim.Received.Any(f => f.OnEventConnection && (f.Command == 0x50 || f.Command == 0x43))), "events not acknowledged");
				}
				finally { net.Dispose(); }
			}
		}

		[Fact]
		public void SetsAndReadsThePanelClock()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				var times = new List<AnswerTimeEventArgs>();
				net.AnswerTime += (s, a) => { lock (times) times.Add(a); };
				try
				{
					Connected(net, sim);
					// Skews the panel clock by two hours, so a successful update shows as the
					// offset shrinking to under a minute.
					sim.ClockOffset = TimeSpan.FromHours(2);
					// Called through IAcNetwork, the way the engine reaches it.
					Assert.True(((IAcNetwork)net).AddUpdateTime(1));
					Assert.True(Wait(() => sim.ClockOffset.Duration() < TimeSpan.FromMinutes(1)), "clock not set: " + sim.ClockOffset);
					Assert.True(net.AddRequestTime(1));
					Assert.True(Wait(() => { lock (times) return times.Count > 0; }), "no time answer");
					// The time read back should be close to the server's clock, which shows the
					// earlier update took effect.
					lock (times) Assert.True((times[0].Date - DateTime.Now).Duration() < TimeSpan.FromMinutes(1), times[0].Date.ToString("o"));
				}
				finally { net.Dispose(); }
			}
		}
		[Fact]
		public void SetsAndReadsThePanelLogLevel()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				// LogSeverity finds the network by its ID through NetworksManager, so it must be
				// registered there and removed again in the finally block.
				NetworksManager.Instance.Add(net);
				try
				{
					Connected(net, sim);
					Assert.True(LogSeverity.Instance.SetLogSeverity(net.Info.ID, eEmbeddedLogSeverity.Info));
					Assert.True(Wait(() => sim.LogSeverity == (byte)eEmbeddedLogSeverity.Info), "level not set");
					Assert.Equal(eEmbeddedLogSeverity.Info, LogSeverity.Instance.GetLogSeverity(net.Info.ID));
					sim.LogSeverity = 0;
					// The level was changed only inside the simulator, so getting LS_NO_LOG shows
					// that GetLogSeverity asks the panel rather than returning the value it set.
					Assert.Equal(eEmbeddedLogSeverity.LS_NO_LOG, LogSeverity.Instance.GetLogSeverity(net.Info.ID));
				}
				finally { NetworksManager.Instance.Remove(net.Info.ID); net.Dispose(); }
			}
		}

		/// <summary>
		/// The frames the panel received so far, in order (the simulator keeps them all).
		/// </summary>
		private static Ac825PanelSimulator.Frame[] Frames(Ac825PanelSimulator sim) =>
			sim.Received.ToArray().Where(f => !f.OnEventConnection).ToArray();

		/// <summary>
		/// Configuration mode as the engine reads it at its start: the ConfigModeEnable setting.
		/// </summary>
		private static void ConfigModeSetting(bool on)
		{
			// Changing the setting alone is not enough; the engine's private ConfigModeEnable
			// method is invoked by reflection so the engine reads the value again, as it does at
			// startup.
			Settings.Default["ConfigModeEnable"] = on;
			typeof(MainEngine).GetMethod("ConfigModeEnable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainEngine.Instance, null);
		}

		[Fact]
		public void EntersConfigurationModeForDownloadsAndLeavesItWhenTheyAreDone()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				BasePanelInfo panel = NewPanel();
				Ac825Network net = Open(sim, panel);
				// Enabled before the time zone is stored, so the resulting download must be
				// wrapped in configuration-mode frames.
				ConfigModeSetting(true);
				var tz = new TimezoneInfo { tDesc = "Evenings" };
				try
				{
					Connected(net, sim);
					panel = net[1].BaseInfo;
					tz.arrDays.Add(new TimezoneDayInfo { eDay = 2, tStart = new DateTime(2000, 1, 1, 17, 0, 0), tEnd = new DateTime(2000, 1, 1, 22, 0, 0) });
					tz.ID = db.DB.InsertTimezone(tz);
					Assert.True(net.AddMessages(db.DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone)));
					// Finds the first CONFIGURATION_MODE frame whose payload byte 0 is on (1 =
					// enter, 0 = leave), or −1 if there is none.
					Func<byte, int> modeAt = on => Array.FindIndex(Frames(sim), f => f.Command == (byte)AC215Commands.CONFIGURATION_MODE && f.Payload[0] == on);
					Assert.True(Wait(() => modeAt(0) >= 0), "configuration mode not left");
					int tzAt = Array.FindIndex(Frames(sim), f => f.Command == (byte)AC215Commands.UpdateTimezone);
					// The required order is enter, then the time zone frame, then leave. A
					// download sent outside the mode, or a mode left too early, changes these
					// indexes.
					Assert.True(modeAt(1) >= 0 && modeAt(1) < tzAt && tzAt < modeAt(0), $"order: enter {modeAt(1)}, time zone {tzAt}, leave {modeAt(0)}");
					Assert.True(Wait(() => !((Ac825Panel)net[1]).ConfigurationMode), "panel still in configuration mode");
				}
				finally
				{
					// Turned off again before the next test, because the setting and the engine
					// are shared across tests.
					ConfigModeSetting(false);
					net.Dispose();
					if (tz.ID > 0) db.DB.DeleteTimezone(tz.ID);
				}
			}
		}

		[Fact]
		public void ManualCommandsForgiveAndSpecialRequestsReachThePanelAndReportTheirState()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				BasePanelInfo panel = NewPanel();
				Ac825Network net = Open(sim, panel);
				var states = new List<ManualOperationStateEventArgs>();
				net.ManualOperationState += (s, a) => { lock (states) states.Add(a); };
				try
				{
					Connected(net, sim);
					panel = net[1].BaseInfo;
					int user = db.DB.InsertEmployee(new EmployeeInfo { tFirstName = "Forgiven" });
					// Puts the employee in slot 0x010203 of the panel; the forgive command below
					// must carry this slot instead of the employee ID.
					db.DB.InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = 0x010203, IdEntity = user });
					Assert.True(net.AddManualOperation(new ManualOperaionInfo { ManualType = eManual.Input, arrId = new[] { 3 }, iType = 2 }, 1));
					Assert.True(net.AddManualOperation(new ManualOperaionInfo { ManualType = eManual.Forgive, arrId = new[] { 2 }, iType = 1, UserID = user }, 1));
					Assert.True(net.AddManualOperation(new ManualOperaionInfo { ManualType = eManual.SpecialRequests }, 1));
					// Each of the three operations must report its state, and each report must say
					// it was received.
					Assert.True(Wait(() => { lock (states) return states.Count >= 3; }), "states: " + states.Count);
					lock (states) Assert.All(states, a => Assert.True(a.Received));
					var f = Frames(sim);
					Assert.Equal(2, f.Last(x => x.Command == (byte)AC215Commands.InputManual).Payload[2]);
					// Forgive payload: 1 and 2 from the operation (iType and the ID), then slot
					// 0x010203 as four big-endian bytes 0, 1, 2, 3.
					Assert.Equal(new byte[] { 1, 2, 0, 1, 2, 3 }, f.Last(x => x.Command == (byte)AC215Commands.FORGIVE).Payload);
					// Special requests carry 2 followed by the PP825 panel type.
					Assert.Equal(new byte[] { 2, (byte)PanelType.PP825 }, f.Last(x => x.Command == (byte)AC215Commands.cmdSpecialRequests).Payload);
				}
				finally { net.Dispose(); }
			}
		}

		[Fact]
		public void AFullUploadBringsThePanelsStoredRecordsAgain()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				var raised = new List<byte[]>();
				net.AnswerEvents += (s, a) => { lock (raised) raised.AddRange(a.Events.Where(e => e != null)); };
				try
				{
					Connected(net, sim);
					byte[][] stored = { Ac825PanelSimulator.EventRecord(1, (byte)eEventCategory.EC_INPUT, 1, new byte[] { 0x19, 0x01 }),
						Ac825PanelSimulator.EventRecord(1, (byte)eEventCategory.EC_INPUT, 2, new byte[] { 0x19, 0x02 }) };
					// Sends the two records with an all-zero status, so the panel holds them as
					// already delivered once.
					sim.SendEvents(new byte[34], stored);
					// Counts raised events that are byte-for-byte copies of the two stored
					// records: 2 after the first delivery, 4 after the full upload.
					Func<int> copies = () => { lock (raised) return raised.Count(e => stored.Any(r => r.SequenceEqual(e))); };
					Assert.True(Wait(() => copies() == 2), "records not raised: " + copies());
					// MainEngine.OnFullUploadInitialized asks for it by the panel's hardware id.
					Assert.True(net.AddStartFullUpload(1));
					Assert.True(Wait(() => copies() == 4), "records not uploaded again: " + copies());
					// The pause gives any repeated upload time to appear; the next lines then
					// require exactly one FULL_UPLOAD frame and no extra copies.
					Thread.Sleep(2500);
					Assert.Single(Frames(sim), x => x.Command == (byte)AC215Commands.FULL_UPLOAD);
					Assert.Equal(4, copies());
				}
				finally { net.Dispose(); }
			}
		}

		[Fact]
		public void SearchesExtensionsAndProgramsPanelAndExtensionFirmwareFromHexFilesWithProgress()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Extensions.Add(new Ac825PanelSimulator.Extension { HardwareId = 2, Type = 1, Firmware = "v1.00" });
				sim.Start();
				var ext = new PanelExt825Info { tDesc = "ext2", IdHardware = 2, bEnabled = true, bVersionOK = true, tFirmware = "v1.00", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 };
				Ac825Network net = Open(sim, NewPanel(), ext);
				var status = new List<eDownloadFirmwareStatus>();
				var extStates = new List<ManualOperationStateEventArgs>();
				net.FirmwareProgrammingStatus += (s, a) => { lock (status) status.Add(a.GetStatus()); };
				net.FirmwareProgrammAC825ExtensionsState += (s, a) => { lock (extStates) extStates.Add(a); };
				// The directory is named after the port so concurrent runs do not share files; it
				// is deleted in the finally block.
				string dir = Path.Combine(Path.GetTempPath(), "ac825fw" + port);
				Directory.CreateDirectory(dir);
				try
				{
					Connected(net, sim);
					// Refused for ID 2, which in this test is the extension, and accepted for the
					// panel's ID 1.
					Assert.False(net.AddSearchExtensionManualRequset(2));
					Assert.True(net.AddSearchExtensionManualRequset(1));
					Assert.NotNull(sim.WaitFor((byte)AC215Commands.SEARCH_NEW_EXTENSIONS, TimeSpan.FromSeconds(8)));

					// An Intel HEX file of 40 data lines: 5 blocks of 8 lines.
					string hex = HexText(40);
					File.WriteAllText(Path.Combine(dir, "ext805.hex"), hex);
					File.WriteAllText(Path.Combine(dir, "ac825.hex"), hex);

					// Extensions first: their HEX file goes to the panel, then each listed one is programmed.
					Assert.True(net.AddFirmwareUpgradeExtensions(1, File.ReadAllText(Path.Combine(dir, "ext805.hex")), new[] { 2 }, "v1.23"));
					Assert.True(Wait(() => { lock (extStates) return extStates.Count > 0; }, 15000), "extension not programmed");
					var f = Frames(sim);
					// With 40 lines (5 blocks), exactly 6 extension message frames are expected,
					// followed by a PROGRAM_AC825_EXTENSIONS frame naming hardware ID 2.
					Assert.Equal(6, f.Count(x => x.Command == (byte)AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE));
					Assert.Equal(2, f.Last(x => x.Command == (byte)AC215Commands.PROGRAM_AC825_EXTENSIONS).Payload[0]);

					// The panel's own firmware, with its progress counted down.
					long total = 0, least = long.MaxValue;
					Assert.True(net.AddFirmwareUpgrade(1, File.ReadAllText(Path.Combine(dir, "ac825.hex"))));
					Assert.True(Wait(() =>
					{
						// Keeps the highest total and the lowest remaining count seen, since both
						// properties change while polling.
						total = Math.Max(total, net.TotalUpgradeMessages);
						if (net.TotalUpgradeMessages > 0) least = Math.Min(least, net.UpgradeMessages);
						lock (status) return status.Contains(eDownloadFirmwareStatus.Succeed) || status.Contains(eDownloadFirmwareStatus.Failed);
					}, 15000), "firmware not finished");
					// Exactly two statuses, in this order. A repeated start or an intermediate
					// failure fails the test.
					lock (status) Assert.Equal(new[] { eDownloadFirmwareStatus.StartProgramming, eDownloadFirmwareStatus.Succeed }, status.ToArray());
					f = Frames(sim);
					Assert.Single(f, x => x.Command == (byte)AC215Commands.cmdStartBootloaderProgram);
					Assert.Equal(6, f.Count(x => x.Command == (byte)AC215Commands.DOWNLOAD_FIRMWARE));
					// The same 40-line file gives one bootloader start, 6 DOWNLOAD_FIRMWARE frames
					// and a total of 7 upgrade messages.
					Assert.Equal(7, total);
					// The remaining count dropped below the total at some point, which shows
					// progress was reported while sending.
					Assert.True(least < total, $"no progress: {least} of {total}");
				}
				finally { net.Dispose(); Directory.Delete(dir, true); }
			}
		}

		/// <summary>
		/// An Intel HEX text of the given number of 16-byte data lines and its end record.
		/// </summary>
		private static string HexText(int lines)
		{
			var hex = new StringBuilder();
			for (int i = 0; i < lines; i++)
			{
				// A 16-byte data record at address i * 16. For i = 17, high byte 17 >> 4 = 1 and
				// low byte (byte)(17 << 4) = 0x10 give address 0x0110, with record type 0, and
				// every data byte equal to (byte)i.
				byte[] rec = new byte[] { 0x10, (byte)(i >> 4), (byte)(i << 4), 0 }.Concat(Enumerable.Repeat((byte)i, 16)).ToArray();
				// The checksum is the two's complement of the byte sum. For i = 1 the sum is 0x10
				// + 0x10 + 16 = 48, so the checksum is 256 − 48 = 0xD0.
				hex.Append(':').Append(BitConverter.ToString(rec).Replace("-", "")).Append(((byte)-rec.Sum(b => b)).ToString("X2")).Append("\r\n");
			}
			// The standard Intel HEX end-of-file record closes the text.
			return hex.Append(":00000001FF\r\n").ToString();
		}

		[Fact]
		public void Firmware_ABlockRefusedInTheWrongModeEndsTheUpgradeAsFailed()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				Ac825Network net = Open(sim, NewPanel());
				var status = new List<eDownloadFirmwareStatus>();
				net.FirmwareProgrammingStatus += (s, a) => { lock (status) status.Add(a.GetStatus()); };
				try
				{
					Connected(net, sim);
					// From here on the simulator refuses every firmware block with ModeIncorrect.
					sim.FirmwareAck = (byte)eFirmwareAck.ModeIncorrect;
					// 24 lines make 3 blocks, so a stop after the first refusal can be told apart
					// from sending the whole file.
					Assert.True(net.AddFirmwareUpgrade(1, HexText(24)));
					Assert.True(Wait(() => { lock (status) return status.Contains(eDownloadFirmwareStatus.Failed); }, 15000), "no failure reported");
					lock (status) Assert.Equal(new[] { eDownloadFirmwareStatus.StartProgramming, eDownloadFirmwareStatus.Failed }, status.ToArray());
					// After the failure the panel status is FailedLowFW.
					Assert.Equal((byte)ePanelStatus.FailedLowFW, net[1].BaseInfo.wStatus);
					Thread.Sleep(1500);
					// After a pause, still only the first block has been sent, which shows the
					// upgrade stopped at the refusal.
					Assert.Equal(1, Frames(sim).Count(x => x.Command == (byte)AC215Commands.DOWNLOAD_FIRMWARE));
				}
				finally { net.Dispose(); }
			}
		}

		[Fact]
		public void ExtensionFirmware_AnExtensionFileTheHexVersionAlreadyHoldsIsNotSentAgainButProgrammed()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Extensions.Add(new Ac825PanelSimulator.Extension { HardwareId = 3, Type = 1, Firmware = "v1.00" });
				// The simulator reports that the HEX file it holds is "v1.23" followed by a 0xFF
				// byte, the same version passed to the upgrade below.
				sim.HexFileVersion = Encoding.ASCII.GetBytes("v1.23").Concat(new byte[] { 0xFF }).ToArray();
				sim.Start();
				var ext = new PanelExt825Info { tDesc = "ext3", IdHardware = 3, bEnabled = true, bVersionOK = true, tFirmware = "v1.00", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 };
				Ac825Network net = Open(sim, NewPanel(), ext);
				var extStates = new List<ManualOperationStateEventArgs>();
				net.FirmwareProgrammAC825ExtensionsState += (s, a) => { lock (extStates) extStates.Add(a); };
				try
				{
					Connected(net, sim);
					Assert.True(net.AddFirmwareUpgradeExtensions(1, HexText(16), new[] { 3 }, "v1.23"));
					Assert.True(Wait(() => { lock (extStates) return extStates.Count > 0; }, 15000), "extension not programmed");
					var f = Frames(sim);
					// The network asks for the version once and, finding a match, skips sending
					// the file and only programs extension 3.
					Assert.Single(f, x => x.Command == (byte)AC215Commands.REQUEST_VERSION);
					Assert.DoesNotContain(f, x => x.Command == (byte)AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE);
					Assert.Equal(3, f.Single(x => x.Command == (byte)AC215Commands.PROGRAM_AC825_EXTENSIONS).Payload[0]);
				}
				finally { net.Dispose(); }
			}
		}
	}
}
