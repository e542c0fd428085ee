/*
 * Drives communication with one HLX panel over an IP, serial or GPRS link. Callers queue messages
 * through AddMessage or AddMessages. A background polling thread moves them from the buffer into
 * the queue and sends the head message with SendMessage, which waits on an answer signal and
 * retries. Received parses each reply frame by its command byte and raises the matching event.
 * Linked messages such as firmware upgrades are sent one part per pass, and NAK replies push
 * refused blocks back into them. The polling loop also runs a baudrate search on serial links,
 * reconnects, and queues slow pooled requests when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;
using System.IO.Ports;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class HlxNetwork : NetworkBase<BaseHlxMessage, AbstractHlxPanelInfo, ByteBuffer>
    {
        /// <summary>
        /// The hlx time out to firmware updates.
        /// </summary>
        const int HLX_TIME_OUT_TO_FIRMWARE_UPDATES = 40000;
        /// <summary>
        /// Module tag passed to most of the debug and error log calls in this class; some calls
        /// pass an empty string instead.
        /// </summary>
        private const string MODULE_NAME = "HlxNetwork";

        #region members
        /// <summary>
        /// Gets a value indicating whether [searching baudrate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [searching baudrate]; otherwise, <c>false</c>.
        /// </value>
        private bool bSearchingBaudrate = false;
        /// <summary>
        /// The current linked message
        /// </summary>
        private HlxLinkedMessage bHlxUpgrade;
        /// <summary>
        /// The last message
        /// </summary>
        private BaseHlxMessage bLastMessage;
        /// <summary>
        /// The communication packet nunber
        /// </summary>
        private int bCommPacketNunber;
        /// <summary>
        /// The status
        /// </summary>
        private HlxSystemStatusInfo bStatus;
        /// <summary>
        /// The zones ac links
        /// </summary>
        private readonly Dictionary<int, HLXACLinkInfo> bACLinks;
        /// <summary>
        /// The is first sys info received
        /// </summary>
        private bool bIsFirstSysInfoReceived;
        #endregion
        #region events
        /// <summary>
        /// Occurs when [panel information received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> PanelInformationReceived;
        /// <summary>
        /// Occurs when [acknowledge received].
        /// </summary>
        public event EventHandler<HlxCommandResponseEventArgs> AcknowledgeReceived;
        /// <summary>
        /// Occurs when [wrong block received].
        /// </summary>
        public event EventHandler<HlxWrongNumberEventArgs> WrongBlockReceived;
        /// <summary>
        /// Occurs when [automation configuration received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> AutomationConfigurationReceived;
        /// <summary>
        /// Occurs when [automation key option received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> AutomationKeyOptionReceived;
        /// <summary>
        /// Occurs when [enrolling received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> EnrollingReceived;
        /// <summary>
        /// Occurs when [global communication settings received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> GlobalCommunicationSettingsReceived;
        /// <summary>
        /// Occurs when [gprs settings received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> GPRSSettingsReceived;
        /// <summary>
        /// Occurs when [installer code received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> InstallerCodeReceived;
        /// <summary>
        /// Occurs when [messages configuration received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> MessagesConfigurationReceived;
        /// <summary>
        /// Occurs when [zone information received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> ZoneInformationReceived;
        /// <summary>
        /// Occurs when [system status received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> SystemStatusReceived;
        /// <summary>
        /// Occurs when [RSSI received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> RSSIReceived;
        /// <summary>
        /// Occurs when [wrong date received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> WrongDateReceived;
        /// <summary>
        /// Occurs when [erase ended received].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> EraseEndedReceived;
        /// <summary>
        /// Occurs when [search status changed].
        /// </summary>
        public event EventHandler<HlxSearchStatusEventArgs> SearchStatusChanged;
        /// <summary>
        /// Occurs when [time out now].
        /// </summary>
        public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        /// <summary>
        /// The security configuration received
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> SecurityConfigurationReceived;
        /// <summary>
        /// The communication settings received
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> CommunicationNumbersAndCodesReceived;
        /// <summary>
        /// Occurs when [linked message finished].
        /// </summary>
        public event EventHandler<HlxLinkedMessageFinishedEventArgs> LinkedMessageFinished;
        /// <summary>
        /// Occurs when [events received].
        /// </summary>
        public event EventHandler<HlxEventsReceivedEventArgs> EventsReceived;
        /// <summary>
        /// Occurs when [wrong type detected].
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> WrongTypeDetected;
        /// <summary>
        /// Occurs when [keep alive status received].
        /// </summary>
        public event EventHandler<HlxKeepAliveStatusReceivedEventArgs> KeepAliveStatusReceived;
        /// <summary>
        /// Occurs when [system bypass status received].
        /// </summary>
        public event EventHandler<HlxSystemBypassStatusReceivedEventArgs> SystemBypassStatusReceived;
        #endregion
        #region Public Methods
        /// <summary>
        /// Starts the pooling.
        /// </summary>
        public override void StartPooling()
        {
            // Errors are logged and swallowed, so a failed start leaves polling off and the caller
            // gets no exception.
            try
            {
                // Nothing happens if the network is disabled or the polling thread is already
                // alive, so calling this again while polling runs does nothing.
                if (Enabled && !trdPooling.IsAlive)
                {
                    RILCommonDebug.DBG("StartPooling " + Info.ID, false, MODULE_NAME, Tracer.TAG, 90);
                    // A thread that has ended cannot be started again, so every state other than
                    // Unstarted leads to a fresh thread from CreatePoolingThread. Running,
                    // Background and WaitSleepJoin also stop the old loop first. An Unstarted
                    // thread is used as it is.
                    switch (trdPooling.ThreadState)
                    {
                        case ThreadState.Running:
                        case ThreadState.Background:
                        case ThreadState.WaitSleepJoin: StopPooling(true); CreatePoolingThread(); break;
                        case ThreadState.Unstarted: break;
                        default: CreatePoolingThread(); break;
                    }
                    // The stop flag must be cleared before the thread starts, because Pooling
                    // returns as soon as it sees bStopPooling set.
                    bStopPooling = false;
                    trdPooling.Start();
                    StartTimerLoop();
                    // A panel information request is queued first. While the version is not valid,
                    // AddMessage only lets this request and full firmware upgrades through, and
                    // the reply can update fDBVersion and the locked status in Received.
                    AddMessage(new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray()));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 113);
            }
        }
        /// <summary>
        /// Adds the message to buffer. Priority messages will be ignored if the panel state is locked
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public override bool AddMessage(BaseHlxMessage msg)
        {
            // Returns false without buffering when the panel is disabled, or when the version is
            // not valid and the message is neither a panel information request nor a full firmware
            // upgrade. Example: a SystemStatusDownloadMessage sent to a panel with an invalid
            // version is refused and false is returned.
            try
            {
                // any communication is not allowed if the panel is locked
                if (!Info.bEnabled || (!Info.IsVersionValid && !(msg is PanelInformationRequestMessage) && !(msg is FullFirmwareUpgradeMessage)))
                {
                    return false;
                }

                AddMessageToBuffer(msg);
                return true;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "", Tracer.TAG, 130);
                return false;
            }
            finally
            {
                // The finally block also runs when the message was refused or an exception was
                // logged, so a non-pooling message triggers a recount of the pending counters
                // either way. Pooled messages skip the recount, since
                // CheckLastEventLogRequestTimeOutExpired ignores them.
                if (!msg.Pooling)
                {
                    TriggerPollEvent();
                }
            }
        }
        /// <summary>
        /// Adds the messages to buffer. Priority messages will be ignored if the panel state is locked
        /// </summary>
        /// <param name="msgs">The MSGS.</param>
        /// <returns>The messages that were deleted</returns>
        public override BaseHlxMessage[] AddMessages(BaseHlxMessage[] msgs)
        {
            // The batch is accepted or refused as a whole. It is returned unchanged if the panel
            // is disabled, or if the version is invalid and any message in it is something other
            // than a panel information request or full firmware upgrade. Example: a panel
            // information request plus a zone download sent to a locked panel comes back whole,
            // the request included. An empty array means every message was buffered.
            try
            {
                // any communication is not allowed if the panel is locked
                if (!Info.bEnabled || (!Info.IsVersionValid && msgs.Any(msg => !(msg is PanelInformationRequestMessage) && !(msg is FullFirmwareUpgradeMessage))))
                {
                    return msgs;
                }

                AddMessagesToBuffer(msgs);
                return new BaseHlxMessage[0];
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "", Tracer.TAG, 155);
                return msgs;
            }
            finally
            {
                // Counts are recalculated once if at least one message in the batch is not a
                // pooling message, whether or not the batch was accepted.
                if (msgs.Any(msg => !msg.Pooling))
                {
                    TriggerPollEvent();
                }
            }
        }
        /// <summary>
        /// Starts the search baudrate.
        /// </summary>
        public void StartSearchBaudrate()
        {
            // Only raises the flag. The search itself runs inside Pooling on its next passes, and
            // that loop also checks whether the link is serial.
            bSearchingBaudrate = true;
        }
        /// <summary>
        /// Logs the ping.
        /// </summary>
        public override void LogPing()
        {
            // Only IP links are pinged. For serial and GPRS links this does nothing, even though
            // SendMessage and OpenConnection call it after each failure.
            if (Info.wType == eHlxNetworkType.IP)
            {
                LogPing(Info.IPAddress());
            }
        }
        /// <summary>
        /// Updates the time date.
        /// </summary>
        public override void UpdateTimeDate()
        {
            try
            {
                // Sends at most one clock update per UPDATE_TIME_PERIOD. The timestamp is stored
                // before queuing, so if AddMessage refuses the message, the next attempt still
                // waits a full period.
                if (DateTime.Now - dLastTimeUpdate > UPDATE_TIME_PERIOD)
                {
                    dLastTimeUpdate = DateTime.Now;
                    // The same DateTime is stored in dLastTimeUpdate and sent in the download
                    // message.
                    AddMessage(new SystemStatusDownloadMessage(Info.ID, Info.AuthCode.ToArray(), dLastTimeUpdate));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "", Tracer.TAG, 192);
            }
        }
        /// <summary>
        /// Stops the network.
        /// </summary>
        public override void StopNetwork()
        {
            // Stops Pooling and close the connection
            StopPooling(true);
            // CloseConnection only disconnects when Connected is true, so calling this on a
            // network that never opened only stops polling.
            CloseConnection();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the downloads num.
        /// </summary>
        /// <value>
        /// The downloads num.
        /// </value>
        public long DownloadsNum { get; private set; }
        /// <summary>
        /// Gets the total ack uploading messages.
        /// </summary>
        /// <value>
        /// The total ack uploading messages.
        /// </value>
        public long UpgradeMessages { get; private set; }
        /// <summary>
        /// Gets the total uploading messages.
        /// </summary>
        /// <value>
        /// The total uploading messages.
        /// </value>
        public long TotalUpgradeMessages { get; private set; }
        /// <summary>
        /// Gets the links.
        /// </summary>
        /// <value>
        /// The links.
        /// </value>
        public IEnumerable<HLXACLinkInfo> Links { get { return bACLinks.Values; } }
        #endregion
        #region Threading methods
        /// <summary>
        /// The thread function.
        /// </summary>
        protected override void Pooling()
        {
            // Counts passes that found the link closed. After more than 10 such passes with a
            // failed open, the status becomes ModemNotFound and the count restarts. The count is
            // not reset when an open succeeds, so failures spread over time also add up.
            int wConnectRetryCount = 0;
            // Set from Info.iSpeed when a search starts and reset to 0 when a speed is found. A
            // non-zero value on a non-serial link is written back to Info.iSpeed before the search
            // is dropped.
            int wBaudrate = 0;
            // Index into AbstractHlxPanelInfo.BAUDRATES of the next speed to try.
            int wBaudrateIndex = 0;

            // The loop only ends through the return below. Any exception in a pass is logged and
            // the loop goes on.
            while (true)
            {
                try
                {
                    // Sleep(0) yields the rest of the time slice. The thread then blocks on
                    // arePooling until it is signalled, so each pass sends at most one message.
                    Thread.Sleep(0);
                    arePooling.WaitOne();
                    if (bSearchingBaudrate)
                    {
                        // The baudrate search only applies to serial connections
                        if (Info.wType != eHlxNetworkType.Serial)
                        {
                            bSearchingBaudrate = false;
                            // If a search had already changed the speed, the speed saved at its
                            // start is restored, the link is closed and a failure is reported.
                            if (wBaudrate != 0)
                            {
                                Info.iSpeed = wBaudrate;
                                wBaudrate = 0;
                                CloseConnection();
                                OnSearchStatusChanged(eBaudrateSearchStatus.faluire, 0);
                            }
                            continue;
                        }
                        // The port is reopened at each candidate speed, so any open connection is
                        // closed first.
                        if (Connected)
                        {
                            CloseConnection();
                        }
                        // When wBaudrate is 0, the configured speed is saved, the index starts at
                        // the first entry of BAUDRATES, and the searching status is raised.
                        if (wBaudrate == 0)
                        {
                            wBaudrate = Info.iSpeed;
                            wBaudrateIndex = 0;
                            OnSearchStatusChanged(eBaudrateSearchStatus.searching, 0);
                            RILCommonDebug.DBG("StartSearchBaudrate " + Info.ID, false, MODULE_NAME, Tracer.TAG, 270);
                        }

                        // The candidate speed is written to Info before OpenConnection, because
                        // ComPort is built from Info.iSpeed.
                        Info.iSpeed = AbstractHlxPanelInfo.BAUDRATES[wBaudrateIndex];
                        RILCommonDebug.DBG("baudrate: " + Info.iSpeed + " - " + Info.ID, false, MODULE_NAME, Tracer.TAG, 273);
                        // A failed open counts as a failed speed, just like a missing answer.
                        if (OpenConnection())
                        {
                            BaseHlxMessage baudMsg = new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray());
                            // A speed counts as found only when the panel answers a panel
                            // information request. SendMessage gives one try while searching, plus
                            // one more if a malformed answer arrives.
                            if (SendMessage(baudMsg))
                            {
                                wBaudrate = 0;
                                bSearchingBaudrate = false;
                                OnSearchStatusChanged(eBaudrateSearchStatus.found, Info.iSpeed);
                                RILCommonDebug.DBG("End StartSearchBaudrate " + Info.ID, false, MODULE_NAME, Tracer.TAG, 282);
                                continue;
                            }
                        }
                        // Each failed speed moves to the next entry. Example: with four rates and
                        // a panel that answers none of them, the search fails after four passes,
                        // faluire is reported, and Info.iSpeed stays at the last rate tried.
                        wBaudrateIndex++;
                        if (wBaudrateIndex >= AbstractHlxPanelInfo.BAUDRATES.Length)
                        {
                            bSearchingBaudrate = false;
                            wBaudrate = Info.iSpeed;
                            wBaudrateIndex = 0;
                            OnSearchStatusChanged(eBaudrateSearchStatus.faluire, 0);
                            RILCommonDebug.DBG("Failed StartSearchBaudrate " + Info.ID, false, MODULE_NAME, Tracer.TAG, 293);
                        }
                        continue;
                    }
                    // Disabling the network or stopping its polling ends the thread. This check
                    // comes after the search branch, so a running search continues while the
                    // network is disabled.
                    if (!Enabled || bStopPooling)
                    {
                        // Returning ends the thread. A later StartPooling sees a thread that is no
                        // longer alive and creates a new one.
                        return;
                    }
                    // A closed link is reopened at the start of a pass. Sending still goes ahead
                    // below, where SendMessage fails at once and pings if the link is still down.
                    if (!Connected)
                    {
                        wConnectRetryCount++;
                        if (!OpenConnection())
                        {
                            RILCommonDebug.DBG("not connected to " + Info.ID + " !!!!!", false, MODULE_NAME, Tracer.TAG, 310);
                            if (wConnectRetryCount > 10)
                            {
                                // modem not found inform status
                                ChangeStatus(eHlxStatus.ModemNotFound);
                                wConnectRetryCount = 0;
                            }
                        }
                    }
                    // When MessageCount is 0 and pooling is enabled, slow requests are queued: a
                    // system status request for HLX40 panels, a panel information request while no
                    // database version is known, and an event log index request for every panel.
                    if (MessageCount == 0 && Info.bPooling)
                    {
                        //Add slow pooled messages
                        if (Info is HLX40PanelInfo)
                        {
                            AddMessage(new SystemStatusRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
                        }
                        if (Info.fDBVersion == 0)
                        {
                            AddMessage(new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
                        }
                        AddMessage(new EventsLogIndexRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
                    }
                    // The block above can add messages, so this branch can run in the same pass.
                    if (MessageCount > 0)
                    {
                        // objQueueLock is held for the whole send.
                        // CheckLastEventLogRequestTimeOutExpired and the disable path in
                        // OnEnabledChanged wait until the head message has been sent or dropped.
                        lock (objQueueLock)
                        {
                            // Buffered messages are moved into lstMessages before the head is
                            // read. The head stays in the list until it is finished, so a linked
                            // message stays at the front across passes while its parts are sent.
                            MoveFromBufferToQueue();
                            bLastMessage = lstMessages[0];
                            bHlxUpgrade = null;
                            // For a linked message, the part to send is popped from it while the
                            // linked message itself stays at the head. If no part is left, it is
                            // reported as finished with success, removed, and counts are
                            // recalculated.
                            if (bLastMessage is HlxLinkedMessage)
                            {
                                bHlxUpgrade = (HlxLinkedMessage)bLastMessage;
                                bLastMessage = bHlxUpgrade.PopLinkedMessage();
                                if (bLastMessage == null)
                                {
                                    OnLinkedMessageFinished(true, bHlxUpgrade);
                                    lstMessages.RemoveAt(0);
                                    TriggerPollEvent();
                                    continue;
                                }
                            }
                            // Expired messages are dropped without being sent. For a linked
                            // message the expiry is checked on the popped part, and then the whole
                            // linked message is removed and reported as failed.
                            if (bLastMessage.CanBeExpirated && bLastMessage.Created + bLastMessage.ExpirationTime < DateTime.Now)
                            {
                                RILCommonDebug.DBG("Mensaje eliminado por expiracion: " + bLastMessage.Command + " - " + Info.tDesc + " - " + bLastMessage.Created.ToShortTimeString(), false, MODULE_NAME, Tracer.TAG, 359);
                                if (bHlxUpgrade != null)
                                {
                                    OnLinkedMessageFinished(false, bHlxUpgrade);
                                }
                                lstMessages.RemoveAt(0);
                                continue;
                            }
                            else if (!SendMessage(bLastMessage))
                            {
                                // A send that got no answer after its retries removes the message.
                                // A linked message is reported as failed and dropped together with
                                // its remaining parts.
                                if (bHlxUpgrade != null)
                                {
                                    OnLinkedMessageFinished(false, bHlxUpgrade);
                                }
                                lstMessages.RemoveAt(0);
                            }
                            else
                            {
                                // After a successful send, a linked message stays queued until its
                                // last part has gone out. Plain messages are removed at once.
                                if (bHlxUpgrade != null)
                                {
                                    if (!bHlxUpgrade.HasMessages)
                                    {
                                        OnLinkedMessageFinished(true, bHlxUpgrade);
                                        lstMessages.RemoveAt(0);
                                    }
                                }
                                else
                                {
                                    lstMessages.RemoveAt(0);
                                }
                            }
                            // Counts are recalculated after each send or removal, so DownloadsNum
                            // and the upgrade counters follow the queue.
                            TriggerPollEvent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 400);
                }
            }
        }
        #endregion
        #region Client Methods
        /// <summary>
        /// Receiveds the specified byte in.
        /// </summary>
        /// <param name="data">The byte in.</param>
        /// <param name="buff"></param>
        protected override void Received(byte[] data, ByteBuffer buff)
        {
            // Called with each arrival and the accumulated buffer. A frame is only handled once
            // CheckAnswer returns a position for the current message number bytMsgNum.
            try
            {
                if (bLogAllMessages)
                {
                    RILCommonDebug.DBG(ByteBuffer.ByteArrToString(data), false, MODULE_NAME, Tracer.TAG, 413);
                }
                // objMessageLock stops two calls to Received from parsing at the same time.
                lock (objMessageLock)
                {
                    eHlxCommands bCommand;
                    int pos = buff.CheckAnswer(data, false, (int)bytMsgNum);
                    // -1 means no answer was found. Unless ByteBuffer.IsArrayUniform accepts the
                    // data, a receive fault is set, which SendMessage reads after a timeout to
                    // decide whether to refund a try.
                    if (pos == -1)
                    {
                        // Check uniform array sequence
                        if (!ByteBuffer.IsArrayUniform(data, 0))
                        {
                            SetReceiveFault(true, buff);
                        }
                        return;
                    }
                    // start is the frame position plus the Data field offset. end is the Size byte
                    // plus the Data offset. Example: a frame at position 0 with Size 10 gives
                    // start = Data and end = Data + 10, covering ten data bytes.
                    Int32 start = pos + (int)eHlxProtocolFields.Data;
                    Int32 end = (Int32)buff[pos + (int)eHlxProtocolFields.Size] + (Int32)eHlxProtocolFields.Data;
                    if (bLogAllMessages)
                    {
                        RILCommonDebug.DBG("Header:     " + buff.ToString(pos, (Int32)eHlxProtocolFields.Size), false, MODULE_NAME, Tracer.TAG, 430);
                    }
                    // Hex text of the data bytes, used only in the debug line below for
                    // non-pooling messages.
                    StringBuilder sbData = new StringBuilder();
                    for (int i = start; i < end; i++)
                    {
                        sbData.Append(buff[i].ToString("X2"));
                        sbData.Append(" ");
                    }
                    string strData = sbData.ToString();
                    // The command byte of the reply selects the parser below. A mismatch with the
                    // expected response is only logged, and the reply is still parsed.
                    bCommand = (eHlxCommands)buff[pos + (int)eHlxProtocolFields.Command];
                    if (msgLastCommand != null)
                    {
                        if (!msgLastCommand.Pooling)
                        {
                            // Only non-pooling exchanges are logged, which keeps routine polling
                            // out of the debug log.
                            RILCommonDebug.DBG(msgLastCommand.GetType() + " " + msgLastCommand.Command + " " + bCommand + " " + strData + " " + Info.ID, false, MODULE_NAME, Tracer.TAG, 445);
                        }
                        if (!msgLastCommand.CheckResponse(bCommand))
                        {
                            RILCommonDebug.DBG("Bad response for " + msgLastCommand.Command + " " + msgLastCommand.ExpectedResponse + " " + bCommand, false, MODULE_NAME, Tracer.TAG, 450);
                        }
                    }

                    // Most parsers write into a clone of Info, so the shared panel info is left as
                    // it is. The panel information case copies chosen fields back itself.
                    var newInfo = (AbstractHlxPanelInfo)(((ICloneable)Info).Clone());
                    // Every frame that reaches this point clears the receive fault and sets status
                    // Running, whatever its command, unless ChangeStatus keeps a FoundLocked panel
                    // as it is.
                    SetReceiveFault(false, buff);
                    ChangeStatus(eHlxStatus.Running);

                    switch (bCommand)
                    {
                        #region Received messages
                        // Configuration replies follow one pattern: parse from start into the
                        // clone, then raise the matching event with the clone as data and another
                        // fresh clone of Info.
                        case eHlxCommands.AUTOMATION_CONFIG_REQUEST:
                            //automation information received
                            newInfo.ParseAutomationConfigurationUpload(buff.ToArray(), start);
                            OnAutomationConfigurationReceived(bCommand, newInfo);
                            break;
                        case eHlxCommands.AUTOMATION_KEY_OPTION_REQUEST:
                            //Automation key option received
                            newInfo.ParseAutomationKeyOptionUpload(buff.ToArray(), start);
                            OnAutomationKeyOptionReceived(bCommand, newInfo);
                            break;
                        case eHlxCommands.COMMUNICATIONS_REQUEST:
                            newInfo.ParseCommunicationsUpload(buff.ToArray(), start);
                            OnCommunicationNumbersAndCodesReceived(bCommand, newInfo);
                            break;
                        case eHlxCommands.ENROLLING_REQUEST:
                            //Enrolling ascii received
                            newInfo.ParseEnrollingUpload(buff.ToArray(), start);
                            OnEnrollingReceived(bCommand, newInfo);
                            break;
                        // The index is a big-endian 16-bit value in the first two data bytes.
                        // Example: 0x01 0x2C gives 300. A positive index queues a
                        // FullEventsLogRequestMessage for that block and returns early, so the
                        // shared tail below is skipped.
                        case eHlxCommands.NEXT_PACKET_INDEX:
                            //Next packet requested
                            Int32 pckIndex = (buff[start] << 8) + buff[start + 1];
                            if (pckIndex > 0)
                            {
                                // Nothing is requested when there is no last command, or when a
                                // pooled request already asked for this same index. This keeps a
                                // repeated reply from queuing the same block twice.
                                if (msgLastCommand == null || (bCommPacketNunber == pckIndex && msgLastCommand.Pooling))
                                {
                                    break;
                                }
                                bCommPacketNunber = pckIndex;
                                RILCommonDebug.DBG("Block number: " + Info.ID + " " + pckIndex, false, MODULE_NAME, Tracer.TAG, 530);
                                // The buffer is cleared and polling resumed here because the early
                                // return skips the same steps at the end.
                                buff.ClearBuffer();
                                ContinuePooling(true);
                                AddMessage(new FullEventsLogRequestMessage(Info.ID, Info.AuthCode.ToArray(), pckIndex, msgLastCommand.Pooling));
                                return;
                            }
                            break;
                        // segment is read from data byte 1 before the null check and numbers the
                        // event page. EventNum is segment * 31 plus the record counter. Example:
                        // segment 2, record 5 gives 67.
                        case eHlxCommands.EVENTS_VALUES_REQUEST:
                            List<HlxEventInfo> events = new List<HlxEventInfo>();
                            int segment = buff[1 + start];
                            if (msgLastCommand == null)
                            {
                                break;
                            }
                            // The event log reply holds 8-byte records starting two bytes into the
                            // data, after the segment byte at offset 1. Each record is type,
                            // reporter, minute, hour, day low, day high, year offset and one more
                            // byte. The loop stops at the last whole record before the checksum.
                            for (int i = 2, b = 0; (start + i + 8) < end; i += 8, b++)
                            {
                                // An all-zero record is skipped but still advances b, so later
                                // records keep their place in the numbering.
                                if (buff.Skip(start + i).Take(8).All(bt => bt == 0))
                                {
                                    // empty event
                                    continue;
                                }
                                // The day is a little-endian 16-bit count from bytes 4 and 5,
                                // minus one because AddDays starts from January 1. Example: 0x20
                                // 0x00 gives 31, and January 1 plus 31 days is February 1.
                                int day = ((buff[start + i + 5] << 8) + buff[start + i + 4]) - 1;
                                int hour = buff[start + i + 3];
                                int min = buff[start + i + 2];
                                // 0xFF in the type byte marks an unused record. Like an empty one,
                                // it is skipped but still counted in b.
                                if (buff[start + i] == 0xFF)
                                {
                                    //event unused
                                    continue;
                                }
                                // The year is MODEM_WAIT plus the year byte. An hour of 24 or
                                // more, or a minute of 60 or more, falls back to 0, so the
                                // DateTime constructor gets values in range.
                                var evt = new HlxEventInfo
                                {
                                    EventType = (eHlxEventType)buff[start + i],
                                    EventReporter = buff[start + i + 1],
                                    EventDate = new DateTime((MODEM_WAIT + buff[start + i + 6]), 1, 1,
                                    hour < 24 ? hour : 0, min < 60 ? min : 0, 0).AddDays(day),
                                    EventNum = (segment * 31) + b,
                                    PanelId = Info.ID,
                                    tDesc = Info.tDesc
                                };
                                events.Add(evt);
                            }
                            // The list can be empty when every record was empty or unused; the
                            // event is still raised with its segment.
                            OnEventsReceived(events.ToArray(), segment, msgLastCommand.Pooling);
                            break;
                        case eHlxCommands.GLOBAL_COMMUNICATION_SETTINGS_REQUEST:
                            newInfo.ParseGlobalCommunicationSettingsUpload(buff.ToArray(), start);
                            OnGlobalCommunicationSettingsReceived(bCommand, newInfo);
                            break;
                        case eHlxCommands.GPRS_SETTINGS_REQUEST:
                            newInfo.ParseGPRSSettingsUpload(buff.ToArray(), start);
                            OnGPRSSettingsReceived(bCommand, newInfo);
                            break;
                        case eHlxCommands.INSTALLER_CODE_REQUEST:
                            //Instaler code received
                            newInfo.ParseInstallerCodeUpload(buff.ToArray(), start);
                            OnInstallerCodeReceived(bCommand, newInfo);
                            break;
                        // This command is accepted and only goes through the shared tail: the
                        // buffer is cleared and polling resumes.
                        case eHlxCommands.KEEP_ALIVE_MESSAGE_ASCII_REQ: break;
                        case eHlxCommands.KEEP_ALIVE_MESSAGES_REQUEST:
                            //Message information received
                            newInfo.ParseMessageUpload(buff.ToArray(), start);
                            OnMessagesConfigurationReceived(bCommand, newInfo);
                            break;
                        // This is the only reply that writes back into the shared Info. A false
                        // result from the parser is raised as WrongTypeDetected.
                        case eHlxCommands.PANEL_INFO_RESPONSE:
                            if (msgLastCommand == null)
                            {
                                break;
                            }
                            if (newInfo.ParsePanelInfoUpload(buff.ToArray(), start))
                            {
                                //Panel information received
                                OnPanelInformationReceived(msgLastCommand.Command, newInfo);
                                // A new non-zero database version is copied to Info and decides
                                // the lock. A valid version moves a FoundLocked panel to Running,
                                // and an invalid one sets FoundLocked, which AddMessage and
                                // ChangeStatus then respect. The status is written directly
                                // because ChangeStatus would not leave FoundLocked.
                                if (newInfo.fDBVersion != Info.fDBVersion && newInfo.fDBVersion != 0)
                                {
                                    Info.fDBVersion = newInfo.fDBVersion;
                                    if (Info.IsVersionValid)
                                    {
                                        if (Info.wStatus == (byte)eHlxStatus.FoundLocked)
                                        {
                                            Info.wStatus = (byte)eHlxStatus.Running;
                                        }
                                    }
                                    else
                                    {
                                        Info.wStatus = (byte)eHlxStatus.FoundLocked;
                                    }
                                }
                                else if (Info.IsVersionValid && Info.wStatus == (byte)eHlxStatus.FoundLocked)
                                {
                                    // The version is unchanged, but a panel still marked
                                    // FoundLocked is unlocked if its version is now valid.
                                    Info.wStatus = (byte)eHlxStatus.Running;
                                }
                                // An empty firmware version in the reply leaves the stored one
                                // unchanged.
                                if (newInfo.tFWVersion != Info.tFWVersion && !string.IsNullOrEmpty(newInfo.tFWVersion))
                                {
                                    Info.tFWVersion = newInfo.tFWVersion;
                                }
                            }
                            else
                            {
                                // The clone comes from Info, which this failed parse left
                                // unchanged.
                                OnWrongTypeDetected(msgLastCommand.Command, (AbstractHlxPanelInfo)(((ICloneable)Info).Clone()));
                            }
                            break;
                        // Read at fixed offsets: 39 zone bytes from start, then four sirens from
                        // start+39, four repeaters from start+43 and four keypads from start+47.
                        // Each byte is taken as signed. Example: 0xB5 becomes -75.
                        case eHlxCommands.RSSI_VALUE_REQUEST:
                            var ledsInfo = new HlxRSSIInfo() { ID = Info.ID };
                            for (int i = 0; i < 39; i++)
                            {
                                ledsInfo.Zones[i] = (sbyte)buff[start + i];
                            }

                            for (int i = 0; i < 4; i++)
                            {
                                ledsInfo.Sirens[i] = (sbyte)buff[start + 39 + i];
                                ledsInfo.Repeaters[i] = (sbyte)buff[start + 43 + i];
                                ledsInfo.Keypads[i] = (sbyte)buff[start + 47 + i];
                            }
                            OnRSSIReceived(bCommand, ledsInfo);
                            break;
                        case eHlxCommands.SECURITY_RESPONSE:
                            //Security options received (Transmision, crittical fail...)
                            newInfo.ParseSecurityUpload(buff.ToArray(), start);
                            OnSecurityConfigurationReceived(bCommand, newInfo);
                            break;
                        // Non-OK codes are logged. Every acknowledge, OK or not, is raised with
                        // the command of the message that was sent.
                        case eHlxCommands.SEND_ACKNOWLEDGE:
                            if (msgLastCommand == null)
                            {
                                break;
                            }
                            //Acknowledge received
                            var r = (eHlxAcknowledgeResponse)buff[start];
                            if (r != eHlxAcknowledgeResponse.OK)
                            {
                                RILCommonDebug.DBG(r + " " + msgLastCommand, false, MODULE_NAME, Tracer.TAG, 675);
                            }
                            OnAcknowledgeReceived(r, msgLastCommand.Command);
                            break;
                        // The packet number is big-endian in the first two data bytes, and
                        // RepeatMessage receives packet - 1. Example: 0x00 0x05 gives packet 5 and
                        // RepeatMessage(4).
                        case eHlxCommands.SEND_NAK:
                            if (msgLastCommand == null)
                            {
                                break;
                            }
                            //Negative acknowledge received
                            int packet = (buff[start] << 8) + buff[start + 1];
                            OnWrongBlockReceived(packet, msgLastCommand.Command);
                            // After a NAK, a firmware upgrade or file download queues the block
                            // the panel asked for and then the refused message again, so the next
                            // PopLinkedMessage resends them.
                            if (bHlxUpgrade is FullFirmwareUpgradeMessage)
                            {
                                ((FullFirmwareUpgradeMessage)bHlxUpgrade).ReturnMessage(bLastMessage);
                                ((FullFirmwareUpgradeMessage)bHlxUpgrade).RepeatMessage(packet - 1);
                            }
                            else if (bHlxUpgrade is FullDownloadFileMessage)
                            {
                                ((FullDownloadFileMessage)bHlxUpgrade).ReturnMessage(bLastMessage);
                                ((FullDownloadFileMessage)bHlxUpgrade).RepeatMessage(packet - 1);
                            }
                            break;
                        // FirmVersion packs the whole part in the high nibble and hundredths in
                        // the low nibble. Example: 0x23 gives 2 + 3/100 = 2.03. EEPromVersion is
                        // big-endian from bytes 2 and 3.
                        case eHlxCommands.SYSTEM_BYPASS_REQUEST:
                            var sbInfo = new SystemBypassInfo(Info.ZoneNumber)
                            {
                                ID = Info.ID,
                                FirmVersion = ((buff[start] >> 4) + ((buff[start] & 0x0F) / 100f)),
                                SubVersion = buff[start + 1],
                                EEPromVersion = (buff[start + 2] << 8) + buff[start + 3],
                            };
                            // One bit per zone starting at data byte 4, lowest bit first. Example:
                            // zone 10 reads byte 4 + 1 with mask 1 << 2 = 0x04.
                            for (int i = 0; i < sbInfo.ZoneBypassed.Length; i++)
                            {
                                var byteNumber = i >> 3;
                                var mask = 1 << (i & 7);
                                sbInfo.ZoneBypassed[i] = (buff[start + 4 + byteNumber] & mask) != 0;
                            }
                            OnSystemBypassStatusReceived(new HlxSystemBypassStatusReceivedEventArgs(sbInfo, Info));
                            break;
                        // ParseSystemStatusUpload is called on Info itself, not on the clone.
                        case eHlxCommands.SYSTEM_PARTIAL_DOWNLOAD_REQUEST:
                            if (msgLastCommand == null)
                            {
                                break;
                            }
                            //Panel system status received
                            var sysStatus = Info.ParseSystemStatusUpload(buff.ToArray(), start);
                            // A panel clock at DEFAULT_DATE raises WrongDateReceived once. The
                            // flag is only cleared by a reply with a real time, so repeated bad
                            // dates do not raise it again.
                            if (sysStatus.PanelTime == BaseEntityInfo.DEFAULT_DATE)
                            {
                                if (!bIsFirstSysInfoReceived)
                                {
                                    OnWrongDateReceived(bCommand, newInfo);
                                    bIsFirstSysInfoReceived = true;
                                }
                            }
                            else
                            {
                                bIsFirstSysInfoReceived = false;
                            }

                            //avoid receive info event lags  when receiving the next block of events
                            if (!msgLastCommand.Pooling || bStatus == null || bStatus.GetDifferences(sysStatus).Count(dif => !dif.Equals("hSkSiRen")) != 0)
                            {
                                // Reached for every non-pooled request, for the first status, or
                                // when a pooled status differs from bStatus in anything besides
                                // the one excluded difference name. bStatus then becomes the new
                                // baseline, and unchanged pooled replies raise nothing.
                                bStatus = sysStatus;
                                OnSystemStatusReceived(bCommand, sysStatus);
                            }
                            break;
                        // These replies are parsed as zone information.
                        case eHlxCommands.WRITE_CONFIG_DATA:
                            newInfo.ParseZoneInformationUpload(buff.ToArray(), start);
                            //ZoneInformation received
                            OnZoneInformationReceived(bCommand, newInfo);
                            break;
                        // Raised as EraseEndedReceived with a clone of Info as data and no second
                        // info.
                        case eHlxCommands.HLX_PING_ASCII:
                            OnEraseEndedReceived(bCommand);
                            break;
                        case eHlxCommands.KEEP_ALIVE_STATUS_REQUEST:
                            // Four records of four bytes, where record i starts at start + 4 * i.
                            // In the first byte, bit 0 is Ready, bits 1-2 are the arm mode, and
                            // bits 3-7 are AC fail, low battery, tamper, supervision and jamming.
                            // Bits 0-2 of the second byte are no line, panic and memory alarm.
                            // Example: first byte 0x05 gives Ready true and arm mode 2.
                            var kaInfo = new HlxKeepAliveStatusInfo[4];
                            for (int i = 0; i < kaInfo.Length; i++)
                            {
                                kaInfo[i] = new HlxKeepAliveStatusInfo
                                {
                                    Ready = (buff[start + (i << 2)] & 1) != 0,
                                    Arm = (eArmMode)((buff[start + (i << 2)] >> 1) & 0x3),
                                    AcFail = (buff[start + (i << 2)] & 0x08) != 0,
                                    LowBattery = (buff[start + (i << 2)] & 0x10) != 0,
                                    SystemTamper = (buff[start + (i << 2)] & 0x20) != 0,
                                    SystemSupervision = (buff[start + (i << 2)] & 0x40) != 0,
                                    RFJamming = (buff[start + (i << 2)] & 0x80) != 0,
                                    NoTelephoneLine = (buff[start + (i << 2) + 1] & 1) != 0,
                                    Panic = (buff[start + (i << 2) + 1] & 2) != 0,
                                    MemoryAlarm = (buff[start + (i << 2) + 1] & 4) != 0,
                                };
                            }
                            OnKeepAliveStatusReceived(new HlxKeepAliveStatusReceivedEventArgs(kaInfo, Info.ID));
                            break;
                            #endregion
                    }
                    //Important for clear the buffer
                    buff.ClearBuffer();
                    // Polling resumes only when a command was sent. A frame that arrives with no
                    // last command just clears the buffer.
                    if (msgLastCommand != null)
                    {
                        ContinuePooling(true);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 788);
                // A parse error is logged and ContinuePooling is called with false instead of
                // true.
                ContinuePooling(false);
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns></returns>
        protected override bool SendMessage(BaseHlxMessage msg)
        {
            // Returns true only when the answer signal is set within the timeout on some try.
            // Every other path logs and pings. A timeout also raises TimeOutNow, which sets status
            // TimeOut.
            try
            {
                // If the port is not open send ping
                if (!Connected)
                {
                    // Without a link, nothing is sent and no retries run. The polling loop then
                    // removes the message as failed.
                    RILCommonDebug.DBG("HlxNetwork, Port not open. Sending ping! " + msg.Command + " " + Info.ID, false, MODULE_NAME, Tracer.TAG, 801);
                    LogPing();
                    return false;
                }

                // Set the max amount of retries
                Int32 retries = bSearchingBaudrate || msg.Pooling ? 1 : 3;
                // A malformed answer refunds a try once per message.
                Int32 refunds = 1;
                // msgLastCommand is set before sending so Received can check the reply against it
                // and pass its command to events.
                msgLastCommand = msg;

                // The message number wraps from 255 to 0, so it stays within one byte. Received
                // passes it to CheckAnswer.
                if (bytMsgNum == 255)
                {
                    bytMsgNum = 0;
                }
                else
                {
                    bytMsgNum++;
                }

                // Log the message sent
                if (!msg.Pooling)
                {
                    RILCommonDebug.DBG(Info.ID + " " + msg.Command + " " + msg, false, MODULE_NAME, Tracer.TAG, 819);
                }

                // Get the message bytes
                Byte[] bOut = msg.GetMessage(0);

                //Change the time out if it is necessary
                int reqTimeOut = msgLastCommand is StartFirmwareUpgradeMessage ? HLX_TIME_OUT_TO_FIRMWARE_UPDATES : REQUEST_TIMEOUT;

                // Wait to receive expected answer
                try
                {
                    // The signal is reset once before the first try, not before each retry, so an
                    // answer that arrives late for one try still ends the wait on the next.
                    areAnswer.Reset();
                    while (retries > 0)
                    {
                        // Send message and wait for the answer
                        retries--;
                        // The input buffer is cleared before each send so leftovers from an
                        // earlier try are not parsed as this answer. bReceiveFault is cleared
                        // after Send so only faults from this try count.
                        bufIn.ClearBuffer();
                        Send(bOut);
                        bReceiveFault = false;
                        // Waits up to reqTimeOut milliseconds: HLX_TIME_OUT_TO_FIRMWARE_UPDATES
                        // for a StartFirmwareUpgradeMessage, REQUEST_TIMEOUT otherwise.
                        if (areAnswer.WaitOne(reqTimeOut, false))
                        {
                            return true;
                        }
                        // Example with three retries: try 1 gets a bad frame and is refunded, and
                        // the next three tries time out. That makes four sends before the timeout
                        // path.
                        if (bReceiveFault)
                        {
                            if (bLogHeaderErrors)
                            {
                                RILCommonDebug.DBG("Bad answer", false, MODULE_NAME, Tracer.TAG, 841);
                            }
                            // The first malformed answer refunds the attempt; later ones use up
                            // retries, so a panel that keeps sending bad frames runs out of them.
                            if (refunds-- > 0)
                                retries++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while waiting ends the retries and falls through to the timeout
                    // path below.
                    RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 849);
                }

                // If we reach that point 
                RILCommonDebug.DBG("HlxNetwork, " + msgLastCommand.GetType() + " : " + msgLastCommand.Command + " " + Info.ID, false, MODULE_NAME, Tracer.TAG, 851);
                // Reached when every try ran out or the wait threw. OnTimeOutNow writes TimeOut to
                // wStatus directly, without ChangeStatus, so a FoundLocked panel is marked TimeOut
                // too.
                OnTimeOutNow(msg);
                LogPing();
                return false;
            }
            catch (Exception ex)
            {
                // Errors before the wait are logged, and false is returned without raising
                // TimeOutNow.
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 858);
                LogPing();
                return false;
            }
        }

        /// <summary>
        /// Sends the specified bytes.
        /// </summary>
        /// <param name="bytOut">The bytes.</param>
        protected override void Send(byte[] bytOut)
        {
            // Bytes are written only when the connection reports connected. Otherwise the call
            // does nothing and SendMessage waits out its timeout.
            try
            {
                if (conConnection.Connected)
                {
                    if (bLogAllMessages)
                    {
                        RILCommonDebug.DBG("Send> " + ByteBuffer.ByteArrToString(bytOut), false, MODULE_NAME, Tracer.TAG, 873);
                    }
                    conConnection.SendData(bytOut, bytOut.Length);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 880);
            }
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <returns>True if the connection was succesfully. False otherwise</returns>
        protected override bool OpenConnection()
        {
            // Each call builds a new connection object from the current Info after disconnecting
            // the old one and removing its handler. Reopening at a new speed or address therefore
            // leaves one OnDataRead subscription, not two.
            try
            {
                // If not enabled do nothing
                if (!Enabled)
                {
                    // A disabled network never opens. During a baudrate search this makes every
                    // candidate fail, so the search ends in faluire.
                    return false;
                }

                try
                {
                    if (conConnection != null)
                    {
                        // Disconnect the connection to the port first
                        conConnection.Disconnect();
                        conConnection.SockRead -= OnDataRead;
                    }

                    switch (Info.wType)
                    {
                        case eHlxNetworkType.IP:
                            // IP links use a Winsock built from the stored address bytes and port.
                            conConnection = new Winsock(Info.wIp.ToArray(), Info.iPort, 4096);
                            break;
                        // Serial and GPRS links both use a ComPort at Info.iSpeed with 8 data
                        // bits, no parity and one stop bit. A missing port returns false and
                        // leaves the old connection disconnected.
                        case eHlxNetworkType.Serial:
                        case eHlxNetworkType.GPRS:
                            if (!ComPort.PortExists(Info.iPort))
                            {
                                RILCommonDebug.DBG("ComPort" + Info.iPort + " don't exists!!!", false, MODULE_NAME, Tracer.TAG, 913);
                                return false;
                            }
                            conConnection = new ComPort(Info.iPort, Info.iSpeed, Parity.None, 8, StopBits.One);
                            break;
                        default:
                            // Any other network type returns false without creating a connection.
                            return false;

                    }
                    // The read handler is attached before Connect, so data that arrives right
                    // after connecting reaches OnDataRead.
                    conConnection.SockRead += OnDataRead;

                    if (conConnection.Connect())
                    {
                        // Connected is checked again after Connect returns true, and only then
                        // does the open count as a success.
                        Thread.Sleep(0);
                        if (Connected)
                        {
                            // GPRS links do not set Running on connect. Their status becomes
                            // Running when a frame arrives in Received.
                            if (Info.wType != eHlxNetworkType.GPRS)
                            {
                                ChangeStatus(eHlxStatus.Running);
                            }
                            RILCommonDebug.DBG("HlxNetwork, " + Info.ID + " connected!!!!!", false, MODULE_NAME, Tracer.TAG, 932);
                            return true;
                        }
                    }
                    RILCommonDebug.DBG("HlxNetwork, " + Info.ID + " unconnected.", false, MODULE_NAME, Tracer.TAG, 936);
                    // A failed connect pings the address when the link is IP.
                    LogPing();
                    return false;
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 942);
                    return false;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 948);
            }
            return false;
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        protected override void CloseConnection()
        {
            try
            {
                // Nothing happens when the link is already down. Otherwise ContinuePooling is
                // called with false before disconnecting.
                if (Connected)
                {
                    // Close the port
                    ContinuePooling(false);
                    RILCommonDebug.DBG("HlxNetwork: Closing connection. " + Info.ID, false, MODULE_NAME, Tracer.TAG, 960);
                    conConnection.Disconnect();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG, 966);
            }
        }
        #endregion
        #region Handle Events

        /// <summary>
        /// Called when [panel information received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnPanelInformationReceived(eHlxCommands b, BaseEntityInfo c)
        {
            // Like the other device raisers below, this checks for subscribers first and passes
            // the command, the parsed info and a fresh clone of Info, so handlers get a copy of
            // the live panel info.
            if (PanelInformationReceived != null)
            {
                PanelInformationReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [automation configuration received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnAutomationConfigurationReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (AutomationConfigurationReceived != null)
            {
                AutomationConfigurationReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [automation key option received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnAutomationKeyOptionReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (AutomationKeyOptionReceived != null)
            {
                AutomationKeyOptionReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [enrolling received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnEnrollingReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (EnrollingReceived != null)
            {
                EnrollingReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [global communication settings received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnGlobalCommunicationSettingsReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (GlobalCommunicationSettingsReceived != null)
            {
                GlobalCommunicationSettingsReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [gprs settings received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnGPRSSettingsReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (GPRSSettingsReceived != null)
            {
                GPRSSettingsReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [installer code received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnInstallerCodeReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (InstallerCodeReceived != null)
            {
                InstallerCodeReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [messages configuration received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnMessagesConfigurationReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (MessagesConfigurationReceived != null)
            {
                MessagesConfigurationReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [zone information received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnZoneInformationReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (ZoneInformationReceived != null)
            {
                ZoneInformationReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [security configuration received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnSecurityConfigurationReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (SecurityConfigurationReceived != null)
            {
                SecurityConfigurationReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [communication settings received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnCommunicationNumbersAndCodesReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (CommunicationNumbersAndCodesReceived != null)
            {
                CommunicationNumbersAndCodesReceived(this, new HLXDeviceEventArgs(b, c, (AbstractHlxPanelInfo)((ICloneable)Info).Clone()));
            }
        }
        /// <summary>
        /// Called when [erase ended received].
        /// </summary>
        /// <param name="b">The b.</param>
        private void OnEraseEndedReceived(eHlxCommands b)
        {
            if (EraseEndedReceived != null)
            {
                // Here a clone of Info is the data and the third argument is null.
                EraseEndedReceived(this, new HLXDeviceEventArgs(b, (AbstractHlxPanelInfo)((ICloneable)Info).Clone(), null));
            }
        }
        /// <summary>
        /// Called when [system status received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnSystemStatusReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (SystemStatusReceived != null)
            {
                // The system status, RSSI, wrong type and wrong date events pass null instead of a
                // panel info clone.
                SystemStatusReceived(this, new HLXDeviceEventArgs(b, c, null));
            }
        }
        /// <summary>
        /// Called when [RSSI received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnRSSIReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (RSSIReceived != null)
            {
                RSSIReceived(this, new HLXDeviceEventArgs(b, c, null));
            }
        }
        /// <summary>
        /// Called when [wrong type detected].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnWrongTypeDetected(eHlxCommands b, BaseEntityInfo c)
        {
            if (WrongTypeDetected != null)
            {
                WrongTypeDetected(this, new HLXDeviceEventArgs(b, c, null));
            }
        }
        /// <summary>
        /// Called when [keep alive status received].
        /// </summary>
        /// <param name="b">The b.</param>
        private void OnKeepAliveStatusReceived(HlxKeepAliveStatusReceivedEventArgs b)
        {
            if (KeepAliveStatusReceived != null)
            {
                KeepAliveStatusReceived(this, b);
            }
        }
        /// <summary>
        /// Called when [system bypass status received].
        /// </summary>
        /// <param name="b">The b.</param>
        private void OnSystemBypassStatusReceived(HlxSystemBypassStatusReceivedEventArgs b)
        {
            if (SystemBypassStatusReceived != null)
            {
                SystemBypassStatusReceived(this, b);
            }
        }

        /// <summary>
        /// Called when [wrong date received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnWrongDateReceived(eHlxCommands b, BaseEntityInfo c)
        {
            if (WrongDateReceived != null)
            {
                WrongDateReceived(this, new HLXDeviceEventArgs(b, c, null));
            }
        }
        /// <summary>
        /// Called when [acknowledge received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnAcknowledgeReceived(eHlxAcknowledgeResponse b, eHlxCommands c)
        {
            if (AcknowledgeReceived != null)
            {
                // The acknowledge event carries only the response code, the command and the panel
                // ID.
                AcknowledgeReceived(this, new HlxCommandResponseEventArgs(b, c, Info.ID));
            }
        }
        /// <summary>
        /// Called when [wrong block received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnWrongBlockReceived(int b, eHlxCommands c)
        {
            if (WrongBlockReceived != null)
            {
                // The event carries the packet number the panel asked for, the command that was
                // refused and the panel ID.
                WrongBlockReceived(this, new HlxWrongNumberEventArgs(b, c, Info.ID));
            }
        }
        /// <summary>
        /// Called when [search status changed].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        private void OnSearchStatusChanged(eBaudrateSearchStatus b, int c)
        {
            if (SearchStatusChanged != null)
            {
                // c is the speed found, or 0 when the search starts or fails.
                SearchStatusChanged(this, new HlxSearchStatusEventArgs(Info.ID, b, c));
            }
        }
        /// <summary>
        /// Called when [time out now].
        /// </summary>
        /// <param name="b">The b.</param>
        private void OnTimeOutNow(BaseProtocolMessage b)
        {
            // The status is set to TimeOut before handlers run, so they already see it.
            Info.wStatus = (byte)eHlxStatus.TimeOut;
            if (TimeOutNow != null)
            {
                TimeOutNow(this, new TimeOutNowEventArgs(b));
            }
        }

        /// <summary>
        /// Called when [linked message finished].
        /// </summary>
        /// <param name="b"></param>
        /// <param name="c"></param>
        private void OnLinkedMessageFinished(bool b, BaseHlxMessage c)
        {
            if (LinkedMessageFinished != null)
            {
                // b is the success flag: true when the linked message ran out of parts, false when
                // it expired or a part went unanswered.
                LinkedMessageFinished(this, new HlxLinkedMessageFinishedEventArgs(c.Command, (AbstractHlxPanelInfo)((ICloneable)Info).Clone(), b));
            }
        }
        /// <summary>
        /// Called when [events received].
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        /// <param name="d"></param>
        private void OnEventsReceived(HlxEventInfo[] b, int c, bool d)
        {
            if (EventsReceived != null)
            {
                // d is the Pooling flag of the request that produced the events.
                EventsReceived(this, new HlxEventsReceivedEventArgs(b, Info.ID, c, d));
            }
        }
        /// <summary>
        /// Triggers the poll event.
        /// </summary>
        private void TriggerPollEvent()
        {
            // Recalculate the pending messages counters
            if (CheckLastEventLogRequestTimeOutExpired())
            {

            }
        }

        #endregion

        #region public

        /// <summary>
        /// Called when [status changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EntityStatusChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            // The log reads Info.wStatus, which already holds the new status. args.PrevStatus is
            // the value passed on.
            RILCommonDebug.DBG("Network " + Info.ID + " changed status to " + (eHlxStatus)Info.wStatus, false, MODULE_NAME, Tracer.TAG, 1185);
            RaiseStatusChanged(args.PrevStatus);
        }

        /// <summary>
        /// Called when [enabled changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // GeneralLock keeps enable and disable changes from running at the same time.
            lock (GeneralLock)
            {
                if (Info.bEnabled)
                {
                    // If is OK
                    // Try to open the port
                    if (OpenConnection() && !trdPooling.IsAlive)
                    {
                        StartPooling();
                    }
                    else
                    {
                        ChangeStatus(eHlxStatus.ClosedPort);
                    }
                }
                else
                {
                    // Disabling drops every queued and buffered message, taking the queue lock and
                    // then the buffer lock. It then recalculates counts, stops polling and closes
                    // the link.
                    ChangeStatus(eHlxStatus.Disabled);
                    lock (objQueueLock)
                    {
                        lock (objBufferLock)
                        {
                            lstBufferMessages.Clear();
                        }
                        lstMessages.Clear();
                    }
                    // Recalculating counts after the clear sets all pending counters to zero.
                    TriggerPollEvent();
                    StopPooling(false);
                    CloseConnection();
                }
                // The base handler runs last, still inside GeneralLock.
                base.OnEnabledChanged(sender, args);
            }
        }
        /// <summary>
        /// Recalculates the pending messages counters.
        /// </summary>
        /// <returns>True if the number of pending downloads changed</returns>
        private bool CheckLastEventLogRequestTimeOutExpired()
        {
            // The counters are rebuilt from scratch on each call, and pooled messages are ignored.
            // Example: one plain download plus an upgrade with MessageNumber 12 and
            // TotalMessageCount 50 gives DownloadsNum 13, UpgradeMessages 12 and
            // TotalUpgradeMessages 50.
            long lastNumDownloads = DownloadsNum;
            UpgradeMessages = 0;
            TotalUpgradeMessages = 0;
            DownloadsNum = 0;
            lock (objQueueLock)
            {
                // The buffer is moved into the queue first, so messages not yet moved are counted
                // too.
                MoveFromBufferToQueue();
                foreach (BaseHlxMessage msg in lstMessages.Where(msg => !msg.Pooling))
                {
                    if (msg is HlxLinkedMessage)
                    {
                        DownloadsNum += ((HlxLinkedMessage)msg).MessageNumber;
                        if (msg is FullFirmwareUpgradeMessage)
                        {
                            TotalUpgradeMessages += ((FullFirmwareUpgradeMessage)msg).TotalMessageCount;
                            UpgradeMessages += ((FullFirmwareUpgradeMessage)msg).MessageNumber;
                        }
                    }
                    else
                    {
                        DownloadsNum++;
                    }
                }
            }
            // Reports whether DownloadsNum changed from its value before the recount.
            bool result = lastNumDownloads != DownloadsNum;
            return result;
        }

        /// <summary>
        /// Changes the status.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        private void ChangeStatus(eHlxStatus newStatus)
        {
            // A locked panel keeps its status
            if (Info.wStatus == (byte)eHlxStatus.FoundLocked)
            {
                return;
            }

            // Every other status is overwritten. Code that must leave FoundLocked, such as the
            // panel information reply, writes wStatus directly.
            Info.wStatus = (byte)newStatus;
        }

        /// <summary>
        /// Adds or replaces a link.
        /// </summary>
        /// <param name="b_Link">The link.</param>
        internal void AddLink(HLXACLinkInfo b_Link)
        {
            // A link whose ID already exists is replaced, so each ID appears once in bACLinks.
            if (!bACLinks.ContainsKey(b_Link.ID))
            {
                bACLinks.Add(b_Link.ID, b_Link);
            }
            else
            {
                bACLinks[b_Link.ID] = b_Link;
            }
        }
        /// <summary>
        /// Adds the links.
        /// </summary>
        /// <param name="zonesLKs">The zones l ks.</param>
        internal void AddLinks(IEnumerable<HLXACLinkInfo> zonesLKs)
        {
            // A null sequence is ignored. Within one call, a later link with a repeated ID
            // replaces the earlier one.
            if (zonesLKs != null)
            {
                foreach (var link in zonesLKs)
                {
                    AddLink(link);
                }
            }
        }
        /// <summary>
        /// Removes a link.
        /// </summary>
        /// <param name="b_nId">The link ID.</param>
        internal void RemoveLink(int b_nId)
        {
            // Removing an ID that is not present does nothing.
            if (bACLinks.ContainsKey(b_nId))
            {
                bACLinks.Remove(b_nId);
            }

        }
        #endregion
    }
}
