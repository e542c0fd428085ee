using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The communication settings of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxCommunicationDB : BaseDB<HlxCommunicationDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxCommunication") }; }
		}

		/// <summary>
		/// The communication settings of a panel; empty ones when none are stored yet.
		/// </summary>
		public AbstractHlxCommunicationInfo GetHlxCommunicationInfo(int id)
		{
			return SelectById<AbstractHlxCommunicationInfo>("HlxCommunication", id) ?? new AbstractHlxCommunicationInfo { ID = id };
		}

		/// <summary>
		/// Stores the communication settings of a panel (info.ID); the change is announced unless noevents.
		/// </summary>
		public void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info, bool noevents)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxCommunication", info);
			if (!noevents)
				OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HlxSettings, EntityAction.Update));
		}
	}
}
