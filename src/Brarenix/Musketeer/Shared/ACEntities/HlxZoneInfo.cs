using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The configuration of one zone of an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxZoneInfo : BaseEntityInfo
	{
		/// <summary>
		/// The zone's type, as the panel numbers its zone types; 0 is an unused zone.
		/// </summary>
		public byte wZoneType;

		/// <summary>
		/// The partition the zone belongs to, from 1.
		/// </summary>
		public byte wPartition;
	}
}
