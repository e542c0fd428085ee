namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eCameraPopupOption: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eCameraPopupOption
	{
		RecordVideo10Sec = 0,
		Recording = 1,
		SnapShotNow = 2,
		Snapshot = 3,
		SnapshotFromEvent = 4,
		VideoFromRecordingDateTime = 5,
		eCameraPopupSnapshot = 6,
		eCameraPopupVideoRecording = 7,
	}
}
