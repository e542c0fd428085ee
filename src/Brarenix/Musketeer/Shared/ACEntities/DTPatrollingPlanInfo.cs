using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A patrolling plan of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTPatrollingPlanInfo : BaseEntityInfo
	{
	}
}
