using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A scheduled maintenance action on the database: what, when next, and how often.
	/// </summary>
	[Serializable]
	public class BackupInfo : BaseEntityInfo
	{
		public eDataBaseAction eDataBaseAction;

		/// <summary>
		/// When the action runs next.
		/// </summary>
		public DateTime dtDataBaseAction;

		/// <summary>
		/// Days between two runs; 0 when the action is not scheduled.
		/// </summary>
		public int iPeriodDays;
	}
}
