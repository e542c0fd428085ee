using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The zone bypass state an HLX panel reports, with its firmware and EEPROM versions.
	/// </summary>
	[Serializable]
	public class SystemBypassInfo : BaseEntityInfo
	{
		public SystemBypassInfo(int zoneNumber)
		{
			ZoneBypassed = new bool[zoneNumber];
		}

		/// <summary>
		/// The firmware version, e.g. 2.05 from the byte 0x25.
		/// </summary>
		public float FirmVersion;

		public int SubVersion;

		public int EEPromVersion;

		/// <summary>
		/// One entry per zone, from zone 1: true when the zone is bypassed.
		/// </summary>
		public bool[] ZoneBypassed;
	}
}
