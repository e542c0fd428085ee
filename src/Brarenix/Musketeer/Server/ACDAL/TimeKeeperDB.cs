using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The database of the time-keeper program that the server synchronises users, cards,
	/// readers and events with.
	/// </summary>
	public class TimeKeeperDB : BaseDB<TimeKeeperDB>
	{
		/// <summary>
		/// The connection string of the time keeper's catalog, set with the server's own.
		/// </summary>
		public static string TimeKeeperConnectionString { get; set; }

		/// <summary>
		/// What a row of the time keeper's catalog holds compared with the server's.
		/// </summary>
		private enum SyncState
		{
			/// <summary>
			/// The same as the server's, or written by the server.
			/// </summary>
			InSync = 0,

			/// <summary>
			/// Added or changed by the time keeper.
			/// </summary>
			AddedOrEdited = 1,

			/// <summary>
			/// Deleted by the time keeper.
			/// </summary>
			Deleted = 2,

			/// <summary>
			/// A card the time keeper took from its user.
			/// </summary>
			Detached = 3
		}

		private static readonly string[] Tables = { "TKUsers", "TKCards", "TKAccessGroups", "TKDepartments", "TKPanels", "TKReaders", "TKEvents" };

		/// <summary>
		/// The time keeper's own catalog.
		/// </summary>
		protected override string ConnectionString
		{
			get
			{
				if (string.IsNullOrEmpty(TimeKeeperConnectionString))
					throw new InvalidOperationException("The time keeper's connection string is not set");
				return TimeKeeperConnectionString;
			}
		}

		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("TKUsers", "iSync INTEGER NOT NULL DEFAULT 0"),
					EntityTable("TKCards", "iSync INTEGER NOT NULL DEFAULT 0"),
					EntityTable("TKAccessGroups"),
					EntityTable("TKDepartments"),
					EntityTable("TKPanels"),
					EntityTable("TKReaders", "IdPanel INTEGER NOT NULL"),
					"CREATE TABLE IF NOT EXISTS TKEvents (ID INTEGER PRIMARY KEY, dtEventReal INTEGER NOT NULL, IdUser INTEGER NOT NULL, " +
						"IdReader INTEGER NOT NULL, iCardCode INTEGER NOT NULL, Data BLOB NOT NULL)"
				};
			}
		}

		/// <summary>
		/// Whether the time keeper's catalog (its database file) exists. It is not made here.
		/// </summary>
		public bool IsTimeKeeperDBExists()
		{
			return File.Exists(GetDatabaseFile(ConnectionString));
		}

		/// <summary>
		/// Whether the time keeper's catalog exists and holds every table of the synchronisation.
		/// It is neither made nor changed here.
		/// </summary>
		public bool IsTimeKeeperDBValid()
		{
			string file = GetDatabaseFile(ConnectionString);
			if (!File.Exists(file))
				return false;
			using (var con = new SqliteConnection("Data Source=" + file + ";Version=3;Read Only=True;FailIfMissing=True"))
			{
				con.Open();
				var names = new HashSet<string>();
				using (SqliteCommand cmd = Command(con, "SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]))
				using (SqliteDataReader r = cmd.ExecuteReader())
					while (r.Read())
						names.Add(r.GetString(0));
				return Tables.All(names.Contains);
			}
		}

		/// <summary>
		/// Fills the time keeper's catalog from the server's: users, cards, departments, access
		/// groups, panels and readers, and the stored events too when bEx. With bNoData only the
		/// tables are made (and emptied). What the catalog held before is replaced.
		/// </summary>
		public bool ImportToTimeKeeper(bool bEx, bool bNoData)
		{
			var rows = new List<Tuple<string, BaseEntityInfo, object[]>>();
			if (!bNoData)
			{
				rows.AddRange(EmployeesDB.Instance.GetEmployees().Select(e => Row("TKUsers", e, "iSync", (int)SyncState.InSync)));
				rows.AddRange(CardsDB.Instance.GetCards().Select(c => Row("TKCards", c, "iSync", (int)SyncState.InSync)));
				rows.AddRange(DepartmentDB.Instance.GetDepartment(false).Concat(DepartmentDB.Instance.GetDepartment(true)).Select(d => Row("TKDepartments", d)));
				rows.AddRange(AccGrpDB.Instance.GetAccessGrp().Select(a => Row("TKAccessGroups", a)));
				rows.AddRange(PanelsDB.Instance.GetPanels().Select(p => Row("TKPanels", p)));
				rows.AddRange(ReaderDB.Instance.GetReaders().Select(r => Row("TKReaders", r, "IdPanel", r.IdPanel)));
			}
			EventPanelInfo[] events = bEx && !bNoData ? EventDB.Instance.GetEventsAccess(DateTime.MinValue, DateTime.MaxValue, -1) : new EventPanelInfo[0];
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					foreach (string table in Tables)
						Execute(con, "DELETE FROM " + table);
					foreach (Tuple<string, BaseEntityInfo, object[]> row in rows)
						Write(con, row.Item1, row.Item2, row.Item3);
					foreach (EventPanelInfo evt in events)
						WriteEvent(con, evt, evt.IdEmpNum, 0);
				});
			}
			return true;
		}

		private static Tuple<string, BaseEntityInfo, object[]> Row(string table, BaseEntityInfo info, params object[] keys)
		{
			return Tuple.Create(table, info, keys);
		}

		/// <summary>
		/// Writes an entity with its key columns (name, value pairs) in an open connection, by its id.
		/// </summary>
		private static void Write(SqliteConnection con, string table, BaseEntityInfo info, object[] keys)
		{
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
		}

		private static void WriteEvent(SqliteConnection con, EventPanelInfo info, int IdUser, ulong iCardCode)
		{
			Execute(con, "INSERT OR REPLACE INTO TKEvents (ID, dtEventReal, IdUser, IdReader, iCardCode, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				info.ID > 0 ? (object)info.ID : null, info.dtEventReal.Ticks, IdUser, info.IdReader, (long)iCardCode, Serialize(info));
		}

		/// <summary>
		/// Takes the rows of a table that the time keeper left in a state: returns them and, as the
		/// server takes the change over, marks them in step again (or drops them when deleted).
		/// </summary>
		private T[] Take<T>(string table, SyncState state)
		{
			var result = new List<T>();
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					using (SqliteCommand cmd = Command(con, "SELECT Data FROM " + table + " WHERE iSync = @p0 ORDER BY ID", new object[] { (int)state }))
					using (SqliteDataReader r = cmd.ExecuteReader())
						while (r.Read())
							result.Add((T)Deserialize((byte[])r["Data"]));
					if (state == SyncState.Deleted)
						Execute(con, "DELETE FROM " + table + " WHERE iSync = @p0", (int)state);
					else
						Execute(con, "UPDATE " + table + " SET iSync = @p1 WHERE iSync = @p0", (int)state, (int)SyncState.InSync);
				});
			}
			return result.ToArray();
		}

		/// <summary>
		/// The users the time keeper added or changed since the last call.
		/// </summary>
		public EmployeeInfo[] EmployeesAddEditByTK()
		{
			return Take<EmployeeInfo>("TKUsers", SyncState.AddedOrEdited);
		}

		/// <summary>
		/// The users the time keeper deleted since the last call.
		/// </summary>
		public EmployeeInfo[] EmployeesDeleteByTK()
		{
			return Take<EmployeeInfo>("TKUsers", SyncState.Deleted);
		}

		/// <summary>
		/// The cards the time keeper added or changed since the last call.
		/// </summary>
		public CardInfo[] CardsAddEditByTK()
		{
			return Take<CardInfo>("TKCards", SyncState.AddedOrEdited);
		}

		/// <summary>
		/// The cards the time keeper deleted since the last call.
		/// </summary>
		public CardInfo[] CardsDeleteByTK()
		{
			return Take<CardInfo>("TKCards", SyncState.Deleted);
		}

		/// <summary>
		/// The cards the time keeper took from their users since the last call.
		/// </summary>
		public CardInfo[] CardsDetachFromUserByTK()
		{
			return Take<CardInfo>("TKCards", SyncState.Detached);
		}

		public int InsertAccGrp(BaseEntityInfo info)
		{
			return Save("TKAccessGroups", info);
		}

		public void UpdateAccGrp(BaseEntityInfo info)
		{
			Save("TKAccessGroups", info);
		}

		public void DeleteAccGrp(int id)
		{
			Delete("TKAccessGroups", "ID = @p0", id);
		}

		public int InsertDepartment(BaseEntityInfo info)
		{
			return Save("TKDepartments", info);
		}

		public void UpdateDepartment(BaseEntityInfo info)
		{
			Save("TKDepartments", info);
		}

		public void DeleteDepartment(int id)
		{
			Delete("TKDepartments", "ID = @p0", id);
		}

		public void InsertATCard(CardInfo info)
		{
			Save("TKCards", info, "iSync", (int)SyncState.InSync);
		}

		public void UpdateATCard(CardInfo info)
		{
			Save("TKCards", info, "iSync", (int)SyncState.InSync);
		}

		public void DeleteATCard(int id)
		{
			Delete("TKCards", "ID = @p0", id);
		}

		public void InsertATUser(EmployeeInfo info)
		{
			Save("TKUsers", info, "iSync", (int)SyncState.InSync);
		}

		public void UpdateATUser(EmployeeInfo info)
		{
			Save("TKUsers", info, "iSync", (int)SyncState.InSync);
		}

		public void DeleteATUser(int id)
		{
			Delete("TKUsers", "ID = @p0", id);
		}

		public void InsertPanel(BasePanelInfo info)
		{
			Save("TKPanels", info);
		}

		public void UpdatePanel(BasePanelInfo info)
		{
			Save("TKPanels", info);
		}

		/// <summary>
		/// Deletes a panel with its readers.
		/// </summary>
		public void DeletePanel(int id)
		{
			Delete("TKPanels", "ID = @p0", id);
			Delete("TKReaders", "IdPanel = @p0", id);
		}

		/// <summary>
		/// Stores a reader; its panel must be in the time keeper's catalog.
		/// </summary>
		public void InsertReader(ReaderInfo info)
		{
			if (SelectById<BasePanelInfo>("TKPanels", info.IdPanel) == null)
				throw new ArgumentException("The time keeper has no panel " + info.IdPanel);
			Save("TKReaders", info, "IdPanel", info.IdPanel);
		}

		public void UpdateReader(ReaderInfo info)
		{
			Save("TKReaders", info, "IdPanel", info.IdPanel);
		}

		public void DeleteReader(int id)
		{
			Delete("TKReaders", "ID = @p0", id);
		}

		/// <summary>
		/// Stores an event with the user and the card it concerns (either may be null).
		/// </summary>
		public void InsertEvent(EventPanelInfo info, EmployeeInfo emp, CardInfo card)
		{
			using (SqliteConnection con = Open())
				WriteEvent(con, info, emp != null ? emp.ID : info.IdEmpNum, card != null ? card.iCardCode : info.iCardCode);
		}
	}
}
