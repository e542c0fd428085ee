using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Access at readers, behind the licence checks. The engine starts first (its
	/// licence check disables every panel with readers it loads); then the network and the panels
	/// with readers are added through the facade, as a client adds them, and the AC-215 panel
	/// simulator reports access events at their readers (source 33 is reader 1).
	/// </summary>
	[Collection("Database")]
	public sealed class AccessAtReadersTests : NetworkTestsBase, IDisposable
	{
		private readonly Ac215PanelSimulator sim = new Ac215PanelSimulator();

		/// <summary>
		/// The last event stored before this test (panel ids are reused by later tests).
		/// </summary>
		private readonly int lastEvent;

		public AccessAtReadersTests(DatabaseFixture db) : base(db)
		{
			lastEvent = db.DB.GetEventsAll(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)).Select(e => e.ID).DefaultIfEmpty().Max();
			RemoveNetworks();
			MainEngine.Instance.StartEngine();
		}

		public void Dispose()
		{
			MainEngine.Instance.StopEngine();
			sim.Dispose();
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		/// <summary>
		/// The simulator's network with a panel of two readers at each address, added through the
		/// facade after the start and configured.
		/// </summary>
		private PanelInfo[] Doors(params int[] addresses)
		{
			foreach (int a in addresses)
				sim.Network.Add(a).EventNum = 0;        // new panels: their first event is number 1
			sim.Start();
			NetworkInfo net = Ac215Network(sim);
			PanelInfo[] panels = addresses.Select(a => Ac215Panel(net, a, eACType.eApc2Readers, "Doors " + a)).ToArray();
			Started(net.ID, () => panels.All(p => Pending(p.ID) == 0));
			return panels;
		}

		/// <summary>
		/// A user kept in a slot of a panel, as a client stores one.
		/// </summary>
		private int User(string name, PanelInfo panel, int slot, bool counted = false)
		{
			int user = db.DB.InsertEmployee(new EmployeeInfo { tFirstName = name, tLastName = "Reader", bEnabledCount = counted, iCounter = counted ? 5 : 0 });
			db.DB.InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = slot, IdEntity = user });
			return user;
		}

		/// <summary>
		/// A granted event of the user in slot 5 with the card in slot 3, now, at reader 1.
		/// </summary>
		private static byte[] Granted()
		{
			return Ac215Event(DateTime.Now, (byte)eEventCategory.EC_CREDENTIAL_GRANTED, 0, 33, 0, 0, 0, 0, 0, 5, 0, 3);
		}

		private ReaderInfo Reader1(PanelInfo panel)
		{
			return db.DB.GetReaderBySlot(1, panel.ID);
		}

		private SimRequest[] Received(byte command, int address)
		{
			return sim.Network.Received(command).Where(r => r.PanelId == address).ToArray();
		}

		private EventPanelInfo Stored(PanelInfo panel, byte type)
		{
			EventPanelInfo found = null;
			Wait(() => (found = db.DB.GetEventsAll(DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1)).FirstOrDefault(e => e.ID > lastEvent && e.IdPanel == panel.ID && e.iEventType == type)) != null);
			return found;
		}

		[Fact]
		public void AKnownCardIsStoredAsGrantedWithItsUserAndReaderAndSentToClientsAnUnknownCardAsDenied()
		{
			var client = new Client();
			RemotingServer.Instance.Register(client);
			try
			{
				PanelInfo panel = Doors(1)[0];
				ReaderInfo reader = Reader1(panel);
				reader.eReader = (byte)eCardType.Wiegand26;
				db.DB.UpdateReader(reader);
				int user = User("Ada", panel, 5);
				var card = new CardInfo { iCardCode = 4242, eCardType = (int)eCardType.Wiegand26, IdEmpNum = user };
				card.ID = db.DB.InsertCard(card);
				db.DB.InsertSlotCard(new SlotInfo { IdPanel = panel.ID, IdSlot = 3, IdEntity = card.ID });

				lock (sim.Network) sim.Network.Panels[1].Events.Enqueue(Granted());
				EventPanelInfo granted = Stored(panel, (byte)eEventCategory.EC_CREDENTIAL_GRANTED);
				Assert.NotNull(granted);
				Assert.Equal(user, granted.IdEmpNum);
				Assert.Equal(reader.ID, granted.IdReader);
				Assert.Equal(4242UL, granted.iCardCode);
				RemotingMessage sent = client.Next(m => m.EventType == EventType.AccessEvent && ((DeviceEventArgs)m.Args).EntityArr.OfType<EventPanelInfo>().Any(e => e.ID == granted.ID));
				Assert.True(sent != null, "no access event to the client: " + string.Join("; ", client.Seen));

				// A card no one holds, its code in bytes 8-15, refused by the panel.
				lock (sim.Network) sim.Network.Panels[1].Events.Enqueue(Ac215Event(DateTime.Now, (byte)eEventCategory.EC_ACCESS_DENIED, (byte)eEventDetailsAccessDenied.NO_ACCESS, 33, 0, 0, 0, 0, 0, 0, 0x99, 0x99));
				EventPanelInfo denied = Stored(panel, (byte)eEventCategory.EC_ACCESS_DENIED);
				Assert.NotNull(denied);
				Assert.Equal(reader.ID, denied.IdReader);
				Assert.Equal(0x9999UL, denied.iCardCode);
				Assert.Equal(0, denied.IdEmpNum);
			}
			finally
			{
				RemotingServer.Instance.Unregister(client);
			}
		}

		[Fact]
		public void AUserWhoEntersAGlobalAntipassbackAreaIsReportedToItsOtherPanel()
		{
			PanelInfo[] panels = Doors(1, 2);
			int area = db.DB.InsertAccessArea(new AccAreaInfo { tDesc = "Hall", IsGlobalAp = true, AreaReaders = panels.Select(p => new AreaReaderInfo { IdReader = Reader1(p).ID, IdPanel = p.ID }).ToArray() });
			int user = User("Bea", panels[0], 5);
			db.DB.InsertSlotUser(new SlotInfo { IdPanel = panels[1].ID, IdSlot = 7, IdEntity = user });
			try
			{
				int polls = Received(Ac215Panels.RequestEvents, 2).Length;
				lock (sim.Network) sim.Network.Panels[1].Events.Enqueue(Granted());

				// An event poll of panel 2 carries the user's slot there (7), with its reader 1 (the
				// low nibble of the first reader byte) blocked (1): the way in is closed.
				Assert.True(Wait(() => Received(Ac215Panels.RequestEvents, 2).Skip(polls).Any(r => r.Data.Length > 2)), "panel 2 not told");
				byte[] data = Received(Ac215Panels.RequestEvents, 2).Skip(polls).First(r => r.Data.Length > 2).Data;
				Assert.Equal(new byte[] { 0, 7, 0x01, 0, 0, 0 }, data.Skip(2).ToArray());
				Assert.DoesNotContain(Received(Ac215Panels.RequestEvents, 1), r => r.Data.Length > 2);
			}
			finally
			{
				db.DB.DeleteAccessArea(area);
			}
		}

		[Fact]
		public void ACountedUsersCounterGoesDownAtACountingReaderTheCarParkCountsAndAResetClearsIt()
		{
			var client = new Client();
			RemotingServer.Instance.Register(client);
			int park = 0;
			try
			{
				// Reader 1 counts; it is the entrance of a car park.
				PanelInfo panel = Doors(1)[0];
				ReaderInfo reader = Reader1(panel);
				reader.bCounter = true;
				db.DB.UpdateReader(reader);
				int user = User("Cid", panel, 5, counted: true);
				park = db.DB.InsertAccessArea(new AccAreaInfo { tDesc = "Car park", tDescCarParking = "Car park", IsParking = true, iCarParkingMaxCounter = 40,
					AreaReaders = new[] { new AreaReaderInfo { IdReader = reader.ID, IdPanel = panel.ID } } });
				// The car comes once the engine has taken the car park and told the clients (its batches may overlap).
				Assert.NotNull(client.Take<EntitiesChangedEventArgs>(EventType.EntitiesChanged, e => e.Type == EntityType.AccessArea));

				// The panel counts the passage down, from the user's 5 to 4 (its counter flag on).
				lock (sim.Network)
				{
					sim.Network.Panels[1].UserCounters[5] = 0x8000 | 4;
					sim.Network.Panels[1].Events.Enqueue(Granted());
				}

				// The server asks the panel for the user's counter, keeps it and tells the clients.
				Assert.True(Wait(() => Received(Ac215Panels.UsersStatus, 1).Any(r => r.Data[0] == 0 && r.Data[1] == 5)), "counter not asked");
				RemotingMessage answer = client.Next(m => m.Args is DeviceEventArgs d && d.Command == AC215Commands.CMD_ANSWER_STATUS_FOR_EMP);
				Assert.True(answer != null, "no counter to the client: " + string.Join("; ", client.Seen));
				Assert.Equal(4, ((UserStatusInfo)((DeviceEventArgs)answer.Args).EntityArr.Single()).iCounter);
				Assert.True(Wait(() => db.DB.GetUserStatusByUser(user).Any(u => u.PanelId == panel.ID && u.iCounter == 4)), "counter not stored");
				// The car is in the car park, whose panels are told.
				Assert.True(Wait(() => db.DB.GetAccessAreaByID(park).iCarParkingCurrCounter == 1), "car park not counted");
				Assert.True(Wait(() => Received((byte)AC215Commands.eFullAreaCommand, 1).Length == 1), "car park not sent to the panel");

				// A client resets the car park's counter: back to none, and the panel is told again.
				db.DB.DoResetCounter(db.DB.GetAccessAreaByID(park));
				Assert.True(Wait(() => db.DB.GetAccessAreaByID(park).iCarParkingCurrCounter == 0), "counter not reset");
				Assert.True(Wait(() => Received((byte)AC215Commands.eFullAreaCommand, 1).Length == 2), "reset not sent to the panel");
			}
			finally
			{
				RemotingServer.Instance.Unregister(client);
				db.DB.DeleteAccessArea(park);
			}
		}

		[Fact]
		public void EachReaderTakesItsOwnManualModeBitFromThePanelsStatus()
		{
			PanelInfo panel = Doors(1)[0];
			// Status byte 16 holds a manual-mode bit a reader: reader 2's only.
			lock (sim.Network) sim.Network.Panels[1].Status[16] = 0x02;

			Assert.True(Wait(() => db.DB.GetReaderBySlot(2, panel.ID).wStatusManual == 1, 15000), "reader 2 not in manual mode");
			Assert.Equal(0, db.DB.GetReaderBySlot(1, panel.ID).wStatusManual);
		}

		[Fact]
		public void AUsersAutoOpenOutputGroupOpensAtItsReaderWithinItsTimeZone()
		{
			PanelInfo panel = Doors(1)[0];
			int user = User("Dan", panel, 5);
			// An output group of the panel holds its relay 2; today, all day, is its time zone.
			int group = db.DB.InsertOutputGroup(new GroupInfo { tDesc = "Gate", IdPanel = panel.ID });
			db.DB.InsertOutputPanel(new InOutPanelInfo { IdPanel = panel.ID, IdInOut = 2, IdInOutGroup = group });
			var today = new TimezoneInfo { tDesc = "Today" };
			today.arrDays.Add(new TimezoneDayInfo { eDay = (int)DateTime.Now.DayOfWeek, tStart = DateTime.Today, tEnd = DateTime.Today.AddDays(1).AddSeconds(-1) });
			int tz = db.DB.InsertTimezone(today);
			db.DB.UpdateAutoOpen(new AutoOpenInfo { IdEmployee = user, OutputGroupID = group, Readers = new[] { Reader1(panel).ID }, TimezoneID = tz, dtTimer = new DateTime(2000, 1, 1, 0, 1, 30) });

			lock (sim.Network) sim.Network.Panels[1].Events.Enqueue(Granted());

			// Relay 2 opened (operation 2) for 1 min 30 s.
			Assert.True(Wait(() => Received((byte)AC215Commands.eOutputManualCommand, 1).Length > 0), "output not opened");
			byte[] data = Received((byte)AC215Commands.eOutputManualCommand, 1)[0].Data;
			Assert.Equal(new byte[] { 2, 0, 1, 30 }, data.Skip(4).Take(4).ToArray());
			db.DB.DeleteTimezone(tz);
		}
	}
}
