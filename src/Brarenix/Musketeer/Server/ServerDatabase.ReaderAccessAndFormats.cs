/*
 * Server-side database access for reader access entries, reader formats, format rules, reader rule
 * data and single readers, as thin wrappers over the BaseDB<T>.Instance object for each table.
 * Every method first calls EnsureReadyAndTrack with a string looked up from the resource table. It
 * then makes one call into the matching DB object inside a try block. On an exception it logs
 * through RILCommonDebug.ErrorLog and, instead of rethrowing, retries (getters), returns 0
 * (inserts) or just returns (updates and deletes). No state is kept in this file beyond what those
 * shared singletons hold.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server {
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors,
        IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator,
        IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup,
        IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot,
        IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter,
        IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
        INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment,
        IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
        IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
        IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
        IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport,
        ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup,
        ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink,
        ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType,
        IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput {
        #region IReaderAccess Members
        
        // Returns an array of entries matched by pc name, exactly as ReaderAccessDB produces it;
        // on failure the result is either a retried call's result or null, so callers must handle
        // null as well as an empty array.
        public ReaderAccessInfo[] GetReaderAccessByPcName(string pcname)
        {
            // EnsureReadyAndTrack sits outside the try, so anything it throws is neither logged
            // here nor retried and reaches the caller directly; the same looked-up string is
            // reused below as this method's label in the error log.
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44462));
            try
            {
                return BaseDB<ReaderAccessDB>.Instance.GetReaderAccessByPcName(pcname);
            }
            catch (Exception ex)
            {
                // ErrorLog receives the exception, a flag, this method's looked-up label, a second
                // looked-up string shared by every handler in this file, and a number that differs
                // for each method.
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44462), global::Resources.CryptoHelper.LookupString(16914), 10731);
                // Retries by calling this method again unless the two frames GetCallerFunction
                // reports at depths 1 and 2 are equal, in which case it gives up with null; the
                // recursion ends only through that comparison, so if it never matched, repeated
                // failures would keep recursing until the stack overflows. A retry also repeats
                // the EnsureReadyAndTrack call.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderAccessByPcName(pcname) : null;
            }
        }

        // Looks up one entry by the pair of reader number and pc name, using the same log,
        // retry-or-null path as the array lookup above.
        public ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44512));
            try
            {
                return BaseDB<ReaderAccessDB>.Instance.GetReaderAccessByReaderAndPcName(rdr, pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44512), global::Resources.CryptoHelper.LookupString(16914), 10745);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderAccessByReaderAndPcName(rdr, pcname) : null;
            }
        }



        // Passes the entry to ReaderAccessDB and returns its int result; on any exception it
        // returns 0 with no retry, so 0 is the only sign of failure a caller gets.
        public int InsertReaderAccess(ReaderAccessInfo info)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44580));
            try
            {
                return BaseDB<ReaderAccessDB>.Instance.InsertReaderAccess(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44580), global::Resources.CryptoHelper.LookupString(16914), 10762);
                return 0;
            }
        }

        // Updates are not retried and return nothing, so a failed update is visible only in the
        // error log and the caller continues as if it succeeded.
        public void UpdateReaderAccess(ReaderAccessInfo info)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44620));
            try
            {
                BaseDB<ReaderAccessDB>.Instance.UpdateReaderAccess(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44620), global::Resources.CryptoHelper.LookupString(16914), 10779);
            }

        }

        // Deletes by entry id; exceptions are logged and swallowed, so a missing id or a database
        // error both look like success to the caller.
        public void DeleteReaderAccess(int id)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44660));
            try
            {
                BaseDB<ReaderAccessDB>.Instance.DeleteReaderAccess(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44660), global::Resources.CryptoHelper.LookupString(16914), 10795);
            }

        }


        // Removes entries by reader number rather than by entry id, through a separate
        // ReaderAccessDB call; failure is only logged.
        public void DeleteReaderAccessByReader(int rdr)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44700));
            try
            {
                BaseDB<ReaderAccessDB>.Instance.DeleteReaderAccessByReader(rdr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44700), global::Resources.CryptoHelper.LookupString(16914), 10811);
            }

        }
        #endregion

        #region IReaderFormat Members

        // Returns all reader formats from ReaderFormatDB, or after an exception either a retried
        // result or null.
        public ReaderFormatInfo[] GetReaderFormats()
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44756));
            try
            {
                return BaseDB<ReaderFormatDB>.Instance.GetReaderFormats();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44756), global::Resources.CryptoHelper.LookupString(16914), 10826);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderFormats() : null;
            }
        }

        // Fetches one format by id; a null result can come from ReaderFormatDB itself or from the
        // failed-retry path, and the two cannot be told apart here.
        public ReaderFormatInfo GetReaderFormatByID(int ID)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44792));
            try
            {
                return BaseDB<ReaderFormatDB>.Instance.GetReaderFormatByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44792), global::Resources.CryptoHelper.LookupString(16914), 10840);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderFormatByID(ID) : null;
            }
        }

        // Returns whatever int ReaderFormatDB.InsertReaderFormat yields, or 0 when it throws.
        public int InsertReaderFormat(ReaderFormatInfo ReaderFormat)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44834));
            try
            {
                return BaseDB<ReaderFormatDB>.Instance.InsertReaderFormat(ReaderFormat);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44834), global::Resources.CryptoHelper.LookupString(16914), 10857);
                return 0;
            }
        }

        // Failures are logged and swallowed; the caller receives no indication.
        public void UpdateReaderFormat(ReaderFormatInfo ReaderFormat)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44874));
            try
            {
                BaseDB<ReaderFormatDB>.Instance.UpdateReaderFormat(ReaderFormat);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44874), global::Resources.CryptoHelper.LookupString(16914), 10874);
            }

        }

        // Deletes one format by id with the same log-and-continue handling; any rules that refer
        // to it are not touched in this method.
        public void DeleteReaderFormat(int idReaderFormat)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44914));
            try
            {
                BaseDB<ReaderFormatDB>.Instance.DeleteReaderFormat(idReaderFormat);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44914), global::Resources.CryptoHelper.LookupString(16914), 10890);
            }

        }

        #endregion
        #region IReaderFormatRules Members

        // Lists the format rules belonging to one reader format id; null on failure after the
        // retry check, so check for null before iterating.
        public ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(44954));
            try
            {
                return BaseDB<ReaderFormatRulesDB>.Instance.GetReaderFormatRuleByReaderFormatId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(44954), global::Resources.CryptoHelper.LookupString(16914), 10905);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderFormatRuleByReaderFormatId(id): null;
            }

        }

        // Single rule lookup by its own id, not by format id; uses the retry-or-null handling.
        public ReaderFormatRuleInfo GetReaderFormatRuleByID(int ID)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45028));
            try
            {
                return BaseDB<ReaderFormatRulesDB>.Instance.GetReaderFormatRuleByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45028), global::Resources.CryptoHelper.LookupString(16914), 10919);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderFormatRuleByID(ID) : null;
            }
        }

        // Inserts one format rule and passes back ReaderFormatRulesDB's int result, falling back
        // to 0 when an exception is caught.
        public int InsertReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45078));
            try
            {
                return BaseDB<ReaderFormatRulesDB>.Instance.InsertReaderFormatRule(ReaderFormatRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45078), global::Resources.CryptoHelper.LookupString(16914), 10936);
                return 0;
            }
        }

        // No result and no retry; a failed update is recorded only in the log.
        public void UpdateReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45126));
            try
            {
                BaseDB<ReaderFormatRulesDB>.Instance.UpdateReaderFormatRule(ReaderFormatRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45126), global::Resources.CryptoHelper.LookupString(16914), 10953);
            }

        }

        // Deletes a format rule by id; rule data entries are handled by their own methods further
        // down and are not touched here.
        public void DeleteReaderFormatRule(int idReaderFormatRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45174));
            try
            {
                BaseDB<ReaderFormatRulesDB>.Instance.DeleteReaderFormatRule(idReaderFormatRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45174), global::Resources.CryptoHelper.LookupString(16914), 10969);
            }

        }

        #endregion

        #region IReaderRuleData Members

        // Returns every reader rule data entry, with the shared retry-or-null fallback.
        public ReaderRuleDataInfo[] GetReaderRules()
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45222));
            try
            {
                return BaseDB<ReaderRuleDataDB>.Instance.GetReaderRules();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45222), global::Resources.CryptoHelper.LookupString(16914), 10984);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderRules() : null;
            }

        }

        // Looks up a single rule data entry by its id.
        public ReaderRuleDataInfo GetReaderRuleByID(int ID)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45254));
            try
            {
                return BaseDB<ReaderRuleDataDB>.Instance.GetReaderRuleByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45254), global::Resources.CryptoHelper.LookupString(16914), 10998);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderRuleByID(ID) : null;
            }
        }

        // Returns the rule data entries attached to one format rule id; null is possible on
        // failure, so callers iterating the result must check it first.
        public ReaderRuleDataInfo[] GetReaderRuleByFormatRuleId(int iFormatRuleId)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45292));
            try
            {
                return BaseDB<ReaderRuleDataDB>.Instance.GetReaderRuleByFormatRuleId(iFormatRuleId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45292), global::Resources.CryptoHelper.LookupString(16914), 11012);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderRuleByFormatRuleId(iFormatRuleId) : null;
            }
        }

        // Unlike the other inserts, this one takes an array and returns nothing, so neither the
        // new ids nor a failure are reported to the caller.
        public void InsertReaderRuleData(ReaderRuleDataInfo[] ReaderRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45350));
            try
            {
                BaseDB<ReaderRuleDataDB>.Instance.InsertReaderRuleData(ReaderRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45350), global::Resources.CryptoHelper.LookupString(16914), 11029);
            }

        }

        // Updates one rule data entry; exceptions are logged and dropped.
        public void UpdateReaderRule(ReaderRuleDataInfo ReaderRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45394));
            try
            {
                BaseDB<ReaderRuleDataDB>.Instance.UpdateReaderRule(ReaderRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45394), global::Resources.CryptoHelper.LookupString(16914), 11045);
            }

        }

        // Deletes one rule data entry by id, with the same silent failure.
        public void DeleteReaderRule(int idReaderRule)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45430));
            try
            {
                BaseDB<ReaderRuleDataDB>.Instance.DeleteReaderRule(idReaderRule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45430), global::Resources.CryptoHelper.LookupString(16914), 11061);
            }

        }
        #endregion

        // Reads one reader from ReaderDB by id; it sits outside the regions but follows the same
        // guard, log and retry-or-null path as the other getters.
        public ReaderInfo GetReaderById(int id)
        {
            EnsureReadyAndTrack(global::Resources.CryptoHelper.LookupString(45466));
            try
            {
                return BaseDB<ReaderDB>.Instance.GetReaderById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, global::Resources.CryptoHelper.LookupString(45466), global::Resources.CryptoHelper.LookupString(16914), 11076);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetReaderById(id) : null;
            }

        }
    }
}
