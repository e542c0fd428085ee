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

		/// <summary>
		/// Backup: the folder the backup files go to, and the start of their names.
		/// </summary>
		public string tBackUpFolder = string.Empty;

		public string tFilePrefix = string.Empty;

		/// <summary>
		/// Export: the catalog exported to, and which events it keeps (access denied, access
		/// granted, the recorded events).
		/// </summary>
		public string tExportDBName = string.Empty;

		public bool bExportAccDenied;

		public bool bExportAccGrant;

		public bool bExportAccRecord;
	}
}
