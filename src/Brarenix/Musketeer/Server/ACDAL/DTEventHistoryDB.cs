namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The event history of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTEventHistoryDB : BaseDB<DTEventHistoryDB>
	{
	}
}
