using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A vehicle manufacturer; tDesc is its name.
	/// </summary>
	[Serializable]
	public class VehicleManufactorInfo : BaseEntityInfo
	{
	}
}
