namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The running status of the synchronisation with the TimeKeeper attendance database.
	/// </summary>
	public enum eTKStatus
	{
		Disabled = 0,
		Running = 1,
	}
}
