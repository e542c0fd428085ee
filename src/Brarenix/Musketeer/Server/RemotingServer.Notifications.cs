using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.RILShared;
using ConfigCache;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The e-mail notification of events: which events are notified, and to whom, comes from the
	/// settings (NotificationsEnabled, NotificationEmails, and Notifications: the names of the
	/// EventsNotificationType values switched on, separated by commas).
	/// </summary>
	internal sealed partial class RemotingServer
	{
		/// <summary>
		/// The notification settings as they are now.
		/// </summary>
		internal static EventsNotificationInfo GetEventsNotification()
		{
			var info = new EventsNotificationInfo
			{
				Enabled = bool.TryParse(SettingsStore.GetValueOrDefault("NotificationsEnabled", "false"), out bool enabled) && enabled,
				Emails = SettingsStore.GetValueOrDefault("NotificationEmails", string.Empty)
			};
			string types = SettingsStore.GetValueOrDefault("Notifications", string.Empty);
			if (!string.IsNullOrWhiteSpace(types) && Enum.TryParse(types, true, out EventsNotificationType parsed))
				info.Notifications = parsed;
			return info;
		}

		/// <summary>
		/// Builds the e-mail of an access, alarm or panel-status message when its notification is
		/// switched on. Failures are logged, never passed to the caller that fired the event.
		/// </summary>
		private void HandleEventNotification(RemotingMessage message)
		{
			try
			{
				if (message == null || !IsEventSupported(message.EventType))
					return;
				var args = message.Args as DeviceEventArgs;
				EventsNotificationInfo notification = GetEventsNotification();
				if (args == null || !notification.Enabled || string.IsNullOrWhiteSpace(notification.Emails))
					return;
				switch (message.EventType)
				{
					case EventType.AccessEvent:
						HandleAccessEvent(args, notification);
						break;
					case EventType.Alarm:
						if (notification.IsNotificationEnabled(EventsNotificationType.AlarmNotification))
							HandleAlarmsEvent(args, notification);
						break;
					case EventType.PanelStatus:
						if (notification.IsNotificationEnabled(EventsNotificationType.PanelStatusNotification))
							HandlePanelStatusEvent(args, notification);
						break;
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
	}
}
