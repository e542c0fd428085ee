using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Requests a client makes through ServerDatabase that the engine
	/// (MainEngine.StartEngine) carries to the AC-215 panel simulator on 127.0.0.1, and what comes
	/// back. As in EngineTests, the panel is a relay board (no readers of its own), since panels
	/// with readers are disabled by the unlicensed reader limit.
	/// </summary>
	[Collection("Database")]
	public sealed class EngineLinksOperationsTimeAndFirmwareTests : NetworkTestsBase, IDisposable
	{
		public EngineLinksOperationsTimeAndFirmwareTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
		}

		/// <summary>
		/// A started engine with one AC-215 relay panel on the simulator, its configuration sent,
		/// and a registered client; stopped on Dispose.
		/// </summary>
		private sealed class Running : IDisposable
		{
			public readonly Ac215PanelSimulator Sim = new Ac215PanelSimulator();
			public readonly SimPanel SimPanel;
			public readonly PanelInfo Panel;
			public readonly NetworkInfo Net;
			public readonly IAcNetwork Network;
			public readonly Client Client = new Client();

			private readonly Thread main;

			/// <summary>
			/// Starts the engine with MainEngine.StartEngine, or with ServerRoot.Main (viaMain:
			/// the whole start, which also names the product the messages are signed with);
			/// stored stores what the engine is to load with the panel.
			/// </summary>
			public Running(EngineLinksOperationsTimeAndFirmwareTests t, bool viaMain = false, Action<PanelInfo> stored = null)
			{
				SimPanel = Sim.Network.Add(1);
				Sim.Start();
				Net = t.Ac215Network(Sim);
				Panel = t.Ac215Panel(Net);
				t.InputsAndOutputs(Panel);
				stored?.Invoke(Panel);
				RemotingServer.Instance.Register(Client);
				if (viaMain)
				{
					main = new Thread(ServerRoot.Main) { IsBackground = true };
					main.Start();
				}
				else
					MainEngine.Instance.StartEngine();
				int netId = Net.ID, pnlId = Panel.ID;
				Assert.True(Wait(() => NetworksManager.Instance.IsNetworkExist(netId)), "network not loaded");
				Network = NetworksManager.Instance.GetNetwork(netId);
				Assert.True(Wait(() => Network.Connected, 10000), "network not connected");
				Assert.True(Wait(() => t.Pending(pnlId) == 0, 10000), "configuration not sent");
			}

			public void Dispose()
			{
				try
				{
					if (main != null)
					{
						ServerRoot.Stop = true;
						Assert.True(main.Join(8000), "Main did not return");
					}
					else
						MainEngine.Instance.StopEngine();
				}
				finally
				{
					RemotingServer.Instance.Unregister(Client);
					Sim.Dispose();
				}
			}
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		[Fact]
		public void AnInputLinkOpensItsOutputGroupAndItsAlarmReachesClients()
		{
			// A link of input 1 closed: it copies the input's state to output group 5 (relay 2)
			// and raises an alarm.
			using (var r = new Running(this, stored: panel =>
			{
				db.DB.InsertOutputPanel(new InOutPanelInfo { IdPanel = panel.ID, IdInOut = 2, IdInOutGroup = 5 });
				db.DB.UpdateLinksPanel(new LinksPanelInfo { IdPanel = panel.ID, bEnabled = true, bAlarm = true, bGlobalOutput = true, tEventDesc = "Input 1 closed",
					eSourceType = eLinkSorce.eLinkSource_InOut, wSource = 1, eEvent = eEventType.eEvent_InputClosed, IdTimeZone = 2 /* always */,
					eDestinationType = eLinkDestination.eLinkDest_Panel, wDestination = 5, eOperation = eOperationLink.eOperation_CopySatus });
			}))
			{
				// The panel (new: its first event is number 1) reports input 1 closed (type 51,
				// source the input), then the alarm of the link (type 99, sub-type the link's event).
				r.SimPanel.EventNum = 0;
				DateTime at = DateTime.Now;
				lock (r.Sim.Network)
				{
					r.SimPanel.Events.Enqueue(Ac215Event(at, 51, 0, 1));
					r.SimPanel.Events.Enqueue(Ac215Event(at, 99, (byte)eEventType.eEvent_InputClosed, 1));
				}

				// Relay 2 (bytes 4 to 7 of the operation) opened (3), which the client is told; and
				// the alarm sent to the client.
				Assert.True(Wait(() => r.Sim.Network.Received((byte)AC215Commands.OutputManual).Any(f => f.Data[4] == 3)), "output group not opened");
				RemotingMessage alarm = null, opened = null;
				r.Client.Next(m =>
				{
					var d = m.Args as DeviceEventArgs;
					if (d?.Command == AC215Commands.AC_NewAlarms) alarm = m;
					if (d?.Command == AC215Commands.OutputManual) opened = m;
					return alarm != null && opened != null;
				});
				Assert.True(opened != null, "no output operation to the client: " + string.Join("; ", r.Client.Seen));
				Assert.Equal("Relay 2", ((DeviceEventArgs)opened.Args).EntityArr.Single().tDesc);
				Assert.True(alarm != null, "no alarm: " + string.Join("; ", r.Client.Seen));
				var info = (AlarmInfo)((DeviceEventArgs)alarm.Args).EntityArr.Single();
				Assert.Equal("Input 1 closed", info.EventInfo.tFullName);
				Assert.Contains(db.DB.GetEventsAlarms(at.AddMinutes(-1), DateTime.Now.AddMinutes(1)), e => e.ID == info.EventInfo.ID);
			}
		}

		[Fact]
		public void ManualAndMassManualOperationsReachThePanelAndComeBackAsSystemMessages()
		{
			// Successful downloads are logged as system messages when the run settings say so.
			RunInfo run = db.DB.GetRun();
			bool before = run.bShowdownloadSucceed;
			run.bShowdownloadSucceed = true;
			db.DB.UpdateRun(run, null);

			try
			{
			using (var r = new Running(this))
			{
				DateTime from = DateTime.Now.AddSeconds(-1);
				// Output 1 on for 1 min 30 s, as a client asks it through the facade.
				Assert.True(db.DB.ManualOperaionPanel(r.Panel.ID, new ManualOperaionInfo
				{
					ManualType = eManual.Outputs, arrId = new[] { 1 }, iType = 1, dtTime = new DateTime(2000, 1, 1, 0, 1, 30)
				}));
				Assert.True(Wait(() => r.Sim.Network.Received((byte)AC215Commands.OutputManual).Length > 0), "no output operation at the panel");
				byte[] data = r.Sim.Network.Received((byte)AC215Commands.OutputManual)[0].Data;
				Assert.Equal(new byte[] { 1, 0, 1, 30 }, data.Take(4).ToArray());

				// The acknowledged operation: a device event to the client and a system message.
				RemotingMessage ev = r.Client.Next(m => m.Args is DeviceEventArgs d && d.Command == AC215Commands.OutputManual);
				Assert.True(ev != null, "no device event: " + string.Join("; ", r.Client.Seen));
				Assert.True(((DeviceEventArgs)ev.Args).Received);
				Assert.Equal("Relay 1", ((DeviceEventArgs)ev.Args).EntityArr.Single().tDesc);
				RemotingMessage sys = r.Client.Next(m => m.Args is SystemEventArgs s && s.Message != null && s.Message.IdPanel == r.Panel.ID);
				Assert.True(sys != null, "no system message: " + string.Join("; ", r.Client.Seen));
				Assert.Contains(db.DB.GetSystemEventsByDate(from, DateTime.Now.AddMinutes(1)), m => m.IdPanel == r.Panel.ID && m.bSucceed);

				// The mass operation: inputs 1 and 2 of the same panel, named by IdPanel.
				db.DB.MassManualOperaionPanels(new[]
				{
					new ManualOperaionInfo { ManualType = eManual.Inputs, arrId = new[] { 1, 2 }, iType = 1, IdPanel = r.Panel.ID }
				});
				Assert.True(Wait(() => r.Sim.Network.Received((byte)AC215Commands.InputManual).Length > 0), "no input operation at the panel");
				RemotingMessage inputs = r.Client.Next(m => m.Args is DeviceEventArgs d && d.Command == AC215Commands.InputManual);
				Assert.True(inputs != null, "no device event: " + string.Join("; ", r.Client.Seen));
				Assert.Equal(new[] { "Input 1", "Input 2" }, ((DeviceEventArgs)inputs.Args).EntityArr.Select(e => e.tDesc).ToArray());
			}
			}
			finally
			{
				run.bShowdownloadSucceed = before;
				db.DB.UpdateRun(run, null);
			}
		}

		/// <summary>
		/// A private field of obj or of one of its base classes.
		/// </summary>
		private static FieldInfo Field(object obj, string name)
		{
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return f;
			}
			throw new MissingFieldException(obj.GetType().Name, name);
		}

		[Fact]
		public void TimeIsSetAndReadThroughTheFacadeSyncedPeriodicallyAndOnAClockJump()
		{
			using (var r = new Running(this))
			{
				// At start the network sends the time at once (no sync yet).
				Assert.True(Wait(() => r.SimPanel.ClockSet != null), "no time sent at start");
				Assert.True(Math.Abs((db.DB.GetServerTime() - DateTime.Now).TotalSeconds) < 2);

				// Set: the panel runs one hour ahead of the server; the difference is kept.
				int sets = r.Sim.Network.Received(Ac215Panels.SetTime).Length;
				db.DB.UpdatePanelsTimeDate(new BasePanelInfo[] { r.Panel }, TimeSpan.FromHours(1));
				Assert.True(Wait(() => r.Sim.Network.Received(Ac215Panels.SetTime).Length > sets), "time not set");
				Assert.InRange((r.SimPanel.ClockOffset - TimeSpan.FromHours(1)).TotalSeconds, -3, 3);
				Assert.Equal(TimeSpan.FromHours(1).Ticks, db.DB.GetPanelsById(r.Panel.ID).lTimespanTicks);

				// Read: the panel's clock comes back to the client.
				db.DB.RequestPanelsTimeDate(new BasePanelInfo[] { r.Panel });
				RemotingMessage answer = r.Client.Next(m => m.Args is DeviceEventArgs d && d.Command == AC215Commands.CMD_ANSWER_GET_TIME);
				Assert.True(answer != null, "no time answer: " + string.Join("; ", r.Client.Seen));
				var clock = ((BasePanelInfo)((DeviceEventArgs)answer.Args).EntityArr.Single()).dtPanelClock;
				Assert.InRange((clock - DateTime.Now.AddHours(1)).TotalSeconds, -3, 3);

				// The periodic sync: once its period has passed since the last one, the time is
				// sent again, with the panel's difference.
				sets = r.Sim.Network.Received(Ac215Panels.SetTime).Length;
				r.SimPanel.ClockOffset = TimeSpan.Zero;
				Field(r.Network, "dLastTimeUpdate").SetValue(r.Network, DateTime.Now.AddHours(-1));
				Assert.True(Wait(() => r.Sim.Network.Received(Ac215Panels.SetTime).Length > sets), "no periodic time sync");
				Assert.InRange((r.SimPanel.ClockOffset - TimeSpan.FromHours(1)).TotalSeconds, -3, 3);

				// A jump of the server clock: the engine's last tick seems 20 minutes ago; the
				// next tick pushes the time to every network.
				sets = r.Sim.Network.Received(Ac215Panels.SetTime).Length;
				Field(MainEngine.Instance, "dtCurrentTime").SetValue(MainEngine.Instance, DateTime.Now.AddMinutes(-20));
				typeof(MainEngine).GetMethod("OnMainEngineTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MainEngine.Instance, new object[] { null });
				Assert.True(Wait(() => r.Sim.Network.Received(Ac215Panels.SetTime).Length > sets), "no time pushed after the clock jump");
			}
		}

		[Fact]
		public void AFirmwareUpgradeThroughTheFacadeIsProgrammedWithProgressToClients()
		{
			// The progress messages are signed with the product's name, which ServerRoot.Main sets.
			using (var r = new Running(this, viaMain: true))
			{
				// An Intel-hex image of 10 lines of 16 bytes (content, not a file name).
				var hex = new System.Text.StringBuilder();
				for (int line = 0; line < 10; line++)
				{
					byte[] rec = new byte[20];
					rec[0] = 16; rec[1] = (byte)((line * 16) >> 8); rec[2] = (byte)(line * 16);
					for (int i = 0; i < 16; i++) rec[4 + i] = (byte)(line + i);
					int sum = rec.Sum(b => b);
					hex.Append(':').Append(BitConverter.ToString(rec).Replace("-", "")).Append(((byte)-sum).ToString("X2")).Append("\r\n");
				}
				hex.Append(":00000001FF\r\n");

				db.DB.FirmwareUpdatePanel(r.Panel, hex.ToString(), null, "AC215 5.20");

				// Bootloader started, the data blocks (8 lines each, then the closing block)
				// acknowledged, and the progress (start, then the result) sent to clients as
				// system messages of the panel.
				Assert.True(Wait(() => r.Sim.Network.Received(Ac215Panels.StartProgram).Length > 0), "bootloader not started");
				Assert.True(Wait(() => r.SimPanel.FirmwareBlocks.Count >= 2), "data blocks not sent: " + r.SimPanel.FirmwareBlocks.Count);
				string firmwareUpdate = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.GetEngByName("strFirmware_update");
				Func<RemotingMessage, bool> progress = m => m.Args is SystemEventArgs s && s.Message != null && s.Message.IdPanel == r.Panel.ID && s.Message.tEntityEng == firmwareUpdate;
				RemotingMessage start = r.Client.Next(progress);
				Assert.True(start != null, "no progress: " + string.Join("; ", r.Client.Seen));
				string started = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.GetEngByName("strStarted");
				RemotingMessage done = r.Client.Next(m => progress(m) && ((SystemEventArgs)m.Args).Message.tEventEng != started);
				Assert.True(done != null, "no result: " + string.Join("; ", r.Client.Seen));
				Assert.Equal(started, ((SystemEventArgs)start.Args).Message.tEventEng);
				Assert.Equal(Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.GetEngByName("strComplete"), ((SystemEventArgs)done.Args).Message.tEventEng);
			}
		}
	}
}
