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
		NoPanel,

		/// <summary>
		/// AC-825 states: an AC-825 panel that runs is Normal (the network writes 1); while the
		/// version of an extension is updated it is Upgrade. The others are its own.
		/// </summary>
		StatusNormal = Normal, StatusUpdatingVersion = Upgrade,
		FW_programming, Program_Extensions, FirmwareVerifed, ConfigurationMode, NeedConfiguration, DownloadCards, DownloadTimeZones,
		// The states of a change of the panel the engine follows.
		Detected, ChangeStarted, ChangePending, FactoryReset
	}
}
