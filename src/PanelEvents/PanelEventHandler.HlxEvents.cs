/*
 * Handles events raised by HLX network objects and forwards them to the event hub. Some handlers
 * also write to the server database or queue work on other panel channels. Every handler follows
 * the same shape: write a debug line, perform any side effects, then fire the matching hub event,
 * catching any exception and handing it to RILCommonDebug.ErrorLog. Several handlers first check a
 * CryptoHelper.IsEnabled flag; some return early when it is set and others run only when it is
 * set. The events handler stores incoming events, keeps only the newly saved ones, and applies
 * link rules that queue APB manual operations or trigger camera snapshots and recordings. The
 * relay and HASP handlers at the end wrap their sender and arguments in a
 * SourceNotificationMessage and pass it to PostMessage.
 */
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.VitraxLib;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using Resources;
using ModemSupport;
using Licensing3;
using EventNotifications;
using EventCodes;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		//********************************************************************************************************************
		//********************************************************************************************************************
		//*** Methods
		//********************************************************************************************************************
		//********************************************************************************************************************
		#region Methods
        //********************************************************************************************************************
        /// <summary>
        /// Event to nofify that a status message was received.
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        private void OnHlxRssiReceived(object b, HLXDeviceEventArgs c)
        {
            try
            {
                // The sender is cast to HlxNetwork only to read its description for the log. A
                // sender of another type throws InvalidCastException, which the catch logs, and
                // the hub event below is then not fired.
                RILCommonDebug.DBG(CryptoHelper.LookupString(69552) + ((HlxNetwork)b).Info.tDesc, false, CryptoHelper.LookupString(69586), CryptoHelper.LookupString(60434));
                // The arguments go to the hub unchanged, so listeners receive the same
                // HLXDeviceEventArgs instance the network raised.
                GetEventHub().FireHlxRSSIReceived(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(69586), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to nofify that a wrong date/time message was received.
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        private void OnHlxWrongDateReceived(object b, HLXDeviceEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(69618) + ((HlxNetwork)b).Info.tDesc, false, CryptoHelper.LookupString(69662), CryptoHelper.LookupString(60434));
                // Same pattern as the RSSI handler: log with the network description, then forward
                // the unchanged arguments.
                GetEventHub().FireHlxWrongDateReceived(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(69662), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to nofify that an ClearConfigurationEndResp or BypassCommandResp message was received.
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        private void OnHlxEraseEndedReceived(object b, HLXDeviceEventArgs c)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(69704) + ((HlxNetwork)b).Info.tDesc, false, CryptoHelper.LookupString(69750), CryptoHelper.LookupString(60434));
                // No database work happens here; the hub event alone carries this notification
                // onward.
                GetEventHub().FireHlxEraseEndedReceived(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(69750), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to nofify that a host status search has completed.
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        void OnHlxSearchStatusChanged(object b, HlxSearchStatusEventArgs c)
        {
            // When this check returns true the handler does nothing, not even logging. The status
            // and timeout handlers use the opposite sense and run only when their check returns
            // true.
            if (CryptoHelper.IsEnabled(644)) return;
            try
            {
                // The log line joins the network description, baud rate and search status with the
                // same separator string used throughout these handlers.
                RILCommonDebug.DBG(CryptoHelper.LookupString(69794) +
                    ((HlxNetwork)b).Info.tDesc + CryptoHelper.LookupString(3388) +
                    c.Baudrate + CryptoHelper.LookupString(3388) +
                    c.Status, false, CryptoHelper.LookupString(69842), CryptoHelper.LookupString(60434));
                GetEventHub().FireHlxSearchStatusChanged(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(69842), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to nofify that a status message was received.
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        private void OnHlxStatusChanged(object b, StatusChangedEventArgs c)
        {
            // The whole body, including the database update, is skipped when this check returns
            // false.
            if (CryptoHelper.IsEnabled(648))
            {
                try
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(69888) +
                        ((HlxNetwork)b).Info.tDesc + CryptoHelper.LookupString(3388) +
                        (eHlxStatus)c.Info.wStatus, false, CryptoHelper.LookupString(69930), CryptoHelper.LookupString(60434));
                    // The stored panel status is written from c.Info first, so the hub event and
                    // RefreshSystemStatus both run after the new status has been saved.
                    ServerDatabase.Instance.UpdateHlxPanelInfoStatus(c.Info);
                    // Listeners receive a new HLXDeviceEventArgs built from the DisplayDummyData
                    // command, the panel info and a null third argument, not the
                    // StatusChangedEventArgs that arrived.
                    GetEventHub().FireHlxStatusChanged(new HLXDeviceEventArgs(eHlxCommands.DisplayDummyData, c.Info, null));
                    // Runs only if the database update and the hub event did not throw; an
                    // exception in either skips the refresh.
                    RefreshSystemStatus();
                }
                catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(69930), CryptoHelper.LookupString(60434)); }
            }
        }

        /// <summary>
        /// TImeout event
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        void OnHlxTimeOutNow(object b, TimeOutNowEventArgs c)
        {
            if (CryptoHelper.IsEnabled(652))
            {
                try
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(69970) + ((HlxNetwork)b).Info.tDesc + CryptoHelper.LookupString(3388) + c.GetMessage(), false, CryptoHelper.LookupString(70006), CryptoHelper.LookupString(60434));
                    // The message is cast to BaseHlxMessage to read its Command. The hub gets a
                    // new HlxTimeoutEventArgs carrying that command and the message's NetworkId. A
                    // message of another type throws here and is logged by the catch.
                    GetEventHub().FireHlxTimeOutNow(new HlxTimeoutEventArgs(((BaseHlxMessage)c.GetMessage()).Command, c.GetMessage().NetworkId));
                }
                catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70006), CryptoHelper.LookupString(60434)); }
            }
        }

        /// <summary>
        /// Event to notify that a linked message has finished
        /// </summary>
        void OnHlxLinkedMessageFinished(object b, HlxLinkedMessageFinishedEventArgs c)
        {
            // Returns without logging or firing when the check is true.
            if (CryptoHelper.IsEnabled(656)) return;
            try
            {
                // Besides the network description, the log records the command and whether the
                // linked message succeeded.
                RILCommonDebug.DBG(CryptoHelper.LookupString(70040) + ((HlxNetwork)b).Info.tDesc + CryptoHelper.LookupString(3388) + c.Command + CryptoHelper.LookupString(3388) + c.Success.ToString(), false, CryptoHelper.LookupString(70098), CryptoHelper.LookupString(60434));
                GetEventHub().FireHlxLinkedMessageFinished(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70098), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to insert the events
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        private void OnHlxEventsReceived(object b, HlxEventsReceivedEventArgs c)
        {
            // When this check returns true, incoming events are neither stored nor forwarded.
            if (CryptoHelper.IsEnabled(660)) return;
            try
            {
                HlxNetwork n = (HlxNetwork)b;
                RILCommonDebug.DBG(CryptoHelper.LookupString(70154) + ((HlxNetwork)b).Info.tDesc + CryptoHelper.LookupString(3388) + c.Offset + CryptoHelper.LookupString(3388) + c.Events.Length, false, CryptoHelper.LookupString(70198), CryptoHelper.LookupString(60434));
                // Every event is passed to InsertHlxEvent whether or not polling is set, and the
                // Where keeps only entries flagged SavedNow. For example, if five events arrive
                // and two come back flagged SavedNow, hlxEvents holds those two.
                HlxEventInfo[] hlxEvents = ServerDatabase.Instance.InsertHlxEvent(c.Events).Where(evt => evt.SavedNow).ToArray();
                // In polling mode, listeners see only the newly saved events and link rules are
                // applied. Otherwise the arguments are forwarded with every event that arrived.
                if (c.Pooling)
                {
                    // If nothing was newly saved, no hub event fires and no link rule runs for
                    // this batch.
                    if (hlxEvents.Length > 0)
                    {
                        // The arguments object is changed in place, so the hub and any later
                        // reader of c see only the filtered events.
                        c.Events = hlxEvents;
                        GetEventHub().FireHlxEventsReceived(c);
                        foreach (HlxEventInfo hlxEvt in hlxEvents)
                        {
                            // A link applies only when all four of its event and status words
                            // equal the event's. For instance, an event with evtLow 3, evtHigh 0,
                            // statusLow 1 and statusHigh 0 matches a link with exactly those four
                            // values, but not one that differs in any word. One event may match
                            // several links, and each match is processed.
                            foreach (HLXACLinkInfo linked in n.Links.Where(link => link.wEvtLow == hlxEvt.evtLow && link.wEvtHigh == hlxEvt.evtHigh && link.wStatusLow == hlxEvt.statusLow && link.wStatusHigh == hlxEvt.statusHigh))
                            {
                                // The panel record is found by the link's PanelId; its ID and
                                // IdHardware are used by both APB branches.
                                BasePanelInfo p = ServerDatabase.Instance.GetPanelsById(linked.PanelId);
                                switch (linked.eHLXACLinkDestinType)
                                {
                                    case eHLXACLinkDestinationType.hlxACLNK_APBController:
                                        // A manual operation is queued only if the link's network
                                        // already has a panel channel; otherwise this link is
                                        // skipped without any log.
                                        if (NetworksManager.Instance.HlxChannel_PanelChannelExistent(linked.NetworkId))
                                        {
                                            IPanelNetwork chan = NetworksManager.Instance.FindConnection(linked.NetworkId);
                                            // The operation targets a single destination id, takes
                                            // its time and operation code from the link, and is
                                            // typed APB. The group branch below builds the same
                                            // object with APBGROUP_STATUS instead.
                                            ManualOperaionInfo mo = new ManualOperaionInfo();
                                            mo.IdPanel = p.ID;
                                            mo.ManualType = eManual.APB;
                                            mo.dtTime = linked.dtTime;
                                            mo.iType = (int)linked.wOperation;
                                            mo.arrId = new[] { linked.DestinationId };
                                            chan.AddManualOperation(mo, p.IdHardware);
                                        }
                                        break;
                                    case eHLXACLinkDestinationType.hlxACLNK_LinkCamera:
                                        HLXACLinkInfo _tempLinked = linked;
                                        BaseEntityInfo camera = null;
                                        // Each camera type has its own lookup. The server-keyed
                                        // branch needs the server present and a non-null entry for
                                        // the destination id. The second branch also requires the
                                        // camera to be connected, and the third only needs the id
                                        // to be present. Any other type, or a failed check, leaves
                                        // camera null, so the link produces nothing.
                                        if (linked.eCameraType == eCameraType.Vitrax && vitraxServers.ContainsKey(linked.ServerVitraxId) && vitraxServers[linked.ServerVitraxId][_tempLinked.DestinationId] != null)
                                        {
                                            camera = vitraxServers[linked.ServerVitraxId][_tempLinked.DestinationId].Info;
                                        }
                                        else if (linked.eCameraType == eCameraType.HikVision && hikVisionCameras.ContainsKey(_tempLinked.DestinationId) && hikVisionCameras[_tempLinked.DestinationId].IsConnected)
                                        {
                                            camera = hikVisionCameras[_tempLinked.DestinationId].Info;
                                        }
                                        else if (linked.eCameraType == eCameraType.Dahua && dahuaCameras.ContainsKey(_tempLinked.DestinationId))
                                        {
                                            camera = dahuaCameras[_tempLinked.DestinationId].Info;
                                        }
                                        if (camera != null)
                                        {
                                            CameraSnapshotsInfo c1 = null;
                                            // A snapshot is taken only for SnapshotFromEvent. The
                                            // recording option starts a recording at the link's
                                            // stored time and leaves c1 null, as does any other
                                            // option.
                                            switch (linked.eCameraPopupOption)
                                            {
                                                case eCameraPopupOption.SnapshotFromEvent: c1 = TakeCameraSnapshot(hlxEvt, camera); break;
                                                case eCameraPopupOption.VideoFromRecordingDateTime: StartCameraRecording(camera, _tempLinked.dtVitraxRecording); break;
                                            }
                                            // The hub gets a clone of the network's panel info
                                            // rather than the live object. The clone travels with
                                            // the camera, the link, the event, the snapshot if
                                            // any, and the video popup info looked up by link ID.
                                            GetEventHub().FireHlxCameraLinkReceived(new HlxCameraLinkEventArgs((AbstractHlxPanelInfo)((BaseEntityInfo)n.Info).Clone(), camera, linked, hlxEvt, c1, ServerDatabase.Instance.GetHLXACLinkVideoPopupInfoLinkId(_tempLinked.ID)));
                                        }
                                        break;
                                    case eHLXACLinkDestinationType.hlxACLNK_APBGroup:
                                        // Same guard as the APB controller branch: without an
                                        // existing channel for the network, the link is ignored.
                                        if (NetworksManager.Instance.HlxChannel_PanelChannelExistent(linked.NetworkId))
                                        {
                                            IPanelNetwork chan = NetworksManager.Instance.FindConnection(linked.NetworkId);
                                            ManualOperaionInfo mo = new ManualOperaionInfo();
                                            mo.IdPanel = p.ID;
                                            mo.ManualType = eManual.APBGROUP_STATUS;
                                            mo.dtTime = linked.dtTime;
                                            mo.iType = (int)linked.wOperation;
                                            mo.arrId = new[] { linked.DestinationId };
                                            chan.AddManualOperation(mo, p.IdHardware);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without polling, the hub receives the original arguments, including events
                    // that InsertHlxEvent did not flag as newly saved.
                    GetEventHub().FireHlxEventsReceived(c);
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70198), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to indicate that a wrong type message was received
        /// </summary>
        /// <param name="b">Network object where the status message was received.</param>
        /// <param name="c"> Contains the message that was received.</param>
        void OnHlxWrongTypeDetected(object b, HLXDeviceEventArgs c)
        {
            // When this check returns true, the stored panel record is left unchanged.
            if (CryptoHelper.IsEnabled(664)) return;
            try
            {
                // The panel comes from c.Entity rather than from the sender, so this handler never
                // casts b.
                AbstractHlxPanelInfo HlxPanel = (AbstractHlxPanelInfo)c.Entity;
                RILCommonDebug.DBG(CryptoHelper.LookupString(70240) + HlxPanel.tDesc + CryptoHelper.LookupString(3388) + HlxPanel.tFWVersion, false, CryptoHelper.LookupString(70284), CryptoHelper.LookupString(60434));
                // The existing record is deleted before the replacement, which reuses the same ID,
                // is inserted below.
                ServerDatabase.Instance.DeleteHlxPanelInfo(HlxPanel.ID);
                // The replacement is the other model. An HLX20 record becomes HLX40, and any other
                // subtype, HLX40 included, becomes HLX20.
                AbstractHlxPanelInfo oHlxPanel = (HlxPanel is HLX20PanelInfo) ? (AbstractHlxPanelInfo)new HLX40PanelInfo() : new HLX20PanelInfo();
                // Only these identity, connection, owner and format fields carry over. Every other
                // property, such as the firmware version logged above, keeps the new object's
                // default.
                oHlxPanel.ID = HlxPanel.ID;
                oHlxPanel.tDesc = HlxPanel.tDesc;
                oHlxPanel.iPort = HlxPanel.iPort;
                oHlxPanel.iSpeed = HlxPanel.iSpeed;
                oHlxPanel.wType = HlxPanel.wType;
                oHlxPanel.wIp = HlxPanel.wIp;
                oHlxPanel.tOwnerAddress = HlxPanel.tOwnerAddress;
                oHlxPanel.tOwnerMobile = HlxPanel.tOwnerMobile;
                oHlxPanel.tOwnerName = HlxPanel.tOwnerName;
                oHlxPanel.tOwnerPhone = HlxPanel.tOwnerPhone;
                oHlxPanel.eDateFormat = HlxPanel.eDateFormat;
                oHlxPanel.eTimeFormat = HlxPanel.eTimeFormat;
                ServerDatabase.Instance.InsertHlxPanelInfo(oHlxPanel);
                // Listeners are notified only after the replacement record has been inserted.
                GetEventHub().FireHlxWrongTypeDetected(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70284), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Event to notify that a keepalive status message process has finished
        /// </summary>
        void OnHlxKeepAliveStatusReceived(object b, HlxKeepAliveStatusReceivedEventArgs c)
        {
            try
            {
                HlxNetwork n = (HlxNetwork)b;
                RILCommonDebug.DBG(CryptoHelper.LookupString(70326) + ((HlxNetwork)b).Info.tDesc, false, CryptoHelper.LookupString(70388), CryptoHelper.LookupString(60434));
                // Forwards the keepalive arguments unchanged after logging the network
                // description.
                GetEventHub().FireHlxKeepAliveStatusReceived(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70388), CryptoHelper.LookupString(60434)); }
        }


        /// <summary>
        /// Event to notify that a h_SystemBypassStatusReceived message process has finished
        /// </summary>
        void OnHlxSystemBypassStatusReceived(object b, HlxSystemBypassStatusReceivedEventArgs c)
        {
            try
            {
                HlxNetwork n = (HlxNetwork)b;
                RILCommonDebug.DBG(CryptoHelper.LookupString(70448) + ((HlxNetwork)b).Info.tDesc, false, CryptoHelper.LookupString(70510), CryptoHelper.LookupString(60434));
                // Forwards the bypass status arguments unchanged after logging the network
                // description.
                GetEventHub().FireHlxSystemBypassStatusReceived(c);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70510), CryptoHelper.LookupString(60434)); }
        }

        /// <summary>
        /// Each relay below wraps the sender and arguments in a SourceNotificationMessage tagged
        /// with a fixed EventCode and passes it to PostMessage. No hub event is fired here, and any
        /// exception is passed to ErrorLog with a looked-up string specific to that method.
        /// </summary>
        void RelayPanelManualOperation(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_1EntityInserted)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70576), CryptoHelper.LookupString(70620)); }
        }
        /// <summary>
        /// HASP status arguments take the same PostMessage route as the entity relays, with their
        /// own event code.
        /// </summary>
        void OnHaspStatusReceived(object b, HaspStatusEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_1HASPStatusChanged)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70756), CryptoHelper.LookupString(70620)); }
        }
        void RelayPanelTest(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_1EntityUpdated)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70788), CryptoHelper.LookupString(70620)); }
        }
        void RelaySearchExtensionManual(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_1EntityDeleted)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70816), CryptoHelper.LookupString(70620)); }
        }
        void RelayStartedFindPanel(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_1EntityRestored)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70888), CryptoHelper.LookupString(70620)); }
        }
        void RelayStoppedFindPanel(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_2EntityInserted)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70930), CryptoHelper.LookupString(70620)); }
        }
        void RelayDoorsUpdated(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_2EntityUpdated)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(70972), CryptoHelper.LookupString(70620)); }
        }
        void RelayInputsUpdated(object b, EntityEventArgs c)
        {
            try { PostMessage(new SourceNotificationMessage(b, c, EventCode.VitraxServer_2EntityDeleted)); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(71006), CryptoHelper.LookupString(70620)); }
        }
        #endregion Methods

    }
}
