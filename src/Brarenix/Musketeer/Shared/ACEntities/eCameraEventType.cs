namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eCameraEventType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eCameraEventType
	{
		Motion = 0,
		MotionEnd = 1,
		RecordingStart = 2,
		RecordingStop = 3,
	}
}
