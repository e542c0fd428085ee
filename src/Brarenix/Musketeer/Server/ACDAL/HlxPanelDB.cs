using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The HLX alarm panels.
	/// </summary>
	public class HlxPanelDB : BaseDB<HlxPanelDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxPanels") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HlxPanels");
		}

		public AbstractHlxPanelInfo[] GetHlxPanelInfos()
		{
			return Select<AbstractHlxPanelInfo>("HlxPanels");
		}

		public AbstractHlxPanelInfo GetHlxPanelInfo(int id)
		{
			return SelectById<AbstractHlxPanelInfo>("HlxPanels", id);
		}

		/// <summary>
		/// Stores a panel, new or changed; a new one gets the next free id. Returns the id.
		/// </summary>
		public int SaveHlxPanelInfo(AbstractHlxPanelInfo info)
		{
			return Save("HlxPanels", info);
		}

		public void DeleteHlxPanelInfo(int id)
		{
			Delete("HlxPanels", "ID = @p0", id);
		}
	}
}
