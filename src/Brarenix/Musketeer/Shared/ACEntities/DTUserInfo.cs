using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A guard of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTUserInfo : BaseEntityInfo
	{
	}
}
