using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A combination of events of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTEventCombinationsInfo : BaseEntityInfo
	{
	}
}
