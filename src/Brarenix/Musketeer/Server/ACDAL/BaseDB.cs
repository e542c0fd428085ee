using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Base of the data-access classes. Every class works on the catalog named by
	/// MyConnectionString: one SQLite file, the catalog's name with ".db", in the folder the
	/// string's Data Source names. The file and each class's tables are created on first use.
	/// </summary>
	public abstract class BaseDB
	{
		private static readonly List<BaseDB> instances = new List<BaseDB>();
		private static readonly HashSet<string> createdSchemas = new HashSet<string>();

		/// <summary>
		/// Every data-access class made so far.
		/// </summary>
		public static IEnumerable<BaseDB> Instances
		{
			get { lock (instances) return instances.ToArray(); }
		}

		/// <summary>
		/// Raised with the new instance as sender each time a data-access class is first used.
		/// </summary>
		public static event EventHandler InstanceCreated;

		public static eLanguage CurLanguage { get; set; }

		public static bool Started { get; set; }

		public static string Username { get; set; }

		public static string MyConnectionString { get; set; }

		public static string MasterConnectionString { get; set; }

		public event EventHandler<EntitiesChangedEventArgs> EntityChanged;

		public event EventHandler<EventArgs> DatabaseDisconnected;

		/// <summary>
		/// The connection string of the catalog this class works on: MyConnectionString, unless the
		/// class keeps a database of its own.
		/// </summary>
		protected virtual string ConnectionString
		{
			get { return MyConnectionString; }
		}

		/// <summary>
		/// The tables of this class: each CREATE TABLE IF NOT EXISTS statement is run once per
		/// database file, before the class first uses it.
		/// </summary>
		protected virtual string[] Schema
		{
			get { return new string[0]; }
		}

		/// <summary>
		/// Puts in the rows that a database holds from the start in this class's tables, where
		/// they are missing; run after Schema.
		/// </summary>
		protected virtual void Seed(SqliteConnection con)
		{
		}

		protected static void Register(BaseDB db)
		{
			lock (instances)
				instances.Add(db);
			InstanceCreated?.Invoke(db, EventArgs.Empty);
		}

		public void ClearEventHandlers()
		{
			EntityChanged = null;
			DatabaseDisconnected = null;
		}

		/// <summary>
		/// The database file named by a connection string: Initial Catalog + ".db" in the Data
		/// Source folder.
		/// </summary>
		public static string GetDatabaseFile(string connectionString)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			string folder = builder.ContainsKey("Data Source") ? Convert.ToString(builder["Data Source"]) : string.Empty;
			string catalog = builder.ContainsKey("Initial Catalog") ? Convert.ToString(builder["Initial Catalog"]) : string.Empty;
			return Path.GetFullPath(Path.Combine(folder, catalog + ".db"));
		}

		/// <summary>
		/// Opens the catalog of MyConnectionString, creating the file and this class's tables when
		/// they are missing. A file that can't be opened raises DatabaseDisconnected and throws.
		/// </summary>
		protected SqliteConnection Open()
		{
			string file = GetDatabaseFile(ConnectionString);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				// A file made anew (first use, or deleted since) has none of the classes' tables.
				bool existed = File.Exists(file);
				var con = new SqliteConnection("Data Source=" + file + ";Version=3;BusyTimeout=5000;Enlist=N");
				con.Open();
				string key = file + "|" + GetType().FullName;
				bool create;
				lock (createdSchemas)
				{
					if (!existed)
						createdSchemas.RemoveWhere(k => k.StartsWith(file + "|", StringComparison.Ordinal));
					create = !createdSchemas.Contains(key);
				}
				if (create)
				{
					foreach (string ddl in Schema)
						Execute(con, ddl);
					Seed(con);
					lock (createdSchemas)
						createdSchemas.Add(key);
				}
				return con;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				DatabaseDisconnected?.Invoke(this, EventArgs.Empty);
				throw;
			}
		}

		/// <summary>
		/// Forgets which files have their tables, so that a database file replaced or emptied
		/// outside the classes gets them again.
		/// </summary>
		public static void ResetSchemas()
		{
			lock (createdSchemas)
				createdSchemas.Clear();
		}

		protected static int Execute(SqliteConnection con, string sql, params object[] values)
		{
			using (SqliteCommand cmd = Command(con, sql, values))
				return cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs work on the open connection in one transaction: all of it or, on an error, none
		/// (the error is thrown on).
		/// </summary>
		protected static void InTransaction(SqliteConnection con, Action work)
		{
			Execute(con, "BEGIN IMMEDIATE");
			try
			{
				work();
				Execute(con, "COMMIT");
			}
			catch
			{
				Execute(con, "ROLLBACK");
				throw;
			}
		}

		protected int Execute(string sql, params object[] values)
		{
			using (SqliteConnection con = Open())
				return Execute(con, sql, values);
		}

		protected object Scalar(string sql, params object[] values)
		{
			using (SqliteConnection con = Open())
			using (SqliteCommand cmd = Command(con, sql, values))
			{
				object res = cmd.ExecuteScalar();
				return res == DBNull.Value ? null : res;
			}
		}

		/// <summary>
		/// Runs a query and hands each row to read.
		/// </summary>
		protected List<T> Query<T>(Func<SqliteDataReader, T> read, string sql, params object[] values)
		{
			var result = new List<T>();
			using (SqliteConnection con = Open())
			using (SqliteCommand cmd = Command(con, sql, values))
			using (SqliteDataReader reader = cmd.ExecuteReader())
				while (reader.Read())
					result.Add(read(reader));
			return result;
		}

		/// <summary>
		/// A command whose values are the parameters @p0, @p1, … in order.
		/// </summary>
		protected static SqliteCommand Command(SqliteConnection con, string sql, object[] values)
		{
			var cmd = new SqliteCommand(sql, con);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			return cmd;
		}

		/// <summary>
		/// An entity table: the entity's id, the key columns its queries filter on, and the whole
		/// entity, serialized, in Data.
		/// </summary>
		protected static string EntityTable(string table, params string[] keyColumns)
		{
			return "CREATE TABLE IF NOT EXISTS " + table + " (ID INTEGER PRIMARY KEY" +
				string.Concat(keyColumns.Select(c => ", " + c)) + ", Data BLOB NOT NULL)";
		}

		protected static byte[] Serialize(object info)
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, info);
				return stream.ToArray();
			}
		}

		protected static object Deserialize(byte[] data)
		{
			using (var stream = new MemoryStream(data))
				return new BinaryFormatter().Deserialize(stream);
		}

		/// <summary>
		/// The entities of a table whose rows match where (with values as @p0, @p1, …), by id.
		/// </summary>
		protected TInfo[] Select<TInfo>(string table, string where = "1=1", params object[] values)
		{
			return Query(r => (TInfo)Deserialize((byte[])r["Data"]), "SELECT Data FROM " + table + " WHERE " + where + " ORDER BY ID", values).ToArray();
		}

		protected TInfo SelectById<TInfo>(string table, long id) where TInfo : class
		{
			return Select<TInfo>(table, "ID = @p0", id).FirstOrDefault();
		}

		/// <summary>
		/// Stores an entity with its key column values (name, value pairs). An entity without an
		/// id gets the next free one, written back into it. An existing row of the same id is
		/// replaced.
		/// </summary>
		protected int Save(string table, BaseEntityInfo info, params object[] keys)
		{
			using (SqliteConnection con = Open())
			{
				if (info.ID <= 0)
					info.ID = NextId(con, table);
				var names = new List<string> { "ID" };
				var values = new List<object> { info.ID };
				for (int i = 0; i + 1 < keys.Length; i += 2)
				{
					names.Add((string)keys[i]);
					values.Add(keys[i + 1]);
				}
				names.Add("Data");
				values.Add(Serialize(info));
				Execute(con, "INSERT OR REPLACE INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" +
					string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", values.ToArray());
				return info.ID;
			}
		}

		/// <summary>
		/// Reads the entity of an id, changes it and stores it again in one transaction, so that a
		/// row deleted or stored anew meanwhile is neither brought back nor overwritten with what
		/// was read before. Null when the table holds no such id.
		/// </summary>
		protected TInfo Change<TInfo>(string table, int id, Action<TInfo> change) where TInfo : class
		{
			TInfo info = null;
			using (SqliteConnection con = Open())
				InTransaction(con, () =>
				{
					using (SqliteCommand cmd = Command(con, "SELECT Data FROM " + table + " WHERE ID = @p0", new object[] { id }))
						info = cmd.ExecuteScalar() is byte[] data ? (TInfo)Deserialize(data) : null;
					if (info == null)
						return;
					change(info);
					Execute(con, "UPDATE " + table + " SET Data = @p1 WHERE ID = @p0", id, Serialize(info));
				});
			return info;
		}

		protected int Delete(string table, string where, params object[] values)
		{
			return Execute("DELETE FROM " + table + " WHERE " + where, values);
		}

		protected static int NextId(SqliteConnection con, string table)
		{
			using (SqliteCommand cmd = Command(con, "SELECT IFNULL(MAX(ID), 0) + 1 FROM " + table, new object[0]))
				return Convert.ToInt32(cmd.ExecuteScalar());
		}

		/// <summary>
		/// The smallest id from 1 that a table does not hold.
		/// </summary>
		protected int FreeId(string table)
		{
			var ids = new HashSet<long>(Query(r => (long)r["ID"], "SELECT ID FROM " + table));
			int id = 1;
			while (ids.Contains(id))
				id++;
			return id;
		}

		protected void OnEntityChanged(EntitiesChangedEventArgs e)
		{
			EntityChanged?.Invoke(this, e);
		}

		/// <summary>
		/// The smallest id from 1 that the class's main table does not hold yet.
		/// </summary>
		public virtual int GetFreeID()
		{
			return 1;
		}

		/// <summary>
		/// Whether the entity with this id is named by a link that raises an alarm.
		/// </summary>
		public virtual bool HasAlarms(long id)
		{
			return false;
		}

		/// <summary>
		/// The table of an entity type, for the classes that keep their entities by type: an
		/// entity table named for the type (e.g. "DahuaCameraInfo"), made when first used.
		/// </summary>
		protected string EntityTypeTable(Type type)
		{
			string table = type.Name;
			Execute(EntityTable(table));
			return table;
		}

		/// <summary>
		/// The smallest id from 1 that the table of an entity type does not hold yet.
		/// </summary>
		public int GetFreeID<TInfo>()
		{
			return FreeId(EntityTypeTable(typeof(TInfo)));
		}

		/// <summary>
		/// The number of entities of a type stored.
		/// </summary>
		public int GetEntityCount<TInfo>()
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + EntityTypeTable(typeof(TInfo))));
		}
	}

	/// <summary>
	/// A data-access class and its one instance.
	/// </summary>
	public abstract class BaseDB<T> : BaseDB where T : BaseDB<T>, new()
	{
		private static readonly object instanceLock = new object();
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					lock (instanceLock)
					{
						if (instance == null)
						{
							instance = new T();
							Register(instance);
						}
					}
				}
				return instance;
			}
		}
	}
}
