/*
 * Server-side pass-through methods for panel settings stored per id (delays, enrollment, extended
 * options, general security), door remote-activation links and stored panel events, each
 * forwarding to the singleton data class reached through BaseDB<T>.Instance. Each method first
 * calls EnsureReadyAndTrack with a lookup key of its own, then makes exactly one data-layer call
 * inside a try block. On an exception, reads log and may repeat the same call once by recursion
 * before returning a default value. Inserts log and return null. Updates and deletes log and
 * return normally. Each Update method here goes through an internal Helper variant that carries an
 * extra isLoad flag.
 */
using System;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : ACDAL.IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
        /// <summary>
        /// Reads the delays settings row for id from HlxDelaysDB and returns it as is; the
        /// try/catch around it is the template followed by every read method below.
        /// </summary>
        public HlxDelaysInfo GetHlxDelaysInfo(int id)
        {
            // Because this call sits outside the try block, an exception thrown by it is not
            // logged here and reaches the caller directly; only failures of the data-layer call
            // are caught.
            EnsureReadyAndTrack(CryptoHelper.LookupString(32740));

            try
            {
                return BaseDB<HlxDelaysDB>.Instance.GetHlxDelaysInfo(id);
            }
            catch (Exception ex)
            {
                // The first key is the one passed to EnsureReadyAndTrack above. The second key,
                // 16914, is the same for every method in this file, and the trailing integer is
                // distinct for each method.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(32740), CryptoHelper.LookupString(16914), 5714);
                // GetCallerFunction(1) and GetCallerFunction(2) are compared. When they differ,
                // the same lookup runs again with the same id. When they match,
                // default(HlxDelaysInfo) is returned instead. Because the retry makes this method
                // call itself, that nested call is where the comparison is made.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxDelaysInfo(id) : default(HlxDelaysInfo);
            }
        }

        /// <summary>
        /// Internal entry point that lets code in the same assembly choose isLoad, which is passed
        /// unchanged to HlxDelaysDB.UpdateHlxDelaysInfo; the public UpdateHlxDelaysInfo always
        /// passes false.
        /// </summary>
        internal void HelperUpdateHlxDelaysInfo(HlxDelaysInfo info, bool isLoad)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(32776));

            try
            {
                BaseDB<HlxDelaysDB>.Instance.UpdateHlxDelaysInfo(info, isLoad);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(32776), CryptoHelper.LookupString(16914), 5731);
                // A failed write is only logged, with no retry, and the method returns normally,
                // so a caller gets no exception or result to show that the row was not saved.
                return;
            }
        }

        /// <summary>
        /// Public update path, fixed to isLoad false; failures are handled inside the helper, so
        /// this method never sees them.
        /// </summary>
        public void UpdateHlxDelaysInfo(HlxDelaysInfo info)
        {
            this.HelperUpdateHlxDelaysInfo(info, false);
        }

        /// <summary>
        /// Returns every door remote-activation link stored for the HLX panel with this id as an
        /// array, or null if the lookup fails twice under the retry rule used throughout.
        /// </summary>
        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(32818));

            try
            {
                return BaseDB<HLXDoorRemoteActivationDB>.Instance.GetHLXDoorRemoteActivationInfoByHLX(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(32818), CryptoHelper.LookupString(16914), 5751);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHLXDoorRemoteActivationInfoByHLX(id) : default(HLXDoorRemoteActivationInfo[]);
            }
        }

        /// <summary>
        /// Same lookup as above but keyed by door id, so it returns the links that point at one
        /// door rather than those that belong to one panel.
        /// </summary>
        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(32892));

            try
            {
                return BaseDB<HLXDoorRemoteActivationDB>.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(32892), CryptoHelper.LookupString(16914), 5765);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHLXDoorRemoteActivationInfoLinkByDoor(id) : default(HLXDoorRemoteActivationInfo[]);
            }
        }

        /// <summary>
        /// Returns a single link by its own id; on a repeated failure the default for this type is
        /// returned in place of a record.
        /// </summary>
        public HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(32976));

            try
            {
                return BaseDB<HLXDoorRemoteActivationDB>.Instance.GetHLXDoorRemoteActivationInfoLinkByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(32976), CryptoHelper.LookupString(16914), 5779);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHLXDoorRemoteActivationInfoLinkByID(id) : default(HLXDoorRemoteActivationInfo);
            }
        }

        /// <summary>
        /// Returns the object produced by the data layer, not the argument passed in, so any values
        /// the insert fills in are only visible through the return value.
        /// </summary>
        public HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33056));

            try
            {
                info = BaseDB<HLXDoorRemoteActivationDB>.Instance.InsertHLXDoorRemoteActivationInfo(info);
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33056), CryptoHelper.LookupString(16914), 5797);
                // Unlike the reads, a failed insert is not retried; null is returned, which
                // callers can test to tell success from failure.
                return null;
            }
        }

        /// <summary>
        /// Hands the whole array to the data layer in one call. If it throws, the exception is
        /// logged and swallowed, so this method does not report how many items, if any, were
        /// stored.
        /// </summary>
        public void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33126));

            try
            {
                BaseDB<HLXDoorRemoteActivationDB>.Instance.InsertHLXDoorRemoteActivationInfos(infos);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33126), CryptoHelper.LookupString(16914), 5814);
                return;
            }
        }

        /// <summary>
        /// Writes one link record. On failure it only logs, like the other void methods in this
        /// file.
        /// </summary>
        public void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33198));

            try
            {
                BaseDB<HLXDoorRemoteActivationDB>.Instance.UpdateHLXDoorRemoteActivationInfo(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33198), CryptoHelper.LookupString(16914), 5830);
                return;
            }
        }

        /// <summary>
        /// Deletes links by door id. Together with the HLX-id and record-id deletes below, this
        /// gives three ways to remove links, each a single data-layer call with no checks here that
        /// the id exists.
        /// </summary>
        public void DeleteHLXDoorRemoteActivationInfoDoorId(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33268));

            try
            {
                BaseDB<HLXDoorRemoteActivationDB>.Instance.DeleteHLXDoorRemoteActivationInfoDoorId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33268), CryptoHelper.LookupString(16914), 5846);
                return;
            }
        }

        /// <summary>
        /// Deletes every link that belongs to the panel with this id, for example before its links
        /// are written again through InsertHLXDoorRemoteActivationInfos.
        /// </summary>
        public void DeleteHLXDoorRemoteActivationInfoHLXId(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33350));

            try
            {
                BaseDB<HLXDoorRemoteActivationDB>.Instance.DeleteHLXDoorRemoteActivationInfoHLXId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33350), CryptoHelper.LookupString(16914), 5862);
                return;
            }
        }

        /// <summary>
        /// Deletes one link by its record id; the id is passed through unchanged.
        /// </summary>
        public void DeleteHLXDoorRemoteActivationInfoById(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33430));

            try
            {
                BaseDB<HLXDoorRemoteActivationDB>.Instance.DeleteHLXDoorRemoteActivationInfoById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33430), CryptoHelper.LookupString(16914), 5878);
                return;
            }
        }

        /// <summary>
        /// Reads the enrollment settings for id and follows the same log-then-retry-once rule as
        /// GetHlxDelaysInfo.
        /// </summary>
        public HlxEnrollmentInfo GetHlxEnrollmentInfo(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33508));

            try
            {
                return BaseDB<HlxEnrollmentDB>.Instance.GetHlxEnrollmentInfo(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33508), CryptoHelper.LookupString(16914), 5893);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxEnrollmentInfo(id) : default(HlxEnrollmentInfo);
            }
        }

        /// <summary>
        /// Same split as the delays helper: isLoad goes straight to HlxEnrollmentDB, and only this
        /// internal method lets it be true.
        /// </summary>
        internal void HelperUpdateHlxEnrollmentInfo(HlxEnrollmentInfo info, bool isLoad)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33552));

            try
            {
                BaseDB<HlxEnrollmentDB>.Instance.UpdateHlxEnrollmentInfo(info, isLoad);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33552), CryptoHelper.LookupString(16914), 5910);
                return;
            }
        }

        /// <summary>
        /// Public enrollment update; always passes false for isLoad.
        /// </summary>
        public void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info)
        {
            this.HelperUpdateHlxEnrollmentInfo(info, false);
        }

        /// <summary>
        /// Returns all stored panel events, with no filter applied at this level; a repeated
        /// failure returns null.
        /// </summary>
        public HlxEventInfo[] GetHlxEvents()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33602));

            try
            {
                return BaseDB<HlxEventDB>.Instance.GetHlxEvents();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33602), CryptoHelper.LookupString(16914), 5930);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxEvents() : default(HlxEventInfo[]);
            }
        }

        public HlxEventInfo GetHlxEvent(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33630));

            try
            {
                return BaseDB<HlxEventDB>.Instance.GetHlxEvent(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33630), CryptoHelper.LookupString(16914), 5944);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxEvent(id) : default(HlxEventInfo);
            }
        }

        /// <summary>
        /// dtFrom and dtTo go to the data layer unchanged. This method does not check their order,
        /// does not make the range inclusive or exclusive, and does not convert time zones.
        /// </summary>
        public HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33656));

            try
            {
                return BaseDB<HlxEventDB>.Instance.GetHlxEventsByDate(dtFrom, dtTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33656), CryptoHelper.LookupString(16914), 5958);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxEventsByDate(dtFrom, dtTo) : default(HlxEventInfo[]);
            }
        }

        /// <summary>
        /// Filters events by panel id; pnlid is passed through as given.
        /// </summary>
        public HlxEventInfo[] GetHlxEventsByPanel(int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33696));

            try
            {
                return BaseDB<HlxEventDB>.Instance.GetHlxEventsByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33696), CryptoHelper.LookupString(16914), 5972);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxEventsByPanel(pnlid) : default(HlxEventInfo[]);
            }
        }

        /// <summary>
        /// Stores a batch of events and returns the array the data layer gives back, which callers
        /// should use in place of the one they passed in.
        /// </summary>
        public HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33738));

            try
            {
                return BaseDB<HlxEventDB>.Instance.InsertHlxEvent(infos);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33738), CryptoHelper.LookupString(16914), 5989);
                // A failed batch insert returns null without a retry, in line with
                // InsertHLXDoorRemoteActivationInfo.
                return null;
            }
        }

        /// <summary>
        /// Reads extended option settings for id, with the same retry-once rule on failure.
        /// </summary>
        public HlxExtendedOptionInfo GetHlxExtendedOptionInfo(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33770));

            try
            {
                return BaseDB<HlxExtendedOptionDB>.Instance.GetHlxExtendedOptionInfo(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33770), CryptoHelper.LookupString(16914), 6005);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxExtendedOptionInfo(id) : default(HlxExtendedOptionInfo);
            }
        }

        /// <summary>
        /// isLoad reaches HlxExtendedOptionDB unchanged; as with the other helpers, a failed update
        /// is logged and the method returns normally.
        /// </summary>
        internal void HelperUpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info, bool isLoad)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33822));

            try
            {
                BaseDB<HlxExtendedOptionDB>.Instance.UpdateHlxExtendedOptionInfo(info, isLoad);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33822), CryptoHelper.LookupString(16914), 6022);
                return;
            }
        }

        /// <summary>
        /// Public extended-option update; always passes false for isLoad.
        /// </summary>
        public void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info)
        {
            this.HelperUpdateHlxExtendedOptionInfo(info, false);
        }

        /// <summary>
        /// Reads general security settings for id and follows the same read template.
        /// </summary>
        public HlxGeneralSecurityInfo GetHlxGeneralSecurityInfo(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(33880));

            try
            {
                return BaseDB<HlxGeneralSecurityDB>.Instance.GetHlxGeneralSecurityInfo(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(33880), CryptoHelper.LookupString(16914), 6042);
                // On a repeated failure, default(HlxGeneralSecurityInfo) is returned, so callers
                // should be ready for a value with no loaded settings.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetHlxGeneralSecurityInfo(id) : default(HlxGeneralSecurityInfo);
            }
        }
    }
}
