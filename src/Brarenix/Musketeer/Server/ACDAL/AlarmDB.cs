using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The alarms: events that links define as alarms, kept for the operators to see.
	/// </summary>
	public class AlarmDB : BaseDB<AlarmDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Alarms", "IdEvent INTEGER NOT NULL", "tPCName TEXT NOT NULL") }; }
		}

		/// <summary>
		/// Raises an alarm for an event, for the operators of one computer (empty for all): the
		/// event is marked as an alarm and the alarm stored.
		/// </summary>
		public AlarmInfo GetAlarmsLinkHandler(EventPanelInfo info, string tpc)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			EventDB.Instance.SetAlarm(info);
			var alarm = new AlarmInfo { EventInfo = info, tPCName = tpc ?? string.Empty, dtAlarm = DateTime.Now, tDesc = info.tDesc };
			Save("Alarms", alarm, "IdEvent", info.ID, "tPCName", alarm.tPCName);
			return alarm;
		}
	}
}
