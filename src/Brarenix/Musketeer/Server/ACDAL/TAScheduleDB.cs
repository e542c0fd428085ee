/*
 * Stores the time-attendance schedules in their own table, with a bWork column so the working ones
 * can be picked out in the query, and removes a schedule's breaks and payment rates when the
 * schedule is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The time-attendance schedules.
	/// </summary>
	public class TAScheduleDB : BaseDB<TAScheduleDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TASchedules", "bWork INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TASchedules");
		}

		public TAScheduleInfo[] GetSchedule()
		{
			return Select<TAScheduleInfo>("TASchedules");
		}

		/// <summary>
		/// The working schedules.
		/// </summary>
		public TAScheduleInfo[] GetScheduleWork()
		{
			return Select<TAScheduleInfo>("TASchedules", "bWork = 1");
		}

		public TAScheduleInfo GetScheduleById(int IdSchedule)
		{
			return SelectById<TAScheduleInfo>("TASchedules", IdSchedule);
		}

		public int InsertSchedule(TAScheduleInfo info)
		{
			// An id that another schedule already holds is reset to 0, so the schedule is stored
			// under the next free id.
			if (info.ID > 0 && GetScheduleById(info.ID) != null)
				info.ID = 0;
			// bWork goes in as 1 or 0, the value the filter in GetScheduleWork looks for.
			return Save("TASchedules", info, "bWork", info.bWork ? 1 : 0);
		}

		public void UpdateSchedule(TAScheduleInfo info)
		{
			if (GetScheduleById(info.ID) == null)
				throw new ArgumentException("No schedule " + info.ID);
			Save("TASchedules", info, "bWork", info.bWork ? 1 : 0);
		}

		/// <summary>
		/// Deletes a schedule with its breaks and payment rates.
		/// </summary>
		public void DeleteSchedule(int IdSchedule)
		{
			Delete("TASchedules", "ID = @p0", IdSchedule);
			// Breaks and rates point to the schedule only by IdSchedule, so they are deleted here
			// along with it.
			TABreakDB.Instance.DeleteBreaksBySchedule(IdSchedule);
			TAPaymentDB.Instance.DeletePaymentsBySchedule(IdSchedule);
		}
	}
}
