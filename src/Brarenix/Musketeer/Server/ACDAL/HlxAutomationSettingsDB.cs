using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The automation settings of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxAutomationSettingsDB : BaseDB<HlxAutomationSettingsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxAutomationSettings") }; }
		}

		/// <summary>
		/// The automation settings of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxAutomationSettingsInfo GetHlxAutomationSettingsInfo(int id)
		{
			return SelectById<HlxAutomationSettingsInfo>("HlxAutomationSettings", id) ?? new HlxAutomationSettingsInfo { ID = id };
		}

		/// <summary>
		/// Stores the automation settings of a panel (info.ID); the change is announced unless noevents.
		/// </summary>
		public void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info, bool noevents)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxAutomationSettings", info);
			if (!noevents)
				OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HlxSettings, EntityAction.Update));
		}
	}
}
