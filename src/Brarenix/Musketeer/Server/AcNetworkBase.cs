/*
 * Base class for access-control networks that sends protocol messages to panels over one
 * connection and routes panel answers to subscribers as events. SendMessage numbers each frame,
 * sends it, and waits on areAnswer for a reply, retrying up to GetRetries times; after the last
 * retry it calls OnSendingFault, and on 825 networks it also raises TimeOutNow and closes the
 * connection. Derived networks supply the panel collection and queue work through the abstract
 * Add* methods. They call the On* handlers when a panel fails, recovers, changes status or is
 * switched on or off; these handlers keep panel statuses, the failed-panel count and the download
 * counters in step. Panel statuses that depend on the network state come from GetPanelStatus.
 * Three locks guard the panel enumeration, the download counters and the fast-download flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using SendSpecialRequestsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.SendSpecialRequestsMessage;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The generic parameters tie one message type, network info, panel type and buffer type
    /// together, so the casts to TPanel and TPanelInfo made throughout this class hold for one
    /// concrete network.
    /// </summary>
    abstract class AcNetworkBase<TMessage, TNetworkInfo, TPanel, TPanelInfo, TByteBuffer> : NetworkBase<TMessage, TNetworkInfo, TByteBuffer>, IAcNetwork
        where TMessage : BaseAcProtocolMessage
        where TNetworkInfo : BaseNetworkInfo
        where TPanel : PanelBase<TPanelInfo, TNetworkInfo, TMessage>
        where TPanelInfo : BasePanelInfo
        where TByteBuffer : ByteBuffer, new()
    {
        protected int tryconnect = 0;
        /// <summary>
        /// Lock object exposed to derived networks; no member of this class takes it.
        /// </summary>
        protected readonly object syncPool = new Object();

        /// <summary>
        /// Volatile so that a read on one thread sees the value last written by another thread
        /// without taking a lock.
        /// </summary>
        protected volatile bool CanPool = true;

        /// <summary>
        /// Held while the Panels enumeration is walked in OnStatusChanged to reset panel statuses.
        /// </summary>
        protected readonly Object objDictonaryLock    = new Object();
        /// <summary>
        /// Guards DownloadsNum, UpgradeMessages, UpgradePanels and TotalUpgradeMessages while they
        /// are rebuilt or cleared.
        /// </summary>
        private   readonly Object objDownloadsLock    = new Object();
        /// <summary>
        /// Guards writes to bFastDownload made through SetFastDownload.
        /// </summary>
        private   readonly Object objTimerLock        = new Object();

        private const int FAST_TIMER_LOOP = 250;
        /// <summary>
        /// Queue size at which fast download is switched on or off; OnDownloadStatusChanged
        /// compares the sum of pending downloads and upgrade messages against it.
        /// </summary>
        private const int DOWNLOADS_TO_FAST = 20;
        protected const int SKIP = 30;
        protected const int SLEEP_BEFORE_NEXT_COMMAND = 5;
        protected const int INFO_REQUEST_AFTER_FW_UPGRADE = 40000;
        protected const int DELETE_PANEL_TIMEOUT = 40000;

        protected bool bDisableBootCheck;
        protected bool bEnableFastDownload;
        protected bool bLowerPriorityProblenNetworks;
        /// <summary>
        /// Count of panels that have reported a failure and not yet cancelled it; OnPanelFailed
        /// increments it and OnPanelFailCanceled decrements it.
        /// </summary>
        protected int iFailedPanels;
        /// <summary>
        /// Checked after each unanswered attempt in SendMessage; when set, the retry loop returns
        /// false at once and OnSendingFault is not called.
        /// </summary>
        protected bool bAbortSending;

        #region ----------------- Events -----------------
        /// <summary>
        /// Each event below is raised by a matching Raise helper further down. The sender differs
        /// by event: answers use the panel, network-wide events use the network, and TransportState
        /// uses the network info.
        /// </summary>
        public event EventHandler<AnswerAck80EventArgs> AnswerAck80;
        public event EventHandler<AnswerEventsEventArgs> AnswerEvents;
        public event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;
        public event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;
        public event EventHandler<AnswerTimeEventArgs> AnswerTime;
        public event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;
        public event EventHandler<EventNumChangedEventArgs> EventNumChanged;
        public event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;
        public event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;
        public event EventHandler<ManualOperationStateEventArgs> ManualOperationState;
        public event EventHandler<ManualOperationStateEventArgs> FirmwareProgrammAC825ExtensionsState;
        public event EventHandler<EventArgs> NetworkFailed;
        public event EventHandler<PanelDetectedEventArgs> PanelDetected;
        public event EventHandler<SearchExtensionManualEventArgs> _ehSearchExtensionManual;
        public event EventHandler<PanelFailedEventArgs> PanelFailed;
        public event EventHandler<EntityEventArgs> PanelFailCanceled;
        public event EventHandler<StatusChangedEventArgs> PanelStatusChanged;
        public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        public event EventHandler<TransportStateEventArgs> TransportState;
        public event EventHandler<FullUploadEventArgs> FullUploadStatus;
        public event EventHandler<EventArgs> PanelsUpdated;
        #endregion

        #region ----------------- Properties -----------------
        /// <summary>
        /// Hides the base Info so callers see it as BaseNetworkInfo.
        /// </summary>
        new public BaseNetworkInfo Info
        {
            get
            {
                return (BaseNetworkInfo)base.Info;
            }

            // A value that is not a TNetworkInfo is ignored without an error, so the stored info
            // stays unchanged.
            set
            {
                if (value is TNetworkInfo)
                {
                    base.Info = (TNetworkInfo)value;
                }
            }
        }

        /// <summary>
        /// Number of downloads in database for this network
        /// </summary>
        public Int64 DownloadsNum
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt by OnDownloadStatusChanged as the number of panels whose TotalUpgradeMessages is
        /// above zero.
        /// </summary>
        public Int32 UpgradePanels
        {
            get;
            private set;
        }

        /// <summary>
        /// Sum of the panels' UpgradeMessages, counting only panels with a firmware upgrade in
        /// progress.
        /// </summary>
        public Int64 UpgradeMessages
        {
            get;
            private set;
        }

        public Int64 TotalUpgradeMessages
        {
            get;
            private set;
        }

        /// <summary>
        /// Distance from the frame start to the size byte, plus four; VerifyChecksum subtracts
        /// four, so with the default 9 it reads the size byte at startByte + 5.
        /// </summary>
        protected virtual int SizeOffset
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// Per network panel
        /// </summary>
        public virtual IPanel this[int id]
        {
            // The base returns null for every id. RaiseTimeOutNow casts this result to TPanel, so
            // networks that send messages override it.
            get { return null; }
        }

        /// <summary>
        /// Network panels
        /// </summary>
        public virtual IEnumerable<IPanel> Panels
        {
            // The base returns null. RaiseNetworkFailed, OnDownloadStatusChanged, OnStatusChanged
            // and OnPanelFailed all enumerate this collection.
            get { return null; }
        }

        /// <summary>
        /// for example - ACTION PC is fast
        /// </summary>
        protected virtual Boolean FastCommand => true;

        /// <summary>
        /// For seting values form Networkform
        /// </summary>
        public ConnectionStatistics ConnectionStatistics
        {
            // Returns null rather than throwing while no connection object exists.
            get
            {
                return this.conConnection == null ? null : this.conConnection.Statistics;
            }
        }

        #endregion

        #region ----------------- Interface methods -----------------
        public BaseNetworkInfo GetInfo()
        {
            return Info;
        }

        /// <summary>
        /// Pings the address taken from the current network info.
        /// </summary>
        public override void LogPing() => LogPing(Info.IPAddress());

        /// <summary>
        /// Empty on purpose, so derived networks that have no polling loop need not override it.
        /// </summary>
        public override void StartPooling()
        {
            //A couse not every interface is neccesery 
            //all derived implementations muthave not polimorphism desine exeption call
            //if this function is not overrided i force overided and do nothing!!!
        }

        /// <summary>
        /// Accepts primitives, enums and strings, so that the status report only lists values that
        /// format readably.
        /// </summary>
        private Boolean ValidGetStatusPropertyOrField(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(String);
        }

        /// <summary>
        /// See a call for see the calls for RaiseAnswerTime() and for GetStatus()
        /// in LoadTest form for print report
        /// in NetworkForm form 
        /// </summary>
        public virtual String GetStatus()
        {
            // Any failure while building the report is logged, and the literal ERROR is returned
            // instead of the text.
            try
            {
                StringBuilder builder = new StringBuilder();
                // The first line is the network description and the second is the status name;
                // then come name = value pairs read by reflection from the public properties and
                // fields of the runtime type.
                builder.AppendLine(Info.tDesc);
                builder.AppendFormat("Status = {0}\n\r", (eNetworkStatus)Info.wStatus);

                Type t = GetType();

                foreach(PropertyInfo prop in t.GetProperties().Where(p => ValidGetStatusPropertyOrField(p.GetType())))
                {
                    builder.AppendFormat("{0} = {1}\n\r", prop.Name, prop.GetValue(this, null));
                }

                foreach (FieldInfo prop in t.GetFields().Where(p => ValidGetStatusPropertyOrField(p.GetType())))
                {
                    builder.AppendFormat("{0} = {1}\n\r", prop.Name, prop.GetValue(this));
                }

                return builder.ToString();
            }
            catch( Exception ex )
            {
                RILCommonDebug.ErrorLog(ex);
                return "ERROR";
            }
        }
        #endregion

        #region ----------------- Network methods and callbacks -----------------
        public virtual void Pool()
        {
            //A couse not every interface is neccesery 
            //all derived implementations muthave not polimorphism desine exeption call
            //if this function is not overrided i force overided and do nothing!!!
        }

        /// <summary>
        /// Nothing to release at this level; derived networks own their resources.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The order is fixed: base stop, then stop polling, then close the connection, so the
        /// polling thread is told to stop before the transport goes away.
        /// </summary>
        public override void StopNetwork()
        {
            base.StopNetwork();
            StopPooling(true);
            CloseConnection();
        }

        internal void RestoreDownloadsFromDB( TPanel pnl )
        {
            try
            {
                if (!pnl.Info.bVersionOK)
                    return;

                ePanelStatus   panelStatus = (ePanelStatus)pnl.Info.wStatus;
                if (panelStatus == ePanelStatus.Active)
                    return;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Writes the flag under objTimerLock so it is not changed while other code holding the
        /// same lock reads it.
        /// </summary>
        protected void SetFastDownload(Boolean fast)
        {
            lock (objTimerLock)
            {
                bFastDownload = fast;
            }
        }

        /// <summary>
        /// Changes the polling thread's priority only when its state is exactly Running, Background
        /// or WaitSleepJoin, and logs the new priority only when it differs from the old one.
        /// </summary>
        protected void SetThreadPriority(ThreadPriority threadPriority)
        {
            if (trdPooling != null)
            {
                switch (trdPooling.ThreadState)//Rude but effective
                {
                    case ThreadState.Running:
                    case ThreadState.Background:
                    case ThreadState.WaitSleepJoin:
                        ThreadPriority prev = trdPooling.Priority;
                        trdPooling.Priority = threadPriority;
                        if (prev != trdPooling.Priority)
                            RILCommonDebug.DBG("Thread priority " + trdPooling.Priority.ToString());
                        break;
                    default:
                        break;
                }
            }

        }
        #endregion

        #region ----------------- Panel methods -----------------
        /// <summary>
        /// Abstract operations that each concrete network implements for its own protocol. The Add*
        /// methods queue work for a panel and return whether it was accepted.
        /// </summary>
        public abstract void AddGlobalAntipass(GlobalAntipUserSlotInfo info);
        public abstract bool AddMessage(DownloadInfo dwn);
        public abstract bool AddMessages(DownloadInfo[] dwn);
        public abstract bool AddFirmwareRequest(int pnlid, bool isdouble, eACType eACType);
        public abstract bool AddSearchExtensionManualRequset(int pnlid);
        public abstract bool AddUpdateTime(int pnlid, bool automatic);
        public abstract bool AddRequestTime(int pnlid);
        public abstract bool AddManualOperation(ManualOperaionInfo manual, int pnlid);
        public abstract bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb);
        public abstract bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc);
        public abstract bool AddFirmwareUpgrade(int pnlid, string firmware);
        public abstract bool AddFirmwareUpgradeExtensions(int pnlid, string firmware, int[] extIds, string frmwareVersion);
        public abstract void AddConfigurationModeAC825(bool conf);
        public abstract void UpdatePanel(BasePanelInfo info);
        protected abstract bool HasPanel(int id);
        protected abstract void CheckPanelStatuses();
        protected abstract void SetNetworkDisconnected();
        internal abstract void ClearPanelsMessages();
        protected abstract void DownloadsFromDatabase();
        protected abstract int GetRetries(TMessage msg);

        #endregion

        #region ----------------- Protected methods -----------------

        /// <summary>
        /// Polling is stopped and the network marked disconnected before the transport is closed,
        /// so no new command is started on a closing connection. Errors are logged and never
        /// rethrown.
        /// </summary>
        protected override void CloseConnection()
        {
            try
            {
                ContinuePooling(false);
                SetNetworkDisconnected();
                RILCommonDebug.DBG("Disconnect");
                if (conConnection != null)
                    conConnection.Disconnect();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        /// <summary>
        /// The offset a panel's clock is set with: the panel's own offset, plus the network's
        /// daylight saving time when the network defines it.
        /// </summary>
        protected TimeSpan PanelClockOffset(BasePanelInfo pi)
        {
            // Example: panel ticks worth 2 hours plus a network daylight span of 1 hour give 3
            // hours; with no NetworkDaylight an empty TimeSpan is added, so only the panel offset
            // remains.
            return new TimeSpan(pi.lTimespanTicks).Add(Info.NetworkDaylight?.GetTimespan() ?? new TimeSpan());
        }

        /// <summary>
        /// Queues an INIT_PANEL download in the database for the panel. Nothing happens while the
        /// network is disabled.
        /// </summary>
        protected void InitPanel(TPanel pnl)
        {
            try
            {
                if (this.Enabled)
                {
                    RILCommonDebug.DBG("InitPanel " + pnl.Info.tDesc);
                    // Only these two panel info types are marked Initializing here; other types
                    // keep their current status while the init download waits.
                    if (pnl.Info is Ac825PanelInfo || pnl.Info is PanelInfo)
                        pnl.Info.wStatus = (Byte)ePanelStatus.Initializing;

                    DB.Instance.InsertDownload(new DownloadInfo(this.Info.ID, pnl.Info.ID, AC215Commands.INIT_PANEL, pnl.Info.IdHardware));
                    RILCommonDebug.DBG(pnl.Info.tDesc + " initilize started");
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }



        //status that panel should get when network became active/not active
        protected virtual Byte GetPanelStatus(TPanelInfo pnl, Boolean afterfirmware = false)
        {
            switch ((eNetworkStatus)Info.wStatus)
            {
                case eNetworkStatus.Stopped:
                case eNetworkStatus.Started:
                case eNetworkStatus.Stopping:
                    {
                        return (Byte)ePanelStatus.Stopping;
                    }
                default:
                    {
                        // After a firmware upgrade the old failure status is ignored. Example: a
                        // panel in FailedLowFW on an active network with no pending full upload
                        // becomes Active when afterfirmware is true, but stays FailedLowFW when it
                        // is false.
                        if ( !afterfirmware )
                        { 
                            switch ((ePanelStatus)pnl.wStatus)
                            {
                                case ePanelStatus.FailedInit:
                                case ePanelStatus.UploadFailed:
                                case ePanelStatus.FailedLowFW:
                                case ePanelStatus.Stopping: 
                                    {
                                        return pnl.wStatus;
                                    }
                            }
                        }
                        return (Byte)(pnl.iFullUploadNum > 0 ? ePanelStatus.FullUploadIsNeeded : ePanelStatus.Active);
                    }
            }
        }

        /// <summary>
        /// Adjusts a panel's stored status to match its own and the network's enabled flags. Panels
        /// already in FailedInit or FailedLowFW are left as they are.
        /// </summary>
        protected void CorrectPanelInfo(TPanelInfo pi)
        {
            switch (pi.wStatus)
            {
                case (Byte)ePanelStatus.FailedInit:
                case (Byte)ePanelStatus.FailedLowFW:
                    break;
                default:
                    {
                        Byte status = pi.wStatus;
                        if (!pi.bEnabled)
                        {
                            // A disabled panel with no firmware text becomes FailedLowFW; a
                            // disabled panel that has firmware text becomes Disabled.
                            pi.wStatus = (Byte)(String.IsNullOrEmpty(pi.tFirmware) ? ePanelStatus.FailedLowFW : ePanelStatus.Disabled);
                        }
                        else if (!Enabled)
                        {
                            pi.wStatus = (Byte)ePanelStatus.Stopping;
                        }

                        // The change is raised from here only for panels HasPanel does not report,
                        // and only when the status actually changed.
                        if (status != pi.wStatus && !HasPanel(pi.IdHardware))
                        {
                            RaisePanelStatusChanged(pi, status);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends one message and waits for its answer, retrying up to GetRetries(msg) times. It
        /// returns true on an answer or on any case that expects none. It returns false when the
        /// network is not connected, when sending is aborted, or when all retries run out.
        /// </summary>
        protected override bool SendMessage(TMessage msg)
        {
            try
            {
                if (!Connected)
                {
                    RILCommonDebug.DBG("Ignoring command: " + msg.Command.ToString());
                    return false;
                }
                // Recorded so that answer handling, VerifyChecksum included, knows which command
                // the incoming frame replies to.
                Int32 retries = GetRetries(msg);

                //To know what to expect as answer

                lock(objMessageLock)
                {
                    msgLastCommand = msg;
                }

                //wrapping
                if (bytMsgNum == 255)
                {
                    bytMsgNum = 0x00;
                }
                else
                {
                    bytMsgNum++;
                }

                byte[] bytOut = msg.GetMessage(bytMsgNum);
                Int32 timeout = GetMessageTimeout(msg);

                try
                {
                    // Cleared before the first attempt so that an answer signalled for an earlier
                    // message cannot end this wait.
                    areAnswer.Reset();

                    while (retries > 0)
                    {
                        retries--;
                        // Leftover input bytes from the previous attempt are dropped so that a
                        // late reply is not parsed as this one.
                        if (bufIn != null)
                            bufIn.ClearBuffer();

                        // The one-based attempt number. With three retries, the first pass leaves
                        // retries at 2 and gives tries = 1.
                        Int32 tries = GetRetries(msg) - retries;
                        String str = "";
                        if (msg is BaseAc825ProtocolMessage && !String.IsNullOrEmpty(msg.tPROTOCOL_TRACING))
                        {
                            // Inserts the attempt count into the trace text right after the _SEND
                            // marker, for example " Tries 2, ".
                            Int32 index = msg.tPROTOCOL_TRACING.IndexOf(ePROTOCOL_TRACING._SEND.ToString()) + ePROTOCOL_TRACING._SEND.ToString().Length;
                            str = msg.tPROTOCOL_TRACING.Insert(index, " Tries " + tries + ", ");
                        }

                        RILCommonDebug.DBG($"{Info.tDesc} - send message {msg.Command} , values {RILCommonDebug.ConvertCommand(bytOut)}");

                        if (conConnection.Connected)
                        {
                            Send(bytOut, str);
                            // Backup commands, broadcasts to panel 255 and messages with no
                            // timeout return right after sending, without waiting for an answer.
                            if (msg.Command == AC215Commands.BACKUP_COMMAND)
                            {
                                return true;
                            }

                            if (msg.PanelId == 255) //broadcast message
                                return true;

                            if (timeout < 1)
                                return true;  //no waint for answer, not possible on modem network

                            // Blocks until the receiving side signals areAnswer or the timeout
                            // elapses; a timeout falls through to the next retry.
                            if (areAnswer.WaitOne(timeout, false))
                                return true;

                            RILCommonDebug.DBG("osdptime out " + retries);
                            if (bReceiveFault)
                            {
                                if (bLogHeaderErrors)
                                    RILCommonDebug.DBG("Answer receiving fault");
                            }

                            if (bAbortSending)
                            {
                                 RILCommonDebug.DBG("Sending message was aborted");
                                return false;
                            }
                        }
                        else
                        {
                            RaiseNetworkFailed();
                            retries = 0;
                        }

                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }

                // On 825 networks an unanswered message also raises TimeOutNow for its panel, and
                // RaiseTimeOutNow closes the connection.
                if (Info.Is825)
                {
                    RILCommonDebug.DBG("825 panel never answer. Raise time out and network disconnection ");
                    RaiseTimeOutNow((TPanel)this[msg.PanelId], msgLastCommand);
                }


                // Reached only after every attempt has failed without an abort; derived networks
                // react to the fault here.
                OnSendingFault(msg, GetRetries(msg));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Derived networks may return less than 1, which makes SendMessage send without waiting
        /// for an answer.
        /// </summary>
        protected virtual Int32 GetMessageTimeout(TMessage msg)
        {
            return REQUEST_TIMEOUT;
        }

        protected virtual void OnSendingFault(TMessage msg, Int32 totalretries)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bytOut"></param>
        /// <param name="tPROTOCOL_TRACING">if not null => save a tracing in message(when send message)</param>
        protected void Send(byte[] bytOut, String tPROTOCOL_TRACING)
        {
            Send(bytOut, conConnection, tPROTOCOL_TRACING);
        }

        protected override void Send(byte[] bytOut)
        {
            Send(bytOut, conConnection);
        }

        /// <summary>
        /// Every overload ends here. Any send error is logged and swallowed, so callers cannot tell
        /// a failed write from a good one.
        /// </summary>
        protected void Send(byte[] bytOut, ICanSendData con, String tPROTOCOL_TRACING = "")
        {
            try
            {
                if (bLogAllMessages)
                {
                    RILCommonDebug.DBG("Sent: " + ByteBuffer.ByteArrToString(bytOut));
                }
                con.SendData(bytOut, bytOut.Length);

                // The trace text is written only after SendData has returned, so a failed send
                // leaves no trace entry.
                if (!String.IsNullOrEmpty(tPROTOCOL_TRACING))
                    RILCommonDebug.ProtocolTracing(tPROTOCOL_TRACING);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// With no last command there is nothing to check the reply against, so it is treated as a
        /// bad checksum.
        /// </summary>
        protected override bool VerifyChecksum(byte[] pdu, Int32 startByte, Int32 endByte)
        {
            if (msgLastCommand == null)
                return false;

            if (msgLastCommand.IsCRC)
            {
                // Example: a size byte of 10 gives a CRC over 16 bytes starting at startByte. The
                // received CRC is the two bytes after endByte, high byte first, so 0x12 then 0x34
                // reads as 0x1234.
                Int32 len = pdu[startByte + SizeOffset - 4]; // -4 because NetworkId and PanelId are not included in size
                UInt16 calccrc = BaseProtocolMessage.GetCRC(pdu.ToArray(), startByte, len + 6);
                UInt16 paccrc = (UInt16)((pdu[endByte + 1] << 8) + pdu[endByte + 2]);

                return calccrc == paccrc;
            }
            else
                return base.VerifyChecksum(pdu, startByte, endByte);
        }


        /// <summary>
        /// Final actions upon full upload
        /// </summary>
        protected void FinishFullUpload(TPanel pnl)
        {
            RILCommonDebug.DBG("Full upload finished on panel " + pnl.Info.tDesc);
            pnl.Info.iFullUploadNum = 0;
            pnl.Info.wStatus = (Byte)ePanelStatus.Active;
            RaiseFullUploadStatus(pnl.Info, true);
        }
        #endregion

        #region -------------- Called by Network - rising routed events ---------------
        /// <summary>
        /// Both - handled in AcNetwork
        /// </summary>
        protected void RaiseAnswerFirmVer(TPanel pnl, TMessage msg, TPanelInfo info, bool savecounter, int pnlevntnum, int fullupnum)
        {
            var handler = AnswerFirmVer;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerFirmVer");
                // Handlers receive the result of info.Clone() rather than the panel's own info
                // object.
                handler(pnl, new AnswerFirmVerEventArgs(msg, (BasePanelInfo)info.Clone(), savecounter, pnlevntnum, fullupnum));
            }
        }
        protected void RaiseFullUploadStatus(TPanelInfo info, bool finished)
        {
            var handler = FullUploadStatus;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseFullUploadStatus");
                handler(this, new FullUploadEventArgs((BasePanelInfo)info.Clone(), finished));
            }
        }

        /// <summary>
        /// Handled in AcNetwork
        /// </summary>
        protected void RaiseTransportState(TransportResponse resp)
        {
            var handler = TransportState;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseTransportState");
                handler(Info, new TransportStateEventArgs(resp));
            }
        }


        /// <summary>
        /// Handled in AcPanel
        /// </summary>
        protected void RaiseAnswerAck80(TPanel pnl, TMessage msg)
        {
            // Acknowledgements of time-forward and CDT firmware commands also report a received
            // manual operation. A special request does so only when it is a panel reset. After
            // that, AnswerAck80 is raised for every command.
            switch (msg.Command)
            {
                case AC215Commands.SET_TIME_FORWARD_FALL:
                case AC215Commands.SET_TIME_FORWARD_RISE:
                case AC215Commands.SET_TIME_FORWARD_DONE:
                case AC215Commands.SET_TIME_FORWARD_CANCHED:
                case AC215Commands.SET_TIME_FORWARD_STOP:
                case AC215Commands.FIRMWARE_UPDATE_CDT:
                    RaiseManualOperationState(pnl, true, msg);
                    break;
                case AC215Commands.SEND_SPECIAL_REQUESTS:
                    if (msg is SendSpecialRequestsMessage && (msg as SendSpecialRequestsMessage).PanelReset)
                    {
                        RaiseManualOperationState(pnl, true, msg);
                    }
                    break;
                default:
                    break;
            }
            var handler = AnswerAck80;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerAck80");
                handler(pnl, new AnswerAck80EventArgs(msg));
            }
        }

        protected void RaiseAnswerUsersStatus(TPanel pnl, TMessage msg, UserStatusInfo[] stat, bool savetodb)
        {
            var handler = AnswerUsersStatus;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerUsersStatus");
                handler(pnl, new AnswerUsersStatusEventArgs(msg, stat, savetodb));
            }
        }


        /// <summary>
        /// Handled in AcPanel
        /// </summary>
        protected void RaiseAnswerTime(TPanel pnl, TMessage msg, DateTime date)
        {
            var handler = AnswerTime;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerTime");
                handler(pnl, new AnswerTimeEventArgs(msg, date));
            }
        }

        protected void RaiseAnswerFirmwareAck(TPanel pnl, TMessage msg, eFirmwareAck ack)
        {
            var handler = AnswerFirmwareAck;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerFirmwareAck");
                handler(pnl, new AnswerFirmwareEventArgs(msg, ack));
            }
        }



        /// <summary>
        /// Handled in Acpanel
        /// </summary>
        protected void RaiseAnswerEvents(TPanel pnl, Byte[] status, Byte[][] evs, Int32 pnlevntnum, Byte[][] evsnum, Int32 configurationMode = -1, EventPanelInfo evnt_pnl = null)
        {
            var handler = AnswerEvents;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseAnswerEvents");
                handler(pnl, new AnswerEventsEventArgs(status, evs, pnlevntnum, evsnum, configurationMode, evnt_pnl));
            }
        }

        /// <summary>
        /// Handled by network
        /// </summary>
        protected void RaiseEventNumChanged(TPanel pnl, Int32 evntnum, Int32 fullupload)
        {
            var handler = EventNumChanged;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseEventNumChanged");
                handler(pnl, new EventNumChangedEventArgs(evntnum, fullupload));
            }
        }

        /// <summary>
        /// Besides raising NetworkFailed, every panel that is in the middle of a firmware upgrade
        /// is disabled, its upgrade messages are cleared, and a Failed firmware status is reported
        /// with a communication-problems text.
        /// </summary>
        protected void RaiseNetworkFailed()
        {
            var handler = NetworkFailed;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseNetworkFailed");
                handler(this, EventArgs.Empty);
            }
            foreach (IPanel panel in Panels)
            {
                TPanel pnl = (TPanel)panel;
                if (pnl.UpgradeMessages > 0 || pnl.TotalUpgradeMessages > 0)
                {
                    pnl.Info.wStatus = (Byte)ePanelStatus.Disabled;
                    pnl.Info.bEnabled = false;

                    pnl.ClearMeassagesOnFirmwareProgrammingInterupted();

                    RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Failed, Strings.strCommunicationProblems);
                }
            }
        }

        private void RaiseManualOperationState(TPanel pnl, Boolean received, TMessage msg)
        {
            var handler = ManualOperationState;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseManualOperationState");
                ManualOperationState(pnl, new ManualOperationStateEventArgs(received, msg));
            }
        }

        /// <summary>
        /// The panel's wStatusManual is updated only when a handler is subscribed; with none, the
        /// call changes nothing.
        /// </summary>
        internal void RaiseFirmwareProgrammAC825Extensions(TPanel pnl, Byte ProgramAC825Extensions, TMessage msg)
        {
            var handler = FirmwareProgrammAC825ExtensionsState;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseFirmwareProgrammAC825Extensions");
                pnl.Info.wStatusManual = ProgramAC825Extensions;
                handler(pnl, new ManualOperationStateEventArgs(true, msg));
            }
        }

        protected void RaisePanelDetected(TPanelInfo info)
        {
            var handler = PanelDetected;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaisePanelDetected");
                handler(this, new PanelDetectedEventArgs(info));
            }
        }

        protected void RaisePanelsUpdated()
        {
            var handler = PanelsUpdated;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaisePanelsUpdated");
                handler(this, EventArgs.Empty);
            }
        }

        private void RaisePanelStatusChanged(BaseEntityInfo info, Byte prev)
        {
            var handler = PanelStatusChanged;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaisePanelStatusChanged");
                handler(this, new StatusChangedEventArgs(info, prev));
            }
        }

        /// <summary>
        /// Ends a linked message sequence. It removes the message from the panel, updates the panel
        /// and database for init, firmware and extension-HEX messages, and then raises
        /// LinkedMessageFinished whether or not pnl is given.
        /// </summary>
        protected void RaiseLinkedMessageFinished(Boolean success, TMessage msg, TPanel pnl = null)
        {
            RILCommonDebug.DBG("osdpRaiseLinkedMessageFinished");
            if (pnl != null)
            {
                pnl.Delete(msg);
                if (msg is IInitPanelMessage)
                {
                    if (success)
                    {
                        DB.Instance.InsertMessageForm(Strings.strDownload_new_panel, Strings.GetEngByName("strDownload_new_panel"), Strings.GetEngByName("strPanel"), Strings.strPanel, pnl.Info.tDesc, pnl.Info.tDesc, 0, "", 0, "", Strings.strSucceed, Strings.GetEngByName("strSucceed"));

                        // Setting Active first means GetPanelStatus no longer sees an old failure
                        // status such as FailedInit. The result is therefore Stopping,
                        // FullUploadIsNeeded or Active, depending on the network state and the
                        // pending full uploads.
                        pnl.Info.wStatus = (Byte)ePanelStatus.Active;
                        pnl.Info.wStatus = GetPanelStatus(pnl.Info, false);
                        DB.Instance.UpdatePanelStatus(pnl.Info);
                        DB.Instance.DownloadPanel(pnl.Info);
                        if (this.Info is Ac825NetworkInfo)
                        {
                            // On 825 networks a successful init is followed by a request to enter
                            // configuration mode.
                            AddConfigurationModeAC825(true);
                        }
                    }
                    else
                    {
                        // A failed init disables the panel. OnPanelEnabledChanged will then run
                        // InitPanel again when the panel is switched back on.
                        pnl.Info.wStatus = (Byte)ePanelStatus.FailedInit;
                        pnl.Info.bEnabled = false;
                        DB.Instance.UpdatePanelStatus(pnl.Info);
                    }
                }
                else if (msg is IFirmwareProgrammingMessage)
                {
                    if (success)
                    {
                        // afterfirmware is true, so a panel that was in FailedLowFW gets its
                        // network-derived status instead of keeping the failure. InitPanel then
                        // queues a fresh init.
                        pnl.Info.wStatus = GetPanelStatus(pnl.Info, true);
                        pnl.SetSkipAfterFirmwareUpdate();

                        InitPanel(pnl);
                        RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Succeed);
                    }
                    else
                    {
                        pnl.Info.wStatus = (Byte)ePanelStatus.FailedLowFW;
                        RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Failed);
                    }
                }
                else if (msg is IFullDownloadHEXfileAC825Extensions)
                {
                    String beng = success ? Strings.strComplete : Strings.strFailed;

                    DB.Instance.InsertMessageForm(Strings.strDownload_HEX_file, Strings.strDownload_HEX_file,
                        pnl.Info.tDesc, pnl.Info.tDesc,
                        beng, beng, pnl.Info.ID);
                }
            }

            var handler = LinkedMessageFinished;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdprasied lined message");
                handler(this, new LinkedMessageFinishedEventArgs(msg, success));
            }
        }

        private void RaiseDownloadStatusChanged()
        {
            //App specific - do nothing here
        }

        protected void RaiseFirmwareProgrammingStatus(Object sender, eDownloadFirmwareStatus status, String tProblem = "")
        {
            var handler = FirmwareProgrammingStatus;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaiseFirmwareProgrammingStatus");
                handler(sender, new FirmwareProgrammingEventArgs(status, tProblem));
            }
        }

        /// <summary>
        /// Panle and network
        /// </summary>
        private void RaiseTimeOutNow(TPanel pnl, TMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.SET_TIME_FORWARD_FALL:
                case AC215Commands.SET_TIME_FORWARD_RISE:
                case AC215Commands.SET_TIME_FORWARD_DONE:
                case AC215Commands.SET_TIME_FORWARD_CANCHED:
                case AC215Commands.SET_TIME_FORWARD_STOP:
                case AC215Commands.FIRMWARE_UPDATE_CDT:
                    RaiseManualOperationState(pnl, false, msg);
                    break;

                case AC215Commands.UPDATE_EVENT_NUMBER:
                case AC215Commands.UPDATE_FR_OS:
                    // For event-number and firmware-OS updates, the panel's NoEvents flag is
                    // cleared and its status is re-enabled at once.
                    pnl.NoEvents = false;
                    pnl.StatusImmediatelyEnable();
                    break;

                case AC215Commands.UPDATE_FR_AC825_PANEL:
                    RaiseFirmwareProgrammAC825Extensions(pnl, (Byte)Shared.ACEntities.eProgramAC825Extensions.eFail, msg);
                    pnl.NoEvents = false;
                    pnl.StatusImmediatelyEnable();
                    // For history DB table
                    DB.Instance.InsertMessageForm(Strings.strFirmware_update, Strings.strFirmware_update, pnl.Info.tDesc, pnl.Info.tDesc, Strings.strFailed, Strings.strFailed, pnl.Info.ID);

                    // The extension the firmware was meant for is looked up by its hardware id. It
                    // is then disabled with its firmware text cleared and its version marked not
                    // OK, so it is not used until it is programmed again.
                    BasePanelInfo pnlInfo = DB.Instance.GetPanelByHardware(msg.NetworkId, (msg as ProgramAC825Extensions).ExtensionHardwareId);
                    pnlInfo.bEnabled = false;
                    pnlInfo.wStatus = (Byte)ePanelStatus.Disabled;
                    pnlInfo.tFirmware = "";
                    pnlInfo.bVersionOK = false;
                    DB.Instance.UpdatePanelOnly(pnlInfo, true);
                    break;

                case AC215Commands.SEND_SPECIAL_REQUESTS:
                    if (pnl.Info is Ac825PanelInfo || pnl.Info is PanelExt825Info)
                    {
                        // Special requests are handled only for 825 panel types. A reset reports a
                        // failed manual operation, while an erase-all request is treated like a
                        // failed init.
                        if ((msg as SendSpecialRequestsMessage).PanelReset)
                        {
                            RaiseManualOperationState(pnl, false, msg);
                        }
                        else if ((msg as SendSpecialRequestsMessage).Erase_all_data)
                        {
                            InitPanelAC825x805Exists(pnl);
                        }
                    }
                    break;

                case AC215Commands.SET_EXTENSION_NUMBER:
                case AC215Commands.UPDATE_EXTENSION_NUMBER:
                    InitPanelAC825x805Exists(pnl);
                    break;
                default:
                    break;
            }
            TimeOutNow?.Invoke(pnl, new TimeOutNowEventArgs(msg));
            CloseConnection();
        }

        /// <summary>
        /// Finishes the panel's pending init message as failed, which sets FailedInit and disables
        /// the panel through RaiseLinkedMessageFinished. Other panel types are ignored.
        /// </summary>
        private void InitPanelAC825x805Exists(TPanel pnl)
        {
            if (pnl.Info is Ac825PanelInfo || pnl.Info is PanelExt825Info)
            {
                TMessage msg = pnl.GetInitPanelMessage();
                if (msg != null)
                {
                    RaiseLinkedMessageFinished(false, msg, pnl);
                }
            }
        }

        private void RaisePanelFailed(TPanel pnl, PanelFailedEventArgs args)
        {
            var handler = PanelFailed;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaisePanelFailed");
                handler(pnl, args);
            }
        }

        private void RaisePanelFailCanceled(TPanel pnl, EntityEventArgs args)
        {
            var handler = PanelFailCanceled;
            if (handler != null)
            {
                RILCommonDebug.DBG("osdpRaisePanelFailCanceled");
                handler(pnl, args);
            }
        }
        #endregion

        #region ------------------- called by Panel - raising routed events ----------------

        /// <summary>
        /// Marks the sender with the WrongPanelAddr status and counts it as failed. The network
        /// status is not changed while the network is Disconnected.
        /// </summary>
        protected void OnPanelFailed(Object sender, PanelFailedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnPanelFailed " + Info.ID.ToString() + "-" + ((TPanel)sender).Info.IdHardware.ToString());

                RaisePanelFailed((TPanel)sender, args);

                ((TPanel)sender).Info.wStatus = (Byte)ePanelStatus.WrongPanelAddr;

                iFailedPanels++;

                if (Info.wStatus != (Byte)eNetworkStatus.Disconnected)
                {
                    // The network becomes WrongAddr only when every panel has failed. Example:
                    // with 3 panels, the third failure gives WrongAddr, and one or two failures
                    // give HasFail.
                    Info.wStatus = (Byte)(iFailedPanels == Panels.Count() ? eNetworkStatus.WrongAddr : eNetworkStatus.HasFail);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        protected void OnPanelFailCanceled(object sender, EventArgs args)
        {
            try
            {
                TPanel pnl = (TPanel)sender;
                RILCommonDebug.DBG("OnPanelFailCanceled " + Info.ID.ToString() + "-" + pnl.Info.IdHardware.ToString());

                RaisePanelFailCanceled(pnl, new EntityEventArgs(pnl.Info, pnl.Info.ID));

                // A recovered panel that is still enabled gets its network-derived status; a
                // disabled one gets Disabled.
                pnl.Info.wStatus = pnl.Info.bEnabled ? GetPanelStatus(pnl.Info, false) : (Byte)ePanelStatus.Disabled;

                iFailedPanels--;

                // The network returns to Active once the last failed panel recovers, for example
                // when the count drops from 1 to 0.
                Info.wStatus = (Byte)(iFailedPanels == 0 ? eNetworkStatus.Active : eNetworkStatus.HasFail);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        protected void OnPanelStatusChanged(Object sender, EntityStatusChangedEventArgs args)
        {
            try
            {
                var pi = ((TPanel)sender).Info;
                RILCommonDebug.DBG(String.Format("OnPanelStatusChanged {0}-{1} from {2} to {3}",
                    Info.ID, pi.IdHardware, (ePanelStatus)args.PrevStatus, (ePanelStatus)pi.wStatus));

                // A panel that reaches FailedInit or FailedLowFW is switched off before the change
                // is reported.
                switch ((ePanelStatus)pi.wStatus)
                {
                    case ePanelStatus.FailedInit: 
                    case ePanelStatus.FailedLowFW:
                        pi.bEnabled = false;
                        break;

                    default:
                        break;
                }

                RaisePanelStatusChanged(pi, args.PrevStatus);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        //Called when user changes the panel on/off. ON need or not run configure?
        protected void OnPanelEnabledChanged(Object sender, EventArgs args)
        {
            try
            {
                TPanel pnl = (TPanel)sender;
                RILCommonDebug.DBG("OnPanelEnabledChanged " + Info.ID.ToString() + "-" + pnl.Info.IdHardware.ToString() + " " + pnl.Info.bEnabled.ToString());
                if (!pnl.Info.bEnabled)
                {
                    pnl.Timeouts = 0;
                    // Failure statuses are kept on disable, so the panel still shows why it failed
                    // instead of plain Disabled.
                    if (pnl.Info.wStatus != (Byte)ePanelStatus.FailedInit && pnl.Info.wStatus != (Byte)ePanelStatus.FailedLowFW)
                    {
                        pnl.Info.wStatus = (Byte)ePanelStatus.Disabled;
                        DB.Instance.UpdatePanelStatus(pnl.Info);
                    }
                    // Clearing the panel's queue has its own try, so an error there is logged
                    // without affecting the status already stored.
                    try
                    {
                        pnl.Clear(true);
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                }
                else if (pnl.Info.wStatus != (Byte)ePanelStatus.Mancheck)
                {
                    InitPanel(pnl);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Rebuilds the network totals from every panel under objDownloadsLock. Upgrade figures
        /// count only panels with a firmware upgrade in progress.
        /// </summary>
        protected void OnDownloadStatusChanged()
        {
            try
            {
                lock (objDownloadsLock)
                {
                    DownloadsNum = 0;
                    UpgradeMessages = 0;
                    UpgradePanels = 0;
                    TotalUpgradeMessages = 0;

                    foreach (IPanel panel in Panels) //from all panels in network
                    {
                        TPanel pnl = (TPanel)panel;

                        DownloadsNum += pnl.DownloadsNum;

                        if (pnl.TotalUpgradeMessages > 0)
                        {
                            UpgradeMessages += pnl.UpgradeMessages;
                            UpgradePanels++;
                            TotalUpgradeMessages += pnl.TotalUpgradeMessages;
                        }
                    }

                    //Set up to down
                    if (bEnableFastDownload)
                    {
                        if (bFastDownload)
                        {
                            if (DownloadsNum + UpgradeMessages < DOWNLOADS_TO_FAST)
                            {
                                SetFastDownload(false);
                            }
                        }
                        //Toggle to fast
                        else
                        {
                            if (DownloadsNum + UpgradeMessages >= DOWNLOADS_TO_FAST)
                            {
                                SetFastDownload(true);
                            }
                        }
                    }

                    RaiseDownloadStatusChanged();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }



        /// <summary>
        /// Adjusts thread priority, panel statuses and download counters to the new network status.
        /// The finally block always raises StatusChanged, even when this work throws.
        /// </summary>
        protected override void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            try
            {
                base.OnStatusChanged(sender, args);
                switch ((eNetworkStatus)Info.wStatus)
                {
                    case eNetworkStatus.Stopped:
                    case eNetworkStatus.Started:
                        {
                            // While stopped or just started, polling drops to BelowNormal priority
                            // when problem networks are set to lower priority.
                            if (bLowerPriorityProblenNetworks)
                                SetThreadPriority(ThreadPriority.BelowNormal);

                            lock (objDictonaryLock)
                            {
                                // Only panels that can poll are given a fresh network-derived
                                // status; here that status is always Stopping.
                                foreach (TPanel pnl in Panels.Where(pnl => pnl.CanPooling))
                                {
                                    pnl.Info.wStatus = GetPanelStatus(pnl.Info, false);
                                }
                            }

                            lock (objDownloadsLock)
                            {
                                // The counters are cleared, and the change raised, only when at
                                // least one of them is not zero.
                                if (DownloadsNum != 0 || UpgradePanels != 0 || UpgradeMessages != 0 || TotalUpgradeMessages != 0)
                                {
                                    DownloadsNum = UpgradePanels = 0;
                                    UpgradeMessages = TotalUpgradeMessages = 0;
                                    RaiseDownloadStatusChanged();
                                }
                            }
                        }
                        break;

                    case eNetworkStatus.Active:
                        {
                            //if this thread need more priority =>this event called before other panels are enabled!! (faildnetworkform bug fix)
                            SetThreadPriority(ThreadPriority.Normal);

                            lock (objDictonaryLock)
                            {
                                foreach (TPanel pnl in Panels.Where(pnl => pnl.CanPooling))
                                {
                                    pnl.Info.wStatus = GetPanelStatus(pnl.Info, false);
                                }
                            }
                        }
                        break;
                    // Failed networks are also lowered in priority when that option is on;
                    // recovery to Active restores Normal.
                    case eNetworkStatus.HasFail:
                    case eNetworkStatus.WrongAddr:
                        if (bLowerPriorityProblenNetworks)
                            SetThreadPriority(ThreadPriority.BelowNormal);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                RaiseStatusChanged(args.PrevStatus);
            }
        }

        protected override void OnChangingInfo(TNetworkInfo oldinfo)
        {
            // A changed port or IP address forces a reconnect to the new endpoint.
            if (oldinfo.iPort != Info.iPort || oldinfo.IPAddress() != Info.IPAddress())
            {
                CloseConnection();
                OpenConnection();
            }

            // Any change to daylight saving, whether added, removed or a different span, resets
            // dLastTimeUpdate to zero ticks.
            if ((oldinfo.NetworkDaylight == null && Info.NetworkDaylight != null) ||
                (oldinfo.NetworkDaylight != null && Info.NetworkDaylight == null) ||
                ((oldinfo.NetworkDaylight != null && Info.NetworkDaylight != null) && oldinfo.NetworkDaylight.GetTimespan() != Info.NetworkDaylight.GetTimespan()))
            {
                dLastTimeUpdate = new DateTime(0);
            }
        }

        protected void RealTimeClockReceived(TPanel pnl, TMessage msg, int datapos, ByteBuffer buff)
        {
            try
            {
                // The clock is set to the unknown date first, so that if parsing the bytes throws,
                // the answer event raised in finally carries the unknown date.
                pnl.Info.dtPanelClock = EventPanelInfo.UNKNOWN_DATE;
                // Reads year, month, day, hour, minute and second from the buffer; the byte at
                // datapos + 2 is not read.
                pnl.Info.dtPanelClock = new DateTime(MODEM_WAIT + buff[datapos], buff[datapos + 1], buff[datapos + 3], buff[datapos + 4], buff[datapos + 5], buff[datapos + 6]);
                DB.Instance.UpdatePanelClock(pnl.Info.ID, pnl.Info.dtPanelClock);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);

                // On failure the raw bytes are formatted as text, logged and reported as
                // unsuitable real-time clock data.
                String tData = buff[datapos] + "." + buff[datapos + 1] + "." + buff[datapos + 3] + " " + buff[datapos + 4] + ":" + buff[datapos + 5] + ":" + buff[datapos + 6];
                RILCommonDebug.ErrorLog(new Exception(tData));
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(pnl.Info, NetworkBase.eWrongUploadDataType.RealTimeClock, tData);
            }
            finally
            {
                RaiseAnswerTime(pnl, msg, pnl.Info.dtPanelClock);
            }
        }

        protected void FixUsersAndCardsSlots(TPanel[] panels)
        {
            // One try covers the whole loop, so an error on one panel stops the slot updates for
            // the panels after it.
            try
            {
                foreach (TPanel panel in panels)
                {
                    RILCommonDebug.DBG($"Updating all panel #{panel.Info.ID} {panel.Info.tDesc} slots ...");

                    DB.Instance.UpdateAllSlots(panel.Info.ID);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// redesigned - to each panel I knowe is "active" by "list to download" and only then it look for downloasd in db
        /// </summary>
        /// <param name="pan"></param>
        protected Boolean DownloadsFromDatabaseByPanel(TPanel pan)
        {
            // Returns whether messages were queued. Disabled panels and panels that still have
            // messages pending get nothing new.
            try
            {
                if (!pan.Info.bEnabled)
                    return false;

                if (pan.Count() > 0)  // pending
                {
                    pan.LogBuffer();
                    return false;
                }

                //Get all downloads for this panel
                DownloadInfo[] downs = DB.Instance.GetDownloadsPerPanelByCount(pan.Info.ID, 100);
                if (pan.PanelReadyForDownload())
                {
                    return AddMessages(downs);
                }
                else
                {
                    RILCommonDebug.DBG(string.Format("Network:{0} Panel:{1} - has {2} downloads but is not ready to handle them",
                        pan.Info.IdNetwork, pan.Info.ID, downs.Count()));
                }

                //Check - is there delete message
                DownloadInfo del = downs.FirstOrDefault(d => d.eCommand == AC215Commands.DELETE_USER);
                if (del == null)
                {
                    RILCommonDebug.DBG(string.Format("Network:{0} Panel:{1} - panel inactive and we have no delete messages",
                        pan.Info.IdNetwork, pan.Info.ID));
                    return false;
                }

                RILCommonDebug.DBG(string.Format("Network:{0} Panel:{1} - found {2} message",
                    pan.Info.IdNetwork, pan.Info.ID, (AC215Commands)del.eCommand));

                if (pan.Info is Ac825PanelInfo || pan.Info is PanelInfo)
                {
                    pan.Info.wStatus = (Byte)ePanelStatus.Initializing;
                }

                return AddMessage(del);
            }
            catch ( Exception ex )
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }
        #endregion
    }

}
