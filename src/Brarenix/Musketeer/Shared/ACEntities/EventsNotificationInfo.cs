using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The e-mail notification of events: whether it is on, to whom it goes (addresses separated
	/// by commas or semicolons) and which notifications are switched on.
	/// </summary>
	[Serializable]
	public class EventsNotificationInfo
	{
		public bool Enabled { get; set; }

		public string Emails { get; set; }

		public EventsNotificationType Notifications { get; set; }

		public bool IsNotificationEnabled(EventsNotificationType type)
		{
			return Enabled && type != EventsNotificationType.None && (Notifications & type) == type;
		}
	}
}
