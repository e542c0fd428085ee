using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel shows dates; the value is sent as one byte.
	/// </summary>
	[Serializable]
	public enum eHlxDateFormat : byte
	{
		DayMonthYear,
		MonthDayYear
	}
}
