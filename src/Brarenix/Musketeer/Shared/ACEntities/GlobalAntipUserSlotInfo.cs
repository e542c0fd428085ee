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

		/// <summary>
		/// The network and the hardware address of the panel of the reader.
		/// </summary>
		public int NetworkId;

		public int PanelIdHardware;

		public int ReaderNum;

		public byte Blocked;

		public DateTime Created = DateTime.Now;
	}
}
