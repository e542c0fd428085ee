/*
 * Runs each maintenance message's Run against the shared database of the fixture and checks the
 * outcome two ways: through the ServerDatabase facade, and by opening the SQLite files directly
 * with Count. A test that changes the data for good first takes a VACUUM INTO snapshot, then calls
 * Restore in its finally. Restore points the settings back at the run's catalog, clears the
 * connection pools, copies the file back, resets the schemas and clears the restart flag.
 * ServerDatabase.RestartDb is static and shared by all tests, so every test that expects it set
 * also clears it itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using ConfigCache;
using Mono.Data.Sqlite;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Database maintenance: each job runs as the engine runs it, by the Run of its message
	/// (Messages/*DbMessage.cs), on the shared database of the "Database" collection. A test that
	/// empties or replaces the database puts the file back as it was at its end.
	/// </summary>
	[Collection("Database")]
	public class DatabaseMaintenanceTests
	{
		private readonly DatabaseFixture fixture;

		public DatabaseMaintenanceTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
			// The flag is static. A restart request left over from an earlier test would otherwise
			// fail this test's Assert.False checks.
			ServerDatabase.RestartDb = false;
		}

		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		private string NewFolder(string name)
		{
			// A unique name under the run's temporary folder, so names never collide and the
			// fixture's Dispose deletes everything made here. Callers either append an extension
			// or use the result as a folder.
			return Path.Combine(fixture.Folder, name + "-" + Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// A copy of the database file as it is now.
		/// </summary>
		private string Snapshot()
		{
			// VACUUM INTO refuses a target file that already exists, so the fresh unique name
			// matters.
			string file = NewFolder("snapshot") + ".db";
			// QueryFile binds its values as @p0, @p1 and so on. VACUUM INTO then writes a
			// consistent copy through a connection of its own.
			fixture.QueryFile("VACUUM INTO @p0", file);
			return file;
		}

		/// <summary>
		/// Puts a copy back as the database file and the settings back on the run's catalog.
		/// </summary>
		private void Restore(string snapshot)
		{
			// The catalog name goes back first, because a CopyDBMessage may have switched
			// CommonSchemaName. The pools are cleared next, so no pooled connection still holds
			// the file when File.Copy overwrites it.
			SettingsStore.SetValue("CommonSchemaName", fixture.Catalog);
			SettingsStore.SaveFile();
			fixture.UseSettings(fixture.SettingsFile);
			SqliteConnection.ClearAllPools();
			File.Copy(snapshot, fixture.DatabaseFile, true);
			BaseDB.ResetSchemas();
			ServerDatabase.RestartDb = false;
		}

		private static long Count(string file, string sql, params object[] values)
		{
			// FailIfMissing makes opening a file that doesn't exist throw instead of creating an
			// empty database. A missing export therefore fails the test rather than counting 0.
			using (var con = new SqliteConnection("Data Source=" + file + ";Version=3;FailIfMissing=True"))
			{
				con.Open();
				using (var cmd = new SqliteCommand(sql, con))
				{
					for (int i = 0; i < values.Length; i++)
						cmd.Parameters.AddWithValue("@p" + i, values[i]);
					// ExecuteScalar returns COUNT(*) boxed, so it is converted to long for the
					// comparisons.
					return Convert.ToInt64(cmd.ExecuteScalar());
				}
			}
		}

		/// <summary>
		/// A database of an earlier product as the stand-in reader reads it: two users, one with a
		/// photo in the photo folder, and a card of one of them.
		/// </summary>
		private string WriteEarlierDatabase(string folder, bool withUsers)
		{
			Directory.CreateDirectory(folder);
			var data = new DataSet("Earlier");
			if (withUsers)
			{
				// withUsers false leaves only the Cards table. The import of such a file is
				// expected to fail and leave the database as it was.
				DataTable users = data.Tables.Add("Users");
				users.Columns.Add("Number", typeof(int));
				users.Columns.Add("FirstName", typeof(string));
				users.Columns.Add("LastName", typeof(string));
				users.Columns.Add("PIN", typeof(string));
				users.Rows.Add(7001, "Ada", "Earlier", "1234");
				users.Rows.Add(7002, "Bob", "Earlier", "");
			}
			DataTable cards = data.Tables.Add("Cards");
			cards.Columns.Add("Code", typeof(long));
			cards.Columns.Add("SiteCode", typeof(int));
			cards.Columns.Add("UserNumber", typeof(int));
			cards.Rows.Add(445566L, 12, 7001);
			string file = Path.Combine(folder, "earlier.xml");
			// WriteSchema stores the column types with the data, so the reader gets int and long
			// back rather than strings.
			data.WriteXml(file, XmlWriteMode.WriteSchema);
			// A photo is written only for user 7001. The import test expects these exact bytes
			// back for 7001 and no picture for 7002.
			File.WriteAllBytes(Path.Combine(folder, "7001.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
			return file;
		}

		[Fact]
		public void BackupToAFolderAndImportOfThatBackupBringTheDataBack()
		{
			// kept exists before the backup and later only after it. So importing the backup must
			// bring kept back and drop later.
			int kept = DB.InsertDepartment(new DepartmentInfo { tDesc = "Backed up" });
			string folder = NewFolder("backups");

			// The message waits 30 seconds before it begins, as the engine runs it.
			new BackupDbMessage(folder, false, "Nightly").Run();
			Assert.False(ServerDatabase.RestartDb);
			// The backup file's name starts with the given prefix; Single also asserts exactly one
			// was written.
			string backup = Directory.GetFiles(folder, "Nightly_*.db").Single();

			int later = DB.InsertDepartment(new DepartmentInfo { tDesc = "After the backup" });
			DB.DeleteDepartment(kept);

			new ImportDbMessage(backup, false, true, false).Run();

			Assert.Equal("Backed up", DB.GetDepartmentById(kept).tDesc);
			Assert.Null(DB.GetDepartmentById(later));
			// An import asks for a restart, so that the server reconnects to the imported data.
			Assert.True(ServerDatabase.RestartDb);
			ServerDatabase.RestartDb = false;
		}

		[Fact]
		public void BackupIntoAFolderThatCannotBeWrittenSetsTheRestartFlag()
		{
			// A folder below a plain file can't be made.
			string folder = Path.Combine(fixture.SettingsFile, "backups");

			new BackupDbMessage(folder, true, "Nightly").Run();

			Assert.True(ServerDatabase.RestartDb);
			// The failed job leaves no folder behind.
			Assert.False(Directory.Exists(folder));
			ServerDatabase.RestartDb = false;
		}

		[Fact]
		public void ACopyThatCannotBeWrittenLeavesTheSettingsOnTheCurrentDatabase()
		{
			string snapshot = Snapshot();
			// A folder stands where the copy's file would be written.
			string copy = "Copy" + Guid.NewGuid().ToString("N");
			string blocked = Path.Combine(fixture.DataFolder, copy + ".db");
			Directory.CreateDirectory(blocked);
			try
			{
				new CopyDBMessage(copy).Run();

				Assert.True(ServerDatabase.RestartDb);
				// The settings file still names the run's catalog, not the copy that failed.
				Assert.Contains("CommonSchemaName=" + fixture.Catalog, File.ReadAllLines(fixture.SettingsFile));
			}
			finally
			{
				Directory.Delete(blocked);
				Restore(snapshot);
			}
		}

		[Fact]
		public void ASettingAboveTheSectionLineIsReadWithTheOthers()
		{
			string file = NewFolder("settings") + ".ini";
			// The first line comes before any section header, yet it must be read as well.
			File.WriteAllLines(file, new[] { "isIntegratedSecurity=false", "[Misc]", "CommonSchemaName=" + fixture.Catalog });
			try
			{
				SettingsStore.LoadFile(file);

				Assert.Equal("false", SettingsStore.GetValueOrDefault("isIntegratedSecurity", ""));
				Assert.Equal(fixture.Catalog, SettingsStore.GetValueOrDefault("CommonSchemaName", ""));
			}
			finally
			{
				// Reloads the run's own settings, so later tests find them as the fixture set
				// them.
				fixture.UseSettings(fixture.SettingsFile);
			}
		}

		[Fact]
		public void ExportToASecondCatalogKeepsTheChosenEvents()
		{
			var day = new DateTime(2004, 4, 4, 10, 0, 0);
			// The first event has a reader and an employee, so the Access query counts it. The
			// second sets neither, so only the Other query counts it.
			DB.MassInsertEvent(new[]
			{
				new EventPanelInfo { IdPanel = 41, IdReader = 1, IdEmpNum = 5, dtEventReal = day },
				new EventPanelInfo { IdPanel = 41, dtEventReal = day.AddMinutes(1) }
			});
			string recorded = "ExportRecorded" + Guid.NewGuid().ToString("N");
			string access = "ExportAccess" + Guid.NewGuid().ToString("N");

			new ExportDBMessage(recorded, false, false, true).Run();
			new ExportDBMessage(access, true, false, false).Run();

			Assert.False(ServerDatabase.RestartDb);
			string recordedFile = Path.Combine(fixture.DataFolder, recorded + ".db");
			string accessFile = Path.Combine(fixture.DataFolder, access + ".db");
			const string Access = "SELECT COUNT(*) FROM Events WHERE IdReader > 0 OR IdEmpNum > 0";
			const string Other = "SELECT COUNT(*) FROM Events WHERE NOT (IdReader > 0 OR IdEmpNum > 0)";
			Assert.Equal(0, Count(recordedFile, Access));
			// The counts are compared against the whole database, because earlier tests in the
			// collection may have left events of their own there.
			Assert.Equal(Count(fixture.DatabaseFile, Other), Count(recordedFile, Other));
			Assert.Equal(Count(fixture.DatabaseFile, Access), Count(accessFile, Access));
			Assert.Equal(0, Count(accessFile, Other));
			// The rest of the database goes along; the database itself keeps all its events.
			Assert.Equal(Count(fixture.DatabaseFile, "SELECT COUNT(*) FROM Run"), Count(accessFile, "SELECT COUNT(*) FROM Run"));
			Assert.Equal(2, DB.GetEventsAll(day, day.AddHours(1)).Length);
		}

		[Fact]
		public void ClearEventsUpToADayKeepsTheRemovedOnesAndClearEmptiesTheDatabase()
		{
			string snapshot = Snapshot();
			try
			{
				var until = new DateTime(2005, 6, 1);
				// Around the cut-off, the event and message dated before it must move to the
				// archive, and those dated after must stay.
				DB.MassInsertEvent(new[]
				{
					new EventPanelInfo { IdPanel = 51, IdReader = 2, dtEventReal = until.AddDays(-10) },
					new EventPanelInfo { IdPanel = 51, IdReader = 2, dtEventReal = until.AddDays(10) }
				});
				DB.InsertMessage(new MessageInfo { IdPanel = 51, tEvent = "old", dtDate = until.AddDays(-1) });
				DB.InsertMessage(new MessageInfo { IdPanel = 51, tEvent = "new", dtDate = until.AddDays(1) });
				string archive = NewFolder("removed");

				new ClearEventsDbMessage(until, archive, false).Run();

				Assert.False(ServerDatabase.RestartDb);
				EventPanelInfo left = DB.GetEventsAll(until.AddYears(-1), until.AddYears(1)).Single();
				Assert.Equal(until.AddDays(10), left.dtEventReal);
				Assert.Equal("new", DB.GetSystemEventsByDate(until.AddYears(-1), until.AddYears(1)).Single().tEvent);
				string removed = Directory.GetFiles(archive, "Events_*.db").Single();
				// Times are stored as ticks, so the archive is queried with DateTime.Ticks.
				Assert.Equal(1, Count(removed, "SELECT COUNT(*) FROM Events WHERE dtEventReal = @p0", until.AddDays(-10).Ticks));
				Assert.Equal(0, Count(removed, "SELECT COUNT(*) FROM Events WHERE dtEventReal >= @p0", until.Ticks));
				Assert.Equal(1, Count(removed, "SELECT COUNT(*) FROM Messages WHERE dtDate = @p0", until.AddDays(-1).Ticks));

				DB.InsertDepartment(new DepartmentInfo { tDesc = "Cleared" });
				// ClearDbMessage empties the data but keeps the Run row and the database version.
				new ClearDbMessage().Run();

				Assert.False(ServerDatabase.RestartDb);
				Assert.Empty(DB.GetEventsAll(DateTime.MinValue, DateTime.MaxValue));
				Assert.Empty(DB.GetDepartment(false));
				Assert.Empty(DB.GetEmployees());
				// The run settings stay, with this server's version recorded.
				Assert.Equal(RunInfo.iVersionServerCurrent, ServerDatabase.GetRunWithoutDBChecking().iVersionServer);
				Assert.Equal(RunInfo.iVersionDBCurrent, DB.GetDataBaseVersion());
			}
			finally
			{
				Restore(snapshot);
			}
		}

		[Fact]
		public void ShrinkCopyToAnotherCatalogAndRestartOfTheConnection()
		{
			string snapshot = Snapshot();
			int restarts = 0;
			EventHandler onRestart = (s, e) => restarts++;
			try
			{
				var day = new DateTime(2006, 1, 1);
				// About 2000 rows with 200-character descriptions, roughly 400,000 characters, are
				// inserted and then deleted. This leaves free pages, so the shrink must make the
				// file smaller.
				DB.MassInsertEvent(Enumerable.Range(0, 2000)
					.Select(i => new EventPanelInfo { IdPanel = 61, dtEventReal = day, tDesc = new string('x', 200) }).ToArray());
				DB.DeleteEvent(true, day.AddDays(1));
				long before = new FileInfo(fixture.DatabaseFile).Length;

				new ShrinkDBMessage().Run();

				Assert.False(ServerDatabase.RestartDb);
				Assert.True(new FileInfo(fixture.DatabaseFile).Length < before);

				int department = DB.InsertDepartment(new DepartmentInfo { tDesc = "Copied" });
				string copy = "Copy" + Guid.NewGuid().ToString("N");
				new CopyDBMessage(copy).Run();

				Assert.False(ServerDatabase.RestartDb);
				// The settings name the copy, and the server works on it.
				Assert.Contains("CommonSchemaName=" + copy, File.ReadAllLines(fixture.SettingsFile));
				string copyFile = Path.Combine(fixture.DataFolder, copy + ".db");
				// The connection string now names the copy's file, so the facade works on the
				// copy.
				Assert.Equal(copyFile, BaseDB.GetDatabaseFile(BaseDB.MyConnectionString));
				Assert.Equal("Copied", DB.GetDepartmentById(department).tDesc);
				Assert.Equal(RunInfo.iVersionDBCurrent, DB.GetDataBaseVersion());

				// A restart asked of the server reaches the engine, whose job sets the flag on
				// which the engine renews the connection when it starts again.
				DB.Restart += onRestart;
				DB.RestartServer();
				// Counts the Restart event raised by RestartServer, which must happen exactly
				// once.
				Assert.Equal(1, restarts);
				new RestartServerMessage().Run();
				Assert.True(ServerDatabase.RestartDb);
			}
			finally
			{
				DB.Restart -= onRestart;
				Restore(snapshot);
			}
		}

		[Fact]
		public void ImportOfAnEarlierDatabaseReadsItsUsersCardsAndPhotosThroughTheReader()
		{
			string snapshot = Snapshot();
			try
			{
				string folder = NewFolder("earlier");
				string file = WriteEarlierDatabase(folder, true);

				new ImportEarlierDbMessage(file, folder).Run();

				Assert.False(ServerDatabase.RestartDb);
				// The employees take their IDs from the earlier user numbers.
				Assert.Equal(new[] { 7001, 7002 }, DB.GetEmployees().Select(e => e.ID).OrderBy(id => id).ToArray());
				EmployeeInfo ada = DB.GetEmployeeInfoByNumber(7001);
				Assert.Equal("Ada", ada.tFirstName);
				Assert.Equal("1234", ada.tCodePIN);
				Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "7001.jpg")), DB.GetEmployeePictureByID(7001));
				Assert.Null(DB.GetEmployeePictureByID(7002));
				CardInfo card = DB.GetCards().Single();
				// The card code is unsigned, hence the UL literal.
				Assert.Equal(445566UL, card.iCardCode);
				Assert.Equal(12, card.iSiteCode);
				Assert.Equal(7001, card.IdEmpNum);
			}
			finally
			{
				Restore(snapshot);
			}
		}

		/// <summary>
		/// A client of the server's events, in this process.
		/// </summary>
		private sealed class Client : ICommClient
		{
			/// <summary>
			/// A blocking queue, so the test can wait up to 5 seconds for each message the server
			/// sends.
			/// </summary>
			public readonly BlockingCollection<RemotingMessage> Messages = new BlockingCollection<RemotingMessage>();

			public void OnEvent(RemotingMessage message)
			{
				Messages.Add(message);
			}
		}

		[Fact]
		public void ImportOfAnAS525DatabaseSendsItsProgressToTheClients()
		{
			string snapshot = Snapshot();
			var client = new Client();
			RemotingServer.Instance.Register(client);
			try
			{
				string folder = NewFolder("as525");
				string file = WriteEarlierDatabase(folder, true);

				new ImportOldDbMessage(file, folder, RemotingServer.Instance).Run();

				Assert.False(ServerDatabase.RestartDb);
				Assert.Equal(2, DB.GetEmployees().Length);
				var percents = new List<int>();
				// LastOrDefault of an empty list is 0, so the loop starts. Messages of other types
				// are skipped. A status that doesn't arrive within 5000 ms fails the TryTake
				// assert.
				while (percents.LastOrDefault() < 100)
				{
					Assert.True(client.Messages.TryTake(out RemotingMessage message, 5000));
					if (message.EventType == EventType.ImportOldDBStatus)
						percents.Add(((ImportOldDBArgs)message.Args).Percent);
				}
				// Exactly three progress steps must arrive, in order, ending at 100.
				Assert.Equal(new[] { 0, 50, 100 }, percents);
			}
			finally
			{
				RemotingServer.Instance.Unregister(client);
				Restore(snapshot);
			}
		}

		[Fact]
		public void AnEarlierDatabaseWithoutUsersLeavesTheDatabaseAsItWasAndSetsTheRestartFlag()
		{
			int department = DB.InsertDepartment(new DepartmentInfo { tDesc = "Stays" });
			string file = WriteEarlierDatabase(NewFolder("nousers"), false);

			// No photo folder is given. The file has no Users table, so the job fails and sets the
			// flag, and the department inserted before it must still be there.
			new ImportEarlierDbMessage(file, null).Run();

			Assert.True(ServerDatabase.RestartDb);
			Assert.Equal("Stays", DB.GetDepartmentById(department).tDesc);
			ServerDatabase.RestartDb = false;
		}

		[Fact]
		public void TheScheduleKeepsOneRowPerActionAndGivesTheScheduledOnesSoonestFirst()
		{
			DateTime now = DateTime.Now;
			// UpdateBackup keeps one row per action, so the Nightly row replaces the Weekly one.
			// That is why the single Backup carries Nightly's prefix and folder.
			DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 7, dtDataBaseAction = now.AddDays(1), tBackUpFolder = "/backups", tFilePrefix = "Weekly" });
			DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 1, dtDataBaseAction = now.AddDays(2), tBackUpFolder = "/backups", tFilePrefix = "Nightly" });
			DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.ClearOldEvents, iPeriodDays = 30, dtDataBaseAction = now });
			DB.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.DbExport, iPeriodDays = 0, dtDataBaseAction = now, tExportDBName = "Archive", bExportAccDenied = true });

			BackupInfo[] next = DB.GetNextDataBaseActions();

			// ClearOldEvents is due now and Backup in two days, giving that order. The DbExport
			// row has iPeriodDays 0 and is not among the scheduled ones, though GetBackup still
			// returns it.
			Assert.Equal(new[] { eDataBaseAction.ClearOldEvents, eDataBaseAction.Backup }, next.Select(b => b.eDataBaseAction).ToArray());
			Assert.Equal("Nightly", next[1].tFilePrefix);
			Assert.Equal("/backups", next[1].tBackUpFolder);
			Assert.True(DB.GetBackup(eDataBaseAction.DbExport).bExportAccDenied);
			Assert.Single(DB.GetBackups(), b => b.eDataBaseAction == eDataBaseAction.Backup);
		}
	}
}
