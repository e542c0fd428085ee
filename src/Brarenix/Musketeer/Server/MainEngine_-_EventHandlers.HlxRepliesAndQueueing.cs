/*
 * Relays HLX network events and queues client-driven operations for the server engine. Most HLX
 * handlers write a debug line and forward their arguments unchanged to the matching ServerRemoting
 * Fire method. A few do more first: status changes are saved to the database before clients are
 * told; received events are inserted and may trigger relay, output or camera actions through the
 * network's links; and a wrong-type panel is replaced by a panel of the other HLX class. Every
 * handler catches its own exceptions and only logs them, so a failure never reaches the raising
 * network. The ExMessages handlers wrap their input in a BaseClientMessage and pass it to Push.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Timers;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Data;



using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;




using System.Security.Cryptography;
namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        #region HLX

        private void OnEnrollingReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                // The log line reads args.Entity, so a null Entity throws before the Fire call
                // runs and the event is only logged as an error, not forwarded.
                RILCommonDebug.DBG("OnEnrollingReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxEnrollingReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        private void OnGlobalCommunicationSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnGlobalCommunicationSettingsReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxGlobalCommunicationSettingsReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnGPRSSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnGPRSSettingsReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxGPRSSettingsReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnInstallerCodeReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                // Here the description comes from the sender, which must be an HlxNetwork; any
                // other sender makes the cast throw, and the forward is skipped.
                RILCommonDebug.DBG("OnInstallerCodeReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxInstallerCodeReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnMessagesConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnMessagesConfigurationReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxMessagesConfigurationReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnZoneInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnZoneInformationReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxZoneInformationReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnSecurityConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnSecurityConfigurationReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxSecurityConfigurationReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnCommunicationNumbersAndCodesReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnCommunicationNumbersAndCodesReceived " + args.Entity.tDesc);

                ServerRemoting.FireHlxCommunicationNumbersAndCodesReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnSystemStatusReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnSystemStatusReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxSystemStatusReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnRSSIReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnRSSIReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxRSSIReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnWrongDateReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnWrongDateReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxWrongDateReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnEraseEndedReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnEraseEndedReceived " + ((HlxNetwork)sender).Info.tDesc);

                ServerRemoting.FireHlxEraseEndedReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnSearchStatusChanged(object sender, HlxSearchStatusEventArgs args)
        {
            try
            {
                // Baudrate and Status are logged together so each step of a search is recorded in
                // the debug log with the speed being tried.
                RILCommonDebug.DBG("OnSearchStatusChanged " + ((HlxNetwork)sender).Info.tDesc + " " + args.Baudrate.ToString() + " " + args.Status.ToString());

                ServerRemoting.FireHlxSearchStatusChanged(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxStatusChanged(object sender, StatusChangedEventArgs args)
        {
            try
            {
                // wStatus is stored as a number; casting it to eHlxStatus makes the log show the
                // status name instead of the raw value.
                RILCommonDebug.DBG("OnHlxStatusChanged " + ((HlxNetwork)sender).Info.tDesc + " " + ((eHlxStatus)args.Info.wStatus).ToString());

                // The new status is saved before clients are notified, so an exception from the
                // update also stops the notification and SendSystemStatus.
                DB.Instance.UpdateHlxPanelInfoStatus((AbstractHlxPanelInfo)args.Info);

                // Clients receive a new HLXDeviceEventArgs tagged HlxStatusChanged that carries
                // the updated panel info, not the StatusChangedEventArgs raised by the network.
                ServerRemoting.FireHlxStatusChanged(new HLXDeviceEventArgs(eHlxCommands.HlxStatusChanged, args.Info, null));

                // SendSystemStatus runs after every successful status change and is skipped if
                // either earlier step throws.
                SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxTimeoutNow(object sender, TimeOutNowEventArgs args)
        {
            try
            {
                // Message may be null; the null-conditional call then yields null, which string
                // concatenation writes as nothing.
                RILCommonDebug.DBG("OnHlxTimeOutNow " + ((HlxNetwork)sender).Info.tDesc + " " + args.Message?.ToString());

                // The timeout is reported with the command and network id of the message that was
                // sent, so SentMessage must be a BaseHlxMessage or the cast throws and clients get
                // no timeout.
                ServerRemoting.FireHlxTimeOutNow(new HlxTimeoutEventArgs(((BaseHlxMessage)args.SentMessage).Command, args.SentMessage.NetworkId));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxLinkedMessageFinished(object sender, HlxLinkedMessageFinishedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxLinkedMessageFinished " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command.ToString() + " " + args.Success.ToString());

                ServerRemoting.FireHlxLinkedMessageFinished(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxEventsReceived(object sender, HlxEventsReceivedEventArgs args)
        {
            try
            {
                // The sender is cast once because its Links decide which follow-up actions the
                // received events trigger.
                var network = (HlxNetwork)sender;

                RILCommonDebug.DBG("OnHlxEventsReceived " + network.Info.tDesc + " " + args.Offset.ToString() + " " + args.Events.Length.ToString());

                // Only events the database reports as SavedNow are kept, so events already stored
                // drop out. With 5 received events of which 2 were stored earlier, insertedEvents
                // holds 3. ToArray runs the query once, so the loops below do not evaluate
                // InsertHlxEvent again.
                HlxEventInfo[] insertedEvents = DB.Instance.InsertHlxEvent(args.Events).Where(evt => evt.SavedNow).ToArray();

                // Pooled batches are filtered to new events and may trigger link actions; a
                // non-pooled batch is forwarded whole and never triggers actions, although it was
                // inserted above as well.
                if (args.Pooling)
                {
                    //send the inserted events to the clients 
                    if (insertedEvents.Length > 0)
                    {
                        // Replacing Events means clients see only the newly saved events, not the
                        // whole batch the panel sent.
                        args.Events = insertedEvents;

                        ServerRemoting.FireHlxEventsReceived(args);

                        // Each new event is matched against all links on its own, so one event can
                        // fire several actions and one link can fire once per matching event.
                        foreach (HlxEventInfo evt in insertedEvents)
                        {

                            // The lambda below captures evt1, the local copy of the current event.
                            HlxEventInfo evt1 = evt;
                            // A link applies only when its event type equals the event's type, it
                            // is enabled, and TimezoneChecker reports its time zone as active
                            // right now.
                            foreach (HLXACLinkInfo action in network.Links.Where(link =>
                                         link.eHlxEventTypeLink == evt1.EventType
                                         && link.bEnabled
                                         && TimezoneChecker.Instance.IsTimezoneNow(link.IdTimeZone)
                                    ))
                            {
                                // The panel is needed by the Relay and Output branches for its ID
                                // and IdHardware; if the lookup returns null, reading panel.ID
                                // throws and the outer catch abandons every remaining event and
                                // link of this batch.
                                BasePanelInfo panel = DB.Instance.GetPanelsById(action.PanelId);
                                switch (action.eHLXACLinkDestinType)
                                {
                                    case eHLXACLinkDestinationType.Relay:
                                        // Relay actions run only when the destination network is
                                        // registered; otherwise the link is skipped without any
                                        // log line.
                                        if (NetworksManager.Instance.IsNetworkExist(action.NetworkId))
                                        {
                                            var network2 = NetworksManager.Instance.GetNetwork(action.NetworkId);
                                            // One OpenDoor operation addresses the single
                                            // destination from the link, with the link's time and
                                            // operation code.
                                            ManualOperaionInfo info = new ManualOperaionInfo
                                            {
                                                IdPanel = panel.ID,
                                                ManualType = eManual.OpenDoor,
                                                dtTime = action.dtTime,
                                                iType = action.wOperation,
                                                arrId = new[] { action.DestinationId }
                                            };

                                            // The operation is queued on the destination network,
                                            // not on the network that raised the events, using the
                                            // panel's hardware id.
                                            network2.AddManualOperation(info, panel.IdHardware);
                                        }
                                        break;

                                    case eHLXACLinkDestinationType.Camera:
                                        // linkCopy refers to the same link as action and is used
                                        // for the destination, recording and link id values below.
                                        HLXACLinkInfo linkCopy = action;

                                        BaseEntityInfo cameraInfo = null;
                                        // Camera lookup depends on the camera type: Vitrax cameras
                                        // sit in a nested table keyed by server id and then
                                        // destination id, HikVision cameras must also be
                                        // connected, and Dahua cameras only need to be present.
                                        if (action.eCameraType == eCameraType.Vitrax &&
                                            dctVitrax.ContainsKey(action.ServerVitraxId) &&
                                            dctVitrax[action.ServerVitraxId][linkCopy.DestinationId] != null)
                                        {
                                            cameraInfo = dctVitrax[action.ServerVitraxId][linkCopy.DestinationId].Info;
                                        }
                                        else if (action.eCameraType == eCameraType.HikVision &&
                                                 dctHikVisionCameras.ContainsKey(linkCopy.DestinationId) &&
                                                dctHikVisionCameras[linkCopy.DestinationId].IsConnected)
                                        {
                                            cameraInfo = dctHikVisionCameras[linkCopy.DestinationId].Info;
                                        }
                                        else if (action.eCameraType == eCameraType.Dahua &&
                                                 dctDahuaCameras.ContainsKey(linkCopy.DestinationId))
                                        {
                                            cameraInfo = dctDahuaCameras[linkCopy.DestinationId].Info;
                                        }

                                        // When no camera matched, the link is skipped and clients
                                        // get no camera notification.
                                        if (cameraInfo != null)
                                        {
                                            CameraSnapshotsInfo snapshot = null;

                                            // Snapshot produces an image that goes out with the
                                            // notification; Recording starts a recording with the
                                            // link's dtVitraxRecording value and leaves snapshot
                                            // null, as does any other option.
                                            switch (action.eCameraPopupOption)
                                            {
                                                case eCameraPopupOption.Snapshot: snapshot = CreateSnapshot(evt, cameraInfo); break;
                                                case eCameraPopupOption.Recording: StartRecording(cameraInfo, linkCopy.dtVitraxRecording); break;
                                            }

                                            // Clients get the object returned by Clone of the
                                            // network's panel info rather than the live Info
                                            // object, together with the camera, the link, the
                                            // event, the snapshot and the video popup settings
                                            // looked up by link id.
                                            ServerRemoting.FireHlxCameraLinkReceived(new HlxCameraLinkEventArgs((AbstractHlxPanelInfo)network.Info.Clone(), cameraInfo, action, evt1, snapshot, DB.Instance.GetHLXACLinkVideoPopupInfoLinkId(linkCopy.ID)));
                                        }
                                        break;

                                    case eHLXACLinkDestinationType.Output:
                                        if (NetworksManager.Instance.IsNetworkExist(action.NetworkId))
                                        {
                                            var network2 = NetworksManager.Instance.GetNetwork(action.NetworkId);
                                            // Output links build the same kind of operation as
                                            // relay links but with SetActionState, so the
                                            // destination id is set to the link's operation code
                                            // for the link's time.
                                            ManualOperaionInfo info2 = new ManualOperaionInfo
                                            {
                                                IdPanel = panel.ID,
                                                ManualType = eManual.SetActionState,
                                                dtTime = action.dtTime,
                                                iType = action.wOperation,
                                                arrId = new[] { action.DestinationId }
                                            };

                                            network2.AddManualOperation(info2, panel.IdHardware);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-pooled events go to clients exactly as received, including events
                    // already in the database.
                    ServerRemoting.FireHlxEventsReceived(args);
                }
            }

            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnWrongTypeDetected(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                // Entity must be an HLX panel info; any other entity type makes this cast throw
                // and nothing is changed.
                AbstractHlxPanelInfo panel = (AbstractHlxPanelInfo)args.Entity;

                RILCommonDebug.DBG("OnWrongTypeDetected " + panel.tDesc + " " + panel.tFWVersion);

                // The old row is deleted before the replacement is inserted, so an exception from
                // the insert leaves the panel deleted, and the catch only logs it.
                DB.Instance.DeleteHlxPanelInfo(panel.ID);

                // Only the two classes are swapped: an HLX20 panel becomes an HLX40 panel, and
                // every other panel, HLX40 included, becomes an HLX20 panel.
                AbstractHlxPanelInfo newPanel = (panel is HLX20PanelInfo) ? (AbstractHlxPanelInfo)new HLX40PanelInfo() :
                                                           (AbstractHlxPanelInfo)new HLX20PanelInfo();

                // The replacement keeps the same ID and the connection, owner and date or time
                // format settings; any other field takes the new class's default.
                newPanel.ID = panel.ID;
                newPanel.tDesc = panel.tDesc;
                newPanel.iPort = panel.iPort;
                newPanel.iSpeed = panel.iSpeed;
                newPanel.wType = panel.wType;
                newPanel.wIp = panel.wIp;
                newPanel.tOwnerAddress = panel.tOwnerAddress;
                newPanel.tOwnerMobile = panel.tOwnerMobile;
                newPanel.tOwnerName = panel.tOwnerName;
                newPanel.tOwnerPhone = panel.tOwnerPhone;
                newPanel.eDateFormat = panel.eDateFormat;
                newPanel.eTimeFormat = panel.eTimeFormat;

                DB.Instance.InsertHlxPanelInfo(newPanel);

                // Clients are notified with the original args, whose Entity is still the old panel
                // object and not the newly inserted one.
                ServerRemoting.FireHlxWrongTypeDetected(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxKeepAliveStatusReceived(object sender, HlxKeepAliveStatusReceivedEventArgs args)
        {
            try
            {
                // The sender is cast only for the log line; a non-HlxNetwork sender makes the cast
                // throw and the status is not forwarded.
                var network = (HlxNetwork)sender;

                RILCommonDebug.DBG("OnHlxKeepAliveStatusReceived " + network.Info.tDesc);

                ServerRemoting.FireHlxKeepAliveStatusReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxSystemBypassStatusReceived(object sender, HlxSystemBypassStatusReceivedEventArgs args)
        {
            try
            {
                var network = (HlxNetwork)sender;

                // The log line says OnSystemBypassStatusReceived, so search the debug log by that
                // text and not by this handler's name.
                RILCommonDebug.DBG("OnSystemBypassStatusReceived " + network.Info.tDesc);

                ServerRemoting.FireHlxSystemBypassStatusReceived(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion
        #region ExMessages
        /// <summary>
        /// Client requests are not carried out here; the sender, arguments and a ServerOperation
        /// tag are wrapped in one BaseClientMessage and passed to Push, so only the tag tells the
        /// operations apart.
        /// </summary>
        private void AddPanelManualOperat(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.PanelManualOperation));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        /// <summary>
        /// Unlike the other queueing handlers this one takes HaspStatusEventArgs, which
        /// BaseClientMessage accepts as its argument just the same.
        /// </summary>
        private void AddHaspChanged(object sender, HaspStatusEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HaspChanged));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// A panel test request is queued tagged PanelTest with its arguments kept unchanged.
        /// </summary>
        private void AddPanelTest(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.PanelTest));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Manual extension searches are queued tagged SearchExtensionManual in the same way as the
        /// panel operations.
        /// </summary>
        private void AddSearchExtensionManualCmdToQueue(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.SearchExtensionManual));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Starting and stopping a panel search are queued as two separate messages, StartFindPanel
        /// and StopFindPanel, each with its own arguments.
        /// </summary>
        private void AddStartedFindPanel(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.StartFindPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void AddStoppedFindPanel(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.StopFindPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Door and input updates are queued with their entity arguments, tagged DoorsUpdated and
        /// InputsUpdated.
        /// </summary>
        private void AddDoorsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.DoorsUpdated));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void AddInputsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.InputsUpdated));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion 
    }
}
