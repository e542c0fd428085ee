/*
 * Manages the link to an AC825 panel network and the traffic that goes over it. OpenConnection
 * connects a Winsock to the panel's IP and port and counts failed attempts. TryStartListener opens
 * a listener on the next port and sends a control message to the hardware panel.
 * SendProtocolMessage stamps each outgoing message with the current ticket and writes it through
 * that listener. OnSendingFault and OnDataRead2 can clear the shared ticket. Panel add, update and
 * delete requests queued under syncLock are applied in batches by ProcessPanelMessages.
 */
namespace Ac825Panels
{
    using AccessControlNetworks;
    using Brarenix.Musketeer.Server.Messages.Common;
    using phPj2YczFGiwAGM3pY4;
    using ResetCommands;
    using StatusQueries;
    using App.Access.Init;
    using System;
    using System.Threading;
    using System.Linq;
    using Resources;
    using ValueCommands;
    using FullDownload;
    using System.Runtime.CompilerServices;
    using System.ComponentModel.Design;
    using Brarenix.Musketeer.Server;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Brarenix.Musketeer.Server.Messages;
    using Brarenix.Musketeer.Server.Messages.Protocol825;

    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Sends the message only when the check 68 passes and the receive side is connected;
        /// otherwise it is dropped without an error. Every message carries the current ticket, so a
        /// cleared ticket goes out as null.
        /// </summary>
        private void SendProtocolMessage(BaseAc825ProtocolMessage b)
        {
            if (CryptoHelper.IsEnabled(68))
            {
                try
                {
                    b.Ticket = this.ticket;

                    // Without a receive connection no reply could come back, so the message is
                    // logged and discarded, and LogPing is skipped.
                    if (!this.ReceiveConnected)
                    {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(3760) + this.Info.ID + CryptoHelper.LookupString(3790), false, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1465);
                        return;
                    }

                    byte[] c = null;

                    // Reset, status query and init messages are built with their own MessageId as
                    // the sequence byte. All other messages use the running bytMsgNum.
                    if (b is ResetMessage || b is PanelStatusQueryMessage || b is InitMessage)
                    {
                        c = b.GetMessage((byte)b.MessageId);
                        if (b is InitMessage)
                        {
                            RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(3870), this.Info.ID, this.Info.tDesc, b.MessageId), false, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1476);
                        }
                    }
                    else
                    {
                        c = b.GetMessage(this.bytMsgNum);
                    }

                    // Pings are sent often, so they are left out of the debug log.
                    if (b.Command != AC215Commands.CmdPing)
                    {
                        RILCommonDebug.DBG(this.Info.ID + CryptoHelper.LookupString(4044) + b.GetMessageName() + CryptoHelper.LookupString(3388) + b.Command + CryptoHelper.LookupString(3388) + b, false, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1486);
                    }

                    // A send failure is caught here so that LogPing below still runs and the
                    // caller never sees the exception.
                    try
                    {
                        this.SendRawData(c, this.portListener, b.tPROTOCOL_TRACING);
                        RILCommonDebug.DBG(CryptoHelper.LookupString(4050) + RILCommonDebug.ConvertCommand(c), false, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1491);
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1495);
                    }

                    // LogPing runs after every send attempt that gets past the connection check,
                    // whether or not the write succeeded; the outer catch calls it as well.
                    this.LogPing();
                }
                catch (Exception ex2)
                {
                    RILCommonDebug.ErrorLog(ex2, true, CryptoHelper.LookupString(3846), CryptoHelper.LookupString(82), 1501);

                    this.LogPing();
                }
            }
        }

        /// <summary>
        /// Drops the ticket after a send fault, unless the message uses the base ticket or a
        /// receive fault is already set. The next SendProtocolMessage then stamps a null ticket.
        /// </summary>
        protected override void OnSendingFault(BaseAc825ProtocolMessage b, int c)
        {
            if (!b.BaseTicket && !this.bReceiveFault)
            {
                this.ticket = null;
            }
        }

        /// <summary>
        /// The main buffer goes to the base class's fault handling. Any other buffer only records
        /// the flag in isStarted, which OnDataRead2 checks after Received returns.
        /// </summary>
        protected override void SetReceiveFault(bool b, Ac825ByteBuffer c)
        {
            if (b)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(4090), false, CryptoHelper.LookupString(4146), CryptoHelper.LookupString(82), 1517);
            }
            if (c.IsMainBuffer)
            {
                base.SetReceiveFault(b, c);
            }
            else
            {
                this.isStarted = b;
            }
        }

        /// <summary>
        /// Turns each data word of a full download into its own SetByteMessage and queues it on the
        /// hardware panel. Duplicate words give duplicate messages. DeferStatusSave is called once
        /// after the loop, even when there are no words.
        /// </summary>
        private void QueueUserIds(FullDownloadMessage b)
        {
            if (CryptoHelper.IsEnabled(72))
            {
                foreach (int access in b.GetDataWords())
                {
                    // The message takes the hardware panel's double-panel flag so its layout
                    // matches that panel's channel mode.
                    SetByteMessage item = new SetByteMessage(0, this.Info.ID, Ac825PanelInfo.IdHardware825, this.GetPanelsById()[Ac825PanelInfo.IdHardware825].Info.bDoublePanel, access);

                    this.GetPanelsById()[Ac825PanelInfo.IdHardware825].Push(item);
                }

                this.GetPanelsById()[Ac825PanelInfo.IdHardware825].DeferStatusSave();
            }
        }

        /// <summary>
        /// Applies all queued panel changes as one batch, but only when the check 76 fails. The
        /// whole batch runs under syncLock, so no other code that takes syncLock can touch the
        /// queue while it runs.
        /// </summary>
        private void ProcessPanelMessages()
        {
            if (!CryptoHelper.IsEnabled(76))
            {
                try
                {
                    lock (this.syncLock)
                    {
                        if (!this.GetPendingMessages().Any<PanelMessage>())
                        {
                            return;
                        }

                        // The queue is copied and then cleared before any work starts. A message
                        // that fails below is therefore lost, not retried.
                        PanelMessage[] array = this.GetPendingMessages().ToArray();

                        this.GetPendingMessages().Clear();

                        foreach (PanelMessage panelMessage in array)
                        {
                            // Each message has its own try, so one bad update, insert or delete
                            // does not stop the rest of the batch.
                            try
                            {
                                RILCommonDebug.DBG(CryptoHelper.LookupString(4180) + Standards.ToString(panelMessage, 0), false, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1559);

                                if (panelMessage is UpdatePanelMessage)
                                {
                                    UpdatePanelMessage updatePanelMessage = (UpdatePanelMessage)panelMessage;

                                    RILCommonDebug.DBG(CryptoHelper.LookupString(4246), false, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1563);
                                    this.UpdatePanel2(updatePanelMessage.Info);
                                }
                                else if (panelMessage is InsertPanelMessage)
                                {
                                    InsertPanelMessage insertPanelMessage = (InsertPanelMessage)panelMessage;
                                    RILCommonDebug.DBG(CryptoHelper.LookupString(4284), false, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1569);
                                    // A new panel is added in the enabled state given by its own
                                    // info.
                                    this.AddPanel(insertPanelMessage.Info, insertPanelMessage.Info.bEnabled);
                                }
                                else if (panelMessage is DeletePanelMessage)
                                {
                                    DeletePanelMessage deletePanelMessage = (DeletePanelMessage)panelMessage;
                                    RILCommonDebug.DBG(CryptoHelper.LookupString(4324), false, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1575);
                                    this.RemovePanelEntity(deletePanelMessage.ID);
                                }
                            }
                            catch (Exception ex)
                            {
                                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1581);
                            }
                        }

                        // Listeners are told once per batch, after every message has been tried,
                        // including any that failed.
                        this.RaisePanelsUpdated();
                    }
                }
                catch (Exception ex2)
                {
                    RILCommonDebug.ErrorLog(ex2, true, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(82), 1590);
                }
            }
        }

        /// <summary>
        /// Checks whether any pending message matches panel b, using a PanelIdFilter that holds b.
        /// If one does, it processes the whole queue, not only that panel's messages. The check
        /// runs outside syncLock, and ProcessPanelMessages returns early if the queue is empty by
        /// then.
        /// </summary>
        private void ProcessPanelMessagesFor(int b)
        {
            Ac825PanelNetwork.PanelIdFilter z = new Ac825PanelNetwork.PanelIdFilter();

            z.pnlid = b;

            if (this.GetPendingMessages().Any(new Func<PanelMessage, bool>(z.MatchesPanelId)))
            {
                this.ProcessPanelMessages();
            }
        }

        /// <summary>
        /// Returns true only when Connect succeeds and Connected is then true. A disabled network,
        /// a failed connect and any exception all return false.
        /// </summary>
        protected override bool OpenConnection()
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(4362), false, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1610);

                if (!this.Enabled)
                {
                    return false;
                }

                try
                {
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(4436), this.Info.ID, this.Info.tDesc), false, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1618);

                    // The old connection is disposed before a new one is made, so its SockRead
                    // handler stops delivering data into this instance.
                    this.conConnection?.Dispose();
                    this.conConnection = null;

                    byte[] array = new byte[4];

                    array[0] = this.Info.wIp1;
                    array[1] = this.Info.wIp2;
                    array[2] = this.Info.wIp3;
                    array[3] = this.Info.wIp4;

                    this.conConnection = new Winsock(array, this.Info.iPort, 4096);

                    this.conConnection.SockRead += this.OnDataRead;

                    if (this.conConnection.Connect())
                    {
                        // A Connect that succeeds while Connected is still false is counted as a
                        // failed attempt below.
                        if (this.Connected)
                        {
                            this.RaiseTransportState(TransportResponse.Connected);

                            RILCommonDebug.DBG(CryptoHelper.LookupString(3760) + this.Info.ID + CryptoHelper.LookupString(4494), false, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1631);

                            RILCommonDebug.ProtocolTracing(CryptoHelper.LookupString(4518) + this.Info.ID + CryptoHelper.LookupString(4580), CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1632);

                            return true;
                        }
                    }
                    RILCommonDebug.DBG(CryptoHelper.LookupString(4632), false, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1638);
                    // The counter wraps to 1 instead of overflowing past int.MaxValue.
                    if (this.openAttempts == 2147483647)
                    {
                        this.openAttempts = 1;
                    }
                    else
                    {
                        this.openAttempts++;
                    }
                    RILCommonDebug.ProtocolTracing(CryptoHelper.LookupString(4518) + this.Info.ID + CryptoHelper.LookupString(4686) + this.openAttempts + CryptoHelper.LookupString(4744), CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1648);

                    this.LogPing();

                    // Every third failure sets lastPollTick to 30. Only at exactly 6 failures is
                    // the network marked disconnected and NotConnected raised. Tracing 1 to 9:
                    // failures 3, 6 and 9 set the tick, and only failure 6 disconnects.
                    if (this.openAttempts % 3 == 0)
                    {
                        this.lastPollTick = 30;

                        if (this.openAttempts == 6)
                        {
                            this.SetNetworkDisconnected();
                            this.RaiseTransportState(TransportResponse.NotConnected);
                        }
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ProtocolTracing(CryptoHelper.LookupString(4518) + this.Info.ID + CryptoHelper.LookupString(4806) + ex.Message + CryptoHelper.LookupString(4744), CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1664);

                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1665);
                }

                return false;
            }
            catch (Exception ex2)
            {
                RILCommonDebug.ErrorLog(ex2, true, CryptoHelper.LookupString(4404), CryptoHelper.LookupString(82), 1671);
            }

            return false;
        }

        /// <summary>
        /// Copies panel c's double-panel flag into the message's channel mode and its wACType,
        /// mapped by ToCommandCode, into the command code. Panel c must be present in
        /// GetPanelsById.
        /// </summary>
        private void ApplyPanelInfo(BaseAc825ProtocolMessage b, int c)
        {
            b.SetChannelMode((this.GetPanelsById()[c].BaseInfo.bDoublePanel ? ChannelMode.Dual : ChannelMode.Single));
            b.SetCommandCode(this.ToCommandCode(this.GetPanelsById()[c].BaseInfo.wACType));
        }

        /// <summary>
        /// Makes sure the listener runs on Info.iPort + 1; for port 5000 it listens on 5001. If it
        /// is already listening, it returns true at once without sending anything.
        /// </summary>
        private bool TryStartListener()
        {
            try
            {
                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(4846), this.Info.ID), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1686);

                if (this.portListener.IsListen)
                {
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(4982), this.Info.ID, this.Info.iPort + 1), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1690);

                    return true;
                }

                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(5122), this.Info.ID, this.Info.iPort + 1), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1694);

                this.portListener.StartListen(this.Info.iPort + 1);

                // After listening starts, a control message goes to the hardware panel with its
                // channel mode set. The panel is expected to connect back to the listener.
                BaseAc825ProtocolMessage baseAc825ProtocolMessage = new Ac825ControlMessage(0, this.Info.ID, Ac825PanelInfo.IdHardware825, false, false, false, false, true);

                baseAc825ProtocolMessage.SetChannelMode((this.GetPanelsById()[Ac825PanelInfo.IdHardware825].Info.bDoublePanel ? ChannelMode.Dual : ChannelMode.Single));

                this.SendMessage(baseAc825ProtocolMessage);

                // Blocks the calling thread for two seconds before checking whether the listener
                // is still up.
                Thread.Sleep(2000);

                if (this.portListener.IsListen)
                {
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(5252), this.Info.ID, this.Info.iPort + 1), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1704);

                    // Once the listener is confirmed, the panels are restored online before
                    // Connected is raised, so handlers of that state change see them online.
                    this.RestorePanelsOnline();

                    this.RaiseTransportState(TransportResponse.Connected);

                    RILCommonDebug.ProtocolTracing(string.Format(CryptoHelper.LookupString(5252), this.Info.ID, this.Info.iPort + 1), CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1709);

                    return true;
                }

                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(5376), this.Info.ID, this.Info.iPort + 1), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1715);

                // At int.MaxValue the counter only wraps to 1. Otherwise it counts the failure,
                // marks the network disconnected and runs the failure handling.
                if (this.listenAttempts == int.MaxValue)
                {
                    this.listenAttempts = 1;
                }
                else
                {
                    this.listenAttempts++;

                    this.SetNetworkDisconnected();
                    this.HandleNetworkFailure();
                }

                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(5508), this.Info.ID, this.openAttempts, this.Info.iPort + 1), false, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1726);
                RILCommonDebug.ProtocolTracing(string.Format(CryptoHelper.LookupString(5508), this.Info.ID, this.openAttempts, this.Info.iPort + 1), CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1727);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1732);

                RILCommonDebug.ProtocolTracing(string.Format(CryptoHelper.LookupString(5630), this.Info.ID, (this.Info.iPort + 1), ex.Message), CryptoHelper.LookupString(4936), CryptoHelper.LookupString(82), 1733);
            }

            return false;
        }

        /// <summary>
        /// Handles received data unless the check 80 passes, the network is disabled, or the
        /// hardware panel is disabled. isStarted is cleared first. If anything during Received sets
        /// it, such as SetReceiveFault(true, ...) on a non-main buffer, the ticket is dropped
        /// afterwards.
        /// </summary>
        private void OnDataRead2(object b, DataReadEventArgs c)
        {
            if (CryptoHelper.IsEnabled(80)) return;

            if (!this.Enabled || !this.GetPanelsById()[Ac825PanelInfo.IdHardware825].Info.bEnabled)
            {
                return;
            }

            this.isStarted = false;

            try
            {
                // The reading thread is named after the buffer only if it has no name yet. Setting
                // the name can throw, so the error is logged and the data is still processed.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = this.byteBuffer.Name;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(5752), CryptoHelper.LookupString(82), 1755);
            }

            this.Received(c.Data, this.byteBuffer);

            if (this.isStarted)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(5790), false, CryptoHelper.LookupString(5752), CryptoHelper.LookupString(82), 1760);

                this.ticket = null;
            }
        }

        /// <summary>
        /// Only logs that the socket closed; it changes no connection state.
        /// </summary>
        private void OnSocketClosed(object b, EventArgs c)
        {
            RILCommonDebug.DBG(CryptoHelper.LookupString(3760) + this.Info.ID + CryptoHelper.LookupString(5864), false, CryptoHelper.LookupString(5916), CryptoHelper.LookupString(82), 1767);
        }

        /// <summary>
        /// Only logs that the listener stopped; it changes no connection state.
        /// </summary>
        private void OnListenerStopped(object b, EventArgs c)
        {
            RILCommonDebug.DBG(CryptoHelper.LookupString(3760) + this.Info.ID + CryptoHelper.LookupString(5956), false, CryptoHelper.LookupString(6014), CryptoHelper.LookupString(82), 1772);
        }
    }
}
