using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An automation that tells the operator about cards: the cards it concerns are handed with it.
	/// </summary>
	[Serializable]
	public class CardAutomationInfo : BaseEntityInfo
	{
		/// <summary>
		/// The ids of the cards the automation concerns.
		/// </summary>
		public int[] IdCards = new int[0];

		/// <summary>
		/// The cards the automation concerns, filled only by the reads "with cards".
		/// </summary>
		public CardInfo[] Cards = new CardInfo[0];
	}
}
