/*
 * Holds the per-panel state of an AC825 panel: its info object, whose enabled and status events it
 * subscribes to, a message queue whose entries get a timeout allowance when pushed, counters of
 * pending downloads and firmware messages, configuration-mode flags and skip counts. Status saving
 * is throttled: SaveStatus turns true after SAVING_STATUS_PERIOD_SEC or when forced,
 * NeedSaveStatus also compares against the last saved bytes, and ResetPanelStatusMessageTimer
 * pushes the next periodic save further out. GetPanelStatusFromComanLine cuts this panel's block
 * out of a combined status array, with the main panel first and extensions after it.
 */
using System;
using System.Collections.Concurrent;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using FirmwareProgrammingMessage = Brarenix.Musketeer.Server.Messages.Protocol825.FirmwareProgrammingMessage;
using LinkedMessage = Brarenix.Musketeer.Server.Messages.Protocol825.LinkedMessage;
using InitPanelMessage = Brarenix.Musketeer.Server.Messages.Protocol825.InitPanelMessage;
using RequestFirmwareMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestFirmwareMessage;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System.Linq;
using System.Data;

namespace Brarenix.Musketeer.Server
{
    sealed partial class Ac825Panel : PanelBase<BasePanelInfo, Ac825NetworkInfo, BaseAc825ProtocolMessage>, IDisposable
    {
        #region Constants
        const int SAVING_STATUS_PERIOD_SEC = 60;
        const int SKIP_AFTER_ENTER_BOOT = 20;
        const int POSSIBLE_TIMEOUTS = 3;
        /// <summary>
        /// The main panel's status is the first 34 bytes of a combined status array, and blocks of
        /// EXTENSION_STAUTS_SIZE bytes follow it.
        /// </summary>
        private const short MAIN_PANEL_STATUS_SIZE = 34;
        private const short EXTENSION_STAUTS_SIZE = 18;// The extensions are the panel serial numbers 3,4,5, next one, so a little bit shifted 
        /// <summary>
        /// This skip count after a firmware update is ten times the one set after entering boot.
        /// </summary>
        private const int SKIP_AFTER_FIRMWARE_UPDATE825 = 200;
        #endregion Constants

        #region Fields
        bool configurationMode = false;
        #endregion Fields

        #region Constructors
        internal Ac825Panel(BasePanelInfo pi, GetNetInfo<Ac825NetworkInfo> getNetInfo) : base(pi, getNetInfo)
        {
            // The panel holds -1 as its configuration-mode status until one is assigned.
            ConfigurationModePanelStatus = -1;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Unhooks the info object's events and clears it, so a second call finds pliInfo null and
        /// returns.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if(pliInfo == null)
                {
                    return;
                }

                pliInfo.EnabledChanged -= OnEnabledChanged;
                pliInfo.StatusChanged -= OnStatusChanged;

                pliInfo = null;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion Methods

        #region Properties
        public override BasePanelInfo Info {
            get {
                return pliInfo;
            }
            set {
                BasePanelInfo pliOldValue = pliInfo;
                if (pliOldValue != null) {
                    pliOldValue.EnabledChanged -= OnEnabledChanged;
                    pliOldValue.StatusChanged -= OnStatusChanged;
                }
                pliInfo = value;
                // The new info object is subscribed to before the old and new values are compared;
                // the old one no longer raises events on this panel.
                pliInfo.EnabledChanged += OnEnabledChanged;
                pliInfo.StatusChanged += OnStatusChanged;

                // The change reactions run only when there was an earlier info. A differing
                // bEnabled or wStatus calls its handler directly, and a changed wACType or
                // bDoublePanel rebuilds the components and forces the next status save.
                if (pliOldValue != null) {
                    if (pliOldValue.bEnabled != pliInfo.bEnabled) {
                        OnEnabledChanged(pliInfo, new EventArgs());
                    }

                    if (pliOldValue.wStatus != pliInfo.wStatus) {
                        OnStatusChanged(pliInfo, new EntityStatusChangedEventArgs(pliOldValue.wStatus));
                    }

                    if (pliOldValue.wACType != pliInfo.wACType || pliOldValue.bDoublePanel != pliInfo.bDoublePanel) {
                        UpdatePanelComponenets();
                        this.bSaveStatusImmediately = true;
                    }
                }
            }
        }

        public override bool SaveStatus {
            get {
                // With the last save 45 seconds ago this is false unless a save was forced; at 60
                // seconds or more it is true.
                TimeSpan timeSinceLastSavingStatus = DateTime.Now - dLastSavingStatus;
                return bSaveStatusImmediately || timeSinceLastSavingStatus.TotalSeconds >= SAVING_STATUS_PERIOD_SEC;
            }
        }

        public bool NeedReconnect { get; set; }

        public bool BootOnly { get; set; }
        
        /// <summary>
        /// Each of these three properties scans the queue for one message type and is true if at
        /// least one is queued.
        /// </summary>
        public bool FirmwareVersionRequestInList {
            get {
                return ListOfMessages.Any(msg => msg is RequestFirmwareMessage);
            }
        }

        public bool HasInitPanel {
            get {
                return ListOfMessages.Any(msg => msg is InitPanelMessage);
            }
        }

        public bool HasUpdatePanel {
            get {
                return ListOfMessages.Any(msg => msg is Update825PanelConfigurationsMessage);
            }
        }

        public BaseAc825ProtocolMessage DeferredLinkedMessage { get; set; }

        internal bool ConfigurationMode {
            get { return configurationMode; }

            // While ConfigurationModeSD is true, assigning false still leaves the mode on.
            set { configurationMode = value || ConfigurationModeSD; }
        }

        internal bool ConfigurationModeSD {
            get; set;
        }

        internal int ConfigurationModePanelStatus {
            get; set;
        }

        internal int NackCount {
            get; set;
        }

        #endregion Properties

        #region Methods
        internal override void Push(BaseAc825ProtocolMessage msg)
        {
            // Every message except a FullDownloadHEXfileAC825Extensions gets POSSIBLE_TIMEOUTS (3)
            // before it is queued.
            if (!(msg is FullDownloadHEXfileAC825Extensions)) {
                msg.PossibleTimeouts = POSSIBLE_TIMEOUTS;
            }

            base.Push(msg);
        }

        internal override void MassPush(BaseAc825ProtocolMessage[] msgs)
        {
            //if big packages download was not finished till the end and engine goes 
            //into downloads updater again all data can be in fw messages or in big packages
            foreach(BaseAc825ProtocolMessage message in msgs.Where((BaseAc825ProtocolMessage msg) => !(msg is FirmwareProgrammingMessage) || msg is FullDownloadHEXfileAC825Extensions))
            {
                message.PossibleTimeouts = POSSIBLE_TIMEOUTS;

            }

            base.MassPush(msgs);
        }


        public override void UpdateDoors()
        {
            try
            {
                // Reloads the doors for this panel's database ID; if the load fails it is logged
                // and the previous Doors value stays.
                Doors = DB.Instance.GetDoorsByPanel(pliInfo.ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public override void UpdateInputs()
        {
            try
            {
                Inputs = DB.Instance.GetInputsByPanel(pliInfo.ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public override void UpdateReaders()
        {
            try
            {
                Readers = DB.Instance.GetReadersByPanel(pliInfo.ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public override void UpdateOutputs()
        {
            try
            {
                Outputs = DB.Instance.GetOutputsByPanel(pliInfo.ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Recounts from zero under objQueueLock. A firmware-programming message adds its
        /// TotalMessageCount to the pending upgrade count and its MessageNumber to UpgradeMessages.
        /// Another linked message adds its MessageNumber to DownloadsNum, and any other message
        /// counts as one download. For example, a firmware message with TotalMessageCount 50 and
        /// MessageNumber 20 plus two plain messages gives pending 50, UpgradeMessages 20 and
        /// DownloadsNum 2.
        /// </summary>
        internal override void CalculateMessages()
        {
            UpgradeMessages = 0;
            SetPendingUpgradeCount(0);
            DownloadsNum = 0;

            lock (objQueueLock)
            {
                foreach (BaseAc825ProtocolMessage msg in ListOfMessages)
                {
                    if (msg is LinkedMessage)
                    {
                        if (msg is FirmwareProgrammingMessage firmwareProgrammingMessage)
                        {
                            SetPendingUpgradeCount(TotalUpgradeMessages + firmwareProgrammingMessage.TotalMessageCount);
                            UpgradeMessages += firmwareProgrammingMessage.MessageNumber;
                        }
                        else
                        {
                            DownloadsNum += ((LinkedMessage)msg).MessageNumber;
                        }
                    }

                    else
                    {
                        DownloadsNum++;
                    }
                }

            }
        }

        /// <summary>
        /// Boot-only panels keep their current skip count; others are set to SKIP_AFTER_ENTER_BOOT
        /// (20).
        /// </summary>
        internal void SetSkipAfterEnterBoot()
        {
            if (!BootOnly)
            {
                iSkip = SKIP_AFTER_ENTER_BOOT;
            }
        }

        internal override void SetSkipAfterFirmwareUpdate() {
            iSkip = SKIP_AFTER_FIRMWARE_UPDATE825;
        }

        #endregion Methods

        #region Properties

        internal bool Removed { private get; set; }
        #endregion Properties

        #region Configuration mode
        /// <summary>
        /// The number of queued messages other than the configuration-mode command.
        /// </summary>
        internal int CountWithoutConfigurationMode()
        {
            // A queue holding one configuration-mode command and three downloads gives 3.
            return ListOfMessages.Count(m => !(m is ConfigurationModeAC825Message));
        }

        /// <summary>
        /// Drops the queued configuration-mode commands.
        /// </summary>
        internal void DeleteConfigurationModeAC825Message()
        {
            // DoUpdatePanel calls this when an enabled main panel receives disabled info.
            foreach (BaseAc825ProtocolMessage msg in ListOfMessages.Where(m => m is ConfigurationModeAC825Message))
            {
                Delete(msg);
            }
        }
        #endregion Configuration mode

    }

    partial class Ac825Panel
    {
        #region Methods
        internal bool NeedSaveStatus(byte[] arr)
        {

            // Returns true when SaveStatus is true, when nothing has been saved yet, or when
            // ByteBuffer.CompareArrays returns false for the last saved bytes and arr. Only a
            // throttled period with a status already saved and matching gives false.
            return (!((!this.SaveStatus) && (this.LastSavedStatus != null)) || !ByteBuffer.CompareArrays(this.LastSavedStatus, arr));
        }
        #endregion Methods

        #region Properties
        internal bool PanelTypeConflict { get; set; }
        #endregion Properties
    }

    partial class Ac825Panel
    {
        #region Methods
        /// <summary>
        /// A main panel takes the first MAIN_PANEL_STATUS_SIZE bytes. An extension takes 18 bytes
        /// at (IdHardware - 2) * 18 + 34, so IdHardware 2 reads from offset 34 and IdHardware 3
        /// from offset 52. The status array must be long enough to hold that block.
        /// </summary>
        internal byte[] GetPanelStatusFromComanLine(byte[] status)
        {
            byte[] tmpstat;
            Ac825ByteBuffer buffer = new Ac825ByteBuffer();

            if (this.Info is Ac825PanelInfo)
            {
                tmpstat = new byte[MAIN_PANEL_STATUS_SIZE];
                Array.Copy(status, tmpstat, MAIN_PANEL_STATUS_SIZE);
            }
            else
            {
                tmpstat = new byte[EXTENSION_STAUTS_SIZE];
                int extensionStatusOffset = ((this.Info.IdHardware - 2) * EXTENSION_STAUTS_SIZE) + MAIN_PANEL_STATUS_SIZE;
                Array.Copy(status, extensionStatusOffset, tmpstat, 0, EXTENSION_STAUTS_SIZE);
            }

            return tmpstat;
        }

        /// <summary>
        /// Setting the last save time one minute ahead makes SaveStatus wait about two minutes:
        /// after a reset at time T, the elapsed time stays negative until T + 60 and reaches
        /// SAVING_STATUS_PERIOD_SEC at T + 120. Clearing bSaveStatusImmediately keeps a pending
        /// forced save from bypassing that wait.
        /// </summary>
        internal void ResetPanelStatusMessageTimer()
        {
            //We must not have panel status message too often so if we updated the status - we are resetting the timer for event updating
            this.dLastSavingStatus = DateTime.Now.AddMinutes(1);
            this.NoEvents = true;
            this.bSaveStatusImmediately = false;
        }
        #endregion Methods
        /// <summary>
        /// This makes SaveStatus true at once, until the flag is cleared, for example by
        /// ResetPanelStatusMessageTimer.
        /// </summary>
        public override void StatusImmediatelyEnable()
        {
            bSaveStatusImmediately = true;
        }
    }
}
