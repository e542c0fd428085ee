namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of the server's database connection as the server reports it.
	/// </summary>
	public enum eServerStatus
	{
		ConnectingSqlServer,
		Restoring,
		Running,
		RunningErrors,
		RightsError,
		ServerError,
		ACCS_STATUS_ATTENTION,
		ACCS_STATUS_IDENTIFY,
		ACCS_STATUS_IDLE,
		ACCS_STATUS_RECORDING,
		AppExit,
		Counter,
		ErrorOccurred,
		NEW_DBACTION,
		OpenConnectionFailed,
		PortAlreadyInUse,
		SS_Message_Server_Online,
		UnknownStatus,
	}
}
