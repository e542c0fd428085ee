using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A user whose passage opens a door and leaves it open (auto open).
	/// </summary>
	[Serializable]
	public class AutoOpenInfo : BaseEntityInfo
	{
		public int IdEmployee;

		public int OutputGroupID;

		public int[] Readers = new int[0];

		public int TimezoneID;

		/// <summary>
		/// How long the outputs stay open.
		/// </summary>
		public DateTime dtTimer;
	}
}
