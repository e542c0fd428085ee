// Stand-in for the obfuscator's runtime helper (Resources.CryptoHelper) that the first commit calls
// for its hidden strings and its opaque IsEnabled checks. The hidden string table is not part of
// the project: LookupString hands back the id itself as decimal text, never any hidden text.
// IsEnabled answers from a table of the ids the code uses, each set to what the normal path of its
// call site needs (see the comment on each entry); an id not in the table answers false.
using System.Collections.Generic;
using System.Globalization;

namespace Resources
{
    public static class CryptoHelper
    {
        private static readonly Dictionary<int, bool> enabled = new Dictionary<int, bool>
        {
            { 4, false },         // Ac825PanelNetwork.cs, ReadIniSettings: returns at once when true
            { 8, false },         // Ac825PanelNetwork.cs, ApplyPanelInfos: returns at once when true
            { 60, true },         // Ac825PanelNetwork.Pooling.cs, Pooling: runs its body only when true
            { 64, true },         // Ac825PanelNetwork.Pooling.cs, Disable: runs its body only when true
            { 68, true },         // Ac825PanelNetwork.Connection.cs, SendProtocolMessage: runs its body only when true
            { 72, true },         // Ac825PanelNetwork.Connection.cs, QueueUserIds: runs its body only when true
            { 76, false },        // Ac825PanelNetwork.Connection.cs, ProcessPanelMessages: runs its body only when false
            { 80, false },        // Ac825PanelNetwork.Connection.cs, OnDataRead2: returns at once when true
            { 96, true },         // Ac825PanelNetwork.DownloadMessage.cs, SetPanelOnlineStatus: returns at once when false
            { 124, false },       // Ac825Network.Core.cs, AddPanel: returns at once when true
            { 128, true },        // Ac825Network.Core.cs, QueueDeletePanel: runs its body only when true
            { 132, true },        // Ac825Network.Core.cs, RemovePanelEntity: runs its body only when true
            { 136, false },       // Ac825Network.Core.cs, Check825ConfigurationMode: returns at once when true
            { 140, true },        // Ac825Network.Core.cs, UpdatePanel2: runs its body only when true
            { 144, false },       // Ac825Network.Core.cs, LogProtocolMessage: returns at once when true
            { 148, true },        // Ac825PanelController.cs, Info setter: runs its body only when true
            { 152, true },        // Ac825PanelController.cs, CalculateMessages: runs its body only when true
            { 244, false },       // ServerDatabase.Instance.cs, static ctor: returns at once when true
            { 248, true },        // ServerDatabase.Instance.cs, InitDBInterfaces: runs its body only when true
            { 0xfc, false },      // ServerDatabase.Startup.cs, InitDB: returns at once when true (0xfc = 252)
            { 264, true },        // ServerDatabase.ViTraxAndCardAutomation.cs, DeleteCameraViTrax: runs its body only when true
            { 268, true },        // ServerDatabase.ViTraxAndCardAutomation.cs, DeleteCameraViTraxByPanel: runs its body only when true
            { 272, true },        // ServerDatabase.ViTraxAndCardAutomation.cs, DeleteCameraViTraxByVitraxServer: runs its body only when true
            { 284, true },        // ServerDatabase.Panels.cs, UpdateEventNum: runs its body only when true
            { 292, false },       // ServerDatabase.HandlersAndEventBuffer.cs, UnsubscribeDbEvents: returns at once when true
            { 296, true },        // ServerDatabase.HandlersAndEventBuffer.cs, ClearEventFields: runs its body only when true
            { 344, false },       // LPR_Manager.cs, ProcessPlateList: returns at once when true
            { 348, true },        // LPR_Manager.cs, AddLuxLpr: returns at once when false
            { 352, false },       // LPR_Manager.cs, UpdateLuxLpr: returns at once when true
            { 412, true },        // PanelEventHandler.cs, OnManualOperationState: runs its body only when true
            { 416, false },       // PanelEventHandler.cs, OnPanelDetected: returns at once when true
            { 420, false },       // PanelEventHandler.cs, OnPanelStatusChanged: returns at once when true
            { 424, true },        // PanelEventHandler.cs, OnNetworkStatusChanged: returns at once when false
            { 428, true },        // PanelEventHandler.cs, OnLinkedMessageFinished: returns at once when false
            { 432, true },        // PanelEventHandler.cs, OnModemCommand: returns at once when false
            { 436, true },        // PanelEventHandler.cs, OnFirmwareProgramming: returns at once when false
            { 488, true },        // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnUpdateTimeDate: runs its body only when true
            { 492, true },        // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnRequestUserStatus: runs its body only when true
            { 496, true },        // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnRequestTime: runs its body only when true
            { 500, false },       // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnManualOperation: returns at once when true
            { 504, false },       // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnFirmwareUpdate: returns at once when true
            { 508, true },        // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnNetworkAdded: runs its body only when true
            { 512, true },        // PanelEventHandler.RequestsAndDatabaseTasks.cs, OnNetworkRemoved: runs its body only when true
            { 516, true },        // PanelEventHandler.ServerEvents.cs, OnNetworkInfoChanged: returns at once when false
            { 520, false },       // PanelEventHandler.ServerEvents.cs, RequestPanelManualOperation: returns at once when true
            { 528, false },       // PanelEventHandler.ServerEvents.cs, OnEventPanelsChanged: returns at once when true
            { 532, true },        // PanelEventHandler.ServerEvents.cs, OnTimeKeeperStatusChanged: returns at once when false
            { 536, true },        // PanelEventHandler.ServerEvents.cs, OnServerStatusChanged: returns at once when false
            { 540, false },       // PanelEventHandler.ServerEvents.cs, OnLanguageChanged: returns at once when true
            { 544, false },       // PanelEventHandler.ServerEvents.cs, OnSystemEvent: returns at once when true
            { 548, false },       // PanelEventHandler.ServerEvents.cs, OnLinkChanged: returns at once when true
            { 552, false },       // PanelEventHandler.ServerEvents.cs, OnFullUploadRequested: returns at once when true
            { 596, false },       // PanelEventHandler.CameraAndParkingEvents.cs, HandleCarParkingReset: returns at once when true
            { 600, true },        // PanelEventHandler.CameraAndParkingEvents.cs, HandleDebugCommand: runs its body only when true
            { 604, false },       // PanelEventHandler.CameraAndParkingEvents.cs, HandleSnapshotReceived: returns at once when true
            { 608, true },        // PanelEventHandler.CameraAndParkingEvents.cs, HandleHikVisionCommand: runs its body only when true
            { 612, false },       // PanelEventHandler.CameraAndParkingEvents.cs, HandleDahuaCommand: returns at once when true
            { 616, true },        // PanelEventHandler.CameraAndParkingEvents.cs, HandleHaspStatusChanged: runs its body only when true
            { 620, false },       // PanelEventHandler.CameraAndParkingEvents.cs, HandleVitraxMotionStatus: returns at once when true
            { 624, false },       // PanelEventHandler.CameraAndParkingEvents.cs, HandleVitraxRecordStatus: returns at once when true
            { 628, true },        // PanelEventHandler.CameraAndHlxReplies.cs, OnDahuaRecordStatusChanged: runs its body only when true
            { 632, true },        // PanelEventHandler.CameraAndHlxReplies.cs, OnHlxPanelInformationReceived: runs its body only when true
            { 636, true },        // PanelEventHandler.CameraAndHlxReplies.cs, OnHlxCommandAcknowledged: runs its body only when true
            { 640, false },       // PanelEventHandler.CameraAndHlxReplies.cs, OnHlxWrongBlockReceived: returns at once when true
            { 644, false },       // PanelEventHandler.HlxEvents.cs, OnHlxSearchStatusChanged: returns at once when true
            { 648, true },        // PanelEventHandler.HlxEvents.cs, OnHlxStatusChanged: runs its body only when true
            { 652, true },        // PanelEventHandler.HlxEvents.cs, OnHlxTimeOutNow: runs its body only when true
            { 656, false },       // PanelEventHandler.HlxEvents.cs, OnHlxLinkedMessageFinished: returns at once when true
            { 660, false },       // PanelEventHandler.HlxEvents.cs, OnHlxEventsReceived: returns at once when true
            { 664, false },       // PanelEventHandler.HlxEvents.cs, OnHlxWrongTypeDetected: returns at once when true
            { 668, false },       // PanelEventHandler.HlxEventRelays.cs, OnDbStatusChanged: returns at once when true
            { 672, true },        // PanelEventHandler.EventActions.cs, OnPanelOnline: runs its body only when true
            { 676, false },       // PanelEventHandler.EventActions.cs, HandleSdCardEvent: runs its body only when false
            { 680, false },       // PanelEventHandler.EventActions.cs, ProcessPanelEventState: runs its body only when false
            { 684, false },       // PanelEventHandler.EventActions.cs, TryAutoOpenOutputs: runs its body only when false
            { 688, true },        // PanelEventHandler.EventActions.cs, ReportUnsuitableEventSource: runs its body only when true
            { 692, true },        // PanelEventHandler.EventActions.cs, AttachCameraSnapshot: runs its body only when true
            { 696, false },       // PanelEventHandler.EventActions.cs, UpdateCarParkingCounters: runs its body only when false
            { 700, true },        // PanelEventHandler.EventActions.cs, RefreshCarParkingState: runs its body only when true
            { 704, true },        // PanelEventHandler.EventDecoding.cs, AppendCarParkingDescription: runs its body only when true
            { 708, false },       // PanelEventHandler.EventDecoding.cs, ApplyVisitorAreaPolicy: returns at once when true
            { 712, false },       // PanelEventHandler.EventDecoding.cs, SetEventFromCardStatus: returns at once when true
            { 728, true },        // PanelEventHandler.StatusAndLinks.cs, UpdateSounderStatus: runs its body only when true
            { 732, true },        // PanelEventHandler.StatusAndLinks.cs, UpdateInputStatuses: runs its body only when true
            { 736, false },       // PanelEventHandler.StatusAndLinks.cs, UpdateDoorAndOutputStatuses: returns at once when true
            { 740, false },       // PanelEventHandler.StatusAndLinks.cs, UpdateReaderStatuses: returns at once when true
            { 744, false },       // PanelEventHandler.StatusAndLinks.cs, ProcessFireInputLink: returns at once when true
            { 748, true },        // PanelEventHandler.StatusAndLinks.cs, ApplyLinksToInput: runs its body only when true
            { 752, true },        // PanelEventHandler.StatusAndLinks.cs, RefreshSystemStatus: runs its body only when true
            { 756, false },       // PanelEventHandler.DownloadLog.cs, LogDownloadMessage: returns at once when true
            { 760, false },       // PanelEventHandler.DownloadLog.cs, ResolveCameraOptions: runs its body only when false
            { 812, true },        // PanelEventHandler.QueueAndNetworks.cs, StartHlxPolling: runs its body only when true
            { 816, false },       // PanelEventHandler.QueueAndNetworks.cs, CheckReaderLicense: runs its body only when false
            { 820, true },        // PanelEventHandler.QueueAndNetworks.cs, TrimHikVisionCameras: runs its body only when true
            { 824, false },       // PanelEventHandler.QueueAndNetworks.cs, TrimDahuaCameras: runs its body only when false
            { 828, false },       // PanelEventHandler.QueueAndNetworks.cs, ProcessMessageQueue: returns at once when true
            { 832, false },       // PanelEventHandler.QueueAndNetworks.cs, DetachHlxEvents: returns at once when true
            { 836, true },        // PanelEventHandler.QueueAndNetworks.cs, LoadVitraxServers: runs its body only when true
            { 840, true },        // PanelEventHandler.Cameras.cs, StartVitraxServer: runs its body only when true
            { 844, true },        // PanelEventHandler.Cameras.cs, SyncHikVisionCameras: runs its body only when true
            { 848, false },       // PanelEventHandler.Cameras.cs, AddHikVisionCamera: returns at once when true
            { 852, true },        // PanelEventHandler.Cameras.cs, RemoveHikVisionCamera: runs its body only when true
            { 856, true },        // PanelEventHandler.Cameras.cs, SyncDahuaCameras: runs its body only when true
            { 860, true },        // PanelEventHandler.Cameras.cs, AddDahuaCamera: runs its body only when true
            { 864, false },       // PanelEventHandler.Cameras.cs, RemoveDahuaCamera: runs its body only when false
            { 868, true },        // PanelEventHandler.Dispatch.cs, DispatchMessage: runs its body only when true
            { 872, false },       // PanelEventHandler.Start.cs, SendPendingDownloads: runs its body only when false
            { 876, true },        // PanelEventHandler.Start.cs, StartServices: runs its body only when true
            { 880, false },       // PanelEventHandler.Start.cs, InitializeCollections: runs its body only when false
            { 884, false },       // PanelEventHandler.Start.cs, Start2: runs its body only when false
            { 888, false },       // PanelEventHandler.Start.cs, SubscribeDbEvents: runs its body only when false
            { 892, false },       // PanelEventHandler.Shutdown.cs, UnsubscribeDbEvents: returns at once when true
            { 896, true },        // PanelEventHandler.Shutdown.cs, Shutdown: runs its body only when true
            { 904, false },       // NetworkBase.cs, Info setter: returns at once when true
            { 908, false },       // NetworkBase.cs, OnTick: returns at once when true
            { 912, false },       // NetworkBase.cs, OnDataRead: returns at once when true
            { 916, false },       // NetworkBase.cs, LogPing: returns at once when true
            { 920, false },       // NetworkBase.cs, MoveFromBufferToQueue: returns at once when true
            { 1176, true },       // Ac215PanelMessageReceiver.Modem.cs, SetNetworkDisconnected: runs its body only when true
            { 1180, false },      // Ac215PanelMessageReceiver.Modem.cs, ProcessPendingPanelMessages: returns at once when true
            { 1196, true },       // NetworkThread.Base.cs, CheckPanelStatuses: returns at once when false
            { 1200, false },      // NetworkThread.Base.cs, DownloadsFromDatabase: returns at once when true
            { 1204, true },       // NetworkThread.Base.cs, OnEnabledChanged: returns at once when false
            { 1208, true },       // NetworkThread.Base.cs, OnChangingInfo: returns at once when false
            { 1212, false },      // Panel.cs, Info setter: returns at once when true
            { 1216, true },       // Panel.cs, CalculateMessages: returns at once when false
            { 1220, false },      // ServerRoot.cs, Main: returns at once when true
            { 1244, false },      // PanelEventsCleanupTask.cs, Execute: returns at once when true
            { 1248, false },      // CopyDatabaseTask.cs, Execute: returns at once when true
            { 1252, false },      // ImportOldDatabaseTask.cs, Execute: returns at once when true
            { 1268, false },      // HandlerNoDataMessages.cs, CheckResponse: returns at once when true
            { 1448, false },      // UpdateTimeDateMessage.cs, Data getter: true rebuilds Data from the clock on every read
        };

        /// <summary>
        /// Returns the id as decimal text (invariant culture). The hidden text is not available.
        /// </summary>
        public static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value the calling code's normal path needs for this id; false for an id
        /// that no call site uses.
        /// </summary>
        public static bool IsEnabled(int id)
        {
            bool value;
            return enabled.TryGetValue(id, out value) && value;
        }
    }
}
