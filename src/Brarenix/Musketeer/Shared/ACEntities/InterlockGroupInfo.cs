using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An interlock group of doors and outputs.
	/// </summary>
	[Serializable]
	public class InterlockGroupInfo : BaseEntityInfo
	{
		public int NetworkGroupID;

		public DateTime dtLockTime;

		public InterlockGroupDoorInfo[] InterlockGroupDoors = new InterlockGroupDoorInfo[0];
	}
}
