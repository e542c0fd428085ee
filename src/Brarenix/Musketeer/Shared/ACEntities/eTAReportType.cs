using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of a time-attendance report.
	/// </summary>
	[Serializable]
	public enum eTAReportType
	{
		/// <summary>
		/// Each user's first entry, last exit and hours, day by day.
		/// </summary>
		Attendance,

		/// <summary>
		/// The working days on which a user did not come.
		/// </summary>
		Absence,

		/// <summary>
		/// Only the days that break the schedule: absent, late or leaving early.
		/// </summary>
		Exceptions
	}
}
