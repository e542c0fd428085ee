/*
 * Turns notifications from the engine, the database layer, HLX devices, the TK component and debug
 * tooling into BaseClientMessage objects, one method per kind of notification. Each method has the
 * (sender, args) shape of an event handler. It wraps the sender, its args and a fixed
 * ServerOperation value into a BaseClientMessage and hands it to Push, so the operation value is
 * what tells these messages apart. Each method catches any exception, logs it through
 * RILCommonDebug.ErrorLog and returns normally, so the caller never sees a failure. Only
 * AddStatusChanged and AddWatchdogMessage check bEngineWorks and Engine first, and they skip Push
 * when that check fails.
 */
using System;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server
{
	partial class MainEngine
	{
		#region Events from Engine
		/// <summary>
		/// Passes sender and args through without reading them, so a null sender or args reaches
		/// the BaseClientMessage constructor as it is.
		/// </summary>
		void AddReadersUpdated(object sender, EntityEventArgs args)
		{
			// The try covers both building the message and Push, so a failure in either step is
			// handled the same way.
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ReadersUpdated));
			}
			catch (Exception ex)
			{
				// Logging without rethrowing means a notification that fails to queue is dropped
				// and the caller is not told.
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Same pattern as AddReadersUpdated; only the ServerOperation value differs.
		/// </summary>
		void AddOutputsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.OutputsUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddCamerasUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.CamerasUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddDownloadInserted(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.DownloadInserted));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddRequestUserStatus(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.RequestUserStatus));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Typed as plain EventArgs, so any EventArgs instance is accepted and wrapped unchanged.
		/// </summary>
		void AddLanguageChanged(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.LanguageChanged));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Takes SystemEventArgs rather than EntityEventArgs; the message constructor receives
		/// whichever args type the handler declares.
		/// </summary>
		void AddMessageInserted(object sender, SystemEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.MessageInserted));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddLinkChanged(object sender, LinkChangedEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.LinkChanged));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddFullUploadInitialized(object sender, FullUploadEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.FullUploadInitialized));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// UpdateTimeDate carries UpdateTimeDateEventArgs, while the related RequestTimeDate below
		/// takes EntityEventArgs.
		/// </summary>
		void AddUpdateTimeDate(object sender, UpdateTimeDateEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.UpdateTimeDate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddRequestTimeDate(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.RequestTimeDate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddMassManualOperation(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.MassManualOperation));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Uses FirmwareUpdateEventArgs; the HLX firmware path further down uses a separate args
		/// type and operation.
		/// </summary>
		void AddFirmwareUpdate(object sender, FirmwareUpdateEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.FirmwareUpdate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		#endregion

		#region Events from Database

		/// <summary>
		/// The method name and the operation differ: a backup notification is queued as
		/// ServerOperation.BackupNow.
		/// </summary>
		void AddBackup(object sender, BackupEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.BackupNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Queued as ImportEarlierDBAS525, which the method name does not show.
		/// </summary>
		void AddImportOld(object sender, BackupEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ImportEarlierDBAS525));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Takes the same BackupEventArgs type as AddImportOld but pushes ImportEarlierDBAxTraxNG,
		/// so swapping the two handlers changes which operation is queued.
		/// </summary>
		void AddImportEarlier(object sender, BackupEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ImportEarlierDBAxTraxNG));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Unlike the two handlers above, this one takes ImportEventArgs and pushes ImportNow.
		/// </summary>
		void AddImport(object sender, ImportEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ImportNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Queued as ClearNow; AddClearEvents below uses its own args type and the ClearEvents
		/// operation.
		/// </summary>
		void AddClear(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ClearNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddClearEvents(object sender, ClearEventsEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ClearEvents));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// RestartNow and ShrinkNow both carry plain EventArgs, so the operation value alone
		/// distinguishes them.
		/// </summary>
		void AddRestart(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.RestartNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddShrink(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ShrinkNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddExport(object sender, ExportEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ExportNow));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// CopyDBEventArgs is passed through untouched to the message.
		/// </summary>
		void AddCopyDB(object sender, CopyDBEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.CopyDB));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddBackupUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.BackupUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// The three modem handlers differ only in the operation value: ModemInitialize,
		/// ModemConnect and ModemDisconnect.
		/// </summary>
		void AddModemInitialize(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ModemInitialize));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddModemConnect(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ModemConnect));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddModemDisconnect(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ModemDisconnect));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddAlarmUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.AlarmUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddAntipassUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.AntipassUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// The three VitraxServer handlers follow the same pattern, differing only in Deleted,
		/// Inserted or Updated operations.
		/// </summary>
		void AddVitraxServerDeleted(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerDeleted));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddVitraxServerInserted(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerInserted));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddVitraxServerUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerUpdated));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddEntitiesChanged(object sender, EntitiesChangedEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.EntitiesChanged));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Always goes through Push, whatever the engine state, unlike the status and watchdog
		/// handlers below.
		/// </summary>
		void AddDatabaseDisconnected(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.DatabaseDisconnected));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddEventInserted(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.EventInserted));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHikVisionRecording(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HikVisionRecording));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		#endregion 

		/// <summary>
		/// Private like most handlers here, with plain EventArgs, so no TK-specific data is read
		/// before queuing.
		/// </summary>
		void AddTKRestartSyncronization(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.TKRestartSyncronization));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Carries TKStatusChangedEventArgs into a TKStatusChanged message; it is always queued,
		/// unlike AddStatusChanged.
		/// </summary>
		void AddTKStatusChanged(object sender, TKStatusChangedEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.TKStatusChanged));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#region Public members

		/// <summary>
		/// The only public method in this part of the class, so other code can queue a FullStop
		/// message by calling it directly.
		/// </summary>
		public void AddFullStop(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.FullStop));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#endregion Public members

		#region Events of HLX messages

		/// <summary>
		/// The HLX handlers each pair their own args type with a matching HLX operation and queue
		/// it with no conditions.
		/// </summary>
		void AddHlxRequest(object sender, HlxRequestEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxRequest));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHlxUpdate(object sender, HlxUpdateEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxUpdate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Search and event-receive both take DeviceIdEventArgs, so the operation is the only
		/// difference between the two messages.
		/// </summary>
		void AddStartSearchHlx(object sender, DeviceIdEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.StartSearchHlx));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddStartReceiveEventsHlx(object sender, DeviceIdEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.StartReceiveEventsHlx));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// HLX firmware upgrades use HlxFirmwareUpgradeEventArgs and StartFirmwareUpgradeHlx,
		/// separate from AddFirmwareUpdate.
		/// </summary>
		void AddStartFirmwareUpgradeHlx(object sender, HlxFirmwareUpgradeEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.StartFirmwareUpgradeHlx));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHlxSystemStatusUpdate(object sender, HlxSystemStatusEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxSystemStatusUpdate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHlxCommand(object sender, HlxCommandEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxCommand));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHlxRemotePCActivation(object sender, HlxRemotePCActivationEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxRemotePCActivation));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		void AddHlxRestoreDefaultSettings(object sender, HlxRestoreDefaultSettingsEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.HlxRestoreDefaultSettings));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		#endregion

		#region Forwarding messages

		/// <summary>
		/// Routes by engine state. While bEngineWorks is true and Engine is set, the change is
		/// queued like the others. Otherwise it is delivered at once through OnStatusChanged,
		/// without going through Push.
		/// </summary>
		void AddStatusChanged(object sender, ServerStatusChangedEventArgs args)
		{
			try
			{
				// Both conditions must hold; with bEngineWorks true but Engine null, the direct
				// branch is taken.
				if (bEngineWorks && Engine != null)
				{
					Push(new BaseClientMessage(sender, args, ServerOperation.StatusChanged));
				}
				else
				{
					// On the direct branch, statuses equal to eServerStatus.Counter are dropped.
					// For example, a Counter status raised while the engine is stopped reaches
					// neither OnStatusChanged nor the queue, while the same status raised while
					// the engine works is queued.
					if (args.ServerStatus != eServerStatus.Counter)
					{ 
						// Called inside the try, so an exception thrown from OnStatusChanged is
						// logged here rather than reaching the caller.
						OnStatusChanged(sender, args);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Same routing as AddStatusChanged but with no filter: each watchdog message goes either
		/// to Push or to OnWatchdogMessage.
		/// </summary>
		void AddWatchdogMessage(object sender, WatchdogMessageEventArgs args)
		{
			try
			{
				if (bEngineWorks && Engine != null)
				{
					Push(new BaseClientMessage(sender, args, ServerOperation.WatchdogMessage));
				}
				else
				{
					// Called on the caller's thread when the engine is not running; any exception
					// is caught by the surrounding handler.
					OnWatchdogMessage(sender, args);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Always queued, with no engine-state check, even though it sits among the forwarding
		/// handlers.
		/// </summary>
		void AddIniSettingsChanged(object sender, EventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.IniSettingsChanged));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// ResetCounter is always queued, even when the engine is down, unlike Counter statuses in
		/// AddStatusChanged.
		/// </summary>
		void AddResetCounter(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.ResetCounter));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		#endregion

		#region Debug operations
		/// <summary>
		/// Debug commands pass through the same Push path and error handling as every other
		/// notification here.
		/// </summary>
		void AddDebugCommand(object sender, DebugCommandEventArgs args)
		{
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.DebugCommand));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#endregion Debug operations
	}
}
