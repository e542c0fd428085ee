using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The delays of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxDelaysDB : BaseDB<HlxDelaysDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxDelays", "bFromPanel INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The delays of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxDelaysInfo GetHlxDelaysInfo(int id)
		{
			return SelectById<HlxDelaysInfo>("HlxDelays", id) ?? new HlxDelaysInfo { ID = id };
		}

		/// <summary>
		/// Stores the delays of a panel (info.ID): isLoad is true when they were read from the panel,
		/// false when they were changed here and the panel does not hold them yet.
		/// </summary>
		public void UpdateHlxDelaysInfo(HlxDelaysInfo info, bool isLoad)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxDelays", info, "bFromPanel", isLoad ? 1 : 0);
		}
	}
}
