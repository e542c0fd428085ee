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
		ServerError
	}
}
