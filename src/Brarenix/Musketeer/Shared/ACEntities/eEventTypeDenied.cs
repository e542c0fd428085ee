namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Denied access events of the server's own making (EventPanelInfo.iEventType), numbered after
	/// the panel categories of eEventCategory (this build's own values).
	/// </summary>
	public enum eEventTypeDenied
	{
		AccessDeniedVehicle = 69,
	}
}
