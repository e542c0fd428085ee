/*
 * Names the operations the server can be asked to carry out or be told about. By name they fall
 * into panel, database, modem, Hlx and video groups. No member has an explicit value, so each is
 * numbered from zero in declaration order, and inserting one anywhere but the end shifts every
 * later value.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Server operation events
    /// </summary>
    internal enum ServerOperation
    {
        PanelManualOperation,
        PanelTest,
        SearchExtensionManual,
        StartFindPanel,
        StopFindPanel,
        DoorsUpdated,
        InputsUpdated,
        ReadersUpdated,
        OutputsUpdated,
        CamerasUpdated,
        DownloadInserted,
        RequestUserStatus,
        UpdateTimeDate,
        RequestTimeDate,
        MassManualOperation,
        FirmwareUpdate,
        BackupNow,
        ImportNow,
        ClearNow,
        RestartNow,
        ShrinkNow,
        ExportNow,
        CopyDB,
        BackupUpdated,
        ClearEvents,
        /// <summary>
        /// These pair by name with ModemCommand's Initialize, Connect and Disconnect, but the
        /// numbers differ: ModemInitialize is 25, while ModemCommand.Initialize is 1.
        /// </summary>
        ModemInitialize,
        ModemConnect,
        ModemDisconnect,
        FullStop,
        AlarmUpdated,
        AntipassUpdated,
        VitraxServerInserted,
        VitraxServerDeleted,
        VitraxServerUpdated,
        EntitiesChanged,
        ImportEarlierDBAS525,
        ImportEarlierDBAxTraxNG,
        EventInserted,
        StatusChanged,
        LanguageChanged,
        MessageInserted,
        LinkChanged,
        FullUploadInitialized,
        HlxRequest,
        HlxUpdate,
        StartSearchHlx,
        StartReceiveEventsHlx,
        StartFirmwareUpgradeHlx,
        HlxSystemStatusUpdate,
        HlxCommand,
        WatchdogMessage,
        IniSettingsChanged,
        HlxRemotePCActivation,
        HlxRestoreDefaultSettings,
        
        /// <summary>
        /// The blank line above has no effect on numbering. HlxRestoreDefaultSettings is 53, so
        /// ResetCounter takes 54, counting PanelManualOperation as 0.
        /// </summary>
        ResetCounter,
        SnapshotAdded,
        HikVisionRecording,
        TKStatusChanged,
        TKRestartSyncronization,
        HikVisionCommand,
        DahuaRecording,
        DahuaCommand,
        HaspChanged,
        DebugCommand,
        DatabaseDisconnected,
        TerminalSnapshot,
        
    }
}
