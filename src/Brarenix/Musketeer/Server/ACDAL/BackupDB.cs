using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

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
			return new SqlRightsInfo { CanConnect = can, CanViewServerState = can, CanDoRestore = can, CanDoUpgrade = can, CanWork = can };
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
		/// Records that this server version now works on the database.
		/// </summary>
		public void MinorUpgradeDB(RunInfo info)
		{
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
		/// Writes the schedule of an action (one row per action) and raises BackupUpdated.
		/// </summary>
		public void UpdateBackup(BackupInfo info)
		{
			BackupInfo current = GetBackup(info.eDataBaseAction);
			info.ID = current != null ? current.ID : 0;
			Save("Backups", info, "iAction", (int)info.eDataBaseAction);
			BackupUpdated?.Invoke(this, new EntityEventArgs(info, info.ID));
		}

		/// <summary>
		/// The scheduled actions (those with a period), soonest first.
		/// </summary>
		public BackupInfo[] GetNextDataBaseActions()
		{
			return GetBackups().Where(b => b.iPeriodDays > 0).OrderBy(b => b.dtDataBaseAction).ToArray();
		}

		#endregion

		#region Maintenance

		/// <summary>
		/// Copies the database file into a folder as prefix_yyyyMMdd_HHmmss.db and returns the
		/// copy's path.
		/// </summary>
		public string BackupNow(string tBackupPath, string filepref)
		{
			Directory.CreateDirectory(tBackupPath);
			string target = Path.Combine(tBackupPath, filepref + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".db");
			using (SqliteConnection con = Open())
				Execute(con, "VACUUM INTO @p0", target);
			return target;
		}

		/// <summary>
		/// Gives the file's free pages back (VACUUM).
		/// </summary>
		public void ShrinkNow()
		{
			Execute("VACUUM");
		}

		/// <summary>
		/// Backs the database up into a folder, then deletes the events and system messages
		/// dated before a day.
		/// </summary>
		public void ClearEventsNow(DateTime until, string path)
		{
			if (!string.IsNullOrEmpty(path))
				BackupNow(path, "Events");
			EventDB.Instance.DeleteEvent(true, until);
			using (SqliteConnection con = Open())
				if (Tables(con, "main").Contains("Messages"))
					Execute(con, "DELETE FROM Messages WHERE dtDate < @p0", until.Ticks);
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

		public void ClearNow()
		{
			DoClearNow();
		}

		/// <summary>
		/// Replaces the rows of the database with those of a backup file: of every table, or,
		/// with configOnly, of all but the events, the messages and the logon rows.
		/// </summary>
		public void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage)
		{
			if (!File.Exists(tBakPath))
				throw new FileNotFoundException("The backup file does not exist.", tBakPath);
			using (SqliteConnection con = Open())
			{
				Execute(con, "ATTACH DATABASE @p0 AS src", tBakPath);
				try
				{
					Execute(con, "BEGIN IMMEDIATE");
					try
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
						Execute(con, "COMMIT");
					}
					catch
					{
						Execute(con, "ROLLBACK");
						throw;
					}
				}
				finally
				{
					Execute(con, "DETACH DATABASE src");
				}
			}
			ResetSchemas();
			if (!bNoMessage)
				MessagesDB.Instance.InsertMessageForm("Import", "Import");
		}

		/// <summary>
		/// Databases of the earlier AS-525 product are kept in its own format, which this layer
		/// cannot read.
		/// </summary>
		public void ImportEarlierDBAS525(string path, string photofolder)
		{
			throw new NotSupportedException("Databases of the AS-525 product can't be imported into the SQLite database.");
		}

		/// <summary>
		/// Databases of the earlier AxTraxNG product are SQL Server databases, which this layer
		/// cannot read.
		/// </summary>
		public void ImportEarlierDBAxTraxNG(string path, string photofolder)
		{
			throw new NotSupportedException("Databases of the AxTraxNG product can't be imported into the SQLite database.");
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
