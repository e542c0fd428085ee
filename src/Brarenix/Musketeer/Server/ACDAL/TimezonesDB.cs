using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The time zones: the hours of each day of the week in which a rule holds.
	/// </summary>
	public class TimezonesDB : BaseDB<TimezonesDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Timezones") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Timezones");
		}

		public TimezoneInfo[] GetTimezones()
		{
			return Select<TimezoneInfo>("Timezones");
		}

		/// <summary>
		/// A time zone; an empty one (id 0, no intervals) when there is none of this id, as the
		/// networks read it to send a deleted time zone to the panels as cleared.
		/// </summary>
		public TimezoneInfo GetTimezoneById(int id)
		{
			return SelectById<TimezoneInfo>("Timezones", id) ?? new TimezoneInfo();
		}

		/// <summary>
		/// Whether a time zone with this id exists.
		/// </summary>
		public bool CheckTimeZone(int id)
		{
			return Scalar("SELECT 1 FROM Timezones WHERE ID = @p0", id) != null;
		}

		/// <summary>
		/// Stores a new time zone and returns its id: the one it carries when that is free, else the next.
		/// </summary>
		public int InsertTimezone(TimezoneInfo info)
		{
			if (info.ID > 0 && CheckTimeZone(info.ID))
				info.ID = 0;
			// Ids 1 and 2 are "never" and "always", which TimezoneChecker answers without a row:
			// a stored zone starts at 3.
			if (info.ID <= 0)
				info.ID = Math.Max(3, Convert.ToInt32(Scalar("SELECT IFNULL(MAX(ID), 0) + 1 FROM Timezones")));
			int id = Save("Timezones", info);
			QueueForPanels(id);
			return id;
		}

		public void UpdateTimezone(TimezoneInfo info)
		{
			if (!CheckTimeZone(info.ID))
				throw new ArgumentException("No time zone " + info.ID);
			Save("Timezones", info);
			QueueForPanels(info.ID);
		}

		/// <summary>
		/// Deletes a time zone; the panels are sent it cleared.
		/// </summary>
		public void DeleteTimezone(int id)
		{
			if (Delete("Timezones", "ID = @p0", id) > 0)
				QueueForPanels(id);
		}

		/// <summary>
		/// Queues a time zone for every panel (not for the extension boards of an AC-825): one job
		/// for each of its four frames of two days (the week days, then the holidays), which the
		/// network builds from the stored time zone when it sends it.
		/// </summary>
		private static void QueueForPanels(int id)
		{
			foreach (BasePanelInfo panel in PanelsDB.Instance.GetPanels().Where(p => !(p is PanelExt825Info)))
				DownloadDB.Instance.InsertPanelDownloads(panel.ID,
					Enumerable.Range(1, 4).Select(frame => new DownloadInfo(0, 0, AC215Commands.UpdateTimezone, id, frame, 0)).ToArray());
		}
	}
}
