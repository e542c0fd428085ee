using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Hosting;
using Stubs;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The engine as the program runs it (ServerRoot.Main, MainEngine.StartEngine and
	/// StopEngine), with its networks and HLX panels stored in the database and the panel
	/// simulators on 127.0.0.1. Behind the licence check (the fixture's design-time context);
	/// Intellilock still reports no licence, so panels with readers are disabled at start (the
	/// program's unlicensed behaviour): the panels here are models without readers of their own.
	/// </summary>
	[Collection("Database")]
	public sealed class EngineTests : NetworkTestsBase, IDisposable
	{
		public EngineTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
		}

		/// <summary>
		/// An AC-215 network to the simulator with one relay panel at address 1.
		/// </summary>
		private PanelInfo Ac215(Ac215PanelSimulator sim, out NetworkInfo net)
		{
			net = Ac215Network(sim);
			return Ac215Panel(net);
		}

		/// <summary>
		/// An AC-825 network to the simulator with its main panel (its readers are on extension
		/// boards, so it has none of its own), stored through the facade.
		/// </summary>
		private BasePanelInfo Ac825(Ac825PanelSimulator sim, out Ac825NetworkInfo net)
		{
			net = (Ac825NetworkInfo)db.DB.InsertNetwork(new Ac825NetworkInfo { tDesc = "AC-825 net", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
			var panel = new Ac825PanelInfo { tDesc = "AC-825", IdNetwork = net.ID, IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true, bDoublePanel = true,
				tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 };
			return db.DB.InsertPanel(panel, new bool[8], new bool[8], new PanelFilterInfo[0]);
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		[Fact]
		public void MainStartsTheNetworksHlxPanelsDownloadsAndHostingAndReturnsOnStop()
		{
			using (var sim = new Ac215PanelSimulator())
			using (var hlx = new HlxPanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				PanelInfo panel = Ac215(sim, out NetworkInfo net);
				Assert.True(Pending(panel.ID) > 0);
				int hlxId = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true
				});

				var main = new Thread(ServerRoot.Main) { IsBackground = true };
				main.Start();
				try
				{
					// Networks and HLX panels loaded from the database and started; the pending
					// configuration sent and acknowledged; hosting started.
					Assert.True(Wait(() => NetworksManager.Instance.IsNetworkExist(net.ID), 9000), "network not loaded");
					IAcNetwork network = NetworksManager.Instance.GetNetwork(net.ID);
					Assert.True(Wait(() => network.Connected), "network not connected");
					Assert.True(Wait(() => Pending(panel.ID) == 0), "downloads still pending: " + string.Join(",", sim.Network.Requests));
					Assert.True(Wait(() => hlx.Commands.Count > 0), "HLX panel not polled");
					Assert.True(HostingManager.GetInstance().IsHosting());
				}
				finally
				{
					ServerRoot.Stop = true;
				}
				// Stop: Main returns, everything stopped.
				Assert.True(main.Join(8000), "Main did not return");
				Assert.False(ServerRoot.Stop);
				Assert.Empty(NetworksManager.Instance.GetNetworks());
				Assert.False(HostingManager.GetInstance().IsHosting());
				Assert.True(ServerDatabase.DbBlocked);
				db.DB.DeleteHlxPanelInfo(hlxId);
			}
		}

		[Fact]
		public void AConfigurationChangeThroughTheFacadeReachesTheAc215AndAc825Panels()
		{
			int port = FreePortPair();
			using (var sim215 = new Ac215PanelSimulator())
			using (var sim825 = new Ac825PanelSimulator(port))
			{
				sim215.Network.Add(1);
				sim215.Start();
				sim825.Start();
				PanelInfo p215 = Ac215(sim215, out NetworkInfo n215);
				BasePanelInfo p825 = Ac825(sim825, out Ac825NetworkInfo n825);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(n215.ID, () => Pending(p215.ID) == 0);
					Started(n825.ID, () => Pending(p825.ID) == 0);
					int before215 = sim215.Network.Received((byte)AC215Commands.UPDATETIMEZONE).Length;
					sim825.Configuration.TryRemove((byte)AC215Commands.UpdateTimezone, out _);

					// A new time zone (Monday 07:00-12:00), stored as a client stores it.
					var tz = new TimezoneInfo { tDesc = "Mornings" };
					tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = new DateTime(2000, 1, 1, 7, 0, 0), tEnd = new DateTime(2000, 1, 1, 12, 0, 0) });
					tz.ID = db.DB.InsertTimezone(tz);

					Assert.True(Wait(() => sim215.Network.Received((byte)AC215Commands.UPDATETIMEZONE).Length > before215), "AC-215 panel got no time zone");
					byte[] frame1 = sim215.Network.Received((byte)AC215Commands.UPDATETIMEZONE).Skip(before215).First(r => r.Data[0] == 1).Data;
					Assert.Equal((byte)(tz.ID - 1), frame1[1]);
					Assert.Equal(new byte[] { 7, 0, 12, 0 }, frame1.Skip(66).Take(4).ToArray());
					Assert.True(Wait(() => sim825.Configuration.ContainsKey((byte)AC215Commands.UpdateTimezone)), "AC-825 panel got no time zone");
					// Acknowledged by both, the rows leave the queue.
					Assert.True(Wait(() => Pending(p215.ID) == 0 && Pending(p825.ID) == 0), "rows left");
					db.DB.DeleteTimezone(tz.ID);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
				}
			}
		}

		[Fact]
		public void APanelEventIsStoredWithItsNumberAndSentToClients()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				SimPanel sp = sim.Network.Add(1);
				sp.EventNum = 0;                        // a new panel: its first event is number 1
				sim.Start();
				PanelInfo panel = Ac215(sim, out NetworkInfo net);
				var client = new Client();
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);
					// Input 1 of the panel on (type 51, its source the input), five seconds ago.
					DateTime at = DateTime.Now.AddSeconds(-5);
					byte[] ev = Ac215Event(at, 51, 0, 1);
					lock (sim.Network) sp.Events.Enqueue(ev);

					RemotingMessage msg = null;
					Assert.True(Wait(() => client.Messages.TryTake(out msg) && msg.Args is DeviceEventArgs d && d.EntityArr != null && d.EntityArr.OfType<EventPanelInfo>().Any(e => e.IdPanel == panel.ID)), "no event sent to the client");
					EventPanelInfo sent = ((DeviceEventArgs)msg.Args).EntityArr.OfType<EventPanelInfo>().Single();
					Assert.Equal(51, sent.iEventType);
					Assert.Equal(1, sent.iEventNum);
					EventPanelInfo stored = db.DB.GetEventsAll(at.AddMinutes(-2), DateTime.Now.AddMinutes(1)).SingleOrDefault(e => e.IdPanel == panel.ID && e.iEventType == 51);
					Assert.NotNull(stored);
					Assert.Equal(1, stored.iEventNum);

					// In the next answer an event of a type the engine does not handle (5) comes
					// first: the input event after it keeps its own number (3).
					lock (sim.Network)
					{
						sp.Events.Enqueue(Ac215Event(at, 5, 0, 1));
						sp.Events.Enqueue(Ac215Event(at, 51, 0, 2));
					}
					EventPanelInfo second = null;
					Assert.True(Wait(() => (second = db.DB.GetEventsAll(at.AddMinutes(-2), DateTime.Now.AddMinutes(1)).SingleOrDefault(e => e.IdPanel == panel.ID && e.iEventType == 51 && e.iEventNum != 1)) != null), "second event not stored");
					Assert.Equal(3, second.iEventNum);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					RemotingServer.Instance.Unregister(client);
				}
			}
		}
	}
}
