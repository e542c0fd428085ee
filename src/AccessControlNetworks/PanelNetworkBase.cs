/*
 * Shared base for a controller network that talks to a set of access-control panels over one
 * connection. SendMessage numbers each outgoing frame, sends it, waits on an answer signal with
 * retries, and on failure hands off to timeout handling, which raises events and closes the
 * connection. Panel callbacks such as OnPanelFailed, OnPanelStatusChanged and OnPanelEnableChanged
 * update panel and network status, save it through ServerDatabase, and re-raise the change as
 * network events. Download and upgrade counters are summed from Panels under a lock and switch
 * fast download on or off. Derived classes supply the panel collection, message queueing and retry
 * counts.
 */
namespace AccessControlNetworks
{
    using Brarenix.Musketeer.Server;
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Server.Messages.Protocol825;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using CryptoHelper = global::Resources.CryptoHelper;
    using Strings = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;

    abstract class PanelNetworkBase<TMessage, TNetworkInfo, TPanel, TPanelInfo, TByteBuffer> : NetworkBase<TMessage, TNetworkInfo, TByteBuffer>, ModemSupport.IPanelNetwork, INetworkBase, IDisposable where TMessage : BaseAcProtocolMessage where TNetworkInfo : BaseNetworkInfo where TPanel : PanelBase<TPanelInfo, TNetworkInfo, TMessage> where TPanelInfo : BasePanelInfo where TByteBuffer : ByteBuffer, new()
    {
        const int CONNECT_TIMEOUT = 250;
        const int RECV_CONNECT_TIMEOUT = 20;
        /// <summary>
        /// MaxTimeouts, RetryCount and the default timeouts are not read by any code here; they are
        /// exposed to derived networks.
        /// </summary>
        protected const int MaxTimeouts = 30;
        protected const int RetryCount = 5;
        protected const int DefaultRequestTimeout = 40000;
        protected const int DefaultReplyTimeout = 40000;
        protected bool IsPollingPaused;
        /// <summary>
        /// When true, RecalculateDownloadStats turns bFastDownload on or off according to the
        /// pending download and upgrade totals.
        /// </summary>
        protected bool IsThrottlingEnabled;
        /// <summary>
        /// When true, OnStatusChanged drops the pooling thread to BelowNormal priority while the
        /// network is off, closed or opened. The Working status sets it back to Normal even when
        /// this is false.
        /// </summary>
        protected bool LowerPriorityWhenIdle;
        /// <summary>
        /// Number of panels currently in failure. OnPanelFailed raises it and OnPanelFailureCleared
        /// lowers it, and each new value sets the network status.
        /// </summary>
        protected int FailedPanelCount;
        /// <summary>
        /// When true, SendMessage gives up after the first attempt that gets no answer, returning
        /// false without trying the other attempts and without the timeout handling that follows
        /// the retry loop.
        /// </summary>
        protected bool StopOnFault;
        protected int PendingRequestCount;
        /// <summary>
        /// Protected lock object that derived classes can use; no code here locks on it.
        /// </summary>
        protected readonly object SyncRoot;
        protected volatile bool IsPoolingActive;
        /// <summary>
        /// Held while OnStatusChanged recomputes the status of every panel that can pool, so that
        /// pass does not overlap other code that locks it.
        /// </summary>
        protected readonly object PanelPoolingLock;
        /// <summary>
        /// Guards the four download and upgrade counters, so a recalculation and a reset in
        /// OnStatusChanged never interleave.
        /// </summary>
        readonly object monitor_downloads;
        /// <summary>
        /// Serialises writes to bFastDownload made through SetFastDownload.
        /// </summary>
        readonly object monitor_FastDownload;

        /// <summary>
        /// Queueing operations each derived network must provide; TrySendPanelDownloads relies on
        /// AddMessage and AddMessages to place database downloads into a panel's queue.
        /// </summary>
        public abstract void AddGlobalAntipass(GlobalAntipUserSlotInfo slot);
        public abstract bool AddMessage(DownloadInfo download);
        public abstract bool AddMessages(DownloadInfo[] downloads);
        public abstract bool AddFirmwareRequest(int panelId, bool flag, eACType acType);
        public abstract bool AddSearchExtensionManualRequset(int panelId);
        public abstract bool AddUpdateTime(int panelId, bool flag);
        public abstract bool AddRequestTime(int panelId);
        public abstract bool AddManualOperation(ManualOperaionInfo operation, int id);
        public abstract bool AddRequestUserStatus(int panelId, int[] userIds, bool flag);
        public abstract bool AddFullAreaMessage(int panelId, byte area, bool flag, AccAreaInfo areaInfo);
        public abstract bool AddFirmwareUpgrade(int panelId, string fileName);
        public abstract bool AddFirmwareUpgradeExtensions(int panelId, string fileName, int[] extensions, string extra);
        public abstract void AddConfigurationModeAC825(bool enable);
        public abstract void UpdatePanel(BasePanelInfo info);
        protected abstract void DownloadsFromDatabase();

        /// <summary>
        /// Network-level events. Each matching Raise method copies the handler to a local before
        /// the null test, so a subscriber removed on another thread between the test and the call
        /// does not cause a null invocation.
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
        public event EventHandler<Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs> PanelFailCanceled;
        public event EventHandler<Brarenix.Musketeer.Server.StatusChangedEventArgs> PanelStatusChanged;
        public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        public event EventHandler<TransportStateEventArgs> TransportState;
        public event EventHandler<FullUploadEventArgs> FullUploadStatus;
        public event EventHandler<EventArgs> PanelsUpdated;

        /// <summary>
        /// Totals across all panels, rebuilt by RecalculateDownloadStats and set to zero by
        /// OnStatusChanged when the network goes off.
        /// </summary>
        public long DownloadsNum { get; private set; }
        public int UpgradePanels { get; private set; }
        public long UpgradeMessages { get; private set; }
        public long TotalUpgradeMessages { get; private set; }

        /// <summary>
        /// The base indexer returns null. SendMessage looks up the panel for a timed-out message
        /// through it, so derived networks that send with timeouts must override it.
        /// </summary>
        public virtual Brarenix.Musketeer.Server.IPanel this[int index]
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns null in the base. HandleNetworkFailure, RecalculateDownloadStats,
        /// OnStatusChanged and OnPanelFailed all enumerate this collection, so a derived network
        /// must supply it.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<Brarenix.Musketeer.Server.IPanel> Panels
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Defaults to true. LogPing only goes into its branch for a TCP network that overrides
        /// this to false.
        /// </summary>
        protected virtual bool FastCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Hides the typed base Info and exposes it as BaseNetworkInfo. The setter only accepts an
        /// instance of TNetworkInfo; any other value is ignored without an error and the current
        /// info is kept.
        /// </summary>
        public new Brarenix.Musketeer.Shared.ACEntities.BaseNetworkInfo Info
        {
            get
            {
                return (Brarenix.Musketeer.Shared.ACEntities.BaseNetworkInfo)base.Info;
            }
            set
            {
                if (value is TNetworkInfo)
                {
                    base.Info = (TNetworkInfo)value;
                }
            }
        }
        /// <summary>
        /// Offset used by VerifyChecksum to find the frame's length byte: the length is read at
        /// start + SizeOffset - 4, which is start + 5 with the default of 9.
        /// </summary>
        protected virtual int SizeOffset
        {
            get
            {
                return 9;
            }
        }
        /// <summary>
        /// Returns null when no connection object exists yet, so callers must test for null.
        /// </summary>
        public Brarenix.Musketeer.Shared.RILShared.ConnectionStatistics ConnectionStatistics
        {
            get
            {
                return conConnection != null ? conConnection.Statistics : null;
            }
        }

        /// <summary>
        /// Creates every lock object up front so the readonly monitors exist before any thread can
        /// use them, and starts with pooling marked active and no pending requests.
        /// </summary>
        protected PanelNetworkBase()
        {
            PendingRequestCount = 0;
            SyncRoot = new object();
            IsPoolingActive = true;
            PanelPoolingLock = new object();
            monitor_downloads = new object();
            monitor_FastDownload = new object();
        }

        public Brarenix.Musketeer.Shared.ACEntities.BaseNetworkInfo GetNetworkInfo()
        {
            return this.Info;
        }
        public override void StartPooling()
        {
        }
        public override void LogPing()
        {
            if (Info.IsTCP && !FastCommand)
            {
            }
        }
        /// <summary>
        /// A type counts as simple when it is primitive, an enum or string; GetStatus uses this to
        /// pick members whose value prints sensibly with a format string.
        /// </summary>
        private bool IsSimpleType(Type myvar)
        {
            return (myvar.IsPrimitive || myvar.IsEnum || myvar == typeof(string));
        }
        private bool IsSimpleProperty(PropertyInfo property)
        {
            return IsSimpleType(property.PropertyType);
        }
        private bool IsSimpleField(FieldInfo field)
        {
            return IsSimpleType(field.FieldType);
        }
        /// <summary>
        /// Builds a readable status dump: the network description, the network status as an enum
        /// name, then one formatted line for each public property and public field of the runtime
        /// type that has a simple type. Reflection runs on GetType(), so members added by derived
        /// classes are included; here DownloadsNum, UpgradePanels, UpgradeMessages and
        /// TotalUpgradeMessages qualify, while Info and ConnectionStatistics are skipped. Any
        /// exception, including one thrown by a property getter, is logged, and a fixed fallback
        /// string is returned instead.
        /// </summary>
        public virtual string GetStatus()
        {
            try
            {
                System.Text.StringBuilder status_string = new System.Text.StringBuilder();
                status_string.AppendLine(Info.tDesc);
                status_string.AppendFormat(CryptoHelper.LookupString(11878), (eNetworkStatus)(Info.wStatus));
                Type maintype = this.GetType();
                // GetProperties also returns the indexer, but its IPanel type is not simple, so
                // the filter drops it before GetValue is called with no index arguments.
                var pinfos = maintype.GetProperties().Where(this.IsSimpleProperty);
                IEnumerable<FieldInfo> finfos;
                foreach (PropertyInfo pinfo in pinfos)
                {
                    status_string.AppendFormat(CryptoHelper.LookupString(11910), pinfo.Name, pinfo.GetValue(this, null));
                }
                finfos = maintype.GetFields().Where(this.IsSimpleField);
                foreach (FieldInfo finfo in finfos)
                {
                    status_string.AppendFormat(CryptoHelper.LookupString(11910), finfo.Name, finfo.GetValue(this));
                }
                return status_string.ToString();
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(2420), CryptoHelper.LookupString(11936), 302);
                return CryptoHelper.LookupString(2720);
            }
        }
        public virtual void Pool()
        {

        }
        public virtual void Dispose()
        {

        }
        /// <summary>
        /// Order matters: the base stops the network first, then pooling is stopped, and only then
        /// is the connection closed through CloseConnection, which also marks the network
        /// disconnected.
        /// </summary>
        public override void StopNetwork()
        {
            base.StopNetwork();
            StopPooling(true);
            this.CloseConnection();
        }

        internal abstract void ClearPanelsMessages();

        /// <summary>
        /// Returns early when the panel's version is not confirmed or its status is anything other
        /// than newpanel; exceptions while reading the info are logged rather than thrown.
        /// </summary>
        internal void ValidatePanelReady(TPanel pnl)
        {
            try
            {
                ePanelStatus epanelstatus;
                if (!pnl.Info.bVersionOK)
                {
                    return;
                }
                epanelstatus = (ePanelStatus)pnl.Info.wStatus;
                if (epanelstatus != ePanelStatus.newpanel)
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(12042), CryptoHelper.LookupString(11936), 345);
            }
        }

        protected abstract void CheckPanelStatuses();

        /// <summary>
        /// Single writer for bFastDownload; RecalculateDownloadStats calls it on each switch so
        /// changes are made under monitor_FastDownload.
        /// </summary>
        protected void SetFastDownload(bool fastDownload)
        {
            lock (monitor_FastDownload)
            {
                bFastDownload = fastDownload;
            }
        }
        /// <summary>
        /// Changes the pooling thread's priority only when its ThreadState equals Running,
        /// Background or WaitSleepJoin exactly. ThreadState is a flags value, so a combined state
        /// such as Background with WaitSleepJoin matches no case and the priority stays as it is.
        /// The debug line is written only when the priority actually changed.
        /// </summary>
        protected void SetPoolingThreadPriority(ThreadPriority priority)
        {
            if (trdPooling != null)
            {
                switch (this.trdPooling.ThreadState)
                {
                    case System.Threading.ThreadState.Running:
                    case System.Threading.ThreadState.Background:
                    case System.Threading.ThreadState.WaitSleepJoin:
                        var Old = this.trdPooling.Priority;
                        this.trdPooling.Priority = priority;
                        if (Old != this.trdPooling.Priority)
                        {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(12090) + trdPooling.Priority, false, CryptoHelper.LookupString(12126), CryptoHelper.LookupString(11936), 373);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Pooling is paused and the network marked disconnected before Disconnect is called, so
        /// the pooling loop does not try to use a connection that is being torn down. A null
        /// connection skips only the Disconnect step, and any exception is logged, not thrown.
        /// </summary>
        protected override void CloseConnection()
        {
            try
            {
                this.ContinuePooling(false);
                this.SetNetworkDisconnected();
                RILCommonDebug.DBG(CryptoHelper.LookupString(12164), false, CryptoHelper.LookupString(11048), CryptoHelper.LookupString(11936), 388);
                if (conConnection != null)
                {
                    conConnection.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11048), CryptoHelper.LookupString(11936), 393);
            }
        }

        protected abstract void SetNetworkDisconnected();

        /// <summary>
        /// Does nothing while the network is disabled. Otherwise it moves the panel to programmed
        /// and stores a SetSystemProgramming download for this network, panel ID and hardware ID in
        /// the database, so the panel is reprogrammed through the normal download path.
        /// HandleLinkedMessageFinished and OnPanelEnableChanged both call it.
        /// </summary>
        protected void QueueFirmwareDownload(TPanel pnl)
        {
            try
            {
                if (this.Enabled)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(12188) + pnl.Info.tDesc, false, CryptoHelper.LookupString(12212), CryptoHelper.LookupString(11936), 405);
                    pnl.Info.wStatus = (byte)ePanelStatus.programmed;
                    ServerDatabase.Instance.InsertDownload(new DownloadInfo(Info.ID, pnl.Info.ID, AC215Commands.SetSystemProgramming, ((TPanelInfo)pnl.Info).IdHardware, (int)(0), 0));
                    RILCommonDebug.DBG(pnl.Info.tDesc + CryptoHelper.LookupString(12234), false, CryptoHelper.LookupString(12212), CryptoHelper.LookupString(11936), 408);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(12212), CryptoHelper.LookupString(11936), 413);
            }
        }

        /// <summary>
        /// Works out the status a panel should show. A network that is None or TurnedOff always
        /// gives NetworkOff. When force is false, FirmwareUpdating, FirmwareUpdateNeeded and
        /// broken_antena are kept as they are. Otherwise a panel with pending full uploads is
        /// waiting_for_confirm and the rest are newpanel. Example: Working network, force false,
        /// panel status FirmwareUpdating gives FirmwareUpdating; the same panel with force true and
        /// iFullUploadNum 3 gives waiting_for_confirm.
        /// </summary>
        protected virtual byte GetPanelStatus(TPanelInfo pnl, bool force)
        {
            switch ((eNetworkStatus)Info.wStatus)
            {
                case eNetworkStatus.None:
                case eNetworkStatus.TurnedOff:
                    return (byte)ePanelStatus.NetworkOff;
            }
            if (!force)
            {
                switch ((ePanelStatus)pnl.wStatus)
                {
                    case ePanelStatus.FirmwareUpdating:
                    case ePanelStatus.FirmwareUpdateNeeded:
                    case ePanelStatus.broken_antena:
                        return pnl.wStatus;
                }
            }
            return (byte)(pnl.iFullUploadNum > 0 ? ePanelStatus.waiting_for_confirm : ePanelStatus.newpanel);
        }
        /// <summary>
        /// Leaves canceled and FirmwareUpdateNeeded panels untouched. A disabled panel becomes
        /// FirmwareUpdateNeeded when it has no firmware text and nonc otherwise. An enabled panel
        /// on a disabled network becomes NetworkOff, and an enabled panel on an enabled network
        /// keeps its status. PanelStatusChanged is raised only when the status really changed and
        /// HasPanel returns false for the panel's hardware ID.
        /// </summary>
        protected void RefreshPanelStatus(TPanelInfo pi)
        {
            switch ((ePanelStatus)pi.wStatus)
            {
                case ePanelStatus.canceled:
                case ePanelStatus.FirmwareUpdateNeeded:
                    return;
            }
            byte oldStatus = (byte)pi.wStatus;
            if (!pi.bEnabled)
            {
                pi.wStatus = (byte)(string.IsNullOrEmpty(pi.tFirmware) ? ePanelStatus.FirmwareUpdateNeeded : ePanelStatus.nonc);
            }
            else if (!Enabled)
            {
                pi.wStatus = (byte)ePanelStatus.NetworkOff;
            }
            if (oldStatus != pi.wStatus && !HasPanel(pi.IdHardware))
            {
                this.RaisePanelStatusChanged(pi, oldStatus);
            }
        }
        protected abstract bool HasPanel(int hardwareId);

        /// <summary>
        /// Returns true once a frame counts as delivered and false in every other case. Before the
        /// send it stores the message as msgLastCommand, which VerifyChecksum reads to pick the CRC
        /// rule for the reply. It then builds the frame with the next sequence number and retries
        /// up to GetRetries(msg) times, each time waiting on areAnswer for GetMessageTimeout(msg).
        /// When retries run out, the connection drops or an exception occurs, the failure path
        /// follows the loop: timeout handling for 825 networks, a ping log, then OnSendingFault.
        /// </summary>
        protected override bool SendMessage(TMessage msg)
        {
            try
            {
                // With no connection the message is not numbered or stored, so the sequence
                // counter and msgLastCommand keep their earlier values.
                if (!Connected)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(12274) + msg.Command, false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 473);
                    RILCommonDebug.DBG(CryptoHelper.LookupString(12314), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 474);
                    LogPing();
                    return false;
                }
                int num = GetRetries(msg);
                // The assignment is made under objMessageLock because the receive path reads
                // msgLastCommand to match and verify replies.
                lock (objMessageLock)
                {
                    msgLastCommand = msg;
                }
                // The one-byte sequence number wraps, for example 254, 255, 0, 1, so the value
                // never goes past a byte.
                if (bytMsgNum == 255)
                {
                    bytMsgNum = 0;
                }
                else
                {
                    bytMsgNum++;
                }
                var tx = msg.GetMessage(bytMsgNum);
                var tm = GetMessageTimeout(msg);
                try
                {
                    // The answer signal is cleared once before the first attempt, so a signal left
                    // over from an earlier exchange cannot be taken as this message's reply.
                    areAnswer.Reset();
                    while (num > 0)
                    {
                        num--;
                        // The input buffer is emptied before each attempt so bytes from a failed
                        // or late reply do not mix with the next one.
                        if (bufIn != null)
                        {
                            bufIn.ClearBuffer();
                        }
                        // One-based attempt number used only for tracing: with 3 retries, num is 2
                        // after the first decrement and attempt is 3 - 2 = 1.
                        var attempt = GetRetries(msg) - num;
                        var prot825 = "";
                        // For 825 messages that carry tracing text, the attempt number is inserted
                        // right after the Tx marker, so each retry shows in the protocol trace
                        // with its attempt number.
                        if (msg is BaseAc825ProtocolMessage && !String.IsNullOrEmpty(msg.tPROTOCOL_TRACING))
                        {
                            int index = msg.tPROTOCOL_TRACING.IndexOf(ePROTOCOL_TRACING.Tx.ToString()) + ePROTOCOL_TRACING.Tx.ToString().Length;
                            prot825 = msg.tPROTOCOL_TRACING.Insert(index, CryptoHelper.LookupString(12360) + attempt + CryptoHelper.LookupString(11590));
                        }
                        RILCommonDebug.DBG(String.Format(CryptoHelper.LookupString(12378), Info.tDesc, msg.Command, RILCommonDebug.ConvertCommand(tx)), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 514);

                        if (conConnection.Connected)
                        {
                            SendWithTracing(tx, prot825);

                            // These sends do not wait for a reply: an activation request, a
                            // message whose GetPanelId() is 255, or a zero or negative timeout.
                            // Each of them counts as delivered as soon as it is sent.
                            if (msg.Command == AC215Commands.Request4Activation)
                            {
                                return true;
                            }
                            if (msg.GetPanelId() == byte.MaxValue)
                            {
                                return true;
                            }
                            if (tm < 1)
                            {
                                return true;
                            }
                            // Returns true as soon as the receive side signals areAnswer within
                            // the timeout. Otherwise the attempt counts as a timeout and the loop
                            // goes on while num stays above zero.
                            if (areAnswer.WaitOne(tm, false))
                            {
                                return true;
                            }
                            RILCommonDebug.DBG(CryptoHelper.LookupString(12452) + num.ToString(), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 573);
                            if (this is Ac825Panels.Ac825PanelNetwork)
                            {
                                RILCommonDebug.ProtocolTracing(ePROTOCOL_TRACING.Tx + CryptoHelper.LookupString(10604) + msg.NetworkId + CryptoHelper.LookupString(12482) + msg.Command.ToString() + CryptoHelper.LookupString(11590) + ByteBuffer.ByteArrToString(msg.Data) + CryptoHelper.LookupString(12500) + num.ToString() + CryptoHelper.LookupString(11570) + msg.GetPanelId() + CryptoHelper.LookupString(4744), CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 576);
                            }
                            if (bReceiveFault)
                            {
                                if (bLogHeaderErrors)
                                {
                                    RILCommonDebug.DBG(CryptoHelper.LookupString(12550), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 583);
                                }
                            }
                            if (StopOnFault)
                            {
                                RILCommonDebug.DBG(CryptoHelper.LookupString(12598), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 589);
                                return false;
                            }
                        }
                        else
                        {
                            // A dropped connection raises the network failure handling, and num is
                            // set to zero so the loop ends at once instead of trying to send over
                            // the dead link.
                            HandleNetworkFailure();
                            num = 0;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 602);
                }
                // Only 825 networks run HandleMessageTimeout, which raises per-command failure
                // events and TimeOutNow and then closes the connection. The panel is found through
                // the indexer from the panel ID in the message.
                if (this.Info.Is825)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(12656), false, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 608);
                    HandleMessageTimeout((TPanel)this[msg.GetPanelId()], msgLastCommand);
                }

                if (!msg.NoPing)
                {
                    LogPing();
                }
                // Derived networks get the message and its full retry count here after a failed
                // send; the base does nothing with them.
                OnSendingFault(msg, GetRetries(msg));

            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(3608), CryptoHelper.LookupString(11936), 621);
                LogPing();
            }
            return false;
        }

        protected abstract int GetRetries(TMessage msg);

        protected virtual void OnSendingFault(TMessage msg, int num)
        {

        }
        protected void SendWithTracing(byte[] data, string tracing)
        {
            SendRawData(data, this.conConnection, tracing);
        }

        protected override void Send(byte[] b)
        {
            SendRawData(b, conConnection);
        }
        /// <summary>
        /// Exceptions from the send are logged and not thrown, so SendMessage cannot see a failed
        /// write and instead finds out through a missing reply. Tracing text is written only after
        /// SendData returns and only when it is not empty.
        /// </summary>
        protected void SendRawData(byte[] data, ICanSendData conn, string tracing = "")
        {
            try
            {
                if (bLogAllMessages)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(12790) + ByteBuffer.ByteArrToString(data), false, CryptoHelper.LookupString(12806), CryptoHelper.LookupString(11936), 653);
                }
                conn.SendData(data, data.Length);
                if (!String.IsNullOrEmpty(tracing))
                {
                    RILCommonDebug.ProtocolTracing(tracing, CryptoHelper.LookupString(12806), CryptoHelper.LookupString(11936), 658);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(12806), CryptoHelper.LookupString(11936), 663);
            }
        }

        /// <summary>
        /// The base gives every message REQUEST_TIMEOUT. An override that returns a value below 1
        /// makes SendMessage return true right after sending, without waiting.
        /// </summary>
        protected virtual int GetMessageTimeout(TMessage msg)
        {
            return REQUEST_TIMEOUT;
        }

        /// <summary>
        /// Returns false when nothing has been sent yet, and falls back to the base checksum when
        /// the last command does not use CRC. Otherwise the CRC is computed over the frame from
        /// start for length + 6 bytes and compared with a big-endian value taken from the bytes at
        /// crcIndex + 1 and crcIndex + 2. Example: start 0 and a length byte of 10 at index 5 mean
        /// bytes 0 to 15 are checked.
        /// </summary>
        protected override bool VerifyChecksum(byte[] buffer, int start, int crcIndex)
        {
            if (msgLastCommand == null)
            {
                return false;
            }
            if (!msgLastCommand.IsCRC)
            {
                return base.VerifyChecksum(buffer, start, crcIndex);
            }
            int num = buffer[start + SizeOffset - 4];
            ushort cRC = BaseProtocolMessage.GetCRC(buffer.ToArray<byte>(), start, num + 6);
            ushort num2 = (ushort)(((int)buffer[crcIndex + 1] << 8) + (int)buffer[crcIndex + 2]);
            return cRC == num2;
        }

        /// <summary>
        /// Setting iFullUploadNum to zero is what makes later GetPanelStatus calls give newpanel
        /// instead of waiting_for_confirm. The completion event is then raised with a clone of the
        /// info.
        /// </summary>
        protected void CompletePanelFullUpload(TPanel pnl)
        {
            RILCommonDebug.DBG(CryptoHelper.LookupString(12818) + pnl.Info.tDesc, false, CryptoHelper.LookupString(12882), CryptoHelper.LookupString(11936), 690);
            pnl.Info.iFullUploadNum = 0;
            pnl.Info.wStatus = (byte)ePanelStatus.newpanel;
            this.RaiseFullUploadStatus(pnl.Info, true);
        }

        protected void RaiseAnswerFirmVer(TPanel pnl, TMessage msg, TPanelInfo info, bool result, int param1, int param2)
        {
            EventHandler<AnswerFirmVerEventArgs> firmVerAnswer = AnswerFirmVer;
            if (firmVerAnswer != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(12918), false, CryptoHelper.LookupString(12966), CryptoHelper.LookupString(11936), 704);
                // Subscribers get a clone of the panel info, so later changes to the live info do
                // not show up in the event arguments.
                firmVerAnswer(pnl, new AnswerFirmVerEventArgs(msg, (BasePanelInfo)(TPanelInfo)info.Clone(), result, param1, param2));
            }
        }
        protected void RaiseFullUploadStatus(TPanelInfo info, bool completed)
        {
            EventHandler<FullUploadEventArgs> fullUploadAnswer = this.FullUploadStatus;
            if (fullUploadAnswer != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13006), false, CryptoHelper.LookupString(13060), CryptoHelper.LookupString(11936), 715);
                fullUploadAnswer(this, new FullUploadEventArgs((BasePanelInfo)(TPanelInfo)info.Clone(), completed));
            }
        }
        protected void RaiseTransportState(TransportResponse r)
        {
            EventHandler<TransportStateEventArgs> transportState = TransportState;
            if (transportState != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13106), false, CryptoHelper.LookupString(13156), CryptoHelper.LookupString(11936), 726);
                transportState(Info, new TransportStateEventArgs(r));
            }
        }
        /// <summary>
        /// Door mode commands always report a successful manual operation. SetSystemProgramming
        /// reports one only for a GatedMessage whose GetPanelReset() returns true.
        /// </summary>
        protected void RaiseAnswerAck80(TPanel pnl, TMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.Ac215DoorSetOpenModeCommand:
                case AC215Commands.Ac215DoorSetLockDownModeCommand:
                case AC215Commands.Ac215DoorSetControlledModeCommand:
                case AC215Commands.Ac215DoorSetFaultModeCommand:
                case AC215Commands.Ac215DoorSetSecuredModeCommand:
                    this.RaiseManualOperationState(pnl, true, msg);
                    break;
                case AC215Commands.SetSystemProgramming:
                    if (msg is AckMessages.GatedMessage && ((AckMessages.GatedMessage)(object)msg).GetPanelReset())
                    {
                        this.RaiseManualOperationState(pnl, true, msg);
                    }
                    break;
            }
            EventHandler<AnswerAck80EventArgs> ack80Event = AnswerAck80;
            if (ack80Event != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13198), false, CryptoHelper.LookupString(13242), CryptoHelper.LookupString(11936), 754);
                ack80Event(pnl, new AnswerAck80EventArgs(msg));
            }
        }

        /// <summary>
        /// The panel is the sender, and the status array is passed through as given, without a
        /// copy.
        /// </summary>
        protected void RaiseAnswerUsersStatus(TPanel pnl, TMessage msg, UserStatusInfo[] status, bool one)
        {
            EventHandler<AnswerUsersStatusEventArgs> eventAnswerUsersStatus = AnswerUsersStatus;
            if (eventAnswerUsersStatus != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13278), false, CryptoHelper.LookupString(13334), CryptoHelper.LookupString(11936), 765);
                eventAnswerUsersStatus(pnl, new AnswerUsersStatusEventArgs(msg, status,
                    one));
            }
        }

        protected void RaiseAnswerTime(TPanel pnl, TMessage msg, DateTime dt)
        {
            EventHandler<AnswerTimeEventArgs> answerTimeEvent = AnswerTime;
            if (answerTimeEvent != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13382), false, CryptoHelper.LookupString(13424), CryptoHelper.LookupString(11936), 776);
                answerTimeEvent(pnl, new AnswerTimeEventArgs(msg, dt));
            }
        }
        protected void RaiseAnswerFirmware(TPanel pnl, TMessage msg, eFirmwareAck ack)
        {
            EventHandler<AnswerFirmwareEventArgs> answerFirmwareEvent = AnswerFirmwareAck;
            if (answerFirmwareEvent != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13458), false, CryptoHelper.LookupString(13514), CryptoHelper.LookupString(11936), 787);
                answerFirmwareEvent(pnl, new AnswerFirmwareEventArgs(msg, ack));
            }
        }

        protected void RaiseAnswerEvents(TPanel pnl, byte[] eventData, byte[][] baData, int iSlots, byte[][] baFireRelay, int iGlobalEvents = -1, EventPanelInfo eInfo = null)
        {
            EventHandler<AnswerEventsEventArgs> answerEventsEvent = AnswerEvents;
            if (answerEventsEvent != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13562), false, CryptoHelper.LookupString(13608), CryptoHelper.LookupString(11936), 798);
                answerEventsEvent(pnl, new AnswerEventsEventArgs(eventData, baData, iSlots, baFireRelay, iGlobalEvents, eInfo));
            }
        }

        /// <summary>
        /// Raises NetworkFailed, then cancels firmware upgrades on every panel that still has
        /// upgrade messages or pending upgrades. Each such panel is set to nonc and disabled, its
        /// programming messages are cleared, and an ERROR firmware status with a
        /// communication-problem text is raised for it. Panels with no upgrade under way are left
        /// as they are.
        /// </summary>
        protected void HandleNetworkFailure()
        {
            EventHandler<EventArgs> networkFailed = NetworkFailed;
            if (networkFailed != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13646), false, CryptoHelper.LookupString(13694), CryptoHelper.LookupString(11936), 810);
                networkFailed(this, new EventArgs());
            }
            foreach (Brarenix.Musketeer.Server.IPanel panel in this.Panels)
            {
                TPanel pnl = (TPanel)panel;
                if (pnl.UpgradeMessages > 0 || pnl.GetPendingUpgradeCount() > 0)
                {
                    pnl.Info.wStatus = (byte)ePanelStatus.nonc;
                    pnl.Info.bEnabled = false;
                    pnl.ClearMeassagesOnFirmwareProgrammingInterupted();
                    RaiseFirmwareProgramming(pnl, eDownloadFirmwareStatus.ERROR, Strings.strCommunicationProblems);
                }
            }
        }

        protected void RaiseEventNumChanged(TPanel pnl, int param1, int param2)
        {
            EventHandler<EventNumChangedEventArgs> eventNumChanged = EventNumChanged;
            if (eventNumChanged != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13734), false, CryptoHelper.LookupString(13786), CryptoHelper.LookupString(11936), 831);
                eventNumChanged(pnl, new EventNumChangedEventArgs(param1, param2));
            }
        }

        /// <summary>
        /// Private; reached from RaiseAnswerAck80 with success and from HandleMessageTimeout with
        /// failure, for door mode commands and panel reset.
        /// </summary>
        void RaiseManualOperationState(TPanel pnl, bool succeeded, TMessage msg)
        {
            EventHandler<ManualOperationStateEventArgs> manualOperationStateEvent = ManualOperationState;
            if (manualOperationStateEvent != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13830), false, CryptoHelper.LookupString(13892), CryptoHelper.LookupString(11936), 842);
                ManualOperationState(pnl, new ManualOperationStateEventArgs(succeeded, msg));
            }
        }
        /// <summary>
        /// The panel's wStatusManual is updated only when something subscribes to the event; with
        /// no subscriber the state passed in is dropped.
        /// </summary>
        internal void RaiseFirmwareAc825ExtensionsState(TPanel pnl, byte state, TMessage msg)
        {
            EventHandler<ManualOperationStateEventArgs> eventManualCommandAC825ExtensionsState = FirmwareProgrammAC825ExtensionsState;
            if (eventManualCommandAC825ExtensionsState != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(13946), false, CryptoHelper.LookupString(14030), CryptoHelper.LookupString(11936), 852);
                pnl.Info.wStatusManual = state;
                eventManualCommandAC825ExtensionsState(pnl, new ManualOperationStateEventArgs(true, msg));
            }
        }

        protected void RaisePanelDetected(TPanelInfo info)
        {
            EventHandler<PanelDetectedEventArgs> panelDetected = PanelDetected;
            if (panelDetected != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14106), false, CryptoHelper.LookupString(14154), CryptoHelper.LookupString(11936), 863);
                panelDetected(this, new PanelDetectedEventArgs(info));
            }
        }

        protected void RaisePanelsUpdated()
        {
            EventHandler<EventArgs> panelsChanges = PanelsUpdated;
            if (panelsChanges != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14194), false, CryptoHelper.LookupString(14242), CryptoHelper.LookupString(11936), 874);
                panelsChanges(this, new EventArgs());
            }
        }
        /// <summary>
        /// The network is the sender and the previous status is passed with the entity, so
        /// subscribers can see the transition.
        /// </summary>
        void RaisePanelStatusChanged(BaseEntityInfo entity, byte oldStatus)
        {
            EventHandler<Brarenix.Musketeer.Server.StatusChangedEventArgs> panelStatusChanged = PanelStatusChanged;
            if (panelStatusChanged != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14282), false, CryptoHelper.LookupString(14340), CryptoHelper.LookupString(11936), 885);
                panelStatusChanged(this, new Brarenix.Musketeer.Server.StatusChangedEventArgs(entity, oldStatus));
            }
        }

        /// <summary>
        /// Finishes a linked message sequence. The message is always removed from the panel, and
        /// LinkedMessageFinished is always raised, even when pnl is null. Init messages, firmware
        /// messages and extension HEX downloads each update panel state, status and database
        /// records in their own way before the event.
        /// </summary>
        protected void HandleLinkedMessageFinished(bool succeeded, TMessage msg, TPanel pnl)
        {
            RILCommonDebug.DBG(CryptoHelper.LookupString(14390), false, CryptoHelper.LookupString(14454), CryptoHelper.LookupString(11936), 892);
            EventHandler<Brarenix.Musketeer.Server.LinkedMessageFinishedEventArgs> linkedEvent;
            if (pnl != null)
            {
                pnl.Delete(msg);
                if (msg is IInitPanelMessage)
                {
                    if (succeeded)
                    {
                        ServerDatabase.Instance.InsertMessageForm(Strings.strDownload_new_panel,
                             Strings.GetEngByName(CryptoHelper.LookupString(14510)), Strings.GetEngByName(CryptoHelper.LookupString(14556)),
                             Strings.strPanel, pnl.Info.tDesc, pnl.Info.tDesc, (int)(0), (string)(""), 0, (string)(""),
                             Strings.strSucceed, Strings.GetEngByName(CryptoHelper.LookupString(14576)));
                        // The status is set to newpanel first so that the non-forced
                        // GetPanelStatus call cannot keep an older FirmwareUpdating or
                        // FirmwareUpdateNeeded value; the result is then NetworkOff,
                        // waiting_for_confirm or newpanel.
                        pnl.Info.wStatus = (byte)ePanelStatus.newpanel;
                        pnl.Info.wStatus = this.GetPanelStatus(pnl.Info, false);
                        ServerDatabase.Instance.UpdatePanelStatus(pnl.Info);
                        ServerDatabase.Instance.DownloadPanel(pnl.Info);
                        if (Info is Ac825NetworkInfo)
                        {
                            // On 825 networks a successful panel init also queues the request that
                            // turns configuration mode on.
                            AddConfigurationModeAC825(true);
                        }
                    }
                    else
                    {
                        // A failed init leaves the panel canceled and disabled. RefreshPanelStatus
                        // leaves canceled panels alone, so this status stays until something else
                        // changes it.
                        pnl.Info.wStatus = (byte)ePanelStatus.canceled;
                        pnl.Info.bEnabled = false;
                        ServerDatabase.Instance.UpdatePanelStatus(pnl.Info);
                    }
                }
                else if (msg is IFirmwareProgrammingMessage)
                {
                    if (succeeded)
                    {
                        // The status is computed with force true so FirmwareUpdating is dropped.
                        // While the network is enabled, QueueFirmwareDownload then overwrites it
                        // with programmed and queues a reprogramming download.
                        pnl.Info.wStatus = this.GetPanelStatus(pnl.Info, true);
                        pnl.SetSkipAfterFirmwareUpdate();
                        QueueFirmwareDownload(pnl);
                        RaiseFirmwareProgramming(pnl, eDownloadFirmwareStatus.SUCCESS);
                    }
                    else
                    {
                        pnl.Info.wStatus = (byte)ePanelStatus.FirmwareUpdateNeeded;
                        RaiseFirmwareProgramming(pnl, eDownloadFirmwareStatus.ERROR);
                    }
                }
                else if (msg is IFullDownloadHEXfileAC825Extensions)
                {
                    string status = succeeded ? Strings.strComplete : Strings.strFailed;
                    ServerDatabase.Instance.InsertMessageForm(Strings.strDownload_HEX_file, Strings.strDownload_HEX_file, pnl.Info.tDesc, pnl.Info.tDesc, status, status, pnl.Info.ID);
                }
            }
            linkedEvent = this.LinkedMessageFinished;
            if (linkedEvent != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14600), false, CryptoHelper.LookupString(14454), CryptoHelper.LookupString(11936), 945);
                linkedEvent(this, new LinkedMessageFinishedEventArgs(msg, succeeded));
            }
        }
        void NotifyDownloadStatsChanged()
        {
        }
        protected void RaiseFirmwareProgramming(object sender, eDownloadFirmwareStatus status, string message = "")
        {
            EventHandler<FirmwareProgrammingEventArgs> firmwareProgrammingStatus = FirmwareProgrammingStatus;
            if (firmwareProgrammingStatus != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14652), false, CryptoHelper.LookupString(14724), CryptoHelper.LookupString(11936), 961);
                firmwareProgrammingStatus(sender, new FirmwareProgrammingEventArgs(status, message));
            }
        }
        /// <summary>
        /// Runs after an 825 message gets no answer. Door mode commands report a failed manual
        /// operation. Relay toggle commands re-enable events and status on the panel. Extension
        /// firmware reports an error, re-enables the panel and logs a failure record. Gated
        /// programming and end-of-programming commands can cancel the panel init. Every path then
        /// raises TimeOutNow and closes the connection.
        /// </summary>
        void HandleMessageTimeout(TPanel pnl, TMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.Ac215DoorSetOpenModeCommand:
                case AC215Commands.Ac215DoorSetLockDownModeCommand:
                case AC215Commands.Ac215DoorSetControlledModeCommand:
                case AC215Commands.Ac215DoorSetFaultModeCommand:
                case AC215Commands.Ac215DoorSetSecuredModeCommand:
                    this.RaiseManualOperationState(pnl, false, msg);
                    break;
                case AC215Commands.Ac215MakeForceRelayToginleOn:
                case AC215Commands.Ac215ResetForceRelayToginleOn:
                    {
                        pnl.NoEvents = false;
                        pnl.StatusImmediatelyEnable();
                        break;
                    }
                case AC215Commands.FirmwareProgrammAC825Extensions:
                    {
                        this.RaiseFirmwareAc825ExtensionsState(pnl, (byte)eAnswerManual.Error, msg);
                        pnl.NoEvents = false;
                        pnl.StatusImmediatelyEnable();
                        ServerDatabase.Instance.InsertMessageForm(Strings.strFirmware_update,
                            Strings.strFirmware_update,
                            pnl.Info.tDesc, pnl.Info.tDesc,
                            Strings.strFailed, Strings.strFailed,
                            pnl.Info.ID);
                        break;
                    }
                case AC215Commands.SetSystemProgramming:
                    // SetSystemProgramming is only handled for 825 panel and extension info, and
                    // only when the message is a GatedMessage.
                    if ((pnl.Info is Ac825PanelInfo || pnl.Info is PanelExt825Info) && msg is AckMessages.GatedMessage)
                    {
                        if (((AckMessages.GatedMessage)(object)msg).GetPanelReset())
                        {
                            this.RaiseManualOperationState(pnl, false, msg);
                        }
                        else if (((AckMessages.GatedMessage)(object)msg).GetEraseAllData())
                        {
                            this.CancelPanelInit(pnl);
                        }
                    }
                    break;
                case AC215Commands.EndProgramming:
                case AC215Commands.EndProgrammingExtensions:
                    this.CancelPanelInit(pnl);
                    break;
            }

            var timeOutNowEvent = TimeOutNow;
            if (timeOutNowEvent != null)
            {
                timeOutNowEvent(pnl, new TimeOutNowEventArgs(msg));
                if (this is Ac825Panels.Ac825PanelNetwork)
                {
                    RILCommonDebug.ProtocolTracing(CryptoHelper.LookupString(14788) + Info.ID + CryptoHelper.LookupString(12482) + msg.Command.ToString() + CryptoHelper.LookupString(11590) + ByteBuffer.ByteArrToString(msg.Data) + CryptoHelper.LookupString(14808), CryptoHelper.LookupString(14916), CryptoHelper.LookupString(11936), 1014);
                }
            }
            // The connection is closed after every timeout handled here, whatever the command, so
            // the next send has to reconnect.
            CloseConnection();
        }
        /// <summary>
        /// Only 825 panel and extension infos are handled. The pending init message, when one
        /// exists, is finished as failed, which through HandleLinkedMessageFinished marks the panel
        /// canceled and disabled.
        /// </summary>
        void CancelPanelInit(TPanel pnl)
        {
            if (pnl.Info is Ac825PanelInfo || pnl.Info is PanelExt825Info)
            {
                TMessage initPanelMessage = pnl.GetInitPanelMessage();
                if (initPanelMessage != null)
                {
                    this.HandleLinkedMessageFinished(false, initPanelMessage, pnl);
                }
            }
        }
        void RaisePanelFailed(TPanel pnl, PanelFailedEventArgs args)
        {
            EventHandler<PanelFailedEventArgs> panelFailed = this.PanelFailed;
            if (panelFailed != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(14950), false, CryptoHelper.LookupString(14994), CryptoHelper.LookupString(11936), 1043);
                panelFailed(pnl, args);
            }
        }
        void RaisePanelFailCanceled(TPanel pnl, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs args)
        {
            EventHandler<Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs> panelFailCanceled = PanelFailCanceled;
            if (panelFailCanceled != null)
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(15030), false, CryptoHelper.LookupString(15086), CryptoHelper.LookupString(11936), 1054);
                panelFailCanceled(pnl, args);
            }
        }
        /// <summary>
        /// Forwards the failure, marks the panel Error and counts it. The network status is left
        /// alone while InBackup. Otherwise it becomes Opened when every panel has failed and Closed
        /// when only some have. Example: with 3 panels, the third failure makes FailedPanelCount 3,
        /// which gives Opened. Exceptions, including an invalid sender cast, are logged.
        /// </summary>
        protected void OnPanelFailed(object sender, PanelFailedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(15134) + Info.ID + CryptoHelper.LookupString(4044) + ((TPanel)sender).Info.IdHardware, false, CryptoHelper.LookupString(15166), CryptoHelper.LookupString(11936), 1065);
                RaisePanelFailed((TPanel)sender, args);
                ((TPanel)sender).Info.wStatus = (byte)ePanelStatus.Error;
                FailedPanelCount++;
                if (Info.wStatus != (byte)eNetworkStatus.InBackup)
                {
                    Info.wStatus = (byte)(FailedPanelCount == Panels.Count() ? eNetworkStatus.Opened : eNetworkStatus.Closed);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15166), CryptoHelper.LookupString(11936), 1077);
            }
        }
        /// <summary>
        /// Reverses OnPanelFailed. An enabled panel gets its computed status back and a disabled
        /// one becomes nonc. The counter is lowered, and the network becomes Working only when it
        /// reaches zero; for example 2 failed panels with one cleared leaves 1 and Closed. Unlike
        /// OnPanelFailed, this also changes the status while the network is InBackup.
        /// </summary>
        protected void OnPanelFailureCleared(object sender, System.EventArgs args)
        {
            try
            {
                TPanel pnl = (TPanel)sender;
                RILCommonDebug.DBG(CryptoHelper.LookupString(15196) + Info.ID + CryptoHelper.LookupString(4044) + pnl.Info.IdHardware, false, CryptoHelper.LookupString(15240), CryptoHelper.LookupString(11936), 1086);
                RaisePanelFailCanceled(pnl, new Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs(pnl.Info, pnl.Info.ID));
                pnl.Info.wStatus = pnl.Info.bEnabled ? this.GetPanelStatus(pnl.Info, false) : (byte)ePanelStatus.nonc;
                FailedPanelCount--;
                Info.wStatus = (byte)(FailedPanelCount == 0 ? eNetworkStatus.Working : eNetworkStatus.Closed);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15240), CryptoHelper.LookupString(11936), 1095);
            }
        }
        /// <summary>
        /// Canceled and FirmwareUpdateNeeded panels are disabled here, so any path that sets those
        /// statuses also stops the panel. The change is then re-raised with the network as sender.
        /// </summary>
        protected void OnPanelStatusChanged(object sender, Brarenix.Musketeer.Shared.ACEntities.EntityStatusChangedEventArgs args)
        {
            try
            {
                TPanelInfo panelInfo = ((TPanel)sender).Info;
                RILCommonDebug.DBG(String.Format(CryptoHelper.LookupString(15282), Info.ID, panelInfo.IdHardware, (ePanelStatus)args.PrevStatus, (ePanelStatus)panelInfo.wStatus), false, CryptoHelper.LookupString(15374), CryptoHelper.LookupString(11936), 1104);

                switch ((ePanelStatus)panelInfo.wStatus)
                {
                    case ePanelStatus.canceled:
                    case ePanelStatus.FirmwareUpdateNeeded:
                        panelInfo.bEnabled = false;
                        break;
                }
                RaisePanelStatusChanged(panelInfo, args.PrevStatus);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15374), CryptoHelper.LookupString(11936), 1116);
            }
        }
        /// <summary>
        /// Disabling a panel resets its timeout count and sets it to nonc, saved to the database,
        /// unless it is canceled or needs a firmware update, so those statuses survive. It then
        /// resets the panel state, and a failure there is logged on its own. Enabling a panel
        /// queues a reprogramming download unless firmware is being updated.
        /// </summary>
        protected void OnPanelEnableChanged(object sender, System.EventArgs args)
        {
            try
            {
                TPanel pnl = (TPanel)sender;
                RILCommonDebug.DBG(CryptoHelper.LookupString(15418) + Info.ID + CryptoHelper.LookupString(4044) + pnl.Info.IdHardware + CryptoHelper.LookupString(3388) + pnl.Info.bEnabled, false, CryptoHelper.LookupString(15466), CryptoHelper.LookupString(11936), 1125);
                if (!pnl.Info.bEnabled)
                {
                    pnl.Timeouts = 0;
                    if (pnl.Info.wStatus != (byte)ePanelStatus.canceled && pnl.Info.wStatus != (byte)ePanelStatus.FirmwareUpdateNeeded)
                    {
                        pnl.Info.wStatus = (byte)ePanelStatus.nonc;
                        ServerDatabase.Instance.UpdatePanelStatus(pnl.Info);
                    }
                    try
                    {
                        pnl.ResetPanelState(true);
                    }
                    catch (System.Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15466), CryptoHelper.LookupString(11936), 1140);
                    }
                }
                else if (pnl.Info.wStatus != (byte)ePanelStatus.FirmwareUpdating)
                {
                    this.QueueFirmwareDownload(pnl);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15466), CryptoHelper.LookupString(11936), 1150);
            }
        }
        /// <summary>
        /// Rebuilds all four counters from scratch under monitor_downloads. Only panels with
        /// pending upgrades add to the upgrade totals, while every panel adds its downloads. With
        /// throttling on, fast download switches on when downloads plus upgrade messages reach 20
        /// and off when they drop below 20. Example: 15 downloads and 6 upgrade messages make 21
        /// and turn it on.
        /// </summary>
        protected void RecalculateDownloadStats()
        {
            try
            {
                lock (monitor_downloads)
                {
                    DownloadsNum = 0;
                    UpgradeMessages = 0;
                    UpgradePanels = 0;
                    TotalUpgradeMessages = 0;
                    foreach (Brarenix.Musketeer.Server.IPanel panel in Panels)
                    {
                        TPanel pnl = (TPanel)panel;
                        DownloadsNum += pnl.DownloadsNum;
                        if (pnl.GetPendingUpgradeCount() > 0)
                        {
                            UpgradeMessages += pnl.UpgradeMessages;
                            UpgradePanels++;
                            TotalUpgradeMessages += pnl.GetPendingUpgradeCount();
                        }
                    }
                    if (this.IsThrottlingEnabled)
                    {
                        if (this.bFastDownload)
                        {
                            if (DownloadsNum + UpgradeMessages < 20)
                            {
                                this.SetFastDownload(false);
                            }
                        }
                        else
                        {
                            if (DownloadsNum + UpgradeMessages >= 20)
                            {
                                this.SetFastDownload(true);
                            }
                        }
                    }
                    NotifyDownloadStatsChanged();
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15512), CryptoHelper.LookupString(11936), 1196);
            }
        }
        /// <summary>
        /// Runs the base handling, then adjusts pooling priority and panel statuses for the new
        /// network status. None and TurnedOff make every pooling panel NetworkOff and zero the
        /// counters. Working restores normal priority and recomputes pooling panels.
        /// RaiseStatusChanged sits in finally, so it is raised even when a step throws.
        /// </summary>
        protected override void OnStatusChanged(object b, EntityStatusChangedEventArgs prevStatus)
        {
            try
            {
                base.OnStatusChanged(b, prevStatus);
                switch ((eNetworkStatus)Info.wStatus)
                {
                    case eNetworkStatus.None:
                    case eNetworkStatus.TurnedOff:
                        if (LowerPriorityWhenIdle)
                        {
                            SetPoolingThreadPriority(ThreadPriority.BelowNormal);
                        }
                        lock (PanelPoolingLock)
                        {
                            var poolingPanels = Panels.Where(pnl => pnl.CanPooling);
                            foreach (Brarenix.Musketeer.Server.IPanel panel in poolingPanels)
                            {
                                TPanel pnl = (TPanel)panel;
                                pnl.Info.wStatus = this.GetPanelStatus(pnl.Info, false);
                            }
                        }
                        lock (monitor_downloads)
                        {
                            if (DownloadsNum != 0 ||
                                UpgradePanels != 0 ||
                                UpgradeMessages != 0 ||
                                TotalUpgradeMessages != 0)
                            {
                                DownloadsNum = 0;
                                UpgradePanels = 0;
                                UpgradeMessages = 0;
                                TotalUpgradeMessages = 0;
                                NotifyDownloadStatsChanged();
                            }
                        }
                        break;
                    case eNetworkStatus.Working:
                        SetPoolingThreadPriority(ThreadPriority.Normal);
                        lock (PanelPoolingLock)
                        {
                            var poolingPanels = Panels.Where(pnl => pnl.CanPooling);
                            foreach (Brarenix.Musketeer.Server.IPanel panel in poolingPanels)
                            {
                                TPanel pnl = (TPanel)panel;
                                pnl.Info.wStatus = this.GetPanelStatus(pnl.Info, false);
                            }
                        }
                        break;
                    case eNetworkStatus.Closed:
                    case eNetworkStatus.Opened:
                        if (LowerPriorityWhenIdle)
                        {
                            SetPoolingThreadPriority(ThreadPriority.BelowNormal);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15562), CryptoHelper.LookupString(11936), 1255);
            }
            finally
            {
                RaiseStatusChanged(prevStatus.PrevStatus);
            }
        }

        /// <summary>
        /// A change of port or IP address reconnects by closing and reopening the connection.
        /// Adding, removing or changing the daylight-saving setting resets dLastTimeUpdate to the
        /// default DateTime, so the last clock update is no longer the stored time.
        /// </summary>
        protected override void OnChangingInfo(TNetworkInfo oldinfo)
        {
            if (oldinfo.iPort != this.Info.iPort || oldinfo.IPAddress() != this.Info.IPAddress())
            {
                this.CloseConnection();
                this.OpenConnection();

            }
            if ((oldinfo.NetworkDaylight == null && Info.NetworkDaylight != null) ||
                (oldinfo.NetworkDaylight != null && Info.NetworkDaylight == null) ||
                (oldinfo.NetworkDaylight != null && Info.NetworkDaylight != null && oldinfo.NetworkDaylight.GetTimespan() != Info.NetworkDaylight.GetTimespan()))
            {
                dLastTimeUpdate = new System.DateTime();
            }
        }
        /// <summary>
        /// Reads the panel clock from the buffer: the year is MODEM_WAIT plus the byte at offset,
        /// then month, day, hour, minute and second come from offset + 1 and offsets 3 to 6; the
        /// byte at offset + 2 is not read. The clock is first set to UNKNOWN_DATE, so a date that
        /// cannot be built stays unknown and the raw bytes are logged and reported as bad panel
        /// data. AnswerTime is raised in finally, so it fires in both cases.
        /// </summary>
        protected void ParsePanelClock(TPanel pnl, TMessage msg, int offset, ByteBuffer buffer)
        {
            try
            {
                try
                {
                    pnl.Info.dtPanelClock = EventPanelInfo.UNKNOWN_DATE;
                    pnl.Info.dtPanelClock = new DateTime(MODEM_WAIT + buffer[offset],
                        buffer[offset + 1], buffer[offset + 3],
                        buffer[offset + 4], buffer[offset + 5],
                        buffer[offset + 6]);
                    ServerDatabase.Instance.UpdatePanelClock(pnl.Info.ID, pnl.Info.dtPanelClock);
                }
                catch (System.Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15596), CryptoHelper.LookupString(11936), 1288);
                    String clockText = buffer[offset] + CryptoHelper.LookupString(15642) + buffer[offset + 1] + CryptoHelper.LookupString(15642) + buffer[offset + 3] + CryptoHelper.LookupString(3388) + buffer[offset + 4] + CryptoHelper.LookupString(15648) + buffer[offset + 5] + CryptoHelper.LookupString(15648) + buffer[offset + 6];
                    RILCommonDebug.ErrorLog(new System.Exception(clockText), true, CryptoHelper.LookupString(15596), CryptoHelper.LookupString(11936), 1290);
                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(pnl.Info, NetworkBase.eWrongUploadDataType.RealTimeClock, clockText, "", 0);
                }
            }
            finally
            {
                RaiseAnswerTime(pnl, msg, pnl.Info.dtPanelClock);
            }
        }

        /// <summary>
        /// Asks the database to update all slots for each panel in turn. An exception logs and
        /// stops the loop, so later panels in the array are skipped.
        /// </summary>
        protected void UpdatePanelSlots(TPanel[] panels)
        {
            try
            {
                foreach (TPanel pnl in panels)
                {
                    ServerDatabase.Instance.UpdateAllSlots(pnl.Info.ID);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15654), CryptoHelper.LookupString(11936), 1314);
            }
        }
        /// <summary>
        /// Returns false for a disabled panel or one that still has queued messages, so database
        /// downloads are only added to an empty queue. It requests downloads for the panel from the
        /// database with a count of 100. A panel ready for firmware gets all of them queued.
        /// Otherwise only the first SetSystemProgramming download is queued, and none means false.
        /// Errors are logged and return false.
        /// </summary>
        protected bool TrySendPanelDownloads(TPanel pan)
        {
            try
            {
                if (!pan.Info.bEnabled
                    || pan.GetQueueCount() > 0)
                {
                    return false;
                }
                Brarenix.Musketeer.Shared.ACEntities.DownloadInfo[] lastDownload = ServerDatabase.Instance.GetDownloadsPerPanelByCount(pan.Info.ID, 100);
                if (pan.IsReadyForFirmware())
                {
                    return AddMessages(lastDownload);
                }
                Brarenix.Musketeer.Shared.ACEntities.DownloadInfo di = lastDownload.FirstOrDefault(d => d.eCommand == AC215Commands.SetSystemProgramming);
                if (di == null)
                {
                    return false;
                }
                // Only AC825 and standard panel infos are marked programmed before the programming
                // download is queued; other info types keep their status.
                if (pan.Info is Ac825PanelInfo ||
                    pan.Info is PanelInfo)
                {
                    pan.Info.wStatus = (byte)ePanelStatus.programmed;
                }
                return AddMessage(di);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(15700), CryptoHelper.LookupString(11936), 1348);
                return false;
            }
        }
    }
}
