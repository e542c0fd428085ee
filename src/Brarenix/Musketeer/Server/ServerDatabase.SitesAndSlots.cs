/*
 * Exposes the server database's site, site-code, slot and status-map operations by passing each
 * call to a singleton data object: SiteDB, SiteCodeDB, SlotDB or StatusMapsDB. Every method
 * reaches EnsureReadyAndTrack with RILCommonDebug.GetCallerFunction(0) before touching the data
 * layer, and logs any exception through RILCommonDebug.ErrorLog. A read that fails may call itself
 * again, depending on a comparison of two caller-frame names, and otherwise returns null or 0.
 * Writes handle failure in three ways: DeleteSite and DeleteSiteByReader rethrow, inserts and
 * updates that have a result return 0 or false, and the rest log and return normally.
 * UpdateAllSlots runs under the shared slotLock.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Data.SqlClient;







namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Database Manager
    /// </summary>
    public sealed partial class ServerDatabase : IServerDB,
        /* Shared Interfaces */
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
        IHlxEvent, IHLXACLink,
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
        ICardDesignField, ITimeKeeper,
        ISite,
        ILprServer,
        IVehicle,
        IVehicleManufactor,
        IVehicleType,
        IVehicleAccessGroup,
        IVehicleAccessGrpCameraTZ,
        ILPROutput


    {
        #region Site
        /// <summary>
        /// Get list of sites
        /// </summary>
        /// <returns></returns>
        public SiteInfo[] GetSites()
        {
            // This call sits outside the try, so an exception thrown by EnsureReadyAndTrack itself
            // is neither caught nor logged here and goes straight to the caller.
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Whatever SiteDB returns, including null or an empty array, is handed back unchanged;
            // only exceptions get special handling.
            try { return SiteDB.Instance.GetSites(); }
            catch (Exception ex)
            {
                // The log call comes before the retry decision, so each failed attempt, the
                // retried one included, writes its own log entry.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11400);
                // When the frame names at depths 1 and 2 differ, the method calls itself with the
                // same arguments and returns that result; when they match, it gives up with null.
                // The retried call passes through EnsureReadyAndTrack and this catch again, so the
                // number of attempts depends on what GetCallerFunction reports inside it.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSites(); else return null;
            }

        }
        /// <summary>
        /// Get site by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SiteInfo GetSiteById(int id)
        {
            // Same pattern as GetSites: tracking runs first, outside the try.
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // The id is passed to SiteDB as given; no range check is made here, so zero or
            // negative ids reach the data layer.
            try { return SiteDB.Instance.GetSiteById(id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11414);
                // Same retry rule as GetSites, with id passed again. On giving up it returns null,
                // which a caller cannot tell apart from a null returned by SiteDB itself.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSiteById(id); else return null;
            }
        }
        /// <summary>
        /// Delete Site
        /// </summary>
        /// <param name="id"></param>
        public void DeleteSite(int id)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // Writes are not retried, because repeating a write could apply it twice. A
                // failure is logged and reaches the caller, so the site is not taken for deleted.
                SiteDB.Instance.DeleteSite(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11431);
                // A bare throw rethrows the caught exception with its original stack trace after
                // the log entry is written.
                throw;
            }

        }
        /// <summary>
        /// Insert Site
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertSite(SiteInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // The int from SiteDB.InsertSite is returned without being checked or changed.
                return SiteDB.Instance.InsertSite(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11447);
                // On failure the caller gets 0 instead of an exception, and the insert is not
                // attempted again. A caller can only detect a failed insert through this value.
                return 0;
            }
        }

        /// <summary>
        /// Update Site Info
        /// </summary>
        /// <param name="info"></param>
        public void UpdateSite(SiteInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // No result comes back from SiteDB.UpdateSite, so success is shown only by the
                // absence of an exception.
                SiteDB.Instance.UpdateSite(info);
            }
            catch (Exception ex)
            {
                // The exception stops here and the method returns normally whether or not the
                // update was stored. Apart from the log, the caller has no sign of failure.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11464);
            }

        }
        /// <summary>
        /// Get SiteCode array contains specific reader
        /// </summary>
        /// <param name="rdr"></param>
        /// <returns></returns>
        public SiteCodeInfo[] GetSiteByReader(int rdr)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // This reads from SiteCodeDB rather than SiteDB and returns the site-code rows tied to
            // reader id rdr.
            try { return SiteCodeDB.Instance.GetSiteByReader(rdr); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11479);
                // Same retry rule as GetSites, repeating the call with the same rdr; null is the
                // give-up value.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSiteByReader(rdr); else return null;
            }

        }
        /// <summary>
        /// Get SiteCode list by card type
        /// </summary>
        /// <param name="crdtype"></param>
        /// <returns></returns>
        public int[] GetSiteCodesListByReaderType(eCardType crdtype)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Returns the site codes for the given card type as a plain int array taken from
            // SiteCodeDB.
            try { return SiteCodeDB.Instance.GetSiteCodesListByReaderType(crdtype); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11493);
                // Same retry rule, repeating the call with the same crdtype, and null when it
                // gives up. Callers should check for null before reading the array length.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSiteCodesListByReaderType(crdtype); else return null;
            }
        }

        /// <summary>
        /// Delete SiteCode array contains specific reader
        /// </summary>
        /// <param name="rdr"></param>
        public void DeleteSiteByReader(int rdr)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // If this fails, the site codes for the reader stay in place and the error reaches
                // the caller, so it does not go on to add new rows on top of the old ones.
                SiteCodeDB.Instance.DeleteSiteByReader(rdr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11510);
                // Rethrown after logging, as in DeleteSite, unlike InsertSiteCode below, which
                // keeps its errors to itself.
                throw;
            }
        }
        /// <summary>
        /// Insert SiteCode
        /// </summary>
        /// <param name="info"></param>
        public void InsertSiteCode(SiteCodeInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // Each call adds one site-code row; nothing here checks for duplicates before
                // passing info on.
                SiteCodeDB.Instance.InsertSiteCode(info);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the method returns normally even when
                // the row was not added, and the caller is not told.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11526);
            }
        }


        #endregion Site
        #region Slot
        /// <summary>
        /// Get card id by slot
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="pnlid"></param>
        /// <returns></returns>
        public int GetCardIdBySlot(int slot, int pnlid)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Looks up, through SlotDB, the card id held in a slot number on panel pnlid.
            try { return SlotDB.Instance.GetCardIdBySlot(slot, pnlid); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11541);
                // On giving up it returns 0, so 0 is the failure value for this int lookup, as it
                // is for the other int slot lookups below.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetCardIdBySlot(slot, pnlid); else return 0;
            }
        }
        /// <summary>
        /// Get card slot by id
        /// </summary>
        /// <param name="card"></param>
        /// <param name="pnlid"></param>
        /// <returns></returns>
        public int GetSlotCardById(int card, int pnlid)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // The reverse of GetCardIdBySlot: a card id and panel go in, and the slot number comes
            // out.
            try { return SlotDB.Instance.GetSlotCardById(card, pnlid); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11555);
                // Same retry rule, returning 0 when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSlotCardById(card, pnlid); else return 0;
            }
        }
        /// <summary>
        /// Get all cards slot
        /// </summary>
        /// <returns></returns>
        public SlotInfo[] GetSlotCards()
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Returns every card slot row with no panel filter; the result may be null after a
            // failed read.
            try { return SlotDB.Instance.GetSlotCards(); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11569);
                // Same retry rule as the other reads, returning null when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSlotCards(); else return null;
            }
        }
        /// <summary>
        /// Get Slot User By Id
        /// </summary>
        /// <param name="usr"></param>
        /// <param name="pnl"></param>
        /// <returns></returns>
        public int GetSlotUserById(int usr, int pnl)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Maps a user id on panel pnl to that user's slot number.
            try { return SlotDB.Instance.GetSlotUserById(usr, pnl); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11583);
                // Same retry rule, with the same usr and pnl, and 0 when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSlotUserById(usr, pnl); else return 0;
            }
        }
        /// <summary>
        /// Get all users slot
        /// </summary>
        /// <returns></returns>
        public SlotInfo[] GetSlotUsers()
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Returns every user slot row, the user-side counterpart of GetSlotCards.
            try { return SlotDB.Instance.GetSlotUsers(); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11597);
                // Same retry rule, returning null when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSlotUsers(); else return null;
            }
        }
        /// <summary>
        /// Get User Id By Slot
        /// </summary>
        /// <param name="usrslot"></param>
        /// <param name="pnlid"></param>
        /// <returns></returns>
        public int GetUserIdBySlot(int usrslot, int pnlid)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // The reverse of GetSlotUserById: a user slot and panel give back the user id.
            try { return SlotDB.Instance.GetUserIdBySlot(usrslot, pnlid); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11611);
                // Same retry rule, returning 0 when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserIdBySlot(usrslot, pnlid); else return 0;
            }
        }
        /// <summary>
        /// Delete Slot card
        /// </summary>
        /// <param name="info"></param>
        public void DeleteSlotCard(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // The whole SlotInfo is passed on; which of its fields pick the row to delete is
                // decided by SlotDB.
                SlotDB.Instance.DeleteSlotCard(info);
            }
            catch (Exception ex)
            {
                // The failure is swallowed, so a caller that goes on to reuse the slot is not told
                // the old entry may still be present.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11643);
            }
        }
        /// <summary>
        /// Delete Slot User
        /// </summary>
        /// <param name="info"></param>
        public void DeleteSlotUser(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // The user-side counterpart of DeleteSlotCard, with the same pass-through of the
                // full SlotInfo.
                SlotDB.Instance.DeleteSlotUser(info);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, the same as DeleteSlotCard.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11659);
            }
        }
        /// <summary>
        /// Insert Slot Card
        /// </summary>
        /// <param name="info"></param>
        public bool InsertSlotCard(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // The bool from SlotDB is passed through, so false may mean either that SlotDB
                // declined the insert or that an exception was caught below.
                return SlotDB.Instance.InsertSlotCard(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11675);
                // An exception is turned into false and the insert is not repeated.
                return false;
            }
        }
        /// <summary>
        /// Insert Slot User
        /// </summary>
        /// <param name="info"></param>
        public bool InsertSlotUser(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // Same bool pass-through as InsertSlotCard, for the user slot table.
                return SlotDB.Instance.InsertSlotUser(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11692);
                // An exception is turned into false, which looks the same to the caller as a false
                // returned by SlotDB.
                return false;
            }
        }
        /// <summary>
        /// Update Slot Card
        /// </summary>
        /// <param name="info"></param>
        public bool UpdateSlotCard(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // Passes SlotDB's result through; false carries the same two possible meanings as
                // in the inserts.
                return SlotDB.Instance.UpdateSlotCard(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11709);
                // An exception is turned into false, with no retry.
                return false;
            }
        }
        /// <summary>
        /// Update Slot User
        /// </summary>
        /// <param name="info"></param>
        public bool UpdateSlotUser(SlotInfo info)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // The user-side update, with the same bool pass-through.
                return SlotDB.Instance.UpdateSlotUser(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11726);
                // An exception is turned into false, the same as UpdateSlotCard.
                return false;
            }
        }

        /// <summary>
        /// Update All Slots
        /// </summary>
        public void UpdateAllSlots()
        {
            // Delegates with panel id 0; what 0 selects is decided by SlotDB.UpdateAllSlots, not
            // here.
            UpdateAllSlots(0);
        }
        /// <summary>
        /// Update All Slots
        /// </summary>
        public void UpdateAllSlots(int IdPanel)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            try
            {
                // Any code that locks slotLock is kept from running at the same time as this
                // update. The lock is released even if SlotDB throws, because a lock block exits
                // through a finally.
                lock (slotLock)
                {
                    // Only this call runs under the lock; the readiness call above and the logging
                    // below run outside it.
                    SlotDB.Instance.UpdateAllSlots(IdPanel);
                }
            }
            catch (Exception ex)
            {
                // The catch lies outside the lock, so the lock is already released when the error
                // is logged; the failure is swallowed and the method returns normally.
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11749);
            }
        }
        #endregion Slot

        #region StatusMaps
        /// <summary>
        /// Get image
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public byte[] GetImage(int id)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Returns the image bytes stored for status map id exactly as StatusMapsDB gives them;
            // this method does not inspect them.
            try { return StatusMapsDB.Instance.GetImage(id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11790);
                // Same retry rule, returning null when it gives up, so callers must check for null
                // before using the bytes.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetImage(id); else return null;
            }
        }
        /// <summary>
        /// GetStatusMap
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StatusMapInfo GetStatusMap(int id)
        {
            EnsureReadyAndTrack(RILCommonDebug.GetCallerFunction(0));
            // Fetches the status-map record for id from the same StatusMapsDB singleton that
            // GetImage uses.
            try { return StatusMapsDB.Instance.GetStatusMap(id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCallerFunction(0), "DBJava.cs", 11804);
                // Same retry rule as the other reads, returning null when it gives up.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetStatusMap(id); else return null;
            }
        }
        #endregion StatusMaps






    }
}
