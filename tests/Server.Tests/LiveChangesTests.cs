/*
 * Checks that adds, changes and deletes written through the database facade while MainEngine runs
 * reach the running networks, HLX pollers and video server objects. The constructor removes
 * networks and starts the engine. Dispose stops the engine, starts the database fixture again and
 * removes networks again, so each test begins without the networks of the last one. Stops and
 * Polls add to the base class's Wait helper a check that what a simulated device receives stops
 * growing. PolledNetwork implements IAcNetwork with only Pool doing work, so that the threads
 * polling it can be counted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Stubs;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// What a client adds, changes or deletes through the facade while the engine runs
	/// (started as EngineTests starts it, behind the licence check) reaches the running networks,
	/// HLX panels and video servers.
	/// </summary>
	[Collection("Database")]
	public sealed class LiveChangesTests : NetworkTestsBase, IDisposable
	{
		/// <summary>
		/// Removes networks left in the database so the engine starts with none from earlier tests.
		/// </summary>
		public LiveChangesTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
			MainEngine.Instance.StartEngine();
		}

		public void Dispose()
		{
			MainEngine.Instance.StopEngine();
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			// Networks added by the test are removed after the database is running again.
			RemoveNetworks();
		}

		/// <summary>
		/// Whether a count of what a device received stops growing: the same over two seconds.
		/// </summary>
		private static bool Stops(Func<int> count)
		{
			// Each try samples the count, sleeps 2 s and compares. Wait repeats this within its
			// 12000 bound, and a count still rising past that gives false.
			return Wait(() =>
			{
				int before = count();
				Thread.Sleep(2000);
				return count() == before;
			}, 12000);
		}

		/// <summary>
		/// Counts the requests the simulated line received that were addressed to the given panel
		/// address.
		/// </summary>
		private static int Polls(Ac215PanelSimulator sim, int address)
		{
			return sim.Network.Received().Count(r => r.PanelId == address);
		}

		[Fact]
		public void ANetworkAndPanelsAddedAfterTheStartAreConfiguredAndPolledUntilDisabledAndDeleted()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				// Panels at addresses 1 and 2 exist on the simulated line before it starts.
				sim.Network.Add(1);
				sim.Network.Add(2);
				sim.Start();
				// Added after the start (and its reader check), as a client adds them: the panel at
				// address 1 has readers of its own.
				NetworkInfo net = Ac215Network(sim);
				// Only this panel gets readers of its own, two of them, as checked just below.
				PanelInfo doors = Ac215Panel(net, 1, eACType.eApc2Readers, "Doors");
				PanelInfo relays = Ac215Panel(net, 2);
				Assert.Equal(2, db.DB.GetReadersByPanel(doors.ID).Length);
				// The condition given to Started waits until Pending is 0 for both panels.
				IAcNetwork network = Started(net.ID, () => Pending(doors.ID) == 0 && Pending(relays.ID) == 0);
				Assert.True(Wait(() => Polls(sim, 1) > 0 && Polls(sim, 2) > 0), "panels not polled");

				// The panel with readers disabled: it is no longer polled, the other one is.
				doors.bEnabled = false;
				db.DB.UpdatePanel(doors, null, null, null);
				// The network picks up the change asynchronously, so its panel's flag is polled.
				Assert.True(Wait(() => !network[1].BaseInfo.bEnabled), "panel not disabled in the network");
				Assert.True(Stops(() => Polls(sim, 1)), "disabled panel still polled");
				// The baseline is taken after the disabled panel stops, so a later rise shows the
				// other panel is still polled.
				int relayPolls = Polls(sim, 2);
				Assert.True(Wait(() => Polls(sim, 2) > relayPolls), "other panel no longer polled");

				// The network deleted: gone from the engine, nothing more reaches the panels.
				db.DB.DeleteNetwork(net.ID);
				Assert.True(Wait(() => !NetworksManager.Instance.IsNetworkExist(net.ID)), "network not removed");
				// Stops is applied to the whole received count, covering both panel addresses.
				Assert.True(Stops(() => sim.Network.Received().Length), "deleted network still polled");
			}
		}

		[Fact]
		public void AnAc825PanelDeletedWhileTheEngineRunsLeavesItsNetwork()
		{
			using (var sim = new Ac825PanelSimulator(FreePortPair()))
			{
				sim.Start();
				// The first and fourth address bytes are set and the middle ones left at zero,
				// giving 127.0.0.1.
				BaseNetworkInfo net = db.DB.InsertNetwork(new Ac825NetworkInfo { tDesc = "AC-825 net", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
				// Two eight-element flag arrays and an empty filter list go with the panel.
				BasePanelInfo panel = db.DB.InsertPanel(new Ac825PanelInfo { tDesc = "AC-825", IdNetwork = net.ID, IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true,
					bDoublePanel = true, tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 }, new bool[8], new bool[8], new PanelFilterInfo[0]);
				IAcNetwork network = Started(net.ID, () => Pending(panel.ID) == 0);
				Assert.Contains(network.Panels, p => p.BaseInfo.ID == panel.ID);

				db.DB.DeletePanel(panel);
				// Removal reaches the running network asynchronously, so its panel list is polled.
				Assert.True(Wait(() => network.Panels.All(p => p.BaseInfo.ID != panel.ID)), "deleted panel still on its network");
			}
		}

		/// <summary>
		/// A network that only notes the threads that poll it.
		/// </summary>
		private sealed class PolledNetwork : IAcNetwork
		{
			/// <summary>
			/// A ConcurrentBag, because each polling loop may add from its own thread.
			/// </summary>
			public readonly ConcurrentBag<int> Pollers = new ConcurrentBag<int>();
			public PolledNetwork(int id) { Info = new NetworkInfo { ID = id, tDesc = "Polled" }; }
			/// <summary>
			/// Records the calling thread's ID every time a loop polls this network.
			/// </summary>
			public void Pool() { Pollers.Add(Thread.CurrentThread.ManagedThreadId); }
			public bool Enabled { get { return true; } set { } }
			public BaseNetworkInfo Info { get; set; }
			public void Dispose() { }
#pragma warning disable CS0067
			public event EventHandler<AnswerAck80EventArgs> AnswerAck80;
			public event EventHandler<AnswerEventsEventArgs> AnswerEvents;
			public event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;
			public event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;
			public event EventHandler<AnswerTimeEventArgs> AnswerTime;
			public event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;
			public event EventHandler<EventNumChangedEventArgs> EventNumChanged;
			public event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;
			public event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;
			public event EventHandler<ManualOperationStateEventArgs> ManualOperationState;
			public event EventHandler<EventArgs> NetworkFailed;
			public event EventHandler<PanelDetectedEventArgs> PanelDetected;
			public event EventHandler<SearchExtensionManualEventArgs> _ehSearchExtensionManual;
			public event EventHandler<PanelFailedEventArgs> PanelFailed;
			public event EventHandler<EntityEventArgs> PanelFailCanceled;
			public event EventHandler<StatusChangedEventArgs> PanelStatusChanged;
			public event EventHandler<StatusChangedEventArgs> StatusChanged;
			public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
			public event EventHandler<TransportStateEventArgs> TransportState;
			public event EventHandler<FullUploadEventArgs> FullUploadStatus;
			public event EventHandler<EventArgs> PanelsUpdated;
			public event EventHandler<ManualOperationStateEventArgs> FirmwareProgrammAC825ExtensionsState;
#pragma warning restore CS0067
			/// <summary>
			/// Members the test never uses throw, so any unexpected call fails loudly.
			/// </summary>
			public bool Connected { get { throw new NotSupportedException(); } }
			public IEnumerable<IPanel> Panels { get { throw new NotSupportedException(); } }
			public long DownloadsNum { get { throw new NotSupportedException(); } }
			public int UpgradePanels { get { throw new NotSupportedException(); } }
			public long UpgradeMessages { get { throw new NotSupportedException(); } }
			public long TotalUpgradeMessages { get { throw new NotSupportedException(); } }
			public IPanel this[int id] { get { throw new NotSupportedException(); } }
			public ConnectionStatistics ConnectionStatistics { get { throw new NotSupportedException(); } }
			public void StopNetwork() { throw new NotSupportedException(); }
			public void UpdateTimeDate() { throw new NotSupportedException(); }
			public void StopPooling(bool p) { throw new NotSupportedException(); }
			public void StartPooling() { throw new NotSupportedException(); }
			public void AddGlobalAntipass(GlobalAntipUserSlotInfo info) { throw new NotSupportedException(); }
			public bool AddMessage(DownloadInfo dwn) { throw new NotSupportedException(); }
			public bool AddMessages(DownloadInfo[] dwn) { throw new NotSupportedException(); }
			public bool AddFirmwareRequest(int pnlid, bool isdouble, eACType eACType) { throw new NotSupportedException(); }
			public bool AddSearchExtensionManualRequset(int pnlid) { throw new NotSupportedException(); }
			public bool AddUpdateTime(int pnlid, bool automatic = false) { throw new NotSupportedException(); }
			public bool AddRequestTime(int pnlid) { throw new NotSupportedException(); }
			public bool AddManualOperation(ManualOperaionInfo manual, int pnlid) { throw new NotSupportedException(); }
			public bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb = false) { throw new NotSupportedException(); }
			public bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc) { throw new NotSupportedException(); }
			public bool AddFirmwareUpgrade(int pnlid, string firmware) { throw new NotSupportedException(); }
			public bool AddFirmwareUpgradeExtensions(int pnlid, string firmware, int[] extIds, string frmwareVersion) { throw new NotSupportedException(); }
			public void AddConfigurationModeAC825(bool conf) { throw new NotSupportedException(); }
			public void ChangeLanguage(LanguageChangedEventArgs args) { throw new NotSupportedException(); }
			public void ReadIniSettings() { throw new NotSupportedException(); }
			public void UpdatePanel(BasePanelInfo info) { throw new NotSupportedException(); }
			public string GetStatus() { throw new NotSupportedException(); }
		}

		[Fact]
		public void ANetworkAddedJustAfterTheLastIsRemovedIsPolledByOneLoop()
		{
			// Starts from an empty manager, so the first network added here begins a polling loop
			// of its own.
			NetworksManager.Instance.RemoveAll();
			var first = new PolledNetwork(9101);
			NetworksManager.Instance.Add(first);
			Assert.True(Wait(() => !first.Pollers.IsEmpty), "network not polled");
			// Removed, then another added at once. The loop that polled the first network must not
			// keep polling beside the loop for the second.
			NetworksManager.Instance.Remove(first.Info.ID);
			var second = new PolledNetwork(9102);
			NetworksManager.Instance.Add(second);
			try
			{
				// The loop that polled the first network wakes within 10 s and ends; the loop
				// started for the second goes on alone.
				Thread.Sleep(12000);
				// Every recorded poll of the second network came from a single thread.
				Assert.Single(second.Pollers.Distinct());
			}
			finally
			{
				NetworksManager.Instance.Remove(second.Info.ID);
			}
		}

		[Fact]
		public void AnHlxPanelAddedAfterTheStartIsPolledUntilDeleted()
		{
			using (var hlx = new HlxPanelSimulator())
			{
				// Inserting through the facade is the only step that starts polling. Pooling is on
				// so the panel is polled without requests.
				int id = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true, bPooling = true
				});
				// Commands holds what the HLX simulator received.
				Assert.True(Wait(() => hlx.Commands.Count > 0), "HLX panel not polled");

				db.DB.DeleteHlxPanelInfo(id);
				Assert.True(Stops(() => hlx.Commands.Count), "deleted HLX panel still polled");
			}
		}

		[Fact]
		public void AVitraxServerAddedThroughTheFacadeConnectsWithItsCameraUntilDeleted()
		{
			// The database facade, used through its video server interface.
			IViTraxServer client = db.DB;
			ViTraxServerInfo server = client.InsertTraxServer(new ViTraxServerInfo { tDesc = "Video" });
			CameraViTraxInfo camera = client.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Hall", ServerVitraxId = server.ID, tCameraIdent = "cam-hall" });

			VitraxServerObject loaded = null;
			// LastOrDefault takes the newest instance with this ID when Instances holds several.
			// It must hold the camera and be connected.
			Assert.True(Wait(() => (loaded = VitraxServerObject.Instances.LastOrDefault(s => (int)s.Info.ID == server.ID)) != null && loaded[camera.ID] != null && loaded.Connected),
				"server or camera not loaded, or not connected");
			// Commands records what the server object was told to do.
			Assert.Contains("Connect", loaded.Commands);

			CameraViTraxInfo door = client.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Door", ServerVitraxId = server.ID, tCameraIdent = "cam-door" });
			Assert.True(Wait(() => loaded[door.ID] != null), "added camera not loaded");
			client.DeleteCameraViTrax(camera.ID);
			Assert.True(Wait(() => loaded[camera.ID] == null), "deleted camera still on its server");
			// The cameras left on the server, deleted all at once, leave the running server too.
			client.DeleteCameraViTraxByVitraxServer(server.ID);
			Assert.True(Wait(() => loaded[door.ID] == null), "deleted cameras still on their server");
			client.DeleteTraxServer(server.ID);
			// The reference held here still reports its state after the engine drops it, so
			// disconnect and dispose can be checked.
			Assert.True(Wait(() => !loaded.Connected), "deleted server still connected");
			Assert.Contains("Dispose", loaded.Commands);
			// The facade no longer returns the deleted server.
			Assert.Null(client.GetTraxServerByID(server.ID));
		}
	}
}
