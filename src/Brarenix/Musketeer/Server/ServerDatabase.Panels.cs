/*
 * Forwards panel reads and writes from the server database to the PanelsDB singleton, with one
 * method per operation. Each method calls EnsureReadyAndTrack with a looked-up label before
 * delegating. Each delegation sits in a try block, and failures are written through
 * RILCommonDebug.ErrorLog. Methods that return a value may call themselves again after logging;
 * otherwise they return null, false or zero. Void methods log and swallow the exception. Only the
 * three-argument UpdateEventNum involves more than PanelsDB: it either buffers an event number in
 * EventBuffer or flushes buffered events through MassInsertEvent before writing to PanelsDB.
 */
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment,
        IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders,
        ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap,
        ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel,
        ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor,
        IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax,
        ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter,
        IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming,
        IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting,
        IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
        IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign,
        IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer,
        IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region .::Panels::.
        // Returns the panel that PanelsDB finds for the given net and grp pair. After a failed
        // lookup that is not retried, the caller gets null, so a null result must be checked
        // before use.
        public BasePanelInfo GetPanelByHardware(int net, int grp)
        {
            // The same looked-up label goes to EnsureReadyAndTrack and to ErrorLog, so the
            // tracking and error entries for this call carry one name; keep the two keys in step
            // when editing.
            EnsureReadyAndTrack(CryptoHelper.LookupString(42284));
            try
            {
                return PanelsDB.Instance.GetPanelByHardware(net, grp);
            }
            catch (Exception ex)
            {
                // The logging call gets the exception, a flag, the method's label, a shared second
                // label used by every method in this file, and a separate integer per method.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42284), CryptoHelper.LookupString(16914), 9545);
                // The retry depends on comparing what GetCallerFunction reports at depths 1 and 2.
                // When they differ, the same call runs again with the same arguments and its
                // result is returned. When they match, control falls through to the null fallback.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelByHardware(net,grp);
            }
            // Reached only when the exception path did not retry.
            return null;
        }

        // Fetches a single panel by id. It follows the same retry-or-null pattern as the hardware
        // lookup.
        public BasePanelInfo GetPanelsById(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42324));
            try
            {
                return PanelsDB.Instance.GetPanelsById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42324), CryptoHelper.LookupString(16914), 9559);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsById(id);
            }
            return null;
        }

        // The id collection is passed to PanelsDB as given, and the same collection is passed
        // again if the call retries. The result is null on failure, not an empty array.
        public BasePanelInfo[] GetPanelsByIds(IEnumerable<int> idPanel)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42354));
            try
            {
                return PanelsDB.Instance.GetPanelsByIds(idPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42354), CryptoHelper.LookupString(16914), 9573);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsByIds(idPanel);
            }
            return null;
        }

        // Returns the panel set PanelsDB builds with user counters. A null result means the call
        // failed and was not retried.
        public BasePanelInfo[] GetPanelsWithUserCounter()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42386));
            try
            {
                return PanelsDB.Instance.GetPanelsWithUserCounter();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42386), CryptoHelper.LookupString(16914), 9587);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsWithUserCounter();
            }
            return null;
        }

        // Narrows the user-counter panel list by the given access id and falls back to null the
        // same way.
        public BasePanelInfo[] GetPanelsWithUserCounterByAccessID(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42438));
            try
            {
                return PanelsDB.Instance.GetPanelsWithUserCounterByAccessID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42438), CryptoHelper.LookupString(16914), 9601);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsWithUserCounterByAccessID(id);
            }
            return null;
        }

        // Returns false both when PanelsDB answers false and when the call fails without a retry,
        // so the two cases cannot be told apart here.
        public bool GetIfPanelsWithUserCounter(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42510));
            try
            {
                return PanelsDB.Instance.GetIfPanelsWithUserCounter(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42510), CryptoHelper.LookupString(16914), 9615);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetIfPanelsWithUserCounter(id);
            }
            return false;
        }
        
        // Returns every panel PanelsDB provides, or null after a failure that was not retried.
        public BasePanelInfo[] GetPanels()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42566));
            try
            {
                return PanelsDB.Instance.GetPanels();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42566), CryptoHelper.LookupString(16914), 9629);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanels();
            }
            return null;
        }

        // Has the same false-on-failure fallback as HasPanels below, so an error reads as "no
        // panels".
        public bool IfPanelsExist()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42588));
            try
            {
                return PanelsDB.Instance.IfPanelsExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42588), CryptoHelper.LookupString(16914), 9643);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return IfPanelsExist();
            }
            return false;
        }

        // Filters panels by network id through PanelsDB. On failure it returns null.
        public BasePanelInfo[] GetPanelsByNet(int net)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42618));
            try
            {
                return PanelsDB.Instance.GetPanelsByNet(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42618), CryptoHelper.LookupString(16914), 9657);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsByNet(net);
            }
            return null;
        }

        // The full-detail counterpart of GetPanelsByNet. It shares the same retry gate and null
        // fallback.
        public BasePanelInfo[] GetFullPanelsByNet(int net)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42650));
            try
            {
                return PanelsDB.Instance.GetFullPanelsByNet(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42650), CryptoHelper.LookupString(16914), 9671);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetFullPanelsByNet(net);
            }
            return null;
        }

        // Single-panel form of the full-detail lookup, keyed by panel id.
        public BasePanelInfo GetFullPanel(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42690));
            try
            {
                return PanelsDB.Instance.GetFullPanel(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42690), CryptoHelper.LookupString(16914), 9685);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetFullPanel(id);
            }
            return null;
        }

        // A failed count that is not retried returns 0, which looks the same as a network with no
        // panels.
        public int GetPanelsNumByNet(int net)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42718));
            try
            {
                return PanelsDB.Instance.GetPanelsNumByNet(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42718), CryptoHelper.LookupString(16914), 9699);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsNumByNet(net);
            }
            return 0;
        }

        // The enbl flag is passed to PanelsDB unchanged; this method does no filtering itself.
        public BasePanelInfo[] GetPanelsEnabledByNet(int idnet, bool enbl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42756));
            try
            {
                return PanelsDB.Instance.GetPanelsEnabledByNet(idnet,enbl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42756), CryptoHelper.LookupString(16914), 9713);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsEnabledByNet(idnet, enbl);
            }
            return null;
        }

        // Like GetPanelsNumByNet, zero is both a real count and the failure fallback.
        public int GetEnabledPanelCountByNet(int idnet)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42802));
            try
            {
                return PanelsDB.Instance.GetEnabledPanelCountByNet(idnet);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42802), CryptoHelper.LookupString(16914), 9727);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetEnabledPanelCountByNet(idnet);
            }
            return 0;
        }
        // Returns false after an unretried failure, the same fallback as IfPanelsExist.
        public bool HasPanels()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42856));
            try
            {
                return PanelsDB.Instance.HasPanels();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42856), CryptoHelper.LookupString(16914), 9755);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return HasPanels();
            }
            return false;
        }

        // Records a panel's event number, either by deferring it or by committing it together with
        // any events buffered for that panel. Exceptions are logged but never retried or rethrown,
        // so the caller cannot see a failure.
        public void UpdateEventNum(int pnlid, int evntnum, int fullupload)
        {
            // When this check reports false, the method returns without tracking, buffering or
            // writing anything.
            if (CryptoHelper.IsEnabled(284))
            {
                EnsureReadyAndTrack(CryptoHelper.LookupString(42878));
                try
                {
                    // Buffering happens only when fullupload is 0 and bufferEventNumbers is set.
                    // For example, fullupload 0 with buffering on only pushes the number;
                    // fullupload 1, or buffering off, takes the flush path below.
                    if (fullupload == 0 && bufferEventNumbers)
                    {
                        EventBuffer.Instance.PushEventNum(pnlid, evntnum);
                    }
                    else
                    {
                        // Events buffered for this panel are taken out and inserted first, so they
                        // are stored before the panel's event number advances. An empty array
                        // skips the insert.
                        var events = EventBuffer.Instance.Pop(pnlid);
                        if (events.Length > 0)
                            MassInsertEvent(events);
                        // The buffered event number is cleared only after the database write. If
                        // the write throws, the clear is skipped, but the popped events have
                        // already been removed from the buffer by Pop.
                        PanelsDB.Instance.UpdateEventNum(pnlid, evntnum, fullupload);
                        EventBuffer.Instance.ClearEventNum(pnlid);
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42878), CryptoHelper.LookupString(16914), 9785);
                }
            }
        }
        // This overload has no enable check and never touches EventBuffer. It writes straight to
        // PanelsDB, and any number buffered for the panel stays in place.
        public void UpdateEventNum(int pnlid, int fullupload)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42878));
            try
            {
                 PanelsDB.Instance.UpdateEventNum(pnlid, fullupload);
            }
            catch (Exception ex)
            {
                // Errors are logged under the same label as the three-argument overload, so log
                // entries from the two overloads share that label.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42878), CryptoHelper.LookupString(16914), 9801);
            }
        }

        // Stores the clock value reported for a panel. Failures are logged and swallowed, with no
        // retry.
        public void UpdatePanelClock(int pnlid, DateTime dtPanelClock)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42910));
            try
            {
                PanelsDB.Instance.UpdatePanelClock(pnlid, dtPanelClock);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42910), CryptoHelper.LookupString(16914), 9814);
            }
        }


        // Hands the whole dictionary to PanelsDB in one call. Unlike the buffered UpdateEventNum,
        // it neither reads nor clears EventBuffer.
        public void MassUpdateEventNum(Dictionary<int, int> dct)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42946));
            try
            {
                PanelsDB.Instance.MassUpdateEventNum(dct);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42946), CryptoHelper.LookupString(16914), 9830);
            }
        }

        // Persists the status carried by the given info object. Errors are logged only.
        public void UpdatePanelStatus(BasePanelInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42986));
            try
            {
                PanelsDB.Instance.UpdatePanelStatus(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42986), CryptoHelper.LookupString(16914), 9846);
            }
        }

        // Deletes a panel after clearing panel metrics, inside one try block.
        public void DeletePanel(BasePanelInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(11392));
            try
            {
                // Runs before the panel delete. If it throws, PanelsDB.DeletePanel is skipped and
                // only the log entry remains.
                Delete_Mx_PanelMetrics();
                PanelsDB.Instance.DeletePanel(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11392), CryptoHelper.LookupString(16914), 9863);
            }
        }
        // Passes the panel info to PanelsDB.DownloadPanel. Like the other void methods, a failure
        // is logged and the caller continues without knowing.
        public void DownloadPanel(BasePanelInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(43024));
            try
            {
                PanelsDB.Instance.DownloadPanel(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43024), CryptoHelper.LookupString(16914), 9879);
            }
           
        }
        #endregion
    }
}
