/*
 * Serves card club designs, card design field layouts and card records to callers of
 * ServerDatabase by forwarding each request to the shared BaseDB<T>.Instance of CardClubDesignDB,
 * CardDesignFieldDB or CardsDB. Every method first calls EnsureReadyAndTrack and then makes
 * exactly one data-layer call. Exceptions never reach the caller: they are logged through
 * RILCommonDebug.ErrorLog and turned into a default value. Most readers make one more attempt by
 * calling themselves, but only when a caller-frame check allows it. Existence checks return false,
 * inserts return 0, and updates and deletes simply return, so a failure looks the same as an empty
 * or absent result.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Data.OleDb;
using System.Runtime.Remoting;

using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer;


namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB,
       IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees,
       IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ,
       IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup,
       IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp,
       ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails,
       IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess,
       IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone,
       IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption,
       IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol,
       IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
       IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders,
       ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules,
       IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera,
       IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType,
       IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region ICardClubDesign

        // Returns every card club design held by CardClubDesignDB, or null when the read fails and
        // the single retry is not taken.
        public CardClubDesignInfo[] GetCardClubDesign()
        {
            // Runs before any database access, the same as in every other method here, so the data
            // layer is never touched ahead of it.
            EnsureReadyAndTrack();
            try
            {
                // The result is passed on unchanged, so null and empty arrays from the data layer
                // reach the caller as they are.
                return BaseDB<CardClubDesignDB>.Instance.GetCardClubDesign();
            }
            catch (Exception ex)
            {
                // The error is logged before any retry, so a read that fails twice writes two log
                // entries.
                RILCommonDebug.ErrorLog(ex, true);
                // The method calls itself again with the same arguments only when the caller names
                // reported at depths 1 and 2 differ. On that path it returns whatever the second
                // attempt returns. If the names match, it falls through to the default below.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardClubDesign();
            }
            // Reached only after a failure with no retry, so null here means the read failed, not
            // that nothing is stored.
            return null;
        }

        // Looks up one club design by id with the same log-and-retry handling. An unknown id and a
        // failed read can both end as null.
        public CardClubDesignInfo GetCardClubDesignById(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardClubDesignDB>.Instance.GetCardClubDesignById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardClubDesignById(id);
            }
            return null;
        }

        // Asks CardDesignFieldDB, not CardClubDesignDB, whether any design rows exist. Unlike the
        // readers above, it makes no retry.
        public bool GetCardDesignsExist()
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardDesignFieldDB>.Instance.GetCardDesignsExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                // A failure reports false, which callers cannot tell apart from "no designs
                // exist".
                return false;
            }
        }

        // Same shape as GetCardDesignsExist, but checks club designs in CardClubDesignDB.
        public bool GetCardClubDesignsExist()
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardClubDesignDB>.Instance.GetCardClubDesignsExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                return false;
            }
        }

        // Deletes a club design by id. Nothing is returned, so a failed delete shows only in the
        // error log.
        public void DeleteCardClubDesign(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                BaseDB<CardClubDesignDB>.Instance.DeleteCardClubDesign(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        // Inserts a club design and returns the value produced by
        // CardClubDesignDB.InsertCardClubDesign.
        public int InsertCardClubDesign(CardClubDesignInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardClubDesignDB>.Instance.InsertCardClubDesign(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                // 0 is the value returned on any exception, so callers that use the result as a
                // new key should treat 0 as "not inserted".
                return 0;
            }
        }

        // Saves changes to an existing club design. Exceptions are logged and swallowed, as in
        // DeleteCardClubDesign.
        public void UpdateCardClubDesign(CardClubDesignInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                BaseDB<CardClubDesignDB>.Instance.UpdateCardClubDesign(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        #endregion ICardClubDesign

        #region CardDesignField

        // Returns all card design fields from CardDesignFieldDB, using the same one-retry pattern
        // as GetCardClubDesign.
        public CardDesignFieldInfo[] GetCardDesignField()
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardDesignFieldDB>.Instance.GetCardDesignField();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardDesignField();
            }
            return null;
        }

        // Single-field lookup by id. A missing id and a failure without retry both give null.
        public CardDesignFieldInfo GetCardDesignFieldById(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardDesignFieldDB>.Instance.GetCardDesignFieldById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardDesignFieldById(id);
            }
            return null;
        }

        // Removes a design field by id. Errors end at the log, and the caller gets no signal.
        public void DeleteCardDesignField(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                BaseDB<CardDesignFieldDB>.Instance.DeleteCardDesignField(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        // Returns the data layer's result for the inserted field, or 0 after an exception.
        public int InsertCardDesignField(CardDesignFieldInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardDesignFieldDB>.Instance.InsertCardDesignField(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                return 0;
            }
        }

        // Updates a design field. As with the other void methods, the caller cannot see whether
        // the write succeeded.
        public void UpdateCardDesignField(CardDesignFieldInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                BaseDB<CardDesignFieldDB>.Instance.UpdateCardDesignField(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion CardDesignField

        #region ICards

        // Checks whether a card number is already registered under a site. After a failure with no
        // retry it answers false, the same answer as "card is free".
        public bool CardExist(ulong card, int site)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.CardExist(card, site);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return CardExist(card, site);
            }
            return false;
        }

        // Takes an array of cards but returns a single CardInfo. Which entry comes back, if any,
        // is decided by CardsDB.CardsExist. Null after a failed, unretried call.
        public CardInfo CardsExist(CardInfo[] cards)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.CardsExist(cards);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return CardsExist(cards);
            }
            return null;
        }

        // Forwards the card byte, the site and the inclusive-or-exclusive bounds from and to
        // exactly as given; how the range is compared is up to CardsDB. False on unretried
        // failure.
        public bool CardRangeExist(byte card, short site, ulong from, ulong to)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.CardRangeExist(card, site, from, to);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return CardRangeExist(card, site, from, to);
            }
            return false;
        }

        // Fetches one card by its id, with the same retry and null fallback as the other readers.
        public CardInfo GetCardById(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCardById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardById(id);
            }
            return null;
        }

        // Internal, so it can be called only from within this assembly and is not part of the
        // public interfaces listed on the class. Looks a card up by the id and site code pair
        // given.
        internal CardInfo GetCardByPanel(int id, int sitecode)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCardByPanel(id, sitecode);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardByPanel(id, sitecode);
            }
            return null;
        }

        // Internal lookup by id and slot number. It follows the same retry rule and returns null
        // as the fallback.
        internal CardInfo GetCardByPanelAndSlot(int id, int slot)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCardByPanelAndSlot(id, slot);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardByPanelAndSlot(id, slot);
            }
            return null;
        }

        // Finds a card from its full code set: card code, site code, card type byte, second
        // facility code and issue number. All five are passed through unchanged, so a lookup only
        // matches if every part agrees in CardsDB.
        public CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType, int iFacilityCodeSecond, int iIssueNumber)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCardByCodes(cardcode, sitecode, eCardType, iFacilityCodeSecond, iIssueNumber);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardByCodes(cardcode, sitecode, eCardType, iFacilityCodeSecond, iIssueNumber);
            }
            return null;
        }

        // Asks whether quan consecutive card numbers starting at startID are free for the given
        // type, site, second facility code and issue number. For example, startID 1000 with quan 5
        // covers the numbers CardsDB checks from 1000. A failure reports false, meaning "not
        // free".
        public bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode, int iFacilityCodeSecond, int iIssueNumber)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetIfCardsFree(startID, quan, eCardType, iSiteCode, iFacilityCodeSecond, iIssueNumber);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetIfCardsFree(startID, quan, eCardType, iSiteCode, iFacilityCodeSecond, iIssueNumber);
            }
            return false;
        }

        // Loads every card. On a large table this is the heaviest call here, and a failure may run
        // it twice.
        public CardInfo[] GetCards()
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCards();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCards();
            }
            return null;
        }

        // Returns the cards linked to the user id usr, or null after a failed read with no retry.
        public CardInfo[] GetCardsByUser(int usr)
        {
            EnsureReadyAndTrack();
            try
            {
                return BaseDB<CardsDB>.Instance.GetCardsByUser(usr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))//Check if Infinite Loop
                    return GetCardsByUser(usr);
            }
            return null;
        }

        #endregion ICards
    }
}
