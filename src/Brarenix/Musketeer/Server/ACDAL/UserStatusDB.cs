using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// What the panels report of their users (the users' counters): one row per panel and user.
	/// </summary>
	public class UserStatusDB : BaseDB<UserStatusDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("UserStatus", "PanelId INTEGER NOT NULL", "IdEmp INTEGER NOT NULL"),
					"CREATE UNIQUE INDEX IF NOT EXISTS IX_UserStatus_PanelEmp ON UserStatus (PanelId, IdEmp)"
				};
			}
		}

		public UserStatusInfo[] GetUserStatus()
		{
			return Select<UserStatusInfo>("UserStatus");
		}

		public UserStatusInfo[] GetUserStatusByPanel(int pnlid)
		{
			return Select<UserStatusInfo>("UserStatus", "PanelId = @p0", pnlid);
		}

		public UserStatusInfo[] GetUserStatusByUser(int empid)
		{
			return Select<UserStatusInfo>("UserStatus", "IdEmp = @p0", empid);
		}

		/// <summary>
		/// Stores a status in an open connection, replacing the one of the same panel and user.
		/// </summary>
		private static void Write(SqliteConnection con, UserStatusInfo des)
		{
			using (SqliteCommand cmd = Command(con, "SELECT ID FROM UserStatus WHERE PanelId = @p0 AND IdEmp = @p1", new object[] { des.PanelId, des.IdEmp }))
			{
				object id = cmd.ExecuteScalar();
				if (id != null && id != DBNull.Value)
					des.ID = Convert.ToInt32(id);
				else
				{
					des.ID = NextId(con, "UserStatus");
				}
			}
			Execute(con, "INSERT OR REPLACE INTO UserStatus (ID, PanelId, IdEmp, Data) VALUES (@p0, @p1, @p2, @p3)", des.ID, des.PanelId, des.IdEmp, Serialize(des));
		}

		/// <summary>
		/// Stores the status of a user at a panel, replacing the one stored before.
		/// </summary>
		public void InsertUserStatus(UserStatusInfo des)
		{
			using (SqliteConnection con = Open())
				Write(con, des);
		}

		public void UpdateUserStatus(UserStatusInfo des)
		{
			InsertUserStatus(des);
		}

		/// <summary>
		/// Stores many statuses in one transaction.
		/// </summary>
		public void UpdateUserStatuses(UserStatusInfo[] des)
		{
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					foreach (UserStatusInfo info in des)
						Write(con, info);
				});
			}
		}

		/// <summary>
		/// Deletes the status of the user at the panel.
		/// </summary>
		public void DeleteUserStatus(UserStatusInfo info)
		{
			Delete("UserStatus", "PanelId = @p0 AND IdEmp = @p1", info.PanelId, info.IdEmp);
		}

		public void DeleteUserStatusByPanel(int pnlid)
		{
			Delete("UserStatus", "PanelId = @p0", pnlid);
		}
	}
}
