using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A break of a time-attendance schedule.
	/// </summary>
	[Serializable]
	public class TABreakInfo : BaseEntityInfo
	{
		public int IdSchedule;

		public byte iDay;

		public DateTime dtFrom;

		public DateTime dtTo;
	}
}
