using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Brarenix.Bio.Data;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.VitraxLib;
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
	public sealed class VideoLprBioTests : IDisposable
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		private readonly DatabaseFixture db;
		private readonly Client client = new Client();
		private bool started;

		public VideoLprBioTests(DatabaseFixture db)
		{
			this.db = db;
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

		private sealed class Client : MarshalByRefObject, ICommClient
		{
			public readonly BlockingCollection<RemotingMessage> Messages = new BlockingCollection<RemotingMessage>();

			public void OnEvent(RemotingMessage message)
			{
				Messages.Add(message);
			}

			/// <summary>
			/// The first message of this type (others are passed over), or null after the wait.
			/// </summary>
			public TArgs Take<TArgs>(EventType type, Func<TArgs, bool> match = null) where TArgs : EventArgs
			{
				DateTime end = DateTime.Now + Wait;
				RemotingMessage m;
				while (Messages.TryTake(out m, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
				{
					if (m.EventType == type && m.Args is TArgs args && (match == null || match(args)))
						return args;
				}
				return null;
			}
		}

		private void StartEngine()
		{
			started = true;
			MainEngine.Instance.StartEngine();
		}

		/// <summary>
		/// A configuration row of a table that no facade member writes (a ViTrax server), stored the
		/// way the data layer stores its entities.
		/// </summary>
		private void StoreRow(string table, BaseEntityInfo info)
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, info);
				db.QueryFile("INSERT OR REPLACE INTO " + table + " (ID, Data) VALUES (@p0, @p1)", info.ID, stream.ToArray());
			}
		}

		private static int NextId(string table, DatabaseFixture db)
		{
			return Convert.ToInt32(db.QueryFile("SELECT IFNULL(MAX(ID), 0) + 1 FROM " + table));
		}

		private ViTraxServerInfo AddVitraxServer(string name)
		{
			db.DB.GetTraxServers(); // makes the table
			var server = new ViTraxServerInfo { ID = NextId("ViTraxServers", db), tDesc = name };
			StoreRow("ViTraxServers", server);
			return server;
		}

		private static VitraxServerObject LoadedServer(int id)
		{
			return VitraxServerObject.Instances.LastOrDefault(s => (int)s.Info.ID == id);
		}

		[Fact]
		public void Job1_AVitraxServerLoadedAtStartConnectsAndItsCameraReportsMotionRecordingAndTakesTheTime()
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
		public void Job2_APlateFromTheAgentOrLprServiceIsLookedUpAmongVehiclesAndWritesItsEvent()
		{
			ViTraxServerInfo server = AddVitraxServer("Plates");
			CameraViTraxInfo camera = db.DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Gate LPR", ServerVitraxId = server.ID, tCameraIdent = "lpr-1", bLPREnabled = true, dOpenGateDelay = 2.5 });
			db.DB.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = camera.ID, PanelId = 1, wOtputSlot = 2 } });
			db.DB.InsertVehicle(new VehicleInfo { tPlateNumber = "ABC123", AccessGroup = (int)eSpecialAccesGroup.AlwaysOpen });

			StartEngine();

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

			// A plate no vehicle has, sent by a plate reader through LprService: denied.
			new LprService().SendLPRData(new[] { "Gate LPR", "ZZZ999" });
			DeviceEventArgs denied = client.Take<DeviceEventArgs>(EventType.AccessEvent);
			Assert.NotNull(denied);
			var deniedEvent = (EventPanelInfo)denied.EntityArr.Single();
			Assert.Equal((byte)eEventTypeDenied.AccessDeniedVehicle, deniedEvent.iEventType);
			Assert.Equal((byte)eEventDetailsAccessDenied.SubReasonNoEntitesFound, deniedEvent.iEventSubType);
			Assert.Equal("ZZZ999", deniedEvent.tFullName);
		}

		[Fact]
		public void Job3_TheTerminalsManagerStartsWithTheEngineAndATerminalSnapshotIsStoredWithItsEventAndSent()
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
		public void Job4_ARestartOfTheSynchronisationAfterTheImportToTimeKeeperRunsItAndTellsTheClients()
		{
			StartEngine();

			Assert.True(db.DB.ImportToTimeKeeper(false, false));
			db.DB.RestartSyncronization();

			TKStatusChangedEventArgs status = client.Take<TKStatusChangedEventArgs>(EventType.TKStatusChanged);
			Assert.NotNull(status);
			Assert.Equal(eTKStatus.Disabled, status.PrevStatus);
			Assert.Equal(eTKStatus.Running, status.CurStatus);
		}
	}
}
