namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Configuration mode of an AC-825 as the panel reports it (Ac825Panel.ConfigurationModePanelStatus;
	/// -1 while nothing was reported, NoSDCard of ePanelConfigurationModeStatus without an SD card).
	/// </summary>
	public enum ConfigurationModeState
	{
		Closed = 0,
		Openned = 1
	}

	public enum ePanelConfigurationModeStatus
	{
		NoSDCard = 2
	}
}
