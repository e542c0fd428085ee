using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A user's global anti-passback state at a reader.
	/// </summary>
	[Serializable]
	public class GlobalAntipUserSlotInfo : BaseEntityInfo
	{
		public int UserSlot;

		public int ReaderNum;

		public byte Blocked;

		public DateTime Created = DateTime.Now;
	}
}
