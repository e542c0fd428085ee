using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One user's day in a time-attendance report: first entry, last exit and the time worked.
	/// </summary>
	[Serializable]
	public class TAPreviewInfo : BaseEntityInfo
	{
		public int IdReport;

		public int IdUser;

		/// <summary>
		/// The user's name when the report was made.
		/// </summary>
		public string tUser = string.Empty;

		public DateTime dtDate;

		/// <summary>
		/// The first entry of the day, the day itself when there is none.
		/// </summary>
		public DateTime dtIn;

		/// <summary>
		/// The last exit of the day, the day itself when there is none.
		/// </summary>
		public DateTime dtOut;

		/// <summary>
		/// The minutes between each entry and the exit that follows it.
		/// </summary>
		public int iMinutes;

		/// <summary>
		/// True when the user did not come on a working day.
		/// </summary>
		public bool bAbsent;
	}
}
