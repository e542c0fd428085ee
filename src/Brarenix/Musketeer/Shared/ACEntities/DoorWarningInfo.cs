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

		/// <summary>
		/// Whether the warning pops up on the client computer.
		/// </summary>
		public bool bPopupEnabled;
	}
}
