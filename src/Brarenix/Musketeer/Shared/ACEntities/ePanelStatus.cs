using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A panel's state (BasePanelInfo.wStatus), as the networks set it and clients show it.
	/// </summary>
	[Serializable]
	public enum ePanelStatus : byte
	{
		Unknown,
		Normal,
		Active,
		Disabled,
		Initializing,
		Idle,
		Upgrade,
		InvalidFirmware,
		FailedInit,
		FailedLowFW,
		UploadFailed,
		Stopping,
		FullUploadIsNeeded,
		FullUploadStarted,
		WrongPanelAddr,
		Mancheck,
		Replaced,
		V8,
		V215,
		Off,
		Inactive,
		Failed,
		Disconnected,
		Ready,
		NoPanel
	}
}
