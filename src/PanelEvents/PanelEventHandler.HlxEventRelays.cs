/*
 * Relays incoming events into this handler's posted-message path by wrapping the sender b and the
 * args c, unchanged, in a message object tagged with a kind code and passing it to PostMessage.
 * There are three message families. SourceNotificationMessage carries an EventCodes.EventCode,
 * NotificationMessage carries a StatusCodes.GenericEventKind, and DatabaseActionMessage carries a
 * DeviceCodes.DatabaseActionKind. Every handler catches and logs its own exceptions, so a failure
 * never reaches the code that raised the event. Only the database-status and watchdog handlers
 * read shared state: when the forwardingEnabled field is off or GetWorkerThread returns null, they
 * skip posting and call their processing method directly on the calling thread.
 */
namespace PanelEvents {
    internal sealed partial class PanelEventHandler {
        /// <summary>
        /// The args are not read here, and the handler has no branch. Whatever b and c hold goes
        /// into a SourceNotificationMessage under HlxUpdateEvent, and nothing else happens.
        /// </summary>
        private void OnHlxUpdateReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxUpdateEventArgs c) {
            // The try covers building the message as well as posting it, so a constructor that
            // rejects its arguments is logged in the same way as a failed PostMessage.
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.HlxUpdateEvent));
            }
            catch (System.Exception ex)	{
                // The second lookup key is the same in every handler in this file. The first key
                // and the trailing number differ from handler to handler.
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72470), Resources.CryptoHelper.LookupString(70620), 606);
            }
        }
        
        /// <summary>
        /// This takes the same DeviceIdEventArgs type as OnDeviceIdAcknowledged below, but tags the
        /// message with RestartingHlxDeviceEvent instead of DeviceUpdatedEvent. The code is the
        /// only field that tells the two posted messages apart.
        /// </summary>
        private void OnDeviceIdReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceIdEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.RestartingHlxDeviceEvent));
            } catch (System.Exception ex) {
                // A logging failure inside this catch is not caught again. It would propagate to
                // the event raiser, and the same holds for every handler here.
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72498), Resources.CryptoHelper.LookupString(70620), 618);
            }
        }
        
        /// <summary>
        /// This is the counterpart of OnDeviceIdReceived with the same args type, posted under
        /// DeviceUpdatedEvent. Swapping either code would swap how these two events are seen once
        /// posted.
        /// </summary>
        private void OnDeviceIdAcknowledged(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceIdEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.DeviceUpdatedEvent));
            } catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72536), Resources.CryptoHelper.LookupString(70620), 630);
            }
        }
        
        /// <summary>
        /// The upgrade report is posted under HlxFirmwareUpgradeEvent without reading any of its
        /// fields here.
        /// </summary>
        private void OnFirmwareUpgradeReported(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxFirmwareUpgradeEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.HlxFirmwareUpgradeEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72588), Resources.CryptoHelper.LookupString(70620), 642);
            }
        }
        
        /// <summary>
        /// This takes server-side HlxSystemStatusEventArgs and posts under
        /// RefreshStatusEventArgsEvent. It differs from OnSystemStatusReceived further down, which
        /// takes HLXDeviceEventArgs and posts a DatabaseActionMessage with PortChangedEvent.
        /// </summary>
        private void OnSystemStatusReported(object b, global::Brarenix.Musketeer.Server.HlxSystemStatusEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.RefreshStatusEventArgsEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72644), Resources.CryptoHelper.LookupString(70620), 654);
            }
        }
        
        /// <summary>
        /// Incoming commands become a SourceNotificationMessage under HlxCommandEvent. Command
        /// responses take the other route: OnCommandResponseReceived builds a DatabaseActionMessage
        /// instead.
        /// </summary>
        private void OnCommandReceived(object b, global::Brarenix.Musketeer.Server.HlxCommandEventArgs c)
        {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.HlxCommandEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72696), Resources.CryptoHelper.LookupString(70620), 666);
            }
        }

        /// <summary>
        /// The activation request is only posted under ActivateRemotePcActivationEvent. No
        /// activation work happens in this method.
        /// </summary>
        private void OnRemotePcActivationRequested(object b, global::Brarenix.Musketeer.Server.HlxRemotePCActivationEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.ActivateRemotePcActivationEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72726), Resources.CryptoHelper.LookupString(70620), 678);
            }
        }

        /// <summary>
        /// Only the notification is posted, under RestoreDefaultSettingsEvent. This method does not
        /// restore any settings.
        /// </summary>
        private void OnDefaultSettingsRestored(object b, global::Brarenix.Musketeer.Server.HlxRestoreDefaultSettingsEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.RestoreDefaultSettingsEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72778), Resources.CryptoHelper.LookupString(70620), 690);
            }
        }
        
        /// <summary>
        /// Unlike the plain relays, this handler may process the change on the calling thread. It
        /// posts only when forwardingEnabled is set and a worker thread exists. Otherwise it calls
        /// OnServerStatusChanged directly, and only for a status other than Stopped. With
        /// forwarding off and status Stopped, nothing happens. With forwarding off and any other
        /// status, OnServerStatusChanged runs synchronously with the same b and c.
        /// </summary>
        private void OnDbStatusChanged(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.ServerStatusChangedEventArgs c) {
            // This check sits outside the try. When IsEnabled returns true, the handler exits
            // without posting or logging. An exception thrown by IsEnabled itself is not caught
            // here and reaches the event raiser.
            if (Resources.CryptoHelper.IsEnabled(668)) {
                return;
            }
            try {
                // Both conditions must hold. A set flag with no worker thread still falls through
                // to the direct call, so a change seen while GetWorkerThread returns null is
                // handled in place unless it is Stopped.
                if (this.forwardingEnabled && (this.GetWorkerThread() != null)) {
                    this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.ServerStatusChangeEvent));
                }
                else if (c.ServerStatus != global::Brarenix.Server.States.eServerStatus.Stopped) {
                    // The call runs on whatever thread raised the event. Any exception from
                    // OnServerStatusChanged is caught and logged by this method's catch.
                    this.OnServerStatusChanged(b, c);
                }
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72838), Resources.CryptoHelper.LookupString(70620), 709);
            }
        }
        
        /// <summary>
        /// This uses the same forward-or-process choice as OnDbStatusChanged, but with no early
        /// IsEnabled check and no status filter. Whenever forwarding is off or no worker thread
        /// exists, OnWatchdogMessage runs on the calling thread for every message.
        /// </summary>
        private void OnWatchdogMessageReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.WatchdogMessageEventArgs c) {
            try {
                if (this.forwardingEnabled && (this.GetWorkerThread() != null)) {
                    this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.WatchdogMessageEvent));
                }
                else {
                    // Exceptions from OnWatchdogMessage land in the catch below, just as a failed
                    // post does.
                    this.OnWatchdogMessage(b, c);
                }
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72874), Resources.CryptoHelper.LookupString(70620), 728);
            }
        }
        
        /// <summary>
        /// This accepts plain System.EventArgs, so any handler with the standard event signature
        /// can be wired to it. The posted kind is TakeOutMadeEvent.
        /// </summary>
        private void RelayIniSettingsChanged(object b, System.EventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.TakeOutMadeEvent));
            }
            catch (System.Exception ex)	{
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72914), Resources.CryptoHelper.LookupString(70620), 740);
            }
        }
        
        /// <summary>
        /// This is one of three handlers taking EntityEventArgs. RelayResetCounter posts
        /// EntityChangedEvent, RelaySnapshotAdded posts EntityUpdatedEvent, and RelayDahuaRecording
        /// posts EntityRemovedEvent. The code is their only difference.
        /// </summary>
        private void RelayResetCounter(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.EntityChangedEvent));
            }
            catch (System.Exception ex)	{
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72960), Resources.CryptoHelper.LookupString(70620), 752);
            }
        }
        
        /// <summary>
        /// The debug command args are posted under DebugCommandEvent without being inspected or
        /// executed here.
        /// </summary>
        private void OnDebugCommandReceived(object b, global::Brarenix.Musketeer.Server.DebugCommandEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.DebugCommandEvent));
            }
            catch (System.Exception ex)	{
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(72994), Resources.CryptoHelper.LookupString(70620), 764);
            }
        }
        
        /// <summary>
        /// This posts EntityUpdatedEvent for the same args type that RelayResetCounter sends as
        /// EntityChangedEvent.
        /// </summary>
        private void RelaySnapshotAdded(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.EntityUpdatedEvent));
            }
            catch (System.Exception ex)	{
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73028), Resources.CryptoHelper.LookupString(70620), 776);
            }
        }
        
        /// <summary>
        /// This takes plain System.EventArgs and posts under CursorStateChanged. No event-specific
        /// data can reach the message beyond what the runtime type of c carries.
        /// </summary>
        private void RelayHikVisionCommand(object b, System.EventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.CursorStateChanged));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73064), Resources.CryptoHelper.LookupString(70620), 788);
            }
        }
        
        /// <summary>
        /// This posts EntityRemovedEvent, the third kind used for EntityEventArgs in this file.
        /// </summary>
        private void RelayDahuaRecording(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs c) {
            try {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.EntityRemovedEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73106), Resources.CryptoHelper.LookupString(70620), 802);
            }
        }

        /// <summary>
        /// This takes plain System.EventArgs and posts under OpenDrawerCompletedEvent.
        /// </summary>
        private void RelayDahuaCommand(object b, System.EventArgs c)
        {
            try
            {
                this.PostMessage(new EventNotifications.SourceNotificationMessage(b, c, EventCodes.EventCode.OpenDrawerCompletedEvent));
            }
            catch (System.Exception ex) 
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73144), Resources.CryptoHelper.LookupString(70620), 814);
            }
        }
        
        /// <summary>
        /// From here the handlers switch to Notifications.NotificationMessage, keyed by
        /// StatusCodes.GenericEventKind rather than an EventCode. This one posts
        /// CloseDrawerStartedEvent.
        /// </summary>
        private void OnVitraxServerConnected(object b, System.EventArgs c){
            try {
                this.PostMessage(new Notifications.NotificationMessage(b, c, StatusCodes.GenericEventKind.CloseDrawerStartedEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73178), Resources.CryptoHelper.LookupString(70620), 828);
            }
        }
        
        /// <summary>
        /// This pairs with OnVitraxServerConnected and posts CloseDrawerCompletedEvent for the same
        /// plain EventArgs signature.
        /// </summary>
        private void OnVitraxServerDisconnected(object b, System.EventArgs c) {
            try {
                this.PostMessage(new Notifications.NotificationMessage(b, c, StatusCodes.GenericEventKind.CloseDrawerCompletedEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73218), Resources.CryptoHelper.LookupString(70620), 840);
            }
        }
        
        /// <summary>
        /// The motion status args go into the message unread, under MotionStatusEvent.
        /// </summary>
        private void OnMotionStatusChanged(object b, Brarenix.Musketeer.Shared.VitraxLib.MotionStatusEventArgs c) {
            try {
                this.PostMessage(new Notifications.NotificationMessage(b, c, StatusCodes.GenericEventKind.MotionStatusEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73264), Resources.CryptoHelper.LookupString(70620), 853);
            }
        }
        
        /// <summary>
        /// This posts DVRDisconnectedEvent. A failed connection and a disconnect, handled by
        /// OnVitraxServerDisconnected above, therefore produce different kinds.
        /// </summary>
        private void OnVitraxConnectionFailed(object b, System.EventArgs c)
        {
            try
            {
                this.PostMessage(new Notifications.NotificationMessage(b, c, StatusCodes.GenericEventKind.DVRDisconnectedEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73298), Resources.CryptoHelper.LookupString(70620), 866);
            }
        }
        
        /// <summary>
        /// This is the last NotificationMessage handler and posts RecordStatusEvent with the typed
        /// record status args.
        /// </summary>
        private void OnRecordStatusChanged(object b, Brarenix.Musketeer.Shared.VitraxLib.RecordStatusEventArgs c) {
            try {
                this.PostMessage(new Notifications.NotificationMessage(b, c, StatusCodes.GenericEventKind.RecordStatusEvent));
            }
            catch (System.Exception ex) {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73340), Resources.CryptoHelper.LookupString(70620), 879);
            }
        }

        /// <summary>
        /// This starts the DatabaseActionMessage family and posts DeviceAddEvent. Most handlers
        /// below take HLXDeviceEventArgs, so the DatabaseActionKind is the only thing that
        /// distinguishes their messages.
        /// </summary>
        private void OnPanelInformationReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceAddEvent));
            }
            catch (System.Exception ex) 
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73374), Resources.CryptoHelper.LookupString(70620), 895);
            }
        }

        /// <summary>
        /// Command responses are posted under CommandResponseEvent with their own
        /// HlxCommandResponseEventArgs type.
        /// </summary>
        private void OnCommandResponseReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxCommandResponseEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.CommandResponseEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73432), Resources.CryptoHelper.LookupString(70620), 907);
            }
        }

        /// <summary>
        /// This is one of the few handlers in this family with its own args type,
        /// HlxWrongNumberEventArgs, posted under WrongNumberEvent.
        /// </summary>
        private void OnWrongNumberDetected(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxWrongNumberEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.WrongNumberEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73480), Resources.CryptoHelper.LookupString(70620), 919);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceRemoveEvent.
        /// </summary>
        private void OnAutomationConfigurationReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceRemoveEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73526), Resources.CryptoHelper.LookupString(70620), 931);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceUpgradeFirmwareEvent.
        /// </summary>
        private void OnAutomationKeyOptionReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceUpgradeFirmwareEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73598), Resources.CryptoHelper.LookupString(70620), 943);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceActivateEvent.
        /// </summary>
        private void OnEnrollingReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceActivateEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73662), Resources.CryptoHelper.LookupString(70620), 955);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceEditEvent.
        /// </summary>
        private void OnGlobalCommunicationSettingsReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceEditEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73706), Resources.CryptoHelper.LookupString(70620), 967);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts PortCommunicationEvent.
        /// </summary>
        private void OnGprsSettingsReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.PortCommunicationEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73786), Resources.CryptoHelper.LookupString(70620), 979);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts PortAddEvent.
        /// </summary>
        private void OnInstallerCodeReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.PortAddEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73836), Resources.CryptoHelper.LookupString(70620), 991);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts PortRemoveEvent.
        /// </summary>
        private void OnMessagesConfigurationReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.PortRemoveEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73888), Resources.CryptoHelper.LookupString(70620), 1003);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts CamAddEvent.
        /// </summary>
        private void OnZoneInformationReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.CamAddEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(73956), Resources.CryptoHelper.LookupString(70620), 1015);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts CamRemoveEvent, the counterpart kind to the
        /// previous handler.
        /// </summary>
        private void OnSecurityConfigurationReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.CamRemoveEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74012), Resources.CryptoHelper.LookupString(70620), 1027);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceChangedEvent.
        /// </summary>
        private void OnCommunicationNumbersAndCodesReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceChangedEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74080), Resources.CryptoHelper.LookupString(70620), 1039);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts PortChangedEvent.
        /// </summary>
        private void OnSystemStatusReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.PortChangedEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74162), Resources.CryptoHelper.LookupString(70620), 1051);
            }
        }

        /// <summary>
        /// This is the only handler here whose kind is not a named enum member at the call site.
        /// DefaultEventCode is cast to DatabaseActionKind, and a C# enum cast does not check the
        /// value. If the value matches no member, the message still carries that raw number.
        /// </summary>
        private void OnRssiReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, (DeviceCodes.DatabaseActionKind)DefaultEventCode));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74212), Resources.CryptoHelper.LookupString(70620), 1075);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts PortFirmwareDevelopmentEvent.
        /// </summary>
        private void OnWrongDateReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.PortFirmwareDevelopmentEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74246), Resources.CryptoHelper.LookupString(70620), 1087);
            }
        }

        /// <summary>
        /// This takes HLXDeviceEventArgs and posts DeviceErrorEvent.
        /// </summary>
        private void OnEraseEndedReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HLXDeviceEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.DeviceErrorEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74290), Resources.CryptoHelper.LookupString(70620), 1099);
            }
        }

        /// <summary>
        /// This takes its own HlxSearchStatusEventArgs type and posts SearchStatusEvent. Like the
        /// others, it builds a DatabaseActionMessage and logs any failure instead of rethrowing.
        /// </summary>
        private void OnSearchStatusReceived(object b, global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.HlxSearchStatusEventArgs c)
        {
            try
            {
                this.PostMessage(new DatabaseActionMessages.DatabaseActionMessage(b, c, DeviceCodes.DatabaseActionKind.SearchStatusEvent));
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(74336), Resources.CryptoHelper.LookupString(70620), 1111);
            }
        }
    }
}
