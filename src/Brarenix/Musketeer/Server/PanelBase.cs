namespace Brarenix.Musketeer.Server {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FlagCommands;
    using Metrics;
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;

    /// <summary>
    /// Represents a panel in the system.
    /// </summary>
    /// <typeparam name="TPanelInfo">Which panel information is associated with the panel.</typeparam>
    /// <typeparam name="TNetworkInfo">Which network information is associated with the panel.</typeparam>
    /// <typeparam name="TMessage">Which messages that can be sent to the panel.</typeparam>
    public abstract class PanelBase<TPanelInfo, TNetworkInfo, TMessage> : IPanel where TPanelInfo : BasePanelInfo where TNetworkInfo : BaseNetworkInfo where TMessage : BaseProtocolMessage {
        #region Constants

        /// <summary>
        /// This is the number of polls skipped each time the timeout count reaches a multiple of 3.
        /// </summary>
        private const int TOTAL_CANNOT_CONNECT = 30;

        /// <summary>
        /// This is the upper bound on successful TryIncrementPoll calls between resets.
        /// </summary>
        private const int MAX_SENDING_MESSAGES = 60;

        #endregion

        #region Private members

        /// <summary>
        /// Cancel Panel Antipassback in 3 minutes.
        /// </summary>
        private static readonly TimeSpan cancelPanelAntiPassOffset = new TimeSpan(0, 3, 0);

        /// <summary>
        /// The info of the panel.
        /// </summary>
        protected TPanelInfo pliInfo;

        /// <summary>
        /// List of messages.
        /// </summary>
        private readonly List<TMessage> messages = new List<TMessage>();

        /// <summary>
        /// List of Global Antipass User slots.
        /// </summary>
        private List<GlobalAntipUserSlotInfo> globalAntipsList = new List<GlobalAntipUserSlotInfo>();

        /// <summary>
        /// Timeouts.
        /// </summary>
        private int timeouts;

        /// <summary>
        /// Skip remains.
        /// </summary>
        protected int iSkip;

        /// <summary>
        /// Number of attempts to send messages.
        /// </summary>
        private int attempts;

        /// <summary>
        /// Current status of the panel.
        /// </summary>
        private ePanelStatus currentStatus;

        /// <summary>
        /// Last time the status was updated in DB.
        /// </summary>
        protected DateTime dLastSavingStatus;

        /// <summary>
        /// Is status should be saved immediately.
        /// </summary>
        protected bool bSaveStatusImmediately;

        /// <summary>
        /// Locker for the Queue.
        /// </summary>
        protected readonly object objQueueLock;

        /// <summary>
        /// Locker for Global Antipassback user slots.
        /// </summary>
        private readonly object objAntipLock;

        /// <summary>
        /// Locker for status.
        /// </summary>
        private readonly object objStatusLocker;

        /// <summary>
        /// Provides the network information of the panel.
        /// </summary>
        private readonly GetNetInfo<TNetworkInfo> getNetInfo;

        /// <summary>
        /// Count of pending firmware upgrade packets.
        /// </summary>
        private long pendingUpgradeCount;

        /// <summary>
        /// Message that is currently processed.
        /// </summary>
        private TMessage currentMessage;

        /// <summary>
        /// Firmware bytes.
        /// </summary>
        private byte[] firmwareData;

        /// <summary>
        /// True if a firmware command is in the queue.
        /// </summary>
        private bool firmwareFlag;

        #endregion

        #region Public events

        /// <summary>
        /// This event invokes when panel failed.
        /// </summary>
        public event EventHandler<PanelFailedEventArgs> PanelFailed;

        /// <summary>
        /// This event invokes when panel failed cancels.
        /// </summary>
        public event EventHandler PanelFailCanceled;

        /// <summary>
        /// Occurs when the value of the <see cref="BaseEntityInfo.bEnabled"/> property (which is a part of the <see cref="Info"/> property) has been changed.
        /// </summary>
        public event EventHandler EnabledChanged;

        /// <summary>
        /// Occurs when the status of the panel has been changed.
        /// </summary>
        public event EventHandler<EntityStatusChangedEventArgs> StatusChanged;

        #endregion

        /// <summary>
        /// Panel info.
        /// </summary>
        public abstract TPanelInfo Info { get; set; }

        /// <summary>
        /// Is the status has to be stored in DB.
        /// </summary>
        public abstract bool SaveStatus { get; }

        /// <summary>
        /// Updates the doors of the panel.
        /// </summary>
        public abstract void UpdateDoors();

        /// <summary>
        /// Updates the inputs of the panel.
        /// </summary>
        public abstract void UpdateInputs();

        /// <summary>
        /// Updates the readers of the panel.
        /// </summary>
        public abstract void UpdateReaders();

        /// <summary>
        /// Updates the outputs of the panel.
        /// </summary>
        public abstract void UpdateOutputs();

        /// <summary>
        /// Enables immediate saving of the status.
        /// </summary>
        public abstract void StatusImmediatelyEnable();

        /// <summary>
        /// Gets a copy of the messages in the queue.
        /// </summary>
        protected TMessage[] ListOfMessages {
            get {
                TMessage[] result;
                // The caller gets a copy, so later queue changes do not affect the returned array.
                lock (this.objQueueLock) {
                    result = this.messages.ToArray();
                }

                return result;
            }
        }

        /// <summary>
        /// Metrics context of the panel.
        /// </summary>
        private MetricsContext Context { get; set; }

        /// <summary>
        /// Get network info.
        /// </summary>
        public TNetworkInfo NetInfo { get { return this.getNetInfo(); } }

        /// <summary>
        /// Get base panel information.
        /// </summary>
        public BasePanelInfo BaseInfo { get { return this.Info; } }

        /// <summary>
        /// Get base network information.
        /// </summary>
        public BaseNetworkInfo BaseNetInfo { get { return this.NetInfo; } }

        /// <summary>
        /// Gets or protected sets the <see cref="ReaderInfo"/> instances, which represent a readers that 
        /// service points are controlled by the panel.
        /// </summary>
        public ReaderInfo[] Readers { get; protected set; }

        /// <summary>
        /// Get or protected set array of inputs.
        /// </summary>
        public InOutInfo[] Inputs { get; protected set; }

        /// <summary>
        /// Get or protected set array of outputs.
        /// </summary>
        public InOutInfo[] Outputs { get; protected set; }

        /// <summary>
        /// Get or protected set array of Doors.
        /// </summary>
        public DoorInfo[] Doors { get; protected set; }

        /// <summary>
        /// Get or private set global links.
        /// </summary>
        public Dictionary<int, LinksPanelInfo> GlobalLinks { get; private set; }

        /// <summary>
        /// Get or protected set downloads number.
        /// </summary>
        public long DownloadsNum { get; protected set; }

        /// <summary>
        /// Get and set timeouts the panel have done.
        /// </summary>
        public int Timeouts {
            get { return this.timeouts; }
            // A value of 0 after a positive count clears the failure, and any value of 6 or more
            // marks the panel failed. Both checks compare against the old count, because the new
            // value is stored only at the end.
            set {
                if (this.timeouts > 0 && value == 0) {
                    this.OnFailedChanged(false);
                } else if (value >= 6) {
                    this.OnFailedChanged(true);
                }

                // Every nonzero multiple of 3 makes the next TOTAL_CANNOT_CONNECT polls skip. For
                // example, 3 sets 30 skips, and 6 sets 30 skips again and also marks the panel
                // failed.
                if (value % 3 == 0 && value != 0) {
                    this.iSkip = TOTAL_CANNOT_CONNECT;
                    RILCommonDebug.DBG(this.Info.tDesc + ": SKIP=" + this.iSkip);
                }
                
                // The store and the log happen only when the value changes. Clearing the failure
                // has already set the field to 0, so setting 0 logs nothing.
                if (this.timeouts != value) {
                    this.timeouts = value;
                    RILCommonDebug.DBG("Timeouts=" + value + ": from " + this.GetCurrentMessage().GetType().Name);
                }
            }
        }

        /// <summary>
        /// Get or private set value if panel failed.
        /// </summary>
        public bool Failed { get; private set; }

        /// <summary>
        /// Get value indicating whether the panel may be pulled.
        /// </summary>
        public bool CanPooling
        {
            get
            {
                // Polling is refused only for these four statuses. Any other value, including
                // unknown ones, allows polling.
                switch ((ePanelStatus)(this.Info).wStatus)
                {
                    case ePanelStatus.Off:
                    case ePanelStatus.Disabled:
                    case ePanelStatus.Inactive:
                    case ePanelStatus.Failed:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Gets or privately sets link to originating event.
        /// </summary>
        internal object LinkedObject { get; private set; }

        /// <summary>
        /// Flag indicating, that this panel is not notified about new event having appeared in system.
        /// </summary>
        public bool NoEvents { get; set; }

        /// <summary>
        /// Get or protected set count of firmware upgrade packets have been received so far.
        /// </summary>
        public long UpgradeMessages { get; protected set; }

        /// <summary>
        /// The whole count of firmware upgrade packets of the upgrade under way.
        /// </summary>
        public long TotalUpgradeMessages => this.GetPendingUpgradeCount();

        /// <summary>
        /// Get or set last source timestamp of event have received from panel.
        /// </summary>
        public DateTime LastEvent { get; set; }

        /// <summary>
        /// Held by the network while it works on the panel (polling, removing).
        /// </summary>
        internal object PanelLock { get; } = new object();

        /// <summary>
        /// The message last sent to the panel.
        /// </summary>
        internal TMessage LastSentMessage { get; set; }

        /// <summary>
        /// The status bytes last reported as the panel's status.
        /// </summary>
        internal byte[] LastSavedStatus { get; set; }

        /// <summary>
        /// Whether the panel still waits for its init: an init message is in its queue.
        /// </summary>
        internal bool WaitInit() {
            lock (this.objQueueLock) {
                return this.GetInitPanelMessage() != null;
            }
        }

        /// <summary>
        /// Records the status bytes just reported and restarts the saving period.
        /// </summary>
        internal void StatusSaving(byte[] status) {
            this.LastSavedStatus = (byte[])status?.Clone();
            this.dLastSavingStatus = DateTime.Now;
            this.bSaveStatusImmediately = false;
        }

        /// <summary>
        /// Get downloads status info.
        /// </summary>
        public DownloadsStatusInfo DownloadsStatusInfo {
            get {
                var dsi = new DownloadsStatusInfo() {
                    NetworkId = this.Info.IdNetwork,
                    PanelId = this.Info.ID,
                    Downloads = this.DownloadsNum,
                    Failed = 0,
                    Upgrades = this.UpgradeMessages,
                    Status = (ePanelStatus)this.Info.wStatus
                };

                // Upgrade packets are counted inside the download count, so they are subtracted
                // here and the result is floored at 0. For example, 10 downloads and 4 upgrades
                // give 6, and 3 downloads and 5 upgrades give 0.
                if (dsi.Upgrades > 0) {
                    dsi.Downloads -= dsi.Upgrades;

                    if (dsi.Downloads < 0) {
                        dsi.Downloads = 0;
                    }
                }

                return dsi;
            }
        }

        /// <summary>
        /// Gets the count of pending firmware upgrade packets.
        /// </summary>
        internal long GetPendingUpgradeCount() {
            return this.pendingUpgradeCount;
        }

        /// <summary>
        /// Sets the count of pending firmware upgrade packets.
        /// </summary>
        internal void SetPendingUpgradeCount(long value) {
            this.pendingUpgradeCount = value;
        }

        /// <summary>
        /// Gets the message that is currently processed.
        /// </summary>
        internal TMessage GetCurrentMessage() {
            return this.currentMessage;
        }

        /// <summary>
        /// Sets the message that is currently processed.
        /// </summary>
        internal void SetCurrentMessage(TMessage value) {
            this.currentMessage = value;
        }

        /// <summary>
        /// Gets the firmware bytes.
        /// </summary>
        internal byte[] GetFirmwareData() {
            return this.firmwareData;
        }

        /// <summary>
        /// Sets the firmware bytes.
        /// </summary>
        internal void SetFirmwareData(byte[] value) {
            this.firmwareData = value;
        }

        /// <summary>
        /// Gets the value indicating whether a firmware command is in the queue.
        /// </summary>
        internal bool GetFirmwareFlag() {
            return this.firmwareFlag;
        }

        /// <summary>
        /// Sets the value indicating whether a firmware command is in the queue.
        /// </summary>
        internal void SetFirmwareFlag(bool value) {
            this.firmwareFlag = value;
        }

        #region Private methods.

        /// <summary>
        /// Creates a metrics context and initializes metrics.
        /// </summary>
        private void InitMetrics() {
            // A null description falls back to an empty context name.
            this.Context = Metric.Context(this.Info.tDesc ?? "");
            // Gauges read the properties lazily, so they always report the current values.
            this.Context.Gauge("DownloadsNum", () => this.DownloadsNum, Unit.Items);
            this.Context.Gauge("UpgradeMessages", () => this.UpgradeMessages, Unit.Items);
        }

        /// <summary>
        /// Failed state has changed.
        /// </summary>
        /// <param name="b">True id failed.</param>
        private void OnFailedChanged(bool b) {
            // Events fire only on a real transition. Repeating the same state raises nothing.
            if (this.Failed == b)
                return;

            RILCommonDebug.DBG("FAILED changed: " + b);

            this.Failed = b;

            // Clearing the failure resets the skip counter and the timeout count together, so
            // polling resumes at once. The cancel event is raised only for an enabled panel.
            if (!this.Failed) {
                this.iSkip = 0;
                this.timeouts = 0;

                if (this.Info.bEnabled) {
                    this.InvokePanelFailCanceled();
                }
            } else {
                // A disabled panel still becomes Failed, but no PanelFailed event is raised for
                // it.
                if (!this.Info.bEnabled) 
                    return;

                // The message ids are copied under the queue lock, so event handlers run outside
                // the lock and see a fixed list.
                int[] lguid;
                lock (this.objQueueLock) {
                    lguid = this.messages.Select(msg => msg.MessageId).ToArray();
                }

                this.InvokePanelFailed(lguid, true);
            }
        }

        /// <summary>
        /// Raises the <see cref="PanelFailed"/> event when something wrong with panel.
        /// </summary>
        /// <param name="lguid">List with guid of messages.</param>
        /// <param name="flag">True, if panel failed, false otherwise.</param>
        private void InvokePanelFailed(int[] lguid, bool flag) {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var failed = this.PanelFailed;
            if (failed != null)
                failed(this, new PanelFailedEventArgs(lguid, flag));
        }

        /// <summary>
        /// Raises the <see cref="PanelFailCanceled"/> event when something goes wrong and panel has failed, 
        /// but these problems have passed.
        /// </summary>
        private void InvokePanelFailCanceled() {
            // The delegate is copied first for the same reason as in InvokePanelFailed.
            var pfc = this.PanelFailCanceled;
            if (pfc != null)
                pfc(this, new EventArgs());
        }

        /// <summary>
        /// Raises the <see cref="EnabledChanged"/> event.
        /// </summary>
        private void InvokeEnabledChanged(object sender, EventArgs args) {
            // The delegate is copied first for the same reason as in InvokePanelFailed.
            var ec = this.EnabledChanged;
            if (ec != null)
                ec(sender, args);
        }

        /// <summary>
        /// Raises the <see cref="StatusChanged"/> event.
        /// </summary>
        private void InvokeStatusChanged(object sender, EntityStatusChangedEventArgs args) {
            // The delegate is copied first for the same reason as in InvokePanelFailed.
            var sc = this.StatusChanged;
            if (sc != null)
                sc(sender, args);
        }

        /// <summary>
        /// Save status of the queue in DB
        /// </summary>
        private void SaveStatusInDB() {
        }

        #endregion

        /// <summary>
        /// A panel of the network, with its info and a getter of its network's info.
        /// </summary>
        private protected PanelBase(TPanelInfo info, GetNetInfo<TNetworkInfo> getNetInfo) {
            this.objQueueLock = new object();
            this.objAntipLock = new object();
            this.objStatusLocker = new object();
            this.getNetInfo = getNetInfo;
            this.GlobalLinks = new Dictionary<int, LinksPanelInfo>();
            this.LastEvent = EventPanelInfo.UNKNOWN_DATE;
            this.Info = info;
            this.currentStatus = (ePanelStatus)info.wStatus;
            this.InitMetrics();
            this.UpdatePanelComponenets();
        }

        /// <summary>
        /// Whether the panel takes downloads now: enabled, with usable firmware, and in a working
        /// state (not initializing, upgrading or failed).
        /// </summary>
        internal bool PanelReadyForDownload() {
            if (!this.Info.bEnabled || !this.Info.bVersionOK)
                return false;
            switch ((ePanelStatus)this.Info.wStatus) {
                case ePanelStatus.Normal:
                case ePanelStatus.Active:
                case ePanelStatus.V215:
                case ePanelStatus.FullUploadIsNeeded:
                case ePanelStatus.FullUploadStarted:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Logs the messages waiting in the panel's queue.
        /// </summary>
        internal void LogBuffer() {
            lock (this.objQueueLock) {
                RILCommonDebug.DBG(this.Info.tDesc + ": " + this.messages.Count + " pending: " + string.Join(",", this.messages.Select(m => m.GetType().Name).ToArray()));
            }
        }

        /// <summary>
        /// Calculate downloads and upgrade.
        /// </summary>
        internal virtual void CalculateMessages() {
            // The base class counts every queued message as a download and reports no upgrades.
            this.UpgradeMessages = 0;
            this.SetPendingUpgradeCount(0);
            this.DownloadsNum = this.messages.Count;
        }

        /// <summary>
        /// Checks if panel is ready for a firmware upgrade: enabled, status is ONLINE, firmware is present, version is OK.
        /// </summary>
        /// <returns>True if ready for a firmware upgrade, false otherwise.</returns>
        internal bool IsReadyForFirmware() {
            // All four conditions must hold. The firmware text must be non-empty, not merely
            // present.
            return this.Info.bEnabled && this.Info.wStatus == (int)ePanelStatus.Normal
                && this.Info.tFirmware.Length > 0 && this.Info.bVersionOK;
        }

        /// <summary>
        /// Invoked when the status of the panel has been changed.
        /// </summary>
        protected void OnStatusChanged(object sender, EntityStatusChangedEventArgs args) {
            try {
                // Nothing happens when the stored status already matches the info, so repeated
                // notifications raise no event.
                if ((int)this.currentStatus == this.Info.wStatus)
                    return;

                // Disabling resets the send attempts and the last event time, so a later re-enable
                // starts fresh.
                if (this.Info.wStatus == (int)ePanelStatus.Disabled) {
                    // Reset failure attempts to initial state.
                    this.attempts = 0;
                    this.LastEvent = EventPanelInfo.UNKNOWN_DATE;
                }

                lock (this.objStatusLocker) {
                    this.currentStatus = (ePanelStatus) this.Info.wStatus;
                }

                // The event is raised with this panel as sender, not the original sender. Any
                // exception is logged and not rethrown.
                this.InvokeStatusChanged(this, args);
            } catch (Exception e) {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Invoke when panel is enabled in configuration.
        /// </summary>
        protected void OnEnabledChanged(object sender, EventArgs args) {
            try {
                // Subscribers are notified before the counters are adjusted.
                this.InvokeEnabledChanged(this, args);

                // When disabled, the counters are zeroed and saved only if any of them was
                // nonzero. When enabled, they are recounted only if messages are queued.
                if (!this.Info.bEnabled) {
                    if (this.DownloadsNum != 0 || this.GetPendingUpgradeCount() != 0 || this.UpgradeMessages != 0) {
                        this.DownloadsNum = 0;
                        this.SetPendingUpgradeCount(0);
                        this.UpgradeMessages = 0;
                        this.SaveStatusInDB();
                    }
                } else if (this.messages.Count > 0) {
                    this.CalculateMessages();
                    this.SaveStatusInDB();
                }
            } catch (Exception e) {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Push the message in the head (by priority).
        /// </summary>
        /// <param name="msg">Message to be pushed.</param>
        internal virtual void Push(TMessage msg) {
            lock (this.objQueueLock) {
                // If firmware or unlock message is in queue - do not push message
                if (msg is IRequestFirmwareMessage) {
                    if (this.GetFirmwareFlag()) {
                        return;
                    }

                    this.SetFirmwareFlag(true);
                } else if (msg is IInitPanelMessage) {
                    if (this.messages.Any(m => m is IInitPanelMessage)) {
                        return;
                    }
                }

                // Set flag to save count of downloads in DB.
                this.bSaveStatusImmediately = true;
                // Lower Priority values come first. A new message goes before the first message
                // with a strictly greater priority, so equal priorities keep arrival order. For
                // example, with [1,3,3], pushing 2 lands at index 1 and pushing 3 lands at the
                // end.
                for (int i = 0; i < this.messages.Count; i++) {
                    if (msg.Priority < this.messages[i].Priority) {
                        this.messages.Insert(i, msg);

                        this.CalculateMessages();
                        this.SaveStatusInDB();
                        return;
                    }
                }

                this.messages.Add(msg);
                this.CalculateMessages();
                this.SaveStatusInDB();
            }
        }

        /// <summary>
        /// Push the list of messages.
        /// </summary>
        /// <param name="msgsSorce">List of messages to be pushed.</param>
        internal virtual void MassPush(TMessage[] msgsSorce) {
            RILCommonDebug.DBG(string.Format("Mass Push {0}", msgsSorce == null ? 0 : msgsSorce.Count()));
            lock (this.objQueueLock) {
                if (msgsSorce == null || !msgsSorce.Any()) {
                    return;
                }

                var msgs = msgsSorce;
                // When the queue already holds DoublePanelMessage items, those same instances are
                // removed from the batch. Except also drops duplicate entries within the batch.
                var msgUnlock = msgsSorce.Where(mes => mes is IInitPanelMessage);

                if (msgUnlock != null && msgUnlock.Any()) {
                    var tmpUnlock = this.messages.Where(mes => mes is IInitPanelMessage);
                    if (tmpUnlock != null && tmpUnlock.Any()) {
                        msgs = msgsSorce.Except(tmpUnlock).ToArray();
                    }
                }

                // Set flag to save count of downloads in DB.
                this.bSaveStatusImmediately = true;    

                // OrderBy is a stable sort, so messages of equal priority keep their input order.
                msgs = msgs.OrderBy(msg => msg.Priority).ToArray();

                int j = 0;
                // This merges the sorted batch into the sorted queue. Each batch message goes
                // before the first queued message with a greater priority, and after queued
                // messages of equal priority. Whatever is left over is appended.
                for (int i = 0; i < this.messages.Count && j < msgs.Length; i++) {
                    while (i < this.messages.Count && j < msgs.Length && msgs[j].Priority < this.messages[i].Priority) {
                        this.messages.Insert(i, msgs[j]);
                        i++;
                        j++;
                    }
                }

                while (j < msgs.Length) {
                    this.messages.Add(msgs[j++]);
                }

                this.CalculateMessages();
                this.SaveStatusInDB();
            }
        }

        /// <summary>
        /// Pop the message from queue.
        /// </summary>
        /// <returns>Current message or <code>NULL</code> if queue is empty.</returns>
        public TMessage Pop() {
            lock (this.objQueueLock) {
                var msg = this.messages.FirstOrDefault();
                // An empty queue returns the default value, and the counters are left alone.
                if (msg == null) {
                    return default(TMessage);
                }

                this.messages.RemoveAt(0);
                this.CalculateMessages();
                this.SaveStatusInDB();

                return msg;
            }
        }

        /// <summary>
        /// Peek the message from queue without removing.
        /// </summary>
        /// <returns>Current message or <code>NULL</code> if queue is empty.</returns>
        internal TMessage Top() {
            return this.messages.FirstOrDefault();
        }

        /// <summary>
        /// Gets number of messages in the queue.
        /// </summary>
        /// <returns>Count of message</returns>
        internal int Count() {
            return this.messages.Count;
        }

        /// <summary>
        /// Remove the message from queue by request.
        /// </summary>
        /// <param name="msg">Message.</param>
        internal void Delete(TMessage msg) {
            lock (this.objQueueLock) {
                // Counters and the firmware flag change only when the message was actually in the
                // queue.
                if (this.messages.Remove(msg)) {
                    this.CalculateMessages();
                    
                    // Removing the control message clears the flag, so another one can be pushed.
                    if (msg is IRequestFirmwareMessage) {
                        this.SetFirmwareFlag(false);
                    }

                    this.SaveStatusInDB();
                }
            }            
        }

        /// <summary>
        /// Remove all set flag commands from queue.
        /// </summary>
        internal void RemoveGeteventsFromQueue() {
            lock (this.objQueueLock) {
                // A snapshot is taken first, because the list cannot be changed while it is being
                // enumerated.
                foreach (var mg in this.messages.Where(m => m is SetFlagMessage).ToArray()) {
                    this.messages.Remove(mg);
                }
                this.CalculateMessages();
                this.SaveStatusInDB();
            }
        }

        /// <summary>
        /// Clears all messages and global antipassback slots from queue and resets all
        /// statistics (deletes the panel downloads in DB if <paramref name="preserveFirmwareUpgrade"/> is set).
        /// </summary>
        internal void Clear(bool preserveFirmwareUpgrade) {
            try {
                // Stored downloads are deleted only when the argument is true. The in-memory reset
                // below always happens.
                if (preserveFirmwareUpgrade) {
                    ServerDatabase.Instance.DeleteDownloadByPanel(this.Info.ID);
                }

                this.UpgradeMessages = 0;
                this.SetPendingUpgradeCount(0);

                // The queue and the anti-passback list are cleared under separate locks, which are
                // never held together.
                lock (this.objQueueLock) {
                    this.messages.Clear();
                }
                lock (this.objAntipLock) {
                    this.globalAntipsList.Clear();
                }

                this.DownloadsNum = 0;
                this.SetFirmwareFlag(false);
                this.SaveStatusInDB();
            } catch (Exception e) {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Clears all messages from queue and resets all statistics by performing all necessary 
        /// steps to clear current panel firmware upgrade.
        /// </summary>
        public void ClearMeassagesOnFirmwareProgrammingInterupted() {
            try {
                // Unlike ResetPanelState, this leaves the firmware flag and the anti-passback
                // slots unchanged.
                lock (this.objQueueLock) {
                    this.messages.Clear();
                }
                this.UpgradeMessages = 0;
                this.SetPendingUpgradeCount(0);
                this.DownloadsNum = 0;
            }
            catch (Exception e) {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Gets <see cref="PanelPollMessage"/> from the message queue.
        /// </summary>
        /// <returns>Instance of the <see cref="PanelPollMessage"/> class, or <see langword="null"/> if there is no 
        /// <see cref="PanelPollMessage"/> in the queue.</returns>
        public TMessage GetInitPanelMessage() {
            try {
                // This returns the first queued PanelPollMessage. If there is none, or the lookup
                // throws, the default value is returned.
                return this.messages.FirstOrDefault(m => m is IInitPanelMessage);
            } catch (Exception e) {
                RILCommonDebug.ErrorLog(e);
            }

            return default(TMessage);
        }

        /// <summary>
        /// Add a global antipass user slot to process when the global enabled send is allowed (the panel has turned in banned status)
        /// </summary>
        /// <param name="b">Global Antipass user slot info.</param>
        internal void PushGlobalAntipass(GlobalAntipUserSlotInfo b) {
            lock (this.objAntipLock) {
                this.globalAntipsList.Add(b);
            }
        }

        /// <summary>
        /// Add list of a global antipass user slots to process when the global enabled send is allowed (the panel has turned in banned status)
        /// </summary>
        /// <param name="b">Array of Global Antipass user slot info.</param>
        internal void PushGlobalAntipass(IEnumerable<GlobalAntipUserSlotInfo> b) {
            lock (this.objAntipLock) {
                this.globalAntipsList.AddRange(b);
            }
        }

        /// <summary>
        /// Put the global antipass user slots back to the front of the list.
        /// </summary>
        /// <param name="b">Array of Global Antipass user slot info.</param>
        internal void AddGlobalAntipass(IEnumerable<GlobalAntipUserSlotInfo> b) {
            lock (this.objAntipLock) {
                // Returned slots go to the front, so the next TakeAntipassSlots call hands them
                // out first.
                this.globalAntipsList.InsertRange(0, b);
                RILCommonDebug.DBG("Put it back:" + string.Join(",", b.Select(i => i.ToString()).ToArray()));
            }
        }

        /// <summary>
        /// Gets the value indicating whether the last global antipassback entry of the user slot on the reader is globally denied.
        /// </summary>
        /// <param name="userSlot">User slot.</param>
        /// <param name="readerNumber">Reader number.</param>
        /// <returns>Value <see langword="true"/> if the last entry is globally denied, value <see langword="false"/> otherwise.</returns>
        internal bool IsSlotBlocked(int userSlot, int readerNumber) {
            lock (this.objAntipLock) {
                // The last matching entry decides. Only Blocked equal to 2 counts as denied, and
                // no entry means not denied.
                var g = this.globalAntipsList.LastOrDefault(s => s.ReaderNum == readerNumber && s.UserSlot == userSlot);
                return g != null && g.Blocked == 2;
            }
        }

        /// <summary>
        /// Takes up to 8 global antipass user slots that are recent or automatically denied, dropping the expired ones.
        /// </summary>
        /// <returns>Array of the global antipass user slots that should be updated on the panel side.</returns>
        internal GlobalAntipUserSlotInfo[] PopGlobalAntipass() {
            GlobalAntipUserSlotInfo[] loguid;
            lock (this.objAntipLock) {
                if (this.globalAntipsList.Any()) {
                    // Entries younger than cancelPanelAntiPassOffset (3 minutes) are kept, and so
                    // is any entry with Blocked equal to 1 whatever its age. Every other entry is
                    // dropped for good and is never returned.
                    var g = this.globalAntipsList.Where(antipas => DateTime.Now - antipas.Created < PanelBase<TPanelInfo, TNetworkInfo, TMessage>.cancelPanelAntiPassOffset || antipas.Blocked == 1)
                                                    .ToList();
                    // At most 8 slots go out per call, oldest first, and the rest stay queued in
                    // order. For example, 11 kept entries give 8 now and 3 remain.
                    if (g.Count > 8) {
                        loguid = g.GetRange(0, 8).ToArray();
                        g.RemoveRange(0, 8);
                    } else {
                        loguid = g.ToArray();
                        g.Clear();
                    }

                    // The filtered remainder replaces the list, which is how expired entries leave
                    // it.
                    this.globalAntipsList = g;
                    RILCommonDebug.DBG("Put from queue:" + string.Join(",", loguid.Select(i => i.ToString()).ToArray()));
                } else {
                    // An empty queue gives an empty array, never null.
                    loguid = new GlobalAntipUserSlotInfo[0];
                }
            }

            return loguid;
        }

        /// <summary>
        /// Check if need to skip the polling.
        /// </summary>
        /// <returns>True if skip.</returns>
        internal bool Skip() {
            // Each call uses up one skip. After a skip count of 30 is set, the next 30 calls
            // return true.
            if (this.iSkip == 0) {
                return false;
            }

            this.iSkip--;
            return true;
        }

        /// <summary>
        /// Virtual event during internal set status processing. Empty.
        /// </summary>
        internal virtual void SetSkipAfterFirmwareUpdate() {
        }

        /// <summary>
        /// Check if is attempts still less then maximum.
        /// </summary>
        /// <returns>True if less.</returns>
        internal bool TryIncrementPoll() {
            // At most MAX_SENDING_MESSAGES (60) calls succeed. The count is reset only when the
            // status changes to DISABLED in OnStatusChanged.
            if (this.attempts >= MAX_SENDING_MESSAGES)
                return false;

            this.attempts++;
            return true;
        }

        /// <summary>
        /// Determine equality of instance panels by a composition of an ID panel fields.
        /// </summary>
        /// <param name="obj">Gets an object instance to match.</param>
        /// <returns>Value <see cref="bool"/>.</returns>
        ///<filterpriority>2</filterpriority>
        public override bool Equals(object obj) {
            // Two panels are equal when both have info and their IDs match. The rest of the state
            // is ignored.
            PanelBase<TPanelInfo, TNetworkInfo, TMessage> pp = obj as PanelBase<TPanelInfo, TNetworkInfo, TMessage>;
            return pp != null 
                && this.Info != null
                && pp.Info != null
                && this.Info.ID == pp.Info.ID;
        }

        /// <summary>
        /// Store firmware in panel.
        /// </summary>
        /// <param name="b">Firmware bytes.</param>
        internal void StoreFirmwareData(byte[] b) {
            this.SetFirmwareData(b);
            // Storing firmware turns off immediate saving and restarts the saving timer from now.
            this.bSaveStatusImmediately = false;
            this.dLastSavingStatus = DateTime.Now;
        }

        /// <summary>
        /// Composite panel components (doors, readers, inputs, outputs) update operation: each component is updated sequentially.
        /// </summary>
        public void UpdatePanelComponenets() {
            this.UpdateDoors();
            this.UpdateInputs();
            this.UpdateOutputs();
            this.UpdateReaders();
            // The firmware bytes are dropped only after all four component updates have run.
            this.SetFirmwareData(null);
        }
    }
}
