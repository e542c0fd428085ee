using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A warning a client computer shows for a door.
	/// </summary>
	[Serializable]
	public class DoorWarningInfo : BaseEntityInfo
	{
		public int IdDoor;

		/// <summary>
		/// The client computer that shows the warning.
		/// </summary>
		public string tPCName = string.Empty;
	}
}
