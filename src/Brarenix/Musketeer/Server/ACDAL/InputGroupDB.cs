using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The input groups. A group's id is its number, which InOutPanelInfo.IdInOutGroup names.
	/// </summary>
	public class InputGroupDB : BaseDB<InputGroupDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("InputGroups", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("InputGroups");
		}

		public GroupInfo[] GetInputGroups()
		{
			return Select<GroupInfo>("InputGroups");
		}

		public GroupInfo GetInputGroupsByID(int id)
		{
			return SelectById<GroupInfo>("InputGroups", id);
		}

		/// <summary>
		/// The groups of a panel, and the groups that inputs of the panel belong to.
		/// </summary>
		public GroupInfo[] GetInputGroupsByPanel(int pnl)
		{
			var used = new HashSet<int>(InputPanelDB.Instance.GetInputPanelByPanel(pnl).Select(r => r.IdInOutGroup));
			return GetInputGroups().Where(g => g.IdPanel == pnl || used.Contains(g.ID)).ToArray();
		}

		/// <summary>
		/// Stores a new group (ID 0: the next free number) and returns its number.
		/// </summary>
		public int InsertInputGroup(GroupInfo info)
		{
			if (info.ID > 0 && GetInputGroupsByID(info.ID) != null)
				throw new ArgumentException("Input group " + info.ID + " exists already");
			if (info.ID <= 0)
				info.ID = GetFreeID();
			Save("InputGroups", info, "IdPanel", info.IdPanel);
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.InputGroup, EntityAction.Insert));
			return info.ID;
		}

		public void UpdateInputGroup(GroupInfo info)
		{
			if (GetInputGroupsByID(info.ID) == null)
				throw new ArgumentException("No input group " + info.ID);
			Save("InputGroups", info, "IdPanel", info.IdPanel);
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.InputGroup, EntityAction.Update));
		}

		/// <summary>
		/// Deletes a group with its rows, and queues the groups of the panels it had inputs of.
		/// </summary>
		public void DeleteInputGroup(int id)
		{
			GroupInfo info = GetInputGroupsByID(id);
			Delete("InputGroups", "ID = @p0", id);
			InputPanelDB.Instance.DeleteInputPanelByGroup(id);
			if (info != null)
				OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.InputGroup, EntityAction.Delete));
		}
	}
}
