namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A panel's hardware state as its wStatus holds it: off is ePanelStatus.Off.
	/// </summary>
	public enum eHardwareStatus
	{
		eHardwareOff = ePanelStatus.Off
	}
}
