/*
 * Lists the kinds of notification a network reports. Most members match IAcNetwork events by name,
 * such as AnswerFirmVer or PanelsUpdated, while a few, like PanelPassword and ModemCommandEvent,
 * have no such event. Values run from zero in declaration order, so reordering changes them.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Network operations
    /// </summary>
    internal enum NetworkOperation
    {
        AnswerFirmVer,
        TimeOutNow,
        TransportState,
        PanelFailed,
        PanelFailCanceled,
        AnswerAck80,
        AnswerUsersStatus,
        AnswerTime,
        AnswerFirmware,
        AnswerEvents,
        NetworkFailed,
        EventNumChanged,
        PanelPassword,
        ManualOperationState,
        PanelDetected,
        PanelStatusChanged,
        NetworkStatusChanged,
        LinkedMessageFinished,
        ModemCommandEvent,
        DownloadStatusChanged,
        FirmwareProgrammingStatus,
        FullUploadStatus,
        PanelsUpdated,
        FirmwareProgrammAC825ExtensionsState,
        SearchExtensionManualCompleted,

    }
}
