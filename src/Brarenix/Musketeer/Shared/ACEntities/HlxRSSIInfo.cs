using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The radio signal levels an HLX panel reports for its wireless devices.
	/// </summary>
	[Serializable]
	public class HlxRSSIInfo : BaseEntityInfo
	{
		public sbyte[] Zones = new sbyte[39];

		public sbyte[] Sirens = new sbyte[4];

		public sbyte[] Repeaters = new sbyte[4];

		public sbyte[] Keypads = new sbyte[4];
	}
}
