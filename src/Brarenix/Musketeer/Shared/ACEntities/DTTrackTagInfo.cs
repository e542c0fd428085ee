using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A tag of a track of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTTrackTagInfo : BaseEntityInfo
	{
	}
}
