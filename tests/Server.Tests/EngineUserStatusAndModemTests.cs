using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using ConfigCache;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// User status and counter reset, and modem commands, requested
	/// through ServerDatabase and carried by the engine (MainEngine.StartEngine) to the AC-215
	/// panel simulator or the modem stand-in on 127.0.0.1 / a socat pseudo-terminal pair.
	/// The panels are relay boards, since panels with readers are disabled by the unlicensed
	/// reader limit.
	/// </summary>
	[Collection("Database")]
	public sealed class EngineUserStatusAndModemTests : NetworkTestsBase, IDisposable
	{
		public EngineUserStatusAndModemTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again as
			// the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		[Fact]
		public void UserStatusComesBackFromThePanelAndACounterResetZeroesTheCarPark()
		{
			int emp = db.DB.InsertEmployee(new EmployeeInfo { tFirstName = "Counted" });
			// A car park with 12 cars in, known to the engine from its start.
			int park = db.DB.InsertAccessArea(new AccAreaInfo { tDesc = "Car park", IsParking = true, iCarParkingMaxCounter = 40 });
			db.DB.UpdateAccessAreaCounter(new AccAreaInfo { ID = park, iCarParkingCurrCounter = 12 });
			var sim = new Ac215PanelSimulator();
			var client = new Client();
			bool started = false;
			try
			{
				SimPanel simPanel = sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				started = true;
				Assert.True(Wait(() => NetworksManager.Instance.IsNetworkExist(net.ID)), "network not loaded");
				IAcNetwork network = NetworksManager.Instance.GetNetwork(net.ID);
				Assert.True(Wait(() => network.Connected, 10000), "network not connected");

				// The user holds slot 5 of the panel, whose counter there is 3 with the counter flag.
				db.DB.InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = 5, IdEntity = emp });
				simPanel.UserCounters[5] = 0x8003;

				db.DB.RequestUsersStatus(new BasePanelInfo[] { panel }, emp);
				Assert.True(Wait(() => sim.Network.Received(Ac215Panels.UsersStatus).Length > 0), "no user status request at the panel");
				byte[] data = sim.Network.Received(Ac215Panels.UsersStatus)[0].Data;
				Assert.Equal(new byte[] { 0, 5 }, data.Take(2).ToArray());
				RemotingMessage answer = client.Next(m => m.Args is DeviceEventArgs d && d.Command == AC215Commands.CMD_ANSWER_STATUS_FOR_EMP);
				Assert.True(answer != null, "no user status to the client: " + string.Join("; ", client.Seen));
				var status = (UserStatusInfo)((DeviceEventArgs)answer.Args).EntityArr.Single();
				Assert.Equal(emp, status.IdEmp);
				Assert.Equal(panel.ID, status.PanelId);
				Assert.True(status.bCounter);
				Assert.Equal(3, status.iCounter);

				// Counter reset: the engine zeroes the car park's counter and stores it. The area
				// message then goes to the panels of the area's readers; unlicensed, panels with
				// readers are disabled, so this area has none and nothing more is sent.
				db.DB.DoResetCounter(db.DB.GetAccessAreaByID(park));
				Assert.True(Wait(() => db.DB.GetAccessAreaByID(park).iCarParkingCurrCounter == 0), "counter not reset");
			}
			finally
			{
				if (started) MainEngine.Instance.StopEngine();
				RemotingServer.Instance.Unregister(client);
				sim.Dispose();
				db.Start();
				db.DB.DeleteAccessArea(park);
				db.DB.DeleteEmployee(emp);
			}
		}

		[Fact]
		public void ModemConnectAndDisconnectThroughTheFacadeReachTheModem()
		{
			// The server's serial port COM7 is one end of a socat pseudo-terminal pair; the modem
			// stand-in, which passes a call on to AC-215 panel 1, holds the other.
			string dir = Path.Combine(db.Folder, "ser-engine8");
			Directory.CreateDirectory(dir);
			Process socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/COM7 pty,raw,echo=0,link={dir}/modem") { UseShellExecute = false });
			string oldDevices = SettingsStore.GetValueOrDefault("SerialDevices", "/dev");
			ModemStandIn modem = null;
			var panels = new Ac215Panels();
			var client = new Client();
			bool started = false;
			Func<string, bool> got = c => { lock (modem.Commands) return modem.Commands.Contains(c); };
			Func<string> commands = () => { lock (modem.Commands) return string.Join(", ", modem.Commands); };
			try
			{
				Assert.True(Wait(() => File.Exists(dir + "/COM7") && File.Exists(dir + "/modem"), 5000), "socat made no pseudo-terminals");
				SettingsStore.SetValue("SerialDevices", dir);
				panels.Add(1);
				modem = new ModemStandIn(dir + "/modem", panels);

				// A modem network with no dial window: it dials only when asked.
				var net = (NetworkInfo)db.DB.InsertNetwork(new NetworkInfo { tDesc = "Modem net", wType = eNetworkType.Modem, iComPort = 7, bEnabled = true,
					tNetModDialStr = "ATDT", tNumPCModem = "5551238", wModDisc = 0 });
				PanelInfo panel = Ac215Panel(net);
				db.DB.DeleteDownloadByPanel(panel.ID);
				RemotingServer.Instance.Register(client);
				MainEngine.Instance.StartEngine();
				started = true;
				Assert.True(Wait(() => NetworksManager.Instance.IsNetworkExist(net.ID)), "network not loaded");

				db.DB.ModemConnecting(net);
				Assert.True(Wait(() => got("ATDT5551238"), 15000), "no dial at the modem: " + commands());
				Assert.True(Wait(() => panels.Received(Ac215Panels.RequestEvents).Length > 0), "panel not polled through the modem");
				RemotingMessage status = client.Next(m => m.EventType == EventType.ModemCommandStatus && ((EntityEventArgs)m.Args).id == net.ID &&
					((EntityEventArgs)m.Args).ent.wStatus == (byte)eModemStatus.Connected);
				Assert.True(status != null, "no modem status to the client: " + string.Join("; ", client.Seen));

				int before; lock (modem.Commands) before = modem.Commands.Count;
				db.DB.ModemDisconnecting(net);
				Assert.True(Wait(() => { lock (modem.Commands) return modem.Commands.Skip(before).Contains("ATH"); }, 9000), "no hang-up at the modem: " + commands());
			}
			finally
			{
				if (started) MainEngine.Instance.StopEngine();
				RemotingServer.Instance.Unregister(client);
				modem?.Dispose();
				SettingsStore.SetValue("SerialDevices", oldDevices);
				try { socat.Kill(); } catch (InvalidOperationException) { }
				socat.WaitForExit(2000);
				socat.Dispose();
			}
		}
	}
}
