namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The patrols of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTPatrolDB : BaseDB<DTPatrolDB>
	{
	}
}
