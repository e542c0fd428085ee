/***********************************************************/
/*** This file repesents MainEngine class event handlers ***/
/*** MainEngine - EventHandlers.cs                       ***/
/***                                                     ***/
/***********************************************************/
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.VitraxLib;

using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;


#endregion

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Singleton object managing access control network communication
    /// </summary>
    internal sealed partial class MainEngine
    {
        #region EventHendlers

        /// <summary>
        /// Called when Network discover started
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnStartedFindPanel(object sender, EntityEventArgs args)
        {
            try
            {
                // A network id of 0 is ignored. Discovery starts only for real network records.
                if (args.ent is NetworkInfo info && info.ID != 0)
                {
                    RILCommonDebug.DBG("OnStartedFindPanel " + info.ID, false);
                    Network network;

                    // A network that is not yet loaded is created and its polling is started
                    // before panel detection is turned on. An existing network is only switched
                    // into detect mode.
                    if (!NetworksManager.Instance.IsNetworkExist(info.ID))
                    {
                        network = _networkManagment.AddNetwork(info);
                        network.StartPooling();
                    }
                    else
                    {
                        network = NetworksManager.Instance.GetNetwork(info.ID) as Network;
                    }

                    // The "as Network" cast yields null for any other IAcNetwork implementation,
                    // and in that case detection is left unchanged.
                    if (network != null)
                    {
                        network.DetectPanels = true;

                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Network discover stoped
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnStoppedFindPanel(object sender, EntityEventArgs args)
        {
            try
            {
                if (args.ent is NetworkInfo info && info.ID != 0)
                {
                    RILCommonDebug.DBG("OnStoppedFindPanel " + info.ID, false);

                    // Stopping discovery for a network that is not loaded does nothing. The
                    // network itself stays loaded and keeps polling.
                    if (NetworksManager.Instance.IsNetworkExist(info.ID))
                    {
                        Network network = NetworksManager.Instance.GetNetwork(info.ID) as Network;
                        if (network != null)
                        {
                            network.DetectPanels = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Door updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnDoorsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
               

                if (args.ent is BasePanelInfo info)
                {
                    RILCommonDebug.DBG("OnDoorUpdated " + info.IdNetwork + "-" + info.IdHardware, false);

                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        // Panels are indexed by hardware id within the network. An unknown
                        // hardware id gives null and is skipped.
                        IPanel panel = network[info.IdHardware];
                        if (panel != null)
                        {
                            panel.UpdateDoors();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Inputs updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnInputsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                if (args.ent is BasePanelInfo info)
                {
                    RILCommonDebug.DBG("OnInputsUpdated " + info.IdNetwork + "-" + info.IdHardware, false);

                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        // The hardware id is local to the network, so both ids are needed to
                        // locate the panel.
                        IPanel panel = network[info.IdHardware];
                        if (panel != null)
                        {
                            panel.UpdateInputs();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Readers updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnReadersUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                if (args.ent is BasePanelInfo info)
                {
                    RILCommonDebug.DBG("OnReadersUpdated " + info.IdNetwork + "-" + info.IdHardware, false);

                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        IPanel panel = network[info.IdHardware];
                        if (panel != null)
                        {
                            panel.UpdateReaders();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Outputs updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnOutputsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                if (args.ent is BasePanelInfo info)
                {
                    RILCommonDebug.DBG("OnOutputsUpdated " + info.IdNetwork + "-" + info.IdHardware, false);

                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        IPanel panel = network[info.IdHardware];
                        if (panel != null)
                        {
                            panel.UpdateOutputs();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Cameras updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnCamerasUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnCamerasUpdated");

                // Network entries refresh the cameras of a loaded network. ViTrax server entries
                // refresh only a server already present in dctVitrax. Any other entry type is
                // ignored.
                foreach (BaseEntityInfo info in args.entArr)
                {
                    if (info is NetworkInfo && NetworksManager.Instance.IsNetworkExist(info.ID))
                    {
                        if (NetworksManager.Instance.GetNetwork(info.ID) is Network)
                        {
                            ((Network)NetworksManager.Instance.GetNetwork(info.ID)).UpdateCameras(DB.Instance.GetCameraViTraxByNetworkId(info.ID));
                        }
                    }
                    else if (info is ViTraxServerInfo)
                    {
                        // The vitrax server id is the cameras belonging server
                        if (dctVitrax.ContainsKey(info.ID))
                        {
                            // The camera list is reloaded from the database for this server id,
                            // not taken from the event arguments.
                            dctVitrax[info.ID].UpdateCameraInfos(DB.Instance.GetCameraViTraxByVitraxServerId(info.ID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Download inserted to database
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnDownloadInserted(object sender, EntityEventArgs args)
        {
            try
            {
                // OfType drops entries of other types and null entries. The Where below also
                // discards downloads whose panel or network id is 0.
                IEnumerable<DownloadInfo> list = args.entArr.OfType<DownloadInfo>();

                // Downloads are grouped by network so each network receives its batch in a single
                // AddMessages call. A network that is disabled gets nothing, and its downloads are
                // not retried here.
                foreach (IGrouping<int, DownloadInfo> downloads in list.Where(info => info != null && info.IdPanel != 0 && info.IdNetwork != 0).GroupBy(info => info.IdNetwork))
                {
                    RILCommonDebug.DBG("OnDownloadInserted " + downloads.Key);
                    if (NetworksManager.Instance.IsNetworkExist(downloads.Key))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(downloads.Key);
                        // A false result from AddMessages is only logged. The downloads are not
                        // requeued.
                        if (network.Enabled && !network.AddMessages(downloads.ToArray()))
                        {
                            RILCommonDebug.DBG(String.Format("Can't add {0} downloads to {1}", downloads.Count(), network.Info.tDesc));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when Time/Date updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnUpdateTimeDate(object sender, UpdateTimeDateEventArgs args)
        {
            try
            {
                // Cast throws if any entry is not a BasePanelInfo. The catch then logs it, and the
                // remaining panels in the list are skipped.
                var list = args.entArr.Cast<BasePanelInfo>();

                foreach (BasePanelInfo info in list.Where(info => NetworksManager.Instance.IsNetworkExist(info.IdNetwork)))
                {
                    IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                    IPanel panel = network[info.IdHardware];
                    if (panel != null)
                    {
                        // The panel's clock offset is stored as ticks and saved to the database
                        // before the time update is queued on the network.
                        panel.BaseInfo.lTimespanTicks = args.DiffWithServer.Ticks;
                        DB.Instance.UpdatePanel(panel.BaseInfo);
                        network.AddUpdateTime(info.IdHardware);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user status request
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnRequestUserStatus(object sender, EntityEventArgs args)
        {
            try
            {
                // Cast throws on any entry that is not a BasePanelInfo. Every panel left in the
                // list is then skipped by the catch.
                var list = args.entArr.Cast<BasePanelInfo>();

                foreach (BasePanelInfo info in list.Where(info => NetworksManager.Instance.IsNetworkExist(info.IdNetwork)))
                {
                    // The request carries one slot, which is looked up for the user in args.id on
                    // this panel.
                    NetworksManager.Instance.GetNetwork(info.IdNetwork).AddRequestUserStatus(info.IdHardware, new int[]{DB.Instance.GetSlotUserById(args.id, info.ID)});
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user time/date request
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnRequestTimeDate(object sender, EntityEventArgs args)
        {
            try
            {
                // Cast throws on any entry that is not a BasePanelInfo. Every panel left in the
                // list is then skipped by the catch.
                var list = args.entArr.Cast<BasePanelInfo>();

                foreach (BasePanelInfo info in list.Where(info => NetworksManager.Instance.IsNetworkExist(info.IdNetwork)))
                {
                    NetworksManager.Instance.GetNetwork(info.IdNetwork).AddRequestTime(info.IdHardware);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when mass manual operation requested
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnMassManualOperation(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnMassManualOperation");
                // Each operation's panel is looked up in the database by IdPanel. Operations for
                // unknown panels, or for networks that are not loaded, are ignored.
                foreach (ManualOperaionInfo info in args.entArr.Cast<ManualOperaionInfo>())
                {
                    BasePanelInfo panel = DB.Instance.GetPanelsById(info.IdPanel);

                    if (panel != null && NetworksManager.Instance.IsNetworkExist(panel.IdNetwork))
                    {
                        NetworksManager.Instance.GetNetwork(panel.IdNetwork).AddManualOperation(info, panel.IdHardware);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when panel firmware upgrade requested
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnFirmwareUpdate(object sender, FirmwareUpdateEventArgs args)
        {
            try
            {
                if (args.ent is BasePanelInfo info && info.IdNetwork != 0)
                {
                    RILCommonDebug.DBG($"OnFirmwareUpdate {info.IdNetwork} - {info.IdHardware} (#{info.ID})");
                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        string firmware = string.Empty;
                        // Firmware values shorter than 50 characters are treated as a file name
                        // under the Firmware folder next to the executing assembly. Longer values
                        // are passed through as the firmware content itself, so the string stays
                        // empty in this branch only when the load fails.
                        if (args.GetFirmware().Length < 50) // a single file
                        {
                            // that is the firmware path, too short to be file content
                            string assemblyPath = Assembly.GetExecutingAssembly().Location;
                            // GetFullPath gives the folder in the same normalized form as the file
                            // path, with a trailing separator. The separator keeps a sibling
                            // folder whose name merely begins with "Firmware" from passing the
                            // prefix test.
                            string firmwareFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(assemblyPath), "Firmware") + Path.DirectorySeparatorChar);
                            string filepath = firmwareFolder + args.GetFirmware(); // Default location "Firmware" beside the program

                            // The ".hex" extension is appended only when it is missing, so "v2"
                            // and "v2.hex" both resolve to "v2.hex". The check is case-sensitive,
                            // so "v2.HEX" becomes "v2.HEX.hex".
                            if (!filepath.EndsWith(".hex")) filepath += ".hex";

                            // The path is normalized before the prefix check so that "..\"
                            // segments in the requested name are resolved first. A name that
                            // climbs out of the Firmware folder then fails the StartsWith test and
                            // nothing is read.
                            filepath = Path.GetFullPath(filepath);

                            if (filepath.StartsWith(firmwareFolder, StringComparison.OrdinalIgnoreCase) && File.Exists(filepath))
                            {
                                firmware = File.ReadAllText(filepath);
                            }

                            // A missing file, a path outside the folder, or an empty file all end
                            // here, and no upgrade is queued for the panel.
                            if (string.IsNullOrEmpty(firmware))
                            {
                                RILCommonDebug.DBG("Cannot load firmware file, aborted");
                                return;
                            }
                        }
                        else
                            firmware = args.GetFirmware();

                        var network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        if (network == null) return;

                        // Extension upgrades are queued only for Ac825 panels and only when at
                        // least one extension id is given. A null or empty ExtensionIds list
                        // upgrades the panel itself. The client's firmware version is passed
                        // along for the extension path.
                        if (info is Ac825PanelInfo && args.GetExtensionIds()?.Any() == true)
                        {
                            var extensions = String.Join(",",args.GetExtensionIds());
                            RILCommonDebug.DBG($"Firmware Upgrade - Network:{info.IdNetwork} Panel:{info.IdHardware} FW {args.GetFirmware()} upgrade of extensions - {extensions}");
                            network.AddFirmwareUpgradeExtensions(info.IdHardware, firmware, args.GetExtensionIds(), args.GetFirmwareVersion());
                        }
                        else
                        {
                            RILCommonDebug.DBG($"Firmware Upgrade - Network:{info.IdNetwork} Panel:{info.IdHardware} FW {args.GetFirmware()}");
                            network.AddFirmwareUpgrade(info.IdHardware, firmware);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #region DB

        /// <summary>
        /// Called when user request to backup the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnBackup(object sender, BackupEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnBackup");

                // Each database job is stored in bdmDbWork and the engine is then stopped
                // asynchronously. A second request that arrives before the stop completes replaces
                // the pending job.
                bdmDbWork = new BackupDbMessage(args.GetBackupPath(), args.GetIsPeriodic(), args.GetFilePrefix());
                AsyncStopEngine();

                // Only the backup handler sends the system status right after it requests the
                // stop.
                SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to export the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnExport(object sender, ExportEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnExport");

                bdmDbWork = new ExportDBMessage(args.DBName, args.Denied, args.Granted, args.Recorded);
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to import the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnImport(object sender, ImportEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnImport");

                bdmDbWork = new ImportDbMessage(args.GetPath(), args.GetConfigOnly(), args.GetNoMessage(), args.PreserveEventNumber);
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to import old version DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnImportOld(object sender, BackupEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnImportOld");

                // Only the old-version import receives ServerRemoting.
                bdmDbWork = new ImportOldDbMessage(args.GetBackupPath(), args.GetPhotoFolder(), ServerRemoting);
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to import older version versions
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnImportEarlier(object sender, BackupEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnImportEarlier");

                bdmDbWork = new ImportEarlierDbMessage(args.GetBackupPath(), args.GetPhotoFolder());
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }


        /// <summary>
        /// Called when user request to clean the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnClear(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnClear");

                bdmDbWork = new ClearDbMessage();
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to restart the Server
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnRestart(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnRestart");

                bdmDbWork = new RestartServerMessage();
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to shrink the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnShrink(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnShrink");

                bdmDbWork = new ShrinkDBMessage();
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when user request to copy the DB
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnCopyDB(object sender, CopyDBEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnCopyDB");

                bdmDbWork = new CopyDBMessage(args.GetNewDatabase());
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion

        private void OnClearEvents(object sender, ClearEventsEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnClearEvents");

                // Events are cleared up to args.Until. Path and the clear-all flag (the job's
                // scheduled parameter) are passed to the job unchanged.
                bdmDbWork = new ClearEventsDbMessage(args.GetUntil(), args.GetPath(), args.GetClearAll());
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Called when backup parameter updated
        /// </summary>
        /// <param name="sender">
        /// Sender of event
        /// </param>
        /// <param name="args">
        /// Created event arguments
        /// </param>
        private void OnBackupUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnBackupUpdated");
                // This replaces the whole backup schedule. Entries that are not BackupInfo are
                // dropped, and an empty list leaves no scheduled backups.
                infNextBackups = args.entArr.OfType<BackupInfo>().ToArray();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        #endregion
    }
}
