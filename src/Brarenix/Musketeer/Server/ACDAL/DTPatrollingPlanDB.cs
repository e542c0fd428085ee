namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The patrolling plans of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTPatrollingPlanDB : BaseDB<DTPatrollingPlanDB>
	{
	}
}
