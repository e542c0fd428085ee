using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The card automations: each names the cards it tells the operator about, and remembers
	/// (CardsDB.MarkCardsAsShown) which of them it has shown.
	/// </summary>
	public class CardAutomationsDB : BaseDB<CardAutomationsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CardAutomations") }; }
		}

		public CardAutomationInfo[] GetCardAutomations()
		{
			return Select<CardAutomationInfo>("CardAutomations");
		}

		public CardAutomationInfo GetCardAutomationById(int id)
		{
			return SelectById<CardAutomationInfo>("CardAutomations", id);
		}

		/// <summary>
		/// The automations with their cards that still exist; with exceptShown, without the cards
		/// they have shown already, and only the automations that have a card left.
		/// </summary>
		public CardAutomationInfo[] GetCardAutomationsWithCards(bool exceptShown)
		{
			var result = new List<CardAutomationInfo>();
			foreach (CardAutomationInfo info in GetCardAutomations())
			{
				HashSet<int> shown = exceptShown ? CardsDB.Instance.GetCardsShown(info.ID) : new HashSet<int>();
				info.Cards = (info.IdCards ?? new int[0]).Where(id => !shown.Contains(id))
					.Select(id => CardsDB.Instance.GetCardById(id)).Where(c => c != null).ToArray();
				if (!exceptShown || info.Cards.Length > 0)
					result.Add(info);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Stores a new automation and returns its id.
		/// </summary>
		public int InsertCardAutomation(CardAutomationInfo info)
		{
			info.ID = 0;
			return Store(info);
		}

		public void UpdateCardAutomation(CardAutomationInfo info)
		{
			if (GetCardAutomationById(info.ID) == null)
				throw new ArgumentException("No card automation " + info.ID);
			Store(info);
		}

		/// <summary>
		/// Stores an automation without the cards a read filled in.
		/// </summary>
		private int Store(CardAutomationInfo info)
		{
			CardInfo[] cards = info.Cards;
			info.Cards = new CardInfo[0];
			try
			{
				return Save("CardAutomations", info);
			}
			finally
			{
				info.Cards = cards;
			}
		}

		public void DeleteCardAutomation(int id)
		{
			Delete("CardAutomations", "ID = @p0", id);
		}
	}
}
