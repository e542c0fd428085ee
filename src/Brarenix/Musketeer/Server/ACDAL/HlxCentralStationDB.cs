using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The central-station settings of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxCentralStationDB : BaseDB<HlxCentralStationDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxCentralStation") }; }
		}

		/// <summary>
		/// The central-station settings of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxCentralStationInfo GetHlxCentralStationInfo(int id)
		{
			return SelectById<HlxCentralStationInfo>("HlxCentralStation", id) ?? new HlxCentralStationInfo { ID = id };
		}

		/// <summary>
		/// Stores the central-station settings of a panel (info.ID); the change is announced unless noevents.
		/// </summary>
		public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info, bool noevents)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxCentralStation", info);
			if (!noevents)
				OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HlxSettings, EntityAction.Update));
		}
	}
}
