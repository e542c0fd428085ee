/*
 * Tears down the panel event handler. UnsubscribeDbEvents detaches this handler's relay methods
 * from the ServerDatabase singleton's events. BeginShutdown runs Shutdown on a background task.
 * Under networksLock, Shutdown stops the time keeper, the panel networks, the Hlx networks, the
 * Vitrax servers, the cameras and the LPR manager in that order, then frees the database
 * connection and clears every database event handler. The small predicates and helper classes test
 * incoming records against the handler's dictionaries (accAreas, hlxNetworks, vitraxServers,
 * hikVisionCameras, dahuaCameras) to decide whether an item is new or already tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.RILShared;
using Resources;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		#region Public Methods
		private void UnsubscribeDbEvents()
		{
			// When CryptoHelper.IsEnabled(892) is true, the method returns before touching any
			// subscription and every handler stays attached.
			if (CryptoHelper.IsEnabled(892))
				return;
			// Each removal must name the same method that was subscribed, or that subscription
			// stays live. Removing a delegate that was never added leaves a standard C# event
			// unchanged, so calling this twice does no harm.
			ServerDatabase.Instance.ServerStatusChanged -= OnDbStatusChanged;
			ServerDatabase.Instance.WatchdogMessage -= OnWatchdogMessageReceived;
			ServerDatabase.Instance.PanelManualOperat -= RelayPanelManualOperation;
			ServerDatabase.Instance.PanelTest -= RelayPanelTest;
			ServerDatabase.Instance._evSearchExtnsionManual -= RelaySearchExtensionManual;
			ServerDatabase.Instance.StartedFindPanel -= RelayStartedFindPanel;
			ServerDatabase.Instance.StoppedFindPanel -= RelayStoppedFindPanel;

			ServerDatabase.Instance.DoorsUpdated -= RelayDoorsUpdated;
			ServerDatabase.Instance.InputsUpdated -= RelayInputsUpdated;
			ServerDatabase.Instance.ReadersUpdated -= RelayReadersUpdated;
			ServerDatabase.Instance.OutputsUpdated -= RelayOutputsUpdated;
			ServerDatabase.Instance.CamerasUpdated -= RelayCamerasUpdated;

			ServerDatabase.Instance.DownloadInserted -= RelayDownloadInserted;
			ServerDatabase.Instance.RequestUserStatus -= RelayRequestUserStatus;

			ServerDatabase.Instance.UpdateTimeDate -= RelayUpdateTimeDate;
			ServerDatabase.Instance.RequestTimeDate -= RelayRequestTimeDate;

			ServerDatabase.Instance.MassManualOperation -= RelayMassManualOperation;

			ServerDatabase.Instance.FirmwareUpdate -= RelayFirmwareUpdate;
			ServerDatabase.Instance.Backup -= RelayBackup;
			ServerDatabase.Instance.Import -= RelayImport;
			ServerDatabase.Instance.ImportOld -= RelayImportOld;
			ServerDatabase.Instance.ImportEarlier -= RelayImportEarlier;
			ServerDatabase.Instance.Clear -= RelayClear;
			ServerDatabase.Instance.ClearEvents -= RelayClearEvents;
			ServerDatabase.Instance.Restart -= RelayRestart;
			ServerDatabase.Instance.Shrink -= RelayShrink;
			ServerDatabase.Instance.CopyDB -= RelayCopyDb;
			ServerDatabase.Instance.BackupUpdated -= RelayBackupUpdated;

			ServerDatabase.Instance.ModemInitialize -= RelayModemInitialize;
			ServerDatabase.Instance.ModemConnect -= RelayModemConnect;
			ServerDatabase.Instance.ModemDisconnect -= RelayModemDisconnect;

			ServerDatabase.Instance.AlarmUpdated -= RelayAlarmUpdated;
			ServerDatabase.Instance.AntipassUpdated -= RelayAntipassUpdated;

			ServerDatabase.Instance.VitraxServerDeleted -= RelayVitraxServerDeleted;
			ServerDatabase.Instance.VitraxServerInserted -= RelayVitraxServerInserted;
			ServerDatabase.Instance.VitraxServerUpdated -= RelayVitraxServerUpdated;

			ServerDatabase.Instance.EntitiesChanged -= RelayEntitiesChanged;
			ServerDatabase.Instance.EventInserted -= RelayEventInserted;
			ServerDatabase.Instance.RecordStatus -= OnRecordStatusChanged;

			ServerDatabase.Instance.LanguageChanged -= RelayLanguageChanged;
			ServerDatabase.Instance.MessageInserted -= RelayMessageInserted;
			ServerDatabase.Instance.LinkChanged -= RelayLinkChanged;
			ServerDatabase.Instance.FullUploadInitialized -= RelayFullUploadInitialized;

			ServerDatabase.Instance.HlxRequest -= RelayHlxRequest;
			ServerDatabase.Instance.HlxUpdate -= OnHlxUpdateReceived;
			ServerDatabase.Instance.StartSearchHlx -= OnDeviceIdReceived;
			ServerDatabase.Instance.StartReceiveEventsHlx -= OnDeviceIdAcknowledged;
			ServerDatabase.Instance.StartFirmwareUpgradeHlx -= OnFirmwareUpgradeReported;
			ServerDatabase.Instance.HlxSystemStatusUpdate -= OnSystemStatusReported;
			ServerDatabase.Instance.HlxCommand -= OnCommandReceived;
			ServerDatabase.Instance.IniSettingsChanged -= RelayIniSettingsChanged;
			ServerDatabase.Instance.HlxRemotePCActivation -= DB_HlxRemotePCActivation;
			ServerDatabase.Instance.ResetCounter -= RelayResetCounter;
			ServerDatabase.Instance.SnapshotAdded -= RelaySnapshotAdded;
			ServerDatabase.Instance.HlxRestoreDefaultSettings -= OnDefaultSettingsRestored;
			ServerDatabase.Instance.HikVisionRecording -= RelayHikVisionRecording;
			ServerDatabase.Instance.DoRestartSyncronization -= RelayRestartSynchronization;
			// These two events belong to the nested DahuaCamera object rather than to
			// ServerDatabase itself, so they are detached through that member.
			ServerDatabase.Instance.DahuaCamera.DahuaCommand -= RelayDahuaCommand;
			ServerDatabase.Instance.DahuaCamera.DahuaRecording -= RelayDahuaRecording;
			ServerDatabase.Instance.DebugCommand -= OnDebugCommandReceived;
			ServerDatabase.Instance.DatabaseDisconnected -= RelayDatabaseDisconnected;
		}

		private void BeginShutdown()
		{
			// Fire-and-forget: the caller returns at once and never waits for teardown to finish.
			// Shutdown catches its own exceptions, so none escape into the unobserved task.
			Task.Run(() => RunShutdown()).ConfigureAwait(false);
		}

		/// <summary>
		/// Close the locker and release all resource
		/// </summary>
		private void Shutdown()
		{
			// The whole teardown runs only when CryptoHelper.IsEnabled(896) is true; otherwise
			// this method does nothing.
			if (CryptoHelper.IsEnabled(896))
			{
				try
				{
					RILCommonDebug.DBG("BrarenixUsersServerMessageHandler - ReleaseAll", false, "BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 1977);
					// stop adding.
					ServerDatabase.DbBlocked = true;

					// Holding networksLock for all device teardown keeps other code that takes the
					// same lock from touching networks while they are being stopped and cleared.
					lock (networksLock)
					{
						try
						{
							// The handler is detached before Stop so that status changes raised
							// while stopping are not relayed.
							timeKeeper.StatusChanged -= RelayTimeKeeperStatusChanged;
							// stop timekeeper
							if (timeKeeper.IsRunning)
							{
								timeKeeper.Stop();
							}

							#region Stop devices
							try
							{
								// A network is unsubscribed before it is stopped, so events raised
								// during the stop do not reach this handler. A single try wraps
								// the whole loop, so one failing network skips the rest of the
								// list, but DisposeAll still runs.
								foreach (var network in NetworksManager.Instance.GetConnectionList())
								{
									networkEventHandler.UnsubscribeNetworkEvents(network);
									network.StopNetwork();
								}
							}
							catch (Exception err)
							{
								err.ErrorLog(true,
									"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2001);
							}

							NetworksManager.Instance.DisposeAll();

							try
							{
								// Hlx networks go through the same detach-then-stop pattern. The
								// dictionary is cleared even if the loop throws, so a later lookup
								// such as IsUnknownHlxPanel reports every panel as unknown.
								foreach (var net in hlxNetworks.Values)
								{
									DetachHlxEvents(net);
									net.StopNetwork();
								}
							}
							catch (Exception err)
							{
								err.ErrorLog(true,
									"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2016);
							}

							hlxNetworks.Clear();

							try
							{
								foreach (var vitrax in vitraxServers.Values)
								{
									UnsubscribeVitraxEvents(vitrax);
								}
							}
							catch (Exception err)
							{
								err.ErrorLog(true,
									"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2030);
							}

							vitraxServers.Clear();

							lock (hikVisionLock)
							{
								// The keys are copied to an array so the loop works on a snapshot
								// while cameras are removed from the dictionary.
								var arrayId = hikVisionCameras.Keys.ToArray();
								try
								{
									foreach (var id in arrayId)
									{
										RemoveHikVisionCamera(id);
									}
								}
								catch (Exception err)
								{
									err.ErrorLog(true,
										"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2047);
								}
							}
							lock (dahuaLock)
							{
								// Dahua cameras are removed under their own lock before the shared
								// Dahua net client is cleaned up below.
								var arrayId = dahuaCameras.Keys.ToArray();
								if (arrayId != null)
								{
									try
									{
										foreach (var id in arrayId)
										{
											RemoveDahuaCamera(id);
										}
									}
									catch (Exception err)
									{
										err.ErrorLog(true,
											"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2065);
									}
								}
							}
							CleanupDahuaNetClient();
							#endregion

							// unsubscribe from event
							lprManager.OnApbViolation -= RequestPanelManualOperation;
							// The LPR APB violation handler is detached before all LPRs are
							// removed, so a removal cannot trigger a manual panel operation.
							lprManager.RemoveAllLPRs();
							// FreeConnection is called only when a connection was actually
							// created.
							if (ServerDatabase.Instance.GetConnectionCreated())
							{
								ServerDatabase.Instance.FreeConnection();
							}
						}
						catch (Exception err)
						{
							err.ErrorLog(true,
								"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2081);
						}

						// Because this sits outside the inner try but still inside the lock,
						// forwarding is switched off even when an inner stage throws.
						forwardingEnabled = false;
					}
				}
				catch (Exception err)
				{
					err.ErrorLog(true,
								"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2089);
				}

				try
				{
					// This runs after the lock is released and in its own try, so all database
					// event handlers are cleared even if device teardown failed.
					ServerDatabase.Instance.ClearAllEventHandlers();
				}
				catch (Exception err)
				{
					err.ErrorLog(true,
								"BrarenixUsersServerMessageHandler.cs", "ReleaseAll", 2099);
				}
			}
		}

		/// <summary>
		/// Initialises the shared Dahua net client. A failure is logged and swallowed, so startup
		/// carries on without it.
		/// </summary>
		private static void InitDahuaNetClient()
		{
			try
			{
				DahuaNetClient.Instance.InitNetClient();
			}
			catch (Exception err)
			{
				err.ErrorLog(true, "BrarenixUsersServerMessageHandler_CleanupDahuaNetClient.cs", "CleanupDahuaNetClient", 2111);
			}
		}

		private static void CleanupDahuaNetClient()
		{
			try
			{
				// Any exception here is discarded without logging, so shutdown always continues
				// past this step.
				DahuaNetClient.Instance.CleanupNetClient();
			}
			catch
			{
			}
		}
		#endregion

		#region Methods private

		/// <summary>
		/// Checks for a given area whether it is a parking area that is not tracked yet
		/// </summary>
		private bool IsNewParkingArea(AccAreaInfo b) => (b.IsParking && !accAreas.ContainsKey(b.ID));

		/// <summary>
		/// An area counts as known purely by its ID being a key in accAreas. Unlike
		/// IsNewParkingArea, the parking flag is not checked.
		/// </summary>
		private bool IsKnownAccArea(AccAreaInfo b) => accAreas.ContainsKey(b.ID);

		/// <summary>
		/// Matches a parking entry through its iAccessAreaId against accAreas keys.
		/// </summary>
		private bool HasKnownAccessArea(UserGroupCarParkingInfo b) => accAreas.ContainsKey(b.iAccessAreaId);

		/// <summary>
		/// Both remote-activation checks pass only when the HLXId has a live entry in hlxNetworks.
		/// After Shutdown clears that dictionary, both return false.
		/// </summary>
		private bool IsHlxDoorActivationKnown(HLXDoorRemoteActivationInfo b) => hlxNetworks.ContainsKey(b.HLXId);

		private bool IsHlxReaderActivationKnown(HLXReaderRemoteActivationInfo b) => hlxNetworks.ContainsKey(b.HLXId);

		/// <summary>
		/// Reports the current queue length as a double; for example, a queue of 3 messages returns
		/// 3.0.
		/// </summary>
		private double GetPendingMessageCount()
		{
			return messageQueue.Count;
		}

		/// <summary>
		/// The Unknown checks negate a dictionary key test. For example, if hlxNetworks holds IDs 4
		/// and 9, a panel with ID 7 returns true.
		/// </summary>
		private bool IsUnknownHlxPanel(AbstractHlxPanelInfo b) => !hlxNetworks.ContainsKey(b.ID);

		/// <summary>
		/// Delegates to CreateHlxNetwork for every call; nothing here reuses an entry from
		/// hlxNetworks.
		/// </summary>
		private HlxNetwork GetHlxNetworkForPanel(AbstractHlxPanelInfo b) => CreateHlxNetwork(b);

		private bool IsUnknownVitraxServer(ViTraxServerInfo b) => !vitraxServers.ContainsKey(b.ID);

		private bool IsUnknownHikVisionCamera(HikVisionCameraInfo b) => !hikVisionCameras.ContainsKey(b.ID);

		private bool IsUnknownDahuaCamera(DahuaCameraInfo b) => !dahuaCameras.ContainsKey(b.ID);

		/// <summary>
		/// A restart request is handled by draining the pending message queue through
		/// ProcessMessageQueue.
		/// </summary>
		private void OnDoRestartSynchronization() => ProcessMessageQueue();

		/// <summary>
		/// This is the body BeginShutdown hands to Task.Run.
		/// </summary>
		private void RunShutdown() => Shutdown();

		#endregion

		#region Helper classes
		/// <summary>
		/// The static Func fields start null and are not assigned within this type. Instance is
		/// built once by the static constructor, and its instance methods act as reusable
		/// predicates.
		/// </summary>
		[Serializable]
		private sealed class DelegateCache
		{
			public static readonly DelegateCache Instance;
			public static Func<byte[], bool> BlockFilter;
			public static Func<DownloadInfo, bool> DownloadFilter;
			public static Func<DownloadInfo, int> DownloadSortKey;
			public static Func<BasePanelInfo, bool> PanelFilter;
			public static Func<BasePanelInfo, bool> ActivePanelFilter;
			public static Func<BasePanelInfo, bool> OnlinePanelFilter;
			public static Func<AccAreaInfo, bool> AccAreaFilter;
			public static Func<BaseEntityInfo, bool> EntityFilter;
			public static Func<EventPanelInfo, bool> EventPanelFilter;
			public static Func<CameraOptionsInfo, bool> CameraOptionsFilter;
			public static Func<HlxEventInfo, bool> HlxEventFilter;
			public static Func<GlobalAntipUserSlotInfo, bool> AntipUserSlotFilter;
			public static Func<DoorWarningInfo, bool> DoorWarningFilter;
			public static Func<BasePanelInfo, bool> PanelEnabledFilter;
			public static Func<ReaderFormatInfo, IEnumerable<ReaderFormatRuleInfo>> ReaderFormatRuleSelector;
			public static Func<ReaderFormatRuleInfo, bool> ReaderFormatRuleFilter;
			public static Func<CameraOptionsInfo, bool> CameraOptionsEnabledFilter;
			public static Func<CameraOptionsInfo, bool> CameraOptionsVisibleFilter;
			public static Func<BackupInfo, bool> BackupFilter;
			public static Func<ExtraActionInfo, bool> ExtraActionFilter;
			public static Func<AccAreaInfo, bool> AccAreaParkingFilter;
			public static Func<AccAreaInfo, int> AccAreaSortKey;
			public static Func<BasePanelInfo, ReaderInfo[]> PanelReaderSelector;
			public static Func<BasePanelInfo, bool> PanelReaderFilter;
			public static Func<int, int> IntKeySelector;
			public static Func<int, int> IntValueSelector;
			public static Func<DownloadInfo, bool> DownloadCompletedFilter;
			public static Func<DownloadInfo, int> DownloadSizeSelector;
			public static Func<DownloadInfo, string> DownloadNameSelector;

			static DelegateCache()
			{
				Instance = new DelegateCache();
			}

			/// <summary>
			/// Returns the area's parking flag without checking whether the area is already in
			/// accAreas.
			/// </summary>
			internal bool IsParkingAccArea(AccAreaInfo acc) => acc.IsParking;

			/// <summary>
			/// ReferenceEquals is used so that no overloaded equality operator on the entity type
			/// is involved.
			/// </summary>
			internal bool IsNotNullEntity(BaseEntityInfo info) => !ReferenceEquals(info, null);

			/// <summary>
			/// The result depends on NetworksManager's current state, so the same slot can pass or
			/// fail depending on when it is checked; after Shutdown has stopped the networks it can
			/// change.
			/// </summary>
			internal bool IsNetworkRunning(GlobalAntipUserSlotInfo info) => NetworksManager.Instance.IsNetworkRunning(info.NetworkId);

			internal bool IsPopupEnabled(DoorWarningInfo info) => info.bPopupEnabled;
		}

		/// <summary>
		/// Carries one EventPanelInfo into a reader-ID predicate. info must be set before
		/// MatchesReaderId is used, or the comparison throws a NullReferenceException.
		/// </summary>
		private sealed class EmployeeLookupContext
		{
			public EventPanelInfo info;

			/// <summary>
			/// A reader-time-zone entry matches when its IdReader equals the reader ID of the
			/// captured event.
			/// </summary>
			internal bool MatchesReaderId(AccReaderTZInfo p) => p.IdReader == info.IdReader;
		}

		/// <summary>
		/// Holds the panel list and owner used to pick auto-arming entries. Owner and PanelIds must
		/// both be set before IsArmingCandidate runs.
		/// </summary>
		private sealed class HlxArmingFilter
		{
			public List<int> PanelIds;
			public PanelEventHandler Owner;
			public Func<HlxAutoArmingInfo, bool> ArmingFilter;

			/// <summary>
			/// For example, with Owner.hlxNetworks holding panels 3 and 5 and PanelIds = [5], panel
			/// 3 passes, panel 5 fails because it is already listed, and panel 7 fails because it
			/// has no network.
			/// </summary>
			internal bool IsArmingCandidate(HlxAutoArmingInfo arm) => Owner.hlxNetworks.ContainsKey(arm.PanelId) && !PanelIds.Contains(arm.PanelId);
		}

		private sealed partial class HlxZoneFilter
		{
			public List<int> ZonePanelIds;
			public PanelEventHandler Owner;
			public Func<HlxZoneInfo, bool> ZoneFilter;

			/// <summary>
			/// Uses the same rule as IsArmingCandidate applied to zones: the panel must have a live
			/// Hlx network and must not already be in ZonePanelIds, so each panel is picked up only
			/// once per list.
			/// </summary>
			internal bool IsZoneCandidate(HlxZoneInfo zone) => Owner.hlxNetworks.ContainsKey(zone.PanelId) && !ZonePanelIds.Contains(zone.PanelId);
		}
		#endregion
	}
}
