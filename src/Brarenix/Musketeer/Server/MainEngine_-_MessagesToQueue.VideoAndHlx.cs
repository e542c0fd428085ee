/*
 * Turns device and server events into typed message objects and hands each one to Push, so every
 * handler does the same two steps: wrap the event, then pass it on. Three message families are
 * built here: BaseClientMessage tagged with a ServerOperation, BaseVideoMessage tagged with a
 * VideoOperation (Vitrax, HikVision and Dahua video events), and BaseHlxNetworkMessage tagged with
 * an HlxNetworkOperation. The sender and args are passed through exactly as received, and the
 * operation value is the only thing that differs between handlers of one family. Any exception
 * from building the message or from Push is logged and swallowed, so it never reaches the code
 * that raised the event.
 */
using Metrics;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using Timer = System.Timers.Timer;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {

        /// <summary>
        /// The (object, args) signature fits the .NET event-handler pattern, so this method can be
        /// attached to an event directly. Sender and args go into a BaseClientMessage tagged
        /// ServerOperation.SnapshotAdded. Neither one is checked for null first.
        /// </summary>
        private void AddSnapshotAdded(object sender, EntityEventArgs args)
        {
            // The try covers both the constructor and Push. A throw from either is caught below,
            // and the handler still returns normally to whoever raised the event.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.SnapshotAdded));
            }
            catch (Exception ex)
            {
                // Every handler in this file logs failures with this same call and the same true
                // argument. Changing how failures are reported therefore means editing every catch
                // block, not just this one.
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        /// <summary>
        /// The parameter is declared as the base EventArgs, so an args object of any derived type
        /// is stored as it is. Only ServerOperation.HikVisionCommand marks what the message is
        /// about.
        /// </summary>
        private void AddHikVisionCommand(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HikVisionCommand));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        /// <summary>
        /// This is also a client message. The TerminalSnapshot tag is all that separates it from
        /// the snapshot message built in AddSnapshotAdded.
        /// </summary>
        private void AddTerminalSnapshotMessage(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.TerminalSnapshot));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        /// <summary>
        /// Like AddSnapshotAdded, this handler takes EntityEventArgs. The parameter is named e
        /// rather than args, but it is wrapped the same way.
        /// </summary>
        private void AddDahuaRecording(object sender, EntityEventArgs e)
        {
            try
            {
                Push(new BaseClientMessage(sender, e, ServerOperation.DahuaRecording));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The Dahua command goes into a client-family message, while the Dahua connection, motion
        /// and record events further down become video-family messages. Moving a handler between
        /// families changes the message type it produces.
        /// </summary>
        private void AddDahuaCommand(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.DahuaCommand));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// This is the first BaseVideoMessage handler. The method name has no vendor prefix, but
        /// the operation it sends is VitraxServerConnected.
        /// </summary>
        private void AddServerConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxServerConnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This is the counterpart of AddServerConnected. The two share an argument type and differ
        /// only in the operation value, so swapping the values would invert connect and disconnect.
        /// </summary>
        private void AddServerDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxServerDisconnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The args type comes from the VitraxLib namespace. Start and stop of motion travel as one
        /// operation, VitraxMotionStatus, with the state held inside the args. The HikVision and
        /// Dahua sections instead use separate start and stop operations.
        /// </summary>
        private void AddMotionStatus(object sender, Brarenix.Musketeer.Shared.VitraxLib.MotionStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxMotionStatus));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// A failed connection gets its own operation, VitraxConnectionFailed, so it is never
        /// reported as a disconnect.
        /// </summary>
        private void AddConnectionFailed(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxConnectionFailed));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Recording state is sent as one VitraxRecordStatus operation, with the detail carried in
        /// RecordStatusEventArgs.
        /// </summary>
        private void AddRecordStatus(object sender, Brarenix.Musketeer.Shared.VitraxLib.RecordStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxRecordStatus));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This is the first BaseHlxNetworkMessage handler. Many of the handlers that follow take
        /// the same HLXDeviceEventArgs, so their messages can be told apart only by the
        /// HlxNetworkOperation value given here.
        /// </summary>
        private void AddPanelInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.PanelInformationReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Command responses arrive as HlxCommandResponseEventArgs and are tagged
        /// AcknowledgeReceived.
        /// </summary>
        private void AddAcknowledgeReceived(object sender, HlxCommandResponseEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AcknowledgeReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The args type is HlxWrongNumberEventArgs, while the operation is named
        /// WrongBlockReceived. Both names are used as they stand.
        /// </summary>
        private void AddWrongBlockReceived(object sender, HlxWrongNumberEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongBlockReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Automation configuration and automation key options, just below, share
        /// HLXDeviceEventArgs. Each keeps its own operation value.
        /// </summary>
        private void AddAutomationConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AutomationConfigurationReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        private void AddAutomationKeyOptionReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AutomationKeyOptionReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Enrolling uses the same wrapping as the configuration handlers around it.
        /// </summary>
        private void AddEnrollingReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EnrollingReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Global communication settings and GPRS settings, just below, arrive as separate events.
        /// Each produces its own message.
        /// </summary>
        private void AddGlobalCommunicationSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.GlobalCommunicationSettingsReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        private void AddGPRSSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.GPRSSettingsReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The installer code event is forwarded the same way, with no inspection of its args.
        /// </summary>
        private void AddInstallerCodeReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.InstallerCodeReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The messages configuration event is tagged MessagesConfigurationReceived.
        /// </summary>
        private void AddMessagesConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.MessagesConfigurationReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Zone information is forwarded as one message per raised event.
        /// </summary>
        private void AddZoneInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.ZoneInformationReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Security configuration follows the same pattern, with its own operation value.
        /// </summary>
        private void AddSecurityConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SecurityConfigurationReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Communication numbers and codes get one combined operation, not separate ones for
        /// numbers and codes.
        /// </summary>
        private void AddCommunicationNumbersAndCodesReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.CommunicationNumbersAndCodesReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }


        /// <summary>
        /// System status is wrapped like the configuration events, using HLXDeviceEventArgs.
        /// </summary>
        private void AddSystemStatusReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SystemStatusReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The RSSI reading, if any, stays inside the args. This handler does not read it.
        /// </summary>
        private void AddRSSIReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.RSSIReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The wrong-date condition becomes an ordinary HLX network message. Nothing in this
        /// handler treats it as an error.
        /// </summary>
        private void AddWrongDateReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongDateReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The end of an erase is reported under EraseEndedReceived.
        /// </summary>
        private void AddEraseEndedReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EraseEndedReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Search progress arrives as HlxSearchStatusEventArgs and is sent as SearchStatusChanged.
        /// </summary>
        private void AddSearchStatusChanged(object sender, HlxSearchStatusEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SearchStatusChanged));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The method name has an Hlx prefix, but the operation is
        /// HlxNetworkOperation.StatusChanged and the args are the plain StatusChangedEventArgs
        /// type.
        /// </summary>
        private void AddHlxStatusChanged(object sender, StatusChangedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.StatusChanged));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// TimeOutNowEventArgs is sent as TimeoutNow. The handler starts no timer and waits on
        /// nothing itself.
        /// </summary>
        private void AddHlxTimeoutNow(object sender, TimeOutNowEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.TimeoutNow));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The completion of a linked message is sent as LinkedMessageFinished, carrying
        /// HlxLinkedMessageFinishedEventArgs.
        /// </summary>
        private void AddHlxLinkedMessageFinished(object sender, HlxLinkedMessageFinishedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.LinkedMessageFinished));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The received events are wrapped as a single message per call, whatever the args contain.
        /// </summary>
        private void AddHlxEventsReceived(object sender, HlxEventsReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EventsReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This handler takes HLXDeviceEventArgs and sends WrongTypeDetected.
        /// </summary>
        private void AddHlxWrongTypeDetected(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongTypeDetected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The keep-alive status is forwarded under its own operation, KeepAliveStatusReceived.
        /// </summary>
        private void AddHlxKeepAliveStatusReceived(object sender, HlxKeepAliveStatusReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.KeepAliveStatusReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This is the last HLX handler. System bypass status uses
        /// HlxSystemBypassStatusReceivedEventArgs.
        /// </summary>
        private void AddSystemBypassStatusReceived(object sender, HlxSystemBypassStatusReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SystemBypassStatusReceived));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #region HikVision


        /// <summary>
        /// HikVision connection events become video-family messages. The HikVision command handled
        /// earlier becomes a client-family message instead.
        /// </summary>
        private void AddHikVisionConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionServerConnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// This pairs with AddHikVisionConnected, with only the operation value changed.
        /// </summary>
        private void AddHikVisionDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionServerDisconnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Motion start and motion stop, just below, are separate operations, so a consumer can
        /// tell them apart without reading the args.
        /// </summary>
        private void AddHikVisionMotionStart(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionMotionStart));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Motion stop is the second half of the HikVision motion pair.
        /// </summary>
        private void AddHikVisionMotionStop(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionMotionStop));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// The args type comes from the HikVisionLib namespace and is sent as
        /// HikVisionRecordStatusChanged.
        /// </summary>
        private void AddHikVisionRecordStatusChanged(object sender, Brarenix.Musketeer.Shared.HikVisionLib.HikVisionRecordStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionRecordStatusChanged));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        #endregion

        #region Dahua

        /// <summary>
        /// Dahua connection events are built as BaseVideoMessage, mirroring the HikVision section.
        /// </summary>
        private void AddDahuaConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaServerConnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This pairs with AddDahuaConnected, differing only in DahuaServerDisconnected.
        /// </summary>
        private void AddDahuaDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaServerDisconnected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// As in the HikVision section, motion start and stop are split into two handlers with
        /// distinct operations.
        /// </summary>
        private void AddDahuaMotionStart(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaMotionStart));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Motion stop is the second half of the Dahua motion pair.
        /// </summary>
        private void AddDahuaMotionStop(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaMotionStop));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// The args type is DhuaRecordStatusEventArgs from the DahuaCamera namespace, used as it
        /// stands. It is sent as DahuaRecordStatusChanged.
        /// </summary>
        private void AddDahuaRecordStatusChanged(object sender, Brarenix.Musketeer.Shared.DahuaCamera.DhuaRecordStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaRecordStatusChanged));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }


        #endregion

    }
}
