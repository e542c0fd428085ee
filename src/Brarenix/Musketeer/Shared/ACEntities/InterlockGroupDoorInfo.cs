using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A door of an interlock group and, optionally, the output that goes with it.
	/// </summary>
	[Serializable]
	public class InterlockGroupDoorInfo
	{
		public int DoorID;

		/// <summary>
		/// 0 when the door has no output in the group.
		/// </summary>
		public int IdOutput;
	}
}
