using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ReportingDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The reader formats of a new database, the schedule of database actions, the
	/// duplicate events and the scheduled reports, through the facade and the engine
	/// (MainEngine.StartEngine, its timer and the job it runs as ServerRoot.Main does).
	/// </summary>
	[Collection("Database")]
	public sealed class DatabaseFaultsTests : NetworkTestsBase, IDisposable
	{
		public DatabaseFaultsTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
			Unschedule();
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
			Unschedule();
		}

		/// <summary>
		/// The actions scheduled by other tests leave the schedule (no period).
		/// </summary>
		private void Unschedule()
		{
			foreach (BackupInfo b in db.DB.GetBackups().Where(b => b.iPeriodDays > 0))
			{
				b.iPeriodDays = 0;
				db.DB.UpdateBackup(b);
			}
		}

		private static void Tick()
		{
			typeof(MainEngine).GetMethod("MaintenanceTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainEngine.Instance, new object[] { null });
		}

		/// <summary>
		/// The timer ticks (once a second here) until it queues the action due first and the
		/// engine stops for it; then, as ServerRoot.Main does, the job is run and the engine
		/// started again.
		/// </summary>
		private static void RunDueAction()
		{
			bool stopped = false;
			for (int i = 0; i < 10 && !stopped; i++)
			{
				Tick();
				stopped = MainEngine.Instance.Engine.Join(1000);
			}
			Assert.True(stopped, "the engine did not stop for a scheduled action");
			MainEngine.Instance.DoDbWork();
			MainEngine.Instance.StartEngine();
		}

		[Fact]
		public void OnANewDatabaseACardOfAUserWithASlotIsSentToThePanel()
		{
			using (var sim = new Ac215PanelSimulator())
			{
				sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				// A proximity card, whose code its type's reader format packs, of a user kept in
				// slot 5 of the panel, the card in slot 3.
				int user = db.DB.InsertEmployee(new EmployeeInfo { tFirstName = "Slot", tLastName = "Holder" });
				var card = new CardInfo { iCardCode = 0x1234567890, eCardType = (int)eCardType.Prox, IdEmpNum = user };
				card.ID = db.DB.InsertCard(card);
				db.DB.InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = 5, IdEntity = user });
				db.DB.InsertSlotCard(new SlotInfo { IdPanel = panel.ID, IdSlot = 3, IdEntity = card.ID });
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);

					db.DB.UpdateCard(card);

					Assert.True(Wait(() => Pending(panel.ID) == 0 && sim.Network.Received((byte)AC215Commands.UpdateIdCodes1).Length > 0), "card not sent");
					Assert.Equal(new byte[] { 0, 3, 0, 5, 0, 0, 0, 0x12, 0x34, 0x56, 0x78, 0x90 }, sim.Network.Received((byte)AC215Commands.UpdateIdCodes1).Last().Data);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					db.Start();
					db.DB.DeleteCard(card.ID);
					db.DB.DeleteEmployee(user);
				}
			}
		}

		[Fact]
		public void AScheduledBackupIsRunByTheTimerAndNextDueAPeriodLaterThenTheActionBehindItRuns()
		{
			string folder = Path.Combine(db.Folder, "scheduled-" + Guid.NewGuid().ToString("N"));
			DateTime now = DateTime.Now;
			// Of panel 83: an event older than the clear's period of 30 days and a recent one.
			db.DB.MassInsertEvent(new[] { new EventPanelInfo { IdPanel = 83, dtEventReal = now.AddDays(-40) }, new EventPanelInfo { IdPanel = 83, dtEventReal = now.AddDays(-1) } });
			MainEngine.Instance.StartEngine();
			try
			{
				// Scheduled while the engine runs: a weekly backup due first, the clear of old
				// events due behind it.
				db.DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 7, dtDataBaseAction = now.AddMinutes(-2), tBackUpFolder = folder, tFilePrefix = "Scheduled" });
				db.DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.ClearOldEvents, iPeriodDays = 30, dtDataBaseAction = now.AddMinutes(-1) });

				DateTime ran = DateTime.Now;
				RunDueAction();

				Assert.Single(Directory.GetFiles(folder, "Scheduled_*.db"));
				BackupInfo[] next = db.DB.GetNextDataBaseActions();
				Assert.Equal(new[] { eDataBaseAction.ClearOldEvents, eDataBaseAction.Backup }, next.Select(b => b.eDataBaseAction).ToArray());
				Assert.InRange(next[1].dtDataBaseAction, ran.AddDays(7), DateTime.Now.AddDays(7));

				// After the restart the clear runs, not the backup again.
				RunDueAction();

				Assert.Single(Directory.GetFiles(folder, "Scheduled_*.db"));
				Assert.Equal(new[] { now.AddDays(-1) }, db.DB.GetEventsAll(now.AddDays(-50), now).Where(e => e.IdPanel == 83).Select(e => e.dtEventReal));
				Assert.True(db.DB.GetBackup(eDataBaseAction.ClearOldEvents).dtDataBaseAction > now.AddDays(29));
			}
			finally
			{
				MainEngine.Instance.StopEngine();
			}
		}

		[Fact]
		public void EventsOfTwoInputsInOneSecondStayAndAnEventStoredTwiceIsKeptOnce()
		{
			var at = new DateTime(2033, 3, 3, 3, 3, 3);
			// Inputs 1 and 2 of panel 84 open (type 51, the source the input) in the same second,
			// the first read twice.
			Func<byte, int, EventPanelInfo> input = (source, number) => new EventPanelInfo { IdPanel = 84, iEventType = 51, iEventSource = source, iEventNum = number, dtEventReal = at };
			db.DB.MassInsertEvent(new[] { input(1, 11), input(2, 12), input(1, 11) });

			db.DB.ClearDuplicateEvents();

			EventPanelInfo[] left = db.DB.GetEventsAll(at, at).Where(e => e.IdPanel == 84).ToArray();
			Assert.Equal(new byte[] { 1, 2 }, left.Select(e => e.iEventSource).OrderBy(s => s).ToArray());
		}

		[Fact]
		public void ADueReportReachesTheClientsWithItsFile()
		{
			var client = new Client();
			RemotingServer.Instance.Register(client);
			MainEngine.Instance.StartEngine();
			try
			{
				string folder = Path.Combine(db.Folder, "reports-" + Guid.NewGuid().ToString("N"));
				db.DB.Reporting.AddScheduledReport(new ScheduledReport { Name = "Daily", Folder = folder, NextDue = DateTime.Now, PeriodDays = 1, Lines = () => new[] { "Front door: 12 entries" } });

				Tick();

				ScheduledReportEventArgs report = client.Take<ScheduledReportEventArgs>(EventType.ScheduledReportUpdated);
				Assert.NotNull(report);
				Assert.Equal(folder, Path.GetDirectoryName(report.FilePath));
				Assert.Equal(new[] { "Front door: 12 entries" }, File.ReadAllLines(report.FilePath));
			}
			finally
			{
				MainEngine.Instance.StopEngine();
				RemotingServer.Instance.Unregister(client);
			}
		}
	}
}
