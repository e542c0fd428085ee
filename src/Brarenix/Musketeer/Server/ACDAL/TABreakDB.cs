using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The breaks of the time-attendance schedules.
	/// </summary>
	public class TABreakDB : BaseDB<TABreakDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TABreaks", "IdSchedule INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TABreaks");
		}

		public TABreakInfo[] GetBreaks()
		{
			return Select<TABreakInfo>("TABreaks");
		}

		public TABreakInfo GetBreakById(int IdBreak)
		{
			return SelectById<TABreakInfo>("TABreaks", IdBreak);
		}

		/// <summary>
		/// The break of a schedule on one day (the break's iDay), or null.
		/// </summary>
		public TABreakInfo GetBreakBySchedule(int IdSchedule, byte eLevel)
		{
			return Select<TABreakInfo>("TABreaks", "IdSchedule = @p0", IdSchedule).FirstOrDefault(b => b.iDay == eLevel);
		}

		public TABreakInfo[] GetBreaksBySchedule(int IdSchedule)
		{
			return Select<TABreakInfo>("TABreaks", "IdSchedule = @p0", IdSchedule);
		}

		/// <summary>
		/// Stores a new break and returns its id: the one it carries when that is free, else the next.
		/// </summary>
		public int InsertBreak(TABreakInfo info)
		{
			if (info.ID > 0 && GetBreakById(info.ID) != null)
				info.ID = 0;
			return Save("TABreaks", info, "IdSchedule", info.IdSchedule);
		}

		public void UpdateBreak(TABreakInfo info)
		{
			if (GetBreakById(info.ID) == null)
				throw new ArgumentException("No break " + info.ID);
			Save("TABreaks", info, "IdSchedule", info.IdSchedule);
		}

		public void DeleteBreak(int IdBreak)
		{
			Delete("TABreaks", "ID = @p0", IdBreak);
		}

		/// <summary>
		/// Deletes the breaks of a schedule.
		/// </summary>
		internal void DeleteBreaksBySchedule(int IdSchedule)
		{
			Delete("TABreaks", "IdSchedule = @p0", IdSchedule);
		}
	}
}
