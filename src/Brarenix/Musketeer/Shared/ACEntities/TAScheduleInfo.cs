using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A time-attendance schedule: the working day it expects, and on which days of the week.
	/// </summary>
	[Serializable]
	public class TAScheduleInfo : BaseEntityInfo
	{
		/// <summary>
		/// True for a working schedule; a schedule that is not (leave, holidays) expects no hours.
		/// </summary>
		public bool bWork = true;

		/// <summary>
		/// When the working day starts (the time of day is used).
		/// </summary>
		public DateTime dtStart;

		/// <summary>
		/// When the working day ends (the time of day is used).
		/// </summary>
		public DateTime dtEnd;

		/// <summary>
		/// The days of the week the schedule works, Sunday first.
		/// </summary>
		public bool[] bDays = new bool[7];
	}
}
