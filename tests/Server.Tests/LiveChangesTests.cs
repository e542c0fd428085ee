using System;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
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
			RemoveNetworks();
		}

		/// <summary>
		/// Whether a count of what a device received stops growing: the same over two seconds.
		/// </summary>
		private static bool Stops(Func<int> count)
		{
			return Wait(() =>
			{
				int before = count();
				Thread.Sleep(2000);
				return count() == before;
			}, 12000);
		}

		private static int Polls(Ac215PanelSimulator sim, int address)
		{
			return sim.Network.Received().Count(r => r.PanelId == address);
		}

		[Fact]
		public void ANetworkAndPanelsAddedAfterTheStartAreConfiguredAndPolledUntilDisabledAndDeleted()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Network.Add(2);
				sim.Start();
				// Added after the start (and its reader check), as a client adds them: the panel at
				// address 1 has readers of its own.
				NetworkInfo net = Ac215Network(sim);
				PanelInfo doors = Ac215Panel(net, 1, eACType.eApc2Readers, "Doors");
				PanelInfo relays = Ac215Panel(net, 2);
				Assert.Equal(2, db.DB.GetReadersByPanel(doors.ID).Length);
				IAcNetwork network = Started(net.ID, () => Pending(doors.ID) == 0 && Pending(relays.ID) == 0);
				Assert.True(Wait(() => Polls(sim, 1) > 0 && Polls(sim, 2) > 0), "panels not polled");

				// The panel with readers disabled: it is no longer polled, the other one is.
				doors.bEnabled = false;
				db.DB.UpdatePanel(doors, null, null, null);
				Assert.True(Wait(() => !network[1].BaseInfo.bEnabled), "panel not disabled in the network");
				Assert.True(Stops(() => Polls(sim, 1)), "disabled panel still polled");
				int relayPolls = Polls(sim, 2);
				Assert.True(Wait(() => Polls(sim, 2) > relayPolls), "other panel no longer polled");

				// The network deleted: gone from the engine, nothing more reaches the panels.
				db.DB.DeleteNetwork(net.ID);
				Assert.True(Wait(() => !NetworksManager.Instance.IsNetworkExist(net.ID)), "network not removed");
				Assert.True(Stops(() => sim.Network.Received().Length), "deleted network still polled");
			}
		}

		[Fact]
		public void AnAc825PanelDeletedWhileTheEngineRunsLeavesItsNetwork()
		{
			using (var sim = new Ac825PanelSimulator(FreePortPair()))
			{
				sim.Start();
				BaseNetworkInfo net = db.DB.InsertNetwork(new Ac825NetworkInfo { tDesc = "AC-825 net", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
				BasePanelInfo panel = db.DB.InsertPanel(new Ac825PanelInfo { tDesc = "AC-825", IdNetwork = net.ID, IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true,
					bDoublePanel = true, tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 }, new bool[8], new bool[8], new PanelFilterInfo[0]);
				IAcNetwork network = Started(net.ID, () => Pending(panel.ID) == 0);
				Assert.Contains(network.Panels, p => p.BaseInfo.ID == panel.ID);

				db.DB.DeletePanel(panel);
				Assert.True(Wait(() => network.Panels.All(p => p.BaseInfo.ID != panel.ID)), "deleted panel still on its network");
			}
		}

		[Fact]
		public void AnHlxPanelAddedAfterTheStartIsPolledUntilDeleted()
		{
			using (var hlx = new HlxPanelSimulator())
			{
				int id = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true, bPooling = true
				});
				Assert.True(Wait(() => hlx.Commands.Count > 0), "HLX panel not polled");

				db.DB.DeleteHlxPanelInfo(id);
				Assert.True(Stops(() => hlx.Commands.Count), "deleted HLX panel still polled");
			}
		}

		[Fact]
		public void AVitraxServerAddedThroughTheFacadeConnectsWithItsCameraUntilDeleted()
		{
			IViTraxServer client = db.DB;
			ViTraxServerInfo server = client.InsertTraxServer(new ViTraxServerInfo { tDesc = "Video" });
			CameraViTraxInfo camera = client.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Hall", ServerVitraxId = server.ID, tCameraIdent = "cam-hall" });

			VitraxServerObject loaded = null;
			Assert.True(Wait(() => (loaded = VitraxServerObject.Instances.LastOrDefault(s => (int)s.Info.ID == server.ID)) != null && loaded[camera.ID] != null && loaded.Connected),
				"server or camera not loaded, or not connected");
			Assert.Contains("Connect", loaded.Commands);

			client.DeleteCameraViTrax(camera.ID);
			client.DeleteTraxServer(server.ID);
			Assert.True(Wait(() => !loaded.Connected), "deleted server still connected");
			Assert.Contains("Dispose", loaded.Commands);
			Assert.Null(client.GetTraxServerByID(server.ID));
		}
	}
}
