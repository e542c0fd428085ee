using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A slot of a panel: the number under which the panel keeps a card or a user.
	/// </summary>
	[Serializable]
	public class SlotInfo : BaseEntityInfo
	{
		public int IdPanel;

		/// <summary>
		/// The slot number in the panel.
		/// </summary>
		public int IdSlot;

		/// <summary>
		/// The card or user the slot holds.
		/// </summary>
		public int IdEntity;
	}
}
