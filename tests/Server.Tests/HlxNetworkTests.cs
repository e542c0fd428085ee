/*
 * Drives HlxNetwork against an HLX panel simulator over loopback TCP, or over a pseudo-terminal
 * pair in one test, and checks each request path by the events the network raises. Every handler
 * that Listen attaches pushes a name and args pair into one blocking queue, and Next takes from
 * that queue in order, dropping entries with other names until it finds the wanted one or runs out
 * of time. Start builds an enabled IP panel aimed at the simulator's port, starts polling, and
 * waits for the first panel information event and the version copy that follows it. Each test owns
 * one network and simulator, and Dispose disables the network before it disposes the simulator.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using ConfigCache;
using Stubs;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// HlxNetwork as MainEngine drives it (AddHlxNetwork, StartPooling, the On*Hlx handlers queuing messages), against
	/// the HLX panel simulator on 127.0.0.1. The network names its polling thread in the server's language, so these
	/// run with the started database (and behind the licence check in its design-time context).
	/// </summary>
	[Collection("Database")]
	public sealed class HlxNetworkTests : IDisposable
	{
		/// <summary>
		/// Default bound for Next. A test that expects slow retries passes a longer one.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(4);
		/// <summary>
		/// Shared by all instances and incremented atomically, so every network built by any test
		/// gets its own panel ID, starting at 701.
		/// </summary>
		private static int nextId = 700;

		/// <summary>
		/// A new simulator per test instance. Its Port is the loopback port that the IP-type panels
		/// connect to.
		/// </summary>
		private readonly HlxPanelSimulator panel = new HlxPanelSimulator();
		/// <summary>
		/// Assigned by Start or directly by a test. Dispose disables it only if it is set, so a
		/// test must store the network it creates here.
		/// </summary>
		private HlxNetwork network;

		/// <summary>
		/// Everything the network raised, in order.
		/// </summary>
		private readonly BlockingCollection<Tuple<string, EventArgs>> raised = new BlockingCollection<Tuple<string, EventArgs>>();

		/// <summary>
		/// Only checks that the shared fixture has a database. xUnit builds a new instance, and so
		/// a new simulator, for each test.
		/// </summary>
		public HlxNetworkTests(DatabaseFixture db)
		{
			Assert.NotNull(db.DB);
		}

		/// <summary>
		/// An HLX40 reached over IP, enabled, as the database keeps it; started as MainEngine.StartHlxPolling does.
		/// Returns once the panel information answered StartPooling's first request.
		/// </summary>
		private HlxNetwork Start(bool pooling = false)
		{
			// Pooling is off by default, so only the requests a test queues produce events. The ID
			// comes from the shared counter.
			var info = new HLX40PanelInfo
			{
				ID = Interlocked.Increment(ref nextId),
				tDesc = "HLX test",
				AuthCode = new byte[] { 0x12, 0x34 },
				wType = eHlxNetworkType.IP,
				wIp = new byte[] { 127, 0, 0, 1 },
				iPort = panel.Port,
				bPooling = pooling,
				bEnabled = true
			};
			// Handlers are attached before StartPooling so that the first panel information event
			// is not missed.
			network = Listen(new HlxNetwork(info));
			network.StartPooling();
			// Takes the first panel information event off the queue, so the test's own Next calls
			// start after it.
			Assert.NotNull(Next<HLXDeviceEventArgs>("PanelInformationReceived"));
			// The version is copied into the panel just after the event is raised.
			for (int i = 0; i < 100 && network.Info.fDBVersion == 0; i++) Thread.Sleep(20);
			return network;
		}

		/// <summary>
		/// Subscribes to every event the tests check and tags each with its name. The queue keeps
		/// the order in which the network raised them, across all kinds.
		/// </summary>
		private HlxNetwork Listen(HlxNetwork net)
		{
			net.PanelInformationReceived += (s, e) => raised.Add(Tuple.Create("PanelInformationReceived", (EventArgs)e));
			net.SystemStatusReceived += (s, e) => raised.Add(Tuple.Create("SystemStatusReceived", (EventArgs)e));
			net.WrongDateReceived += (s, e) => raised.Add(Tuple.Create("WrongDateReceived", (EventArgs)e));
			net.AcknowledgeReceived += (s, e) => raised.Add(Tuple.Create("AcknowledgeReceived", (EventArgs)e));
			net.WrongBlockReceived += (s, e) => raised.Add(Tuple.Create("WrongBlockReceived", (EventArgs)e));
			net.EventsReceived += (s, e) => raised.Add(Tuple.Create("EventsReceived", (EventArgs)e));
			net.LinkedMessageFinished += (s, e) => raised.Add(Tuple.Create("LinkedMessageFinished", (EventArgs)e));
			net.CommunicationNumbersAndCodesReceived += (s, e) => raised.Add(Tuple.Create("CommunicationNumbersAndCodesReceived", (EventArgs)e));
			net.GPRSSettingsReceived += (s, e) => raised.Add(Tuple.Create("GPRSSettingsReceived", (EventArgs)e));
			net.GlobalCommunicationSettingsReceived += (s, e) => raised.Add(Tuple.Create("GlobalCommunicationSettingsReceived", (EventArgs)e));
			net.SecurityConfigurationReceived += (s, e) => raised.Add(Tuple.Create("SecurityConfigurationReceived", (EventArgs)e));
			net.EraseEndedReceived += (s, e) => raised.Add(Tuple.Create("EraseEndedReceived", (EventArgs)e));
			net.SearchStatusChanged += (s, e) => raised.Add(Tuple.Create("SearchStatusChanged", (EventArgs)e));
			net.TimeOutNow += (s, e) => raised.Add(Tuple.Create("TimeOutNow", (EventArgs)e));
			net.WrongTypeDetected += (s, e) => raised.Add(Tuple.Create("WrongTypeDetected", (EventArgs)e));
			return net;
		}

		/// <summary>
		/// The next event of that name, skipping the others (a bounded wait).
		/// </summary>
		private T Next<T>(string name, TimeSpan? within = null) where T : EventArgs
		{
			TimeSpan wait = within ?? Wait;
			var watch = Stopwatch.StartNew();
			Tuple<string, EventArgs> item;
			// The remaining time is recomputed for each take and clamped at zero, so dropped
			// events do not stretch the total wait. For example, with a 4 s bound and an unrelated
			// event after 1 s, the next take waits at most 3 s. Dropped events are not put back.
			while (raised.TryTake(out item, wait - watch.Elapsed > TimeSpan.Zero ? wait - watch.Elapsed : TimeSpan.Zero))
			{
				// The cast assumes the event of that name carries args of type T. A mismatch
				// throws InvalidCastException instead of skipping the event.
				if (item.Item1 == name) return (T)item.Item2;
			}
			// Reached only when TryTake returns false at the end of the bound.
			throw new Xunit.Sdk.XunitException("no " + name + " within " + wait);
		}

		/// <summary>
		/// For single-command requests. AddMessage must accept the message, and the first
		/// acknowledgement raised after it is returned.
		/// </summary>
		private HlxCommandResponseEventArgs Acknowledge(BaseHlxMessage msg)
		{
			Assert.True(network.AddMessage(msg));
			return Next<HlxCommandResponseEventArgs>("AcknowledgeReceived");
		}

		/// <summary>
		/// ToArray gives every message a separate copy of the panel's auth code.
		/// </summary>
		private byte[] Auth
		{
			get { return network.Info.AuthCode.ToArray(); }
		}

		public void Dispose()
		{
			// Disabling the panel closes its connection and ends the polling thread (OnEnabledChanged).
			if (network != null) network.Enabled = false;
			panel.Dispose();
		}

		[Fact]
		public void PollingPanelOverIpRaisesPanelInformationThenStatusWithZoneStates()
		{
			// Zone index 2 is open before the start, so the first status poll must report exactly
			// one open zone and a panel that is not ready.
			panel.ZoneOpen[2] = true;
			// With pooling on, the network keeps asking for status after the panel information,
			// with no message queued by the test.
			Start(pooling: true);

			Assert.Equal((byte)eHlxStatus.Running, network.Info.wStatus);
			// Compared to three decimal places because the version is a floating-point value.
			Assert.Equal(2.8, network.Info.fDBVersion, 3);
			Assert.Equal("3.05", network.Info.tFWVersion);
			// Polling goes on by itself: the status of the whole panel, with its zones.
			HLXDeviceEventArgs info = Next<HLXDeviceEventArgs>("SystemStatusReceived");
			var status = (HlxSystemStatusInfo)info.Entity;
			Assert.Equal(eHlxCommands.SYSTEM_PARTIAL_DOWNLOAD_REQUEST, info.Command);
			// The HLX40 status carries forty zone flags.
			Assert.Equal(40, status.ZoneOpen.Length);
			Assert.True(status.ZoneOpen[2]);
			Assert.Equal(1, status.ZoneOpen.Count(open => open));
			Assert.False(status.Ready);
			Assert.Equal(eArmMode.Disarmed, status.Arm);
		}

		[Fact]
		public void APanelThatKeepsAnsweringWithBadFramesTimesOut()
		{
			// A line that answers every request with bytes that are no frame.
			var noisy = new TcpListener(IPAddress.Loopback, 0);
			// Bound to port 0 so that the system picks a free port, which is read back from
			// LocalEndpoint when the panel is built.
			noisy.Start();
			// A background thread accepts one connection and answers each read with four fixed
			// bytes until the client closes. Any socket error, including the one that Stop causes,
			// ends the thread quietly.
			new Thread(() =>
			{
				try
				{
					using (TcpClient client = noisy.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						var buffer = new byte[256];
						while (stream.Read(buffer, 0, buffer.Length) > 0)
							stream.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			try
			{
				// Built directly instead of through Start, because Start waits for a panel
				// information event that this line never produces.
				network = Listen(new HlxNetwork(new HLX40PanelInfo
				{
					ID = Interlocked.Increment(ref nextId),
					AuthCode = new byte[] { 0x12, 0x34 },
					wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 },
					iPort = ((IPEndPoint)noisy.LocalEndpoint).Port,
					bEnabled = true
				}));
				network.StartPooling();
				// The panel information request has three tries of 9 s, and the first bad answer
				// refunds one.
				Assert.NotNull(Next<TimeOutNowEventArgs>("TimeOutNow", TimeSpan.FromSeconds(60)));
			}
			finally
			{
				// Stopping the listener frees the port. The network itself is disabled by Dispose.
				noisy.Stop();
			}
		}

		[Fact]
		public void ConfigurationUploadsInChainsAndDownloadsBack()
		{
			// Polling is off, so only the queued requests produce events.
			Start();

			// Upload (OnHlxRequest): the communication chain and the security block.
			Assert.Empty(network.AddMessages(new BaseHlxMessage[]
			{
				new FullCommunicationRequestMessage(network.Info.ID, Auth),
				new SecurityConfigurationRequestMessage(network.Info.ID, Auth)
			}));
			// Next drops events with other names, so these reads also require this order: numbers
			// and codes, then global settings, then the end of the chain, then the security block.
			var numbers = (HLX40PanelInfo)Next<HLXDeviceEventArgs>("CommunicationNumbersAndCodesReceived").Entity;
			// The simulator starts with two empty central station phone entries.
			Assert.Equal(new[] { "", "" }, numbers.commInfo.tCentralStationPhones);
			var global = (HLX40PanelInfo)Next<HLXDeviceEventArgs>("GlobalCommunicationSettingsReceived").Entity;
			Assert.Equal(3, global.commInfo.wDialAttempts);
			Assert.Equal(24, global.commInfo.wTestReportPeriod);
			var chain = Next<HlxLinkedMessageFinishedEventArgs>("LinkedMessageFinished");
			Assert.Equal(eHlxCommands.MSG_HLX_COMMUNICATIONREQ, chain.Command);
			Assert.True(chain.Success);
			var security = (HLX40PanelInfo)Next<HLXDeviceEventArgs>("SecurityConfigurationReceived").Entity;
			Assert.Equal(30, security.securityInfo.wEntryDelay);
			Assert.True(security.securityInfo.bCriticalFail);
			// What was parsed went to the events only; the network's panel is unchanged.
			Assert.Equal(0, ((HLX40PanelInfo)network.Info).securityInfo.wEntryDelay);

			// Download (OnHlxUpdate): the edited panel replaces the network's, and its blocks are sent.
			var edited = (HLX40PanelInfo)network.Info.Clone();
			// The parsed communication info is cloned, so editing it does not touch the entity
			// carried by the event.
			edited.commInfo = (AbstractHlxCommunicationInfo)global.commInfo.Clone();
			edited.commInfo.tCentralStationPhones = new[] { "0521*9", "" };
			edited.securityInfo = new HlxSecurityInfo { wEntryDelay = 45, wExitDelay = 20 };
			// The download messages below are built from edited, so the network's own panel now
			// matches what is sent.
			network.Info = edited;
			Assert.Empty(network.AddMessages(new BaseHlxMessage[]
			{
				new FullCommunicationDownloadMessage(edited.ID, Auth, edited),
				new SecurityInfoDownloadMessage(edited.ID, Auth, edited.securityInfo)
			}));
			// Four acknowledgements are expected for the two downloads together. Only their count
			// and their OK answers are checked, not which block each answers.
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(eHlxAcknowledgeResponse.OK, Next<HlxCommandResponseEventArgs>("AcknowledgeReceived").Acknowledge);
			}
			// The simulator keeps the security block as raw bytes: entry delay 45 and exit delay
			// 20, then three zero bytes.
			Assert.Equal(new byte[] { 45, 20, 0, 0, 0 }, panel.Security);

			// Read back, the panel holds the new number.
			Assert.True(network.AddMessage(new CommunicationNumbersAndCodesRequestMessage(edited.ID, Auth)));
			// The number is read from the simulator and not from edited, so the check proves the
			// download reached the panel.
			var back = (HLX40PanelInfo)Next<HLXDeviceEventArgs>("CommunicationNumbersAndCodesReceived").Entity;
			Assert.Equal("0521*9", back.commInfo.tCentralStationPhones[0]);
		}

		[Fact]
		public void RemoteArmBypassAndDisarmAreAnswered()
		{
			// Zone index 2 is open. The bypass below is sent for zone 3 and ends as index 2 of
			// ZoneBypassed.
			panel.ZoneOpen[2] = true;
			Start();
			int id = network.Info.ID;

			// OnHlxRemotePCActivation: an HLX40 is addressed by zone only.
			var refused = Acknowledge(new SystemStatusRemotePcActivationMessage(id, Auth, eRemoteActivationType.Arm, 0));
			Assert.Equal(eHlxAcknowledgeResponse.WrongData, refused.Acknowledge);
			// The refused answer still carries the command and the ID of the panel it belongs to.
			Assert.Equal(eHlxCommands.RemoteActivation, refused.Command);
			Assert.Equal(id, refused.ID);

			Assert.Equal(eHlxAcknowledgeResponse.OK, Acknowledge(new SystemStatusRemotePcActivationMessage(id, Auth, eRemoteActivationType.BypassZone, 3)).Acknowledge);
			Assert.Equal(eHlxAcknowledgeResponse.OK, Acknowledge(new SystemStatusRemotePcActivationMessage(id, Auth, eRemoteActivationType.Arm, 0)).Acknowledge);
			Assert.True(panel.ZoneBypassed[2]);
			// ArmMode is 1 after arming and 0 after disarming.
			Assert.Equal(1, panel.ArmMode);

			Assert.Equal(eHlxAcknowledgeResponse.OK, Acknowledge(new SystemStatusRemotePcActivationMessage(id, Auth, eRemoteActivationType.Disarm, 0)).Acknowledge);
			Assert.Equal(0, panel.ArmMode);
		}

		[Fact]
		public void EventsLogIsReadFromItsIndexInPagesWithFieldsDecoded()
		{
			var first = new DateTime(2024, 9, 17, 10, 30, 0);
			// Thirty-three events alternate Alarm and Restore, with reporters 1 to 33, each one
			// minute after the one before.
			for (int i = 0; i < 33; i++)
			{
				panel.AddEvent((byte)(i % 2 == 0 ? eHlxEventType.Alarm : eHlxEventType.Restore), (byte)(i + 1), first.AddMinutes(i));
			}
			Start();

			// OnStartReceiveEventsHlx: the index request; the panel's index makes a request of its events.
			Assert.True(network.AddMessage(new EventsLogIndexRequestMessage(network.Info.ID, Auth)));
			// The 33 events arrive in two pages of 31 and 2. Offsets count pages, 0 and 1, not
			// events.
			var page0 = Next<HlxEventsReceivedEventArgs>("EventsReceived");
			var page1 = Next<HlxEventsReceivedEventArgs>("EventsReceived");

			Assert.Equal(0, page0.Offset);
			Assert.Equal(31, page0.Events.Length);
			Assert.False(page0.Pooling);
			HlxEventInfo evt = page0.Events[0];
			Assert.Equal(eHlxEventType.Alarm, evt.EventType);
			Assert.Equal(1, evt.EventReporter);
			Assert.Equal(first, evt.EventDate);
			Assert.Equal(0, evt.EventNum);
			Assert.Equal(network.Info.ID, evt.PanelId);

			// The last page holds two events and nothing after them.
			Assert.Equal(1, page1.Offset);
			Assert.Equal(2, page1.Events.Length);
			// EventNum counts from 0 across pages, so the second event of page 1 is number 31 + 1
			// = 32. Its reporter is 33 and its time is first plus 32 minutes. Index 32 is even,
			// hence Alarm.
			Assert.Equal(32, page1.Events[1].EventNum);
			Assert.Equal(33, page1.Events[1].EventReporter);
			Assert.Equal(first.AddMinutes(32), page1.Events[1].EventDate);
			Assert.Equal(eHlxEventType.Alarm, page1.Events[1].EventType);
		}

		[Fact]
		public void PanelTimeIsSetAndReadBackInItsStatus()
		{
			Start();
			int id = network.Info.ID;

			// A panel whose clock was never set reports the default date.
			Assert.True(network.AddMessage(new SystemStatusRequestMessage(id, Auth)));
			// The unset clock is flagged by WrongDateReceived, ahead of the status event that
			// carries DEFAULT_DATE.
			Assert.NotNull(Next<HLXDeviceEventArgs>("WrongDateReceived"));
			Assert.Equal(BaseEntityInfo.DEFAULT_DATE, ((HlxSystemStatusInfo)Next<HLXDeviceEventArgs>("SystemStatusReceived").Entity).PanelTime);

			// The maintenance tick pushes the computer's time (UpdateTimeDate).
			DateTime before = DateTime.Now;
			// UpdateTimeDate sends the time itself, with no message queued by the test.
			network.UpdateTimeDate();
			Assert.Equal(eHlxAcknowledgeResponse.OK, Next<HlxCommandResponseEventArgs>("AcknowledgeReceived").Acknowledge);
			// The lower bound drops the seconds and allows one more minute, so a clock set to a
			// whole minute still passes. For 10:30:45 the lower bound is 10:29:00, and the upper
			// bound is now plus one minute.
			Assert.InRange(panel.Clock.Value, before.AddSeconds(-before.Second).AddMinutes(-1), DateTime.Now.AddMinutes(1));

			Assert.True(network.AddMessage(new SystemStatusRequestMessage(id, Auth)));
			DateTime panelTime = ((HlxSystemStatusInfo)Next<HLXDeviceEventArgs>("SystemStatusReceived").Entity).PanelTime;
			Assert.InRange(panelTime, before.AddSeconds(-before.Second).AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void RestoreToDefaultsResetAndBaudrateChangeAreAnswered()
		{
			Start();
			int id = network.Info.ID;
			// This sets a byte that the restore must overwrite, so reading 30 afterwards proves
			// the security block was reset.
			panel.Security[0] = 99;

			Assert.True(network.AddMessage(new RestorePanelToDefaultsMessage(id, Auth, (eHlxDefault)1)));
			// The restore ends with EraseEndedReceived, whose command is the ping and not the
			// restore request.
			Assert.Equal(eHlxCommands.HLX_PING_ASCII, Next<HLXDeviceEventArgs>("EraseEndedReceived").Command);
			Assert.Equal(1, panel.RestoreCount);
			Assert.Equal(30, panel.Security[0]);

			var reset = Acknowledge(new ResetPanelMessage(id, Auth));
			Assert.Equal(eHlxCommands.CmdyDpm, reset.Command);
			Assert.Equal(1, panel.ResetCount);

			// The message gives Serial type and 38400. The simulator records the requested speed
			// even though it is reached over IP.
			Assert.Equal(eHlxAcknowledgeResponse.OK, Acknowledge(new ChangeBoudrateMessage(id, Auth, eHlxNetworkType.Serial, 38400)).Acknowledge);
			Assert.Equal(38400, panel.Baudrate);
		}

		[Fact]
		public void BaudrateSearchTriesEverySpeedAndFailsWhenNoPanelAnswers()
		{
			// A panel on serial line 99 of this computer, which has no such line: every candidate speed fails to
			// open.
			var info = new HLX40PanelInfo
			{
				ID = Interlocked.Increment(ref nextId),
				AuthCode = new byte[] { 0x12, 0x34 },
				wType = eHlxNetworkType.Serial,
				iPort = 99,
				iSpeed = 38400,
				bEnabled = true
			};
			// Built directly, because Start waits for panel information, which a line that cannot
			// open never sends.
			network = Listen(new HlxNetwork(info));
			// OnStartSearchHlx
			network.StartSearchBaudrate();
			// StartSearchBaudrate comes before StartPooling, the same order the serial test below
			// uses.
			network.StartPooling();

			// Exactly one searching event and then one failure event. The failure carries baudrate
			// 0.
			var searching = Next<HlxSearchStatusEventArgs>("SearchStatusChanged");
			Assert.Equal(eBaudrateSearchStatus.searching, searching.Status);
			Assert.Equal(info.ID, searching.ID);
			var failed = Next<HlxSearchStatusEventArgs>("SearchStatusChanged");
			Assert.Equal(eBaudrateSearchStatus.faluire, failed.Status);
			Assert.Equal(0, failed.Baudrate);
			// The speed is left at the last one tried.
			Assert.Equal(AbstractHlxPanelInfo.BAUDRATES.Last(), network.Info.iSpeed);
		}

		[Fact]
		public void BaudrateSearchFindsThePanelOnItsSerialLine()
		{
			// A pseudo-terminal pair from socat: DIR/COM7 the server's end (setting SerialDevices names DIR), DIR/panel
			// the simulator's. The panel runs at 9600 while the server keeps 38400 for it (a lost speed change).
			string dir = Path.Combine(Path.GetTempPath(), "hlx-serial-" + Process.GetCurrentProcess().Id);
			// The directory is named after the process ID, so separate test runs do not share
			// pseudo-terminal links.
			Directory.CreateDirectory(dir);
			// Saved so that finally can restore it. "/dev" is the fallback when the setting is
			// absent.
			string oldDevices = SettingsStore.GetValueOrDefault("SerialDevices", "/dev");
			// Two pseudo-terminals joined to each other, in raw mode with echo off so bytes pass
			// through unchanged.
			using (var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/COM7 pty,raw,echo=0,link={dir}/panel") { UseShellExecute = false }))
			{
				try
				{
					// The links appear some time after the process starts, so they are polled for
					// up to 5 s.
					var made = Stopwatch.StartNew();
					while (!(File.Exists(dir + "/COM7") && File.Exists(dir + "/panel")) && made.ElapsedMilliseconds < 5000) Thread.Sleep(20);
					Assert.True(File.Exists(dir + "/COM7") && File.Exists(dir + "/panel"), "socat made no pseudo-terminals");
					// With the setting pointing at this directory, port 7 resolves to its COM7
					// link.
					SettingsStore.SetValue("SerialDevices", dir);
					// The simulator answers at 9600 on the panel end while the network holds
					// 38400, so only a search can reach it.
					using (var serial = new HlxPanelSimulator(dir + "/panel", dir + "/COM7", 9600))
					{
						var info = new HLX40PanelInfo
						{
							ID = Interlocked.Increment(ref nextId),
							AuthCode = new byte[] { 0x12, 0x34 },
							wType = eHlxNetworkType.Serial,
							iPort = 7,
							iSpeed = 38400,
							bEnabled = true
						};
						network = Listen(new HlxNetwork(info));
						network.StartSearchBaudrate();
						network.StartPooling();

						Assert.Equal(eBaudrateSearchStatus.searching, Next<HlxSearchStatusEventArgs>("SearchStatusChanged").Status);
						var found = Next<HlxSearchStatusEventArgs>("SearchStatusChanged");
						Assert.Equal(eBaudrateSearchStatus.found, found.Status);
						Assert.Equal(9600, found.Baudrate);
						Assert.Equal(info.ID, found.ID);
						// The speed found is written back into the network's panel.
						Assert.Equal(9600, network.Info.iSpeed);

						// The line stays open at the speed found, and the panel answers there.
						Assert.True(network.AddMessage(new SystemStatusRequestMessage(info.ID, Auth)));
						Assert.NotNull(Next<HLXDeviceEventArgs>("SystemStatusReceived"));
						// Disabled inside the using block, so the serial line closes before the
						// simulator is disposed.
						network.Enabled = false;
					}
				}
				finally
				{
					// The setting is restored first because other tests read it. Kill may find the
					// process already gone, and a failed directory delete is ignored.
					SettingsStore.SetValue("SerialDevices", oldDevices);
					try { socat.Kill(); } catch (InvalidOperationException) { }
					socat.WaitForExit(2000);
					try { Directory.Delete(dir, true); } catch (IOException) { }
				}
			}
		}

		[Fact]
		public void FirmwareAndFileGoInBlocksAndAFirmwareUpgradeIsCancelled()
		{
			Start();
			int id = network.Info.ID;
			// Twenty bytes, 1 to 20. With blocks of 16 that makes two blocks, the second one four
			// bytes long.
			byte[] firmware = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
			// The simulator refuses block 2 once. The upgrade still ends successfully with the
			// full image, so block 2 was sent again.
			panel.NakBlockOnce = 2;

			// OnStartFirmwareUpgradeHlx: start, blocks of 16, end, then the panel information.
			Assert.True(network.AddMessage(new FullFirmwareUpgradeMessage(id, Auth, firmware, 16)));
			var nak = Next<HlxWrongNumberEventArgs>("WrongBlockReceived");
			Assert.Equal(2, nak.Number);
			Assert.Equal(eHlxCommands.MSG_HLXDOWNLOADBLOCKFIRMWARE, nak.Command);
			var upgrade = Next<HlxLinkedMessageFinishedEventArgs>("LinkedMessageFinished");
			Assert.Equal(eHlxCommands.MSG_HLXUPGRADEFIRMWARE, upgrade.Command);
			Assert.True(upgrade.Success);
			Assert.Equal(firmware, panel.FirmwareImage);

			// A three-byte file in blocks of 16, which the simulator stores under file number 3.
			Assert.True(network.AddMessage(new FullDownloadFileMessage(id, Auth, new byte[] { 9, 8, 7 }, 16, 3)));
			Assert.True(Next<HlxLinkedMessageFinishedEventArgs>("LinkedMessageFinished").Success);
			Assert.Equal(new byte[] { 9, 8, 7 }, panel.Files[3]);

			var cancel = Acknowledge(new CancelFirmwareUpdateMessage(id, Auth, (eHlxFirmCancelOptions)0));
			Assert.Equal(eHlxCommands.FirmwareCancelCommandSentFromPanelToSecurityKeypadAndExpanderModules, cancel.Command);
			// The cancel is answered by an acknowledgement and recorded by the simulator.
			Assert.True(panel.FirmwareCancelled);
		}

		[Fact]
		public void PanelOfAnUnsupportedDatabaseVersionIsLockedUntilItReportsASupportedOne()
		{
			// With major version 1 the panel is expected to be refused. Start still returns,
			// because panel information is raised for a locked panel too.
			panel.DbVersionMajor = 1;
			Start();
			int id = network.Info.ID;

			Assert.Equal((byte)eHlxStatus.FoundLocked, network.Info.wStatus);
			// A locked panel's requests are rejected at AddMessage.
			Assert.False(network.AddMessage(new SystemStatusRequestMessage(id, Auth)));

			// Panel information is still asked for; a supported version unlocks the panel.
			panel.DbVersionMajor = 2;
			// Panel information requests are still accepted while the panel is locked.
			Assert.True(network.AddMessage(new PanelInformationRequestMessage(id, Auth)));
			Assert.NotNull(Next<HLXDeviceEventArgs>("PanelInformationReceived"));
			// The status changes after the event is raised, so it is polled for up to 2 s.
			for (int i = 0; i < 100 && network.Info.wStatus == (byte)eHlxStatus.FoundLocked; i++) Thread.Sleep(20);
			Assert.Equal((byte)eHlxStatus.Running, network.Info.wStatus);
			Assert.True(network.AddMessage(new SystemStatusRequestMessage(id, Auth)));
		}

		[Fact]
		public void PanelOfTheOtherModelIsReportedAsWrongType()
		{
			// The per-test simulator is disposed here, and a second one built with other arguments
			// serves this test.
			panel.Dispose();
			using (var hlx20 = new HlxPanelSimulator(0, 20))
			{
				var info = new HLX40PanelInfo { ID = Interlocked.Increment(ref nextId), AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP, wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx20.Port, bEnabled = true };
				network = Listen(new HlxNetwork(info));
				network.StartPooling();

				var wrong = Next<HLXDeviceEventArgs>("WrongTypeDetected");
				Assert.IsType<HLX40PanelInfo>(wrong.Entity);
				// No version is taken from a panel of the wrong type, so it stays 0.
				Assert.Equal(0, network.Info.fDBVersion);
				network.Enabled = false;
			}
		}
	}
}
