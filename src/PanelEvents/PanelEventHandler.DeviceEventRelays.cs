/*
 * Relays device callbacks into queued messages without doing any work on the raising thread beyond
 * building the message. Panel callbacks become a DatabaseActionMessage tagged with a
 * DatabaseActionKind, and camera callbacks become a NotificationMessage tagged with a
 * GenericEventKind. Every handler passes the original sender and event args through unchanged, so
 * whatever consumes the posted message reads them later. Every handler also wraps both message
 * construction and PostMessage in a catch-all that logs through RILCommonDebug.ErrorLog, so no
 * exception from either step reaches the panel or camera code that raised the event.
 */
using System;
using DatabaseActionMessages;
using DeviceCodes;
using Notifications;
using Resources;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using StatusCodes;

namespace PanelEvents
{
    /// <summary>
    /// Forwards the events raised by the panels and cameras as queued messages.
    /// </summary>
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Only the tag differs between the panel relays; the kind chosen here is what tells the
        /// consumer how to interpret e, so attaching a handler to an event with the wrong kind
        /// would misroute it without any error.
        /// </summary>
        private void OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            try
            {
                // Construction sits inside the try as well, so a failure in the
                // DatabaseActionMessage constructor is logged the same way as a failure in
                // PostMessage.
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.StatusChanged));
            }
            catch (Exception ex)
            {
                // The first looked-up string id and the trailing integer are different in each
                // handler, while the second id, 70620, is the same in all of them. The exception
                // is swallowed after logging, so the event is dropped rather than retried.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74384), CryptoHelper.LookupString(70620), 1123);
            }
        }

        private void OnTimeOutNow(object sender, TimeOutNowEventArgs e)
        {
            try
            {
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.TimeOutNow));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74426), CryptoHelper.LookupString(70620), 1135);
            }
        }

        /// <summary>
        /// Linked-message, event-batch, keep-alive and bypass callbacks follow the same pattern,
        /// each mapped to its own DatabaseActionKind.
        /// </summary>
        private void OnLinkedMessageFinished(object sender, HlxLinkedMessageFinishedEventArgs e)
        {
            try
            {
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.LinkedMessageFinished));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74462), CryptoHelper.LookupString(70620), 1147);
            }
        }

        private void OnEventsReceived(object sender, HlxEventsReceivedEventArgs e)
        {
            try
            {
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.EventsReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74520), CryptoHelper.LookupString(70620), 1159);
            }
        }

        private void OnWrongTypeDetected(object sender, HLXDeviceEventArgs e)
        {
            try
            {
                // This relay does not get a dedicated kind; it is posted as the general
                // DeviceEvent kind, so consumers cannot tell it apart from other device events by
                // kind alone and must inspect e.
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.DeviceEvent));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74564), CryptoHelper.LookupString(70620), 1171);
            }
        }

        private void OnKeepAliveStatusReceived(object sender, HlxKeepAliveStatusReceivedEventArgs e)
        {
            try
            {
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.KeepAliveStatusReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74614), CryptoHelper.LookupString(70620), 1183);
            }
        }

        private void OnSystemBypassStatusReceived(object sender, HlxSystemBypassStatusReceivedEventArgs e)
        {
            try
            {
                PostMessage(new DatabaseActionMessage(sender, e, DatabaseActionKind.SystemBypassStatusReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74676), CryptoHelper.LookupString(70620), 1195);
            }
        }

        /// <summary>
        /// Camera relays post a NotificationMessage instead of a database action. Connection and
        /// motion callbacks carry plain EventArgs, so the GenericEventKind is the only thing that
        /// separates one from another.
        /// </summary>
        private void OnHikVisionConnected(object sender, EventArgs e)
        {
            try
            {
                // The four HikVision relays use Event5 through Event8 in order: connected,
                // disconnected, motion start, motion stop.
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event5));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74738), CryptoHelper.LookupString(70620), 1210);
            }
        }

        private void OnHikVisionDisconnected(object sender, EventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event6));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74784), CryptoHelper.LookupString(70620), 1222);
            }
        }

        private void OnHikVisionMotionStart(object sender, EventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event7));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74836), CryptoHelper.LookupString(70620), 1234);
            }
        }

        private void OnHikVisionMotionStop(object sender, EventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event8));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74886), CryptoHelper.LookupString(70620), 1246);
            }
        }

        /// <summary>
        /// Record-status callbacks carry typed args and use named kinds, HikVisionRecordStatus here
        /// and DahuaRecordStatus below, rather than numbered ones.
        /// </summary>
        private void OnHikVisionRecordStatus(object sender, HikVisionRecordStatusEventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.HikVisionRecordStatus));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(74934), CryptoHelper.LookupString(70620), 1258);
            }
        }

        private void OnDahuaConnected(object sender, EventArgs e)
        {
            try
            {
                // Unlike the other camera relays, this one does not name an enum member. It casts
                // DefaultEventCode to GenericEventKind, and a C# enum cast does not check that the
                // value is defined, so the kind depends entirely on that constant.
                PostMessage(new NotificationMessage(sender, e, (GenericEventKind)DefaultEventCode));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(75000), CryptoHelper.LookupString(70620), 1273);
            }
        }

        private void OnDahuaDisconnected(object sender, EventArgs e)
        {
            try
            {
                // The remaining Dahua relays use Event11, Event12 and Event13 for disconnected,
                // motion start and motion stop.
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event11));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(75038), CryptoHelper.LookupString(70620), 1285);
            }
        }

        private void OnDahuaMotionStart(object sender, EventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event12));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(75082), CryptoHelper.LookupString(70620), 1297);
            }
        }

        private void OnDahuaMotionStop(object sender, EventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.Event13));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(75124), CryptoHelper.LookupString(70620), 1309);
            }
        }

        /// <summary>
        /// The last relay is the one for Dahua recording status, and it follows the same
        /// catch-and-log pattern as the others.
        /// </summary>
        private void OnDahuaRecordStatus(object sender, DhuaRecordStatusEventArgs e)
        {
            try
            {
                PostMessage(new NotificationMessage(sender, e, GenericEventKind.DahuaRecordStatus));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(75164), CryptoHelper.LookupString(70620), 1321);
            }
        }

        /// <summary>
        /// Read-only static accessor that returns the shared metricsContext field. Because it is
        /// static, it gives the same context to every PanelEventHandler instance.
        /// </summary>
        private static Metrics.MetricsContext CurrentMetrics => metricsContext;
    }
}
