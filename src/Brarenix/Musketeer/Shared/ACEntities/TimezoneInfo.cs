using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A time zone: its day intervals.
	/// </summary>
	[Serializable]
	public class TimezoneInfo : BaseEntityInfo
	{
		public List<TimezoneDayInfo> arrDays = new List<TimezoneDayInfo>();
	}
}
