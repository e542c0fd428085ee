using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A track of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTTrackInfo : BaseEntityInfo
	{
	}
}
