using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The e-mail notifications that can be switched on; the *UserEmail ones apply only to users
	/// whose bEmailNotifications is set.
	/// </summary>
	[Flags]
	public enum EventsNotificationType
	{
		None = 0,
		AccessEventNotification = 1,
		AccessEventNotificationUserEmail = 2,
		AccessDeniedNotification = 4,
		AccessDeniedNotificationUserEmail = 8,
		AlarmNotification = 16,
		PanelStatusNotification = 32
	}
}
