using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.RILShared;
using Stubs;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// HLX requests, updates and links; database actions that stop and
	/// restart the engine; the unlicensed engine; settings, the debug command and the metrics.
	/// Each test starts the engine as ServerRoot.Main does (MainEngine.StartEngine) with its
	/// networks stored in the database and the panel simulators on 127.0.0.1, behind the licence
	/// check (the fixture's design-time context), and stops it at its end.
	/// </summary>
	[Collection("Database")]
	public sealed class EngineHlxDatabaseActionsLicenceAndSettingsTests : NetworkTestsBase, IDisposable
	{
		public EngineHlxDatabaseActionsLicenceAndSettingsTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
		}

		private static bool IsDbEvent(RemotingMessage m, eDataBaseAction action)
		{
			return m.EventType == EventType.DBEvent && m.Args is EntityEventArgs e && e.id == (int)action;
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		[Fact]
		public void HlxRequestAndUpdateReachThePanelAndItsAlarmRunsTheLinkToAnAc215Output()
		{
			using (var sim = new Ac215PanelSimulator())
			using (var hlx = new HlxPanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				int hlxId = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true, bPooling = true
				});
				// An alarm of the HLX panel opens output 1 of the relay panel, at all times (2).
				db.DB.InsertHLXACLinkInfo(new HLXACLinkInfo
				{
					IdHlxPanel = hlxId, IdPanel = panel.ID, NetworkId = net.ID, eHlxEventTypeLink = eHlxEventType.Alarm, IdTimeZone = 2,
					eHLXACLinkDestinType = eHLXACLinkDestinationType.Relay, DestinationId = 1, wOperation = 1,
					dtTime = new DateTime(2000, 1, 1, 0, 0, 5), bEnabled = true
				});
				var client = new Client();
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);
					Assert.True(Wait(() => hlx.Commands.Count > 0), "HLX panel not polled");

					// A request (upload) through the facade: the panel's security block goes to the clients.
					db.DB.SendRequest(hlxId, new[] { eHlxActions.SecurityConfiguration });
					RemotingMessage security = client.Next(m => m.Args is HLXDeviceEventArgs d && d.Entity is HLX40PanelInfo h && h.ID == hlxId && h.securityInfo.wEntryDelay == 30);
					Assert.NotNull(security);

					// An update (download) through the facade: the panel keeps the new owner.
					var info = (HLX40PanelInfo)db.DB.GetHlxPanelInfos().Single(h => h.ID == hlxId);
					info.tOwnerName = "Owner nine";
					db.DB.SendUpdate(info, new[] { eHlxActions.DownloadInfo });
					Assert.True(Wait(() => Encoding.ASCII.GetString(hlx.PanelInformation, 2, 16).StartsWith("Owner nine")), "owner not downloaded");

					// An alarm in the panel's log: read by the polling, stored, and its link
					// operates output 1 of the AC-215 panel.
					int before = sim.Network.Received((byte)AC215Commands.eOutputManualCommand).Length;
					hlx.AddEvent((byte)eHlxEventType.Alarm, 3, DateTime.Now);
					Assert.True(Wait(() => sim.Network.Received((byte)AC215Commands.eOutputManualCommand).Length > before), "link did not reach the AC-215 panel: " + string.Join(",", sim.Network.Received().Skip(0)));
					Assert.NotNull(client.Next(m => m.Args is HlxEventsReceivedEventArgs e && e.Events.Any(x => x.PanelId == hlxId && x.EventType == eHlxEventType.Alarm)));
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					RemotingServer.Instance.Unregister(client);
				}
			}
		}

		/// <summary>
		/// Runs what ServerRoot.Main runs once the engine thread ended without a stop: the
		/// database work, then the engine again (Main's 20 s pause left out).
		/// </summary>
		private static void MainLoopRound()
		{
			Thread engine = MainEngine.Instance.Engine;
			Assert.True(engine.Join(8000), "engine not stopped");
			Assert.Empty(NetworksManager.Instance.GetNetworks());
			MainEngine.Instance.DoDbWork();
			MainEngine.Instance.StartEngine();
		}

		[Fact]
		public void ClearEventsThroughTheFacadeStopsTheEngineRunsAndStartsItAgain()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				string archive = Path.Combine(db.Folder, "archive-" + Guid.NewGuid().ToString("N"));
				var client = new Client();
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);

					db.DB.ClearEventsNow(DateTime.Now.AddYears(-30), archive);
					MainLoopRound();

					// The job ran (the removed events kept in the folder), the clients were told
					// of its start and end, and the engine runs the network again.
					Assert.Single(Directory.GetFiles(archive, "Events_*.db"));
					Assert.NotNull(client.Next(m => IsDbEvent(m, eDataBaseAction.ClearingEvents)));
					Assert.NotNull(client.Next(m => IsDbEvent(m, eDataBaseAction.ClearingEvents)));
					Started(net.ID, () => true);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					RemotingServer.Instance.Unregister(client);
				}
			}
		}

		[Fact]
		public void TheMaintenanceTimerRunsAScheduledDatabaseActionWhenDue()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				// Clearing old events every day, due a minute ago.
				db.DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.ClearOldEvents, iPeriodDays = 1, dtDataBaseAction = DateTime.Now.AddMinutes(-1) });
				var client = new Client();
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);

					// The engine's one-shot timer fires now instead of after its minute.
					var timer = (System.Threading.Timer)typeof(MainEngine).GetField("tmrMainEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainEngine.Instance);
					timer.Change(0, Timeout.Infinite);
					MainLoopRound();

					Assert.NotNull(client.Next(m => IsDbEvent(m, eDataBaseAction.ClearingEvents)));
					Assert.NotNull(client.Next(m => IsDbEvent(m, eDataBaseAction.ClearingEvents)));
					Started(net.ID, () => true);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					RemotingServer.Instance.Unregister(client);
					db.Start();
					db.DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.ClearOldEvents, iPeriodDays = 0, dtDataBaseAction = DateTime.Now });
				}
			}
		}

		[Fact]
		public void WithoutALicencePanelsWithReadersAreDisabledAndNoCameraIsLoaded()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Network.Add(2);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo relays = Ac215Panel(net);
				PanelInfo doors = Ac215Panel(net, 2, eACType.eApc2Readers, "Doors");
				Assert.Equal(2, db.DB.GetReadersByPanel(doors.ID).Length);
				HikVisionServerInfo server = db.DB.InsertHikVisionServer(new HikVisionServerInfo { tDesc = "NVR" });
				int camera = db.DB.InsertHikVisionCamera(new HikVisionCameraInfo { tDesc = "Gate", IdHikVisionServer = server.ID, bEnabled = true });
				int cameras = HikVisionCameraObject.Instances.Length;
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(relays.ID) == 0);
					// The reader limit of no licence is 0: the panel with readers is disabled, the
					// relay panel works; no HikVision channel is allowed.
					Assert.False(db.DB.GetPanelsById(doors.ID).bEnabled);
					Assert.True(db.DB.GetPanelsById(relays.ID).bEnabled);
					Assert.Equal(cameras, HikVisionCameraObject.Instances.Length);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					db.Start();
					db.DB.DeleteHikVisionCamera(camera);
					db.DB.DeleteHikVisionServer(server.ID);
				}
			}
		}

		[Fact]
		public void ANetworkWithoutReadersIsWithinTheReaderLimitOfNoLicence()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo relays = Ac215Panel(net);
				DateTime from = DateTime.Now.AddSeconds(-1);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(relays.ID) == 0);
					// No reader in the system: the limit of 0 readers is not passed, so no licence
					// message is written.
					Assert.DoesNotContain(db.DB.GetSystemEventsByDate(from, DateTime.Now.AddMinutes(1)) ?? new MessageInfo[0],
						m => m.tEvent == Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strLicenseReader);
					Assert.True(db.DB.GetPanelsById(relays.ID).bEnabled);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
				}
			}
		}

		private static bool LogsAllMessages(object network)
		{
			for (Type t = network.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField("bLogAllMessages", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (field != null)
					return (bool)field.GetValue(network);
			}
			throw new MissingFieldException("bLogAllMessages");
		}

		private static string LogFile()
		{
			return Path.Combine(RILCommonDebug.LogFolder, "Server-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
		}

		[Fact]
		public void SettingsReachEveryNetworkTheDebugCommandAndTheMetricsReportWork()
		{
			using (var sim = new Ac215PanelSimulator())
			using (var hlx = new HlxPanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				int hlxId = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true
				});
				string report = Path.Combine(db.Folder, "metrics-" + Guid.NewGuid().ToString("N") + ".txt");
				Metrics.Metric.Config.WithReporting(r => r.WithTextFileReport(report, TimeSpan.FromMilliseconds(300)));
				MainEngine.Instance.StartEngine();
				try
				{
					IAcNetwork network = Started(net.ID, () => Pending(panel.ID) == 0);
					var hlxNetworks = (Dictionary<int, HlxNetwork>)typeof(MainEngine).GetProperty("dctHlxNetworks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainEngine.Instance);
					Assert.True(Wait(() => hlxNetworks.ContainsKey(hlxId)), "HLX panel not loaded");
					Assert.False(LogsAllMessages(network));
					Assert.False(LogsAllMessages(hlxNetworks[hlxId]));

					// Settings saved through the facade: every network reads them again.
					Dictionary<string, string> settings = db.DB.GetIniSettings();
					settings["SaveAllMessages"] = "1";
					Assert.True(db.DB.SetIniSettings(settings, true));
					Assert.True(Wait(() => LogsAllMessages(network) && LogsAllMessages(hlxNetworks[hlxId])), "settings not read again");
					settings["SaveAllMessages"] = "0";
					Assert.True(db.DB.SetIniSettings(settings, true));
					Assert.True(Wait(() => !LogsAllMessages(network) && !LogsAllMessages(hlxNetworks[hlxId])), "settings not read again");

					// The debug command writes the status of every network to the log.
					long length = File.Exists(LogFile()) ? new FileInfo(LogFile()).Length : 0;
					db.DB.DoDebugCommand(eDebugCommand.ChangeBaudrate, 2);
					string expected = eDebugCommand.ChangeBaudrate + " " + network.GetStatus();
					Assert.True(Wait(() => ReadFrom(LogFile(), length).Contains(expected)), "debug command not logged");

					// The engine's message counts are in the metrics report.
					Assert.True(Wait(() => File.Exists(report) && File.ReadAllText(report).Contains("EngineMessages") && File.ReadAllText(report).Contains("IniSettingsChanged")), "no metrics report");
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					db.Start();
					db.DB.DeleteHlxPanelInfo(hlxId);
				}
			}
		}

		private static string ReadFrom(string file, long offset)
		{
			try
			{
				using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					s.Seek(Math.Min(offset, s.Length), SeekOrigin.Begin);
					return new StreamReader(s).ReadToEnd();
				}
			}
			catch (IOException)
			{
				return "";
			}
		}
	}
}
