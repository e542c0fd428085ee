using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The cards. A card with no user (IdEmpNum 0) is free.
	/// </summary>
	public class CardsDB : BaseDB<CardsDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("Cards", "IdEmpNum INTEGER NOT NULL", "eCardType INTEGER NOT NULL", "iSiteCode INTEGER NOT NULL"),
					"CREATE TABLE IF NOT EXISTS CardsShown (IdCard INTEGER NOT NULL, IdAutomation INTEGER NOT NULL, PRIMARY KEY (IdCard, IdAutomation))"
				};
			}
		}

		private int SaveCard(CardInfo info)
		{
			return Save("Cards", info, "IdEmpNum", info.IdEmpNum, "eCardType", info.eCardType, "iSiteCode", info.iSiteCode);
		}

		public CardInfo[] GetCards()
		{
			return Select<CardInfo>("Cards");
		}

		/// <summary>
		/// [0]: the cards of a user; [1]: the free cards and the user's cards.
		/// </summary>
		public CardInfo[][] GetCardsFreeAndByUser(int usr)
		{
			CardInfo[] mine = Select<CardInfo>("Cards", "IdEmpNum = @p0 AND @p0 <> 0", usr);
			return new[] { mine, Select<CardInfo>("Cards", "IdEmpNum = 0 OR IdEmpNum = @p0", usr) };
		}

		/// <summary>
		/// The cards of the users the filter lists.
		/// </summary>
		public CardInfo[] GetCardsByUsers(CardFlt flt)
		{
			var users = new HashSet<int>(flt.Users ?? new int[0]);
			return GetUsedCards().Where(c => users.Contains(c.IdEmpNum)).ToArray();
		}

		/// <summary>
		/// The distinct facility (site) codes of the cards of a type, in order.
		/// </summary>
		public int[] GetFacilityByCardType(eCardType card)
		{
			return Query(r => Convert.ToInt32(r["iSiteCode"]), "SELECT DISTINCT iSiteCode FROM Cards WHERE eCardType = @p0 ORDER BY iSiteCode", (int)card).ToArray();
		}

		public CardInfo[] GetFreeCards()
		{
			return Select<CardInfo>("Cards", "IdEmpNum = 0");
		}

		public CardInfo[] GetUsedCards()
		{
			return Select<CardInfo>("Cards", "IdEmpNum <> 0");
		}

		public void DeleteCard(int id)
		{
			DeleteCards(new[] { id });
		}

		public void DeleteCards(int[] ids)
		{
			foreach (int id in ids)
			{
				Delete("Cards", "ID = @p0", id);
				Execute("DELETE FROM CardsShown WHERE IdCard = @p0", id);
			}
		}

		/// <summary>
		/// Stores a new card; returns its id. A code that another card of the same type and site
		/// code has is refused.
		/// </summary>
		public int InsertCard(CardInfo info)
		{
			if (Select<CardInfo>("Cards", "eCardType = @p0 AND iSiteCode = @p1", info.eCardType, info.iSiteCode).Any(c => c.iCardCode == info.iCardCode))
				throw new ArgumentException("Card " + info.iCardCode + " exists already");
			info.ID = 0;
			return SaveCard(info);
		}

		/// <summary>
		/// Stores new cards and returns them with their ids.
		/// </summary>
		public CardInfo[] MassInsertCards(CardInfo[] cards)
		{
			foreach (CardInfo card in cards)
				InsertCard(card);
			return cards;
		}

		/// <summary>
		/// Stores new cards, each with the access group accgrp, and returns them with their ids.
		/// </summary>
		public CardInfo[] MassInsertCardsWithAccGrp(CardInfo[] cards, int accgrp)
		{
			foreach (CardInfo card in cards)
				card.IdAccessGroup = accgrp;
			return MassInsertCards(cards);
		}

		public void UpdateCard(CardInfo info)
		{
			if (SelectById<CardInfo>("Cards", info.ID) == null)
				throw new ArgumentException("No card " + info.ID);
			SaveCard(info);
		}

		public void MassUpdateCards(CardInfo[] infos)
		{
			foreach (CardInfo info in infos)
				UpdateCard(info);
		}

		/// <summary>
		/// Notes that a card automation has shown these cards.
		/// </summary>
		public void MarkCardsAsShown(int[] cardids, int automationid)
		{
			foreach (int id in cardids)
				Execute("INSERT OR IGNORE INTO CardsShown (IdCard, IdAutomation) VALUES (@p0, @p1)", id, automationid);
		}
	}
}
