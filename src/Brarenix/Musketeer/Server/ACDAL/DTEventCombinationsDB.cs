namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The event combinations of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTEventCombinationsDB : BaseDB<DTEventCombinationsDB>
	{
	}
}
