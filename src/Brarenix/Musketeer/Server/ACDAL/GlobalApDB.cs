/*
 * Keeps the global anti-passback zones in the GlobalAp table, looked up by id. Inserting always
 * stores a new zone, updating throws for a zone that is not stored, and deleting removes the row
 * by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The global anti-passback zones.
	/// </summary>
	public class GlobalApDB : BaseDB<GlobalApDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("GlobalAp") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("GlobalAp");
		}

		public GlobalApInfo GetGlobalApByID(int id)
		{
			return SelectById<GlobalApInfo>("GlobalAp", id);
		}

		/// <summary>
		/// Stores a new zone and returns its id.
		/// </summary>
		public int InsertGlobalAp(GlobalApInfo info)
		{
			// Any id the caller set is dropped, so the zone is stored as a new one and cannot
			// overwrite a stored zone.
			info.ID = 0;
			return Save("GlobalAp", info);
		}

		public void UpdateGlobalAp(GlobalApInfo info)
		{
			if (GetGlobalApByID(info.ID) == null)
				throw new ArgumentException("No global anti-passback zone " + info.ID);
			Save("GlobalAp", info);
		}

		public void DeleteGlobalAp(int id)
		{
			Delete("GlobalAp", "ID = @p0", id);
		}
	}
}
