using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The time zone in which a vehicle access group may pass a licence-plate camera.
	/// </summary>
	[Serializable]
	public class VehicleAccessGrpCameraTZInfo : BaseEntityInfo
	{
		public int IdAccessGroup;

		public int IdLPRCamera;

		public int IdTimeZone;
	}
}
