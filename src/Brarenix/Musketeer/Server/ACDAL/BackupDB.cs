using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Licensing;
using EarlierDatabases;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The database as a whole: whether its folder and file can be reached, the login's rights
	/// (on SQLite, whether the file can be opened and written), the schema version held in the
	/// run settings, the maintenance schedule, and backup, restore, clear and shrink of the file.
	/// </summary>
	public class BackupDB : BaseDB<BackupDB>
	{
		/// <summary>
		/// The tables a clear keeps: the run settings with the schema version, and the server's
		/// logon rows.
		/// </summary>
		private static readonly string[] KeptByClear = { "Run", "LogonServer", "Backups" };

		/// <summary>
		/// The tables an import of the configuration only leaves as they are.
		/// </summary>
		private static readonly string[] NotConfiguration = { "Events", "Messages", "LogonServer" };

		/// <summary>
		/// Access events: those at a reader or of a user (as EventDB tells them).
		/// </summary>
		private const string AccessEvents = "(IdReader > 0 OR IdEmpNum > 0)";

		protected override string[] Schema
		{
			get { return new[] { EntityTable("Backups", "iAction INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// Raised with a message the operator must see (e.g. that the database must be upgraded).
		/// </summary>
		public event EventHandler<WatchdogMessageEventArgs> WatchdogMessage;

		/// <summary>
		/// Raised after a scheduled action was written.
		/// </summary>
		public event EventHandler<EntityEventArgs> BackupUpdated;

		private static string DatabaseFile
		{
			get { return GetDatabaseFile(MyConnectionString); }
		}

		private static string DatabaseFolder
		{
			get { return Path.GetDirectoryName(DatabaseFile); }
		}

		#region Server and rights

		/// <summary>
		/// Whether the database "server" can be used: the SQLite library answers and the folder of
		/// the database can be reached (it is created when missing).
		/// </summary>
		public bool IsServerStarted()
		{
			try
			{
				Directory.CreateDirectory(DatabaseFolder);
				using (var con = new SqliteConnection("Data Source=:memory:"))
					con.Open();
				return true;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				return false;
			}
		}

		/// <summary>
		/// The rights of the server on the database of MyConnectionString.
		/// </summary>
		public SqlRightsInfo GetSqlRights()
		{
			return GetRights(DatabaseFile);
		}

		/// <summary>
		/// The rights of the server on the database of a connection string; the master string
		/// names the same folder and is not needed on SQLite.
		/// </summary>
		public SqlRightsInfo GetSqlRightsWithMaster(string constr, string masterconstr)
		{
			return GetRights(GetDatabaseFile(constr));
		}

		/// <summary>
		/// All rights when the file can be opened for writing, or, before it exists, when its
		/// folder can be written; none otherwise. The file is not created here.
		/// </summary>
		private static SqlRightsInfo GetRights(string file)
		{
			bool can;
			try
			{
				if (File.Exists(file))
				{
					using (var con = new SqliteConnection("Data Source=" + file + ";Version=3;FailIfMissing=True"))
					{
						con.Open();
						using (var cmd = new SqliteCommand("BEGIN IMMEDIATE; ROLLBACK;", con))
							cmd.ExecuteNonQuery();
					}
				}
				else
				{
					string probe = Path.Combine(Path.GetDirectoryName(file), Guid.NewGuid().ToString("N") + ".tmp");
					File.WriteAllBytes(probe, new byte[0]);
					File.Delete(probe);
				}
				can = true;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				can = false;
			}
			return new SqlRightsInfo { CanConnect = can, CanViewServerState = can, CanDoRestore = can, CanDoUpgrade = can, CanWork = can, CanDoBackup = can, IsSysAdmin = can };
		}

		/// <summary>
		/// Whether the database file of a catalog exists in the folder of MyConnectionString.
		/// </summary>
		public bool IsDbExists(string catalog)
		{
			return File.Exists(Path.Combine(DatabaseFolder, catalog + ".db"));
		}

		/// <summary>
		/// Whether the database engine is one the layer works with: SQLite 3.
		/// </summary>
		public bool CheckDBVersion()
		{
			return GetSQLServerDBVersion().StartsWith("3.", StringComparison.Ordinal);
		}

		/// <summary>
		/// The version of the database engine.
		/// </summary>
		public string GetSQLServerDBVersion()
		{
			using (var con = new SqliteConnection("Data Source=:memory:"))
			{
				con.Open();
				using (var cmd = new SqliteCommand("SELECT sqlite_version()", con))
					return Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
			}
		}

		public bool GetConnectionCreated()
		{
			return File.Exists(DatabaseFile) && GetSqlRights().CanConnect;
		}

		public string GetServerPCName()
		{
			return Environment.MachineName;
		}

		/// <summary>
		/// The folder that holds the database files.
		/// </summary>
		public string GetServerDirectory()
		{
			return DatabaseFolder;
		}

		/// <summary>
		/// The size of the database file, in megabytes, as text (e.g. "1.25 MB").
		/// </summary>
		public string GetDBSize()
		{
			long bytes = File.Exists(DatabaseFile) ? new FileInfo(DatabaseFile).Length : 0;
			return (bytes / (1024.0 * 1024.0)).ToString("0.00", CultureInfo.InvariantCulture) + " MB";
		}

		/// <summary>
		/// Forgets the open state of the database, so that the next use opens the file anew and
		/// makes its tables again.
		/// </summary>
		public void RestartServer()
		{
			SqliteConnection.ClearAllPools();
			ResetSchemas();
		}

		#endregion

		#region Version

		/// <summary>
		/// The schema version of the database, 0 when it has no run settings yet.
		/// </summary>
		public int GetDataBaseVersion()
		{
			RunInfo run = RunDB.Instance.GetRun();
			return run == null ? 0 : run.iVersionDB;
		}

		/// <summary>
		/// Brings the schema to the current version. The tables are made by the classes on first
		/// use, so the upgrade records the current schema version in the run settings. False when
		/// the database has no run settings to upgrade.
		/// </summary>
		public bool UpgradeDB()
		{
			RunInfo run = RunDB.Instance.GetRun();
			if (run == null)
				return false;
			run.iVersionDB = RunInfo.iVersionDBCurrent;
			RunDB.Instance.UpdateRun(run, string.Empty);
			return true;
		}

		/// <summary>
		/// Records that this server version now works on the database: in the run settings given,
		/// or, when null, in the database's own.
		/// </summary>
		public void MinorUpgradeDB(RunInfo info)
		{
			if (info == null)
				info = RunDB.Instance.GetRun() ?? new RunInfo();
			info.iVersionServer = RunInfo.iVersionServerCurrent;
			RunDB.Instance.UpdateRun(info, string.Empty);
		}

		/// <summary>
		/// Makes the database of a catalog as a new installation has it: the file with the run
		/// settings of the current versions. The master connection string names the same folder.
		/// A database that already has run settings keeps them.
		/// </summary>
		public bool DoRestoreNow(string masterconstr, string catalog)
		{
			string previous = MyConnectionString;
			try
			{
				MyConnectionString = "Data Source=" + DatabaseFolder + ";Initial Catalog=" + catalog;
				if (RunDB.Instance.GetRun() == null)
					RunDB.Instance.UpdateRun(new RunInfo(), string.Empty);
				return true;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				return false;
			}
			finally
			{
				MyConnectionString = previous;
			}
		}

		#endregion

		#region Schedule

		public BackupInfo[] GetBackups()
		{
			return Select<BackupInfo>("Backups");
		}

		public BackupInfo GetBackup(eDataBaseAction act)
		{
			return Select<BackupInfo>("Backups", "iAction = @p0", (int)act).FirstOrDefault();
		}

		/// <summary>
		/// Writes the schedule of an action (one row per action) and raises BackupUpdated with
		/// the action written (ent) and the whole schedule as GetNextDataBaseActions gives it
		/// (entArr).
		/// </summary>
		public void UpdateBackup(BackupInfo info)
		{
			BackupInfo current = GetBackup(info.eDataBaseAction);
			info.ID = current != null ? current.ID : 0;
			Save("Backups", info, "iAction", (int)info.eDataBaseAction);
			BackupUpdated?.Invoke(this, new EntityEventArgs(GetNextDataBaseActions(), info.ID) { ent = info });
		}

		/// <summary>
		/// Moves a scheduled action on as it begins to run, whether or not it succeeds: it is next
		/// due one period (iPeriodDays) from now. A run on request moves it on too.
		/// </summary>
		private void Ran(eDataBaseAction act)
		{
			BackupInfo info = GetBackup(act);
			if (info == null || info.iPeriodDays <= 0)
				return;
			info.dtDataBaseAction = DateTime.Now.AddDays(info.iPeriodDays);
			UpdateBackup(info);
		}

		/// <summary>
		/// The scheduled actions (those with a period), soonest first, each when it is next due.
		/// </summary>
		public BackupInfo[] GetNextDataBaseActions()
		{
			return GetBackups().Where(b => b.iPeriodDays > 0).OrderBy(b => b.dtDataBaseAction).ToArray();
		}

		#endregion

		#region Maintenance

		// The maintenance the operator asks for comes to the facade (ServerDatabase.BackupNow,
		// ShrinkNow, …), which calls the member of the same name here and then raises the event
		// that makes the engine stop and run the job (Messages/*DbMessage.cs). The members of the
		// request only check that it can be carried out; the job's Do* member does the work.

		/// <summary>
		/// A request for a backup: the folder must be one the backup can be written to.
		/// </summary>
		public void BackupNow(string tBackupPath, string filepref)
		{
			CheckWritableFolder(tBackupPath);
		}

		/// <summary>
		/// Copies the database into a folder as prefix_yyyyMMdd_HHmmss.db and returns the copy's
		/// path. VACUUM INTO writes a whole and consistent copy while the file is in use.
		/// </summary>
		public string DoBackupNow(string tBackupPath, string filepref)
		{
			Ran(eDataBaseAction.Backup);
			Directory.CreateDirectory(tBackupPath);
			string target = Path.Combine(tBackupPath, filepref + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".db");
			if (File.Exists(target))
				File.Delete(target);
			using (SqliteConnection con = Open())
				Execute(con, "VACUUM INTO @p0", target);
			return target;
		}

		/// <summary>
		/// A request to shrink: the database file must be there.
		/// </summary>
		public void ShrinkNow()
		{
			if (!File.Exists(DatabaseFile))
				throw new FileNotFoundException("The database file does not exist.", DatabaseFile);
		}

		/// <summary>
		/// Gives the file's free pages back (VACUUM).
		/// </summary>
		public void DoShrinkNow()
		{
			Execute("VACUUM");
		}

		/// <summary>
		/// A request to delete the events before a day: the folder the removed ones are kept in,
		/// when one is given, must be one that can be written.
		/// </summary>
		public void ClearEventsNow(DateTime until, string path)
		{
			if (!string.IsNullOrEmpty(path))
				CheckWritableFolder(path);
		}

		/// <summary>
		/// Deletes the events and system messages dated before a day. When a folder is given, the
		/// removed ones are first kept there in a database file of their own,
		/// Events_yyyyMMdd_HHmmss.db, with the tables Events and Messages.
		/// </summary>
		public void ClearPanelEventsAndMessages(DateTime until, string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				Directory.CreateDirectory(path);
				string archive = Path.Combine(path, "Events_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".db");
				if (File.Exists(archive))
					File.Delete(archive);
				using (SqliteConnection con = Open())
				{
					List<string> tables = Tables(con, "main");
					Execute(con, "ATTACH DATABASE @p0 AS arch", archive);
					try
					{
						if (tables.Contains("Events"))
							Execute(con, "CREATE TABLE arch.Events AS SELECT * FROM main.Events WHERE dtEventReal < @p0", until.Ticks);
						if (tables.Contains("Messages"))
							Execute(con, "CREATE TABLE arch.Messages AS SELECT * FROM main.Messages WHERE dtDate < @p0", until.Ticks);
					}
					finally
					{
						Execute(con, "DETACH DATABASE arch");
					}
				}
			}
			EventDB.Instance.DeleteEvent(true, until);
			MessagesDB.Instance.DeleteMessage(true, until);
		}

		/// <summary>
		/// The scheduled deletion of old events (the ClearOldEvents schedule): the events and
		/// system messages older than the schedule's period are deleted. Nothing is deleted
		/// without that schedule.
		/// </summary>
		public void LimitPanelEventsAndMessages()
		{
			BackupInfo schedule = GetBackup(eDataBaseAction.ClearOldEvents);
			Ran(eDataBaseAction.ClearOldEvents);
			if (schedule != null && schedule.iPeriodDays > 0)
				ClearPanelEventsAndMessages(DateTime.Now.AddDays(-schedule.iPeriodDays), null);
		}

		/// <summary>
		/// Deletes every row of the tables the classes made, except the run settings, the logon
		/// rows and the maintenance schedule.
		/// </summary>
		public void DoClearNow()
		{
			using (SqliteConnection con = Open())
			{
				foreach (string table in Tables(con, "main").Where(t => !KeptByClear.Contains(t)))
					Execute(con, "DELETE FROM " + table);
			}
		}

		/// <summary>
		/// A request to clear the database: there is nothing to check; the job clears it with
		/// DoClearNow.
		/// </summary>
		public void ClearNow()
		{
		}

		/// <summary>
		/// Disables the panels whose readers take the number of readers past the licence's reader
		/// limit: the enabled panels are counted in the order of their ids, and each one from the
		/// panel that passes the limit on is disabled.
		/// </summary>
		public void LicenseReaderUpdatedPanelStatus()
		{
			int limit = Intellilock.ReaderLimit();
			int readers = 0;
			foreach (BasePanelInfo panel in PanelsDB.Instance.GetPanels().Where(p => p.bEnabled).OrderBy(p => p.ID))
			{
				readers += ReaderDB.Instance.GetReadersByPanel(panel.ID).Length;
				if (readers > limit)
					PanelsDB.Instance.PanelDisabledByID(panel.ID);
			}
		}

		/// <summary>
		/// A request to import a backup: the backup file must be there.
		/// </summary>
		public void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage)
		{
			if (!File.Exists(tBakPath))
				throw new FileNotFoundException("The backup file does not exist.", tBakPath);
		}

		/// <summary>
		/// Replaces the rows of the database with those of a backup file: of every table, or,
		/// with configOnly, of all but the events, the messages and the logon rows. With
		/// preserveEventNumbers, each panel keeps the number of the last event read from it
		/// (iEventNum), so that its events are not read again. Unless bNoMessage, the import is
		/// written to the system messages.
		/// </summary>
		public void DoImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage, bool preserveEventNumbers)
		{
			if (!File.Exists(tBakPath))
				throw new FileNotFoundException("The backup file does not exist.", tBakPath);
			Dictionary<int, int> eventNumbers = preserveEventNumbers ? PanelsDB.Instance.GetPanels().ToDictionary(p => p.ID, p => p.iEventNum) : null;
			using (SqliteConnection con = Open())
			{
				Execute(con, "ATTACH DATABASE @p0 AS src", tBakPath);
				try
				{
					InTransaction(con, () =>
					{
						foreach (string table in Tables(con, "src").Where(t => !ConfigOnly || !NotConfiguration.Contains(t)))
						{
							if (!Tables(con, "main").Contains(table))
							{
								string ddl = Query(con, "SELECT sql FROM src.sqlite_master WHERE type = 'table' AND name = @p0", table).Single();
								Execute(con, ddl);
							}
							Execute(con, "DELETE FROM main." + table);
							Execute(con, "INSERT INTO main." + table + " SELECT * FROM src." + table);
						}
					});
				}
				finally
				{
					Execute(con, "DETACH DATABASE src");
				}
			}
			ResetSchemas();
			if (eventNumbers != null)
			{
				foreach (BasePanelInfo panel in PanelsDB.Instance.GetPanels())
				{
					int number;
					if (eventNumbers.TryGetValue(panel.ID, out number) && panel.iEventNum != number)
					{
						panel.iEventNum = number;
						PanelsDB.Instance.UpdatePanelOnly(panel, true);
					}
				}
			}
			if (!bNoMessage)
				MessagesDB.Instance.InsertMessageForm("Import", "Import");
		}

		/// <summary>
		/// Exports the database to another catalog, whose file is replaced: a copy of the whole
		/// database that keeps, of the events, those chosen. Access events (at a reader or of a
		/// user) are kept when access denied or access granted ones are chosen, the other events
		/// (recorded: inputs, outputs, panels, cameras, the system) when recorded ones are. The
		/// layer can't tell a denied access event from a granted one: the event categories that
		/// say it come with the panels' events.
		/// </summary>
		public void DoExportNow(string constr, string dbname, bool denied, bool granted, bool recorded)
		{
			Ran(eDataBaseAction.DbExport);
			string target = GetDatabaseFile(constr);
			if (string.Equals(target, DatabaseFile, StringComparison.Ordinal))
				throw new ArgumentException("The database can't be exported onto itself.", nameof(dbname));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			if (File.Exists(target))
			{
				SqliteConnection.ClearAllPools();
				File.Delete(target);
			}
			using (SqliteConnection con = Open())
				Execute(con, "VACUUM INTO @p0", target);
			using (var con = new SqliteConnection("Data Source=" + target + ";Version=3;FailIfMissing=True"))
			{
				con.Open();
				if (Tables(con, "main").Contains("Events"))
				{
					if (!denied && !granted)
						Execute(con, "DELETE FROM Events WHERE " + AccessEvents);
					if (!recorded)
						Execute(con, "DELETE FROM Events WHERE NOT " + AccessEvents);
				}
			}
		}

		/// <summary>
		/// Copies the database of one catalog to another catalog in the same folder, replacing the
		/// target's file. The source is read from its own file: the connection strings may name
		/// the target already.
		/// </summary>
		public void DoCopyDB(string oldDb, string newDb)
		{
			string source = Path.Combine(DatabaseFolder, oldDb + ".db");
			string target = Path.Combine(DatabaseFolder, newDb + ".db");
			if (!File.Exists(source))
				throw new FileNotFoundException("The database to copy does not exist.", source);
			if (string.Equals(source, target, StringComparison.Ordinal))
				return;
			SqliteConnection.ClearAllPools();
			if (File.Exists(target))
				File.Delete(target);
			using (var con = new SqliteConnection("Data Source=" + source + ";Version=3;FailIfMissing=True"))
			{
				con.Open();
				Execute(con, "VACUUM INTO @p0", target);
			}
			ResetSchemas();
		}

		/// <summary>
		/// Raised during an import of an AS-525 database with how far it has come.
		/// </summary>
		public event EventHandler<ImportOldDBArgs> ImportOldDBStatus;

		/// <summary>
		/// A request to import a database of the earlier AS-525 product: its file must be there.
		/// </summary>
		public void ImportEarlierDBAS525(string path, string photofolder)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("The database file does not exist.", path);
		}

		/// <summary>
		/// A request to import a database of the earlier product of the second format (ImportEarlierDBAxTraxNG): its file must be there.
		/// </summary>
		public void ImportEarlierDBAxTraxNG(string path, string photofolder)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("The database file does not exist.", path);
		}

		/// <summary>
		/// Imports a database of the earlier AS-525 product, raising ImportOldDBStatus as it goes.
		/// </summary>
		public void DoImportEarlierDBAS525(string path, string photofolder)
		{
			ImportEarlierDB(path, photofolder, (part, percent) => ImportOldDBStatus?.Invoke(this, new ImportOldDBArgs(part, percent)));
		}

		/// <summary>
		/// Imports a database of the earlier product of the second format (ImportEarlierDBAxTraxNG).
		/// </summary>
		public void DoImportEarlierDBAxTraxNG(string path, string photofolder)
		{
			ImportEarlierDB(path, photofolder, null);
		}

		/// <summary>
		/// Replaces the data of the database with the users and cards of a database of an earlier
		/// product. Its table Users (Number, FirstName, LastName, PIN) gives the users, each keeping
		/// its number, with the photo photofolder/Number.jpg when there is one; its table Cards
		/// (Code, SiteCode, UserNumber) gives their cards. The run settings, the logon rows and the
		/// schedule stay.
		/// </summary>
		private void ImportEarlierDB(string path, string photofolder, Action<string, int> progress)
		{
			using (var reader = new EarlierDatabaseReader(path))
			{
				DataTable users = reader.ReadTable("Users");
				DataTable cards = reader.ReadTable("Cards");
				if (users == null)
					throw new InvalidDataException("The database has no table of users: " + path);
				DoClearNow();
				progress?.Invoke(users.TableName, 0);
				foreach (DataRow row in users.Rows)
				{
					var emp = new EmployeeInfo
					{
						ID = Convert.ToInt32(row["Number"], CultureInfo.InvariantCulture),
						tFirstName = Convert.ToString(row["FirstName"], CultureInfo.InvariantCulture),
						tLastName = Convert.ToString(row["LastName"], CultureInfo.InvariantCulture),
						tCodePIN = Convert.ToString(row["PIN"], CultureInfo.InvariantCulture)
					};
					string photo = string.IsNullOrEmpty(photofolder) ? null : Path.Combine(photofolder, emp.ID + ".jpg");
					if (photo != null && File.Exists(photo))
						emp.Picture = File.ReadAllBytes(photo);
					EmployeesDB.Instance.InsertEmployee(emp);
				}
				if (cards != null)
				{
					progress?.Invoke(cards.TableName, 50);
					foreach (DataRow row in cards.Rows)
					{
						CardsDB.Instance.InsertCard(new CardInfo
						{
							iCardCode = Convert.ToUInt64(row["Code"], CultureInfo.InvariantCulture),
							iSiteCode = Convert.ToInt32(row["SiteCode"], CultureInfo.InvariantCulture),
							IdEmpNum = Convert.ToInt32(row["UserNumber"], CultureInfo.InvariantCulture)
						});
					}
				}
				progress?.Invoke(string.Empty, 100);
			}
		}

		/// <summary>
		/// Throws when a folder can't be made or written.
		/// </summary>
		private static void CheckWritableFolder(string folder)
		{
			Directory.CreateDirectory(folder);
			string probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
			File.WriteAllBytes(probe, new byte[0]);
			File.Delete(probe);
		}

		private static List<string> Tables(SqliteConnection con, string schema)
		{
			return Query(con, "SELECT name FROM " + schema + ".sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'");
		}

		private static List<string> Query(SqliteConnection con, string sql, params object[] values)
		{
			var result = new List<string>();
			using (SqliteCommand cmd = Command(con, sql, values))
			using (SqliteDataReader reader = cmd.ExecuteReader())
				while (reader.Read())
					result.Add(reader.GetString(0));
			return result;
		}

		#endregion
	}
}
