using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An item placed on a status map: an entity (door, input, output, panel, reader or another map) at a position.
	/// </summary>
	[Serializable]
	public class StatusMapItemInfo : BaseEntityInfo
	{
		public int IdStatusMap;

		/// <summary>
		/// The kind of the entity the item shows (as the client numbers it) and its id.
		/// </summary>
		public int iEntityType;

		public int IdEntity;

		public int iPosX;

		public int iPosY;

		/// <summary>
		/// The entity's last known state.
		/// </summary>
		public eInOutStatus eStatus;
	}
}
