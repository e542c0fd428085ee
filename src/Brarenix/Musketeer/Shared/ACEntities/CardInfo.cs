using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A card (identification code) of a user.
	/// </summary>
	[Serializable]
	public class CardInfo : BaseEntityInfo
	{
		/// <summary>
		/// The code's slot in the panels.
		/// </summary>
		public int IdCardSlot;

		/// <summary>
		/// The slot of the user who holds the card.
		/// </summary>
		public int IdUserSlot;

		/// <summary>
		/// eCardType.
		/// </summary>
		public int eCardType;

		public ulong iCardCode;

		public int iSiteCode;

		public int iFacilityCodeSecond;

		public int iIssueNumber;
	}
}
