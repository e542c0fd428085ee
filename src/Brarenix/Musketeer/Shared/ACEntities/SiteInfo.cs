using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A site: a place (building, branch) that the system's entities belong to.
	/// </summary>
	[Serializable]
	public class SiteInfo : BaseEntityInfo
	{
	}
}
