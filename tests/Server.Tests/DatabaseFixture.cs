using System;
using System.ComponentModel;
using System.IO;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using ConfigCache;
using Mono.Data.Sqlite;
using Resources;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The tests that use the database share one started database and run one after another.
	/// </summary>
	[CollectionDefinition("Database")]
	public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
	{
	}

	/// <summary>
	/// One database for the "Database" collection, started the way the program starts it: the
	/// settings file names a fresh temporary folder and catalog, the connection strings are built
	/// from it, and the database is started as MainEngine.InitEngine and StartEngine do. The
	/// facade is a licensed component, so this begins behind the check in a design-time licence
	/// context (GUIDE decision 3).
	/// </summary>
	public sealed class DatabaseFixture : IDisposable
	{
		private sealed class DesignTimeContext : LicenseContext
		{
			public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
		}

		/// <summary>
		/// The temporary folder of this run: the settings file, and the database folder below it.
		/// </summary>
		public string Folder { get; }

		/// <summary>
		/// The folder the settings name as the database server's (Data Source).
		/// </summary>
		public string DataFolder { get; }

		/// <summary>
		/// The catalog the settings name.
		/// </summary>
		public string Catalog { get; } = "MusketeerTests";

		/// <summary>
		/// The settings file, under the name the server reads its own by.
		/// </summary>
		public string SettingsFile { get; }

		/// <summary>
		/// The database file of the catalog.
		/// </summary>
		public string DatabaseFile
		{
			get { return Path.Combine(DataFolder, Catalog + ".db"); }
		}

		public ServerDatabase DB
		{
			get { return ServerDatabase.Instance; }
		}

		public DatabaseFixture()
		{
			LicenseManager.CurrentContext = new DesignTimeContext();

			Folder = Path.Combine(Path.GetTempPath(), "musketeer-db-" + Guid.NewGuid().ToString("N"));
			DataFolder = Path.Combine(Folder, "data");
			Directory.CreateDirectory(Folder);
			SettingsFile = Path.Combine(Folder, CryptoHelper.LookupString(16872));
			File.WriteAllLines(SettingsFile, new[]
			{
				"[Misc]",
				CryptoHelper.LookupString(17096) + "=" + DataFolder,
				"CommonSchemaName=" + Catalog
			});

			// The static constructor checks the licence and reads the settings file of the
			// server's own folder; this run's settings are read after it.
			Assert.NotNull(ServerDatabase.Instance);
			UseSettings(SettingsFile);
			Start();
		}

		/// <summary>
		/// Reads a settings file and builds the connection strings from it, as CopyDBMessage does
		/// after the settings change.
		/// </summary>
		public void UseSettings(string file)
		{
			SettingsStore.LoadFile(file);
			ServerDatabase.RenewConnectionStrings();
		}

		/// <summary>
		/// Starts the database as MainEngine.InitEngine and StartEngine do.
		/// </summary>
		public void Start()
		{
			DB.InitDB();
			DB.InitDBInterfaces();
			DB.RegisterDBEvents();
			ServerDatabase.DbBlocked = false;
			if (DB.Started)
				DB.CheckDBVersion(ServerDatabase.GetRunWithoutDBChecking());
		}

		/// <summary>
		/// Runs a query on the database file itself and returns the first column of its first row.
		/// </summary>
		public object QueryFile(string sql, params object[] values)
		{
			using (var con = new SqliteConnection("Data Source=" + DatabaseFile + ";Version=3"))
			{
				con.Open();
				using (var cmd = new SqliteCommand(sql, con))
				{
					for (int i = 0; i < values.Length; i++)
						cmd.Parameters.AddWithValue("@p" + i, values[i]);
					return cmd.ExecuteScalar();
				}
			}
		}

		public void Dispose()
		{
			SqliteConnection.ClearAllPools();
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
