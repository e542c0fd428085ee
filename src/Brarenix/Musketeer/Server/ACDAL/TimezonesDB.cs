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

		public TimezoneInfo GetTimezoneById(int id)
		{
			return SelectById<TimezoneInfo>("Timezones", id);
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
			return Save("Timezones", info);
		}

		public void UpdateTimezone(TimezoneInfo info)
		{
			if (!CheckTimeZone(info.ID))
				throw new ArgumentException("No time zone " + info.ID);
			Save("Timezones", info);
		}

		public void DeleteTimezone(int id)
		{
			Delete("Timezones", "ID = @p0", id);
		}
	}
}
