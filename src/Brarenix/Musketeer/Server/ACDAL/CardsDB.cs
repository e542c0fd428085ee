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

		public override int GetFreeID()
		{
			return FreeId("Cards");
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

		public CardInfo GetCardById(int id)
		{
			return SelectById<CardInfo>("Cards", id);
		}

		public CardInfo[] GetCardsByUser(int usr)
		{
			return Select<CardInfo>("Cards", "IdEmpNum = @p0", usr);
		}

		/// <summary>
		/// Whether a card has this code and site code.
		/// </summary>
		public bool CardExist(ulong card, int site)
		{
			return Select<CardInfo>("Cards", "iSiteCode = @p0", site).Any(c => c.iCardCode == card);
		}

		/// <summary>
		/// Whether a card of a type and site code has a code from from to to.
		/// </summary>
		public bool CardRangeExist(byte card, short site, ulong from, ulong to)
		{
			return Select<CardInfo>("Cards", "eCardType = @p0 AND iSiteCode = @p1", (int)card, (int)site).Any(c => c.iCardCode >= from && c.iCardCode <= to);
		}

		/// <summary>
		/// The first of the cards whose code (with its type, site code, second facility code and
		/// issue number) a stored card has already, or null.
		/// </summary>
		public CardInfo CardsExist(CardInfo[] cards)
		{
			return cards.FirstOrDefault(c => GetCardByCodes(c.iCardCode, c.iSiteCode, (byte)c.eCardType, c.iFacilityCodeSecond, c.iIssueNumber) != null);
		}

		/// <summary>
		/// The card of a code, or null.
		/// </summary>
		public CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType, int iFacilityCodeSecond, int iIssueNumber)
		{
			return Select<CardInfo>("Cards", "eCardType = @p0 AND iSiteCode = @p1", (int)eCardType, sitecode)
				.FirstOrDefault(c => c.iCardCode == cardcode && c.iFacilityCodeSecond == iFacilityCodeSecond && c.iIssueNumber == iIssueNumber);
		}

		/// <summary>
		/// Whether no card has one of the quan codes from startID on.
		/// </summary>
		public bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode, int iFacilityCodeSecond, int iIssueNumber)
		{
			ulong last = startID + (ulong)Math.Max(quan - 1, 0);
			return !Select<CardInfo>("Cards", "eCardType = @p0 AND iSiteCode = @p1", (int)eCardType, iSiteCode)
				.Any(c => c.iCardCode >= startID && c.iCardCode <= last && c.iFacilityCodeSecond == iFacilityCodeSecond && c.iIssueNumber == iIssueNumber);
		}

		/// <summary>
		/// A card with the slots that a panel keeps it and its user under (0 for none), or null.
		/// </summary>
		public CardInfo GetCardByPanel(int id, int pnlid)
		{
			CardInfo card = GetCardById(id);
			if (card == null)
				return null;
			card.IdCardSlot = SlotDB.Instance.GetSlotCardById(card.ID, pnlid);
			card.IdUserSlot = card.IdEmpNum == 0 ? 0 : SlotDB.Instance.GetSlotUserById(card.IdEmpNum, pnlid);
			return card;
		}

		/// <summary>
		/// The card a panel keeps in a card slot, with its slots, or null: the slot first, as the
		/// engine asks it.
		/// </summary>
		public CardInfo GetCardByPanelAndSlot(int slot, int pnlid)
		{
			int id = SlotDB.Instance.GetCardIdBySlot(slot, pnlid);
			return id == 0 ? null : GetCardByPanel(id, pnlid);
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

		/// <summary>
		/// Deletes cards; each panel that kept one is sent its slot cleared.
		/// </summary>
		public void DeleteCards(int[] ids)
		{
			foreach (int id in ids)
			{
				Delete("Cards", "ID = @p0", id);
				Execute("DELETE FROM CardsShown WHERE IdCard = @p0", id);
				QueueCard(id, true);
			}
		}

		/// <summary>
		/// Queues a card for each panel that keeps it in a slot: the card again, which the network
		/// reads as GetCardByPanel gives it, or, for a card deleted, its slot cleared (and freed).
		/// </summary>
		private static void QueueCard(int card, bool deleted)
		{
			foreach (SlotInfo slot in SlotDB.Instance.GetSlotCards().Where(s => s.IdEntity == card))
			{
				if (deleted)
					SlotDB.Instance.DeleteSlotCard(slot);
				DownloadDB.Instance.InsertPanelDownloads(slot.IdPanel,
					new DownloadInfo(0, 0, deleted ? AC215Commands.DeleteIdCode : AC215Commands.UpdateIdCodes1, card, slot.IdSlot, 0));
			}
		}

		/// <summary>
		/// Stores a new card; returns its id. A code that another card of the same type and site
		/// code has is refused.
		/// </summary>
		public int InsertCard(CardInfo info)
		{
			info.ID = 0;
			RefuseDuplicate(info);
			return SaveCard(info);
		}

		/// <summary>
		/// Refuses a card whose code another card of the same type and site code has.
		/// </summary>
		private void RefuseDuplicate(CardInfo info)
		{
			if (Select<CardInfo>("Cards", "eCardType = @p0 AND iSiteCode = @p1", info.eCardType, info.iSiteCode).Any(c => c.iCardCode == info.iCardCode && c.ID != info.ID))
				throw new ArgumentException("Card " + info.iCardCode + " exists already");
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

		/// <summary>
		/// Stores a card's settings and queues it for the panels that keep it; a card that does not
		/// exist, or a code another card has, is refused.
		/// </summary>
		public void UpdateCard(CardInfo info)
		{
			if (SelectById<CardInfo>("Cards", info.ID) == null)
				throw new ArgumentException("No card " + info.ID);
			RefuseDuplicate(info);
			SaveCard(info);
			QueueCard(info.ID, false);
		}

		public void MassUpdateCards(CardInfo[] infos)
		{
			foreach (CardInfo info in infos)
				UpdateCard(info);
		}

		/// <summary>
		/// A download row, read from the Downloads table (rows kept as DownloadInfo in Data); null
		/// when there is no such row or no such table yet.
		/// </summary>
		private DownloadInfo GetDownload(int id)
		{
			if (Scalar("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = 'Downloads'") == null)
				return null;
			return Select<DownloadInfo>("Downloads", "ID = @p0", id).FirstOrDefault();
		}

		/// <summary>
		/// The cards a download row of panel pdc sends, by card id: the row's record and its
		/// MassIds, as card ids. Empty when the row is not one of that panel.
		/// </summary>
		private Dictionary<int, CardInfo> GetCardsOfDownload(int id, int pdc)
		{
			var cards = new Dictionary<int, CardInfo>();
			DownloadInfo row = GetDownload(id);
			if (row == null || row.IdPanel != pdc)
				return cards;
			foreach (int card in new[] { row.IdRecord }.Concat(row.MassIds ?? new int[0]).Where(c => c > 0).Distinct())
			{
				CardInfo info = SelectById<CardInfo>("Cards", card);
				if (info != null)
					cards[card] = info;
			}
			return cards;
		}

		/// <summary>
		/// The cards that download row id of panel pdc sends.
		/// </summary>
		public CardInfo[] GetCardsByDownloadId(int id, int pdc)
		{
			return GetCardsOfDownload(id, pdc).Values.ToArray();
		}

		/// <summary>
		/// The cards that each of the download rows ids of panel pdc sends: by row id, then by card id.
		/// </summary>
		public Dictionary<int, Dictionary<int, CardInfo>> GetCardsByPanelDownloadIds(IEnumerable<int> ids, int pdc)
		{
			var result = new Dictionary<int, Dictionary<int, CardInfo>>();
			foreach (int id in ids.Distinct())
				result[id] = GetCardsOfDownload(id, pdc);
			return result;
		}

		/// <summary>
		/// The cards that a card automation has shown.
		/// </summary>
		internal HashSet<int> GetCardsShown(int automationid)
		{
			return new HashSet<int>(Query(r => Convert.ToInt32(r["IdCard"]), "SELECT IdCard FROM CardsShown WHERE IdAutomation = @p0", automationid));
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
