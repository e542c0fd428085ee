using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An event of the guard-tour (DT) system's history.
	/// </summary>
	[Serializable]
	public class DTEventHistoryInfo : BaseEntityInfo
	{
	}
}
