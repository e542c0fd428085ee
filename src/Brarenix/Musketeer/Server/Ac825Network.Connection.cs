/*
 * Manages the AC825 network's links: it opens the outgoing socket to the controller, listens on
 * the next port up for the controller's own connection, and sends acknowledgements back over that
 * receive link. Failed opens are counted, and repeated timeouts lead to panels being marked
 * disconnected. A successful listen requests firmware, then marks connected only the panels that
 * have reported a bootloader. Data from the receive socket is decoded through a separate buffer,
 * and a decode fault there clears the run ticket that SendAnswer stamps on each answer. Queued
 * panel insert, update and delete requests are applied in one batch under a lock, followed by one
 * panels-updated notification.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using RequestFirmwareMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestFirmwareMessage;
using Brarenix.Musketeer.Server.Messages.Protocol_825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Strings =  Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;

#endregion

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel,  BasePanelInfo , Ac825ByteBuffer >
    {
        /// <summary>
        /// Stamps the current run ticket on the message and writes it to the receive connection,
        /// not the outgoing one. If the receive socket is down, the answer is dropped with only a
        /// debug line and is not retried. Every exception is logged and swallowed, so callers never
        /// see a failure.
        /// </summary>
        private void SendAnswer(BaseAc825ProtocolMessage msg)
        {
            try
            {
                msg.Ticket = this.arrRunTicket;
                if (!ReceiveConnected)
                {
                    RILCommonDebug.DBG("Ac825Network " + Info.ID.ToString() + " receive socket !connected");
                    return;
                }
                byte[] arrdata = null;

                // These three kinds are built with the message's own id as the message number. All
                // other answers use the network's current bytMsgNum.
                if (msg is AcknowledgeMessage || msg is KeepAliveAckMessage || msg is UpdateUserDataAndPanelConfigurationMessage)
                {
                    arrdata = msg.GetMessage((byte)msg.MessageId);
                    if (msg is UpdateUserDataAndPanelConfigurationMessage)
                    {
                        RILCommonDebug.DBG($"Ac825 Newwork ID #{Info.ID} Configuration Access acknowledge send, network {Info.tDesc} message #{msg.MessageId}");
                    }
                }
                else
                    arrdata = msg.GetMessage(bytMsgNum);

                // Keep-alives are left out of this log line; every other command is logged with
                // network id, panel id and command.
                if (msg.Command != AC215Commands.AC215KeepAlive)
                {
                    RILCommonDebug.DBG(
                        Info.ID + "-" + msg.PanelId + " " + msg.Command + " " + msg);
                }
                // Send failures are caught here, so they are logged separately from failures while
                // building the bytes.
                try
                {
                    Send(arrdata, this.plsReceiveConnection, msg.tPROTOCOL_TRACING);

                    RILCommonDebug.DBG("osdpsend answer - " + RILCommonDebug.ConvertCommand(arrdata));
                }
                catch (Exception xc)
                {
                    RILCommonDebug.ErrorLog(xc);
                }
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x);
            }
        }

        /// <summary>
        /// Once sending has failed, the run ticket is dropped, unless the message uses the base
        /// ticket or the receive side has already faulted. A cleared ticket is what SendAnswer
        /// stamps on later answers.
        /// </summary>
        protected override void OnSendingFault(BaseAc825ProtocolMessage msg, int totalretries)
        {
            if (!msg.BaseTicket && !bReceiveFault)
            {
                arrRunTicket = null;
            }
        }

        /// <summary>
        /// A fault from the main buffer goes to the base class. A fault from any other buffer (the
        /// receive socket's) only sets bSocket1ReceiveFault, which OnReceiveDataRead checks after
        /// decoding.
        /// </summary>
        protected override void SetReceiveFault(bool value, Ac825ByteBuffer buff)
        {
			if (value) RILCommonDebug.DBG("osdpset received faualt = ");

			if (buff.IsMainBuffer)
            {
                base.SetReceiveFault(value, buff);
            }
            else
            {
                bSocket1ReceiveFault = value;
            }
        }

        /// <summary>
        /// For each requested extension id, this enables that extension panel, queues a
        /// ProgramAC825Extensions message on the controller panel (IdHardware825), and logs a
        /// firmware-update-started entry naming the controller and extension address. All
        /// programming messages go through the controller panel's queue, not the extension's.
        /// </summary>
        private void AC825ExtensionsFirmwareProgrammingstart(FullDownloadHEXfileAC825Extensions lnkmsg)
        {
            //create firmware programing message
            foreach (var nextID in lnkmsg.ExtensionsId)
            {
                var programMessage = new ProgramAC825Extensions(0, Info.ID, Ac825PanelInfo.IdHardware825, dctPanels[Ac825PanelInfo.IdHardware825].Info.bDoublePanel, nextID);
                dctPanels[nextID].BaseInfo.bEnabled = true;

                //add to sending buffer
                dctPanels[Ac825PanelInfo.IdHardware825]
                    .Push(
                        programMessage);

                //populate firmware update message
                DB.Instance.InsertMessageForm(Strings.strStarted, Strings.GetEngByName("strStarted"),
                        Strings.strFirmware_update, Strings.GetEngByName("strFirmware_update"),
                        string.Format("{0}-{1} {2}", dctPanels[Ac825PanelInfo.IdHardware825].Info.tDesc, Strings.StrExtensionAddress, nextID),
                        dctPanels[Ac825PanelInfo.IdHardware825].Info.tDesc, dctPanels[Ac825PanelInfo.IdHardware825].Info.ID);


            }
            // The controller's status-message timer is reset once, after all extensions are
            // queued.
            dctPanels[Ac825PanelInfo.IdHardware825].ResetPanelStatusMessageTimer();
        }

        /// <summary>
        /// Applies every pending panel change in list order while holding objPanelBufferLock. A
        /// failure in one entry is logged and the rest still run. Entries of any other type are
        /// skipped. An empty list returns before RaisePanelsUpdated, so no notification is raised.
        /// </summary>
        private void MoveFromBuffer()
        {
            try
            {
                lock (objPanelBufferLock)
                {
                    if (!lstPanelBuffer.Any())
                    {
                        return;
                    }
                    // The list is cleared before the changes are applied. Entries added later by
                    // other callers wait for the next flush instead of being lost or applied
                    // twice.
                    PanelMessage[] lstCopy = lstPanelBuffer.ToArray();
                    lstPanelBuffer.Clear();
                    foreach (var pnl in lstCopy)
                    {
                        try
                        {
                            RILCommonDebug.DBG(
                                "MoveFromBuffer " + Standards.ToString(pnl));
                            if (pnl is UpdatePanelMessage msg)
                            {
                                RILCommonDebug.DBG("osdpdoupdatepanel");
                                DoUpdatePanel(msg.Info);
                            }
                            else if (pnl is InsertPanelMessage msg2)
                            {
                                RILCommonDebug.DBG("osdpdouInsertpanel");
                                DoInsertPanel(msg2.Info, msg2.Info.bEnabled);
                            }
                            else if (pnl is DeletePanelMessage msg3)
                            {
                                RILCommonDebug.DBG("osdpdodeletepanel");
                                DoDeletePanel(msg3.ID);
                            }
                        }
                        catch (Exception exc)
                        {
                            RILCommonDebug.ErrorLog(exc);
                        }
                    }
                    RaisePanelsUpdated();
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Flushes the whole buffer, not just this panel's entries, when at least one pending entry
        /// has this id. The Any check itself runs without taking objPanelBufferLock.
        /// </summary>
        private void MoveFromBuffer(int pnlid)
        {
            if (lstPanelBuffer.Any(pnl => pnl.ID == pnlid))
                MoveFromBuffer();
        }

        /// <summary>
        /// Returns false when the network is disabled. Each attempt replaces the Winsock with a new
        /// one built from the four IP bytes and port in Info. Success needs both Connect() and
        /// Connected to be true. Every exception ends in a logged false.
        /// </summary>
        protected override bool OpenConnection()
        {
            try
            {
                RILCommonDebug.DBG($"{Info.ID} - {Info.tDesc} - Open Connection");

                if (!Enabled)
                {
                    return false;
                }
                try
                {
                    // Close previous connection first to release the old socket
                    conConnection?.Dispose();
                    conConnection = null;

                    byte[] bytIP = new[] { Info.wIp1, Info.wIp2, Info.wIp3, Info.wIp4 };
                    conConnection = new Winsock(bytIP, Info.iPort, 4096);
                    // The read handler is attached before Connect, so data arriving right after
                    // connecting reaches OnDataRead.
                    conConnection.SockRead += OnDataRead;
                    if (conConnection.Connect())
                    {
                        if (Connected)
                        {
                            RaiseTransportState(TransportResponse.Connected);
                            RILCommonDebug.DBG("Ac825Network " + Info.ID + " connected");
                            RILCommonDebug.ProtocolTracing("Open connection Ac825Network " + Info.ID + ", Socket 0  -  connected");
                            return true;
                        }
                    }
                    RILCommonDebug.DBG("osdpnetwork not connected");
                    // The failure counter wraps to 1 instead of overflowing. It is not reset on
                    // success in this method.
                    if (iTimeouts == int.MaxValue)
                        iTimeouts = 1;
                    else
                        iTimeouts++;
                    RILCommonDebug.ProtocolTracing("Open connection Ac825Network " + Info.ID + ", Socket 0  Timeout, Tries " +
                        iTimeouts.ToString() + "*****************************");
                    // Every third failure sets iSkip to 30. Only the sixth failure also marks the
                    // network disconnected and raises ErrorOther. For example, failures 3 and 9
                    // set iSkip only, while failure 6 does both.
                    if ((iTimeouts % 3) == 0)
                    {
                        iSkip = 30;
                        if (iTimeouts == 6)
                        {
                            SetNetworkDisconnected();
                            RaiseTransportState(TransportResponse.ErrorOther);
                        }
                    }
                    return false;
                }
                catch (Exception x)
                {
                    RILCommonDebug.ProtocolTracing("Open connection Ac825Network " + Info.ID + ", Socket 0  Error " + x.Message +
                        "*****************************");
                    RILCommonDebug.ErrorLog(x);
                    return false;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Copies the single/double layout and the AC825 type of the panel with this hardware id
        /// onto the message. A missing id throws from the dctPanels indexer.
        /// </summary>
        private void MessagePanelSet(BaseAc825ProtocolMessage msg, int HardwareID)
        {
            msg.PanelType = dctPanels[HardwareID].BaseInfo.bDoublePanel
                ? PanelType.Double
                : PanelType.Single;
            msg.PanelTypeAC825 = PanelTypeAC825byExt825ACType(dctPanels[HardwareID].BaseInfo.wACType);
        }

        /// <summary>
        /// Listens on Info.iPort + 1; for port 5000 that is 5001. If already listening, it returns
        /// true without sending anything. Otherwise it starts listening, sends a
        /// RequestFirmwareMessage through SendMessage, and blocks for two seconds before checking
        /// IsListen again.
        /// </summary>
        private bool OpenReceiveConnection()
        {
            try
            {
                RILCommonDebug.DBG(string.Format("Ac825Network {0} opening recieve connection", Info.ID));
                if (plsReceiveConnection.IsListen)
                {
                    RILCommonDebug.DBG(string.Format("Ac825Network {0} recieve connection is already listening on port {1}",Info.ID, Info.iPort + 1));
                    return true;
                }

                RILCommonDebug.DBG(string.Format("Ac825Network {0} recieve connection start listening on port {1}", Info.ID, Info.iPort + 1));
                plsReceiveConnection.StartListen(Info.iPort + 1);
               BaseAc825ProtocolMessage msg = new RequestFirmwareMessage(0, Info.ID, Ac825PanelInfo.IdHardware825, false, false, false, false,
                    true)
               {
                   PanelType = dctPanels[Ac825PanelInfo.IdHardware825].Info.bDoublePanel
                       ? PanelType.Double
                       : PanelType.Single
               };
                SendMessage(msg);
                Thread.Sleep(2000);
                if (plsReceiveConnection.IsListen)
                {
                    RILCommonDebug.DBG(string.Format("Ac825Network {0} recieve connection is listening on port {1}", Info.ID, Info.iPort + 1));
                    // Reaching this point marks the network connected. SetNetworkConnected also
                    // resets the disconnect counter that SetNetworkDisconnected increments.
                    SetNetworkConnected();
                    RaiseTransportState(TransportResponse.Connected);
                    RILCommonDebug.ProtocolTracing(string.Format("Ac825Network {0} recieve connection is listening on port {1}", Info.ID, Info.iPort + 1));
                    return true;
                }
                RILCommonDebug.DBG(string.Format("Ac825Network {0} recieve connection failed listening on port {1}", Info.ID, Info.iPort + 1));
                // At int.MaxValue the counter wraps to 1 and nothing else happens. Any other
                // failure increments it, marks the network disconnected and raises the
                // network-failed event.
                if (iReceiveTimeouts == int.MaxValue)
                    iReceiveTimeouts = 1;
                else
                {
                    iReceiveTimeouts++;
                    SetNetworkDisconnected();
                    RaiseNetworkFailed();
                }
                RILCommonDebug.DBG(string.Format("Ac825Network {0} recieve connection timeout {1} on port {2}", Info.ID, iReceiveTimeouts, Info.iPort + 1));
                RILCommonDebug.ProtocolTracing(string.Format("Ac825Network {0} recieve connection timeout {1} on port {2}", Info.ID, iReceiveTimeouts, Info.iPort + 1));
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x);
                RILCommonDebug.ProtocolTracing(string.Format("Ac825Network {0} recieve connection error on port {1} - {2}", Info.ID, Info.iPort + 1, x.Message));
            }
            return false;
        }

        /// <summary>
        /// Incoming data is ignored while the network or the controller panel is disabled. The
        /// fault flag is cleared before decoding, so the check afterwards reflects only this batch.
        /// A non-main-buffer SetReceiveFault during Received sets the flag, and that clears the run
        /// ticket.
        /// </summary>
        private void OnReceiveDataRead(object sender, DataReadEventArgs args)
        {
            if (!Enabled || !dctPanels[Ac825PanelInfo.IdHardware825].Info.bEnabled)
            {
                return;
            }
            bSocket1ReceiveFault = false;
            try
            {
                // The reading thread is named after the buffer only if it has no name yet. A
                // failure here is logged and decoding still goes ahead.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = bufReceivedIn.Name;
                }
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x);
            }
            // Decoding runs inside the scope returned by SetTrackingId, which is disposed as soon
            // as Received returns.
            using (RILCommonDebug.SetTrackingId())
            {
                Received(args.Data, this.bufReceivedIn);
            }
            if (bSocket1ReceiveFault)
            {
                RILCommonDebug.DBG("Decoding message from Socket1 fault");
                arrRunTicket = null;
            }
        }

        private void OnReceiveConnected(object sender, EventArgs e)
        {
            RILCommonDebug.DBG("Ac825Network " + Info.ID + " recive socket connected");
        }

        private void OnReceiveDisconnected(object sender, EventArgs e)
        {
            RILCommonDebug.DBG("Ac825Network " + Info.ID + " recive socket disconnected");
        }

        /// <summary>
        /// Network status is not changed here. Each call increments the counter once for each
        /// controller panel (IdHardware825) in dctPanels. A panel gets status 4 only if the counter
        /// already exceeds 3 when that panel is visited. For example, at a count of 3, panels
        /// enumerated after the controller get status 4 in the same call, and those before it do
        /// not.
        /// </summary>
        protected override void SetNetworkDisconnected()
        {
            foreach (Ac825Panel pnl in dctPanels.Values)
            {
                if (connectionTries_before_termintatinProcess > 3)
                {
                    pnl.Info.wStatus = 4;
                }

                if (pnl.Info.IdHardware == Ac825PanelInfo.IdHardware825)
                {
                    Interlocked.Increment(ref connectionTries_before_termintatinProcess);
                }
            }
        }

        /// <summary>
        /// Resets the disconnect counter and sets network status 1. A panel gets status 1 only if
        /// it is enabled and has a non-empty bootloader string; other panels keep their current
        /// status.
        /// </summary>
        private void SetNetworkConnected()
        {
            Interlocked.Exchange(ref connectionTries_before_termintatinProcess,0);
            Info.wStatus = 1;
            foreach (Ac825Panel pnl in dctPanels.Values)
            {
                if (pnl.Info.bEnabled && pnl.Info.tBootloader != null &&
                    pnl.Info.tBootloader
                        .Length >
                    0) // connected only when there is connection with panel and received the firmware version message
                {
                    pnl.Info.wStatus = 1;
                }
            }
        }

        /// <summary>
        /// Calls Clear(false) on every panel in dctPanels, one after another.
        /// </summary>
        internal override void ClearPanelsMessages()
        {
            foreach (var pnl in dctPanels.Values)
            {
                pnl.Clear(false);
            }
        }
    }
}
