using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A network of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTNetworksInfo : BaseEntityInfo
	{
	}
}
