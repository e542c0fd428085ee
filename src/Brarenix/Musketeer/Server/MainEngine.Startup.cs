/*
 * Brings the server engine up. StartEngine first calls InitEngine, which connects the database,
 * creates empty network, car park and camera containers and starts the engine timer. It then
 * prepares the license file and starts the Handle-Messages thread. Only when DB.Instance.Started
 * is true does it load logon data, settings, networks, car parks, pending downloads and video
 * integration. Afterwards it subscribes the engine's handlers to the DB.Instance events and to the
 * time keeper's status. Helpers log their own exceptions through RILCommonDebug.ErrorLog, while an
 * exception reaching StartEngine's outer catch is logged and the remaining startup steps are
 * skipped.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Server.Server_State;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Permissions;
using System.Threading;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Loads pending downloads from the database and gives each network its share in a single
        /// AddMessages call.
        /// </summary>
        private void ReadMessages()
        {
            try
            {
                DateTime dtTmpstart;
                dtTmpstart = DateTime.Now;
                RILCommonDebug.DBG("Start ReadMessages");
                IEnumerable<DownloadInfo> cmpDownloads = DB.Instance.GetDownloads("");
                if (cmpDownloads != null)
                {
                    // Downloads with IdPanel 0, or for a network id the manager does not hold, are
                    // dropped, and the rest are grouped by network id. For example, downloads for
                    // networks 3, 3 and 5 make two groups: two items for network 3 and one item
                    // for network 5.
                    var query = cmpDownloads.Where(info => info.IdPanel != 0 && NetworksManager.Instance.IsNetworkExist(info.IdNetwork)).GroupBy(info => info.IdNetwork);
                    foreach (var item in query)
                    {
                        // GetNetwork is reached only for ids that already passed IsNetworkExist in
                        // the query above.
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(item.Key);
                        // A refused batch is logged with the commands it held and is not retried
                        // here.
                        if (!network.AddMessages(item.ToArray()))
                        {
                            RILCommonDebug.DBG("Can't add download to " + network.Info.tDesc + ": " +
                                string.Join(",", item.Select(d => d.eCommand.ToString()).ToArray()));
                        }
                    }
                }
                RILCommonDebug.DBG("Stop ReadMessages");
            }
            catch (Exception except)
            {
                // Any failure while reading or dispatching is logged and swallowed, so StartEngine
                // goes on to the bio terminals and backup schedule.
                RILCommonDebug.ErrorLog(except);
            }
        }

        private void ReadIniSettings()
        {
            // Queue logging is on only when the ini value is exactly "1"; a missing key falls back
            // to "0", and any other text leaves it off.
            bLogQueue = IniFile.GetValue("LogQueue", "0") == "1";
        }

        /// <summary>
        /// Get Info about reader formats and add to the info dictionary in the network base class.
        /// </summary>
        private static void UpdateReaderFormats()
        {
            try
            {
                // A failure is logged and swallowed, so StartEngine still continues with
                // credential types and networks.
                NetworkBase.UpdateReaderFormats(DB.Instance.GetReaderFormats());
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        private static void UpdateCredentialTypes()
        {
            try
            {
                // Passes every CredentialTypeInfo entity from the common store to NetworkBase;
                // like the reader formats step, it logs and swallows any exception.
                NetworkBase.UpdateCredentialTypes(DB.Instance.Common.GetEntitys<CredentialTypeInfo>());
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Connects the database, builds the empty network, car park and camera containers, hooks
        /// status and watchdog events and starts the engine timer. An exception at any step is
        /// logged and the remaining steps are skipped, leaving tksSync unset; StartEngine then
        /// creates it before subscribing.
        /// </summary>
        internal void InitEngine()
        {
            try
            {
                DB.Instance.InitDB();
                DB.Instance.InitDBInterfaces();
                DB.Instance.RegisterDBEvents();

                // The containers are created before the DBStatusChanged and WatchdogMessage
                // subscriptions below, so they already exist when those handlers are attached.
                InitDataStructure();

                // Register Status-changed event from DB
                DB.Instance.DBStatusChanged += AddStatusChanged;
                DB.Instance.WatchdogMessage += AddWatchdogMessage;

                StartMainEngineTimer();

                // Only the instance is created here; StartEngine attaches StatusChanged later and
                // starts it only when the run info enables the time keeper.
                tksSync = new TimeKeeperSync();
                SetPremissionToFolder();
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Initialize the data structure of networks and carparkings.
        /// </summary>
        private void InitDataStructure()
        {
            // The network manager is given this engine and ServerRemoting; the dictionaries below
            // are new and empty, replacing any earlier ones.
            _networkManagment = new NetworkManagement(this, ServerRemoting);
            dctHlxNetworks = new Dictionary<Int32, HlxNetwork>();
            dctCarParkings = new Dictionary<Int32, AccAreaInfo>();
            // Messages still queued from before a restart concern what is dropped here (a network
            // deleted then would remove the one loaded now under its id).
            MessagesQueue.TryReceiveAll(out _);
            try
            {
                dctVitrax = new Dictionary<int, VitraxServerObject>();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }

            // The LPR manager receives Push as its callback, and its OpenOutput event is routed to
            // lprManager_OpenOutput.
            lprManager = new LPR_Manager(Push);
            lprManager.OpenOutput += lprManager_OpenOutput;

            dctHikVisionCameras = new Dictionary<int, HikVisionCameraObject>();

            dctDahuaCameras = new Dictionary<int, DahuaCameraObject>();
        }

        private void SetPremissionToFolder()
        {
            // Asserts all-access file permission for the application's base directory.
            FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.AllAccess, AppDomain.CurrentDomain.BaseDirectory);
            f.Assert();
        }

        private void ValidateLicenseFile()
        {
            // Ensures a file named server.license exists in the base directory. If it is already
            // there, nothing changes. Otherwise the older-named file is renamed to it when
            // present, and if neither exists the method returns without creating anything.
            var currentDir = AppDomain.CurrentDomain.BaseDirectory;
            var licenseFile = Path.Combine(currentDir, "server.license");

            // License file exists
            if (File.Exists(licenseFile))
            {
                RILCommonDebug.DBG("Found license file: " + licenseFile);
                return;
            }

            // Test if the file is the older license file, if so - rename it
            var olderLicenseFile = Path.Combine(currentDir, "License M&1.license");

            if (!File.Exists(olderLicenseFile))
            {
                return;
            }

            RILCommonDebug.DBG("Found older license file: " + olderLicenseFile);
            // The target name was checked just above and found missing, so the move does not
            // collide with an existing license file.
            File.Move(olderLicenseFile, licenseFile);
        }

        /// <summary>
        /// Initialize the license manager
        /// </summary>
        private void InitLicense()
        {
            // Neither this call nor ValidateLicenseFile catches exceptions, so a failed rename
            // reaches StartEngine's catch and skips the rest of startup.
            ValidateLicenseFile();

            Intellilock.Init();
        }

        /// <summary>
        /// Initialize the server data and DB Events.
        /// </summary>
        internal void StartEngine()
        {
            try
            {
                RILCommonDebug.DBG("MainEngine started. Server version " + RunInfo.iVersionServerCurrent + ", DB version " + RunInfo.iVersionDBCurrent, true);
                // InitEngine logs its own errors, so startup continues even if the database or
                // timer setup failed.
                InitEngine();

                InitLicense();

                // Initialize engine
                DB.DbBlocked = false;
                // After a requested restart, the connection strings are rebuilt, the flag is
                // cleared and the version check is skipped for this pass. Otherwise a started
                // database gets its version checked, honouring the run-without-checking setting.
                if (DB.RestartDb)
                {
                    DB.RenewConnectionStrings();
                    DB.RestartDb = false;
                }
                else if (DB.Instance.Started)
                {
                    DB.Instance.CheckDBVersion(DB.GetRunWithoutDBChecking());
                }

                // The flag is set before the message thread starts.
                bEngineWorks = true;

                //Create Thread for handle with DB events.
                Engine = new Thread(() => Handle_Messages()) { Name = "Handle-Messages" };
                Engine.Start();

                SystemState.IsService = ServerRoot.IsService;

                // When the database is not started, this loading is skipped and the server still
                // reports itself online below, with empty containers.
                if (DB.Instance.Started)
                {

                    // The stored language value is used as a culture identifier for this thread's
                    // UI culture.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo((Int32)DB.Instance.CurLanguage);
                    BackupDB.Instance.LicenseReaderUpdatedPanelStatus();
                    lsiLogon = new LogonServerInfo
                    {
                        LogonTime = DateTime.Now,
                        LastInLiveTime = DateTime.Now
                    };
                    // The logon record is inserted first, and its database id is then stored back
                    // on the same object.
                    lsiLogon.ID = DB.Instance.InsertLogonServer(lsiLogon);
                    ReadIniSettings();
                    UpdateReaderFormats();
                    UpdateCredentialTypes();
                    ConfigModeEnable();
                    DB.Instance.UpdateDownloadData(-1);
                    UpdateNetworks();
                    UpdateHlxNetworks();
                    UpdateCarParkings();
                    SendSystemStatus();

                    // Runs after the network updates, because ReadMessages discards downloads
                    // whose network NetworksManager does not hold at that moment.
                    ReadMessages();
                    BioTerminalsManagerInitialize();

                    infNextBackups = DB.Instance.GetNextDataBaseActions();
                    infNextExtraActions = DB.Instance.GetExtraActions();
                    dtNextBackupsDate = DateTime.Now;
                    LoadVideoIntegration();
                    // Called a second time, after networks and video integration have been loaded.
                    BackupDB.Instance.LicenseReaderUpdatedPanelStatus();
                }
                dtCurrentTime = DateTime.Now;

                // Handlers are attached after all loading, and are attached even when the database
                // did not start.
                AddDBEventHandlers();

                InitDahuaClient();

                // Covers the case where InitEngine threw before creating the time keeper.
                if (tksSync == null)
                {
                    tksSync = new TimeKeeperSync();
                }
                tksSync.StatusChanged += AddTKStatusChanged;

                OnStatusChanged(this, new ServerStatusChangedEventArgs(eServerStatus.SS_Message_Server_Online));

                if (DB.Instance.Started)
                {
                    // The time keeper is started only when the run info has bTimeKeeper set;
                    // otherwise it stays subscribed but idle.
                    RunInfo runTimeKeeper = DB.Instance.GetRun();
                    if (runTimeKeeper.bTimeKeeper)
                    {
                        tksSync.Start();
                    }
                }
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Loads Vitrax servers, then HikVision cameras, then Dahua cameras inside one try block.
        /// An exception in an earlier loader therefore skips the later ones, is logged, and lets
        /// StartEngine continue.
        /// </summary>
        private void LoadVideoIntegration()
        {
            try
            {
                UpdateVitraxServers();
                UpdateHikVisionCameras();
                LoadDahuaCamera();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        #region Engine Events
        /// <summary>
        /// Add all DB events handlers
        /// </summary>
        private void AddDBEventHandlers()
        {
            // Called once from StartEngine. Handlers are added with += and never removed here, so
            // another call would register each of them again.
            DB.Instance.PanelManualOperat += AddPanelManualOperat;
            DB.Instance.PanelTest += AddPanelTest;
            DB.Instance._evSearchExtnsionManual += AddSearchExtensionManualCmdToQueue;
            DB.Instance.StartedFindPanel += AddStartedFindPanel;
            DB.Instance.StoppedFindPanel += AddStoppedFindPanel;
            DB.Instance.DoorsUpdated += AddDoorsUpdated;
            DB.Instance.InputsUpdated += AddInputsUpdated;
            DB.Instance.ReadersUpdated += AddReadersUpdated;
            DB.Instance.OutputsUpdated += AddOutputsUpdated;
            DB.Instance.CamerasUpdated += AddCamerasUpdated;
            DB.Instance.DownloadInserted += AddDownloadInserted;
            DB.Instance.RequestUserStatus += AddRequestUserStatus;
            DB.Instance.UpdateTimeDate += AddUpdateTimeDate;
            DB.Instance.RequestTimeDate += AddRequestTimeDate;
            DB.Instance.MassManualOperation += AddMassManualOperation;
            DB.Instance.FirmwareUpdate += AddFirmwareUpdate;
            DB.Instance.Backup += AddBackup;
            DB.Instance.Import += AddImport;
            DB.Instance.ImportOld += AddImportOld;
            DB.Instance.ImportEarlier += AddImportEarlier;
            DB.Instance.Clear += AddClear;
            DB.Instance.ClearEvents += AddClearEvents;
            DB.Instance.Restart += AddRestart;
            DB.Instance.Shrink += AddShrink;
            DB.Instance.CopyDB += AddCopyDB;
            DB.Instance.BackupUpdated += AddBackupUpdated;
            DB.Instance.ModemInitialize += AddModemInitialize;
            DB.Instance.ModemConnect += AddModemConnect;
            DB.Instance.ModemDisconnect += AddModemDisconnect;
            DB.Instance.AlarmUpdated += AddAlarmUpdated;
            DB.Instance.AntipassUpdated += AddAntipassUpdated;
            DB.Instance.VitraxServerDeleted += AddVitraxServerDeleted;
            DB.Instance.VitraxServerInserted += AddVitraxServerInserted;
            DB.Instance.VitraxServerUpdated += AddVitraxServerUpdated;
            DB.Instance.EntitiesChanged += AddEntitiesChanged;
            DB.Instance.EventInserted += AddEventInserted;
            DB.Instance.RecordStatus += AddRecordStatus;

            DB.Instance.LanguageChanged += AddLanguageChanged;

            DB.Instance.MessageInserted += AddMessageInserted;

            DB.Instance.LinkChanged += AddLinkChanged;

            DB.Instance.FullUploadInitialized += AddFullUploadInitialized;

            DB.Instance.HlxRequest += AddHlxRequest;
            DB.Instance.HlxUpdate += AddHlxUpdate;
            DB.Instance.StartSearchHlx += AddStartSearchHlx;
            DB.Instance.StartReceiveEventsHlx += AddStartReceiveEventsHlx;
            DB.Instance.StartFirmwareUpgradeHlx += AddStartFirmwareUpgradeHlx;
            DB.Instance.HlxSystemStatusUpdate += AddHlxSystemStatusUpdate;
            DB.Instance.HlxCommand += AddHlxCommand;
            DB.Instance.IniSettingsChanged += AddIniSettingsChanged;
            DB.Instance.HlxRemotePCActivation += AddHlxRemotePCActivation;

            DB.Instance.ResetCounter += AddResetCounter;
            DB.Instance.SnapshotAdded += AddSnapshotAdded;

            DB.Instance.HlxRestoreDefaultSettings += AddHlxRestoreDefaultSettings;

            DB.Instance.HikVisionRecording += AddHikVisionRecording;

            DB.Instance.DoRestartSyncronization += AddTKRestartSyncronization;
            DB.Instance.HikVisionCommand += AddHikVisionCommand;

            DB.Instance.GetIsHikVisionRecording += GetIsHikVisionRecording;

            // These two subscriptions go to events on the DahuaCamera member rather than on
            // DB.Instance itself.
            DB.Instance.DahuaCamera.DahuaCommand += AddDahuaCommand;
            DB.Instance.DahuaCamera.DahuaRecording += AddDahuaRecording;
            DB.Instance.DebugCommand += AddDebugCommand;
            DB.Instance.DatabaseDisconnected += AddDatabaseDisconnected;

            DB.Instance.TerminalSnapshot += AddTerminalSnapshotMessage;
        }
        #endregion
    }
}
