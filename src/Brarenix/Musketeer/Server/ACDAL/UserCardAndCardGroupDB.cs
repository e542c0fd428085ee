/*
 * Keeps users' card-and-card groups as rows of one UserCardAndCardGroups table, using the BaseDB
 * helpers for every read and write. Insert and update both check for an existing row by id first,
 * then hand the group to Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The card-and-card groups of users.
	/// </summary>
	public class UserCardAndCardGroupDB : BaseDB<UserCardAndCardGroupDB>
	{
		protected override string[] Schema
		{
			// EntityTable gets no extra columns, so groups are read only all at once or by id.
			get { return new[] { EntityTable("UserCardAndCardGroups") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("UserCardAndCardGroups");
		}

		public UserCardAndCardGroupInfo[] GetUserCardAndCardGroups()
		{
			return Select<UserCardAndCardGroupInfo>("UserCardAndCardGroups");
		}

		/// <summary>
		/// Stores a new group and returns its id: the one it carries when that is free, else the next.
		/// </summary>
		public int InsertUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
		{
			// An id another group already holds is reset to 0, so Save gives the group the next
			// free id instead of overwriting that group.
			if (UserCardAndCardGroup.ID > 0 && SelectById<UserCardAndCardGroupInfo>("UserCardAndCardGroups", UserCardAndCardGroup.ID) != null)
				UserCardAndCardGroup.ID = 0;
			return Save("UserCardAndCardGroups", UserCardAndCardGroup);
		}

		public void UpdateUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
		{
			// Only a stored group can be updated; an unknown id throws ArgumentException.
			if (SelectById<UserCardAndCardGroupInfo>("UserCardAndCardGroups", UserCardAndCardGroup.ID) == null)
				throw new ArgumentException("No card-and-card group " + UserCardAndCardGroup.ID);
			Save("UserCardAndCardGroups", UserCardAndCardGroup);
		}

		public void DeleteUserCardAndCardGroup(int idUserCardAndCardGroup)
		{
			Delete("UserCardAndCardGroups", "ID = @p0", idUserCardAndCardGroup);
		}
	}
}
