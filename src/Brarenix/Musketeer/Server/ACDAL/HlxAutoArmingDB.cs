using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The automatic armings of the HLX panels.
	/// </summary>
	public class HlxAutoArmingDB : BaseDB<HlxAutoArmingDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxAutoArming", "IdPanel INTEGER NOT NULL") }; }
		}

		public HlxAutoArmingInfo[] GetHlxAutoArmingInfos(int pnlid)
		{
			return Select<HlxAutoArmingInfo>("HlxAutoArming", "IdPanel = @p0", pnlid);
		}

		/// <summary>
		/// Stores armings (one without an id is added); the change is announced unless noevent.
		/// </summary>
		public void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] info, bool noevent)
		{
			foreach (HlxAutoArmingInfo arming in info)
				Save("HlxAutoArming", arming, "IdPanel", arming.IdPanel);
			if (!noevent && info.Length > 0)
				OnEntityChanged(new EntitiesChangedEventArgs(info, EntityType.HlxSettings, EntityAction.Update));
		}
	}
}
