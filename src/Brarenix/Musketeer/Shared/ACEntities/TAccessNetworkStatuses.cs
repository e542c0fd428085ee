namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The network id the AC-825 network gives the short answers it sends on the panel's own
	/// connection (acknowledge, keep-alive acknowledge); a frame carries no network id.
	/// </summary>
	public enum TAccessNetworkStatuses
	{
		SHORT = 0
	}
}
