using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A record read from a guard-tour (DT) patrol reader.
	/// </summary>
	[Serializable]
	public class DTPatrolDataInfo : BaseEntityInfo
	{
	}
}
