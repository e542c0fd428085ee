using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A global anti-passback zone: one that spans the readers of several panels and networks.
	/// </summary>
	[Serializable]
	public class GlobalApInfo : BaseEntityInfo
	{
	}
}
