/*
 * Turns device events passed through the remoting server into e-mail notifications. Each outgoing
 * message goes to the base class first and then to event-notification handling. Alarm, access and
 * panel-status events each have a handler that checks the payload, builds a subject and a text
 * body from localized strings, and raises FireEmailMessage. Access events are sorted by their
 * numeric type against fixed code sets held in a nested helper.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System.Reflection;
using Brarenix.Musketeer.Shared.ACCSInterface;
using System.Runtime.CompilerServices;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using DeviceEventArgs = Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceEventArgs;

namespace Brarenix.Musketeer.Server
{
    [Serializable]
    internal sealed partial class RemotingServer : CommServer
    {
        #region Singleton

        /// <summary>
        /// Built when the type is first initialized, so the reflection check in the constructor
        /// runs at that point. The constructor is still public, so further instances can be
        /// created.
        /// </summary>
        public static RemotingServer Instance { get; } = new RemotingServer();

        #endregion

        #region Ctor

        /// <summary>
        /// Scans this instance's public properties for ones whose type implements IACComm but whose
        /// value is null. Each one found is logged as an error, and construction still completes.
        /// </summary>
        public RemotingServer()
        {
            // Check for valid implemntation of IACComm
            var allProps = GetType().GetProperties();
            var ifaciComm = typeof(IACComm).Name;
            // The && means GetValue is only called on properties whose type passed the interface
            // test.
            var nullIfaciCommProps = allProps
                .Where(pr => pr.PropertyType.GetInterface(ifaciComm) != null && pr.GetValue(this, null) == null);
            foreach (PropertyInfo prop in nullIfaciCommProps)
            {
                // Throwing before catching gives the exception a stack trace, so the log shows
                // where it came from.
                try
                {
                    var ex = new NotImplementedException($"{prop.Name} isn't implemented");
                    throw ex;
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// CallerMemberName fills in the calling method's name, for example "HandleAlarmsEvent".
        /// Any exception is caught here, including a null notifcation, so logging never stops the
        /// handler that calls it.
        /// </summary>
        private void LogEventNotification(DeviceEventArgs args, EventsNotificationInfo notifcation,
            [CallerMemberName] string callerInfo = "")
        {
            try
            {
                RILCommonDebug.DBG($"Event Notification: {callerInfo}");
                RILCommonDebug.DBG(
                    $"Enabled:{notifcation.Enabled}, Emails:{notifcation.Emails}, Notifications:{notifcation.Notifications}");
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Uses only the first entity in args. No e-mail is sent unless that entity is an AlarmInfo
        /// with EventInfo set.
        /// </summary>
        private void HandleAlarmsEvent(DeviceEventArgs args, EventsNotificationInfo notifcation)
        {
            LogEventNotification(args, notifcation);
            if (args == null || args.EntityArr == null) return;
            var alarm = args.EntityArr.FirstOrDefault() as AlarmInfo;
            if (alarm == null || alarm.EventInfo == null)
                return;

            // The body lists date, source, destination and the handling message, one per line. The
            // remark is added after a blank line only when RemarkInfo exists.
            var builder = new StringBuilder();
            builder.AppendLine(string.Format("{0}: {1}", Strings.strDate, alarm.EventInfo.dtEventReal));
            builder.AppendLine(Strings.strSource + ": " + alarm.EventInfo.tDesc);
            builder.AppendLine(Strings.strDestination + ": " + alarm.EventInfo.LinksInfo.DestinationDesc);
            builder.AppendLine(alarm.EventInfo.LinksInfo.tHandleMsg);
            if (alarm.RemarkInfo != null)
            {
                builder.AppendLine();
                builder.AppendLine(alarm.RemarkInfo.tDesc);
            }

            var emailArgs = new EmailMessageEventArgs
            {
                Recipients = notifcation.Emails,
                Subject = alarm.EventInfo.LinksInfo.tEventDesc,
                Body = builder.ToString(),
                Categories = Strings.strAxtraxNg + "," + Strings.strAlarm
            };
            FireEmailMessage(emailArgs);
        }

        /// <summary>
        /// Sends at most one e-mail, based on the first entity, and only when it is an
        /// EventPanelInfo whose type code is in one of the helper's sets and whose matching
        /// notification setting allows it.
        /// </summary>
        private void HandleAccessEvent(global::Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.DeviceEventArgs args,
            EventsNotificationInfo notifcation)
        {
            LogEventNotification(args, notifcation);
            if (args == null || args.EntityArr == null) return;
            var eventInfo = args.EntityArr.FirstOrDefault() as EventPanelInfo;
            if (eventInfo == null)
                return;

            EmployeeInfo userInfo = null;
            // Employee numbers of zero or below mean no user lookup, so userInfo stays null and
            // only the event details go into the mail.
            if (eventInfo.IdEmpNum > 0)
            {
                userInfo = DB.Instance.GetEmployeeByNumber(eventInfo.IdEmpNum, true);
            }

            var emailSubject = string.Empty;
            // Granted is tested first, and recorded codes share the denied branch. For example,
            // type 20 falls in 17 to 24 and gives the granted subject. Type 25 or type 40 (33 to
            // 47) gives the denied subject. Type 150 matches neither, and no e-mail is sent.
            if (AccessEventsHelper.Instance.AccessGranted.Contains((int)eventInfo.iEventType))
            {
                // The general flag on its own is enough. The per-user flag also needs the
                // employee's own opt-in, and a missing employee counts as not opted in.
                if (notifcation.IsNotificationEnabled(EventsNotificationType.AccessEventNotification)
                    || (notifcation.IsNotificationEnabled(EventsNotificationType.AccessEventNotificationUserEmail) &&
                        (userInfo?.bEmailNotifications ?? false)))
                {
                    emailSubject = Musketeer.Shared.SharedResources.Resources.EventStrings.strAccessGranted;
                }
            }
            else if (AccessEventsHelper.Instance.AccessDenied.Contains((int)eventInfo.iEventType) ||
                     AccessEventsHelper.Instance.AccessRecorded.Contains((int)eventInfo.iEventType))
            {
                if (notifcation.IsNotificationEnabled(EventsNotificationType.AccessDeniedNotification)
                    || (notifcation.IsNotificationEnabled(EventsNotificationType.AccessDeniedNotificationUserEmail) &&
                        (userInfo?.bEmailNotifications ?? false)))
                {
                    emailSubject = Musketeer.Shared.SharedResources.Resources.EventStrings.strAccessDenied;
                }
            }

            // An empty subject means no branch chose one, either because the type was unmatched or
            // because notification is off.
            if (string.IsNullOrEmpty(emailSubject)) return;
            var builder = new StringBuilder();
            builder.AppendLine(Strings.strEventDesc + ": " +
                               EventPanelInfo.SetEventDescription((int)eventInfo.iEventType,
                                   (int)eventInfo.iEventSubType, (int)eventInfo.iEventSource));
            builder.AppendLine(string.Format("{0}: {1}", Strings.strDate, eventInfo.dtEventReal));
            builder.AppendLine(Strings.strDescription + ": " + eventInfo.tDesc);
            builder.AppendLine();

            // This string is used as the e-mail subject, not only as a name. With a user it
            // becomes, for example, "<subject> - Last First - <event description>".
            string attachementFileName = emailSubject + " - " + eventInfo.tDesc;
            var attachements = new List<EmailMessageAttachementInfo>();
            if (userInfo != null)
            {
                attachementFileName = emailSubject + " - " + userInfo.tLastName + " " + userInfo.tFirstName + " - " +
                                      eventInfo.tDesc;
                builder.AppendLine(Strings.strUserDetails + ":");
                builder.AppendLine(Strings.strFirstName + ": " + userInfo.tFirstName);
                builder.AppendLine(Strings.strLastName + ": " + userInfo.tLastName);
                builder.AppendLine(Strings.strDepartment + ": " + userInfo.UserDepartment.tDesc);
                builder.AppendLine(Strings.strAccessGroup + ": " + userInfo.UserAccGrp.tDesc);
                builder.AppendLine();

                if (userInfo.Picture != null)
                {
                    var attach = new EmailMessageAttachementInfo
                    {
                        Name = "User Picture",
                        Data = userInfo.Picture,
                        AttachementType = EmailMessageAttachementType.Image,
                    };
                    attachements.Add(attach);
                }
            }

            // The snapshot is looked up by event ID whether or not a user was found, so the
            // attachment list can hold zero, one or two images.
            var cameraSnapshot = DB.Instance.GetCameraSnapshotByAccessEventId(eventInfo.ID);
            if (cameraSnapshot != null && cameraSnapshot.Snapshot != null)
            {
                var attach = new EmailMessageAttachementInfo
                {
                    Name = "Camera Snapshot",
                    Data = cameraSnapshot.Snapshot,
                    AttachementType = EmailMessageAttachementType.Image,
                };
                attachements.Add(attach);
            }

            var emailArgs = new EmailMessageEventArgs
            {
                Recipients = notifcation.Emails,
                Subject = attachementFileName,
                Body = builder.ToString(),
                Categories = Strings.strAxtraxNg + "," + emailSubject,
                Attachments = attachements.ToArray()
            };
            FireEmailMessage(emailArgs);
        }

        /// <summary>
        /// Unlike the other handlers, this looks at every BasePanelInfo in the array and sends one
        /// e-mail per panel. OfType skips entities of other types and null entries.
        /// </summary>
        private void HandlePanelStatusEvent(DeviceEventArgs args, EventsNotificationInfo notifcation)
        {
            LogEventNotification(args, notifcation);
            if (args == null || args.EntityArr == null) return;
            foreach (var panelInfo in args.EntityArr.OfType<BasePanelInfo>())
            {
                var panelMsg = "";
                switch ((ePanelStatus)panelInfo.wStatus)
                {
                    case ePanelStatus.Inactive:
                        panelMsg = Strings.strPanel + " " + Strings.strDisabled;
                        break;
                    case ePanelStatus.Failed:
                        panelMsg = Strings.strPanel + " " + Strings.strNotResponding;
                        break;
                    case ePanelStatus.Disconnected:
                        panelMsg = Strings.strNetwork + " " + Strings.strInactive;
                        break;
                    case ePanelStatus.FailedInit:
                        panelMsg = Strings.strPanel + " " + Strings.strInitializationFailed;
                        break;
                    // Active and any unlisted status leave panelMsg empty, so the loop skips that
                    // panel.
                    case ePanelStatus.Active:
                    default:
                        break;
                }

                if (string.IsNullOrEmpty(panelMsg)) continue;

                var builder = new StringBuilder();
                builder.AppendLine(string.Format("{0}: {1}", Strings.strID, panelInfo.ID));
                builder.AppendLine(Strings.strDescription + ": " + panelInfo.tDesc);
                builder.AppendLine(string.Format("{0}: {1}", Strings.strNetwork, panelInfo.IdNetwork));
                // The date comes from the event args' timestamp, so all panels in one call share
                // it.
                builder.AppendLine(string.Format("{0}: {1}", Strings.strDate, args.TimeStamp));

                var emailArgs = new EmailMessageEventArgs
                {
                    Recipients = notifcation.Emails,
                    Subject = panelInfo.tDesc + " - " + panelMsg,
                    Body = builder.ToString(),
                    Categories = Strings.strAxtraxNg + "," + Strings.strPanel
                };
                FireEmailMessage(emailArgs);
            }
        }

        /// <summary>
        /// Only access, alarm and panel-status events are reported as supported, and every other
        /// event type returns false.
        /// </summary>
        private bool IsEventSupported(Musketeer.Shared.Net_Remoting.EventType eventType)
        {
            switch (eventType)
            {
                case Musketeer.Shared.Net_Remoting.EventType.AccessEvent:
                case Musketeer.Shared.Net_Remoting.EventType.Alarm:
                case Musketeer.Shared.Net_Remoting.EventType.PanelStatus:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// The base send runs before notification handling, so an exception from the base call
        /// means no e-mail handling for that message.
        /// </summary>
        protected override void SendMessage(RemotingMessage message)
        {
            base.SendMessage(message);
            HandleEventNotification(message);
        }

        /// <summary>
        /// Holds the numeric access-event type codes used to classify access events. The private
        /// constructor leaves the static Instance as the only object, so the sets are built once
        /// and shared.
        /// </summary>
        private sealed class AccessEventsHelper
        {
            public static AccessEventsHelper Instance { get; } = new AccessEventsHelper();

            /// <summary>
            /// Range(17, 8) yields the codes 17 through 24.
            /// </summary>
            public HashSet<int> AccessGranted { get; } = new HashSet<int>(Enumerable.Range(17, 8));

            /// <summary>
            /// Range(33, 15) yields the codes 33 through 47.
            /// </summary>
            public HashSet<int> AccessDenied { get; } = new HashSet<int>(Enumerable.Range(33, 15));

            public HashSet<int> AccessRecorded { get; } = new HashSet<int>(new[] { 25 });

            /// <summary>
            /// Range(145, 3) yields the codes 145, 146 and 147.
            /// </summary>
            public HashSet<int> AccessLogged { get; } = new HashSet<int>(Enumerable.Range(145, 3));

            private AccessEventsHelper()
            {
            }
        }
    }
}
