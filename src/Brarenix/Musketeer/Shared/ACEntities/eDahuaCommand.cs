namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eDahuaCommand: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eDahuaCommand
	{
		MotionDetectStart = 0,
		MotionDetectStop = 1,
		START_MOTION_DETECTION = 2,
		START_RECORDING = 3,
		STOP_MOTION_DETECTION = 4,
		STOP_RECORDING = 5,
		StandAloneRecodingStart = 6,
		StandAloneRecodingStop = 7,
	}
}
