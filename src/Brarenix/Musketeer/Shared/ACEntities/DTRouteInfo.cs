using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A patrol route of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTRouteInfo : BaseEntityInfo
	{
	}
}
