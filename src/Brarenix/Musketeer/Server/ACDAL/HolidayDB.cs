/*
 * Reads the holiday rows kept in the Holidays table and narrows them in memory to those marked
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The holidays.
	/// </summary>
	public class HolidayDB : BaseDB<HolidayDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Holidays") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Holidays");
		}

		public HolidayInfo[] GetHolidays()
		{
			return Select<HolidayInfo>("Holidays");
		}

		/// <summary>
		/// The holidays in force.
		/// </summary>
		public HolidayInfo[] GetHolidaysEnabled()
		{
			// The filter runs in memory over every row GetHolidays returns; an empty table gives
			// an empty array.
			return GetHolidays().Where(h => h.bEnabled).ToArray();
		}
	}
}
