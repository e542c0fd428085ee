/*
 * Keeps the output groups, each tied to a panel by an IdPanel column beside the stored entity.
 * Deleting a group also removes its member rows through OutputPanelDB, which queues that group's
 * block for each member's panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The output groups of the panels.
	/// </summary>
	public class OutputGroupDB : BaseDB<OutputGroupDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("OutputGroups", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("OutputGroups");
		}

		public GroupInfo[] GetOutputGroups()
		{
			return Select<GroupInfo>("OutputGroups");
		}

		public GroupInfo GetOutputGroupsByID(int id)
		{
			return SelectById<GroupInfo>("OutputGroups", id);
		}

		public GroupInfo[] GetOutputGroupsByPanel(int pnl)
		{
			return Select<GroupInfo>("OutputGroups", "IdPanel = @p0", pnl);
		}

		/// <summary>
		/// Deletes a group and its members.
		/// </summary>
		public void DeleteOutputGroup(GroupInfo info)
		{
			Delete("OutputGroups", "ID = @p0", info.ID);
			OutputPanelDB.Instance.DeleteOutputPanelByGroup(info.ID);
		}

		public int InsertOutputGroup(GroupInfo info)
		{
			// Clearing the id makes Save store a new row instead of overwriting one under the
			// caller's id.
			info.ID = 0;
			return Save("OutputGroups", info, "IdPanel", info.IdPanel);
		}

		public void UpdateOutputGroup(GroupInfo info)
		{
			// An unknown id is refused, so an update never creates a group.
			if (GetOutputGroupsByID(info.ID) == null)
				throw new ArgumentException("No output group " + info.ID);
			Save("OutputGroups", info, "IdPanel", info.IdPanel);
		}
	}
}
