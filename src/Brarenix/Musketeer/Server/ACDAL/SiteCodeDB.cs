using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The site codes the readers accept.
	/// </summary>
	public class SiteCodeDB : BaseDB<SiteCodeDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("SiteCodes", "IdReader INTEGER NOT NULL", "eCardType INTEGER NOT NULL") }; }
		}

		public SiteCodeInfo[] GetSiteByReader(int rdr)
		{
			return Select<SiteCodeInfo>("SiteCodes", "IdReader = @p0", rdr);
		}

		/// <summary>
		/// The distinct site codes kept for a card type, in order.
		/// </summary>
		public int[] GetSiteCodesListByReaderType(eCardType crdtype)
		{
			return Select<SiteCodeInfo>("SiteCodes", "eCardType = @p0", (int)crdtype).Select(s => s.IdSiteCode).Distinct().OrderBy(s => s).ToArray();
		}

		public void DeleteSiteByReader(int rdr)
		{
			Delete("SiteCodes", "IdReader = @p0", rdr);
		}

		public void InsertSiteCode(SiteCodeInfo info)
		{
			info.ID = 0;
			Save("SiteCodes", info, "IdReader", info.IdReader, "eCardType", (int)info.eCardType);
		}
	}
}
