using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An access area: a place whose entrances and exits are readers; areas nest, and an area may
	/// be a car park.
	/// </summary>
	[Serializable]
	public class AccAreaInfo : BaseEntityInfo
	{
		/// <summary>
		/// The area this one lies in, 0 for none.
		/// </summary>
		public int IdParent;

		/// <summary>
		/// Whether the area is a car park.
		/// </summary>
		public bool IsParking;

		/// <summary>
		/// Whether a global anti-passback zone uses the area.
		/// </summary>
		public bool IsGlobalAp;

		/// <summary>
		/// The cars in the car park now, and how many it holds.
		/// </summary>
		public int iCarParkingCurrCounter;

		public int iCarParkingMaxCounter;

		/// <summary>
		/// The readers at the area's entrances and exits.
		/// </summary>
		public AreaReaderInfo[] AreaReaders = new AreaReaderInfo[0];

		/// <summary>
		/// Whether the car park counts each user group apart.
		/// </summary>
		public bool bCarParkingByGroup;

		public string tDescCarParking = string.Empty;

		public UserGroupCarParkingInfo[] UserGroupCarParkings = new UserGroupCarParkingInfo[0];
	}
}
