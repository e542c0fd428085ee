using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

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
		/// Stores a panel, new or changed; a new one gets the next free id. Returns the id. A panel
		/// not stored before is told as inserted (the changes of a stored one come from its network
		/// or through HlxUpdate).
		/// </summary>
		public int SaveHlxPanelInfo(AbstractHlxPanelInfo info)
		{
			bool stored = info.ID > 0 && GetHlxPanelInfo(info.ID) != null;
			int id = Save("HlxPanels", info);
			if (!stored)
				Changed(info, EntityAction.Insert);
			return id;
		}

		public void DeleteHlxPanelInfo(int id)
		{
			AbstractHlxPanelInfo info = GetHlxPanelInfo(id);
			Delete("HlxPanels", "ID = @p0", id);
			if (info != null)
				Changed(info, EntityAction.Delete);
		}

		private void Changed(AbstractHlxPanelInfo info, EntityAction action)
		{
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HlxPanel, action));
		}
	}
}
