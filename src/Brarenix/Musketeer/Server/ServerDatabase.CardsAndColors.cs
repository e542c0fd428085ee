/*
 * Exposes card, site colour, company details and department data through the server database
 * class, with each method delegating to the matching singleton store (CardsDB, ColorDB,
 * CompanyDetailsDB or DepartmentDB). Every method first calls EnsureReadyAndTrack with its own
 * TrackNames tag, then makes the store call inside a try block. On an exception it logs through
 * RILCommonDebug.ErrorLog with the same tag and Resources.DDB, then returns a fallback. Read
 * methods may call themselves again once, depending on a caller comparison, and otherwise return
 * null. InsertCard returns 0, the mass inserts return null, and the void methods just return.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Server.ServerDatabase.TrackNames;
    public sealed partial class ServerDatabase :
        ACDAL.IServerDB,

        IAccessGrp,

        IGeneralCComm,
        IACComm,
        ICards,
        IDepartment,
        IDoors,
        IHasAlarm,
        IEmployees,
        IEvent,
        IHoliday,
        IMessage,
        INetworks,
        IPanels,
        IReaders,
        ITimeZone,
        IOperator,
        IAccReaderTZ,
        IProtocol,
        IAreaReader,
        IAccessArea,
        IStatusMap,
        ISiteCode,
        IInput,
        IOutput,
        IInputGroup,
        IOutputGroup,
        IInputPanel,
        IOutputPanel,
        ILinksPanel,
        ILinkAlarmPC,
        IAntipReader,
        IGlobalAp,
        ISlot,
        IDownload,
        IEmployeeUserField,
        IBackup,
        IRun,
        IColor,
        IUserField,
        IUserFieldList,
        ICompanyDetails,
        IPanelFilter,
        IAlarm,
        IViTraxServer,
        ICameraViTrax,
        ICameraOptions,
        ICameraSnapshots,
        IReaderAccess,
        IDoorWarning,

        INetworksDaylight,

        IEventFilter,

        IHlxPanel,
        IHlxAutomationSettings,
        IHlxMessage,
        IHlxZone,
        IHlxEnrollment,
        IHlxDelays,
        IHlxAutoArming,
        IHlxSirens,
        IHlxGeneralSecurity,
        IHlxExtendedOption,
        IHlxCommunication,
        IHlxGprs,
        IHlxPrivateReporting,
        IHlxCentralStation,
        IHlxMiscellaneous,
        IHlxProtocol,
        IHlxSecurity,
        IHlxEvent,

        IHLXACLink,
        IHLXACLinkVideoPopup,
        IHLXDoorRemoteActivation,
        IHLXReaderRemoteActivation,
        IUserGroupCarParking,
        IExtraAction,
        ITASchedule,
        ITAPayment,
        ITABreak,
        ITATimegroup,
        ITAReaders,
        ITAReport,
        ITAPreview,
        ITAEvents,
        ITADetails,
        IReaderRuleData,
        IReaderFormat,
        IReaderFormatRules,
        IUserCardAndCardGroup,
        ICardAutomations,
        ICardClubDesign,

        IUserStatus,
        IHikVisionServer,

        IHikVisionCamera,
        IInterlink,
        ICardDesignField,

        ITimeKeeper,
        ISite,

        ILprServer,
        IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region ICards Members

        /// <summary>
        /// Return the cards with users id
        /// </summary>
        /// <param name="usr">User Id</param>
        /// <returns>Cards array<br/>
        /// Index [0] the all cards with cardstatus will be User<br/>
        /// Index [1] all cards with cardstatus will be free and will be user
        /// </returns>
        public CardInfo[][] GetCardsFreeAndByUser(int usr)
        {
            // EnsureReadyAndTrack runs before the try, so anything it throws skips this method's
            // handler and reaches the caller directly. The same holds in every method below.
            EnsureReadyAndTrack(Resources.DId);
            try
            {
                // The jagged array from CardsDB is handed back unchanged, with no check on its
                // length or on null entries.
                return CardsDB.Instance.GetCardsFreeAndByUser(usr);
            }
            catch (Exception e)
            {
                // The first argument true and the fixed number are passed through to ErrorLog as
                // they stand; the tag matches the one given to EnsureReadyAndTrack above.
                RILCommonDebug.ErrorLog(e, true, Resources.DId, Resources.DDB, 2848);
                // Compares the callers at depths 1 and 2; when they differ, the method calls
                // itself once with the same argument, and when they match it returns null. The
                // nested call makes the same comparison, so whether it retries again depends on
                // what GetCallerFunction reports there. Every read method below uses this same
                // fallback.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsFreeAndByUser(usr) : null;
            }
        }

        /// <summary>
        /// Get all user cards
        /// </summary>
        /// <param name="flt">Card filter</param>
        /// <returns>Cards array</returns>
        public CardInfo[] GetCardsByUsers(CardFlt flt)
        {
            // The CardFlt filter goes to CardsDB untouched; this wrapper does no null or range
            // checks on it.
            EnsureReadyAndTrack(Resources.CCards);
            try
            {
                return CardsDB.Instance.GetCardsByUsers(flt);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CCards, Resources.DDB, 2862);
                // Retries with the same filter object, so a filter that caused the failure is sent
                // again unchanged.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByUsers(flt) : null;
            }
        }

        // Being internal, this cannot implicitly implement a public interface member, so only code
        // in the same assembly can call it. It shares the CAC tag with GetCardsByDownloadId, so
        // the two cannot be told apart by tag in tracking or logs.
        internal Dictionary<int, Dictionary<int, CardInfo>> GetCardsByPanelDownloadIds(IEnumerable<int> ids, int pdc)
        {
            EnsureReadyAndTrack(Resources.CAC);
            try
            {
                // Both the id sequence and pdc reach CardsDB unchanged. If ids is a lazy sequence,
                // a retry after a failure enumerates it a second time.
                return CardsDB.Instance.GetCardsByPanelDownloadIds(ids, pdc);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CAC, Resources.DDB,
                                      2876);
                // The caller receives either the nested dictionary from a retry or null, so it
                // must handle null before indexing by key.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByPanelDownloadIds(ids, pdc) : null;
            }
        }

        // Single-id form of the panel download lookup above; it takes the same pdc argument and
        // logs under the same CAC tag.
        internal CardInfo[] GetCardsByDownloadId(int id, int pdc)
        {
            EnsureReadyAndTrack(Resources.CAC);
            try
            {
                return CardsDB.Instance.GetCardsByDownloadId(id, pdc);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CAC, Resources.DDB,
                                      2890);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByDownloadId(id, pdc) : null;
            }
        }

        /// <summary>
        /// Get all facilities code by a card type
        /// </summary>
        /// <param name="card">Search type</param>
        /// <returns>Array of facility codes</returns>
        public int[] GetFacilityByCardType(eCardType card)
        {
            // The eCardType value is not validated here, so any enum value, including undefined
            // ones, reaches CardsDB.
            EnsureReadyAndTrack(Resources.CCard);
            try
            {
                return CardsDB.Instance.GetFacilityByCardType(card);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CCard, Resources.DDB, 2904);
                // A null result here means the lookup failed. It does not mean no facility codes
                // exist, which the store presumably reports as an array of some length.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFacilityByCardType(card) : null;
            }
        }

        /// <summary>
        /// Return all free cards
        /// </summary>
        /// <returns>Cards array</returns>
        public CardInfo[] GetFreeCards()
        {
            // Takes no input and returns every free card from CardsDB, tracked under the CAll tag.
            EnsureReadyAndTrack(Resources.CAll);
            try
            {
                return CardsDB.Instance.GetFreeCards();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CAll, Resources.DDB, 2918);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeCards() : null;
            }
        }



        /// <summary>
        /// Return all user cards
        /// </summary>
        /// <returns>Cards array</returns>
        public CardInfo[] GetUsedCards()
        {
            // Tracked and logged under CAUSed, which is separate from the CAll tag used by
            // GetFreeCards.
            EnsureReadyAndTrack(Resources.CAUSed);
            try
            {
                return CardsDB.Instance.GetUsedCards();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CAUSed, Resources.DDB, 2932);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetUsedCards() : null;
            }
        }

        /// <summary>
        /// Remove single card
        /// </summary>
        /// <param name="id">Card Id</param>
        public void DeleteCard(int id)
        {
            // Reports no outcome: the method returns normally whether the delete succeeded or an
            // exception was caught and logged.
            EnsureReadyAndTrack(Resources.Dcard);
            try
            {
                CardsDB.Instance.DeleteCard(id);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, and there is no retry, unlike the read
                // methods.
                RILCommonDebug.ErrorLog(e, true, Resources.Dcard, Resources.DDB, 2949);
            }
        }

        /// <summary>
        /// Removes more than one card
        /// </summary>
        /// <param name="ids">Card Ids to delete</param>
        public void DeleteCards(int[] ids)
        {
            // The whole ids array goes to CardsDB in a single call; null, empty or duplicate ids
            // are not handled here.
            EnsureReadyAndTrack(Resources.DACards);
            try
            {
                CardsDB.Instance.DeleteCards(ids);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.DACards, Resources.DDB, 2965);
            }
        }

        /// <summary>
        /// Adds a new card to the dabases
        /// </summary>
        /// <param name="info">Card data to add</param>
        /// <returns>0 on fail, Card id on success</returns>
        public int InsertCard(CardInfo info)
        {
            // The returned id comes straight from CardsDB.InsertCard, so any rule on its range
            // belongs to that store.
            EnsureReadyAndTrack(Resources.IcrdData);
            try
            {
                return CardsDB.Instance.InsertCard(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.IcrdData, Resources.DDB, 2981);
                // 0 is the failure value, so callers compare the result with 0 to detect an insert
                // that threw.
                return 0;
            }
        }

        /// <summary>
        /// Adds more then one cards to the database and asociate it with access group
        /// </summary>
        /// <param name="cards">Cards to add</param>
        /// <param name="accgrp">Access groups Id for all cards</param>
        /// <returns>Added cards data</returns>
        public CardInfo[] MassInsertCardsWithAccGrp(CardInfo[] cards, int accgrp)
        {
            // The single accgrp id is applied to every card in the array, for example ten cards
            // with accgrp 5 are all sent with group 5.
            EnsureReadyAndTrack(Resources.Iacard);
            try
            {
                return CardsDB.Instance.MassInsertCardsWithAccGrp(cards, accgrp);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Iacard,
                                      Resources.DDB, 2998);
                // Insert methods never retry, so a failed mass insert is not attempted a second
                // time. The caller gets null and cannot tell which cards, if any, were stored.
                return null;
            }
        }

        /// <summary>
        /// Adds more then one cards to the database
        /// </summary>
        /// <param name="cards">Cards array to add</param>
        /// <returns>Added cards data</returns>
        public CardInfo[] MassInsertCards(CardInfo[] cards)
        {
            // Same flow as MassInsertCardsWithAccGrp, but without an access group argument.
            EnsureReadyAndTrack(Resources.Iacards);
            try
            {
                return CardsDB.Instance.MassInsertCards(cards);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Iacards,
                                      Resources.DDB, 3015);
                return null;
            }
        }

        /// <summary>
        /// Update a single card with the info parameter
        /// </summary>
        /// <param name="info">Card id and data to update</param>
        public void UpdateCard(CardInfo info)
        {
            // Failures are logged and swallowed, so a caller sees an update that threw the same as
            // one that succeeded.
            EnsureReadyAndTrack(Resources.Ucard);
            try
            {
                CardsDB.Instance.UpdateCard(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Ucard, Resources.DDB, 3032);
            }
        }

        // Bulk form of UpdateCard: the whole array goes to CardsDB in one call, with the same
        // log-and-return handling on failure.
        public void MassUpdateCards(CardInfo[] infos)
        {
            EnsureReadyAndTrack(Resources.Uacards);
            try
            {
                CardsDB.Instance.MassUpdateCards(infos);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Uacards,
                                      Resources.DDB, 3048);
            }
        }

        /// <summary>
        /// Mark a cards as shown actions
        /// </summary>
        /// <param name="cardids">Card ids collention</param>
        public void MarkCardsAsShown(int[] cardids, int automationid)
        {
            // Both cardids and automationid are passed to CardsDB unchanged; the automation id is
            // part of the store call.
            EnsureReadyAndTrack(Resources.Macards);
            try
            {
                CardsDB.Instance.MarkCardsAsShown(cardids, automationid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Macards,
                    Resources.DDB, 3064);
            }
        }

        #endregion

        #region IColor Members

        /// <summary>
        /// Updates a site colors seetings
        /// </summary>
        /// <param name="info">Color data</param>
        public void UpdateColor(ColorInfo info)
        {
            // Writes the colour settings through the ColorDB singleton; an exception is logged and
            // the method returns normally.
            EnsureReadyAndTrack(Resources.Ucolor);
            try
            {
                ColorDB.Instance.UpdateColor(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.Ucolor, Resources.DDB, 3079);
            }
        }

        /// <summary>
        /// Returns the site Colors settings
        /// </summary>
        /// <returns>Colors settings</returns>
        public ColorInfo GetColor()
        {
            // Reads the colour settings from ColorDB, which this class treats as a single object
            // rather than a list.
            EnsureReadyAndTrack(Resources.CClr);
            try
            {
                return ColorDB.Instance.GetColor();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CClr, Resources.DDB, 3092);
                // Null here comes only from a failed read whose retry was not taken or also
                // returned null.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetColor() : null;
            }
        }
        #endregion

        #region ICompanyDetails Members

        // Reads company details through the CompanyDetailsDB singleton, with the same retry or
        // null fallback as the card reads.
        public CompanyDetailsInfo GetCompanyDetails()
        {
            EnsureReadyAndTrack(Resources.CCD);
            try
            {
                return CompanyDetailsDB.Instance.GetCompanyDetails();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CCD, Resources.DDB, 3108);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCompanyDetails() : null;
            }
        }

        // Writes company details; like the other updates, a caught exception is only logged.
        public void UpdateCompanyDetails(CompanyDetailsInfo info)
        {
            EnsureReadyAndTrack(Resources.UCD);
            try
            {
                CompanyDetailsDB.Instance.UpdateCompanyDetails(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.UCD, Resources.DDB, 3125);
            }
        }

        #endregion

        #region IDepartment Members

        // The bVisitor flag is passed to DepartmentDB unchanged and is reused as is if the call
        // retries.
        public DepartmentInfo[] GetDepartment(bool bVisitor)
        {
            EnsureReadyAndTrack(Resources.CDep);
            try
            {
                return DepartmentDB.Instance.GetDepartment(bVisitor);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CDep, Resources.DDB, 3140);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartment(bVisitor) : null;
            }
        }

        // Returns one DepartmentInfo for the id. Null may come from the store itself or from the
        // failure path below, and this wrapper does not tell the two apart.
        public DepartmentInfo GetDepartmentById(int id)
        {
            EnsureReadyAndTrack(Resources.CDepId);
            try
            {
                return DepartmentDB.Instance.GetDepartmentById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CDepId, Resources.DDB, 3154);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartmentById(id) : null;
            }
        }

        // Returns department ids as ints, not DepartmentInfo objects, so callers resolve details
        // through GetDepartmentById.
        public int[] GetDepartmentsWithCards()
        {
            EnsureReadyAndTrack(Resources.CCdep);
            try
            {
                return DepartmentDB.Instance.GetDepartmentsWithCards();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, Resources.CCdep, Resources.DDB, 3168);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartmentsWithCards() : null;
            }
        }

        // Logged under the Ddep tag; the delete reports neither success nor failure to the caller.
        public void DeleteDepartment(int id)
        {
            EnsureReadyAndTrack(Resources.Ddep);
            try
            {
                DepartmentDB.Instance.DeleteDepartment(id);
            }
            catch (Exception e)
            {
                // The exception ends here; the caller gets a normal return even when the
                // department was not deleted.
                RILCommonDebug.ErrorLog(e, true, Resources.Ddep, Resources.DDB, 3185);

            }
        }
        #endregion
    }
}
