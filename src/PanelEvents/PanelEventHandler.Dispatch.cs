/*
 * Routes each incoming message to one handler method, chosen by the message's runtime type and
 * then by its kind code. DispatchMessage first checks a feature gate. It then tests the message
 * against four message types in a fixed order. Inside the matching branch it reads the kind, marks
 * a meter with it (in three of the four branches), and switches on the kind. The chosen handler
 * receives the message's payload or sender, plus its event args cast to the type that handler
 * takes. Kinds with no case and messages of none of the four types are dropped without error, and
 * any exception inside the gated block is logged and not rethrown.
 */
namespace PanelEvents
{
    sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Its only effects are the meter marks and whatever the chosen handler does. A null
        /// message matches none of the `is` tests below, so it passes the gate and the try block
        /// with no handler called and nothing logged. Handlers are called directly, so
        /// DispatchMessage returns only after the selected handler returns.
        /// </summary>
        private void DispatchMessage(Brarenix.Musketeer.Server.Messages.BaseMessage b)
        {
            // The whole dispatch depends on CryptoHelper.IsEnabled returning true for the argument
            // 868. When it returns false, the message is dropped with no meter mark, no handler
            // call and no log entry. The gate call sits outside the try block, so an exception
            // thrown by IsEnabled itself reaches the caller instead of the error log below.
            if (Resources.CryptoHelper.IsEnabled(868))
            {
                // Everything from the type tests to the handler calls shares one try block. A
                // failure in any step, including a failed cast of the event args, ends the
                // processing of this message only. The next call to DispatchMessage starts fresh,
                // because nothing in this method keeps state between calls.
                try
                {
                    // The four type tests run in order and only the first match is handled. A
                    // message whose runtime type satisfied more than one test would reach only the
                    // earliest branch. Handlers in this first branch receive GetSourcePayload() as
                    // their first argument.
                    if (b is EventNotifications.SourceNotificationMessage)
                    {
                        // The explicit cast cannot fail here, because the preceding `is` test has
                        // already confirmed the runtime type. The same holds for the casts that
                        // open each of the other three branches.
                        EventNotifications.SourceNotificationMessage d = (EventNotifications.SourceNotificationMessage)b;
                        // The meter is marked with the kind's ToString() text before the switch
                        // runs. Every source notification is therefore counted, including kinds
                        // that fall to the default case and messages whose handler later throws.
                        // For an enum kind the text is the member name, so a DoorsUpdate message
                        // is recorded as "DoorsUpdate" before HandleDoorsUpdate is called.
                        GetMeter().Mark(d.GetSourceKind().ToString());
                        // GetSourceKind() is read a second time for the switch, so the counted
                        // kind and the dispatched kind come from two separate calls. Each case
                        // casts GetEventArgs() to the type its handler takes. If the args object
                        // has a different runtime type, the cast throws InvalidCastException, the
                        // catch logs it and no handler runs. The payload getter has already been
                        // called by then, because arguments are evaluated left to right.
                        switch (d.GetSourceKind())
                        {
                            // Many entity-update kinds, starting with this one, share
                            // EntityEventArgs as their argument type, so the same cast repeats
                            // across many cases. A new kind that carries a different args type
                            // needs its own cast in its case.
                            case EventCodes.EventCode.DoorsUpdate:
                                HandleDoorsUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.DownloadMessages:
                                HandleDownloadMessages(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.InputsUpdate:
                                HandleInputsUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.OutputsUpdate:
                                HandleOutputsUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.ZonesUpdate:
                                HandleZonesUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.ManualOperation:
                                HandleManualOperation(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.AccessOperation:
                                HandleAccessOperation(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.ReadersUpdate:
                                HandleReadersUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // NetworkEnabled and NetworkDisabled go to two separate handlers with
                            // the same EntityEventArgs cast. Only the kind code tells them apart.
                            case EventCodes.EventCode.NetworkEnabled:
                                HandleNetworkEnabled(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.SearchExtensionRequest:
                                HandleSearchExtensionRequest(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.NetworkDisabled:
                                HandleNetworkDisabled(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // UpdateTimeDate is one of the cases whose args use a server args type
                            // rather than EntityEventArgs. A message of this kind that carried
                            // EntityEventArgs would fail the cast and be logged instead of
                            // handled.
                            case EventCodes.EventCode.UpdateTimeDate:
                                OnUpdateTimeDate(d.GetSourcePayload(), (Brarenix.Musketeer.Server.UpdateTimeDateEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.PanelReset:
                                HandlePanelReset(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.UsersUpdate:
                                HandleUsersUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.AccessGroupsUpdate:
                                HandleAccessGroupsUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // FirmwareUpdate casts to FirmwareUpdateEventArgs. This kind is
                            // separate from FirmwareUpgradeRequested further down, which casts to
                            // a different args type and calls a different handler.
                            case EventCodes.EventCode.FirmwareUpdate:
                                OnFirmwareUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Server.FirmwareUpdateEventArgs)d.GetEventArgs());
                                break;
                            // Backup, Restore and ScheduledBackup all cast to BackupEventArgs but
                            // go to three different handlers. The kind code alone decides which
                            // operation runs on args of the same shape.
                            case EventCodes.EventCode.Backup:
                                OnBackup(d.GetSourcePayload(), (Brarenix.Musketeer.Server.BackupEventArgs)d.GetEventArgs());
                                break;
                            // LoadDatabaseProgress is the only case in this switch whose args type
                            // is DeviceEventArgs from the Musketeer.Events namespace.
                            case EventCodes.EventCode.LoadDatabaseProgress:
                                OnLoadDatabaseProgress(d.GetSourcePayload(), (Musketeer.Events.DeviceEventArgs)d.GetEventArgs());
                                break;
                            // Import casts to ImportEventArgs, a type that no other case in this
                            // method uses.
                            case EventCodes.EventCode.Import:
                                OnImport(d.GetSourcePayload(), (Brarenix.Musketeer.Server.ImportEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.Restore:
                                OnRestore(d.GetSourcePayload(), (Brarenix.Musketeer.Server.BackupEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.ScheduledBackup:
                                OnScheduledBackup(d.GetSourcePayload(), (Brarenix.Musketeer.Server.BackupEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.TimeZonesUpdate:
                                HandleTimeZonesUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // CompactDatabase and RepairDatabase pass GetEventArgs() without a
                            // cast, so no cast failure can occur for these kinds. Their handlers
                            // receive the args in whatever type GetEventArgs() declares.
                            case EventCodes.EventCode.CompactDatabase:
                                OnCompactDatabase(d.GetSourcePayload(), d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.RepairDatabase:
                                OnRepairDatabase(d.GetSourcePayload(), d.GetEventArgs());
                                break;
                            // CopyDatabase differs from the other two database maintenance kinds
                            // above because it casts its args to CopyDBEventArgs.
                            case EventCodes.EventCode.CopyDatabase:
                                OnCopyDatabase(d.GetSourcePayload(), (Brarenix.Musketeer.Server.CopyDBEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.HolidaysUpdate:
                                HandleHolidaysUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // ClearEvents casts to ClearEventsEventArgs. A mismatched args object
                            // ends dispatch in the catch block before OnClearEvents is reached.
                            case EventCodes.EventCode.ClearEvents:
                                OnClearEvents(d.GetSourcePayload(), (Brarenix.Musketeer.Server.ClearEventsEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.CamerasUpdate:
                                HandleCamerasUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.NetworksUpdate:
                                HandleNetworksUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // NetworkInfoChanged, RefreshRequested and the event-updated kinds
                            // below go to On-prefixed handlers but use the same EntityEventArgs
                            // cast as the Handle-prefixed update cases.
                            case EventCodes.EventCode.NetworkInfoChanged:
                                OnNetworkInfoChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.RefreshRequested:
                                OnRefreshRequested(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.AlarmsEventUpdated:
                                OnAlarmsEventUpdated(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.AntipassEventUpdated:
                                OnAntipassEventUpdated(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // The three server kinds here (updated, removed, added) each have
                            // their own handler and all cast to EntityEventArgs.
                            case EventCodes.EventCode.VitraxServerUpdated:
                                OnVitraxServerUpdated(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.VitraxServerRemoved:
                                OnVitraxServerRemoved(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.VitraxServerAdded:
                                OnVitraxServerAdded(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // EntitiesChanged casts to EntitiesChangedEventArgs, which is a
                            // distinct type from the EntityEventArgs used by most cases. A message
                            // carrying EntityEventArgs under this kind would fail the cast.
                            case EventCodes.EventCode.EntitiesChanged:
                                OnEntitiesChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntitiesChangedEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.EventPanelsChanged:
                                OnEventPanelsChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // ServerStatusChanged casts to ServerStatusChangedEventArgs. This
                            // route is separate from the ServerStatus kind in the
                            // DatabaseEventMessage branch below, which passes its args uncast to
                            // OnServerStatusEvent.
                            case EventCodes.EventCode.ServerStatusChanged:
                                OnServerStatusChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.ServerStatusChangedEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.LanguageChanged:
                                OnLanguageChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.LanguageChangedEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.SystemEvent:
                                OnSystemEvent(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.SystemEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.LinkChanged:
                                OnLinkChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Server.LinkChangedEventArgs)d.GetEventArgs());
                                break;
                            // FullUploadRequested casts to FullUploadEventArgs. That is the same
                            // args type used by the FullUpload kind in the database event branch,
                            // which goes to HandleFullUpload instead.
                            case EventCodes.EventCode.FullUploadRequested:
                                OnFullUploadRequested(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.FullUploadEventArgs)d.GetEventArgs());
                                break;
                            // HlxRequest and HlxUpdate each cast to their own args type, so the
                            // two kinds are not interchangeable even though their names pair up.
                            case EventCodes.EventCode.HlxRequest:
                                OnHlxRequest(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxRequestEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.HlxUpdate:
                                OnHlxUpdate(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxUpdateEventArgs)d.GetEventArgs());
                                break;
                            // BaudrateSearchRequested and EventsLogIndexRequested both carry
                            // DeviceIdEventArgs and go to separate handlers.
                            case EventCodes.EventCode.BaudrateSearchRequested:
                                OnBaudrateSearchRequested(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceIdEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.EventsLogIndexRequested:
                                OnEventsLogIndexRequested(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceIdEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.FirmwareUpgradeRequested:
                                OnFirmwareUpgradeRequested(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxFirmwareUpgradeEventArgs)d.GetEventArgs());
                                break;
                            // HlxSystemStatus, HlxCommand and RemotePcActivation each cast to a
                            // server args type of their own.
                            case EventCodes.EventCode.HlxSystemStatus:
                                OnHlxSystemStatus(d.GetSourcePayload(), (Brarenix.Musketeer.Server.HlxSystemStatusEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.HlxCommand:
                                OnHlxCommand(d.GetSourcePayload(), (Brarenix.Musketeer.Server.HlxCommandEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.RemotePcActivation:
                                OnRemotePcActivation(d.GetSourcePayload(), (Brarenix.Musketeer.Server.HlxRemotePCActivationEventArgs)d.GetEventArgs());
                                break;
                            // WatchdogMessage casts to WatchdogMessageEventArgs before
                            // OnWatchdogMessage is called.
                            case EventCodes.EventCode.WatchdogMessage:
                                OnWatchdogMessage(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.WatchdogMessageEventArgs)d.GetEventArgs());
                                break;
                            // SettingsReloadRequested passes GetEventArgs() uncast, so this case
                            // cannot fail on a cast.
                            case EventCodes.EventCode.SettingsReloadRequested:
                                OnSettingsReloadRequested(d.GetSourcePayload(), d.GetEventArgs());
                                break;
                            // CarParkingReset and SnapshotReceived use the Handle-prefixed
                            // handlers with the common EntityEventArgs cast.
                            case EventCodes.EventCode.CarParkingReset:
                                HandleCarParkingReset(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.SnapshotReceived:
                                HandleSnapshotReceived(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.RestoreDefaultSettings:
                                OnRestoreDefaultSettings(d.GetSourcePayload(), (Brarenix.Musketeer.Server.HlxRestoreDefaultSettingsEventArgs)d.GetEventArgs());
                                break;
                            // PoolingEvent goes to OnPoolingEvent, while the separate
                            // PoolingRequest kind further down goes to HandlePoolingEvent. Both
                            // cast to EntityEventArgs, so the two kinds reach different methods
                            // with the same argument type.
                            case EventCodes.EventCode.PoolingEvent:
                                OnPoolingEvent(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            // TimeKeeperStatusChanged casts to TKStatusChangedEventArgs. The
                            // TimeKeeperStartRequested case that follows passes its args uncast.
                            case EventCodes.EventCode.TimeKeeperStatusChanged:
                                OnTimeKeeperStatusChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.TKStatusChangedEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.TimeKeeperStartRequested:
                                OnTimeKeeperStartRequested(d.GetSourcePayload(), d.GetEventArgs());
                                break;
                            // This command case, the later device command case and DebugCommand
                            // each cast to their own command args type before the handler is
                            // called.
                            case EventCodes.EventCode.HikVisionCommand:
                                HandleHikVisionCommand(d.GetSourcePayload(), (Brarenix.Musketeer.Server.HikVisionCommandEventArgs)d.GetEventArgs());
                                break;
                            // The kind here is PoolingRequest, but the method called is
                            // HandlePoolingEvent, not the OnPoolingEvent used for the PoolingEvent
                            // kind above.
                            case EventCodes.EventCode.PoolingRequest:
                                HandlePoolingEvent(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.DahuaCommand:
                                HandleDahuaCommand(d.GetSourcePayload(), (Brarenix.Musketeer.Server.ACDAL.DahuaCommandEventArgs)d.GetEventArgs());
                                break;
                            // HaspStatusChanged casts to HaspStatusEventArgs for
                            // HandleHaspStatusChanged.
                            case EventCodes.EventCode.HaspStatusChanged:
                                HandleHaspStatusChanged(d.GetSourcePayload(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HaspStatusEventArgs)d.GetEventArgs());
                                break;
                            case EventCodes.EventCode.DebugCommand:
                                HandleDebugCommand(d.GetSourcePayload(), (Brarenix.Musketeer.Server.DebugCommandEventArgs)d.GetEventArgs());
                                break;
                            // This DatabaseEvent kind is only reached when the message arrives as
                            // a SourceNotificationMessage. It is separate from the
                            // DatabaseEventMessage branch below, and its args are passed uncast.
                            case EventCodes.EventCode.DatabaseEvent:
                                OnDatabaseEvent(d.GetSourcePayload(), d.GetEventArgs());
                                break;
                            // Kinds with no case are ignored silently. They were still counted by
                            // the meter mark above, so a meter count with no matching handler
                            // activity points to a kind that has no case here.
                            default:
                                break;
                        }
                    }
                    else if (b is DatabaseEventMessages.DatabaseEventMessage)
                    {
                        // Database event messages supply GetSender() rather than a payload. That
                        // sender is the first argument to every handler in this branch.
                        DatabaseEventMessages.DatabaseEventMessage h = (DatabaseEventMessages.DatabaseEventMessage)b;
                        // The meter is marked before the switch, so Reserved and kinds without a
                        // case are counted here as well.
                        GetMeter().Mark(h.GetEventKind().ToString());
                        switch (h.GetEventKind())
                        {
                            // PanelFailed casts to PanelFailedEventArgs. Most cases in this branch
                            // cast to a server args type specific to their kind, not to a shared
                            // entity type.
                            case PanelEventCodes.DatabaseEventKind.PanelFailed:
                                OnPanelFailed(h.GetSender(), (Brarenix.Musketeer.Server.PanelFailedEventArgs)h.GetEventArgs());
                                break;
                            // PanelEntityChanged is the only case in this branch that casts to
                            // EntityEventArgs.
                            case PanelEventCodes.DatabaseEventKind.PanelEntityChanged:
                                OnPanelEntityChanged(h.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs)h.GetEventArgs());
                                break;
                            // ServerStatus passes its args uncast to OnServerStatusEvent, so this
                            // case cannot fail on a cast.
                            case PanelEventCodes.DatabaseEventKind.ServerStatus:
                                OnServerStatusEvent(h.GetSender(), h.GetEventArgs());
                                break;
                            // ManualOperationState and ManualOperationState2 both cast to
                            // ManualOperationStateEventArgs but go to two separate handlers.
                            case PanelEventCodes.DatabaseEventKind.ManualOperationState:
                                OnManualOperationState(h.GetSender(), (Brarenix.Musketeer.Server.ManualOperationStateEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.EventNumChanged:
                                OnEventNumChanged(h.GetSender(), (Brarenix.Musketeer.Server.EventNumChangedEventArgs)h.GetEventArgs());
                                break;
                            // PanelStatusChanged and NetworkStatusChanged share
                            // StatusChangedEventArgs. The HlxStatusChanged action kind further
                            // down uses the same type.
                            case PanelEventCodes.DatabaseEventKind.PanelStatusChanged:
                                OnPanelStatusChanged(h.GetSender(), (Brarenix.Musketeer.Server.StatusChangedEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.NetworkStatusChanged:
                                OnNetworkStatusChanged(h.GetSender(), (Brarenix.Musketeer.Server.StatusChangedEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.TransportState:
                                OnTransportState(h.GetSender(), (Brarenix.Musketeer.Server.TransportStateEventArgs)h.GetEventArgs());
                                break;
                            // TimeOutNow shares TimeOutNowEventArgs with the HlxTimeOutNow action
                            // kind in the last branch, but each kind has its own handler.
                            case PanelEventCodes.DatabaseEventKind.TimeOutNow:
                                OnTimeOutNow(h.GetSender(), (Brarenix.Musketeer.Server.TimeOutNowEventArgs)h.GetEventArgs());
                                break;
                            // The Answer kinds that follow each cast to a matching Answer args
                            // type and go to the handler with the corresponding name.
                            case PanelEventCodes.DatabaseEventKind.AnswerFirmwareVersion:
                                OnAnswerFirmwareVersion(h.GetSender(), (Brarenix.Musketeer.Server.AnswerFirmVerEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.AnswerUsersStatus:
                                OnAnswerUsersStatus(h.GetSender(), (Brarenix.Musketeer.Server.AnswerUsersStatusEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.AnswerTime:
                                OnAnswerTime(h.GetSender(), (Brarenix.Musketeer.Server.AnswerTimeEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.AnswerFirmware:
                                OnAnswerFirmware(h.GetSender(), (Brarenix.Musketeer.Server.AnswerFirmwareEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.AnswerEvents:
                                OnAnswerEvents(h.GetSender(), (Brarenix.Musketeer.Server.AnswerEventsEventArgs)h.GetEventArgs());
                                break;
                            // PanelPassword is routed to OnAnswerAck80 with
                            // PanelPasswordEventArgs. The AnswerAck80 kind below goes to the
                            // differently named OnAck80Answer with AnswerAck80EventArgs. The two
                            // handler names are easy to confuse, so check both routes before
                            // changing either one.
                            case PanelEventCodes.DatabaseEventKind.PanelPassword:
                                OnAnswerAck80(h.GetSender(), (Brarenix.Musketeer.Server.PanelPasswordEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.AnswerAck80:
                                OnAck80Answer(h.GetSender(), (Brarenix.Musketeer.Server.AnswerAck80EventArgs)h.GetEventArgs());
                                break;
                            // PanelDetected casts to PanelDetectedEventArgs for OnPanelDetected.
                            case PanelEventCodes.DatabaseEventKind.PanelDetected:
                                OnPanelDetected(h.GetSender(), (Brarenix.Musketeer.Server.PanelDetectedEventArgs)h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.LinkedMessageFinished:
                                OnLinkedMessageFinished(h.GetSender(), (Brarenix.Musketeer.Server.LinkedMessageFinishedEventArgs)h.GetEventArgs());
                                break;
                            // ModemCommand casts to ModemCommandEventArgs for OnModemCommand.
                            case PanelEventCodes.DatabaseEventKind.ModemCommand:
                                OnModemCommand(h.GetSender(), (Brarenix.Musketeer.Server.ModemCommandEventArgs)h.GetEventArgs());
                                break;
                            // Reserved is matched explicitly and does nothing, which behaves the
                            // same as the default case. It has still been counted by the meter
                            // mark above.
                            case PanelEventCodes.DatabaseEventKind.Reserved:
                                break;
                            case PanelEventCodes.DatabaseEventKind.FirmwareProgramming:
                                OnFirmwareProgramming(h.GetSender(), (Brarenix.Musketeer.Server.FirmwareProgrammingEventArgs)h.GetEventArgs());
                                break;
                            // FullUpload goes to HandleFullUpload with FullUploadEventArgs. The
                            // FullUploadRequested source kind uses the same args type but calls
                            // OnFullUploadRequested.
                            case PanelEventCodes.DatabaseEventKind.FullUpload:
                                HandleFullUpload(h.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.FullUploadEventArgs)h.GetEventArgs());
                                break;
                            // PanelNotification passes its args uncast.
                            case PanelEventCodes.DatabaseEventKind.PanelNotification:
                                OnPanelNotification(h.GetSender(), h.GetEventArgs());
                                break;
                            case PanelEventCodes.DatabaseEventKind.ManualOperationState2:
                                OnManualOperationState2(h.GetSender(), (Brarenix.Musketeer.Server.ManualOperationStateEventArgs)h.GetEventArgs());
                                break;
                            // Database event kinds with no case fall through here and are ignored
                            // after being counted.
                            default:
                                break;
                        }
                    }
                    else if (b is Notifications.NotificationMessage)
                    {
                        // Notification messages supply GetPayload() as the first handler argument,
                        // a different getter from the other three branches.
                        Notifications.NotificationMessage m = (Notifications.NotificationMessage)b;
                        // The meter is marked before the switch, as in the first two branches, so
                        // notification kinds without a case are still counted.
                        GetMeter().Mark(m.GetKind().ToString());
                        switch (m.GetKind())
                        {
                            // The server event, status and update kinds go to Log-prefixed methods
                            // with uncast args. The motion and record status kinds between them
                            // cast to library args types.
                            case StatusCodes.GenericEventKind.VitraxServerEvent:
                                LogVitraxServerEvent(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.VitraxServerStatus:
                                LogVitraxServerStatus(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.VitraxMotionStatus:
                                HandleVitraxMotionStatus(m.GetPayload(), (Brarenix.Musketeer.Shared.VitraxLib.MotionStatusEventArgs)m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.VitraxServerUpdate:
                                LogVitraxServerUpdate(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.VitraxRecordStatus:
                                HandleVitraxRecordStatus(m.GetPayload(), (Brarenix.Musketeer.Shared.VitraxLib.RecordStatusEventArgs)m.GetEventArgs());
                                break;
                            // SimpleEvent, CameraEvent, PassiveEvent and TraceEvent all pass their
                            // args uncast to their logging handlers.
                            case StatusCodes.GenericEventKind.SimpleEvent:
                                OnSimpleEventLogged(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.CameraEvent:
                                OnCameraEventLogged(m.GetPayload(), m.GetEventArgs());
                                break;
                            // Both recording started/stopped pairs in this switch pass uncast
                            // args. Only their record status kinds cast, each to its own library's
                            // record status args type.
                            case StatusCodes.GenericEventKind.HikVisionRecordingStarted:
                                OnHikVisionRecordingStarted(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.HikVisionRecordingStopped:
                                OnHikVisionRecordingStopped(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.HikVisionRecordStatus:
                                OnHikVisionRecordStatusChanged(m.GetPayload(), (Brarenix.Musketeer.Shared.HikVisionLib.HikVisionRecordStatusEventArgs)m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.PassiveEvent:
                                OnPassiveEventLogged(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.TraceEvent:
                                OnTraceEventLogged(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.DahuaRecordingStarted:
                                OnDahuaCameraRecordingStarted(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.DahuaRecordingStopped:
                                OnDahuaCameraRecordingStopped(m.GetPayload(), m.GetEventArgs());
                                break;
                            case StatusCodes.GenericEventKind.DahuaRecordStatus:
                                OnDahuaRecordStatusChanged(m.GetPayload(), (Brarenix.Musketeer.Shared.DahuaCamera.DhuaRecordStatusEventArgs)m.GetEventArgs());
                                break;
                            // LprEvent is the only case that calls a method on another object
                            // instead of on this class. It passes payload and args to the
                            // lprManager field together with GetEventHub(), which is read at
                            // dispatch time. A null lprManager would raise NullReferenceException,
                            // which the catch below logs.
                            case StatusCodes.GenericEventKind.LprEvent:
                                lprManager.HandleEvent(m.GetPayload(), m.GetEventArgs(), GetEventHub());
                                break;
                            // Notification kinds with no case are ignored after being counted.
                            default:
                                break;
                        }
                    }
                    else if (b is DatabaseActionMessages.DatabaseActionMessage)
                    {
                        // This branch has no meter mark before its switch, so action kinds are not
                        // counted by this method.
                        DatabaseActionMessages.DatabaseActionMessage s = (DatabaseActionMessages.DatabaseActionMessage)b;
                        // Handlers in this branch also receive GetSender() as their first
                        // argument. A cast failure in any case is logged by the catch, like in the
                        // other branches.
                        switch (s.GetActionKind())
                        {
                            // HlxCommandAcknowledged casts to HlxCommandResponseEventArgs, unlike
                            // the configuration and information kinds that follow.
                            case DeviceCodes.DatabaseActionKind.HlxCommandAcknowledged:
                                OnHlxCommandAcknowledged(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxCommandResponseEventArgs)s.GetEventArgs());
                                break;
                            // The configuration and information kinds from here down to
                            // HlxCommunicationNumbersAndCodes share HLXDeviceEventArgs, and each
                            // goes to its own Received handler. HlxWrongBlock is the exception.
                            case DeviceCodes.DatabaseActionKind.HlxAutomationConfiguration:
                                OnHlxAutomationConfigurationReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxAutomationKeyOption:
                                OnHlxAutomationKeyOptionReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxEnrolling:
                                OnHlxEnrollingReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxEraseEnded:
                                OnHlxEraseEndedReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxGlobalCommunicationSettings:
                                OnHlxGlobalCommunicationSettingsReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxGprsSettings:
                                OnHlxGprsSettingsReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxInstallerCode:
                                OnHlxInstallerCodeReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxMessagesConfiguration:
                                OnHlxMessagesConfigurationReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxPanelInformation:
                                OnHlxPanelInformationReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxRssi:
                                OnHlxRssiReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxDeviceReport:
                                OnHlxDeviceReportReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            // HlxWrongBlock casts to HlxWrongNumberEventArgs, while HlxWrongDate
                            // on the next case uses HLXDeviceEventArgs. Swapping the two arg types
                            // would make both casts fail.
                            case DeviceCodes.DatabaseActionKind.HlxWrongBlock:
                                OnHlxWrongBlockReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxWrongNumberEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxWrongDate:
                                OnHlxWrongDateReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxZoneInformation:
                                OnHlxZoneInformationReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxSecurityConfiguration:
                                OnHlxSecurityConfigurationReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxCommunicationNumbersAndCodes:
                                OnHlxCommunicationNumbersAndCodesReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            // HlxSearchStatus casts to HlxSearchStatusEventArgs for
                            // OnHlxSearchStatusChanged.
                            case DeviceCodes.DatabaseActionKind.HlxSearchStatus:
                                OnHlxSearchStatusChanged(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxSearchStatusEventArgs)s.GetEventArgs());
                                break;
                            // HlxStatusChanged uses the server StatusChangedEventArgs, the same
                            // type as the panel and network status kinds in the database event
                            // branch.
                            case DeviceCodes.DatabaseActionKind.HlxStatusChanged:
                                OnHlxStatusChanged(s.GetSender(), (Brarenix.Musketeer.Server.StatusChangedEventArgs)s.GetEventArgs());
                                break;
                            // HlxTimeOutNow shares TimeOutNowEventArgs with the TimeOutNow
                            // database event kind but calls a separate handler.
                            case DeviceCodes.DatabaseActionKind.HlxTimeOutNow:
                                OnHlxTimeOutNow(s.GetSender(), (Brarenix.Musketeer.Server.TimeOutNowEventArgs)s.GetEventArgs());
                                break;
                            // HlxLinkedMessageFinished casts to its own args type, which differs
                            // from the LinkedMessageFinishedEventArgs used by
                            // LinkedMessageFinished in the database event branch.
                            case DeviceCodes.DatabaseActionKind.HlxLinkedMessageFinished:
                                OnHlxLinkedMessageFinished(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxLinkedMessageFinishedEventArgs)s.GetEventArgs());
                                break;
                            // HlxEventsReceived casts to HlxEventsReceivedEventArgs for
                            // OnHlxEventsReceived.
                            case DeviceCodes.DatabaseActionKind.HlxEventsReceived:
                                OnHlxEventsReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxEventsReceivedEventArgs)s.GetEventArgs());
                                break;
                            // HlxReserved is matched and does nothing. Because this branch has no
                            // meter mark, such messages leave no trace here.
                            case DeviceCodes.DatabaseActionKind.HlxReserved:
                                break;
                            // HlxWrongType casts to HLXDeviceEventArgs for OnHlxWrongTypeDetected.
                            case DeviceCodes.DatabaseActionKind.HlxWrongType:
                                OnHlxWrongTypeDetected(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs)s.GetEventArgs());
                                break;
                            // The keep-alive and bypass status kinds each cast to a dedicated
                            // Received args type.
                            case DeviceCodes.DatabaseActionKind.HlxKeepAliveStatus:
                                OnHlxKeepAliveStatusReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxKeepAliveStatusReceivedEventArgs)s.GetEventArgs());
                                break;
                            case DeviceCodes.DatabaseActionKind.HlxSystemBypassStatus:
                                OnHlxSystemBypassStatusReceived(s.GetSender(), (Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxSystemBypassStatusReceivedEventArgs)s.GetEventArgs());
                                break;
                            // Action kinds with no case are dropped without a count or a log
                            // entry.
                            default:
                                break;
                        }
                    }
                }
                catch (System.Exception u)
                {
                    // The exception is passed to the shared error logger with a true flag, two
                    // strings fetched through LookupString and the constant 1591. The exception is
                    // not rethrown, so the caller cannot tell a logged failure from a handled
                    // message. An exception thrown by LookupString or ErrorLog here is outside any
                    // try block and would propagate to the caller.
                    Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(u, true, Resources.CryptoHelper.LookupString(81734), Resources.CryptoHelper.LookupString(79452), 1591);
                }
            }
        }
    }
}
