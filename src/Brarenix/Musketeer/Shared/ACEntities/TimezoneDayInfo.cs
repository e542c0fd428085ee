using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One interval of a time zone: the day it applies to and its start and end times.
	/// </summary>
	[Serializable]
	public class TimezoneDayInfo
	{
		/// <summary>
		/// The day, counted as the panels count them (the week days, then the holidays).
		/// </summary>
		public int eDay;

		/// <summary>
		/// Only hours and minutes are used.
		/// </summary>
		public DateTime tStart;

		public DateTime tEnd;
	}
}
