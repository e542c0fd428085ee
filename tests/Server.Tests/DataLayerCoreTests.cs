/*
 * These tests drive ServerDatabase's start-up, version upgrade, logon heartbeat, event-buffer
 * flush, loss of the database, settings-file writes and server information against the fixture's
 * database file. Two of the tests switch the fixture to a settings file whose database folder
 * can't be reached. Both switch back to fixture.SettingsFile in finally, so that the later tests
 * in the collection reach the database again. Event handlers are detached in finally for the same
 * reason, because the database object is shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Resources;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The database's life cycle (start, version, heartbeat, buffered events, loss of the file),
	/// the settings file, and the server's time, rights and size, through ServerDatabase as the
	/// program calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerCoreTests
	{
		private readonly DatabaseFixture fixture;

		public DataLayerCoreTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		/// <summary>
		/// A settings file like the run's own, whose database folder lies below a plain file and so
		/// can't be made or reached.
		/// </summary>
		private string WriteUnreachableSettings()
		{
			// A Guid in the name gives each call its own file in the fixture's folder.
			string file = Path.Combine(fixture.Folder, "unreachable-" + Guid.NewGuid().ToString("N"));
			// The folder value is a path below fixture.SettingsFile, which is a file, so the
			// folder can never be created. CommonSchemaName keeps the fixture's catalog, so the
			// folder is the only thing that differs from the working settings.
			File.WriteAllLines(file, new[]
			{
				"[Misc]",
				CryptoHelper.LookupString(17096) + "=" + Path.Combine(fixture.SettingsFile, "data"),
				"CommonSchemaName=" + fixture.Catalog
			});
			return file;
		}

		[Fact]
		public void FirstStartCreatesTheCatalogFileAtTheCurrentVersion()
		{
			Assert.True(DB.Started);
			Assert.True(File.Exists(fixture.DatabaseFile));
			// The static read fetches the run row without the version check that GetRun goes
			// through.
			RunInfo run = ServerDatabase.GetRunWithoutDBChecking();
			Assert.Equal(RunInfo.iVersionDBCurrent, run.iVersionDB);
			Assert.Equal(RunInfo.iVersionServerCurrent, run.iVersionServer);
			Assert.Equal(RunInfo.iVersionDBCurrent, DB.GetDataBaseVersion());
		}

		[Fact]
		public void VersionCheckUpgradesAnOlderDatabase()
		{
			// The stored run is rolled back by one database version and one server version,
			// written straight through RunDB, so CheckDBVersion finds an older database.
			RunInfo run = DB.GetRun();
			run.iVersionDB = RunInfo.iVersionDBCurrent - 1;
			run.iVersionServer = RunInfo.iVersionServerCurrent - 1;
			RunDB.Instance.UpdateRun(run, string.Empty);
			var statuses = new List<eServerStatus>();
			EventHandler<ServerStatusChangedEventArgs> onStatus = (s, e) => statuses.Add(e.Status);
			DB.DBStatusChanged += onStatus;
			try
			{
				// The check is given the stored run and returns true once it has upgraded it.
				// During the call it raises exactly one status change, Running.
				Assert.True(DB.CheckDBVersion(ServerDatabase.GetRunWithoutDBChecking()));
			}
			finally
			{
				DB.DBStatusChanged -= onStatus;
			}

			RunInfo upgraded = ServerDatabase.GetRunWithoutDBChecking();
			Assert.Equal(RunInfo.iVersionDBCurrent, upgraded.iVersionDB);
			Assert.Equal(RunInfo.iVersionServerCurrent, upgraded.iVersionServer);
			Assert.Equal(new[] { eServerStatus.Running }, statuses.ToArray());
			Assert.True(DB.Started);
		}

		[Fact]
		public void LogonHeartbeatRowIsWrittenThenUpdated()
		{
			// As MainEngine's timer: a row when the server logs on, then its live time on each tick.
			var logon = new LogonServerInfo { LogonTime = DateTime.Now, LastInLiveTime = DateTime.Now };
			logon.ID = DB.InsertLogonServer(logon);
			Assert.True(logon.ID > 0);

			DateTime alive = logon.LogonTime.AddMinutes(1);
			logon.LastInLiveTime = alive;
			DB.UpdateLogonServer(logon);

			// QueryFile reads the file directly, and the column holds a tick count. The updated
			// live time is stored, while LogonTime keeps its first value.
			Assert.Equal(alive.Ticks, Convert.ToInt64(fixture.QueryFile("SELECT LastInLiveTime FROM LogonServer WHERE ID = @p0", logon.ID)));
			Assert.Equal(logon.LogonTime.Ticks, Convert.ToInt64(fixture.QueryFile("SELECT LogonTime FROM LogonServer WHERE ID = @p0", logon.ID)));
		}

		[Fact]
		public void SaveEventsStoresTheBufferedEvents()
		{
			DateTime when = new DateTime(2001, 2, 3, 4, 5, 6);
			// Two events one second apart are pushed into the EventBuffer singleton; SaveEvents
			// both writes them and empties the buffer.
			EventBuffer.Instance.Push(new EventPanelInfo { IdPanel = 7, iEventNum = 11, dtEventReal = when });
			EventBuffer.Instance.Push(new EventPanelInfo { IdPanel = 7, iEventNum = 12, dtEventReal = when.AddSeconds(1) });

			DB.SaveEvents();

			EventPanelInfo[] stored = DB.GetEventsAll(when.AddMinutes(-1), when.AddMinutes(1));
			Assert.Equal(new[] { 11, 12 }, stored.Select(e => e.iEventNum).OrderBy(n => n));
			Assert.Empty(EventBuffer.Instance.Pop());
		}

		[Fact]
		public void DatabaseDisconnectedIsRaisedWhenTheFileCannotBeReached()
		{
			int disconnected = 0;
			EventHandler<EventArgs> onDisconnected = (s, e) => disconnected++;
			DB.DatabaseDisconnected += onDisconnected;
			try
			{
				fixture.UseSettings(WriteUnreachableSettings());
				// With the folder unreachable, this read raises DatabaseDisconnected at least
				// once.
				DB.GetDataBaseVersion();
			}
			finally
			{
				fixture.UseSettings(fixture.SettingsFile);
				DB.DatabaseDisconnected -= onDisconnected;
			}

			Assert.True(disconnected > 0);
			// After the settings are switched back, the next read reaches the database again
			// without a new InitDB.
			Assert.Equal(RunInfo.iVersionDBCurrent, DB.GetDataBaseVersion());
		}

		[Fact]
		public void StartFailsAndSchedulesARestartWhenTheDatabaseCannotBeReached()
		{
			var statuses = new List<ServerStatusChangedEventArgs>();
			EventHandler<ServerStatusChangedEventArgs> onStatus = (s, e) => statuses.Add(e);
			try
			{
				// As the engine does when it stops, then starts again on other settings.
				DB.ClearAllEventHandlers();
				fixture.UseSettings(WriteUnreachableSettings());
				DB.DBStatusChanged += onStatus;
				DB.InitDB();
				DB.DBStatusChanged -= onStatus;

				Assert.False(DB.Started);
				// A failed start leaves Started false and sets AutoRestartTime in the future. Its
				// last status is ServerError with Critical_ServerInterfaceIsNotRunning.
				Assert.True(DB.AutoRestartTime > DateTime.Now);
				ServerStatusChangedEventArgs last = statuses.Last();
				Assert.Equal(eServerStatus.ServerError, last.Status);
				Assert.Equal(eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning, last.MessageType);
			}
			finally
			{
				DB.DBStatusChanged -= onStatus;
				DB.ClearAllEventHandlers();
				fixture.UseSettings(fixture.SettingsFile);
				// The handlers were cleared, so RegisterDBEvents must run after the restart to
				// wire the database's own events again.
				DB.InitDB();
				DB.RegisterDBEvents();
			}

			Assert.True(DB.Started);
			// A successful start resets AutoRestartTime to zero ticks.
			Assert.Equal(0, DB.AutoRestartTime.Ticks);
		}

		[Fact]
		public void SetIniSettingsWritesTheSettingsFileAndRaisesIniSettingsChanged()
		{
			int changed = 0;
			EventHandler onChanged = (s, e) => changed++;
			DB.IniSettingsChanged += onChanged;
			try
			{
				// Only a call made with true raises IniSettingsChanged, yet both values are
				// written to the file.
				Assert.True(DB.SetIniSettings(new Dictionary<string, string> { { "TestOption", "42" } }, true));
				Assert.True(DB.SetIniSettings(new Dictionary<string, string> { { "TestOption", "43" } }, false));
			}
			finally
			{
				DB.IniSettingsChanged -= onChanged;
			}

			// Only a change of the options is announced; both are saved.
			Assert.Equal(1, changed);
			Assert.Contains("TestOption=43", File.ReadAllLines(fixture.SettingsFile));
			Assert.Equal("43", DB.GetIniSettings()["TestOption"]);
			// CommonSchemaName is still present after the writes, so SetIniSettings merges the
			// given keys into the file instead of replacing it.
			Assert.Equal(fixture.Catalog, DB.GetIniSettings()["CommonSchemaName"]);
		}

		[Fact]
		public void ServerTimeRightsAndSizeDescribeTheRunningDatabase()
		{
			Assert.InRange(DB.GetServerTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

			SqlRightsInfo rights = DB.GetSqlRights();
			// All four rights are expected on the fixture's database.
			Assert.True(rights.CanConnect && rights.CanWork && rights.CanDoUpgrade && rights.CanDoRestore);

			string size = DB.GetDBSize();
			Assert.EndsWith(" MB", size);
			// The size text is a number read with the invariant culture followed by " MB". For
			// example, a file of 3,145,728 bytes must read as 3, within two decimals.
			double megabytes = double.Parse(size.Substring(0, size.Length - 3), CultureInfo.InvariantCulture);
			Assert.Equal(new FileInfo(fixture.DatabaseFile).Length / (1024.0 * 1024.0), megabytes, 2);
		}
	}
}
