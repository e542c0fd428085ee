using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The fields the site adds to the user record.
	/// </summary>
	public class UserFieldDB : BaseDB<UserFieldDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("UserFields") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("UserFields");
		}

		public UserFieldInfo[] GetUserFields()
		{
			return Select<UserFieldInfo>("UserFields");
		}

		public UserFieldInfo GetUserFieldByFieldID(int id)
		{
			return SelectById<UserFieldInfo>("UserFields", id);
		}

		/// <summary>
		/// Stores a new field and returns its id: the one it carries when that is free, else the next.
		/// </summary>
		public int InsertUserField(UserFieldInfo info)
		{
			if (info.ID > 0 && GetUserFieldByFieldID(info.ID) != null)
				info.ID = 0;
			return Save("UserFields", info);
		}

		public void UpdateUserField(UserFieldInfo info)
		{
			if (GetUserFieldByFieldID(info.ID) == null)
				throw new ArgumentException("No user field " + info.ID);
			Save("UserFields", info);
		}

		/// <summary>
		/// Deletes a field with its list of values and the users' values of it.
		/// </summary>
		public void DeleteUserFieldByID(int id)
		{
			Delete("UserFields", "ID = @p0", id);
			UserFieldListDB.Instance.DeleteUserFieldListByFieldId(id);
			EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByFieldId(id);
		}

		/// <summary>
		/// Deletes every field with its list of values and the users' values of it.
		/// </summary>
		public void DeleteUserFields()
		{
			foreach (UserFieldInfo field in GetUserFields())
				DeleteUserFieldByID(field.ID);
		}

		/// <summary>
		/// Inserts, updates and deletes fields in one transaction: all of it or, on an error, none.
		/// The fields deleted lose their lists of values and the users' values afterwards. Inserted
		/// fields get their ids.
		/// </summary>
		public void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete)
		{
			toinsert = toinsert ?? new UserFieldInfo[0];
			toupdate = toupdate ?? new UserFieldInfo[0];
			todelete = todelete ?? new UserFieldInfo[0];
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					var ids = new HashSet<long>();
					using (SqliteCommand cmd = Command(con, "SELECT ID FROM UserFields", new object[0]))
					using (SqliteDataReader r = cmd.ExecuteReader())
						while (r.Read())
							ids.Add(r.GetInt64(0));
					foreach (UserFieldInfo info in toupdate)
					{
						if (!ids.Contains(info.ID))
							throw new ArgumentException("No user field " + info.ID);
						Execute(con, "UPDATE UserFields SET Data = @p1 WHERE ID = @p0", info.ID, Serialize(info));
					}
					foreach (UserFieldInfo info in todelete)
					{
						Execute(con, "DELETE FROM UserFields WHERE ID = @p0", info.ID);
						ids.Remove(info.ID);
					}
					foreach (UserFieldInfo info in toinsert)
					{
						if (info.ID <= 0 || ids.Contains(info.ID))
							info.ID = ids.Count == 0 ? 1 : (int)ids.Max() + 1;
						ids.Add(info.ID);
						Execute(con, "INSERT INTO UserFields (ID, Data) VALUES (@p0, @p1)", info.ID, Serialize(info));
					}
				});
			}
			foreach (UserFieldInfo info in todelete)
			{
				UserFieldListDB.Instance.DeleteUserFieldListByFieldId(info.ID);
				EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByFieldId(info.ID);
			}
		}
	}
}
