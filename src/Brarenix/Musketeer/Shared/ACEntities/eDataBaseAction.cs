namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A maintenance action on the database.
	/// </summary>
	public enum eDataBaseAction
	{
		/// <summary>A backup the operator asked for; also the action of the backup schedule.</summary>
		Backup,
		/// <summary>A backup the schedule started.</summary>
		Backuping,
		/// <summary>The scheduled deletion of old events.</summary>
		ClearOldEvents,
		/// <summary>The scheduled export to another catalog.</summary>
		DbExport,
		Exporting,
		Importing,
		ImportingEarlierDB,
		ImportingOldDB,
		Clearing,
		ClearingEvents,
		Shrinking,
		Copying,
		Restart,
		Disconnected
	}
}
