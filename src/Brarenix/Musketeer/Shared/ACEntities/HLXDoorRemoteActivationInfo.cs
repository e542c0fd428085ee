using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link that has an HLX panel act (arm, disarm, …) when a user passes a door.
	/// </summary>
	[Serializable]
	public class HLXDoorRemoteActivationInfo : BaseEntityInfo
	{
		public int HLXId;

		public int DoorId;

		public eRemoteActivationType eRemoteActivation;

		/// <summary>
		/// The zone or output the action concerns.
		/// </summary>
		public byte iZone;
	}
}
