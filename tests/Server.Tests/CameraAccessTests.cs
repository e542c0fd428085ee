using System;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.VitraxLib;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The cameras of readers and the client's commands to HikVision and Dahua
	/// cameras, through the engine started behind the licence check (as LiveChangesTests starts
	/// it) and the camera stand-ins of stubs/, with a client registered for the events it pushes.
	/// </summary>
	[Collection("Database")]
	public sealed class CameraAccessTests : NetworkTestsBase, IDisposable
	{
		private readonly Client client = new Client();

		public CameraAccessTests(DatabaseFixture db) : base(db)
		{
			// What ServerRoot.Main sets before it starts the engine.
			if (ServerRoot.CompanySolution == null)
				typeof(ServerRoot).GetProperty("CompanySolution").SetValue(null, new CompanySolutionInfo());
			RemoveNetworks();
			RemotingServer.Instance.Register(client);
			MainEngine.Instance.StartEngine();
		}

		public void Dispose()
		{
			RemotingServer.Instance.Unregister(client);
			MainEngine.Instance.StopEngine();
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		/// <summary>
		/// Unlicensed, the engine loads no HikVision or Dahua channel: the camera is added past
		/// the cap with the engine's own add method (AddHikVisionCamera, AddDahuaCamera).
		/// </summary>
		private static void EngineAdds(string method, BaseEntityInfo camera)
		{
			typeof(MainEngine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainEngine.Instance, new object[] { camera });
		}

		[Fact]
		public void AGrantedEventAtAReaderTakesTheSnapshotOfItsCameraForTheClientOrStartsItsRecording()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				// Added after the start, as a client adds them: a ViTrax camera, and a panel with two
				// readers whose camera takes a snapshot (reader 1) or a 30-second recording (reader 2)
				// on a granted event.
				ViTraxServerInfo server = db.DB.InsertTraxServer(new ViTraxServerInfo { tDesc = "Video" });
				CameraViTraxInfo camera = db.DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Door camera", ServerVitraxId = server.ID, tCameraIdent = "cam-reader" });
				sim.Network.Add(1).EventNum = 0;       // a new panel: its first event is number 1
				sim.Start();
				PanelInfo panel = Ac215Panel(Ac215Network(sim), 1, eACType.eApc2Readers, "Doors");
				foreach (ReaderInfo reader in db.DB.GetReadersByPanel(panel.ID))
				{
					reader.eCameraType = eCameraType.Vitrax;
					reader.iCamera = camera.ID;
					reader.bCameraGranted = true;
					reader.iCameraOption = (byte)reader.wReader;
					reader.dtVitraxRecording = new DateTime(1900, 1, 1, 0, 0, 30);
					db.DB.UpdateReader(reader);
				}
				Started(panel.IdNetwork, () => Pending(panel.ID) == 0);
				VitraxServerObject loaded = VitraxServerObject.Instances.Last(s => (int)s.Info.ID == server.ID);
				byte[] picture = { 0xFF, 0xD8, 5, 0xFF, 0xD9 };
				loaded[camera.ID].SimulatePicture(picture);

				// Granted at reader 1 (source 33), then at reader 2.
				lock (sim.Network)
				{
					sim.Network.Panels[1].Events.Enqueue(Ac215Event(DateTime.Now, (byte)eEventCategory.EC_CREDENTIAL_GRANTED, 0, 33));
					sim.Network.Panels[1].Events.Enqueue(Ac215Event(DateTime.Now, (byte)eEventCategory.EC_CREDENTIAL_GRANTED, 0, 34));
				}
				DeviceEventArgs sent = client.Take<DeviceEventArgs>(EventType.AccessEvent);
				Assert.True(sent != null, "no access event: " + string.Join("; ", client.Seen));
				EventPanelInfo snapped = (EventPanelInfo)sent.EntityArr.Single();
				Assert.Equal(camera.ID, snapped.CameraId);
				Assert.Equal(picture, snapped.CameraSnapshot.Snapshot);
				Assert.Equal(snapped.ID, snapped.CameraSnapshot.IdEvent);
				Assert.NotNull(client.Take<DeviceEventArgs>(EventType.AccessEvent));
				Assert.Contains("StartRecord cam-reader 00:00:30", loaded.Commands);
				Assert.NotNull(client.Take<RecordStatusReceivedEventArgs>(EventType.RecordStatus, r => r.Recording));
			}
		}

		[Fact]
		public void AClientsHikVisionCommandsSwitchMotionDetectionAndRecordingOfTheCamera()
		{
			IHikVisionCamera cameras = db.DB;
			HikVisionServerInfo server = ((IHikVisionServer)db.DB).InsertHikVisionServer(new HikVisionServerInfo { tDesc = "NVR", tIPAddress = "127.0.0.1" });
			int id = cameras.InsertHikVisionCamera(new HikVisionCameraInfo { tDesc = "Gate", IdHikVisionServer = server.ID });
			HikVisionCameraInfo info = cameras.GetHikVisionCameraById(id);
			Assert.Equal(0, cameras.CanAddHikVisionCameras());
			EngineAdds("AddHikVisionCamera", info);
			HikVisionCameraObject camera = HikVisionCameraObject.Instances.Last(c => (int)c.Info.ID == id);

			// Motion detection switched on: the camera's motion reaches the client.
			cameras.SendHikVisionCommand(info, eHikVisionCommand.StartMotionDetect, TimeSpan.Zero);
			Assert.True(Wait(() => camera.MotionDetection), "motion detection not started");
			camera.SimulateMotion(true);
			MotionStatusReceivedEventArgs motion = client.Take<MotionStatusReceivedEventArgs>(EventType.MotionStatus);
			Assert.NotNull(motion);
			Assert.Equal(id, motion.Event.CameraId);

			// A recording: the live view it needs is opened first.
			cameras.SendHikVisionCommand(info, eHikVisionCommand.StartRecord, TimeSpan.FromSeconds(30));
			Assert.True(Wait(() => camera.Recording), "recording not started");
			Assert.Contains("StartLiveView Secondary", camera.Commands);

			cameras.SendHikVisionCommand(info, eHikVisionCommand.StopRecord, TimeSpan.Zero);
			cameras.SendHikVisionCommand(info, eHikVisionCommand.StopMotionDetect, TimeSpan.Zero);
			Assert.True(Wait(() => !camera.Recording && !camera.MotionDetection), "recording or motion detection not stopped");
		}

		[Fact]
		public void AClientsDahuaCommandsSwitchMotionDetectionAndATimedRecordingOfTheCamera()
		{
			ICameraViTrax cameras = db.DB;
			var info = new DahuaCameraInfo { ID = db.DB.DahuaCamera.GetFreeID<DahuaCameraInfo>(), tDesc = "Yard", Channel = 1 };
			Assert.Equal(0, cameras.CanAddDahuaCameras());
			EngineAdds("AddDahuaCamera", info);
			DahuaCameraObject camera = DahuaCameraObject.Instances.Last(c => (int)c.Info.ID == info.ID);
			Assert.True(camera.IsConnected);

			cameras.SendDahuaCommand(info, eDahuaCommand.START_MOTION_DETECTION, TimeSpan.Zero);
			Assert.True(Wait(() => camera.MotionDetection), "motion detection not started");
			cameras.SendDahuaCommand(info, eDahuaCommand.STOP_MOTION_DETECTION, TimeSpan.Zero);
			Assert.True(Wait(() => !camera.MotionDetection), "motion detection not stopped");

			// A 1-second recording: its start and its end are stored and reach the client.
			cameras.SendDahuaCommand(info, eDahuaCommand.START_RECORDING, TimeSpan.FromSeconds(1));
			DeviceEventArgs started = client.Take<DeviceEventArgs>(EventType.Pooling, a => a.EntityArr.FirstOrDefault() is EventPanelInfo e && e.CameraId == info.ID && e.iEventType == 1);
			Assert.NotNull(started);
			Assert.StartsWith("StartRecording 00:00:01", camera.Commands.Last());
			DeviceEventArgs ended = client.Take<DeviceEventArgs>(EventType.Pooling, a => a.Command == AC215Commands.DAHUA_VIDEO_RECORD);
			Assert.NotNull(ended);
			Assert.Equal((byte)eCameraEventType.RecordingStop, ((EventPanelInfo)ended.EntityArr.Single()).iEventType);
			Assert.True(((EventPanelInfo)ended.EntityArr.Single()).ID > 0);
		}
	}
}
