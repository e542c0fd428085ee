namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How a granted access was granted (EventPanelInfo.iEventSubType; this build's own values).
	/// </summary>
	public enum EventSubSubtypeGranted
	{
		GrantedByAccessCard = 0,
	}
}
