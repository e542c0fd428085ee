/*
 * Keeps, in the LinkAlarmPCs table, which client computer shows the alarms of which link and
 * panel. IdLink and IdPanel are columns for reading and deleting, while names are matched in
 * memory in any case. Inserts and updates share Store.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The client computers that show the alarms of panel links.
	/// </summary>
	public class LinkAlarmPCDB : BaseDB<LinkAlarmPCDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("LinkAlarmPCs", "IdLink INTEGER NOT NULL", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("LinkAlarmPCs");
		}

		/// <summary>
		/// The alarm links a client computer (name in any case) shows.
		/// </summary>
		public LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string name)
		{
			// Loads every row and compares tPCName case-insensitively, so "PC-1" matches "pc-1"; a
			// null name matches only rows whose name is null.
			return Select<LinkAlarmPCInfo>("LinkAlarmPCs").Where(l => string.Equals(l.tPCName, name, StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		public LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int id)
		{
			return Select<LinkAlarmPCInfo>("LinkAlarmPCs", "IdLink = @p0", id);
		}

		public LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int id, string name)
		{
			// Narrows by link in SQL first, then returns the first row whose name matches in any
			// case, or null.
			return GetLinksAlarmPCByLinkId(id).FirstOrDefault(l => string.Equals(l.tPCName, name, StringComparison.OrdinalIgnoreCase));
		}

		private int Store(LinkAlarmPCInfo info)
		{
			return Save("LinkAlarmPCs", info, "IdLink", info.IdLink, "IdPanel", info.IdPanel);
		}

		public int InsertLinkAlarmPC(LinkAlarmPCInfo info)
		{
			info.ID = 0;
			return Store(info);
		}

		public void UpdateLinkAlarmPC(LinkAlarmPCInfo info)
		{
			if (SelectById<LinkAlarmPCInfo>("LinkAlarmPCs", info.ID) == null)
				throw new ArgumentException("No alarm link " + info.ID);
			Store(info);
		}

		public void DeleteLinkAlarmPC(int alrm)
		{
			Delete("LinkAlarmPCs", "ID = @p0", alrm);
		}

		public void DeleteLinkAlarmPCByLinkId(int id)
		{
			Delete("LinkAlarmPCs", "IdLink = @p0", id);
		}

		public void DeleteLinkAlarmPCByPanel(int pnl)
		{
			Delete("LinkAlarmPCs", "IdPanel = @p0", pnl);
		}
	}
}
