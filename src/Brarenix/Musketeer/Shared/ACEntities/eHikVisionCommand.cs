namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A command to a HikVision camera.
	/// </summary>
	public enum eHikVisionCommand
	{
		StartMotionDetect,
		StopMotionDetect,
		StartRecord,
		StopRecord
	}
}
