using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A checkpoint tag of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTTagInfo : BaseEntityInfo
	{
	}
}
