/*
 * Routes server events either to panel networks or into queued database work. Handlers aimed at
 * panels (set time, user status, time request, manual operation, firmware) find each entity's
 * network through NetworksManager.Instance and skip any entity whose network is not registered.
 * They then queue a request on that connection. Database handlers (backup, export, imports, clear,
 * restart, shrink, copy, event cleanup) each build a task object, store it in the shared
 * currentState field and then call BeginShutdown. Other handlers cache the backup list and create
 * or remove LPR network receivers, and each catch block passes its exception to
 * RILCommonDebug.ErrorLog instead of rethrowing.
 */
using ClearDatabaseTasks;
using CopyDatabaseTasks;
using ExportDatabaseTasks;
using ImportDatabaseTasks;
using ImportEarlierDatabaseTasks;
using ImportOldDatabaseTasks;
using KP46sJ6l9AUSnnKGEN;
using ModemSupport;
using Musketeer.Events;
using nOLpCiXSRj7pmioONQ;
using PanelEventsTasks;
using PanelProtocol;
using Resources;
using RestartDatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using ShrinkDatabaseTasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Runs only when the feature check passes. For each panel it stores the new offset, saves
        /// the panel record and then queues a time update on its network.
        /// </summary>
        void OnUpdateTimeDate(object b, UpdateTimeDateEventArgs c)
        {

            if (CryptoHelper.IsEnabled(488))
            {
                try
                {
                    // Cast throws if any element is not a BasePanelInfo, so the outer catch logs
                    // it and the remaining panels are not handled.
                    IEnumerable<BasePanelInfo> entities = c.entArr.Cast<BasePanelInfo>();
                    foreach (BasePanelInfo info in entities.Where(info => NetworksManager.Instance.ContainsNetwork(info.IdNetwork)))
                    {

                        IPanelNetwork network = NetworksManager.Instance.FindConnection(info.IdNetwork);

                        // The indexer may yield null when the network has no panel with this
                        // hardware id, and such entries are skipped.
                        IPanel panel = network[info.IdHardware];

                        if (panel != null)
                        {
                            // The offset is written into BaseInfo before UpdatePanel, so the saved
                            // record already carries the new ticks when the update is queued.
                            panel.BaseInfo.lTimespanTicks = c.GetTimeSpan().Ticks;
                            ServerDatabase.Instance.UpdatePanel(panel.BaseInfo, true, false);
                            network.AddUpdateTime(info.IdHardware, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(63812), CryptoHelper.LookupString(60434), 1217);
                }
            }
        }

        /// <summary>
        /// Queues a status request for one user on every listed panel whose network is registered.
        /// </summary>
        void OnRequestUserStatus(object b, EntityEventArgs c)
        {
            if (CryptoHelper.IsEnabled(492))
            {
                try
                {
                    IEnumerable<BasePanelInfo> entities = c.entArr.Cast<BasePanelInfo>();
                    foreach (BasePanelInfo info in entities.Where(info =>
                            NetworksManager.Instance.ContainsNetwork(info.IdNetwork)))
                    {

                        // Each panel gets a one-element slot array: the slot that the database
                        // maps to user c.id on panel info.ID.
                        NetworksManager.Instance.FindConnection(info.IdNetwork).AddRequestUserStatus(info.IdHardware,
                                new int[]{ServerDatabase.Instance.GetSlotUserById(c.id, info.ID)}, false);
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(63848), CryptoHelper.LookupString(60434), 1233);
                }
            }
        }

        /// <summary>
        /// Queues a time read for every listed panel on a registered network. The arguments carry
        /// no time value, only the panels.
        /// </summary>
        void OnRequestTime(object b, EntityEventArgs c)
        {
            if (CryptoHelper.IsEnabled(496))
            {
                try
                {
                    IEnumerable<BasePanelInfo> entities = c.entArr.Cast<BasePanelInfo>();
                    foreach (BasePanelInfo info in entities.Where(info =>
                            NetworksManager.Instance.ContainsNetwork(info.IdNetwork)))
                    {

                        NetworksManager.Instance.FindConnection(info.IdNetwork).AddRequestTime(info.IdHardware);
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(63890), CryptoHelper.LookupString(60434), 1249);
                }
            }
        }

        /// <summary>
        /// Unlike the handlers above, this one goes ahead only when the feature check returns
        /// false.
        /// </summary>
        void OnManualOperation(object b, EntityEventArgs c)
        {
            if (CryptoHelper.IsEnabled(500))
                return;

            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(63928), false, CryptoHelper.LookupString(63928), CryptoHelper.LookupString(60434), 1257);
                // Each operation names its panel by database id rather than by network and
                // hardware ids, so the panel record is looked up first.
                foreach (ManualOperaionInfo info in c.entArr.Cast<ManualOperaionInfo>())
                {
                    BasePanelInfo panelInfo = ServerDatabase.Instance.GetPanelsById(info.IdPanel);
                    // Operations whose panel is not in the database, or whose network is not
                    // registered, are dropped silently.
                    if (panelInfo != null && NetworksManager.Instance.ContainsNetwork(panelInfo.IdNetwork))
                    {
                        NetworksManager.Instance.FindConnection(panelInfo.IdNetwork).AddManualOperation(info, panelInfo.IdHardware);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(63928), CryptoHelper.LookupString(60434), 1269);
            }
        }

        /// <summary>
        /// Like OnManualOperation, this goes ahead only when the feature check returns false. It
        /// also needs a panel entity with a nonzero network id.
        /// </summary>
        void OnFirmwareUpdate(object b, FirmwareUpdateEventArgs c)
        {
            if (CryptoHelper.IsEnabled(504))
                return;

            try
            {
                BasePanelInfo panel = c.ent as BasePanelInfo;
                if (panel != null && panel.IdNetwork != 0)
                {

                    RILCommonDebug.DBG(CryptoHelper.LookupString(63974) + panel.IdNetwork + CryptoHelper.LookupString(4044) + panel.IdHardware, false, CryptoHelper.LookupString(64012), CryptoHelper.LookupString(60434), 1280);
                    if (NetworksManager.Instance.ContainsNetwork(panel.IdNetwork))
                    {
                        // The firmware value's length picks the start value. A 60-character value
                        // is used as the text as is, while a 10-character value starts empty and
                        // is filled by the block below.
                        string file = c.GetFirmware().Length < 50 ? string.Empty : c.GetFirmware();

                        // A firmware value shorter than 50 characters is treated as a file name
                        // and its file is read. At 50 or more characters this block is skipped and
                        // the value itself is passed on as the file text.
                        if (c.GetFirmware().Length < 50)
                        {
                            // The firmware file is looked for beside the running assembly, not in
                            // the working directory.
                            string path = Assembly.GetExecutingAssembly().Location;

                            // The path is the assembly's directory, a separator string and the
                            // firmware value. A suffix string is appended unless the value already
                            // contains it, so it is never added twice.
                            string fileName = (c.GetFirmware().Contains(CryptoHelper.LookupString(58362)))
                                ? Path.GetDirectoryName(path) +
                                  CryptoHelper.LookupString(44266) + c.GetFirmware()
                                : Path.GetDirectoryName(path) +
                                  CryptoHelper.LookupString(44266) + c.GetFirmware() + CryptoHelper.LookupString(58362);


                            // A missing file leaves file empty, and so does a file that exists but
                            // has no text. Either way the check below ends the handler after a
                            // debug message.
                            if (File.Exists(fileName))
                                file = File.ReadAllText(fileName);
                            if (file == string.Empty)
                            {
                                RILCommonDebug.DBG(CryptoHelper.LookupString(64048), false, CryptoHelper.LookupString(64012), CryptoHelper.LookupString(60434), 1291);
                                return;
                            }
                        }

                        // The extension path is used only for Ac825PanelInfo panels given a
                        // non-null, non-empty id list. It receives both the file text and the raw
                        // firmware value.
                        if (panel is Ac825PanelInfo && c.GetExtensionIds() != null && c.GetExtensionIds().Length != 0)
                        {
                            NetworksManager.Instance.FindConnection(panel.IdNetwork).AddFirmwareUpgradeExtensions(
                                panel.IdHardware
                                , file, c.GetExtensionIds(), c.GetFirmware());
                        }
                        else
                        {
                            // Every other panel type, and an AC825 without extension ids, gets a
                            // plain upgrade carrying only the firmware text.
                            NetworksManager.Instance.FindConnection(panel.IdNetwork).AddFirmwareUpgrade(panel.IdHardware,
                                file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64012), CryptoHelper.LookupString(60434), 1307);
            }
        }

        /// <summary>
        /// Starts a backup session from the event's path, periodic flag and file prefix. Unlike the
        /// other task handlers, it also refreshes system status afterwards.
        /// </summary>
        void OnBackup(object b, BackupEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64120), false, CryptoHelper.LookupString(64120), CryptoHelper.LookupString(60434), 1315);

                // The new state is stored in currentState before BeginShutdown is called, so it is
                // already set when the shutdown starts.
                currentState =
                    new BackupSessionState(
                        c.GetBackupPath(), c.GetIsPeriodic(), c.GetFilePrefix());

                BeginShutdown();

                RefreshSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64120), CryptoHelper.LookupString(60434), 1322);
            }
        }

        /// <summary>
        /// Queues an export with the event's file path, folder, option and flag, then starts the
        /// shutdown.
        /// </summary>
        void OnExportDatabase(object b, DeviceEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64140), false, CryptoHelper.LookupString(64140), CryptoHelper.LookupString(60434), 1330);

                currentState =
                    new ExportDatabaseTask(
                        c.GetFilePath(), c.GetFolder(), c.GetOption(), c.GetFlag());

                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64140), CryptoHelper.LookupString(60434), 1336);
            }
        }

        /// <summary>
        /// Queues an import from the given path. The config-only and no-message flags are passed
        /// through unchanged.
        /// </summary>
        void OnImportDatabase(object b, ImportEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64160), false, CryptoHelper.LookupString(64160), CryptoHelper.LookupString(60434), 1344);

                currentState =
                    new ImportDatabaseTask(
                        c.GetPath(), c.GetConfigOnly(), c.GetNoMessage());

                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64160), CryptoHelper.LookupString(60434), 1350);
            }
        }

        /// <summary>
        /// The old-format import is the only task here that also receives the event hub from
        /// GetEventHub.
        /// </summary>
        void OnImportOldDatabase(object b, BackupEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64180), false, CryptoHelper.LookupString(64180), CryptoHelper.LookupString(60434),
                     1358);

                currentState =
                    new ImportOldDatabaseTask(
                        c.GetBackupPath(), c.GetPhotoFolder(), GetEventHub());

                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64180), CryptoHelper.LookupString(60434), 1364);
            }
        }

        /// <summary>
        /// Queues an import of an earlier database format from the backup path and photo folder,
        /// then starts the shutdown.
        /// </summary>
        void OnImportEarlierDatabase(object b, BackupEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64206), false, CryptoHelper.LookupString(64206), CryptoHelper.LookupString(60434),
                    1372);

                currentState =
                    new ImportEarlierDatabaseTask(
                        c.GetBackupPath(), c.GetPhotoFolder());


                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64206), CryptoHelper.LookupString(60434), 1378);
            }
        }

        /// <summary>
        /// The event's entity arguments are not used; the clear task is built with no parameters.
        /// </summary>
        void OnClearDatabase(object b, EntityEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64240), false, CryptoHelper.LookupString(64240), CryptoHelper.LookupString(60434),
                1386);
                currentState =
                    new ClearDatabaseTask();


                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64240), CryptoHelper.LookupString(60434), 1392);
            }
        }

        /// <summary>
        /// Sets a parameterless restart task as the current state, then starts the shutdown.
        /// </summary>
        void OnRestartDatabase(object b, EventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64258), false, CryptoHelper.LookupString(64258), CryptoHelper.LookupString(60434),
                1400);
                currentState =
                    new RestartDatabaseTask();


                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64258), CryptoHelper.LookupString(60434), 1406);
            }
        }

        /// <summary>
        /// Sets a parameterless shrink task as the current state, then starts the shutdown.
        /// </summary>
        void OnShrinkDatabase(object b, EventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64280), false, CryptoHelper.LookupString(64280), CryptoHelper.LookupString(60434),
                1414);
                currentState =
                    new ShrinkDatabaseTask();


                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64280), CryptoHelper.LookupString(60434), 1420);
            }
        }

        /// <summary>
        /// Queues a copy to the database named by the event, then starts the shutdown.
        /// </summary>
        void OnCopyDatabase(object b, CopyDBEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64300), false, CryptoHelper.LookupString(64300), CryptoHelper.LookupString(60434),
                1428);
                currentState =
                    new CopyDatabaseTask(c.GetNewDatabase()
                        );

                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64300), CryptoHelper.LookupString(60434), 1434);
            }
        }

        /// <summary>
        /// Queues an events cleanup bounded by the event's cutoff, with its path and clear-all
        /// flag, then starts the shutdown.
        /// </summary>
        void OnClearEvents(object b, ClearEventsEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64320), false, CryptoHelper.LookupString(64320), CryptoHelper.LookupString(60434),
                1442);
                currentState =
                    new PanelEventsCleanupTask(c.GetUntil(), c.GetPath(), c.GetClearAll());

                BeginShutdown();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64320), CryptoHelper.LookupString(60434), 1448);
            }
        }

        /// <summary>
        /// Replaces the whole cached backups array rather than merging into it.
        /// </summary>
        void OnBackupsChanged(object b, EntityEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(64350), false, CryptoHelper.LookupString(64350), CryptoHelper.LookupString(60434),
                1456);
                // OfType drops null elements and any element that is not a BackupInfo, so a mixed
                // list yields only the backups and never throws on type.
                backups = c.entArr.OfType<BackupInfo>().ToArray();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64350), CryptoHelper.LookupString(60434), 1461);
            }
        }

        /// <summary>
        /// Runs only when the feature check passes. Refreshes system status even when the entity is
        /// not a NetworkInfo.
        /// </summary>
        void OnNetworkAdded(object b, EntityEventArgs c)
        {
            if (CryptoHelper.IsEnabled(508))
            {
                try
                {
                    NetworkInfo info = c.ent as NetworkInfo;
                    if (info != null)
                    {
                        // The incoming entity is changed in place: id reset to 0, enabled, and
                        // typed as an LPR network. The debug line and the ContainsNetwork check
                        // below therefore both use id 0.
                        info.ID = 0;
                        info.bEnabled = true;
                        info.wType = eNetworkType.LPR;
                        RILCommonDebug.DBG(CryptoHelper.LookupString(64384) + info.ID, false, CryptoHelper.LookupString(64424), CryptoHelper.LookupString(60434), 1475);
                        if (!NetworksManager.Instance.ContainsNetwork(info.ID))
                        {
                            // Builds the receiver through networkEventHandler, then tells it to
                            // add its record.
                            Ac215PanelMessageReceiver createNetwork = networkEventHandler.CreateNetwork(info);
                            createNetwork.HandleCommand(NetworkCommand.AddRecord);
                        }
                    }

                    RefreshSystemStatus();
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64424), CryptoHelper.LookupString(60434), 1486);
                }
            }
        }

        /// <summary>
        /// Runs only when the feature check passes. Entities with id 0 are ignored, but system
        /// status is still refreshed.
        /// </summary>
        void OnNetworkRemoved(object b, EntityEventArgs c)
        {
            if (CryptoHelper.IsEnabled(512))
            {
                try
                {
                    NetworkInfo info = c.ent as NetworkInfo;
                    if (info != null && info.ID != 0)
                    {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(64462) + info.ID, false, CryptoHelper.LookupString(64496), CryptoHelper.LookupString(60434), 1497);
                        // Removal happens only when the registered connection is an
                        // Ac215PanelMessageReceiver. Other connection types with the same id are
                        // left untouched.
                        if (NetworksManager.Instance.ContainsNetwork(info.ID) && NetworksManager.Instance.FindConnection(info.ID) is Ac215PanelMessageReceiver)
                        {
                            Ac215PanelMessageReceiver NetworkLPR = (Ac215PanelMessageReceiver)NetworksManager.Instance.FindConnection(info.ID);
                            // The connecting flag is set before the Remove command is sent.
                            NetworkLPR.SetIsConnecting(true);
                            NetworkLPR.HandleCommand(NetworkCommand.Remove);
                        }
                    }

                    RefreshSystemStatus();
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(64496), CryptoHelper.LookupString(60434), 1509);
                }
            }
        }

    }
}
