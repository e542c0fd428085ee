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
		// The names the engine gives the end of the programming (the networks raise Succeed or
		// Failed).
		Finished = Succeed,
		FailedFinish = Failed
	}
}
