/*
 * Part of the server database class that deals with panels: it raises events for full uploads,
 * firmware updates, manual operations, panel tests and manual extension searches, and it passes
 * panel insert, update and disable calls to the PanelsDB singleton. Most operations first call
 * EnsureReadyAndTrack with their own name. They then make the call inside a try/catch that logs
 * failures through RILCommonDebug.ErrorLog and returns null, false or nothing. Event subscriptions
 * go through lock-free compare-exchange loops on private handler fields. ManualOperaionPanel also
 * keeps per-panel timestamps in the shared lastActionTimes dictionary so that FORMAT_ALL requests
 * are throttled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Data.SqlClient;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared; 
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System.Linq;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        /// <summary>
        /// Subscribing reads the current delegate and builds a new combined delegate from it. It
        /// stores the result only if fullUploadHandler still holds the value that was read. If
        /// another thread changed the field in between, CompareExchange returns that newer value,
        /// the reference check fails, and the loop runs again from the newer value, so no
        /// concurrent subscription is lost.
        /// </summary>
        public event EventHandler<FullUploadEventArgs> FullUploadInitialized
        {
            add
            {
                EventHandler<FullUploadEventArgs> current = fullUploadHandler;
                EventHandler<FullUploadEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FullUploadEventArgs> combined = (EventHandler<FullUploadEventArgs>)(Delegate.Combine(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref fullUploadHandler, combined, original);
                }
                while ((object)current != (object)original);
            }

            // Unsubscribing uses the same retry loop with Delegate.Remove. If value is not
            // subscribed, Remove returns the list unchanged and the exchange has no effect.
            // Removing the only handler leaves the field null, and the raisers below check for
            // that.
            remove
            {
                EventHandler<FullUploadEventArgs> current = fullUploadHandler;
                EventHandler<FullUploadEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FullUploadEventArgs> reduced = (EventHandler<FullUploadEventArgs>)(Delegate.Remove(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref fullUploadHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Raises FullUploadInitialized for the panel with the flag set to false. If a subscriber
        /// throws, the exception is caught and logged here. Any subscribers later in the invocation
        /// list are then not called for this upload.
        /// </summary>
        public void StartFullUpload(BasePanelInfo pnl)
        {
            // The tracking call runs before the try block, so anything it throws goes back to the
            // caller and is not logged here.
            EnsureReadyAndTrack("StartFullUpload ");
            try
            {
                if (fullUploadHandler != null)
                    fullUploadHandler(this, new FullUploadEventArgs(pnl, false));
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "StartFullUpload ", "iPanel", 9898);
            }


        }

        /// <summary>
        /// Does the same as StartFullUpload, but the event args also carry a start date, so
        /// subscribers can limit the upload to data from that time onward.
        /// </summary>
        public void StartFullUploadFromDate(BasePanelInfo pnl, DateTime from)
        {
            EnsureReadyAndTrack("StartFullUploadFromDate ");
            try
            {
                if (fullUploadHandler != null)
                    fullUploadHandler(this, new FullUploadEventArgs(pnl, false, from));
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "StartFullUploadFromDate ", "iPanel", 9915);
            }


        }

        /// <summary>
        /// Does the same as StartFullUpload, but the args carry an integer start index. The
        /// FullUploadEventArgs overload is chosen by the type of from.
        /// </summary>
        public void StartFullUploadFromIndex(BasePanelInfo pnl, int from)
        {
            EnsureReadyAndTrack("StartFullUploadFromIndex ");
            try
            {
                if (fullUploadHandler != null)
                    fullUploadHandler(this, new FullUploadEventArgs(pnl, false, from));
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "StartFullUploadFromIndex ", "iPanel", 9932);
            }

        }
        /// <summary>
        /// Returns the panel that PanelsDB produces after adding a board. A null result can mean
        /// that PanelsDB threw, which is logged, or that it returned null itself.
        /// </summary>
        public BasePanelInfo InsertBoardToPanel(BasePanelInfo panel)
        {

            EnsureReadyAndTrack("InsertBoardToPanel ");
            try
            {
                return BaseDB<ACDAL.PanelsDB>.Instance.InsertBoardToPanel(panel);

            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "InsertBoardToPanel ", "iPanel", 9947);
                return null;
            }

        }
        /// <summary>
        /// Passes the interlock and antipassback flag arrays and the filter list to PanelsDB
        /// unchanged. Any exception is logged and turned into a null return.
        /// </summary>
        public BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {

            EnsureReadyAndTrack("InsertPanel ");
            try
            {
                return BaseDB<ACDAL.PanelsDB>.Instance.InsertPanel(info, interlock, antip, filters);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "InsertPanel ", "iPanel", 9964);
                return null;
            }

        }



        /// <summary>
        /// FORMAT_ALL requests are limited to one per panel every three minutes. Other manual types
        /// skip the check. A throttled call returns false before EnsureReadyAndTrack, so it is
        /// neither tracked nor sent to PanelsDB.
        /// </summary>
        public bool ManualOperaionPanel(int pnlid, ManualOperaionInfo op)
        {
            if (op.ManualType == eManual.FORMAT_ALL)
            {
                // The value set here is overwritten by TryGetValue. It only satisfies the out
                // parameter.
                DateTime last = DateTime.Now;
                if (lastActionTimes.TryGetValue(pnlid, out last))
                {
                    // Example: a format accepted at 10:00 stores 10:00. A second request at 10:02
                    // compares 10:03 with 10:02 and is rejected, and the stored time stays 10:00.
                    // A request at 10:04 passes and stores 10:04. The window therefore counts from
                    // the last accepted format, not from the last attempt.
                    if (last.AddMinutes(3) > DateTime.Now)
                        return false;
                    // Reached only after the three-minute window has passed. The new time restarts
                    // the window for this panel.
                    lastActionTimes[pnlid] = DateTime.Now;
                }
                else
                    lastActionTimes.Add(pnlid, DateTime.Now);

            }
            EnsureReadyAndTrack("ManualOperaionPanel ");
            try
            {
                // Note that lastActionTimes is already updated before this call runs. A format
                // that then fails or throws still blocks the next attempt for three minutes.
                return BaseDB<ACDAL.PanelsDB>.Instance.ManualOperaionPanel(pnlid, op);

            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "ManualOperaionPanel ", "iPanel", 9999);
                return false;
            }


        }

        /// <summary>
        /// The public overload for a full update. It always sends noevent and critical as false.
        /// </summary>
        public void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {
            UpdatePanel(info, interlock, antip, filters, false, false);
        }
        /// <summary>
        /// Updates only the panel record flags path. It passes null for interlock, antipassback and
        /// filters, and leaves PanelsDB to decide what null means for those.
        /// </summary>
        public void UpdatePanel(BasePanelInfo info, bool noevent, bool critical)
        {
            UpdatePanel(info, null, null, null, noevent, critical);
        }
        /// <summary>
        /// Unlike its neighbours, it calls PanelsDB directly with no tracking and no try/catch, so
        /// any exception goes straight to the caller.
        /// </summary>
        public void PanelsDisabled(bool bHandling)
        {
            BaseDB<ACDAL.PanelsDB>.Instance.PanelsDisabled(bHandling);
        }
        /// <summary>
        /// Disables a single panel by id. A failure is only logged, and the caller gets no result
        /// back.
        /// </summary>
        public void PanelDisabledByID(int id)
        {

            EnsureReadyAndTrack("PanelDisabledByID ");
            try
            {
                BaseDB<ACDAL.PanelsDB>.Instance.PanelDisabledByID(id);

            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "PanelDisabledByID ", "iPanel", 10032);
            }

        }


        /// <summary>
        /// Common worker for both public UpdatePanel overloads. It logs and swallows exceptions, so
        /// callers cannot tell from here whether the update succeeded.
        /// </summary>
        private void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters, bool noevent, bool critical)
        {

            EnsureReadyAndTrack("UpdatePanel ");
            try
            {
                BaseDB<ACDAL.PanelsDB>.Instance.UpdatePanel(info, interlock, antip, filters, noevent, critical);

            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "UpdatePanel ", "iPanel", 10047);
            }


        }

        /// <summary>
        /// Delegates to the PanelsDB method with the same name. The panel info is passed through
        /// unchanged, and errors are logged under that method's name.
        /// </summary>
        internal void DisablePanelsExtensionsBy825(Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo info)
        {
            EnsureReadyAndTrack("DisablePanelsExtensionsBy825 ");
            try
            {
                BaseDB<ACDAL.PanelsDB>.Instance.DisablePanelsExtensionsBy825(info);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "DisablePanelsExtensionsBy825 ", "iPanel", 10063);
            }


        }

        /// <summary>
        /// Tracks and logs under the "UpdatePanel " label. Log entries from this method can only be
        /// told apart from the full update by the number passed to ErrorLog.
        /// </summary>
        internal void UpdatePanelOnly(BasePanelInfo info, bool noevent)
        {

            // Uses the same tracking name as UpdatePanel, so the tracking cannot tell the two
            // update paths apart.
            EnsureReadyAndTrack("UpdatePanel ");
            try
            {
                BaseDB<ACDAL.PanelsDB>.Instance.UpdatePanelOnly(info, noevent);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "UpdatePanel ", "iPanel", 10079);
            }

        }

        /// <summary>
        /// Uses the same compare-exchange subscription pattern as FullUploadInitialized, on
        /// panelManualOperatHandler. OnPanelManualOperate raises it.
        /// </summary>
        public event EventHandler<EntityEventArgs> PanelManualOperat
        {
            add
            {
                EventHandler<EntityEventArgs> current = panelManualOperatHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> combined = (EventHandler<EntityEventArgs>)(Delegate.Combine(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref panelManualOperatHandler, combined, original);
                }
                while ((object)current != (object)original);
            }

            remove
            {
                EventHandler<EntityEventArgs> current = panelManualOperatHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> reduced = (EventHandler<EntityEventArgs>)(Delegate.Remove(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref panelManualOperatHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Uses the same lock-free subscription pattern, on panelTestHandler. OnPanelTested raises
        /// it.
        /// </summary>
        public event EventHandler<EntityEventArgs> PanelTest
        {
            add
            {
                EventHandler<EntityEventArgs> current = panelTestHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> combined = (EventHandler<EntityEventArgs>)(Delegate.Combine(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref panelTestHandler, combined, original);
                }
                while ((object)current != (object)original);
            }

            remove
            {
                EventHandler<EntityEventArgs> current = panelTestHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> reduced = (EventHandler<EntityEventArgs>)(Delegate.Remove(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref panelTestHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// The event name is kept exactly as written, because subscribers refer to it by that name.
        /// It is backed by searchExtensionManualHandler and raised by OnManualExtensionSearch.
        /// </summary>
        public event EventHandler<EntityEventArgs> _evSearchExtnsionManual
        {
            add
            {
                EventHandler<EntityEventArgs> current = searchExtensionManualHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> combined = (EventHandler<EntityEventArgs>)(Delegate.Combine(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref searchExtensionManualHandler, combined, original);
                }
                while ((object)current != (object)original);
            }

            remove
            {
                EventHandler<EntityEventArgs> current = searchExtensionManualHandler;
                EventHandler<EntityEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EntityEventArgs> reduced = (EventHandler<EntityEventArgs>)(Delegate.Remove(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref searchExtensionManualHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Uses the same lock-free subscription pattern, on firmwareUpdateHandler.
        /// FirmwareUpdatePanel raises it.
        /// </summary>
        public event EventHandler<FirmwareUpdateEventArgs> FirmwareUpdate
        {
            add
            {
                EventHandler<FirmwareUpdateEventArgs> current = firmwareUpdateHandler;
                EventHandler<FirmwareUpdateEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FirmwareUpdateEventArgs> combined = (EventHandler<FirmwareUpdateEventArgs>)(Delegate.Combine(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref firmwareUpdateHandler, combined, original);
                }
                while ((object)current != (object)original);
            }

            remove
            {
                EventHandler<FirmwareUpdateEventArgs> current = firmwareUpdateHandler;
                EventHandler<FirmwareUpdateEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FirmwareUpdateEventArgs> reduced = (EventHandler<FirmwareUpdateEventArgs>)(Delegate.Remove(original, value));
                    current = System.Threading.Interlocked.CompareExchange(ref firmwareUpdateHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Copies the handler field to a local first, so the null check and the call use the same
        /// delegate even if someone unsubscribes between them. There is no tracking call and no
        /// try/catch, so an exception from a subscriber reaches the caller.
        /// </summary>
        public void FirmwareUpdatePanel(Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo pnl, string frm, int[] extIds, string frmVer)
        {
            EventHandler<FirmwareUpdateEventArgs> e = firmwareUpdateHandler;
            if (e != null)
                e(this, new FirmwareUpdateEventArgs(pnl, frm, extIds, frmVer));
        }

        /// <summary>
        /// Relays a manual-operation notification to PanelManualOperat subscribers. It passes the
        /// original sender and args on unchanged, rather than this object.
        /// </summary>
        private void OnPanelManualOperate(object sender, EntityEventArgs e)
        {
            try
            {
                // Reading the field once avoids a null call if the last subscriber leaves between
                // the check and the call.
                EventHandler<EntityEventArgs> handler = panelManualOperatHandler;
                if (handler != null)
                    handler(sender, e);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "PanelManualOperat_eventHandler ", "iPanel", 10109);
            }

        }
        /// <summary>
        /// Relays a test notification to PanelTest subscribers in the same way. It logs under the
        /// manual-operate label, so its log entries differ only by their number.
        /// </summary>
        private void OnPanelTested(object sender, EntityEventArgs e)
        {
            try
            {
                EventHandler<EntityEventArgs> handler = panelTestHandler;
                if (handler != null)
                    handler(sender, e);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "PanelManualOperat_eventHandler ", "iPanel", 10125);
            }

        }
        /// <summary>
        /// Relays manual extension-search notifications to _evSearchExtnsionManual subscribers. A
        /// subscriber exception is logged and does not propagate to whoever raised the original
        /// notification.
        /// </summary>
        private void OnManualExtensionSearch(object sender, EntityEventArgs e)
        {
            try
            {
                EventHandler<EntityEventArgs> handler = searchExtensionManualHandler;
                if (handler != null)
                    handler(sender, e);
            }
            catch (Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, "_evSearchExtnsionManual_eventHandler ", "iPanel", 10141);
            }


        }
    }
}
