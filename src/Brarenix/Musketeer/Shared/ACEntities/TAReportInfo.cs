using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A time-attendance report: its kind, its dates and whose attendance it covers.
	/// </summary>
	[Serializable]
	public class TAReportInfo : BaseEntityInfo
	{
		public eTAReportType eType;

		/// <summary>
		/// The first day of the report.
		/// </summary>
		public DateTime dtFrom;

		/// <summary>
		/// The last day of the report (included).
		/// </summary>
		public DateTime dtTo;

		/// <summary>
		/// The time group whose readers count, 0 for every reader.
		/// </summary>
		public int IdTimegroup;

		/// <summary>
		/// The department reported when no users are chosen, 0 for every user of time attendance.
		/// </summary>
		public int IdDepartment;

		/// <summary>
		/// The users reported; none means the department's.
		/// </summary>
		public int[] IdUsers = new int[0];
	}
}
