using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A group of users sharing part of a car park: how many of its cars are in, out of how many allowed.
	/// </summary>
	[Serializable]
	public class UserGroupCarParkingInfo : BaseEntityInfo
	{
		/// <summary>
		/// The car park (access area) the group belongs to.
		/// </summary>
		public int iAccessAreaId;

		public int iCarParkingCurrCount;

		public int iCarParkingMaxCount;
	}
}
