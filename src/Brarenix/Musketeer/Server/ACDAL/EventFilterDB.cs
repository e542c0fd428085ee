using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The event filters: the panels whose events a client computer does not show.
	/// </summary>
	public class EventFilterDB : BaseDB<EventFilterDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("EventFilters", "IdPanel INTEGER NOT NULL", "tPCName TEXT NOT NULL") }; }
		}

		/// <summary>
		/// The filters of a computer (names match without regard to case).
		/// </summary>
		public EventFilterInfo[] GetEventFilters(string pcname)
		{
			return Select<EventFilterInfo>("EventFilters", "tPCName = @p0 COLLATE NOCASE", pcname ?? string.Empty);
		}

		public void DeleteEventFilter(int pnlid, string pcname)
		{
			Delete("EventFilters", "IdPanel = @p0 AND tPCName = @p1 COLLATE NOCASE", pnlid, pcname ?? string.Empty);
		}

		/// <summary>
		/// Stores a filter; a computer has one filter per panel, so a former one is replaced.
		/// </summary>
		public void InsertEventFilter(EventFilterInfo info)
		{
			DeleteEventFilter(info.IdPanel, info.tPCName);
			info.ID = 0;
			Save("EventFilters", info, "IdPanel", info.IdPanel, "tPCName", info.tPCName ?? string.Empty);
		}
	}
}
