/*
 * Names the watchdog messages that can go with a server status.
 */
namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What a watchdog message reports.
	/// </summary>
	public enum eWathcdogMessageType
	{
		/// <summary>
		/// Value 0, the default a status without a message carries.
		/// </summary>
		Undefined,
		None,
		DbSchemaNeedUpgrade,
		OldSqlServerToUpgrade,
		Critical_LackOfRights,
		Critical_ServerInterfaceIsNotRunning,
		Critical_DbStructureIsOld_missin_rights,
		Critical_SqlUserDoesNotHaveEnoughRightToStartTheApplication,
		NO_RIGHT_TO_BACKUP_7,
		NO_EXPORT_RIGHTS_8
	}
}
