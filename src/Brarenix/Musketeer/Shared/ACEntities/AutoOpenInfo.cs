using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A user whose passage opens a door and leaves it open (auto open).
	/// </summary>
	[Serializable]
	public class AutoOpenInfo : BaseEntityInfo
	{
		public int IdEmployee;
	}
}
