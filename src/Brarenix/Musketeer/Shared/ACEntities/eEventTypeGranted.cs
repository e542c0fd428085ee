namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Granted access events of the server's own making (EventPanelInfo.iEventType), numbered after
	/// the panel categories of eEventCategory (this build's own values).
	/// </summary>
	public enum eEventTypeGranted
	{
		AccessGrantedVehicle = 68,
	}
}
