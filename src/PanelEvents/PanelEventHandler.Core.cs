/*
 * Core of a singleton that runs periodic server housekeeping for panel networks and cameras. The
 * static constructor validates the license, fixes the intervals and metrics objects, then creates
 * the one instance that GetInstance returns. The maintenance timer handler works through a fixed
 * sequence each tick: database connection refresh, a logon heartbeat or auto-restart, at most one
 * due database action and one pending extra action, license change handling, time sync for panels
 * and cameras, daily cleanup and a scheduled report notice. Other members post messages to a
 * dataflow queue with retries, reset stored network states and end a pending database action while
 * announcing server status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using System.Timers;
using Dispatching;
using Metrics;
using Musketeer.Events;
using Resources;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace PanelEvents
{
    #region Class PanelEventHandler

    internal sealed partial class PanelEventHandler
    {
        #region Members

        public event EventHandler StatusRefreshed;

        #endregion

        #region Construction

        static PanelEventHandler()
        {
            // LicenseManager.Validate throws when the type has no valid license, so type
            // initialization fails before any field below is set and the class cannot be used.
            LicenseManager.Validate(typeof(PanelEventHandler));

            metricsContext = Metric.Context(CryptoHelper.LookupString(80084));
            // Captured once, at type initialization, so it holds the moment the class was first
            // touched.
            AntipassbackThreshold = DateTime.Now;
            IdleInterval = new TimeSpan(hours: 0, minutes: 0, seconds: 20);

            MinuteInterval = new TimeSpan(hours: 0, minutes: 1, seconds: 0);
            CameraTimeSyncInterval = new TimeSpan(hours: 1, minutes: 0, seconds: 0);

            // Used by the maintenance tick: if the time between two ticks exceeds this, the wall
            // clock is taken to have jumped and devices get their time reset.
            ClockJumpThreshold = new TimeSpan(hours: 0, minutes: 15, seconds: 0);

            DailyCleanupInterval = new TimeSpan(hours: 24, minutes: 0, seconds: 0);

            // Both windows are built from DefaultEventCode, one as minutes and one as seconds, so
            // changing that constant changes both.
            ExtendedWindow = new TimeSpan(hours: 0, minutes: DefaultEventCode, seconds: 0);
            AutoOpenWindow = new TimeSpan(hours: 0, minutes: 0, seconds: DefaultEventCode);

            HalfMinuteInterval = new TimeSpan(hours: 0, minutes: 0, seconds: 30);
            TwoSecondInterval = new TimeSpan(hours: 0, minutes: 0, seconds: 2);
            realTimeWindow = new TimeSpan(hours: 0, minutes: 0, seconds: 3);

            meterContext = Metric.Context(CryptoHelper.LookupString(80100));

            queueMeter = GetMetricsContext().Meter(CryptoHelper.LookupString(80126), Unit.Commands, TimeUnit.Seconds);

            // Created last so the instance constructor sees every static interval and metrics
            // field already assigned.
            instance = new PanelEventHandler();
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Returns the dispatcher's shared instance on every call rather than caching it in a
        /// field.
        /// </summary>
        internal EventDispatcher GetEventHub()
        {
            return EventDispatcher.GetInstance();
        }

        private static MetricsContext GetMetricsContext() => meterContext;

        private static Meter GetMeter() => queueMeter;

        public static PanelEventHandler GetInstance()
        {
            return instance;
        }

        public bool GetIsEnabled()
        {
            return isEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            isEnabled = value;
        }

        public bool GetIsPaused() => isPaused;

        private void SetIsPaused(bool value) => isPaused = value;

        public bool GetStopRequested() => stopRequested;

        private void SetStopRequested(bool value) => stopRequested = value;

        public Thread GetWorkerThread() => workerThread;

        private void SetWorkerThread(Thread value) => workerThread = value;

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see and cause changes to the
        /// handler's own area map.
        /// </summary>
        internal Dictionary<int, AccAreaInfo> GetAccessAreas()
        {
            return accAreas;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the periodic maintenance pass; each step guards itself with its own timestamp or
        /// flag so that a frequent tick does only the work that is due.
        /// </summary>
        private void OnMaintenanceTimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                try
                {
                    // Stopped here and restarted in finally, so the early return after
                    // RestartServer and any caught exception still leave the timer running again.
                    statusTimer.Stop();

                    RILCommonDebug.DBG(CryptoHelper.LookupString(79386), false,
                        CryptoHelper.LookupString(79420),
                        CryptoHelper.LookupString(79452), 127);

                    if (ServerDatabase.Instance.GetConnectionCreated())
                    {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(79552), false,
                            CryptoHelper.LookupString(79420),
                            CryptoHelper.LookupString(79452), 130);

                        // Refreshed only when a connection has already been created; otherwise
                        // nothing is reopened here.
                        ServerDatabase.Instance.RefreshConnection();

                        RILCommonDebug.DBG(CryptoHelper.LookupString(79598), false,
                            CryptoHelper.LookupString(79420),
                            CryptoHelper.LookupString(79452), 133);
                    }

                    if (ServerDatabase.Instance.Started)
                    {
                        // The first tick after start inserts a logon row and keeps its database
                        // ID; later ticks only move LastInLiveTime forward on that same row,
                        // acting as a heartbeat.
                        if (logonInfo == null)
                        {
                            logonInfo = new LogonServerInfo
                            {
                                LogonTime = DateTime.Now,
                                LastInLiveTime = DateTime.Now
                            };

                            logonInfo.ID = ServerDatabase.Instance.InsertLogonServer(logonInfo);
                        }
                        else
                        {
                            logonInfo.LastInLiveTime = DateTime.Now;

                            ServerDatabase.Instance.UpdateLogonServer(logonInfo);
                        }
                    }
                    else
                    {
                        // Zero ticks means no restart time is set. With a time set and already
                        // reached, the server restarts and the rest of the pass is skipped.
                        if (ServerDatabase.Instance.AutoRestartTime.Ticks > 0 &&
                            ServerDatabase.Instance.AutoRestartTime <= DateTime.Now)
                        {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(79642), false,
                                CryptoHelper.LookupString(79420),
                                CryptoHelper.LookupString(79452), 159);

                            ServerDatabase.Instance.RestartServer();

                            return;
                        }
                    }

                    // backupsLoadedAt is pushed 20 minutes ahead after an action starts, so for
                    // example an action started at 10:00 blocks the next scan until after 10:20.
                    if (backups != null && backupsLoadedAt < DateTime.Now)
                    {
                        // Only the first entry with a nonzero period that is already due is
                        // handled, so at most one database action runs per tick.
                        BackupInfo backupInfo = backups.FirstOrDefault(e =>
                            e.iPeriodDays != 0 && e.dtDataBaseAction <= DateTime.Now);

                        if (backupInfo != null)
                        {
                            SqlRightsInfo sqlRights = ServerDatabase.Instance.GetSqlRights();

                            switch (backupInfo.eDataBaseAction)
                            {
                                case eDataBaseAction.Backup:

                                    // Without the required SQL right the action is not run and
                                    // backupsLoadedAt is left unchanged, so the same entry is
                                    // found and reported again on the next tick.
                                    if (sqlRights.CanDoBackup)
                                    {
                                        RelayBackup(this, new BackupEventArgs(backupInfo.tBackUpFolder, backupInfo.tFilePrefix, true));
                                        backupsLoadedAt = DateTime.Now.AddMinutes(20);
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG(CryptoHelper.LookupString(18636) + sqlRights, false,
                                            CryptoHelper.LookupString(79420),
                                            CryptoHelper.LookupString(79452), 182);

                                        OnWatchdogMessageReceived(this, new
                                            WatchdogMessageEventArgs(eWathcdogMessageType.NoPremssionForDBAction));
                                    }

                                    break;

                                case eDataBaseAction.ClearEvents:

                                    if (sqlRights.CanDoBackup)
                                    {
                                        RILCommonDebug.DBG(CryptoHelper.LookupString(79736), false,
                                            CryptoHelper.LookupString(79420),
                                            CryptoHelper.LookupString(79452), 189);

                                        RelayClearEvents(this, new ClearEventsEventArgs());
                                        backupsLoadedAt = DateTime.Now.AddMinutes(20);
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG(CryptoHelper.LookupString(18636) + sqlRights, false,
                                            CryptoHelper.LookupString(79420),
                                            CryptoHelper.LookupString(79452), 195);

                                        OnWatchdogMessageReceived(this, new
                                            WatchdogMessageEventArgs(eWathcdogMessageType.NoPremssionForDBAction));
                                    }

                                    break;

                                case eDataBaseAction.ExportAccessoryData:

                                    if (sqlRights.IsSysAdmin)
                                    {
                                        RelayExportDatabase(this, new DeviceEventArgs(backupInfo.tExportDBName,
                                            backupInfo.bExportAccDenied, backupInfo.bExportAccGrant, backupInfo.bExportAccRecord));
                                        backupsLoadedAt = DateTime.Now.AddMinutes(20);
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG(CryptoHelper.LookupString(18636) + sqlRights, false,
                                            CryptoHelper.LookupString(79420),
                                            CryptoHelper.LookupString(79452), 207);

                                        OnWatchdogMessageReceived(this, new
                                            WatchdogMessageEventArgs(eWathcdogMessageType.EmptySqlServerDetected));
                                    }

                                    break;
                            }
                        }
                    }

                    if (extraActions != null)
                    {
                        // Only the first action flagged DoAction is handled in a tick.
                        ExtraActionInfo extraActionInfo = extraActions.FirstOrDefault(act => act.DoAction);

                        if (extraActionInfo != null)
                        {
                            eExtraAction eExtraAction = extraActionInfo.eAction;

                            switch (eExtraAction)
                            {
                                case eExtraAction.ExportVisitors:

                                    // An empty path skips the export and leaves dtLastAction
                                    // unchanged.
                                    if (!String.IsNullOrEmpty(extraActionInfo.tPath))
                                    {
                                        ServerDatabase.Instance.ExportVisitors(extraActionInfo.tPath);

                                        extraActionInfo.dtLastAction = DateTime.Now;

                                        ServerDatabase.Instance.UpdateExtraAction(extraActionInfo);
                                    }

                                    break;

                                default:
                                    break;
                            }

                            // The list is reloaded from the database whenever an action was found,
                            // even one that the switch does not handle.
                            extraActions = ServerDatabase.Instance.GetExtraActions();
                        }
                    }

                    // Measures the wall-clock time since the previous pass and resets the start
                    // point for the next one.
                    TimeSpan loadConfigurationFromFilesTimePassed = DateTime.Now - startTime;

                    startTime = DateTime.Now;

                    // A clock set backwards gives a negative span; negating it means a jump in
                    // either direction is caught, e.g. a clock moved back 30 minutes gives -30,
                    // turned to 30, which exceeds the 15-minute threshold.
                    if (loadConfigurationFromFilesTimePassed.TotalSeconds < 0)
                    {
                        loadConfigurationFromFilesTimePassed = loadConfigurationFromFilesTimePassed.Negate();
                    }

                    if (ServerDatabase.Instance.Started && !ServerDatabase.DbBlocked)
                    {
                        bool isLicenseExist = Brarenix.Musketeer.Server.Licensing.Intellilock.Is_License_File_Exist();
                        if (isLicenseExist)
                        {
                            // Work runs only when the license file exists and has changed since
                            // the last check: reader limits are rechecked and both camera
                            // collections are trimmed before the status event is raised.
                            if (Brarenix.Musketeer.Server.Licensing.Intellilock.Check_If_License_Changed())
                            {
                                CheckReaderLicense();

                                TrimHikVisionCameras();

                                TrimDahuaCameras();

                                RILCommonDebug.DBG(CryptoHelper.LookupString(79780), true,
                                    CryptoHelper.LookupString(79420),
                                    CryptoHelper.LookupString(79452), 256);

                                // isLicenseExist is always true at this point, since this branch
                                // is reached only when the file exists.
                                OnHaspStatusReceived(this, new HaspStatusEventArgs(isLicenseExist));
                            }
                        }

                        // Reached only after a clock jump, for example ticks at 10:00 and 10:20 by
                        // the clock: 20 minutes exceeds 15, so every panel network is sent the
                        // current time and date.
                        if (loadConfigurationFromFilesTimePassed > ClockJumpThreshold)
                        {
                            // ToArray copies the values first, so the loop runs over a snapshot of
                            // the dictionary.
                            foreach (HlxNetwork fastDown in hlxNetworks.Values.ToArray())
                            {
                                fastDown.UpdateTimeDate();
                            }

                            foreach (ModemSupport.IPanelNetwork wlan in NetworksManager.Instance.GetConnectionList())
                            {
                                wlan.UpdateTimeDate();
                            }
                        }

                        // Cameras are synced after a clock jump or once an hour has passed since
                        // the last successful sync, e.g. last sync 09:00 plus one hour is before
                        // 10:01, so a tick at 10:01 syncs.
                        if (loadConfigurationFromFilesTimePassed > ClockJumpThreshold || lastCameraTimeSync + CameraTimeSyncInterval < DateTime.Now)
                        {
                            bool flag = false;

                            CameraViTraxInfo[] cameraViTraxes = ServerDatabase.Instance.GetCameraViTraxs();

                            List<string> list = new List<string>();

                            foreach (CameraViTraxInfo cvci in cameraViTraxes)
                            {
                                // Each camera has its own try, so one failing camera is logged and
                                // the rest are still updated.
                                try
                                {
                                    NetworkInfo networkByCamera = ServerDatabase.Instance.GetNetworkByCamera(cvci.ID);

                                    // A camera is updated only when its server is known and that
                                    // server returns a non-null entry for the camera's identifier.
                                    if (vitraxServers.ContainsKey(cvci.ServerVitraxId) && vitraxServers[cvci.ServerVitraxId][cvci.tCameraIdent] != null)
                                    {
                                        if (networkByCamera != null && networkByCamera.wType == eNetworkType.Wlan && !list.Contains(networkByCamera.IPAddress()))
                                        {
                                            list.Add(networkByCamera.IPAddress());
                                        }

                                        vitraxServers[cvci.ServerVitraxId][cvci.tCameraIdent].UpdateCameraTime();

                                        flag = true;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    RILCommonDebug.ErrorLog(ex1, true, CryptoHelper.LookupString(79420), CryptoHelper.LookupString(79452), 302);
                                }
                            }

                            HikVisionCameraObject[] array = hikVisionCameras.Values.ToArray();

                            foreach (HikVisionCameraObject hikVisionCameraObject2 in array)
                            {
                                try
                                {
                                    hikVisionCameraObject2.SetDateTime(DateTime.Now);

                                    flag = true;
                                }
                                catch (Exception ex2)
                                {
                                    RILCommonDebug.ErrorLog(ex2, true, CryptoHelper.LookupString(79420), CryptoHelper.LookupString(79452), 317);
                                }
                            }

                            DahuaCameraObject[] dhCameraList = dahuaCameras.Values.ToArray();

                            // These calls have no per-camera try, so an exception here goes to the
                            // outer catch and the rest of this pass is skipped.
                            if (dhCameraList.Length != 0)
                            {
                                foreach (DahuaCameraObject nvr in dhCameraList)
                                {
                                    nvr.SetDateTime(DateTime.Now);
                                }

                                flag = true;
                            }

                            // The sync time moves only when at least one camera was updated; with
                            // none, the hourly condition stays true and a sync is tried again on
                            // every tick.
                            if (flag)
                            {
                                lastCameraTimeSync = DateTime.Now;
                            }
                        }

                        if (lastDailyCleanup + DailyCleanupInterval < DateTime.Now)
                        {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(79834), false,
                                CryptoHelper.LookupString(79420),
                                CryptoHelper.LookupString(79452), 341);

                            // Runs at most once per 24 hours, measured from the last cleanup.
                            ServerDatabase.Instance.ClearDuplicateEvents();

                            RILCommonDebug.DBG(CryptoHelper.LookupString(79904), false,
                                CryptoHelper.LookupString(79420),
                                CryptoHelper.LookupString(79452), 344);

                            // The cutoff is midnight five days before today, so downloads from the
                            // last five calendar days plus today are kept whatever the time of
                            // day.
                            ServerDatabase.Instance.DeleteDownloadsOlderThanDate(DateTime.Now.Date.AddDays(-5));

                            lastDailyCleanup = DateTime.Now;
                        }

                        string nextScheduledLoadDate = ServerDatabase.Instance.Reporting.GetScheduledReports();

                        // The event is raised only when the reporting query returns a non-empty
                        // value.
                        if (!String.IsNullOrEmpty(nextScheduledLoadDate))
                        {
                            GetEventHub().
                                FireScheduledReportUpdated(new ScheduledReportEventArgs(nextScheduledLoadDate));
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true,
                        CryptoHelper.LookupString(79420),
                        CryptoHelper.LookupString(79452), 364);
                }
            }
            finally
            {
                statusTimer.Start();
                RILCommonDebug.DBG(CryptoHelper.LookupString(79996), false,
                    CryptoHelper.LookupString(79420),
                    CryptoHelper.LookupString(79452),
                    369);
                // Runs on every pass, including the early return and after errors.
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private void LogError(string message)
        {
            // Wraps the message in an Exception so that it goes through the same error log path as
            // caught exceptions.
            RILCommonDebug.ErrorLog(new Exception(message), true, CryptoHelper.LookupString(80028), CryptoHelper.LookupString(79452), 378);
        }

        /// <summary>
        /// Ends the pending database action held in currentState, if any; with none it does
        /// nothing.
        /// </summary>
        public void ReleaseDatabaseConnection()
        {
            try
            {
                if (currentState != null)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(80146),
                        true, CryptoHelper.LookupString(80146),
                        CryptoHelper.LookupString(79452), 442);

                    // The action is read before Complete and the reset to null, because both
                    // events after the reset must still report which action this was.
                    var capturedReason = currentState.GetDataBaseAction();
                    // Listeners first see a restarting status and a DB event with false, then
                    // after the state is cleared a freshly computed status and a DB event with
                    // true.
                    GetEventHub().
                        FireServerStatusChanged(new ServerStatusChangedEventArgs(
                            eServerStatus.RestartingServer, capturedReason));
                    GetEventHub().
                        FireDBEvent(capturedReason, false);

                    currentState.Complete();

                    // Cleared before ComputeServerStatus runs, so that status is computed with no
                    // pending action.
                    currentState = null;

                    GetEventHub().
                        FireServerStatusChanged(new ServerStatusChangedEventArgs(
                            ComputeServerStatus()));
                    GetEventHub().
                        FireDBEvent(capturedReason, true);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(80146),
                    CryptoHelper.LookupString(79452), 454);
            }
        }

        /// <summary>
        /// Does nothing while forwarding is disabled. Otherwise it retries Post up to
        /// DefaultEventCode times, sleeping ConditionalCommandCode milliseconds after each declined
        /// attempt.
        /// </summary>
        internal void PostMessage(BaseMessage message)
        {
            if (!forwardingEnabled)
            {
                return;
            }

            try
            {
                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(80166), message, messageQueue.Count), false,
                    CryptoHelper.LookupString(80254),
                    CryptoHelper.LookupString(79452), 476);

                for (int attempt = 0; attempt < DefaultEventCode; attempt++)
                {
                    // A dataflow block returns false from Post when it declines the message, for
                    // example when a bounded buffer is full; the loop stops at the first accepted
                    // post.
                    bool posted = messageQueue.Post(message);
                    if (posted)
                    {
                        break;
                    }

                    // If every attempt is declined the message is dropped, leaving only the
                    // per-attempt debug lines as a trace.
                    Thread.Sleep(ConditionalCommandCode);

                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(80266), message, messageQueue.Count, attempt + 1, DefaultEventCode), false,
                        CryptoHelper.LookupString(80254),
                        CryptoHelper.LookupString(79452), 487);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80254),
                    CryptoHelper.LookupString(79452), 492);
            }
        }

        /// <summary>
        /// Brings every stored network back to the not-connected state and registers it again, then
        /// rechecks reader licensing and updates all slots.
        /// </summary>
        internal void ResetNetworkStatuses()
        {
            try
            {
                BaseNetworkInfo[] networks = ServerDatabase.Instance.GetNetworks();
                // A null result from the database ends the reset without touching licensing or
                // slots.
                if (networks == null)
                {
                    return;
                }

                foreach (BaseNetworkInfo network in networks)
                {
                    // Only networks whose connection time or status differ from the reset values
                    // are written back, which avoids a database update for networks already reset.
                    if (network.dtConnected != BaseNetworkInfo.NOT_CONNECTED || network.wStatus != 4)
                    {
                        network.dtConnected = BaseNetworkInfo.NOT_CONNECTED;
                        network.wStatus = 4;
                        ServerDatabase.Instance.UpdateNetwork(network);
                    }

                    // Each network is registered by its concrete type; a type that matches neither
                    // branch is reset in the database but not registered.
                    if (network is NetworkInfo)
                    {
                        networkRegistry.AddNetwork((NetworkInfo)network);
                    }
                    else if (network is Ac825NetworkInfo)
                    {
                        networkRegistry.AddAc825Network((Ac825NetworkInfo)network, false);
                    }
                }

                // Runs after all networks are registered, so the license check sees the full set
                // of networks.
                CheckReaderLicense();

                ServerDatabase.Instance.UpdateAllSlots();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80398),
                    CryptoHelper.LookupString(79452), 532);
            }
        }

        #endregion
    }

    #endregion
}
