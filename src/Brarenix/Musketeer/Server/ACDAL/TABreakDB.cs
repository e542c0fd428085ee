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

		public TABreakInfo[] GetBreaks()
		{
			return Select<TABreakInfo>("TABreaks");
		}
	}
}
