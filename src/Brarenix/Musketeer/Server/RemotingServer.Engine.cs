/*
 * Wraps each engine-side event in a RemotingMessage tagged with its own EventType and hands it to
 * SendMessage, one line per method, with the args passed on as given. Callers pick the method that
 * fits their event, and the method fixes which EventType goes with which args. None of the
 * EventTypes used here is AccessEvent, Alarm or PanelStatus, the only ones
 * HandleEventNotification's switch acts on.
 */
using System;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The events the engine pushes to the clients beside those of CommServer: video, licence,
    /// TimeKeeper, system status and the answers of the HLX panels. Each goes to every registered
    /// client as a RemotingMessage of its own EventType.
    /// </summary>
    internal sealed partial class RemotingServer
    {
        /// <summary>
        /// Nothing in these methods checks that the args fit the EventType, so a new Fire method
        /// must pair its EventType with the args type meant for it; a mismatch still compiles.
        /// </summary>
        public void FireScheduledReportUpdated(ScheduledReportEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.ScheduledReportUpdated, args));
        }

        /// <summary>
        /// The args are wrapped as received, with no null check here.
        /// </summary>
        public void FireTKStatusChanged(TKStatusChangedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.TKStatusChanged, args));
        }

        /// <summary>
        /// Snapshots from video sources go out under SnapshotReceived, apart from the terminal
        /// snapshots sent by FireTerminalSnapshotMessage.
        /// </summary>
        public void FireSnapshotReceived(SnapshotReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.SnapshotReceived, args));
        }

        /// <summary>
        /// The licence status change goes to the clients as its own message type.
        /// </summary>
        public void FireHaspStatusChanged(HaspStatusEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HaspStatusChanged, args));
        }

        /// <summary>
        /// Takes plain EventArgs, so the compiler does not check the payload's type; only the
        /// EventType tells which kind of args the message holds.
        /// </summary>
        public void FireTerminalSnapshotMessage(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.TerminalSnapshotMessage, args));
        }

        public void FireMotionStatus(MotionStatusReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.MotionStatus, args));
        }

        public void FireRecordStatus(RecordStatusReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.RecordStatus, args));
        }

        /// <summary>
        /// This and most of the HLX answer methods below take plain EventArgs, so the type of the
        /// payload is set only by what the caller passes.
        /// </summary>
        public void FireHlxPanelInformationReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxPanelInformationReceived, args));
        }

        public void FireHlxAcknowledgeReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxAcknowledgeReceived, args));
        }

        /// <summary>
        /// One of the few HLX methods with a typed args parameter, so callers can only pass
        /// HlxWrongNumberEventArgs here.
        /// </summary>
        public void FireHlxWrongBlockReceived(HlxWrongNumberEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxWrongBlockReceived, args));
        }

        /// <summary>
        /// Each kind of HLX configuration answer has its own EventType rather than one shared type,
        /// so adding a new answer needs both a new EventType value and a new method.
        /// </summary>
        public void FireHlxAutomationConfigurationReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxAutomationConfigurationReceived, args));
        }

        public void FireHlxAutomationKeyOptionReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxAutomationKeyOptionReceived, args));
        }

        public void FireHlxEnrollingReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxEnrollingReceived, args));
        }

        public void FireHlxGlobalCommunicationSettingsReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxGlobalCommunicationSettingsReceived, args));
        }

        public void FireHlxGPRSSettingsReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxGPRSSettingsReceived, args));
        }

        public void FireHlxInstallerCodeReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxInstallerCodeReceived, args));
        }

        public void FireHlxMessagesConfigurationReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxMessagesConfigurationReceived, args));
        }

        public void FireHlxZoneInformationReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxZoneInformationReceived, args));
        }

        public void FireHlxSecurityConfigurationReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxSecurityConfigurationReceived, args));
        }

        public void FireHlxCommunicationNumbersAndCodesReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxCommunicationNumbersAndCodesReceived, args));
        }

        public void FireHlxSystemStatusReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxSystemStatusReceived, args));
        }

        /// <summary>
        /// The RSSI answer is sent like the other HLX answers, as an EventArgs wrapped with its own
        /// EventType.
        /// </summary>
        public void FireHlxRSSIReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxRSSIReceived, args));
        }

        public void FireHlxWrongDateReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxWrongDateReceived, args));
        }

        public void FireHlxEraseEndedReceived(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxEraseEndedReceived, args));
        }

        /// <summary>
        /// Search status, device status and timeout below use typed args, unlike the configuration
        /// answers above.
        /// </summary>
        public void FireHlxSearchStatusChanged(HlxSearchStatusEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxSearchStatusChanged, args));
        }

        public void FireHlxStatusChanged(HLXDeviceEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxStatusChanged, args));
        }

        /// <summary>
        /// Uses HlxTimeoutEventArgs; whatever the caller puts in it goes out unchanged.
        /// </summary>
        public void FireHlxTimeOutNow(HlxTimeoutEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxTimeOutNow, args));
        }

        public void FireHlxLinkedMessageFinished(HlxLinkedMessageFinishedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxLinkedMessageFinished, args));
        }

        public void FireHlxEventsReceived(HlxEventsReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxEventsReceived, args));
        }

        public void FireHlxCameraLinkReceived(HlxCameraLinkEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxCameraLinkReceived, args));
        }

        /// <summary>
        /// Like the other plain-EventArgs HLX methods, the payload's type is not fixed here.
        /// </summary>
        public void FireHlxWrongTypeDetected(EventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxWrongTypeDetected, args));
        }

        /// <summary>
        /// Keep-alive and bypass status use their own typed args.
        /// </summary>
        public void FireHlxKeepAliveStatusReceived(HlxKeepAliveStatusReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxKeepAliveStatusReceived, args));
        }

        public void FireHlxSystemBypassStatusReceived(HlxSystemBypassStatusReceivedEventArgs args)
        {
            SendMessage(new RemotingMessage(EventType.HlxSystemBypassStatusReceived, args));
        }

        /// <summary>
        /// The only method here that builds its own args, from the download count and the network,
        /// panel and HLX panel arrays the caller passes.
        /// </summary>
        public void FireSystemStatus(int downloads, int[] networks, int[] panels, int[] hlxPanels)
        {
            // The arrays go to the SystemStatusEventArgs constructor as given; nothing here checks
            // them for null or length.
            SendMessage(new RemotingMessage(EventType.SystemStatus, new SystemStatusEventArgs(downloads, networks, panels, hlxPanels)));
        }
    }
}
