namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Where a camera event came from, stored as the event's iEventSource.
	/// </summary>
	public enum eEventLocation : byte
	{
		ViTraxChannelA = 0,
		ViTraxChannelB = 1,
		HikVision = 2,
		Dahua = 3,
	}
}
