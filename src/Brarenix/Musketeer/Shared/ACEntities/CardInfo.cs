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

		/// <summary>
		/// The user (employee) who holds the card, 0 for a free card.
		/// </summary>
		public int IdEmpNum;

		/// <summary>
		/// The card's status (eCardStatus).
		/// </summary>
		public int wStatus;

		/// <summary>
		/// The access group given with the card, 0 for none.
		/// </summary>
		public int IdAccessGroup;

		public CardInfo()
		{
		}

		/// <summary>
		/// An empty code slot: the card slot to clear and the id of the download that clears it.
		/// </summary>
		public CardInfo(int idCardSlot, int id)
		{
			IdCardSlot = idCardSlot;
			ID = id;
		}

		/// <summary>
		/// When the card was last saved.
		/// </summary>
		public DateTime dtSaved;

		/// <summary>
		/// The credential type (eCardType).
		/// </summary>
		public byte CredentialType;

		/// <summary>
		/// Whether card numbers are shown in hexadecimal; the engine sets it from the settings.
		/// </summary>
		public static bool HexValue;
	}
}
