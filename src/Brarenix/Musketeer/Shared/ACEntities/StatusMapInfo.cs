using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A status map: a picture with the doors, inputs, outputs and panels placed on it. Maps nest: a map has a parent map (0 for a top map).
	/// </summary>
	[Serializable]
	public class StatusMapInfo : BaseEntityInfo
	{
		public int IdMapParent;

		/// <summary>
		/// The operator the map is for, 0 for every operator.
		/// </summary>
		public int IdOperator;

		/// <summary>
		/// The id of the map's background image, 0 for none.
		/// </summary>
		public int IdImage;

		/// <summary>
		/// The items on the map, filled by the reads that give a map's details.
		/// </summary>
		public StatusMapItemInfo[] Items = new StatusMapItemInfo[0];

		/// <summary>
		/// The maps under this one, filled by the reads that expand a map.
		/// </summary>
		public StatusMapInfo[] Children = new StatusMapInfo[0];
	}
}
