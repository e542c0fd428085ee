namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The AC-825 network's names for a panel's state. They are written to the same
	/// BasePanelInfo.wStatus as ePanelStatus, so each names that state's value where one exists; a
	/// running AC-825 is 1, as the network writes it. The two AC-825 states ePanelStatus lacks
	/// take values of their own.
	/// </summary>
	public enum Panel_Status : byte
	{
		Running = ePanelStatus.Normal,
		Started = ePanelStatus.Initializing,
		Disabled = ePanelStatus.Disabled,
		FWNeedUpgrade = ePanelStatus.InvalidFirmware,
		Panel_Upload_Error = ePanelStatus.UploadFailed,
		FW_wasReplaced = ePanelStatus.Replaced,
		Panel_Security_Violation = 200,
		AC825ExtensionNeedUpgrade = 201
	}
}
