namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The history of operator actions in the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTHistoryOperatorActionsDB : BaseDB<DTHistoryOperatorActionsDB>
	{
	}
}
