using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The daylight-saving settings of a network of panels. A network's settings are kept under the network's id.
	/// </summary>
	[Serializable]
	public class NetworksDaylightInfo : BaseEntityInfo
	{
		public bool bEnabled;

		/// <summary>
		/// When daylight-saving time begins and ends (the year is ignored).
		/// </summary>
		public DateTime dtStart;

		public DateTime dtEnd;

		/// <summary>
		/// How far the clocks go forward, in minutes.
		/// </summary>
		public int iOffsetMinutes = 60;

		/// <summary>
		/// The offset to add to standard time now: the daylight offset inside the period, none outside it.
		/// </summary>
		public TimeSpan GetTimespan()
		{
			return GetTimespan(DateTime.Now);
		}

		/// <summary>
		/// The offset to add to standard time at a moment. A period whose end comes before its start
		/// runs over the new year.
		/// </summary>
		public TimeSpan GetTimespan(DateTime at)
		{
			if (!bEnabled)
				return TimeSpan.Zero;
			DateTime start = new DateTime(at.Year, dtStart.Month, dtStart.Day).Add(dtStart.TimeOfDay);
			DateTime end = new DateTime(at.Year, dtEnd.Month, dtEnd.Day).Add(dtEnd.TimeOfDay);
			bool inside = start <= end ? at >= start && at < end : at >= start || at < end;
			return inside ? TimeSpan.FromMinutes(iOffsetMinutes) : TimeSpan.Zero;
		}
	}
}
