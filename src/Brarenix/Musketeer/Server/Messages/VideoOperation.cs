/*
 * Lists video-server notifications in groups, one per recorder family, covering connection, motion
 * and recording state, plus one plate-detection member. Values run from zero, so the third group
 * starts at 10 and the last member is 15.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Video operation events
    /// </summary>
    internal enum VideoOperation
    {
        VitraxServerConnected,
        VitraxServerDisconnected,
        VitraxMotionStatus,
        VitraxConnectionFailed,
        VitraxRecordStatus,
        HikVisionServerConnected,
        HikVisionServerDisconnected,
        HikVisionMotionStart,
        HikVisionMotionStop,
        HikVisionRecordStatusChanged,

        DahuaServerConnected,
        DahuaServerDisconnected,
        DahuaMotionStart,
        DahuaMotionStop,
        DahuaRecordStatusChanged,
        LuxriotPlateDetected
    }
}
