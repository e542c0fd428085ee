/*
 * Runs the AC825 network's polling pass and its shutdown paths. Each pass checks whether the
 * network is enabled and connected, restores the network status, refreshes time and panel slots on
 * a timer and loads downloads. It then snapshots the panel controllers and drains each
 * controller's queue under locks. When a queue is empty it builds a status or antipassback
 * message, unrolls linked messages one sub-message per iteration, sends them through SendMessage
 * and handles send failures and firmware acknowledgements. State shared across passes includes
 * configurationPending, PendingRequestCount, the shared ticket, panelHandlers and the base panel
 * info map. Disable and StopPooling stop the listener, and Disable also disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HwInfo;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.Transports;
using RoslareSystemEventArgs;
using Brarenix.Musketeer.Shared.DAL;
using Metrics;
using Brarenix.Musketeer.Server;
using AccessControlNetworks;
using PanelEvents;
using Resources;
using EchoTest;

namespace Ac825Panels
{
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Main polling routine
        /// </summary>
        protected override void Pooling()
        {
            // The whole pass is gated on CryptoHelper.IsEnabled(60). When it returns false, the
            // method returns without touching any state.
            if (CryptoHelper.IsEnabled(60))
            {
                // This outer catch logs anything thrown by the pre-send steps, such as status
                // restore, time update or database downloads, so one failed pass does not escape
                // the polling caller.
                try
                {
                    int iNoEventsCounter = 0;
                    //! If we are disabled...
                    if (Enabled == false)
                    {
                        // A disabled network disconnects, stops listening and is marked
                        // disconnected, and no messages are sent in this pass.
                        Disable();
                        return;
                    }

                    // While disconnected, configurationPending is set so that the
                    // configuration-mode check further down runs on the first connected pass. The
                    // pass then returns without sending.
                    if (Connected == false)
                    {
                        configurationPending = true;
                        // Only a pending-request count above 10 marks the network offline. For
                        // example, a count of 11 sets networkOffline and resets the count to 0, so
                        // the next ten or fewer pending requests leave the status alone.
                        if (PendingRequestCount > 10)
                        {
                            Info.wStatus = (byte)eNetworkStatus.networkOffline;
                            PendingRequestCount = 0;
                        }
                        return;
                    }

                    // Only the comm-failure and offline statuses trigger RestorePanelsOnline. Any
                    // other network status passes through unchanged.
                    switch ((eNetworkStatus)Info.wStatus)
                    {
                        case eNetworkStatus.networkComFailureStatus:
                        case eNetworkStatus.networkOffline:
                            RestorePanelsOnline();
                            break;
                    }
                    // Any connected pass clears the pending-request count, so the offline
                    // threshold above counts only requests made while disconnected.
                    PendingRequestCount = 0;

                    // Configuration mode is entered only when all three hold: the pass follows a
                    // disconnected one, a stop was requested, and the database has downloads for
                    // this network ID. configurationPending is cleared right after, whatever the
                    // outcome, so the check runs once per reconnect.
                    if (PanelEventHandler.GetInstance().GetStopRequested() && configurationPending
                        && ServerDatabase.Instance.GetDownloadsExistsByNetwork(Info.ID))
                    {
                        AddConfigurationModeAC825(true);
                    }
                    configurationPending = false;


                    // Once more than UPDATE_TIME_PERIOD has passed since dLastTimeUpdate, the
                    // panels' time is synced. Slots are then updated only for controllers that are
                    // ready for firmware and are AC825, either by their info type or by wACType.
                    if (DateTime.Now - dLastTimeUpdate > UPDATE_TIME_PERIOD)
                    {
                        UpdateTimeDate();
                        UpdatePanelSlots(GetPanelsById().Values.Where(p => p.IsReadyForFirmware() && (p.Info is Ac825PanelInfo || p.Info.wACType == eACType.ac825)).ToArray());
                    }

                    // Database downloads are processed on every connected pass, before the send
                    // phase takes objPoolingLock.
                    DownloadsFromDatabase();

                    BaseAc825ProtocolMessage message = null;
                    // objPoolingLock covers the whole send phase. PanelPoolingLock is held only
                    // while panelHandlers is refilled from the panel dictionary, and the foreach
                    // then walks that copied list.
                    lock (objPoolingLock)
                    {
                        try
                        {
                            lock (PanelPoolingLock)
                            {
                                panelHandlers.Clear();
                                panelHandlers.AddRange(GetPanelsById().Values);
                            }

                            // Panel messages and IO-expander messages are prepared after the
                            // snapshot and before any controller's queue is drained.
                            ProcessPanelMessages();
                            CreateSendMessagesForIoExpanders();
                            foreach (var currEntityToBePooled in panelHandlers)
                            {
                                // Each controller has its own try, so an exception in one panel is
                                // logged and the next panel in panelHandlers is still polled.
                                try
                                {
                                    bool messageSentSuccessfully = false;
                                    bool stopSending = false;
                                    // The loop ends when the queue is empty and
                                    // messageSentSuccessfully is true, or through stopSending, a
                                    // break or a return. For a controller with an empty queue, the
                                    // first iteration sets the flag, sends one generated status or
                                    // antipassback message, and the condition then fails.
                                    while (currEntityToBePooled.GetQueueCount() > 0 || !messageSentSuccessfully)
                                    {
                                        if (stopSending)
                                        {
                                            break;
                                        }
                                        //! If we are disabled...
                                        if (Enabled == false)
                                        {
                                            Disable();
                                            return;
                                        }

                                        // The controller's locker is held for a whole iteration,
                                        // including the send. If the controller reports busy, the
                                        // iteration does nothing and the while condition is tested
                                        // again.
                                        lock (currEntityToBePooled.GetLocker())
                                        {
                                            if (!currEntityToBePooled.IsBusy())
                                            {
                                                // A requested download reopens the connection. If
                                                // OpenConnection fails, the whole pass returns while
                                                // the request flag is still set, so the next pass
                                                // tries the reopen again.
                                                if (currEntityToBePooled.IsDownloadRequested())
                                                {
                                                    CloseConnection();

                                                    if (OpenConnection() == false)
                                                        return;

                                                    currEntityToBePooled.SetDownloadRequested(false);

                                                    // The configuration-mode check is repeated here for
                                                    // AC825 panels after a reconnect. It needs the same
                                                    // stop request and pending database downloads as the
                                                    // check made at the start of the pass.
                                                    if (PanelEventHandler.GetInstance().GetStopRequested() && currEntityToBePooled.BaseInfo is Ac825PanelInfo && ServerDatabase.Instance.GetDownloadsExistsByNetwork(Info.ID))
                                                    {
                                                        AddConfigurationModeAC825(true);
                                                    }
                                                }
                                                // An empty queue at this point lets the while
                                                // condition end the loop after this iteration,
                                                // unless more messages are queued in the meantime.
                                                if (currEntityToBePooled.GetQueueCount() == 0)
                                                {
                                                    messageSentSuccessfully = true;
                                                }

                                                //! Get the next message to send...
                                                message = currEntityToBePooled.PeekMessage();

                                                // With no shared ticket, and a message that is null
                                                // or not BaseTicket, a panel in
                                                // statusForceFirmwareDownload2 ends the entire pass,
                                                // not just this panel. Later panels in the snapshot
                                                // are not polled until the next pass.
                                                if (ticket == null && (message == null || !message.BaseTicket))
                                                {
                                                    #region Status special messages
                                                    switch ((ePanelStatus)currEntityToBePooled.Info.wStatus)
                                                    {
                                                        case ePanelStatus.statusForceFirmwareDownload2:
                                                            {
                                                                return;
                                                            }
                                                        default:
                                                            break;
                                                    }

                                                    #endregion
                                                }


                                                /// Build message
                                                LinkedMessage cmsg = null;
                                                // The antipassback slots taken below are kept in
                                                // this variable so that a failed send can return
                                                // them to the controller.
                                                GlobalAntipUserSlotInfo[] antipassback = null;
                                                #region If Single message
                                                // A null message means the queue is empty. A panel
                                                // that is not in statusPoolEvents gets no generated
                                                // message. If its current message is a
                                                // FirmwareStartMessage, that message is moved to the
                                                // network-level queue through the base-class
                                                // AddMessage, the current message is cleared and a
                                                // message form is recorded in the database. The
                                                // break then leaves this panel's loop.
                                                if (message == null)
                                                {
                                                    if ((ePanelStatus)currEntityToBePooled.Info.wStatus != ePanelStatus.statusPoolEvents)
                                                    {
                                                        if (currEntityToBePooled.GetCurrentMessage2() != null && currEntityToBePooled.GetCurrentMessage2() is FirmwareStartMessage)
                                                        {
                                                            ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(currEntityToBePooled.GetCurrentMessage2());
                                                            currEntityToBePooled.SetCurrentMessage(null);
                                                            ServerDatabase.Instance.InsertMessageForm(Strings.strDownloading + CryptoHelper.LookupString(3388)
                                                                + Strings.strFirmware, Strings.GetEngByName("strFirmwareUpdateSuccess")
                                                                + CryptoHelper.LookupString(3388) + Strings.GetEngByName("strFailedToUpdate"),
                                                                "", "", currEntityToBePooled.BaseInfo.tDesc,
                                                                currEntityToBePooled.BaseInfo.tDesc, currEntityToBePooled.BaseInfo.ID,
                                                                ServerRoot.CompanySolution.tSoftwareName, 0,
                                                                "", "", "");
                                                        }
                                                        break;
                                                    }
                                                    // With SaveStatus set, only the controller whose
                                                    // IdHardware equals IdHardware825 gets a
                                                    // StatusRequestMessage, and other controllers keep a
                                                    // null message. Without SaveStatus, the
                                                    // IdHardware825 entry is looked up by indexer, and
                                                    // ValidatePanelReady runs only when that panel's
                                                    // version is OK and it is polling events.
                                                    if (currEntityToBePooled.SaveStatus)
                                                    {
                                                        if (currEntityToBePooled.Info.IdHardware == Ac825PanelInfo.IdHardware825)
                                                        {
                                                            message = new StatusRequestMessage(0, Info.ID,
                                                                                               currEntityToBePooled.Info.IdHardware);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        BasePanelInfo panelInfo = GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info;
                                                        if (panelInfo.bVersionOK && panelInfo.wStatus == (int)ePanelStatus.statusPoolEvents)
                                                            ValidatePanelReady(currEntityToBePooled);
                                                    }
                                                    // When no status request was built, pending
                                                    // antipassback slots are wrapped in a
                                                    // NoOpProtocolMessage. If there are none,
                                                    // stopSending ends this panel's loop before the null
                                                    // message is used.
                                                    if (!(message is StatusRequestMessage))
                                                    {
                                                        antipassback = currEntityToBePooled.TakeAntipassSlots();
                                                        if (antipassback.Length > 0)
                                                            message = new NoOpProtocolMessage(0, Info.ID,
                                                                    currEntityToBePooled.Info.IdHardware, antipassback);
                                                        else
                                                        {
                                                            stopSending = true;
                                                        }
                                                    }
                                                }
                                                else
                                                    if (message is LinkedMessage)
                                                    {
                                                        // The queue holds the linked container, and only its
                                                        // next sub-message is sent per iteration. If no
                                                        // sub-message remains, the container is finished as
                                                        // successful and the loop starts again by peeking
                                                        // the queue.
                                                        cmsg = (LinkedMessage)message;
                                                        message = cmsg.PopLinkedMessage();
                                                        if (message == null)
                                                        {
                                                            HandleLinkedMessageFinished(true, cmsg, currEntityToBePooled);
                                                            continue;
                                                        }
                                                    }
                                                #endregion

                                                // Panel status can veto the send. An offline panel
                                                // that is disabled lets only open and lock control
                                                // messages through. A panel initializing its
                                                // configuration counts one poll per message unless
                                                // the message is part of a DoublePanelMessage, and
                                                // it is switched to statusForceFirmwareDownload when
                                                // TryIncrementPoll returns false.
                                                switch ((ePanelStatus)currEntityToBePooled.Info.wStatus)
                                                {
                                                    case ePanelStatus.statusOffline:
                                                        if (!currEntityToBePooled.Info.bEnabled)
                                                        {
                                                            if (message is Ac825ControlMessage && (((Ac825ControlMessage)message).IsOpenCommand() || ((Ac825ControlMessage)message).IsLockCommand()))
                                                                break;
                                                            stopSending = true;
                                                        }
                                                        break;
                                                    case ePanelStatus.statusInitializeConfiguration:
                                                        if (!(cmsg is DoublePanelMessage))
                                                        {
                                                            if (!currEntityToBePooled.TryIncrementPoll())
                                                                currEntityToBePooled.Info.wStatus = (byte)ePanelStatus.statusForceFirmwareDownload;
                                                        }
                                                        break;
                                                }

                                                if (stopSending)
                                                {
                                                    break;
                                                }

                                                // The shared ticket is copied onto the message
                                                // before SendMessage runs. For a control message,
                                                // SendMessage clears the shared field only after
                                                // this copy, so the control message still carries
                                                // the earlier ticket.
                                                message.Ticket = ticket;

                                                // Channel mode follows the panel's double-panel
                                                // flag, twoReaders or singleReader, and the AC type
                                                // code is derived from wACType on every send.
                                                message.SetChannelMode(currEntityToBePooled.Info.bDoublePanel ? ChannelMode.twoReaders : ChannelMode.singleReader);
                                                message.SetACType(ToCommandCode(currEntityToBePooled.Info.wACType));
                                                // Every message that reaches this point clears
                                                // NoEvents on the IdHardware825 controller.
                                                GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents = false;
                                                #region notify downloadFirmware
                                                if (message is FirmwareDownloadMessage)
                                                {
                                                    RaiseFirmwareProgramming(currEntityToBePooled, eDownloadFirmwareStatus.downloadInitial, "");
                                                }
                                                #endregion
                                                // Expired messages are dropped without being sent.
                                                // For example, a message created at 10:00:00 with a
                                                // 30-second ExpirationTime is dropped at 10:00:31. A
                                                // linked container is finished as successful only
                                                // when it is a FirmwareStartMessage with
                                                // MessageNumber 0.
                                                if (message.CanBeExpirated && (message.Created + message.ExpirationTime) < DateTime.Now)
                                                {
                                                    RILCommonDebug.DBG(String.Format(CryptoHelper.LookupString(3452) + message.Command + CryptoHelper.LookupString(3388)
                                                        + currEntityToBePooled.Info.tDesc + CryptoHelper.LookupString(3388) + message.Created.ToShortTimeString(), message.ExpirationTime));

                                                    if (cmsg != null)
                                                        HandleLinkedMessageFinished((cmsg is FirmwareStartMessage && cmsg.MessageNumber == 0), cmsg, currEntityToBePooled);
                                                    else
                                                        currEntityToBePooled.RemoveMessage(message);
                                                    continue;
                                                }

                                                // The message is recorded as the controller's
                                                // current message before the send. This is the value
                                                // that GetCurrentMessage2 checks when a later
                                                // empty-queue iteration finds a
                                                // FirmwareStartMessage.
                                                currEntityToBePooled.SetCurrentMessage(message);

                                                bool messageSend = false;

                                                // The send time is recorded under a metrics timer
                                                // named by the panel description, with the command
                                                // as the context.
                                                using (TimerContext timer =
                                                       GetMetricsContext().Timer(currEntityToBePooled.Info.tDesc + " Send Time",
                                                                     Unit.Requests).NewContext(message.Command.ToString()))
                                                {
                                                    messageSend = SendMessage(message);
                                                }

                                                #region Manage failed message
                                                // After a failed send, no more messages go to this
                                                // panel in this pass. Without StopOnFault, a single
                                                // message uses its PossibleTimeouts budget. With a
                                                // budget of 2, the first failure leaves 1, the
                                                // second leaves 0, and the third failure removes the
                                                // message.
                                                if (messageSend == false)
                                                {
                                                    stopSending = true;
                                                    if (!StopOnFault)
                                                    {
                                                        if (cmsg == null)
                                                        {
                                                            currEntityToBePooled.Timeouts++;
                                                            if (message.PossibleTimeouts > 0)
                                                                message.PossibleTimeouts--;
                                                            else
                                                                currEntityToBePooled.RemoveMessage(message);
                                                        }
                                                        else
                                                        {
                                                            // For a linked message, the container's retry budget
                                                            // is used, and the failed sub-message is pushed back
                                                            // on top so that the same step is resent on the next
                                                            // pass. When the budget is used up, the container is
                                                            // finished.
                                                            if (cmsg.PossibleTimeouts > 0)
                                                            {
                                                                cmsg.PossibleTimeouts--;
                                                                cmsg.PushToTopLinkedMessage(message);
                                                            }
                                                            else
                                                                HandleLinkedMessageFinished((cmsg is FirmwareStartMessage && cmsg.MessageNumber == 0), cmsg, currEntityToBePooled);
                                                        }
                                                    }

                                                    // The antipassback slots are returned to the
                                                    // controller after any failed send, whether
                                                    // StopOnFault is set or not, so the slots are
                                                    // offered again on a later NoOp.
                                                    if ((antipassback != null) && (antipassback.Length > 0))
                                                        currEntityToBePooled.AddAntipassSlots(antipassback);
                                                }
                                                #endregion
                                                else
                                                {
                                                    #region messageSendOK

                                                    // A successful send resets the controller's timeout
                                                    // count. Progress and download statistics are
                                                    // recalculated only for sub-messages of linked
                                                    // containers.
                                                    currEntityToBePooled.Timeouts = 0;

                                                    if (cmsg != null)
                                                    {
                                                        currEntityToBePooled.CalculateMessages();
                                                        RecalculateDownloadStats();
                                                        if (message is FirmwareAckMessage || message is FirmwareCommands.FirmwareAckMessage)
                                                        {
                                                            // Firmware acknowledgements decide whether the step
                                                            // repeats. A FirmwareAckMessage that gets ACK, or
                                                            // gets NACK without a reset of attempts, is pushed
                                                            // back on top and sent again. The other ack type
                                                            // ends the download on either ACK or NACK. Finished,
                                                            // fail and ready states always end it, and any other
                                                            // value leaves the container as it is.
                                                            switch (message is FirmwareAckMessage
                                                                ? ((FirmwareAckMessage)message).GetReplyResult()
                                                                : ((FirmwareCommands.FirmwareAckMessage)message).GetAckState())
                                                            {
                                                                case eFirmwareAck.NACK:
                                                                    if (message is FirmwareAckMessage)
                                                                    {
                                                                        if (((FirmwareAckMessage)message).ShouldResetAttempts() == true)
                                                                        {
                                                                            HandleLinkedMessageFinished(false, cmsg, currEntityToBePooled);
                                                                        }
                                                                        else
                                                                        {
                                                                            //! if blast decide we need to reset attempts...
                                                                            cmsg.PushToTopLinkedMessage(message);
                                                                        }
                                                                    }
                                                                    else //We don't have any option in 89 for message resend we just fail the download.
                                                                    {
                                                                        HandleLinkedMessageFinished(false, cmsg, currEntityToBePooled);
                                                                    }
                                                                    break;
                                                                case eFirmwareAck.ACK:
                                                                    if (message is FirmwareAckMessage)
                                                                    {
                                                                        cmsg.PushToTopLinkedMessage(message);
                                                                    }
                                                                    else
                                                                    {
                                                                        HandleLinkedMessageFinished(false, cmsg, currEntityToBePooled);
                                                                    }
                                                                    break;
                                                                case eFirmwareAck.FinishedStatusOK:
                                                                case eFirmwareAck.FailStatus:
                                                                case eFirmwareAck.Ready:
                                                                    //! done
                                                                    HandleLinkedMessageFinished(false, cmsg, currEntityToBePooled);
                                                                    break;

                                                            }
                                                        }
                                                        else if (cmsg is FullDownloadMessage && message is UserMatchMessage)
                                                        {
                                                            // In a full download, a matching user reply clears
                                                            // the container's remaining messages. The
                                                            // HasMessages check below then completes the
                                                            // download.
                                                            if (((UserMatchMessage)message).GetIsMatch())
                                                                cmsg.ClearMessages();
                                                        }

                                                        // An emptied container completes here. A firmware
                                                        // start on a panel whose IdHardware is not 1 first
                                                        // waits HeartbeatTimeoutMs.
                                                        if (cmsg.HasMessages == false)
                                                        {
                                                            //!update entity wStatus if needed
                                                            if (cmsg is FirmwareStartMessage)
                                                            {
                                                                if (currEntityToBePooled.Info.IdHardware != 1)
                                                                    Thread.Sleep(HeartbeatTimeoutMs);
                                                            }
                                                            else if (cmsg is DoublePanelMessage)
                                                            {
                                                                // When a double-panel configuration completes, the
                                                                // panel is reloaded from the database and set to
                                                                // polling, and it keeps the event number it had in
                                                                // memory. The new info replaces the old one in both
                                                                // the dictionary entry and this controller, and it
                                                                // is persisted.
                                                                BasePanelInfo panelInfo = ServerDatabase.Instance.GetFullPanel(currEntityToBePooled.Info.ID);
                                                                panelInfo.wStatus = (byte)ePanelStatus.statusPoolEvents;
                                                                panelInfo.iEventNum = currEntityToBePooled.Info.iEventNum;
                                                                GetPanelsById()[currEntityToBePooled.Info.IdHardware].Info = panelInfo;
                                                                GetPanelsById()[currEntityToBePooled.Info.IdHardware].UpdatePanelComponenets();
                                                                currEntityToBePooled.Info = panelInfo;
                                                                ServerDatabase.Instance.UpdatePanelStatus(panelInfo);
                                                                // If this was not the IdHardware825 panel and that
                                                                // panel is still initializing its configuration, it
                                                                // is also moved to polling and persisted.
                                                                if (currEntityToBePooled.Info.IdHardware != Ac825PanelInfo.IdHardware825 && GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.wStatus == (int)ePanelStatus.statusInitializeConfiguration)
                                                                {
                                                                    GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.wStatus = (byte)ePanelStatus.statusPoolEvents;
                                                                    ServerDatabase.Instance.UpdatePanelStatus(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info);
                                                                }
                                                            }

                                                            HandleLinkedMessageFinished(true, cmsg, currEntityToBePooled);

                                                            if (cmsg is FullDownloadMessage)
                                                            {
                                                                // Once a full download completes, its user IDs are
                                                                // queued and the break leaves this panel's loop for
                                                                // the rest of the pass.
                                                                QueueUserIds((FullDownloadMessage)cmsg);
                                                                break;
                                                            }
                                                            if (cmsg is FirmwareStartMessage)
                                                            {
                                                                // Once a firmware start completes, each panel
                                                                // recorded in the base panel info map that still has
                                                                // a controller with an ID above 0 is enabled, set to
                                                                // polling, persisted and queued for its own firmware
                                                                // download. The map is then cleared.
                                                                if (GetBasePanelInfos() != null && GetBasePanelInfos().Count() > 0)
                                                                {
                                                                    foreach (BasePanelInfo panel in GetBasePanelInfos().Values)
                                                                    {
                                                                        Ac825PanelController controller = null;
                                                                        GetPanelsById().TryGetValue(panel.IdHardware, out controller);
                                                                        if (controller != null && controller.Info.ID > 0)
                                                                        {
                                                                            GetPanelsById()[panel.IdHardware].Info.wStatus = (byte)ePanelStatus.statusPoolEvents;
                                                                            GetPanelsById()[panel.IdHardware].Info.bEnabled = true;
                                                                            ServerDatabase.Instance.UpdatePanelStatus(GetPanelsById()[panel.IdHardware].Info);
                                                                            QueueFirmwareDownload(GetPanelsById()[panel.IdHardware]);
                                                                        }
                                                                    }
                                                                    GetBasePanelInfos().Clear();
                                                                }
                                                            }
                                                        }
                                                    }
                                                    #endregion
                                                }

                                                #region Reset configuration
                                                // This block runs after both successful and failed
                                                // sends. A broadcastStatus command records every
                                                // enabled panel other than IdHardware825 in the base
                                                // panel info map, which is the list the
                                                // firmware-start completion uses. It then updates
                                                // the configuration flag and sleeps 10 seconds while
                                                // still holding the controller's locker and
                                                // objPoolingLock.
                                                if (message.Command == AC215Commands.broadcastStatus__)
                                                {
                                                    GetBasePanelInfos().Clear();
                                                    var vrPanels = GetPanelsById().Values.Where(p => p.Info.IdHardware != Ac825PanelInfo.IdHardware825 && p.Info.bEnabled);
                                                    foreach (var s in vrPanels)
                                                    {
                                                        GetBasePanelInfos().Add(s.Info.IdHardware, s.Info);
                                                    }
                                                    ServerDatabase.Instance.UpdateConfigurationFlag(GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].BaseInfo);
                                                    Thread.Sleep(10000);
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                    if (GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].NoEvents)
                                    {
                                        if (iNoEventsCounter < int.MaxValue)
                                            iNoEventsCounter++;
                                    }
                                    else iNoEventsCounter = 0;
                                }
                                catch (Exception ex)
                                {
                                    // This catch logs an exception from one controller's loop, and
                                    // the foreach then continues with the next panel.
                                    RILCommonDebug.ErrorLog(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This catch logs exceptions from the snapshot, from message
                            // preparation, or from the foreach itself, after which objPoolingLock
                            // is released.
                            RILCommonDebug.ErrorLog(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }
        }

        /// <summary>
        /// Send message wrapper
        /// </summary>
        /// <param name="b">message</param>
        /// <returns>true if message send succesfull</returns>
        protected override bool SendMessage(BaseAc825ProtocolMessage b)
        {
            //! Ticket 0 for button command
            if (b is Ac825ControlMessage)
                ticket = null;
            // A message that is not BaseTicket is still sent when no ticket is set, and the debug
            // line only records that case. A control message always takes this path because the
            // ticket was just cleared.
            if (!b.BaseTicket && ticket == null)
            {
                RILCommonDebug.DBG("No Events for non broadcast mode-general command " + b.Command);
            }
            // The base class performs the actual transmission, and its return value is the success
            // flag the pass uses for its retry handling.
            return base.SendMessage(b);
        }
        /// <summary>
        /// Disbale operation
        /// </summary>
        void Disable()
        {
            // Disabling is gated on CryptoHelper.IsEnabled(64), and nothing happens when it
            // returns false.
            if (CryptoHelper.IsEnabled(64))
            {
                try
                {
                    RILCommonDebug.DBG("Stop listen Port -" + Info.ID);
                    // The order is disconnect, stop listening, then mark the network disconnected.
                    // An exception in an earlier step skips the later ones, and the exception is
                    // only logged.
                    if (conConnection != null)
                        conConnection.Disconnect();
                    if (portListener != null)
                        portListener.StopListen();
                    SetNetworkDisconnected();
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }
        }
        /// <summary>
        /// stopping pooling
        /// </summary>
        /// <param name="b"></param>
        public override void StopPooling(bool b)
        {
            // The listener is stopped inside its own try, so a failure there is logged and the
            // base StopPooling still runs with the same argument.
            try
            {
                RILCommonDebug.DBG("Stop pooling AC825");
                if (portListener != null)
                    portListener.StopListen();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            base.StopPooling(b);
        }
    }
}
