using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The lists of values of the user fields.
	/// </summary>
	public class UserFieldListDB : BaseDB<UserFieldListDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("UserFieldLists", "IdField INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("UserFieldLists");
		}

		public UserFieldListInfo[] GetUserFieldList()
		{
			return Select<UserFieldListInfo>("UserFieldLists");
		}

		/// <summary>
		/// The values of one field's list.
		/// </summary>
		public UserFieldListInfo[] GetUserFieldListByField(int field)
		{
			return Select<UserFieldListInfo>("UserFieldLists", "IdField = @p0", field);
		}

		/// <summary>
		/// Stores a new value of a field's list and returns its id. The field must exist.
		/// </summary>
		public int InsertUserFieldList(UserFieldListInfo info)
		{
			if (UserFieldDB.Instance.GetUserFieldByFieldID(info.IdField) == null)
				throw new ArgumentException("No user field " + info.IdField);
			if (info.ID > 0 && SelectById<UserFieldListInfo>("UserFieldLists", info.ID) != null)
				info.ID = 0;
			return Save("UserFieldLists", info, "IdField", info.IdField);
		}

		/// <summary>
		/// Stores new values in one transaction and returns them with their ids. Their fields must exist.
		/// </summary>
		public UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos)
		{
			var fields = new HashSet<int>(UserFieldDB.Instance.GetUserFields().Select(f => f.ID));
			UserFieldListInfo missing = infos.FirstOrDefault(i => !fields.Contains(i.IdField));
			if (missing != null)
				throw new ArgumentException("No user field " + missing.IdField);
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					int next = NextId(con, "UserFieldLists");
					foreach (UserFieldListInfo info in infos)
					{
						info.ID = next++;
						Execute(con, "INSERT INTO UserFieldLists (ID, IdField, Data) VALUES (@p0, @p1, @p2)", info.ID, info.IdField, Serialize(info));
					}
				});
			}
			return infos;
		}

		public void UpdateUserFieldList(UserFieldListInfo info)
		{
			if (SelectById<UserFieldListInfo>("UserFieldLists", info.ID) == null)
				throw new ArgumentException("No user field value " + info.ID);
			Save("UserFieldLists", info, "IdField", info.IdField);
		}

		/// <summary>
		/// Deletes the values of every list.
		/// </summary>
		public void DeleteUserFieldList()
		{
			Delete("UserFieldLists", "1 = 1");
		}

		public void DeleteUserFieldListByID(int id)
		{
			Delete("UserFieldLists", "ID = @p0", id);
		}

		/// <summary>
		/// Deletes the values of one field's list.
		/// </summary>
		public void DeleteUserFieldListByFieldId(int id)
		{
			Delete("UserFieldLists", "IdField = @p0", id);
		}
	}
}
