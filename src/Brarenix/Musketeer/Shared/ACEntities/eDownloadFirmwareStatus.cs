namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The progress of a firmware download to a panel.
	/// </summary>
	public enum eDownloadFirmwareStatus
	{
		Start,
		StartProgramming,
		Succeed,
		Failed,
		Finished,
		FailedFinish
	}
}
