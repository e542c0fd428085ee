using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The general security settings of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxGeneralSecurityDB : BaseDB<HlxGeneralSecurityDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxGeneralSecurity", "bFromPanel INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The general security settings of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxGeneralSecurityInfo GetHlxGeneralSecurityInfo(int id)
		{
			return SelectById<HlxGeneralSecurityInfo>("HlxGeneralSecurity", id) ?? new HlxGeneralSecurityInfo { ID = id };
		}
	}
}
