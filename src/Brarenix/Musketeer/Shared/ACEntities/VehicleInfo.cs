using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A vehicle, known by its licence plate.
	/// </summary>
	[Serializable]
	public class VehicleInfo : BaseEntityInfo
	{
		public string tPlateNumber = string.Empty;

		public int IdVehicleType;

		/// <summary>
		/// The user the vehicle belongs to, 0 for none.
		/// </summary>
		public int UserId;
	}
}
