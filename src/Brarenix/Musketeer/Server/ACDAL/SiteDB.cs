/*
 * Keeps sites as rows of the Sites table with no extra columns, so a site is read by id or with
 * all the others. Inserts clear the ID so that Save stores a new row and returns its id. Updates
 * throw ArgumentException for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The sites.
	/// </summary>
	public class SiteDB : BaseDB<SiteDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Sites") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Sites");
		}

		public SiteInfo[] GetSites()
		{
			return Select<SiteInfo>("Sites");
		}

		public SiteInfo GetSiteById(int id)
		{
			return SelectById<SiteInfo>("Sites", id);
		}

		public int InsertSite(SiteInfo info)
		{
			info.ID = 0;
			return Save("Sites", info);
		}

		public void UpdateSite(SiteInfo info)
		{
			if (SelectById<SiteInfo>("Sites", info.ID) == null)
				throw new ArgumentException("No site " + info.ID);
			Save("Sites", info);
		}

		public void DeleteSite(int id)
		{
			Delete("Sites", "ID = @p0", id);
		}
	}
}
