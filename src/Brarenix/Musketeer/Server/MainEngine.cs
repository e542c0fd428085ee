/*
 * Runs the engine's periodic maintenance tick, feeds and drains its message queue, and loads
 * networks, panels, parking areas and cameras from stored records. MaintenanceTimer_Tick stops the
 * engine timer and then runs its steps in a fixed order: event saving, the logon heartbeat or a
 * connection restart, scheduled backup, clear or export actions, extra actions, clock-jump
 * detection, license re-checks, device time sync, periodic cleanup and scheduled reports. It
 * restarts the timer in its finally block. Push posts messages into MessagesQueue with bounded
 * retries. Handle_Messages drains the queue about once a second while bEngineWorks is true, and
 * ProcessAllMessages hands each drained batch to a thread-pool task. The license checks compare
 * camera dictionaries with licensed channel counts and remove the highest keys under each
 * dictionary's lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;



namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
    /// <summary>
    /// Access control main engine
    /// </summary>
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Fires when the timer of the communication tick
        /// </summary>
        /// <param name="state"></param>
        private void MaintenanceTimer_Tick(object state)
        {
            try
            {
                // The timer is stopped before any work and restarted in the finally block. Every
                // exit path re-arms it, including the early return after RestartServer and any
                // caught exception.
                StopMainEngineTimer();

                using (RILCommonDebug.SetTrackingId())
                {
                    RILCommonDebug.DBG("osdpenter timer");
                    if (DB.Instance.GetConnectionCreated())
                    {
                        RILCommonDebug.DBG("osdpstart save events");
                        DB.Instance.SaveEvents();
                        RILCommonDebug.DBG("osdpstop save events");
                    }
                    if (DB.Instance.Started)
                    {
                        // The first tick after start creates one logon record and stores the
                        // returned ID. Later ticks only refresh LastInLiveTime on that same
                        // record, so it acts as a heartbeat.
                        if (lsiLogon == null)
                        {
                            lsiLogon = new LogonServerInfo()
                            {
                                LogonTime = DateTime.Now,
                                LastInLiveTime = DateTime.Now
                            };
                            lsiLogon.ID = DB.Instance.InsertLogonServer(lsiLogon);
                        }
                        else
                        {
                            lsiLogon.LastInLiveTime = DateTime.Now;
                            DB.Instance.UpdateLogonServer(lsiLogon);
                        }
                    }
                    else
                    {
                        //try to reset the connection once the auto restart time has passed
                        if ((DB.Instance.AutoRestartTime.Ticks != 0) &&
                            (DB.Instance.AutoRestartTime <= DateTime.Now))
                        {
                            // An AutoRestartTime of zero ticks means no restart is pending. The
                            // return skips everything below for this tick, and dtCurrentTime is
                            // not updated. The next tick's elapsed therefore spans both intervals.
                            RILCommonDebug.DBG("Trying to automatically restart DB connection");
                            DB.Instance.RestartServer();
                            return;
                        }
                    }
                    // dtNextBackupsDate gates the scan. Once an action is queued it moves 20
                    // minutes ahead, so a due entry is not queued again on every tick. For
                    // example, an action queued at 10:00 means no scan until after 10:20. When
                    // rights are missing the date is not advanced, so the watchdog message repeats
                    // every tick while the entry stays due.
                    if (infNextBackups != null &&
                        dtNextBackupsDate < DateTime.Now)
                    {
                        // Only the first due entry is handled per tick. Entries with iPeriodDays
                        // of 0 are never picked, whatever their dtDataBaseAction.
                        BackupInfo inf = infNextBackups.FirstOrDefault(b => b.iPeriodDays != 0 && b.dtDataBaseAction <= DateTime.Now);
                        if (inf != null)
                        {
                            SqlRightsInfo infRights = DB.Instance.GetSqlRights();
                            switch (inf.eDataBaseAction)
                            {
                                case eDataBaseAction.Backup:
                                    if (infRights.CanDoBackup)
                                    {
                                        this.AddBackup(this, new BackupEventArgs(inf.tBackUpFolder, inf.tFilePrefix, true));
                                        dtNextBackupsDate = DateTime.Now.AddMinutes(20); //wait 20 minutes
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG("ERROR! Doesn't have enough rights: " + infRights);
                                        this.AddWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.NO_RIGHT_TO_BACKUP_7));
                                    }
                                    break;
                                case eDataBaseAction.ClearOldEvents:
                                    // Clearing old events uses the same CanDoBackup check and the
                                    // same watchdog message type as Backup.
                                    if (infRights.CanDoBackup)
                                    {
                                        RILCommonDebug.DBG("osdpadd clear events");
                                        this.AddClearEvents(this, new ClearEventsEventArgs());
                                        dtNextBackupsDate = DateTime.Now.AddMinutes(20); //wait 20 minutes
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG("ERROR! Doesn't have enough rights: " + infRights);
                                        this.AddWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.NO_RIGHT_TO_BACKUP_7));
                                    }
                                    break;
                                case eDataBaseAction.DbExport:
                                    // Export instead requires IsSysAdmin and reports
                                    // NO_EXPORT_RIGHTS_8 when it is missing.
                                    if (infRights.IsSysAdmin)
                                    {
                                        this.AddExport(this, new ExportEventArgs(inf.tExportDBName, inf.bExportAccDenied, inf.bExportAccGrant, inf.bExportAccRecord));
                                        dtNextBackupsDate = DateTime.Now.AddMinutes(20); //wait 20 minutes
                                    }
                                    else
                                    {
                                        RILCommonDebug.DBG("ERROR! Doesn't have enough rights: " + infRights);
                                        this.AddWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.NO_EXPORT_RIGHTS_8));
                                    }
                                    break;
                            }
                        }
                    }
                    if (infNextExtraActions != null)
                    {
                        // Only the first action with DoAction set is handled per tick. The list is
                        // then reloaded through GetExtraActions, even when tPath was empty and
                        // nothing was exported, so the next tick sees the stored dtLastAction.
                        ExtraActionInfo inf = infNextExtraActions.FirstOrDefault(act => act.DoAction);
                        if (inf != null)
                        {
                            switch (inf.eAction)
                            {
                                case eExtraAction.ExportFilteredVistorList:
                                    if (!string.IsNullOrEmpty(inf.tPath))
                                    {
                                        DB.Instance.ExportVisitors(inf.tPath);
                                        inf.dtLastAction = DateTime.Now;
                                        DB.Instance.UpdateExtraAction(inf);
                                    }
                                    break;
                            }
                            infNextExtraActions = DB.Instance.GetExtraActions();
                        }
                    }
                    #region time check

                    // elapsed is the time since the previous tick. A negative value is negated, so
                    // a clock moved backward counts as a jump just like one moved forward. For
                    // example, previous 10:00:00 and now 09:55:00 gives -5 minutes, which becomes
                    // 5 minutes before being compared with TIME_SYNC_DET.
                    TimeSpan elapsed = DateTime.Now - this.dtCurrentTime;
                    this.dtCurrentTime = DateTime.Now;
                    if (elapsed.TotalSeconds < 0)
                    {
                        elapsed = elapsed.Negate();
                    }
                    #endregion

                    #region Maintenance

                    // All maintenance below is skipped while DB.Instance is not started or
                    // DB.DbBlocked is set.
                    if (DB.Instance.Started && !DB.DbBlocked)
                    {
                        bool isLinceseExist = Intellilock.Is_License_File_Exist();
                        if (isLinceseExist)
                        {

                            // License-driven checks run only when the license file exists and has
                            // changed. They recount readers against the reader limit, load or trim
                            // both camera dictionaries, and then raise HaspChanged. isLinceseExist
                            // is always true at that point.
                            if (Intellilock.Check_If_License_Changed())
                            {
                                //if the license has changed then check the license and disable devices according to the license info.
                                CheckNetworksByLicense();
                                CheckHikVisionByHasp();
                                CheckDahuaByHasp();

                                RILCommonDebug.DBG("License Value Was Changed", true);
                                this.AddHaspChanged(this, new HaspStatusEventArgs(isLinceseExist));
                            }
                        }

                        //fire a time sync event
                        if (elapsed > TIME_SYNC_DET)
                        {
                            // The values are copied to an array first, so the loop does not
                            // enumerate the live dictionary.
                            HlxNetwork[] arrHlxNets = this.dctHlxNetworks.Values.ToArray();
                            foreach (HlxNetwork ni in arrHlxNets)
                            {
                                ni.UpdateTimeDate();
                            }

                            foreach (IAcNetwork ni in NetworksManager.Instance.GetNetworks())
                            {
                                ni.UpdateTimeDate();
                            }
                        }
                        // Camera clocks are pushed on a clock jump or once UPDATE_TIME_PERIOD has
                        // passed since dtLastVitraxUpdate. That timestamp advances only when at
                        // least one camera was updated. With no cameras, this block is entered
                        // again on every tick.
                        if ((elapsed > TIME_SYNC_DET) || (dtLastVitraxUpdate + UPDATE_TIME_PERIOD < DateTime.Now))
                        {
                            bool bRefresh = false;
                            CameraViTraxInfo[] arrCams = DB.Instance.GetCameraViTraxs();
                            List<string> lstIpAddress = new List<string>();

                            foreach (CameraViTraxInfo cam in arrCams)
                            {
                                try
                                {
                                    NetworkInfo net = DB.Instance.GetNetworkByCamera(cam.ID);
                                    // A camera is updated only if its ServerVitraxId is a key and
                                    // the inner lookup by tCameraIdent is non-null. Each camera
                                    // has its own try, so one failing camera does not stop the
                                    // others.
                                    if (dctVitrax.ContainsKey(cam.ServerVitraxId) && dctVitrax[cam.ServerVitraxId][cam.tCameraIdent] != null)
                                    {
                                        if (net != null && net.wType == eNetworkType.ACVISION && !lstIpAddress.Contains(net.IPAddress()))
                                        {
                                            lstIpAddress.Add(net.IPAddress());
                                        }

                                        dctVitrax[cam.ServerVitraxId][cam.tCameraIdent].UpdateCameraTime();
                                        bRefresh = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ex.ErrorLog(true);
                                }
                            }

                            Shared.HikVisionLib.HikVisionCameraObject[] arrHikVisionCam = dctHikVisionCameras.Values.ToArray();
                            foreach (Shared.HikVisionLib.HikVisionCameraObject cam in arrHikVisionCam)
                            {
                                try
                                {
                                    cam.SetDateTime(DateTime.Now);
                                    bRefresh = true;
                                }
                                catch (Exception ex) { ex.ErrorLog(true); }
                            }

                            // This group has no per-camera try. An exception from SetDateTime
                            // leaves the loop, reaches the outer catch and ends the tick. bRefresh
                            // is set whenever the dictionary is non-empty.
                            var dahuaCams = dctDahuaCameras.Values.ToArray();
                            if (dahuaCams.Length > 0)
                            {
                                foreach (var dahua in dahuaCams)
                                {
                                    dahua.SetDateTime(DateTime.Now);
                                }
                                bRefresh = true;
                            }

                            if (bRefresh)
                            {
                                dtLastVitraxUpdate = DateTime.Now;
                            }


                        }

                        // Runs once every CLEAR_DUPLICATE_PERIOD. The download cutoff is midnight
                        // five days back: a run at 14:30 on the 10th deletes downloads dated
                        // before midnight of the 5th.
                        if (dtLastClearDuplicate + CLEAR_DUPLICATE_PERIOD < DateTime.Now)
                        {
                            RILCommonDebug.DBG("clear duplicate events from timer");
                            DB.Instance.ClearDuplicateEvents();
                            RILCommonDebug.DBG("clear downloads older than 5 days from timer");
                            DB.Instance.DeleteDownloadsOlderThanDate(DateTime.Now.Date.AddDays(-5));
                            dtLastClearDuplicate = DateTime.Now;
                        }

                        // A non-empty path means a scheduled report was produced, and clients are
                        // notified through ServerRemoting.
                        string tScheduledFilePath = DB.Instance.Reporting.GetScheduledReports();
                        if (!string.IsNullOrEmpty(tScheduledFilePath))
                        {
                            this.ServerRemoting.FireScheduledReportUpdated(new ScheduledReportEventArgs(tScheduledFilePath));
                        }
                    }
                    #endregion Maintenance

                    RILCommonDebug.DBG("osdpexit timer");
                }
            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
            finally
            {
                StartMainEngineTimer();
            }
        }



        public bool IsService
        {
            get;
            set;
        }

        public bool IsRemotingStarted
        {
            get;
            private set;
        }

        public bool ConfigurationModeEnable
        {
            get;
            private set;
        }

        /// <summary>
        /// The thread that the engine runs on
        /// </summary>
        public Thread Engine
        {
            get;
            private set;
        }

        /// <summary>
        /// handle any hevay Database work. to avoid collision in DB query
        /// </summary>
        public void DoDbWork()
        {
            try
            {
                // bdmDbWork holds at most one pending action. Listeners get NEW_DBACTION and a
                // DBEvent with false before Run, then a recomputed status and a DBEvent with true
                // after it. If Run throws, bdmDbWork stays set and the completion events are not
                // sent, so a later call runs the same work again.
                if (bdmDbWork != null)
                {
                    RILCommonDebug.DBG("DoDbWork", true);
                    eDataBaseAction eAction = bdmDbWork.Action;
                    ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(eServerStatus.NEW_DBACTION, eAction));
                    this.ServerRemoting.FireDBEvent(eAction, false);
                    bdmDbWork.Run();
                    bdmDbWork = null;
                    ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
                    this.ServerRemoting.FireDBEvent(eAction, true);
                }
            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
        }
        #region GetComponenets

        /// <summary>
        /// Returns the field's current dictionary itself. UpdateCarParkings replaces the field with
        /// a new dictionary, so a caller holding an older reference keeps seeing the older map.
        /// </summary>
        internal Dictionary<int, AccAreaInfo> GetarParkingDic()
        {
            return this.dctCarParkings;
        }

        #endregion GetComponenets

        #region message processing

        internal void Push(BaseMessage msg)
        {
            // While bEngineWorks is false the message is dropped without logging.
            if (bEngineWorks)
            {
                try
                {
                    RILCommonDebug.DBG(string.Format("Adding {0} to main engine queue, count:{1}",
                                       msg, MessagesQueue.Count));
                    // A false result from Post means the queue declined the message. The loop
                    // retries up to Queue_Diffrential_Limit times, sleeping Task_Queue_Size
                    // milliseconds after each failure, even the last. This blocks the calling
                    // thread. If every attempt fails, the message is dropped.
                    for (int i = 0; i < Queue_Diffrential_Limit; i++)
                    {
                        bool bPost = MessagesQueue.Post(msg);
                        if (bPost)
                        {
                            break;
                        }
                        Thread.Sleep(Task_Queue_Size);
                        RILCommonDebug.DBG(string.Format("Failed to add {0} to main engine queue, count:{1}, retry:{2}/{3}",
                                           msg, MessagesQueue.Count, i + 1, Queue_Diffrential_Limit));
                    }
                }
                catch (Exception ex)
                {
                    ex.ErrorLog(true);
                }
            }
        }



        #endregion message processing



        #region thread loop

        /// <summary>
        /// Marks every stored network as disconnected, writing back only those not already in that
        /// state. It then registers NetworkInfo entries, and Ac825NetworkInfo entries with init
        /// false, with _networkManagment. Other network types are only reset. A null result returns
        /// before the license check and UpdateAllSlots.
        /// </summary>
        internal void UpdateNetworks()
        {
            try
            {
                BaseNetworkInfo[] networks = DB.Instance.GetNetworks();
                if (networks == null)
                {
                    return;
                }
                foreach (BaseNetworkInfo info in networks)
                {
                    if ((info.dtConnected != BaseNetworkInfo.NOT_CONNECTED) ||
                        (info.wStatus != (byte)eNetworkStatus.Disconnected))
                    {
                        info.dtConnected = BaseNetworkInfo.NOT_CONNECTED;
                        info.wStatus = (byte)eNetworkStatus.Disconnected;
                        DB.Instance.UpdateNetwork(info);
                    }

                    if (info is NetworkInfo netinfo)
                    {
                        this._networkManagment.AddNetwork(netinfo);
                    }
                    else if (info is Ac825NetworkInfo net825Info)
                    {
                        this._networkManagment.AddNetwork(net825Info, init: false);
                    }
                }
                CheckNetworksByLicense();
                DB.Instance.UpdateAllSlots();
            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
        }

        private void UpdateHlxNetworks()
        {
            try
            {
                AbstractHlxPanelInfo[] hlxinfos = DB.Instance.GetHlxPanelInfos();
                if (hlxinfos != null)
                {
                    // Only panels whose ID is not yet in dctHlxNetworks are added, so repeated
                    // calls skip existing ones. The Select is lazy, so each panel is added and
                    // then has StartPooling called before the next one is added.
                    foreach (
                        var info in
                            hlxinfos.Where(ni => !this.dctHlxNetworks.ContainsKey(ni.ID)).Select(ni => this.AddHlxNetwork(ni)))
                    {
                        info.StartPooling();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
        }

        private void UpdateCarParkings()
        {
            try
            {
                // ToDictionary throws on duplicate IDs. The exception is logged and the field
                // keeps its previous dictionary because the assignment never runs.
                this.dctCarParkings = DB.Instance.GetAccessArea().Where(area => area.IsParking).ToDictionary(area => area.ID);
            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
        }
        /// <summary>
        /// Counts readers across all panels of all managed networks and compares the total with the
        /// licensed reader limit. For example, networks with 3 and 5 readers give 8; with a limit
        /// of 6 this logs, stores a message and reports whether any panel is currently disabled. No
        /// panel is disabled here. A network whose lookup throws adds nothing to the total.
        /// </summary>
        private void CheckNetworksByLicense()
        {
            try
            {
                var lstNetworks = NetworksManager.Instance.GetNetworks();
                if (!lstNetworks.Any())
                {
                    return;
                }

                int allReaders = 0;

                foreach (var item in lstNetworks)
                {
                    try
                    {
                       
                        BasePanelInfo[] arrPnl = DB.Instance.GetPanelsByNet(item.Info.ID);
                        if (arrPnl != null)
                        {
                            allReaders += arrPnl.Sum(pnl => DB.Instance.GetReadersByPanel(pnl.ID).Length);
                        }
                    }
                    catch (System.InvalidOperationException opExc)
                    {
                        opExc.ErrorLog(true);
                    }
                    catch (Exception ex)
                    {
                        ex.ErrorLog(true);
                    }
                }

                //test if readers exceeding license reader limit after an update license event
                //has occurred.
                if (allReaders > Intellilock.ReaderLimit())
                {
                    new Exception(string.Format(Resources.Strings.strLicenseReader + "{0} Readers in the system", allReaders)).ErrorLog(true);
                    RILCommonDebug.DBG(string.Format(Resources.Strings.strLicenseReader + "{0} Readers in the system", allReaders));
                    DB.Instance.InsertMessage(new MessageInfo { dtDate = DateTime.Now, tEvent = Resources.Strings.strLicenseReader, tLocation = "Server" });
                    bool bFoundDisableReader = DB.Instance.GetPanels().Any(pnl => !pnl.bEnabled);

                    if (bFoundDisableReader)
                    {
                        RILCommonDebug.DBG("Some or All panels were disabled successfully after exceeding reader license limit");
                    }
                    else
                    {
                        RILCommonDebug.DBG("None of the panel was disabled after exceeding reader license limit");
                    }

                }

            }
            catch (Exception ex)
            {
                ex.ErrorLog(true);
            }
        }

        private void CheckHikVisionByHasp()
        {
            // If licensed channels exceed the current count, more cameras are loaded. Otherwise
            // the excess is removed, highest keys first. With keys 1 to 5 and 3 licensed channels,
            // keys 5 and 4 are removed. With equal counts nothing is removed.
            if (Intellilock.Get_License_Detailed().iHikvisionChannels > dctHikVisionCameras.Count)
            {
                UpdateHikVisionCameras();
            }
            else
            {
                lock (objHikVisionLock)
                {
                    int iLicenceValue = Intellilock.Get_License_Detailed().iHikvisionChannels;
                    int iSizeToRemove = dctHikVisionCameras.Count - iLicenceValue;
                    int[] objKeys = dctHikVisionCameras.Keys.OrderBy(i => i).Reverse().ToArray(); // from higher id to lower id

                    try
                    {
                        for (int i = 0; i < iSizeToRemove; i++) // remove from the end
                        {
                            RemoveHikVisionCamera(objKeys[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ErrorLog(true);
                    }
                }
            }
        }

        private void CheckDahuaByHasp()
        {
            // Same rule as the previous check, applied to the other camera dictionary under its
            // own lock.
            if (Intellilock.Get_License_Detailed().iDahuaChannels > dctDahuaCameras.Count)
            {
                LoadDahuaCamera();
            }
            else
            {
                lock (objDahuaLock)
                {
                    var licenceValue = Intellilock.Get_License_Detailed().iDahuaChannels;
                    var iSizeToRemove = dctDahuaCameras.Count - licenceValue;
                    var objKeys = dctDahuaCameras.Keys.OrderBy(i => i).Reverse().ToArray(); // from higher id to lower id

                    try
                    {
                        for (int i = 0; i < iSizeToRemove; i++) // remove from the end
                        {
                            RemoveDahuaCamera(objKeys[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ErrorLog(true);
                    }
                }
            }
        }

        /// <summary>
        /// Polls the queue about once a second and returns only when bEngineWorks is false. Any
        /// exception is logged and the loop continues.
        /// </summary>
        private void Handle_Messages()
        {
            bool bLarge = false;
            while (true)
            {
                try
                {
                    if (!bEngineWorks)
                    {
                        RILCommonDebug.DBG("Exit main loop  Handle_Messages", true);
                        return;
                    }
                    if (MessagesQueue.Count > 0)
                    {
                        if (MessagesQueue.Count > 500)
                        {
                            bLarge = true;
                            RILCommonDebug.DBG("isLarge");
                        }

                        IList<BaseMessage> msgs = null;
                        // TryReceiveAll takes everything buffered at that moment as one batch.
                        if (MessagesQueue.TryReceiveAll(out msgs))
                        {
                            ProcessAllMessages(msgs);
                        }
                    }
                    if (bLarge)
                    {
                        bLarge = false;
                    }
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    ex.ErrorLog(true);
                }
            }
        }

        private void ProcessAllMessages(IList<BaseMessage> messages)
        {
            if (messages == null) return;
            var msgs = messages;
            // The task is not awaited, so Handle_Messages keeps polling while a batch runs.
            // Batches can overlap, and order across batches is not kept. Within a batch, messages
            // run in order, each with its own tracking id. An exception in one message stops the
            // rest of that batch.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    foreach (var msg in msgs)
                    {
                        using (RILCommonDebug.SetTrackingId())
                        {
                            ProcessMessage(msg);
                        }
                    }
                }
                catch(Exception ex)
                {
                    ex.ErrorLog(true);
                }
            }).ConfigureAwait(false);
        }

        #endregion thread loop
    }
}
