using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Brarenix.Bio.Data;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.VitraxLib;
using Stubs.Ac215;
using Wcf_Service;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Cameras, plate readers and biometric terminals, each through the engine as it starts
	/// (MainEngine.StartEngine, behind the licence check in the fixture's design-time context)
	/// with the vendor stand-ins of stubs/, and a client registered for the events it pushes.
	/// </summary>
	[Collection("Database")]
	public sealed class VideoLprBioTests : NetworkTestsBase, IDisposable
	{
		private readonly Client client = new Client();
		private bool started;

		public VideoLprBioTests(DatabaseFixture db) : base(db)
		{
			// What ServerRoot.Main sets before it starts the engine.
			if (ServerRoot.CompanySolution == null)
				typeof(ServerRoot).GetProperty("CompanySolution").SetValue(null, new CompanySolutionInfo());
			RemotingServer.Instance.Register(client);
		}

		public void Dispose()
		{
			RemotingServer.Instance.Unregister(client);
			if (started)
				MainEngine.Instance.StopEngine();
			// StopEngine blocks the database and clears the facade's handlers: the database goes on
			// as the fixture started it, for the tests after these.
			ServerDatabase.DbBlocked = false;
			db.DB.RegisterDBEvents();
		}

		private void StartEngine()
		{
			started = true;
			MainEngine.Instance.StartEngine();
		}

		private ViTraxServerInfo AddVitraxServer(string name)
		{
			return db.DB.InsertTraxServer(new ViTraxServerInfo { tDesc = name });
		}

		/// <summary>
		/// An AC-215 network to the panel simulator with one relay panel (no readers) and its
		/// inputs and outputs 1 and 2, stored through the facade; stored adds what the engine is to
		/// load with it. The engine is started and the panel's configuration sent.
		/// </summary>
		private PanelInfo StartWithPanel(Ac215PanelSimulator sim, Action<PanelInfo> stored = null)
		{
			sim.Network.Add(1).EventNum = 0;       // a new panel: its first event is number 1
			sim.Start();
			NetworkInfo net = Ac215Network(sim);
			PanelInfo panel = Ac215Panel(net);
			InputsAndOutputs(panel);
			stored?.Invoke(panel);
			StartEngine();
			Started(net.ID, () => Pending(panel.ID) == 0);
			return panel;
		}

		private static VitraxServerObject LoadedServer(int id)
		{
			return VitraxServerObject.Instances.LastOrDefault(s => (int)s.Info.ID == id);
		}

		[Fact]
		public void AVitraxServerLoadedAtStartConnectsAndItsCameraReportsMotionRecordingAndTakesTheTime()
		{
			ViTraxServerInfo server = AddVitraxServer("Video 1");
			CameraViTraxInfo camera = db.DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Lobby camera", ServerVitraxId = server.ID, tCameraIdent = "cam-lobby", bMotionSnapshot = true });

			StartEngine();

			VitraxServerObject loaded = LoadedServer(server.ID);
			Assert.NotNull(loaded);
			Assert.True(loaded.Connected);
			Assert.Contains("Connect", loaded.Commands);

			// Motion with the camera's snapshot flag: the event and its snapshot go to the client.
			byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
			loaded[camera.ID].SimulatePicture(picture);
			loaded.SimulateMotion("cam-lobby", true);
			MotionStatusReceivedEventArgs motion = client.Take<MotionStatusReceivedEventArgs>(EventType.MotionStatus);
			Assert.NotNull(motion);
			Assert.True(motion.Motion);
			Assert.Equal(camera.ID, motion.Event.CameraId);
			Assert.True(motion.Event.ID > 0);
			Assert.Equal(picture, motion.Snapshot.Snapshot);

			// A recording the server reports.
			loaded.SimulateRecordStatus("cam-lobby", true, string.Empty);
			RecordStatusReceivedEventArgs record = client.Take<RecordStatusReceivedEventArgs>(EventType.RecordStatus);
			Assert.NotNull(record);
			Assert.True(record.Recording);

			// The engine's timer tick sets the cameras' time with the panels'.
			typeof(MainEngine).GetMethod("MaintenanceTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainEngine.Instance, new object[] { null });
			Assert.Contains("UpdateCameraTime cam-lobby", loaded.Commands);
		}

		[Fact]
		public void AnAlarmLinkedToACameraTakesItsSnapshotForThePopupOrStartsARecording()
		{
			ViTraxServerInfo server = AddVitraxServer("Video 2");
			CameraViTraxInfo camera = db.DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Door camera", ServerVitraxId = server.ID, tCameraIdent = "cam-door" });
			RemoveNetworks();
			using (var sim = new Ac215PanelSimulator())
			try
			{
				// Input 1 closed raises an alarm with the camera's snapshot, input 2 opened one
				// with a 30-second recording.
				StartWithPanel(sim, panel =>
				{
					foreach (var link in new[] { new { Source = 1, Event = eEventType.eEvent_InputClosed, Option = eCameraPopupOption.eCameraPopupSnapshot },
						new { Source = 2, Event = eEventType.eEvent_InputOpened, Option = eCameraPopupOption.eCameraPopupVideoRecording } })
						db.DB.UpdateLinksPanel(new LinksPanelInfo { IdPanel = panel.ID, bEnabled = true, bAlarm = true, wSource = (byte)link.Source, eEvent = link.Event, tEventDesc = "Alarm " + link.Source,
							eCameraType = eCameraType.Vitrax, iCamera = camera.ID, eCameraPopupOption = link.Option, dtVitraxRecording = new DateTime(1900, 1, 1, 0, 0, 30) });
				});
				VitraxServerObject loaded = LoadedServer(server.ID);
				byte[] picture = { 0xFF, 0xD8, 4, 0xFF, 0xD9 };
				loaded[camera.ID].SimulatePicture(picture);

				DateTime at = DateTime.Now;
				lock (sim.Network)
				{
					sim.Network.Panels[1].Events.Enqueue(Ac215Event(at, 99, (byte)eEventType.eEvent_InputClosed, 1));
					sim.Network.Panels[1].Events.Enqueue(Ac215Event(at, 99, (byte)eEventType.eEvent_InputOpened, 2));
				}

				DeviceEventArgs popup = client.Take<DeviceEventArgs>(EventType.Alarm);
				Assert.NotNull(popup);
				EventPanelInfo snapped = ((AlarmInfo)popup.EntityArr.Single()).EventInfo;
				Assert.Equal("Alarm 1", snapped.tFullName);
				Assert.Equal(camera.ID, snapped.CameraId);
				Assert.Equal(picture, snapped.CameraSnapshot.Snapshot);
				Assert.NotNull(client.Take<DeviceEventArgs>(EventType.Alarm));
				Assert.Contains("StartRecord cam-door 00:00:30", loaded.Commands);
				Assert.NotNull(client.Take<RecordStatusReceivedEventArgs>(EventType.RecordStatus, r => r.Recording));
			}
			finally
			{
				RemoveNetworks();
			}
		}

		[Fact]
		public void APlateFromTheAgentOrLprServiceIsLookedUpAmongVehiclesOpensItsOutputAndWritesItsEvent()
		{
			ViTraxServerInfo server = AddVitraxServer("Plates");
			CameraViTraxInfo camera = db.DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Gate LPR", ServerVitraxId = server.ID, tCameraIdent = "lpr-1", bLPREnabled = true, dOpenGateDelay = 2.5 });
			db.DB.InsertVehicle(new VehicleInfo { tPlateNumber = "ABC123", AccessGroup = (int)eSpecialAccesGroup.AlwaysOpen });
			db.DB.InsertVehicle(new VehicleInfo { tPlateNumber = "KLM456", AccessGroup = 3 });
			RemoveNetworks();
			using (var sim = new Ac215PanelSimulator())
			try
			{
				// The camera's gates: relays 1 and 2 of a panel.
				StartWithPanel(sim, panel => db.DB.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = camera.ID, PanelId = panel.ID, wOtputSlot = 1 },
					new LPROutputInfo { LPRCameraId = camera.ID, PanelId = panel.ID, wOtputSlot = 2 } }));

				DetectionAgentNetw agent = DetectionAgentNetw.Instances.LastOrDefault(a => (int)a.Info.ID == camera.ID);
				Assert.NotNull(agent);

				// A known vehicle of an always-open group: granted.
				agent.SimulatePlate("Gate LPR", "ABC123", DateTime.Now);
				DeviceEventArgs granted = client.Take<DeviceEventArgs>(EventType.AccessEvent);
				Assert.NotNull(granted);
				var grantedEvent = (EventPanelInfo)granted.EntityArr.Single();
				Assert.Equal((byte)eEventTypeGranted.AccessGrantedVehicle, grantedEvent.iEventType);
				Assert.Equal("ABC123", grantedEvent.tFullName);
				Assert.Equal(camera.ID, grantedEvent.CameraId);
				Assert.True(grantedEvent.ID > 0);
				// Both gates opened for the camera's delay, 2.5 s (relay n: bytes 4n - 4 to 4n - 1),
				// and the one read wrote one event: the next is the denied plate's.
				Assert.True(Wait(() => sim.Network.Received((byte)AC215Commands.OutputManual).Any(f => f.Data[0] == 2 && f.Data[3] == 2)), "gate 1 not opened");
				Assert.True(Wait(() => sim.Network.Received((byte)AC215Commands.OutputManual).Any(f => f.Data[4] == 2 && f.Data[7] == 2)), "gate 2 not opened");

				// A plate no vehicle has, sent by a plate reader through LprService: denied.
				new LprService().SendLPRData(new[] { "Gate LPR", "ZZZ999" });
				DeviceEventArgs denied = client.Take<DeviceEventArgs>(EventType.AccessEvent);
				Assert.NotNull(denied);
				var deniedEvent = (EventPanelInfo)denied.EntityArr.Single();
				Assert.Equal((byte)eEventTypeDenied.AccessDeniedVehicle, deniedEvent.iEventType);
				Assert.Equal((byte)eEventDetailsAccessDenied.SubReasonNoEntitesFound, deniedEvent.iEventSubType);
				Assert.Equal("ZZZ999", deniedEvent.tFullName);

				// A known vehicle of a group that gives no camera a time zone: denied.
				agent.SimulatePlate("Gate LPR", "KLM456", DateTime.Now);
				denied = client.Take<DeviceEventArgs>(EventType.AccessEvent);
				Assert.NotNull(denied);
				Assert.Equal((byte)eEventDetailsAccessDenied.SubReasonERROR, ((EventPanelInfo)denied.EntityArr.Single()).iEventSubType);
			}
			finally
			{
				RemoveNetworks();
			}
		}

		[Fact]
		public void TheTerminalsManagerStartsWithTheEngineAndATerminalSnapshotIsStoredWithItsEventAndSent()
		{
			StartEngine();
			Assert.True(TerminalsManager.Instance.IsRunning);

			DateTime taken = DateTime.Now;
			Assert.True(TerminalsManager.Instance.SimulateSnapshot(taken, ModelType.BIO_9000, "00:11:22:33:44:55", "Entrance terminal", 4, 9, "Jane Roe", new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 }));

			TerminalSnapshotEventArgs sent = client.Take<TerminalSnapshotEventArgs>(EventType.TerminalSnapshotMessage);
			Assert.NotNull(sent);
			var evt = (EventPanelInfo)sent.ent;
			Assert.True(evt.ID > 0);
			Assert.Equal(9, evt.IdTerminal);
			Assert.Equal("Jane Roe", evt.tFullName);
			Assert.Equal(1L, Convert.ToInt64(db.QueryFile("SELECT COUNT(*) FROM Events WHERE ID = @p0", evt.ID)));
			Assert.Equal(new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 }, new BioSnapshotService().GetSnapshotFromArchive(taken, ModelType.BIO_9000, "00:11:22:33:44:55"));
		}

		[Fact]
		public void ARestartOfTheSynchronisationRunsItAfterTheImportToTimeKeeperAndStopsItWithoutTheDatabaseTellingTheClients()
		{
			StartEngine();

			Assert.True(db.DB.ImportToTimeKeeper(false, false));
			db.DB.RestartSyncronization();

			TKStatusChangedEventArgs status = client.Take<TKStatusChangedEventArgs>(EventType.TKStatusChanged);
			Assert.NotNull(status);
			Assert.Equal(eTKStatus.Disabled, status.PrevStatus);
			Assert.Equal(eTKStatus.Running, status.CurStatus);

			// A TimeKeeper database that does not exist: the client asking is told so, and a
			// restart stops the synchronisation, which the clients are told.
			string before = Brarenix.Musketeer.Server.ACDAL.TimeKeeperDB.TimeKeeperConnectionString;
			Brarenix.Musketeer.Server.ACDAL.TimeKeeperDB.TimeKeeperConnectionString = "Data Source=" + Path.GetTempPath() + ";Initial Catalog=" + Guid.NewGuid().ToString("N");
			try
			{
				Assert.False(db.DB.IsTimeKeeperDBExists());
				db.DB.RestartSyncronization();
				status = client.Take<TKStatusChangedEventArgs>(EventType.TKStatusChanged);
				Assert.NotNull(status);
				Assert.Equal(eTKStatus.Disabled, status.CurStatus);
			}
			finally
			{
				Brarenix.Musketeer.Server.ACDAL.TimeKeeperDB.TimeKeeperConnectionString = before;
			}
		}
	}
}
