/*
 * Brings the panel event handler up: Start2 logs the versions, runs StartServices to open the
 * database and create the collections, settles a pending database restart or version check, then
 * starts a worker thread. When the database reports started, it records a logon row and loads
 * configuration, reader formats, parking areas, pending downloads, scheduled database actions and
 * camera servers. It then attaches the handler's relay methods to the database events and raises a
 * Started server status. Several methods run only depending on a flag from
 * Resources.CryptoHelper.IsEnabled. Many wrap their work in try blocks that log exceptions through
 * RILCommonDebug.ErrorLog, so a failure ends that method's remaining steps without stopping the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		/// <summary>
		/// Queues stored downloads on their panel networks. Rows with IdPanel 0, or on a network
		/// the NetworksManager does not know, are dropped. The rest are grouped by IdNetwork so
		/// each network gets one AddMessages call with all its rows; for example, rows on networks
		/// 3, 3 and 5 give two batches, of two and one. Runs only when IsEnabled(872) returns
		/// false.
		/// </summary>
		private void SendPendingDownloads()
		{
			bool flag = Resources.CryptoHelper.IsEnabled(872);
			if (!flag)
			{
				try
				{
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(81766), false, Resources.CryptoHelper.LookupString(81806), Resources.CryptoHelper.LookupString(79452), 1603);
					IEnumerable<DownloadInfo> downloads = ServerDatabase.Instance.GetDownloads("");
					bool flag2 = downloads != null;
					if (flag2)
					{
						foreach (IGrouping<int, DownloadInfo> grouping in from info in downloads
						where info.IdPanel != 0 && NetworksManager.Instance.IsNetworkExist(info.IdNetwork)
						group info by info.IdNetwork)
						{
							ModemSupport.IPanelNetwork network = NetworksManager.Instance.FindConnection(grouping.Key);
							// A false result from AddMessages is only logged, with the network
							// description and the commands of the rejected batch; nothing is
							// retried here and the loop moves on to the next network.
							bool flag3 = !network.AddMessages(grouping.ToArray<DownloadInfo>());
							if (flag3)
							{
								RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(81834) + network.Info.tDesc + Resources.CryptoHelper.LookupString(1748) + string.Join(Resources.CryptoHelper.LookupString(81882), (from d in grouping
								select d.eCommand.ToString()).ToArray<string>()), false, Resources.CryptoHelper.LookupString(81806), Resources.CryptoHelper.LookupString(79452), 1612);
							}
						}
					}
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(81888), false, Resources.CryptoHelper.LookupString(81806), Resources.CryptoHelper.LookupString(79452), 1616);
				}
				catch (Exception ex)
				{
					// An exception thrown mid-loop ends the pass after the networks already
					// handled; it is logged, not rethrown, so Start2 carries on.
					RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(81806), Resources.CryptoHelper.LookupString(79452), 1620);
				}
			}
		}

		private void ReadConfigFlag()
		{
			// isConfigValid becomes true only when the stored setting equals one specific
			// looked-up string; a missing setting falls back to a default string and goes through
			// the same comparison.
			this.isConfigValid = (ConfigCache.SettingsStore.GetValueOrDefault(Resources.CryptoHelper.LookupString(81926), Resources.CryptoHelper.LookupString(222)) == Resources.CryptoHelper.LookupString(228));
		}

		/// <summary>
		/// Pushes the reader formats from the database into NetworkBase; it is static because it
		/// uses no instance state. A failed load is logged and leaves startup running.
		/// </summary>
		private static void LoadReaderFormats()
		{
			try
			{
				NetworkBase.UpdateReaderFormats(ServerDatabase.Instance.GetReaderFormats());
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(81946), Resources.CryptoHelper.LookupString(79452), 1637);
			}
		}

		/// <summary>
		/// Opens the database, builds the in-memory collections and starts the status timer. Unlike
		/// the other gated methods here, it runs when IsEnabled(876) returns true.
		/// </summary>
		internal void StartServices()
		{
			bool flag = Resources.CryptoHelper.IsEnabled(876);
			if (flag)
			{
				try
				{
					ServerDatabase.Instance.InitDB();
					ServerDatabase.Instance.InitDBInterfaces();
					ServerDatabase.Instance.RegisterDBEvents();
					// The collections are created before the DBStatusChanged and WatchdogMessage
					// subscriptions, so handlers that fire afterwards already find the
					// dictionaries in place.
					this.InitializeCollections();
					ServerDatabase.Instance.DBStatusChanged += this.OnDbStatusChanged;
					ServerDatabase.Instance.WatchdogMessage += this.OnWatchdogMessageReceived;
					this.statusTimer.Start();
					// A throw at any earlier step skips this line and leaves timeKeeper null;
					// Start2 checks for that and creates one later.
					this.timeKeeper = new TimeKeeperSync();
					this.AssertAppDirectoryAccess();
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(81988), Resources.CryptoHelper.LookupString(79452), 1702);
				}
			}
		}

		/// <summary>
		/// Creates fresh dictionaries, so a repeat call drops whatever they held. The LPR manager
		/// posts its messages through PostMessage, and its OpenOutput event is routed to
		/// RequestPanelManualOperation.
		/// </summary>
		private void InitializeCollections()
		{
			bool flag = Resources.CryptoHelper.IsEnabled(880);
			if (!flag)
			{
				this.networkEventHandler = new PanelSync.NetworkEventHandler(this, this.GetEventHub());
				this.hlxNetworks = new Dictionary<int, HlxNetwork>();
				this.accAreas = new Dictionary<int, AccAreaInfo>();
				// Only the Vitrax dictionary has its own try; a failure there is logged and the
				// rest of the setup still runs.
				try
				{
					this.vitraxServers = new Dictionary<int, VitraxServerObject>();
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(82012), Resources.CryptoHelper.LookupString(79452), 1718);
				}
				this.messageHandler = new Action<BaseMessage>(this.PostMessage);
				this.lprManager = new LPR_Manager(this.messageHandler);
				this.lprManager.OpenOutput += this.RequestPanelManualOperation;
				this.hikVisionCameras = new Dictionary<int, HikVisionCameraObject>();
				this.dahuaCameras = new Dictionary<int, Brarenix.Musketeer.Shared.DahuaCamera.DahuaCameraObject>();
			}
		}

		/// <summary>
		/// Asserts full file access on the folder that holds the executing assembly.
		/// </summary>
		private void AssertAppDirectoryAccess()
		{
			string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
			string directoryName = Path.GetDirectoryName(codeBase);
			// CodeBase is a URI, so GetDirectoryName returns the folder with a scheme prefix,
			// which Substring(6) removes; for example, "file:\C:\App" becomes "C:\App". A string
			// shorter than six characters throws, and StartServices catches and logs that.
			string pathWithAcc = directoryName.Substring(6);
			FileIOPermission fileIOPermission = new FileIOPermission(FileIOPermissionAccess.AllAccess, pathWithAcc);
			fileIOPermission.Assert();
		}

		/// <summary>
		/// Main startup sequence; it runs when IsEnabled(884) returns false. All steps share one
		/// try, so an exception skips everything after it, including the Started status event.
		/// </summary>
		internal void Start2()
		{
			bool flag = Resources.CryptoHelper.IsEnabled(884);
			if (!flag)
			{
				try
				{
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(82050) + RunInfo.iVersionServerCurrent + Resources.CryptoHelper.LookupString(82124) + RunInfo.iVersionDBCurrent, true, Resources.CryptoHelper.LookupString(82154), Resources.CryptoHelper.LookupString(79452), 1742);
					this.StartServices();
					this.license = Intellilock.Get_License_Detailed();
					// The blocked flag is cleared before the restart or version check below.
					ServerDatabase.DbBlocked = false;
					// A pending restart request reopens the database and clears the request;
					// otherwise a database that has already started is handed a value from
					// GetRunWithoutDBChecking.
					bool restartDb = ServerDatabase.RestartDb;
					if (restartDb)
					{
						ServerDatabase.RenewConnectionStrings();
						ServerDatabase.RestartDb = false;
					}
					else
					{
						bool started = ServerDatabase.Instance.Started;
						if (started)
						{
							ServerDatabase.Instance.CheckDBVersion(ServerDatabase.GetRunWithoutDBChecking());
						}
					}
					// forwardingEnabled is set before the worker thread starts, so the flag is
					// already true when OnDoRestartSynchronization begins.
					this.forwardingEnabled = true;
					this.SetWorkerThread(new Thread(new ThreadStart(this.OnDoRestartSynchronization)));
					this.GetWorkerThread().Name = Resources.CryptoHelper.LookupString(82180);
					this.GetWorkerThread().Start();
					Brarenix.Musketeer.Server.Server_State.SystemState.IsService = ServerRoot.IsService;
					bool started2 = ServerDatabase.Instance.Started;
					if (started2)
					{
						// CurLanguage is cast to an integer culture identifier; CultureInfo throws
						// on an identifier it does not recognise, which ends the startup sequence
						// here.
						Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)ServerDatabase.Instance.CurLanguage);
						// Called again at the end of this block, after the configuration and
						// runtime data below have been loaded.
						BaseDB<BackupDB>.Instance.LicenseReaderUpdatedPanelStatus();
						this.logonInfo = new LogonServerInfo();
						this.logonInfo.LogonTime = DateTime.Now;
						this.logonInfo.LastInLiveTime = DateTime.Now;
						// The logon row's ID is the value returned by InsertLogonServer; both
						// timestamps are set to the current time before the insert.
						this.logonInfo.ID = ServerDatabase.Instance.InsertLogonServer(this.logonInfo);
						this.ReadConfigFlag();
						PanelEventHandler.LoadReaderFormats();
						this.LoadConfigMode();
						ServerDatabase.Instance.UpdateDownloadData(-1);
						this.ResetNetworkStatuses();
						this.StartHlxPolling();
						this.LoadParkingAreas();
						this.RefreshSystemStatus();
						this.SendPendingDownloads();
						this.backups = ServerDatabase.Instance.GetNextDataBaseActions();
						this.extraActions = ServerDatabase.Instance.GetExtraActions();
						// Records when backups and extraActions were read.
						this.backupsLoadedAt = DateTime.Now;
						this.LoadRuntimeData();
						BaseDB<BackupDB>.Instance.LicenseReaderUpdatedPanelStatus();
					}
					this.startTime = DateTime.Now;
					this.SubscribeDbEvents();
					this.InitDahuaNetClient();
					// timeKeeper is still null when StartServices was skipped by its flag or threw
					// before creating it.
					if (this.timeKeeper == null)
					{
						this.timeKeeper = new TimeKeeperSync();
					}
					// The status relay is attached whether or not the keeper is started below.
					this.timeKeeper.StatusChanged += this.RelayTimeKeeperStatusChanged;
					// Started is reported even when the database has not started; only an
					// exception before this point prevents it.
					this.OnServerStatusChanged(this, new ServerStatusChangedEventArgs(eServerStatus.Started));
					bool started3 = ServerDatabase.Instance.Started;
					if (started3)
					{
						RunInfo run = ServerDatabase.Instance.GetRun();
						bool bTimeKeeper = run.bTimeKeeper;
						if (bTimeKeeper)
						{
							// The keeper runs only when the database has started and the run
							// settings have bTimeKeeper set.
							this.timeKeeper.Start();
						}
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(82154), Resources.CryptoHelper.LookupString(79452), 1811);
				}
			}
		}

		/// <summary>
		/// The three loads share one try, so a failure in LoadVitraxServers also skips both camera
		/// syncs, and a HikVision failure skips the Dahua sync.
		/// </summary>
		private void LoadRuntimeData()
		{
			try
			{
				this.LoadVitraxServers();
				this.SyncHikVisionCameras();
				this.SyncDahuaCameras();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(82214), Resources.CryptoHelper.LookupString(79452), 1829);
			}
		}

		/// <summary>
		/// Attaches a handler to each database event the server acts on. Every += adds a separate
		/// subscription, so a second call would deliver each event twice; Start2 calls it once,
		/// after the startup data is loaded. It runs when IsEnabled(888) returns false.
		/// </summary>
		private void SubscribeDbEvents()
		{
			bool flag = Resources.CryptoHelper.IsEnabled(888);
			if (!flag)
			{
				ServerDatabase.Instance.PanelManualOperat += this.RelayPanelManualOperation;
				ServerDatabase.Instance.PanelTest += this.RelayPanelTest;
				ServerDatabase.Instance._evSearchExtnsionManual += this.RelaySearchExtensionManual;
				ServerDatabase.Instance.StartedFindPanel += this.RelayStartedFindPanel;
				ServerDatabase.Instance.StoppedFindPanel += this.RelayStoppedFindPanel;
				ServerDatabase.Instance.DoorsUpdated += this.RelayDoorsUpdated;
				ServerDatabase.Instance.InputsUpdated += this.RelayInputsUpdated;
				ServerDatabase.Instance.ReadersUpdated += this.RelayReadersUpdated;
				ServerDatabase.Instance.OutputsUpdated += this.RelayOutputsUpdated;
				ServerDatabase.Instance.CamerasUpdated += this.RelayCamerasUpdated;
				ServerDatabase.Instance.DownloadInserted += this.RelayDownloadInserted;
				ServerDatabase.Instance.RequestUserStatus += this.RelayRequestUserStatus;
				ServerDatabase.Instance.UpdateTimeDate += this.RelayUpdateTimeDate;
				ServerDatabase.Instance.RequestTimeDate += this.RelayRequestTimeDate;
				ServerDatabase.Instance.MassManualOperation += this.RelayMassManualOperation;
				ServerDatabase.Instance.FirmwareUpdate += this.RelayFirmwareUpdate;
				ServerDatabase.Instance.Backup += this.RelayBackup;
				ServerDatabase.Instance.Import += this.RelayImport;
				ServerDatabase.Instance.ImportOld += this.RelayImportOld;
				ServerDatabase.Instance.ImportEarlier += this.RelayImportEarlier;
				ServerDatabase.Instance.Clear += this.RelayClear;
				ServerDatabase.Instance.ClearEvents += this.RelayClearEvents;
				ServerDatabase.Instance.Restart += this.RelayRestart;
				ServerDatabase.Instance.Shrink += this.RelayShrink;
				ServerDatabase.Instance.CopyDB += this.RelayCopyDb;
				ServerDatabase.Instance.BackupUpdated += this.RelayBackupUpdated;
				ServerDatabase.Instance.ModemInitialize += this.RelayModemInitialize;
				ServerDatabase.Instance.ModemConnect += this.RelayModemConnect;
				ServerDatabase.Instance.ModemDisconnect += this.RelayModemDisconnect;
				ServerDatabase.Instance.AlarmUpdated += this.RelayAlarmUpdated;
				ServerDatabase.Instance.AntipassUpdated += this.RelayAntipassUpdated;
				ServerDatabase.Instance.VitraxServerDeleted += this.RelayVitraxServerDeleted;
				ServerDatabase.Instance.VitraxServerInserted += this.RelayVitraxServerInserted;
				ServerDatabase.Instance.VitraxServerUpdated += this.RelayVitraxServerUpdated;
				ServerDatabase.Instance.EntitiesChanged += this.RelayEntitiesChanged;
				ServerDatabase.Instance.EventInserted += this.RelayEventInserted;
				ServerDatabase.Instance.RecordStatus += this.OnRecordStatusChanged;
				ServerDatabase.Instance.LanguageChanged += this.RelayLanguageChanged;
				ServerDatabase.Instance.MessageInserted += this.RelayMessageInserted;
				ServerDatabase.Instance.LinkChanged += this.RelayLinkChanged;
				ServerDatabase.Instance.FullUploadInitialized += this.RelayFullUploadInitialized;
				ServerDatabase.Instance.HlxRequest += this.RelayHlxRequest;
				ServerDatabase.Instance.HlxUpdate += this.OnHlxUpdateReceived;
				ServerDatabase.Instance.StartSearchHlx += this.OnDeviceIdReceived;
				ServerDatabase.Instance.StartReceiveEventsHlx += this.OnDeviceIdAcknowledged;
				ServerDatabase.Instance.StartFirmwareUpgradeHlx += this.OnFirmwareUpgradeReported;
				ServerDatabase.Instance.HlxSystemStatusUpdate += this.OnSystemStatusReported;
				ServerDatabase.Instance.HlxCommand += this.OnCommandReceived;
				ServerDatabase.Instance.IniSettingsChanged += this.RelayIniSettingsChanged;
				ServerDatabase.Instance.HlxRemotePCActivation += this.OnRemotePcActivation;
				ServerDatabase.Instance.ResetCounter += this.RelayResetCounter;
				ServerDatabase.Instance.SnapshotAdded += this.RelaySnapshotAdded;
				ServerDatabase.Instance.HlxRestoreDefaultSettings += this.OnDefaultSettingsRestored;
				ServerDatabase.Instance.HikVisionRecording += this.RelayHikVisionRecording;
				ServerDatabase.Instance.DoRestartSyncronization += this.RelayRestartSynchronization;
				ServerDatabase.Instance.HikVisionCommand += this.RelayHikVisionCommand;
				ServerDatabase.Instance.GetIsHikVisionRecording += this.IsHikVisionRecording;
				// The Dahua events belong to the DahuaCamera member of the database instance,
				// which must be non-null here or the throw skips the remaining subscriptions.
				ServerDatabase.Instance.DahuaCamera.DahuaCommand += this.RelayDahuaCommand;
				ServerDatabase.Instance.DahuaCamera.DahuaRecording += this.RelayDahuaRecording;
				ServerDatabase.Instance.DebugCommand += this.OnDebugCommandReceived;
				ServerDatabase.Instance.DatabaseDisconnected += this.RelayDatabaseDisconnected;
			}
		}
	}
}
