using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The extended options of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxExtendedOptionDB : BaseDB<HlxExtendedOptionDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxExtendedOptions", "bFromPanel INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The extended options of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxExtendedOptionInfo GetHlxExtendedOptionInfo(int id)
		{
			return SelectById<HlxExtendedOptionInfo>("HlxExtendedOptions", id) ?? new HlxExtendedOptionInfo { ID = id };
		}

		/// <summary>
		/// Stores the extended options of a panel (info.ID): isLoad is true when they were read from the panel,
		/// false when they were changed here and the panel does not hold them yet.
		/// </summary>
		public void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info, bool isLoad)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxExtendedOptions", info, "bFromPanel", isLoad ? 1 : 0);
		}
	}
}
