/*
 * Forwards output, panel-filter and panel queries and changes to the shared BaseDB singletons of
 * OutputDB, PanelFilterDB and PanelsDB. Each forwarding method first calls EnsureReadyAndTrack
 * with a looked-up string. It then runs the data call inside a try block whose catch logs through
 * RILCommonDebug.ErrorLog. Most read methods that fail may call themselves again and otherwise
 * return null or 0, while write methods only log. Successful output inserts, updates and deletes
 * then notify OutputsUpdated subscribers with the affected panel entity.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Resources;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB,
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
                             IColor,//combos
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
                             IVehicle,
                             IVehicleManufactor,
                             IVehicleType,
                             IVehicleAccessGroup,
                             IVehicleAccessGrpCameraTZ,
                             ILPROutput
    {
        #region IInOut Members

        // Returns the outputs OutputDB holds for group grp. On failure it logs, then calls itself
        // again when GetCallerFunction(1) and GetCallerFunction(2) report different functions, and
        // returns null otherwise. That comparison is the only thing in this method that ends the
        // self-call, so callers must handle a null result.
        public InOutInfo[] GetOutputsByGroup(int grp)
        {
            // Runs outside the try block, so anything it throws reaches the caller instead of
            // being logged here; the same looked-up string is passed again to ErrorLog below.
            EnsureReadyAndTrack(CryptoHelper.LookupString(41574));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputsByGroup(grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41574), CryptoHelper.LookupString(16914), 9224);
                // A repeated call that succeeds returns real data, while one that also fails and
                // reaches the null branch returns null to the outer call.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByGroup(grp) : null;
            }
        }

        // Returns the outputs OutputDB holds for network idNet, with the same
        // log-then-retry-or-null handling as GetOutputsByGroup.
        public InOutInfo[] GetOutputsByNetwork(int idNet)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41612));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputsByNetwork(idNet);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41612), CryptoHelper.LookupString(16914), 9238);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByNetwork(idNet) : null;
            }
        }

        // Returns the outputs OutputDB holds for panel pnlid; failure handling matches the other
        // output queries, so null is possible.
        public InOutInfo[] GetOutputsByPanel(int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41654));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputsByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41654), CryptoHelper.LookupString(16914), 9252);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByPanel(pnlid) : null;
            }
        }

        // Passes both the type array and the panel id to OutputDB unchanged, so an empty or null
        // types array is handled only by OutputDB. On failure the same self-call-or-null rule
        // applies.
        public InOutInfo[] GetOutputsByType(eInOutType[] types, int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41692));
            try
            {
                return BaseDB<OutputDB>.Instance.GetOutputsByType(types, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41692), CryptoHelper.LookupString(16914), 9266);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByType(types, pnlid) : null;
            }
        }

        // Writes the status carried in info. It does not raise OutputsUpdated, unlike the other
        // output writes below, and it returns nothing to show whether the write succeeded.
        public void UpdateOutputStatus(InOutInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41728));
            try
            {
                BaseDB<OutputDB>.Instance.UpdateOutputStatus(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41728), CryptoHelper.LookupString(16914), 9283);
            }
        }

        // Deletes output number output on panel pnl, then notifies subscribers with the panel
        // entity, not with the output.
        public void DeleteOutput(int output, int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41768));
            try
            {
                BaseDB<OutputDB>.Instance.DeleteOutput(output, pnl);
                // Sits after the delete inside the same try, so subscribers hear nothing when the
                // delete throws. An exception from GetPanelsById or from raising the event is
                // logged by the catch as if the delete had failed, although the row is already
                // gone.
                RaiseOutputUpdated(GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41768), CryptoHelper.LookupString(16914), 9300);
            }
        }

        // Removes every output OutputDB stores for panel pnl and then raises one OutputsUpdated
        // event for that panel. It does not raise one event for each output removed.
        public void DeleteOutputByPanel(int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41796));
            try
            {
                BaseDB<OutputDB>.Instance.DeleteOutputByPanel(pnl);
                // Same ordering as DeleteOutput: the event follows only a successful database
                // call.
                RaiseOutputUpdated(GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41796), CryptoHelper.LookupString(16914), 9317);
            }
        }

        // Inserts info and notifies subscribers with the panel named by info.IdPanel. A null info
        // throws inside the try and is only logged.
        public void InsertOutput(InOutInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41838));
            try
            {
                BaseDB<OutputDB>.Instance.InsertOutput(info);
                // Looks up the panel again after the insert so the event argument is the stored
                // panel entity.
                RaiseOutputUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41838), CryptoHelper.LookupString(16914), 9334);
            }
        }

        // Updates info, then raises OutputsUpdated for info.IdPanel exactly as InsertOutput does.
        public void UpdateOutput(InOutInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41866));
            try
            {
                BaseDB<OutputDB>.Instance.UpdateOutput(info);
                RaiseOutputUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41866), CryptoHelper.LookupString(16914), 9351);
            }
        }

        // Custom accessors attach and detach handlers on the outputsUpdatedHandler delegate, which
        // RaiseOutputUpdated reads.
        public event EventHandler<EntityEventArgs> OutputsUpdated
        {
            add { outputsUpdatedHandler += value; }
            remove { outputsUpdatedHandler -= value; }
        }

        // Packs the panel entity and its ID into an EntityEventArgs and invokes all subscribers
        // synchronously on the calling thread.
        private void RaiseOutputUpdated(BaseEntityInfo info)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // after the null check cannot leave a null delegate to invoke.
            EventHandler<EntityEventArgs> handler = outputsUpdatedHandler;
            if (handler != null)
            {
                // Reads info.ID, so a null info throws here. The throw reaches the catch of the
                // output write that called this method.
                handler(this, new EntityEventArgs(info, info.ID));
            }
        }
        #endregion

        #region IPanelFilter Members

        // Saves the changed filter through PanelFilterDB; a failure is logged and not reported to
        // the caller.
        public void UpdateFilter(PanelFilterInfo panelFilter)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41894));
            try
            {
                BaseDB<PanelFilterDB>.Instance.UpdateFilter(panelFilter);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41894), CryptoHelper.LookupString(16914), 9380);
            }
        }

        // Deletes the filter whose AutoNum key is given; a key with no matching filter is left to
        // PanelFilterDB.
        public void DeleteFilter(long AutoNum)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41922));
            try
            {
                BaseDB<PanelFilterDB>.Instance.DeleteFilter(AutoNum);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41922), CryptoHelper.LookupString(16914), 9396);
            }
        }

        // Removes the filters PanelFilterDB holds for panel IdPanel, with log-only error handling.
        public void DeleteFilterByPanel(int IdPanel)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41950));
            try
            {
                BaseDB<PanelFilterDB>.Instance.DeleteFilterByPanel(IdPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41950), CryptoHelper.LookupString(16914), 9412);
            }
        }

        // Returns all panel filters. On failure it applies the same self-call-or-null rule as the
        // output queries.
        public PanelFilterInfo[] GetPanelsFilter()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(41992));
            try
            {
                return BaseDB<PanelFilterDB>.Instance.GetPanelsFilter();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(41992), CryptoHelper.LookupString(16914), 9425);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsFilter() : null;
            }
        }

        // Returns the filters for panel IdPanel, with the same log-then-retry-or-null handling.
        public PanelFilterInfo[] GetFilterByIdPanel(int IdPanel)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42026));
            try
            {
                return BaseDB<PanelFilterDB>.Instance.GetFilterByIdPanel(IdPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42026), CryptoHelper.LookupString(16914), 9439);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFilterByIdPanel(IdPanel) : null;
            }
        }

        // Returns the int produced by PanelFilterDB.InsertFilter.
        public int InsertFilter(PanelFilterInfo PanelFilter)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42066));
            try
            {
                return BaseDB<PanelFilterDB>.Instance.InsertFilter(PanelFilter);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42066), CryptoHelper.LookupString(16914), 9456);
                // Unlike the read methods, a failed insert is not repeated, and 0 is the failure
                // value callers see.
                return 0;
            }
        }

        // Hands the whole array and panelID to PanelFilterDB in one call and returns the array it
        // gives back.
        public PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] PanelFilter, int panelID)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42094));
            try
            {
                return BaseDB<PanelFilterDB>.Instance.InsertFilterArray(PanelFilter, panelID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42094), CryptoHelper.LookupString(16914), 9473);
                // A failure returns null without a second attempt, so a repeated insert cannot add
                // the filters twice.
                return null;
            }
        }

        // Returns a single filter by IdFilter, or null when a failure is not recovered by the
        // repeated call.
        public PanelFilterInfo GetFilterByID(int IdFilter)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42132));
            try
            {
                return BaseDB<PanelFilterDB>.Instance.GetFilterByID(IdFilter);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42132), CryptoHelper.LookupString(16914), 9487);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFilterByID(IdFilter) : null;
            }
        }

        #endregion

        #region IPanels Members

        // Returns the panels PanelsDB.GetFreeAccGrpPanels yields for network net and group grp,
        // with the usual self-call-or-null failure path.
        public BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42162));
            try
            {
                return BaseDB<PanelsDB>.Instance.GetFreeAccGrpPanels(net, grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42162), CryptoHelper.LookupString(16914), 9503);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeAccGrpPanels(net, grp) : null;
            }
        }

        // Returns PanelsDB.GetFreeHardware for network net.
        public int GetFreeHardware(int net)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42204));
            try
            {
                return BaseDB<PanelsDB>.Instance.GetFreeHardware(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42204), CryptoHelper.LookupString(16914), 9517);
                // The fallback here is 0 rather than null because the result is an int, so callers
                // cannot tell a logged failure from a genuine 0 result.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeHardware(net) : 0;
            }
        }

        // Mirrors GetFreeHardware but calls PanelsDB.GetFreeHardwareSecond; it also falls back to
        // 0 after a failed repeat.
        public int GetFreeHardwareSecond(int net)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(42238));
            try
            {
                return BaseDB<PanelsDB>.Instance.GetFreeHardwareSecond(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(42238), CryptoHelper.LookupString(16914), 9531);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeHardwareSecond(net) : 0;
            }
        }
        #endregion
    }
}
