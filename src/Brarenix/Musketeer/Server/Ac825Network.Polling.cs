/*
 * Runs the background connection and polling cycle for a network of 825 panels. RunNetworkWork
 * loops once a second while Enabled: it calls TryConnect when the link is down and some panel
 * needs it, and otherwise calls Pooling. Pooling copies the panel dictionary, moves buffered
 * messages into panel queues, then drains each panel's queue. It sends plain messages directly and
 * steps through linked messages one inner step at a time. Failed sends use up retry allowances,
 * and successful linked steps update download progress and react to firmware acknowledgements. The
 * fields tryconnect, reconnect825, arrRunTicket and dcDisabledPanels carry state between passes,
 * and CanPool stays false while the loop runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Metrics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using DownloadDataBlockMessage = Brarenix.Musketeer.Server.Messages.Protocol825.DownloadDataBlockMessage;
using FirmwareProgrammingMessage = Brarenix.Musketeer.Server.Messages.Protocol825.FirmwareProgrammingMessage;
using LinkedMessage = Brarenix.Musketeer.Server.Messages.Protocol825.LinkedMessage;
using RequestFirmwareMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestFirmwareMessage;
using InitPanelMessage = Brarenix.Musketeer.Server.Messages.Protocol825.InitPanelMessage;
using StartBootloaderProgramMessage = Brarenix.Musketeer.Server.Messages.Protocol825.StartBootloaderProgramMessage;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using static Brarenix.Musketeer.Shared.RILShared.RILCommonDebug;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using File = System.IO.File;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Worker loop body. Pooling later reads the main panel through the dctPanels indexer, so
        /// the loop only runs when that entry exists.
        /// </summary>
        private void RunNetworkWork(CancellationToken token)
        {
            // Stays false for the whole life of the loop. While it is false, Pool returns without
            // calling Start; the finally block sets it back.
            CanPool = false;
            try
            {
                // Without the main 825 panel there is nothing to poll. The finally block still
                // restores CanPool and calls Stop.
                if (!dctPanels.TryGetValue(Ac825PanelInfo.IdHardware825, out Ac825Panel p825))
                    return;

                while (Enabled)
                {
                    // Cancellation is checked only here, once per pass, so a running Pooling pass
                    // finishes before the loop reacts. The resulting OperationCanceledException is
                    // swallowed below.
                    token.ThrowIfCancellationRequested();
                    using (RILCommonDebug.SetTrackingId(null))
                    {
                        // A connection is attempted only while disconnected and when something
                        // needs the link: a pending firmware version request on the main panel,
                        // the main panel being enabled, or a buffered UpdatePanelMessage that
                        // enables an 825 panel. Otherwise Pooling runs, and it returns early
                        // itself when not connected.
                        if (!Connected &&
                            (p825.FirmwareVersionRequestInList || p825.Info.bEnabled ||
                            lstPanelBuffer.Any(msg => msg is UpdatePanelMessage message && message.Info is Ac825PanelInfo finf && finf.bEnabled)))
                            TryConnect();
                        else
                            Pooling();
                    }

                    // Fixed one-second pause between passes, however long the pass took.
                    Thread.Sleep(1000);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                // CanPool is restored before Stop runs, so a later Pool call can start the worker
                // again.
                CanPool = true;
                Stop();
            }
        }

        /// <summary>
        /// Cancels and disposes the shared token source and clears the field. A repeated call
        /// returns at the null check.
        /// </summary>
        private void Stop()
        {
            try
            {
                if (cts == null)
                    return;

                DBG($"Stopping Network {Info.ID}, {Info.tDesc} ...");
                cts?.Cancel();
                cts?.Dispose();
                cts = null;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Entry point for starting polling. It does nothing while the worker loop is running,
        /// because RunNetworkWork keeps CanPool false until it exits.
        /// </summary>
        public override void Pool()
        {
            if (!CanPool)
                return;
            Start();
        }

        /// <summary>
        /// Makes one connection attempt per loop pass. When already connected it only reopens the
        /// receive listener. Otherwise it opens the connection and counts each failure, and after
        /// more than ten consecutive failures it reports the network as disconnected.
        /// </summary>
        private void TryConnect()
        {
            try
            {
                DBG($"Ac825Network {Info.ID} try connect");
                // A disabled network tears down its connections and reports disconnected instead
                // of connecting.
                if (!Enabled)
                {
                    BeforeThreadStop();
                    DBG($"Ac825Network {Info.ID} disabled");
                    return;
                }

                // Connected already: only the receive side is reopened. A listener failure is
                // logged and not retried here.
                if (Connected)
                {
                    DBG($"Ac825Network {Info.ID} connected");
                    var r = OpenReceiveConnection();
                    if (!r)
                    {
                        DBG($"Ac825Network {Info.ID} not listening");
                    }

                    return;
                }

                DBG($"Ac825Network {Info.ID} not connected");
                // Marks a fresh connection. The next connected Pooling pass can then queue
                // configuration-mode downloads again, and Pooling clears the flag.
                reconnect825 = true;
                // Counts attempts since the last success. Pooling resets it to zero once the
                // network is connected.
                tryconnect++;
                // On success the receive listener is opened as well; the counter is left for
                // Pooling to reset.
                if (OpenConnection())
                {
                    DBG($"Ac825Network {Info.ID} connection success!");

                    var r = OpenReceiveConnection();
                    if (!r)
                    {
                        DBG($"Ac825Network {Info.ID} not listening");
                    }

                    return;
                }

                DBG($"Ac825Network {Info.ID} connection failed!");
                // Example: failures 1 through 10 only log. The 11th failure makes tryconnect 11,
                // so the network is marked disconnected and the counter restarts at 0.
                if (tryconnect > 10)
                {
                    // The failure event is raised only on the change of state. Once wStatus is
                    // already Disconnected, this check fails on later rounds.
                    if (Info.bEnabled && Panels != null && Info.wStatus != (byte)eNetworkStatus.NetworkStatusDisconnected)
                        RaiseNetworkFailed();

                    Info.wStatus = (byte)eNetworkStatus.NetworkStatusDisconnected;
                    tryconnect = 0;

                    SetNetworkDisconnected();
                }

                // Runs after every failed attempt. It stops the receive listener and then runs the
                // base polling shutdown.
                StopPooling(false);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// One polling pass. It returns early when disabled or disconnected. Otherwise it confirms
        /// the network status, refreshes the clock and slots when due, loads downloads, and then,
        /// under objPoolingLock, works each panel's queue until the queue is empty or an error ends
        /// that panel's turn.
        /// </summary>
        protected override void Pooling()
        {
            try
            {
                var noEventsCounter = 0;
                if (!Enabled)
                {
                    BeforeThreadStop();
                    return;
                }

                // While disconnected, only the reconnect flag and the failure counter are kept up
                // to date; no messages are sent.
                if (!Connected)
                {
                    reconnect825 = true;
                    if (tryconnect > 10)
                    {
                        Info.wStatus = (byte)eNetworkStatus.NetworkStatusDisconnected;
                        tryconnect = 0;
                    }

                    return;
                }

                // A network seen as Disconnected or Connect is raised to connected status now that
                // the link is up. Other statuses are left as they are.
                switch ((eNetworkStatus)Info.wStatus)
                {
                    case eNetworkStatus.NetworkStatusDisconnected:
                    case eNetworkStatus.NetworkStatusConnect:
                        SetNetworkConnected();
                        break;
                }

                tryconnect = 0;
                // After a reconnect, configuration mode is queued again, but only in configuration
                // mode and when downloads are stored for this network. Clearing reconnect825 right
                // after makes this happen once per reconnection.
                if (MainEngine.Instance.ConfigurationModeEnable && reconnect825 && DB.Instance.GetDownloadsExistsByNetwork(Info.ID))
                    AddConfigurationModeAC825(true);

                reconnect825 = false;

                // Clock and slot maintenance runs when more than UPDATE_TIME_PERIOD has passed
                // since dLastTimeUpdate.
                if (DateTime.Now - dLastTimeUpdate > UPDATE_TIME_PERIOD)
                {
                    UpdateTimeDate();
                    // Slot fixes are limited to panels that are ready for download and are either
                    // 825 panels or of the extended 825 AC type.
                    FixUsersAndCardsSlots(dctPanels.Values.Where(p => p.PanelReadyForDownload() &&
                            (p.Info is Ac825PanelInfo || p.Info.wACType == (eACType)eACTypeExtended.eAC825Extended))
                        .ToArray());
                }

                DownloadsFromDatabase();

                BaseAc825ProtocolMessage msg = null;
                // objPoolingLock serializes whole queue-draining passes. The panel list is copied
                // into pnls under objDictonaryLock, so the iteration below works on that copy
                // rather than on dctPanels.
                lock (objPoolingLock)
                {
                    try
                    {
                        lock (objDictonaryLock)
                        {
                            pnls.Clear();
                            pnls.AddRange(dctPanels.Values);
                        }

                        // Buffered messages are moved into the panel queues, and
                        // configuration-mode setup is done, before any panel is drained.
                        MoveFromBuffer();
                        ConfiguratinModeBeforeSendMessages();

                        foreach (var p in pnls)
                        {
                            try
                            {
                                // bEmpty records that the queue was seen empty. That allows one
                                // extra iteration with no queued message, used for a status
                                // request, a deferred firmware message or a global antipassback
                                // refresh. bError ends the panel's turn.
                                bool bEmpty = false;
                                var bError = false;


                                // Keeps looping while messages remain, or until one iteration has
                                // seen the queue empty.
                                while (p.Count() > 0 || !bEmpty)
                                {
                                    if (bError)
                                        break;

                                    if (!Enabled)
                                    {
                                        BeforeThreadStop();
                                        return;
                                    }

                                    lock (p.PanelLock)
                                    {
                                        // A skipped panel jumps back to the loop check without
                                        // reading its queue.
                                        if (p.Skip())
                                            continue;

                                        // A reconnect requested by a panel closes and reopens the
                                        // shared connection. If reopening fails, the whole pass
                                        // ends. Configuration mode is then queued again for an 825
                                        // panel that has stored downloads.
                                        if (p.NeedReconnect)
                                        {
                                            CloseConnection();
                                            if (!OpenConnection())
                                                return;

                                            p.NeedReconnect = false;

                                            if (MainEngine.Instance.ConfigurationModeEnable && p.BaseInfo is Ac825PanelInfo && DB.Instance.GetDownloadsExistsByNetwork(Info.ID))
                                                AddConfigurationModeAC825(true);
                                                
                                        }

                                        if (p.Count() == 0)
                                            bEmpty = true;

                                        // Top is read after the emptiness check, so on an empty
                                        // queue msg is null and the idle branch below decides
                                        // what, if anything, to send.
                                        msg = (BaseAc825ProtocolMessage)p.Top();

                                        // With no run ticket and no base-ticket message, a panel
                                        // whose status equals the disconnected value ends the
                                        // whole pass, not just this panel's turn.
                                        if (arrRunTicket == null && (msg == null || !msg.BaseTicket))
                                        {
                                            if (p.Info.wStatus == (byte)eNetworkStatus.NetworkStatusDisconnected)
                                                return;
                                        }


                                        LinkedMessage df = null;
                                        GlobalAntipUserSlotInfo[] arrGlobalAntipUserOffset = null;

                                        // Nothing queued. A panel that is not in normal status
                                        // only releases a deferred firmware programming message,
                                        // adding it to the network and logging a firmware
                                        // download, and then ends its turn.
                                        if (msg == null)
                                        {
                                            if (p.Info.wStatus != (byte)ePanelStatus.StatusNormal)
                                            {
                                                if (p.DeferredLinkedMessage != null && p.DeferredLinkedMessage is FirmwareProgrammingMessage)
                                                {
                                                    ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(p.DeferredLinkedMessage);
                                                    p.DeferredLinkedMessage = null;
                                                    DB.Instance.InsertMessageForm(
                                                        Strings.strDownloading + " " + Strings.strFirmware,
                                                        Strings.GetEngByName("strDownloading") + " " + Strings.GetEngByName("strFirmware"),
                                                        "", "", p.BaseInfo.tDesc, p.BaseInfo.tDesc, p.BaseInfo.ID,
                                                        ServerRoot.CompanySolution.tSoftwareName, 0, "", "", "");
                                                }
                                                break;
                                            }

                                            // With SaveStatus set, the main 825 panel gets a
                                            // status request. Otherwise, once the main panel's
                                            // version is OK and it is connected, this panel's
                                            // downloads are restored from the database.
                                            if (p.SaveStatus)
                                            {
                                                if (p.Info.IdHardware == Ac825PanelInfo.IdHardware825)
                                                    msg = new RequestStatusMessage(0, Info.ID, p.Info.IdHardware);
                                            }
                                            else
                                            {
                                                var cp825 = dctPanels[Ac825PanelInfo.IdHardware825].Info;
                                                if (cp825.bVersionOK && cp825.wStatus == (byte)eNetworkStatus.NetworkStatusConnected)
                                                {
                                                    RestoreDownloadsFromDB(p);
                                                }
                                            }
                                            // When no status request was chosen, pending global
                                            // antipassback slots become a refresh message. With
                                            // none pending, bError ends the turn, which is the
                                            // usual way an idle panel exits the loop.
                                            if (!(msg is RequestStatusMessage))
                                            {
                                                arrGlobalAntipUserOffset = p.PopGlobalAntipass();

                                                if (arrGlobalAntipUserOffset.Length > 0)
                                                    msg = new RefreshGlobalAntipMessage(0, Info.ID, p.Info.IdHardware,
                                                        arrGlobalAntipUserOffset);
                                                else
                                                    bError = true;
                                            }
                                        }
                                        else if (msg is LinkedMessage)
                                        {
                                            // A linked message holds a sequence of inner steps,
                                            // and each iteration pops and sends one of them. When
                                            // none remain, the container is reported finished with
                                            // success and the loop checks the queue again.
                                            df = (LinkedMessage)msg;
                                            msg = df.PopLinkedMessage();
                                            if (msg == null)
                                            {
                                                RaiseLinkedMessageFinished(true, df, p);
                                                continue;
                                            }
                                        }

                                        // Status gates. A disabled panel in normal status may only
                                        // send a manual or post-upgrade firmware request. A panel
                                        // that is updating its version falls back to normal unless
                                        // an init sequence is running or WaitInit still holds.
                                        switch ((ePanelStatus)p.Info.wStatus)
                                        {
                                            case ePanelStatus.StatusNormal:
                                                if (!p.Info.bEnabled)
                                                {
                                                    if (!(msg is RequestFirmwareMessage rmsg && (rmsg.Manual || rmsg.AfterFirmwareUpgrade)))
                                                        bError = true;
                                                }
                                                break;
                                            case ePanelStatus.StatusUpdatingVersion:
                                                if (!(df is InitPanelMessage))
                                                {
                                                    if (!p.WaitInit())
                                                        p.Info.wStatus = (byte)ePanelStatus.StatusNormal;
                                                }
                                                break;
                                        }

                                        if (bError)
                                            break;

                                        // Every message gets the current run ticket if one is set,
                                        // otherwise a freshly generated base key. The panel type
                                        // fields are derived from the double-panel flag and the AC
                                        // type.
                                        msg.Ticket = arrRunTicket ?? BaseAc825ProtocolMessage.GenerateBaseKey();
                                        msg.PanelType = p.Info.bDoublePanel ? PanelType.PanelTypeAC825Double : PanelType.PanelTypeAC825;
                                        msg.PanelTypeAC825 = PanelTypeAC825byExt825ACType(p.Info.wACType);

                                        (dctPanels[Ac825PanelInfo.IdHardware825] as Ac825Panel).NoEvents = false;

                                        // Starting the bootloader program is reported as the start
                                        // of firmware programming, before the send.
                                        if (msg is StartBootloaderProgramMessage mstart)
                                            RaiseFirmwareProgrammingStatus(p, eDownloadFirmwareStatus.StartProgramming, "");

                                        // Expirable messages older than Created plus
                                        // ExpirationTime are dropped without sending. For a linked
                                        // container, the sequence is finished with a result that
                                        // is true only for firmware programming whose
                                        // MessageNumber is 0. A plain message is deleted from the
                                        // queue.
                                        if (msg.CanBeExpirated && msg.Created + msg.ExpirationTime < DateTime.Now)
                                        {
                                            DBG("Time of message expired " + msg.ExpirationTime + " second passed: " +
                                                msg.Command + " " + p.Info.tDesc + " " +
                                                msg.Created.ToShortTimeString());
                                            if (df != null)
                                            {
                                                RaiseLinkedMessageFinished(df is FirmwareProgrammingMessage && df.MessageNumber == 0, df, p);
                                            }
                                            else
                                                p.Delete(msg);
                                            continue;
                                        }

                                        // Set before the send, so it holds the message even when
                                        // the send fails.
                                        p.LastSentMessage = msg;
                                        var bSent = false;
                                        // Each send is timed by a metrics timer named after the
                                        // panel, with the command as the context.
                                        using (var timer = MetricsContext.Timer($"{p.Info.tDesc} TCP", Unit.Requests).NewContext(msg.Command.ToString()))
                                        {
                                            bSent = SendMessage(msg);
                                        }

                                        // A failed send ends this panel's turn. Unless sending was
                                        // aborted, a plain message counts a panel timeout and uses
                                        // one of its PossibleTimeouts. Example: with 2, the first
                                        // two failures lower it to 1 and then 0, and the third
                                        // failure deletes the message. A linked step instead uses
                                        // the container's allowance and is pushed back on top, or
                                        // the sequence finishes.
                                        if (!bSent)
                                        {
                                            bError = true;
                                            if (!bAbortSending)
                                            {
                                                if (df == null)
                                                {
                                                    p.Timeouts++;
                                                    if (msg.PossibleTimeouts > 0)
                                                        msg.PossibleTimeouts--;
                                                    else
                                                        p.Delete(msg);
                                                }
                                                else
                                                {
                                                    if (df.PossibleTimeouts > 0)
                                                    {
                                                        df.PossibleTimeouts--;
                                                        df.PushToTopLinkedMessage(msg);
                                                    }
                                                    else
                                                        RaiseLinkedMessageFinished(df is FirmwareProgrammingMessage && df.MessageNumber == 0, df, p);
                                                }
                                            }

                                            // return message
                                            if (arrGlobalAntipUserOffset != null && arrGlobalAntipUserOffset.Length > 0)
                                                p.PushGlobalAntipass(arrGlobalAntipUserOffset);
                                        }
                                        else
                                        {
                                            // A successful send clears the panel's timeout count.
                                            // For linked steps, progress counts are recalculated
                                            // and download listeners are notified.
                                            p.Timeouts = 0;
                                            if (df != null)
                                            {
                                                p.CalculateMessages();
                                                OnDownloadStatusChanged();
                                                

                                                // Firmware block acknowledgements. A failed data
                                                // block is retried from the top until MessageFailed
                                                // reports it as exhausted, and then the sequence
                                                // fails; a failed HEX-file step fails at once. An
                                                // incorrect message retries a data block but fails a
                                                // HEX-file step. Mode, loader and flash-address
                                                // errors fail immediately, and other
                                                // acknowledgements let the sequence continue.
                                                if (msg is DownloadDataBlockMessage || msg is DownloadHEXfileAC825Extensions)
                                                {
                                                    eFirmwareAck response = msg is DownloadDataBlockMessage messageAC825 ? messageAC825.Acknowlege : ((DownloadHEXfileAC825Extensions)msg).Acknowlege;
                                                    switch (response)
                                                    {
                                                        case eFirmwareAck.Failed:
                                                            if (msg is DownloadDataBlockMessage dbmsg)
                                                            {
                                                                if (dbmsg.MessageFailed())
                                                                    RaiseLinkedMessageFinished(false, df, p);
                                                                else
                                                                    df.PushToTopLinkedMessage(dbmsg);
                                                            }
                                                            else
                                                                RaiseLinkedMessageFinished(false, df, p);
                                                            break;
                                                        case eFirmwareAck.MessageIncorrect:
                                                            if (msg is DownloadDataBlockMessage)
                                                                df.PushToTopLinkedMessage(msg);
                                                            else
                                                                RaiseLinkedMessageFinished(false, df, p);
                                                            break;
                                                        case eFirmwareAck.ModeIncorrect:
                                                        case eFirmwareAck.LoaderNotRun:
                                                        case eFirmwareAck.AddrFlashFailed:
                                                            RaiseLinkedMessageFinished(false, df, p);
                                                            break;
                                                    }
                                                }
                                                else if (df is FullDownloadHEXfileAC825Extensions dfull && msg is RequestVersionOfHEXFile805Extension reqFile805)
                                                {
                                                    if (reqFile805.HEXFileVersionCorrect)
                                                    {
                                                        dfull.ClearMessages();
                                                    }
                                                }

                                                // While an init sequence for an extension panel
                                                // still has steps left, the panel is held in
                                                // updating-version status.
                                                if (df.HasMessages && df is InitPanelMessage && p.Info is PanelExt825Info)
                                                    p.Info.wStatus = (byte)ePanelStatus.StatusUpdatingVersion;

                                                // Sequence completed. Firmware programming on an
                                                // extension panel waits
                                                // ProgramAC825Extension_TIMEOUT. A finished init
                                                // reloads the panel from the database, sets it to
                                                // normal while keeping its event number, and stores
                                                // the new info both in the dictionary and on p.
                                                if (!df.HasMessages)
                                                {
                                                    if (df is FirmwareProgrammingMessage)
                                                    {
                                                        if (p.Info.IdHardware != Ac825PanelInfo.IdHardware825)
                                                            Thread.Sleep(ProgramAC825Extension_TIMEOUT);
                                                    }
                                                    else if (df is InitPanelMessage)
                                                    {
                                                        var pinf = DB.Instance.GetFullPanel(p.Info.ID);
                                                        pinf.wStatus = (byte)ePanelStatus.StatusNormal;
                                                        pinf.iEventNum = p.Info.iEventNum;
                                                        dctPanels[p.Info.IdHardware].Info = pinf;
                                                        dctPanels[p.Info.IdHardware].UpdatePanelComponenets();
                                                        p.Info = pinf;
                                                        DB.Instance.UpdatePanelStatus(pinf);
                                                        // Once an extension panel finishes init, the main
                                                        // panel is also released from updating-version
                                                        // status, and its status is saved.
                                                        if (p.Info.IdHardware != Ac825PanelInfo.IdHardware825 &&
                                                            dctPanels[Ac825PanelInfo.IdHardware825].Info.wStatus ==
                                                            (byte)ePanelStatus.StatusUpdatingVersion)
                                                        {
                                                            dctPanels[Ac825PanelInfo.IdHardware825].Info.wStatus =
                                                                (byte)ePanelStatus.StatusNormal;
                                                            DB.Instance.UpdatePanelStatus(
                                                                dctPanels[Ac825PanelInfo.IdHardware825].Info);
                                                        }
                                                    }

                                                    // Success is reported only after the state updates
                                                    // above. Then a completed full HEX download starts
                                                    // extension programming, and a completed firmware
                                                    // programming re-enables the panels that were
                                                    // disabled for it.
                                                    RaiseLinkedMessageFinished(true, df, p);

                                                    if (df is FullDownloadHEXfileAC825Extensions)
                                                        AC825ExtensionsFirmwareProgrammingstart((FullDownloadHEXfileAC825Extensions)df);
                                                    else if (df is FirmwareProgrammingMessage)
                                                    {
                                                        // Saved panels are restored only if they are still
                                                        // in the dictionary with a positive ID. Each one is
                                                        // set to normal and enabled, saved, and initialised
                                                        // again; the saved list is then emptied.
                                                        if (dcDisabledPanels != null && dcDisabledPanels.Count() > 0)
                                                        {
                                                            foreach (BasePanelInfo basePanelInfo in dcDisabledPanels.Values)
                                                            {
                                                                Ac825Panel bPanel;
                                                                dctPanels.TryGetValue(basePanelInfo.IdHardware, out bPanel);
                                                                if (bPanel != null && bPanel.Info.ID > 0)
                                                                {
                                                                    dctPanels[basePanelInfo.IdHardware].Info.wStatus = (byte)ePanelStatus.StatusNormal;
                                                                    dctPanels[basePanelInfo.IdHardware].Info.bEnabled = true;
                                                                    DB.Instance.UpdatePanelStatus(dctPanels[basePanelInfo.IdHardware].Info);
                                                                    InitPanel(dctPanels[basePanelInfo.IdHardware]);
                                                                }
                                                            }
                                                           dcDisabledPanels.Clear();
                                                        }
                                                    }

                                                }
                                            }

                                            // Setting the HEX file type records every enabled
                                            // extension panel in dcDisabledPanels and disables the
                                            // extensions in the database. It then pauses the
                                            // thread for ten seconds while the polling lock is
                                            // held. The firmware completion branch above later
                                            // re-enables those panels.
                                            if (msg.Command == AC215Commands.Cmd825_SetHexFileType)
                                            {
                                                dcDisabledPanels.Clear();
                                                foreach (Ac825Panel panel in dctPanels.Values.Where(pnl => pnl.Info.IdHardware != Ac825PanelInfo.IdHardware825 && pnl.Info.bEnabled))
                                                    dcDisabledPanels.Add(panel.Info.IdHardware, panel.Info);
                                                DB.Instance.DisablePanelsExtensionsBy825(dctPanels[Ac825PanelInfo.IdHardware825].BaseInfo);
                                                Thread.Sleep(10000);
                                            }
                                        }
                                    }
                                }

                                if ((dctPanels[Ac825PanelInfo.IdHardware825] as Ac825Panel).NoEvents)
                                {
                                    if (noEventsCounter < int.MaxValue)
                                        noEventsCounter++;
                                }
                                else
                                {
                                    noEventsCounter = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                RILCommonDebug.ErrorLog(ex);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        RILCommonDebug.ErrorLog(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Clearing the run ticket on a firmware request means later messages in Pooling get
        /// generated base keys. A message without a base ticket sent with no run ticket is only
        /// logged, and the base class still sends it.
        /// </summary>
        protected override bool SendMessage(BaseAc825ProtocolMessage msg)
        {
            if (msg is RequestFirmwareMessage)
                arrRunTicket = null;

            if (!msg.BaseTicket && arrRunTicket == null)
                DBG("Unknown ticket: " + msg.Command);
            return base.SendMessage(msg);
        }

        /// <summary>
        /// Used when the network is found disabled. It disconnects the outgoing connection, stops
        /// the receive listener and reports the network as disconnected. Errors are logged rather
        /// than thrown, so callers carry on to their return.
        /// </summary>
        private void BeforeThreadStop()
        {
            try
            {
                DBG("Thread stop " + Info.ID);
                if (conConnection != null)
                    conConnection.Disconnect();

                if (plsReceiveConnection != null)
                    plsReceiveConnection.StopListen();

                SetNetworkDisconnected();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Stops the receive listener first. The base shutdown runs even when stopping the listener
        /// throws, because that error is caught before base.StopPooling is called.
        /// </summary>
        public override void StopPooling(bool sync)
        {
            try
            {
                DBG("osdpstop pooling");
                if (plsReceiveConnection != null)
                    plsReceiveConnection.StopListen();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }

            base.StopPooling(sync);
        }
    }
}
