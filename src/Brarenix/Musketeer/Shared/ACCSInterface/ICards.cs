/*
 * Declares the WCF operations for access cards. Clients can check whether cards or ranges exist,
 * look cards up by id, by codes or by user, and list free or used cards. Cards can be inserted,
 * updated or deleted one at a time or in bulk, and marked as shown for an automation. Card
 * identity is spread over a ulong code, a site or facility number, a type byte and extra numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface ICards
	{
		/// <summary>
		/// Checks one card code with an int site.
		/// </summary>
		[OperationContract]
		bool CardExist(ulong card, int site);

		/// <summary>
		/// Takes an array of cards yet returns a single CardInfo.
		/// </summary>
		[OperationContract]
		CardInfo CardsExist(CardInfo[] cards);

		/// <summary>
		/// Here the site is a short and the type a byte; callers must narrow their values to fit.
		/// </summary>
		[OperationContract]
		bool CardRangeExist(byte card, short site, ulong from, ulong to);

		[OperationContract]
		CardInfo GetCardById(int id);

		/// <summary>
		/// The card type travels as a raw byte here, while GetFacilityByCardType takes the
		/// eCardType enum.
		/// </summary>
		[OperationContract]
		CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType, int iFacilityCodeSecond, int iIssueNumber);

		/// <summary>
		/// Checks quan cards starting from startID; all five card fields must match the same scheme
		/// used by GetCardByCodes.
		/// </summary>
		[OperationContract]
		bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode, int iFacilityCodeSecond, int iIssueNumber);

		[OperationContract]
		CardInfo[] GetCards();

		[OperationContract]
		CardInfo[] GetCardsByUser(int usr);

		/// <summary>
		/// Returns a jagged array, an array of CardInfo arrays, so callers must index the outer
		/// level first.
		/// </summary>
		[OperationContract]
		CardInfo[][] GetCardsFreeAndByUser(int usr);

		[OperationContract]
		CardInfo[] GetCardsByUsers(CardFlt flt);

		[OperationContract]
		int[] GetFacilityByCardType(eCardType card);

		[OperationContract]
		CardInfo[] GetFreeCards();

		[OperationContract]
		CardInfo[] GetUsedCards();

		[OperationContract]
		void DeleteCard(int id);

		[OperationContract]
		void DeleteCards(int[] ids);

		[OperationContract]
		int InsertCard(CardInfo info);

		/// <summary>
		/// Same as MassInsertCards but also takes an access group id; both return the resulting
		/// CardInfo array.
		/// </summary>
		[OperationContract]
		CardInfo[] MassInsertCardsWithAccGrp(CardInfo[] cards, int accgrp);

		[OperationContract]
		CardInfo[] MassInsertCards(CardInfo[] cards);

		[OperationContract]
		void UpdateCard(CardInfo info);

		[OperationContract]
		void MassUpdateCards(CardInfo[] infos);

		/// <summary>
		/// Takes an array of card ids and one automation id.
		/// </summary>
		[OperationContract]
		void MarkCardsAsShown(int[] cardids, int automationid);
	}
}
