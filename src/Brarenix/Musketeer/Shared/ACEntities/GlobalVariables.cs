namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Values shared by the server and its clients.
	/// </summary>
	public static class GlobalVariables
	{
		/// <summary>
		/// Sources of events that come from no panel (EventPanelInfo.iEventSource), apart from the
		/// camera sources of eEventLocation (this build's own values).
		/// </summary>
		public enum eGroupEventsSrc : byte
		{
			LPREvent = 4,
		}
	}
}
