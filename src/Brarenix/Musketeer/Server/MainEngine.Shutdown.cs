/*
 * Shuts the engine down and converts reader card codes into licence plate text. StopEngine stops
 * the timer and blocks the database, then, under objQueueLock, detaches handlers from and stops
 * the access-control, HLX, ViTrax, HikVision, Dahua and LPR parts in turn, and saves pending
 * events. After that it stops the bio terminals service and unhooks every DB event. Each stage has
 * its own try/catch, so one failure is logged and the later stages still run. The converter reads
 * a reader's conversion table and maps fixed-width bit groups of a 64-bit code to characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;
using Brarenix.Bio.SDK8000.Network;
using Brarenix.Bio.SDK9000.Network;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Metrics;
using System.Text;



namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        private static MetricsContext EventsContext { get; } = Metric.Context("Events");
        /// <summary>
        /// Local time, taken when the class's static fields are initialised.
        /// </summary>
        public static readonly DateTime UP_TIME = DateTime.Now;
        #region Fields

        /// <summary>
        /// Single shared engine, created during static initialisation.
        /// </summary>
        public static MainEngine Instance { get; } = new MainEngine();
        /// <summary>
        /// TimeSpan(hours, minutes, seconds): this is 20 seconds, TIMER_LOOP is one minute,
        /// UPDATE_TIME_PERIOD one hour and CLEAR_DUPLICATE_PERIOD 24 hours.
        /// </summary>
        private static readonly TimeSpan STATUS_SENT_PERIOD = new TimeSpan(0, 0, 20);
        private static readonly TimeSpan TIMER_LOOP = new TimeSpan(0, 1, 00);
        private static readonly TimeSpan UPDATE_TIME_PERIOD = new TimeSpan(1, 0, 00);
        private static readonly TimeSpan TIME_SYNC_DET = new TimeSpan(0, 15, 00);
        private static readonly TimeSpan CLEAR_DUPLICATE_PERIOD = new TimeSpan(24, 0, 00);
        private static readonly TimeSpan GLOBAL_LINK_PERIOD = new TimeSpan(0, 10, 00);
        private static readonly TimeSpan PAUSE_PERIOD = new TimeSpan(0, 0, 10);
        private static readonly TimeSpan TIMEOUT_BEFORE_INCREASE_PRIORITY = new TimeSpan(0, 0, 30);
        private static readonly TimeSpan LONG_MESSAGE_TIME = new TimeSpan(0, 0, 2);
        private static readonly TimeSpan LINK_PERIOD = new TimeSpan(0, 0, 3);

        #endregion Fields

        #region DB Events
        /// <summary>
        /// Unsubscribes the engine's handlers from the DB singleton's events, so DB events raised
        /// after shutdown no longer call into this engine. StopEngine calls it last, after
        /// ClearAllEventHandlers.
        /// </summary>
        private void RemoveDBEventHandlers()
        {
            DB.Instance.DBStatusChanged -= AddStatusChanged;
            DB.Instance.WatchdogMessage -= AddWatchdogMessage;
            DB.Instance.PanelManualOperat -= AddPanelManualOperat;
            DB.Instance.PanelTest -= AddPanelTest;
            DB.Instance._evSearchExtnsionManual -= AddSearchExtensionManualCmdToQueue;
            DB.Instance.StartedFindPanel -= AddStartedFindPanel;
            DB.Instance.StoppedFindPanel -= AddStoppedFindPanel;
            DB.Instance.DoorsUpdated -= AddDoorsUpdated;
            DB.Instance.InputsUpdated -= AddInputsUpdated;
            DB.Instance.ReadersUpdated -= AddReadersUpdated;
            DB.Instance.OutputsUpdated -= AddOutputsUpdated;
            DB.Instance.CamerasUpdated -= AddCamerasUpdated;
            DB.Instance.DownloadInserted -= AddDownloadInserted;
            DB.Instance.RequestUserStatus -= AddRequestUserStatus;
            DB.Instance.UpdateTimeDate -= AddUpdateTimeDate;
            DB.Instance.RequestTimeDate -= AddRequestTimeDate;
            DB.Instance.MassManualOperation -= AddMassManualOperation;
            DB.Instance.FirmwareUpdate -= AddFirmwareUpdate;
            DB.Instance.Backup -= AddBackup;
            DB.Instance.Import -= AddImport;
            DB.Instance.ImportOld -= AddImportOld;
            DB.Instance.ImportEarlier -= AddImportEarlier;
            DB.Instance.Clear -= AddClear;
            DB.Instance.ClearEvents -= AddClearEvents;
            DB.Instance.Restart -= AddRestart;
            DB.Instance.Shrink -= AddShrink;
            DB.Instance.CopyDB -= AddCopyDB;
            DB.Instance.BackupUpdated -= AddBackupUpdated;
            DB.Instance.ModemInitialize -= AddModemInitialize;
            DB.Instance.ModemConnect -= AddModemConnect;
            DB.Instance.ModemDisconnect -= AddModemDisconnect;
            DB.Instance.AlarmUpdated -= AddAlarmUpdated;
            DB.Instance.AntipassUpdated -= AddAntipassUpdated;

            //ViTrax servers, entities, events, language, messages and links
            DB.Instance.VitraxServerDeleted -= AddVitraxServerDeleted;
            DB.Instance.VitraxServerInserted -= AddVitraxServerInserted;
            DB.Instance.VitraxServerUpdated -= AddVitraxServerUpdated;
            DB.Instance.EntitiesChanged -= AddEntitiesChanged;
            DB.Instance.EventInserted -= AddEventInserted;
            DB.Instance.RecordStatus -= AddRecordStatus;
            DB.Instance.LanguageChanged -= AddLanguageChanged;
            DB.Instance.MessageInserted -= AddMessageInserted;
            DB.Instance.LinkChanged -= AddLinkChanged;
            //HLX
            DB.Instance.FullUploadInitialized -= AddFullUploadInitialized;
            DB.Instance.HlxRequest -= AddHlxRequest;
            DB.Instance.HlxUpdate -= AddHlxUpdate;
            DB.Instance.StartSearchHlx -= AddStartSearchHlx;
            DB.Instance.StartReceiveEventsHlx -= AddStartReceiveEventsHlx;
            DB.Instance.StartFirmwareUpgradeHlx -= AddStartFirmwareUpgradeHlx;
            DB.Instance.HlxSystemStatusUpdate -= AddHlxSystemStatusUpdate;
            DB.Instance.HlxCommand -= AddHlxCommand;

            DB.Instance.IniSettingsChanged -= AddIniSettingsChanged;
            DB.Instance.HlxRemotePCActivation -= AddHlxRemotePCActivation;
            DB.Instance.ResetCounter -= AddResetCounter;
            DB.Instance.SnapshotAdded -= AddSnapshotAdded;
            DB.Instance.HlxRestoreDefaultSettings -= AddHlxRestoreDefaultSettings;
            DB.Instance.HikVisionRecording -= AddHikVisionRecording;
            DB.Instance.DoRestartSyncronization -= AddTKRestartSyncronization;

            // These two events belong to the DB's DahuaCamera member, not to DB itself.
            DB.Instance.DahuaCamera.DahuaCommand -= AddDahuaCommand;
            DB.Instance.DahuaCamera.DahuaRecording -= AddDahuaRecording;
            DB.Instance.DebugCommand -= AddDebugCommand;
            DB.Instance.DatabaseDisconnected -= AddDatabaseDisconnected;
            DB.Instance.TerminalSnapshot -= AddTerminalSnapshotMessage;
        }
        #endregion
        /// <summary>
        /// Runs StopEngine on a thread-pool thread and returns without waiting. StopEngine catches
        /// its own exceptions, so nothing escapes to the discarded task.
        /// </summary>
        private void AsyncStopEngine()
        {
            Task.Run(() => StopEngine()).ConfigureAwait(false);
        }
        internal void StopEngine()
        {
            try
            {
                // The timer is stopped first, so no periodic work starts while parts are being
                // torn down.
                StopMainEngineTimer();
                RILCommonDebug.DBG("Main Engine stopping...");//2.69.261
                DB.DbBlocked = true;
                // Holding objQueueLock for the whole teardown keeps any other code that takes this
                // lock from running against half-stopped networks.
                lock (objQueueLock)
                {
                    try
                    {
                        // The handler is detached before Stop, so status changes raised while
                        // stopping are not handled.
                        tksSync.StatusChanged -= AddTKStatusChanged;
                        if (tksSync.IsRunning)
                        {
                            tksSync.Stop();
                        }

                        try
                        {
                            // Handlers come off each network before StopNetwork, so shutdown
                            // events are not processed. If one network throws, the rest of this
                            // loop is skipped, but RemoveAll below still runs.
                            foreach (IAcNetwork iacNet in NetworksManager.Instance.GetNetworks())
                            {
                                _networkManagment.RemoveBaseNetworkEventHandlers(iacNet);
                                iacNet.StopNetwork();
                            }
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex);
                        }
                        NetworksManager.Instance.RemoveAll();
                        try
                        {
                            // Same pattern for HLX networks. The dictionary is cleared even if a
                            // stop throws part-way.
                            foreach (HlxNetwork hlxNet in dctHlxNetworks.Values)
                            {
                                RemoveHlxNetworkEventHandlers(hlxNet);
                                hlxNet.StopNetwork();
                            }
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex);
                        }
                        dctHlxNetworks.Clear();

                        try
                        {
                            // ViTrax servers only lose their event handlers here; nothing in this
                            // loop stops them.
                            foreach (VitraxServerObject vitrax in dctVitrax.Values)
                            {
                                RemoveVitraxEventHandlers(vitrax);
                            }
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex);
                        }
                        dctVitrax.Clear();

                        lock (objHikVisionLock)
                        {
                            // Keys are copied to an array first, so the loop does not enumerate
                            // the dictionary while RemoveHikVisionCamera runs. The lock matches
                            // other code that guards this dictionary with objHikVisionLock.
                            int[] hikVisionCameras = dctHikVisionCameras.Keys.ToArray();
                            try
                            {
                                foreach (int id in hikVisionCameras)
                                {
                                    RemoveHikVisionCamera(id);
                                }
                            }
                            catch (Exception ex)
                            {
                                RILCommonDebug.ErrorLog(ex);
                            }
                        }

                        lock (objDahuaLock)
                        {
                            int[] dahuaCameras = dctDahuaCameras.Keys.ToArray();
                            if (dahuaCameras != null)
                            {
                                try
                                {
                                    foreach (int id in dahuaCameras)
                                    {
                                        RemoveDahuaCamera(id);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RILCommonDebug.ErrorLog(ex);
                                }
                            }
                        }

                        //Clean up the Dahua API environment
                        DahuaClientCleanUp();

                        lprManager.OpenOutput -= lprManager_OpenOutput;
                        lprManager.RemoveAllLPRs();

                        // Events are saved only if a database connection was ever created.
                        if (DB.Instance.GetConnectionCreated())
                        {
                            DB.Instance.SaveEvents();
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                    // Set once the inner block finishes, whether or not a step inside it failed.
                    bEngineWorks = false;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            //Bio Service
            try
            {
                // Resolves the same service that BioTerminalsManagerInitialize started. This runs
                // outside the queue lock, after the engine is marked stopped.
                ITerminalsManager service = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
                service.Stop();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }


            try
            {
                // Runs after all other teardown, so events raised by the steps above can still
                // reach their handlers until here.
                DB.Instance.ClearAllEventHandlers();
                RemoveDBEventHandlers();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// True only for a parking area whose ID is not yet a key in dctCarParkings.
        /// </summary>
        private bool IsUnregisteredParkingArea(AccAreaInfo acc)
        {
            return acc.IsParking && !dctCarParkings.ContainsKey(acc.ID);
        }
        private bool IsRegisteredCarParking(AccAreaInfo acc)
        {
            return dctCarParkings.ContainsKey(acc.ID);
        }
        private bool IsCarParkingGroupRegistered(UserGroupCarParkingInfo info)
        {
            return dctCarParkings.ContainsKey(info.iAccessAreaId);
        }
        private bool IsHlxRemoteActivationKnown(HLXDoorRemoteActivationInfo info)
        {
            return dctHlxNetworks.ContainsKey(info.HLXId);
        }
        /// <summary>
        /// The count is returned as a double rather than an int.
        /// </summary>
        private double GetMessagesQueueCount()
        {
            return MessagesQueue.Count;
        }

        #region networks initialization


        //This is for the Dahua API environment initialization.
        //It should be executed at the program startup before
        //the Dahua network is created.

        private static void InitDahuaClient()
        {
            // A failure is only logged, so startup continues without the Dahua client.
            try
            {
                DahuaNetClient.Instance.InitNetClient();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Called from StopEngine. Like the init call, any exception is logged and swallowed.
        /// </summary>
        private static void DahuaClientCleanUp()
        {
            try
            {
                DahuaNetClient.Instance.CleanupNetClient();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region helpers
        private void BioTerminalsManagerInitialize()
        {
            try
            {
                // The bootstrap is called before Resolve, so the locator is set up before
                // ITerminalsManager is looked up and started.
                BioBootstrapService.BioBootstrap();
                ITerminalsManager service = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
                service.Start();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }

    #region Class WiegandToLicensePlateConverter
    /// <summary>
    /// Turns a Wiegand card code read at a given reader into licence plate text, using a conversion
    /// table stored per reader.
    /// </summary>
    class WiegandToLicensePlateConverter
    {
        public static string ConvertWiegandToLicensePlate(int IdReader, Int64 wiegandId)
        {
            // Empty is returned when the reader has no table or when any step throws.
            string result = string.Empty;
            try
            {
                // The table's Data is JSON holding the rows. NumberOfBits sets how many bits
                // encode one character.
                var lpConverter = DB.Instance.LPCredentialDBService.GetLPConversionTableByReaderID(IdReader);
                if (lpConverter == null)
                {
                    return result;
                }
                var lpConverterItems = lpConverter.Data.FromJson<LPConversionTableRowItem[]>();
                // Matches the width of the Int64 code, so every code is read as exactly 64 binary
                // digits.
                const int wiegandLength = 64;
                var numberOfBits = lpConverter.NumberOfBits;

                result = DecodeLicensePlate(lpConverterItems, wiegandId, numberOfBits, wiegandLength);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Splits the code into consecutive groups of numberOfBits bits, reading from the most
        /// significant end. Each group's value is looked up in ValueDecimal and the matching
        /// Character is appended. Groups with no matching row add nothing. For example, with 6
        /// bits, 64 / 6 gives 10 groups covering the first 60 bits, and the last 4 bits are
        /// ignored. A numberOfBits of zero throws on the division, which is logged, and an empty
        /// string is returned.
        /// </summary>
        private static string DecodeLicensePlate(IEnumerable<LPConversionTableRowItem> conversionTable, Int64 cardCode, int numberOfBits, int wiegandLength)
        {
            var stringBuilder = new StringBuilder();
            try
            {
                // Convert.ToString(long, 2) drops leading zeros, so padding restores them. For
                // cardCode 5 and 8-bit groups, the first seven groups are 00000000 (value 0) and
                // the last is 00000101 (value 5). A negative code already yields all 64 digits in
                // two's complement.
                var bits = Convert.ToString(cardCode, 2).PadLeft(wiegandLength, '0');
                var bitsArray = Enumerable.Range(0, bits.Length / numberOfBits)
                    .Select(i => bits.Substring(i * numberOfBits, numberOfBits));
                foreach (var bit in bitsArray)
                {
                    var dechimalValue = Convert.ToInt32(bit, 2);
                    //Filter char from conversion table 
                    var conversionTableRow = conversionTable.FirstOrDefault(x => x.ValueDecimal == dechimalValue);
                    //Append char to string builder
                    if (conversionTableRow != null)
                    {
                        stringBuilder.Append(conversionTableRow.Character);
                    }

                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            // If an exception is thrown part-way, the characters decoded before it are still
            // returned.
            var result = stringBuilder.ToString();
            return result;


        }
    }
    #endregion

}
