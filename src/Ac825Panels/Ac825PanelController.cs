/*
 * Adapts the shared panel base to one AC825 panel. It keeps the panel's info object subscribed to
 * its enabled and status events, and reacts when that object is replaced. It tags queued protocol
 * messages with a timeout allowance and counts them as downloads or firmware upgrades. It loads
 * the panel's doors, inputs, readers and outputs from the server database and cuts the panel's own
 * status block out of a shared status buffer. A set of flags and counters (download, upload, save,
 * firmware, skip) is set from outside and read back through paired accessors.
 */
using System.Linq;

namespace Ac825Panels
{
    internal sealed class Ac825PanelController : Brarenix.Musketeer.Server.PanelBase<Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo, Brarenix.Musketeer.Shared.ACEntities.Ac825NetworkInfo, Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage>
    {
        private const int SaveStatusIntervalSeconds = 60;
        private const int IdleSkipCount = 20;
        private const int PossibleTimeoutCount = 3;
        private const short MainStatusLength = 34;
        private const short ExtensionStatusLength = 18;
        private const int FirmwareUpdateSkipCount = 200;

        private bool messagesPending;

        /// <summary>
        /// Starts with no messages pending and the skip counter at -1. This counter is separate
        /// from the iSkip value set by ApplySkipWhenIdle and SetSkipAfterFirmwareUpdate.
        /// </summary>
        internal Ac825PanelController(Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo Info, Network.NetworkInfoGetter<Brarenix.Musketeer.Shared.ACEntities.Ac825NetworkInfo> Connection)
            : base(Info, Connection)
        {
            this.messagesPending = false;
            this.SetSkipCounter(-1);
        }

        /// <summary>
        /// Unhooks both handlers and drops the info reference. The empty catch keeps any exception
        /// from escaping, including when this runs from the finalizer.
        /// </summary>
        private void DetachInfoEvents()
        {
            try
            {
                if (this.pliInfo != null)
                {
                    this.pliInfo.EnabledChanged -= this.OnEnabledChanged;
                    this.pliInfo.StatusChanged -= this.OnStatusChanged;
                    this.pliInfo = null;
                }
            }
            catch
            {
            }
        }

        ~Ac825PanelController()
        {
            this.DetachInfoEvents();
        }

        public override Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo Info
        {
            get
            {
                return this.pliInfo;
            }
            set
            {
                // The whole swap runs only when CryptoHelper.IsEnabled(148) returns true;
                // otherwise the assignment is ignored and the old info stays subscribed.
                if (Resources.CryptoHelper.IsEnabled(148))
                {
                    // The old object is kept so its handlers can be removed before the new ones
                    // are added, which prevents duplicate subscriptions across replacements.
                    Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo basePanelInfo = this.pliInfo;
                    if (basePanelInfo != null)
                    {
                        basePanelInfo.EnabledChanged -= this.OnEnabledChanged;
                        basePanelInfo.StatusChanged -= this.OnStatusChanged;
                    }
                    this.pliInfo = value;
                    this.pliInfo.EnabledChanged += new System.EventHandler<System.EventArgs>(this.OnEnabledChanged);
                    this.pliInfo.StatusChanged += new System.EventHandler<Brarenix.Musketeer.Shared.ACEntities.EntityStatusChangedEventArgs>(this.OnStatusChanged);
                    // On a replacement, any differences are replayed as if the events had fired. A
                    // status change passes the old wStatus as the event argument.
                    if (basePanelInfo != null)
                    {
                        if (!(basePanelInfo.bEnabled == this.pliInfo.bEnabled))
                        {
                            this.OnEnabledChanged(this.pliInfo, new System.EventArgs());
                        }
                        if (!(basePanelInfo.wStatus == this.pliInfo.wStatus))
                        {
                            this.OnStatusChanged(this.pliInfo, new Brarenix.Musketeer.Shared.ACEntities.EntityStatusChangedEventArgs(basePanelInfo.wStatus));
                        }
                        // A change of AC type or double-panel setting rebuilds the panel
                        // components and forces the next status save.
                        if (basePanelInfo.wACType != this.pliInfo.wACType || !(basePanelInfo.bDoublePanel == this.pliInfo.bDoublePanel))
                        {
                            this.UpdatePanelComponenets();
                            this.bSaveStatusImmediately = true;
                        }
                    }
                }
            }
        }
        public override bool SaveStatus
        {
            get
            {
                System.TimeSpan timeSpan = System.DateTime.Now - this.dLastSavingStatus;
                // True when an immediate save was flagged or at least 60 seconds have passed since
                // dLastSavingStatus. This comparison is what DeferStatusSave pushes back.
                return this.bSaveStatusImmediately || timeSpan.TotalSeconds >= 60.0;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool downloadRequested;
        public bool IsDownloadRequested()
        {
            return this.downloadRequested;
        }
        public void SetDownloadRequested(bool value)
        {
            this.downloadRequested = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool uploadRequested;
        public bool IsUploadRequested()
        {
            return this.uploadRequested;
        }
        public void SetUploadRequested(bool value)
        {
            this.uploadRequested = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool saveRequested;
        internal bool IsSaveRequested()
        {
            return this.saveRequested;
        }
        internal void SetSaveRequested(bool value)
        {
            this.saveRequested = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage currentMessage;
        internal bool GetMessagesPending()
        {
            return messagesPending;
        }

        internal void SetMessagesPending(bool value)
        {
            messagesPending = value;
            // A pending save request keeps this flag true, so passing false has no effect while
            // saveRequested is set.
            messagesPending |= IsSaveRequested();
        }

        /// <summary>
        /// Each of these three checks scans ListOfMessages for one message type without taking
        /// objQueueLock, unlike CalculateMessages.
        /// </summary>
        public bool HasPendingDownloads()
        {
            return this.ListOfMessages.Any((Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage msg) => msg is Ac825ControlMessage);
        }

        public bool HasPendingUpgrades()
        {
            return this.ListOfMessages.Any((Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage msg) => msg is DoublePanelMessage);
        }

        public bool HasPendingSaves()
        {
            return this.ListOfMessages.Any((Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage msg) => msg is App.Access.Checksum.NibblePackedMessage);
        }

        public Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage GetCurrentMessage2()
        {
            return this.currentMessage;
        }

        public void SetCurrentMessage(Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage value)
        {
            this.currentMessage = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int skipCounter;
        internal int GetSkipCounter()
        {
            return this.skipCounter;
        }

        internal void SetSkipCounter(int value)
        {
            this.skipCounter = value;
        }

        /// <summary>
        /// Every pushed message except a FullDownloadMessage gets an allowance of 3 possible
        /// timeouts before the base queue receives it.
        /// </summary>
        internal override void Push(Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage message)
        {
            if (!(message is FullDownloadMessage))
            {
                message.PossibleTimeouts = 3;
            }
            base.Push(message);
        }

        internal override void MassPush(Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage[] messages)
        {
            // Only messages that are not FirmwareStartMessage, or that are FullDownloadMessage,
            // get the 3-timeout allowance. Every message, including the filtered-out ones, is
            // still handed to the base.
            foreach (Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage msg in from msg in messages
                                                                                                    where !(msg is FirmwareStartMessage) || msg is FullDownloadMessage
                                                                                                    select msg)
            {
                msg.PossibleTimeouts = 3;
            }
            base.MassPush(messages);
        }

        public override void UpdateDoors()
        {
            try
            {
                // On a database error the exception is logged and the previous Doors collection
                // stays in place. The three methods below follow the same pattern for inputs,
                // readers and outputs.
                Doors = Brarenix.Musketeer.Server.ServerDatabase.Instance.GetDoorsByPanel(pliInfo.ID);
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(11664), Resources.CryptoHelper.LookupString(11690), 203);
            }
        }

        public override void UpdateInputs()
        {
            try
            {
                Inputs = Brarenix.Musketeer.Server.ServerDatabase.Instance.GetInputsByPanel(pliInfo.ID);
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(11790), Resources.CryptoHelper.LookupString(11690), 215);
            }
        }

        public override void UpdateReaders()
        {
            try
            {
                Readers = Brarenix.Musketeer.Server.ServerDatabase.Instance.GetReadersByPanel(pliInfo.ID);
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(11818), Resources.CryptoHelper.LookupString(11690), 227);
            }
        }

        public override void UpdateOutputs()
        {
            try
            {
                Outputs = Brarenix.Musketeer.Server.ServerDatabase.Instance.GetOutputsByPanel(pliInfo.ID);
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(11848), Resources.CryptoHelper.LookupString(11690), 239);
            }
        }

        internal override void CalculateMessages()
        {
            // Counting happens only when CryptoHelper.IsEnabled(152) returns true; otherwise the
            // previous counter values remain.
            if (Resources.CryptoHelper.IsEnabled(152))
            {
                UpgradeMessages = 0L;
                SetPendingUpgradeCount(0L);
                DownloadsNum = 0L;
                // The queue is walked under objQueueLock so that the totals reflect one consistent
                // snapshot.
                lock (objQueueLock)
                {
                    foreach (Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage item in ListOfMessages)
                    {
                        if (item is Brarenix.Musketeer.Server.Messages.Protocol825.LinkedMessage linkedMessage)
                        {
                            // A linked firmware-start message adds its total message count to the
                            // pending-upgrade count and its MessageNumber to UpgradeMessages. A
                            // FirmwareStartMessage that is not a LinkedMessage falls to the branch
                            // below and counts as one download.
                            if (item is FirmwareStartMessage firmwareStartMessage)
                            {
                                SetPendingUpgradeCount(GetPendingUpgradeCount() + firmwareStartMessage.GetTotalMessageCount());
                                UpgradeMessages += firmwareStartMessage.MessageNumber;
                            }
                            else
                            {
                                // Other linked messages count as their MessageNumber. For example,
                                // one linked message with MessageNumber 5 plus two plain messages
                                // gives DownloadsNum = 7.
                                DownloadsNum += (long)linkedMessage.MessageNumber;
                            }
                        }
                        else
                        {
                            DownloadsNum++;
                        }
                    }
                }
            }
        }

        internal void ApplySkipWhenIdle()
        {
            // While an upload is requested, iSkip is left unchanged; otherwise it is set to 20.
            if (!IsUploadRequested())
            {
                iSkip = 20;
            }
        }

        internal override void SetSkipAfterFirmwareUpdate()
        {
            iSkip = 200;
        }

        internal bool IsStatusChanged(byte[] bVal)
        {
            // Reports a change when a save is due, when no firmware data is stored yet, or when
            // the stored bytes differ from bVal.
            return SaveStatus || this.GetFirmwareData() == null || !Brarenix.Musketeer.Server.ByteBuffer.CompareArrays(this.GetFirmwareData(), bVal);
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool firmwareUpdating;
        private bool IsFirmwareUpdating()
        {
            return this.firmwareUpdating;
        }
        internal void SetFirmwareUpdating(bool value)
        {
            this.firmwareUpdating = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool firmwareUpdateDone;
        internal bool IsFirmwareUpdateDone()
        {
            return this.firmwareUpdateDone;
        }
        internal void SetFirmwareUpdateDone(bool value)
        {
            this.firmwareUpdateDone = value;
        }

        internal byte[] ExtractPanelStatus(byte[] b)
        {
            byte[] array;
            // An Ac825PanelInfo panel owns the first 34 bytes. Any other panel owns an 18-byte
            // block after them, indexed from IdHardware 2: IdHardware 2 reads bytes 34–51 and
            // IdHardware 3 reads bytes 52–69. Array.Copy throws if b is shorter than the block's
            // end or if IdHardware is below 2.
            if (Info is Brarenix.Musketeer.Shared.ACEntities.Ac825PanelInfo)
            {
                array = new byte[34];
                System.Array.Copy(b, array, 34);
            }
            else
            {
                array = new byte[18];
                int sourceIndex = (Info.IdHardware - 2) * 18 + 34;
                System.Array.Copy(b, sourceIndex, array, 0, 18);
            }
            return array;
        }

        internal void DeferStatusSave()
        {
            // Setting the last-save time one minute into the future delays SaveStatus by two
            // minutes. If deferred at time t, the elapsed time reaches 60 seconds only at t + 120
            // s, unless StatusImmediatelyEnable sets the flag first.
            dLastSavingStatus = System.DateTime.Now.AddMinutes(1.0);
            NoEvents = true;
            bSaveStatusImmediately = false;
        }

        public override void StatusImmediatelyEnable()
        {
            bSaveStatusImmediately = true;
        }
    }
}
