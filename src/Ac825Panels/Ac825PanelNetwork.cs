/*
 * Keeps the 825-protocol panel controllers of one access-control network in a dictionary keyed by
 * hardware ID and routes protocol messages to them. ApplyPanelInfos rebuilds that dictionary from
 * panel info records and their links. Single messages, message batches and messages built from
 * download info are handed to the matching controller's queue, after pending panel messages for
 * that ID have been processed. A few message types also reset the panel's state and status.
 * Messages for an unknown ID are buffered on the network only when broadcast or control messages.
 * Settings read from the ini store switch polling pause, throttling and message-thread priority,
 * while StopNetwork and Dispose shut down the listener, connection and polling.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Metrics;

using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;

using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;

using AccessControlNetworks;
using App.Access.Checksum;
using CIinwknPRYlo7OwREOI;
using ConfigCache;
using H3LgOLchX7KCjFXxZTJ;
using Licensing3;
using Mpav0Ncv03ErDC9YxoZ;
using PanelEvents;
using phPj2YczFGiwAGM3pY4;
using Resources;
using ValueCommands;

#endregion

namespace Ac825Panels
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        #region Private Consts

        private const int SyncTimeoutMs = 300000;
        private const int r825TimeToDie2 = 300000;
        private const int HeartbeatTimeoutMs = 120000;
        private const int MediumTimeout = 17000;
        private const int CommandDelayMs = 10000;
        private const int MaxBatchSize = 2000;
        private const int MaxQueueLength = 10000;
        private const int PriorityHigh = 2;
        private const int StatusUpgrading = 6;
        private const int PriorityLow = 1;
        /// <summary>
        /// Hardware ID that AddMessage and AddMessages send to the network buffer when no
        /// controller owns it.
        /// </summary>
        private const int BroadcastAddress = 255;
        private const int StatusOffline = 3;

        #endregion

        #region Private Members

        private readonly object syncLock;

        private int disconnectedPanelCount;
        private int lastPollTick;
        private int openAttempts;
        /// <summary>
        /// Receiving side of the network; StopNetwork stops it listening, Dispose disposes it, and
        /// ReceiveConnected reports its state.
        /// </summary>
        private PortListner portListener;

        private readonly Ac825ByteBuffer byteBuffer;
        private int verifyCount;
        /// <summary>
        /// Cleared whenever a FirmwareStartMessage is routed through the single-message AddMessage.
        /// </summary>
        private byte[] ticket;
        private bool isStarted;
        private List<Ac825PanelController> panelHandlers;

        /// <summary>
        /// Controllers keyed by hardware ID; ApplyPanelInfos clears and refills it and every
        /// routing method looks panels up here.
        /// </summary>
        private readonly Dictionary<int, Ac825PanelController> panelsById;

        private readonly List<PanelMessage> pendingMessages;
        /// <summary>
        /// This table holds all the 830 panels is the system, only HardwareID,wID and strSerialNumber is filled
        /// </summary>
        private readonly Dictionary<int, PanelExt825Info> extPanelInfos;
        /// <summary>
        /// This table holds all the panels is the system, only HardwareID,wID and strSerialNumber is filled
        /// </summary>
        private readonly Dictionary<int, BasePanelInfo> basePanelInfos;

        /// <summary>
        /// Set by the download overload of AddMessage when a stop has been requested and the built
        /// message is not a DownloadExemptMessage.
        /// </summary>
        private bool configurationModeActive;
        private bool configurationPending;

        private readonly MetricsContext metricsContext;

        private CancellationTokenSource cancellationSource;

        private readonly object panelsLock;

        #endregion

        #region Private Properties

        private Dictionary<int, Ac825PanelController> GetPanelsById()
        {
            return panelsById;
        }

        private List<PanelMessage> GetPendingMessages()
        {
            return pendingMessages;
        }

        private Dictionary<int, PanelExt825Info> GetExtPanelInfos()
        {
            return extPanelInfos;
        }

        private Dictionary<int, BasePanelInfo> GetBasePanelInfos()
        {
            return basePanelInfos;
        }

        private MetricsContext GetMetricsContext()
        {
            return metricsContext;
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Dispose of all resources hold by us.
        /// </summary>
        public override void Dispose()
        {
            // Polling is stopped first, then the input buffer is dropped and the connection and
            // listener are disposed; neither field is set to null here.
            StopPollingTask();
            bufIn = null;
            if (conConnection != null)
            {
                conConnection.Dispose();
            }
            if (portListener != null)
            {
                portListener.Dispose();
            }
        }

        #endregion

        #region ReadIni

        /// <summary>
        /// Read settings from the .ini file.
        /// </summary>
        public override void ReadIniSettings()
        {
            // Returns without reading any setting when CryptoHelper.IsEnabled(4) is true.
            if (CryptoHelper.IsEnabled(4))
                return;

            try
            {
                base.ReadIniSettings();

                // Each flag is true only when the stored value equals the string for key 228; a
                // missing key falls back to the given default.
                IsPollingPaused = SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(186), CryptoHelper.LookupString(222)) == CryptoHelper.LookupString(228);

                bool isThrottlingEnabledOrig = IsThrottlingEnabled;
                // The default here is the same string the value is compared with, so a missing key
                // leaves throttling enabled.
                IsThrottlingEnabled = SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(234), CryptoHelper.LookupString(228)) == CryptoHelper.LookupString(228);
                // Fast download is turned off only on a change from enabled to disabled; enabling
                // throttling or leaving it unchanged does nothing here.
                if (isThrottlingEnabledOrig && !IsThrottlingEnabled)
                {
                    SetFastDownload(false);
                }

                LowerPriorityWhenIdle = SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(274), CryptoHelper.LookupString(222)) == CryptoHelper.LookupString(228);

                // BelowNormal is chosen only when LowerPriorityWhenIdle is set and the network
                // status is not Online; every other combination gives Normal.
                SetMessageProcessingPriority(LowerPriorityWhenIdle && Info.wStatus != (byte)eNetworkStatus.Online ? ThreadPriority.BelowNormal : ThreadPriority.Normal);
            }
            catch (Exception er)
            {
                RILCommonDebug.ErrorLog(er);
            }
        }

        #endregion

        #region Stop Network

        public override void StopNetwork()
        {
            if (portListener != null)
            {
                // The listener stops before the base class stops the network.
                portListener.StopListen();
            }

            base.StopNetwork();
        }

        #endregion

        #region Connection

        /// <summary>
        /// Check if the port listener exists and is connected.
        /// </summary>
        /// <returns></returns>
        private bool ReceiveConnected
        {
            get
            {
                var isConnected = false;
                try
                {
                    // An exception from Connected is logged and reported as not connected.
                    isConnected = (portListener != null) && portListener.Connected;
                }
                catch (Exception err)
                {
                    RILCommonDebug.ErrorLog(err);
                }
                return isConnected;
            }
        }

        #endregion

        #region IFD

        /// <summary>
        /// Return an ifd panel contain in IPanels
        /// </summary>
        public override IPanel this[int b]
        {
            get
            {
                Ac825PanelController retVal;
                try
                {
                    // Pending messages for this ID are processed before the lookup; a failure
                    // there is logged and the lookup still runs.
                    ProcessPanelMessagesFor(b);
                }
                catch (Exception er)
                {
                    RILCommonDebug.ErrorLog(er);
                }
                // Returns null when no controller exists for the ID.
                GetPanelsById().TryGetValue(b, out retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Get the list of panels.
        /// </summary>
        public override IEnumerable<IPanel> Panels
        {
            get
            {
                // ToArray copies the values, so later changes to the dictionary do not alter the
                // returned array.
                return GetPanelsById().Values.ToArray();
            }
        }

        protected override int SizeOffset
        {
            get
            {
                return 4;
            }
        }

        internal void SetPanelInfos(IEnumerable<BasePanelInfo> panels, IEnumerable<LinksPanelInfo> links)
        {
            // Always passes true, so panels keep their stored enabled flags and existing 825
            // panels get the skip-counter and Unknown-status reset.
            ApplyPanelInfos(panels, links, true);
        }

        /// <summary>
        /// Insert the list of panels and their links to the IFD panels list
        /// </summary>
        /// <param name="panels"></param>
        /// <param name="links"></param>
        /// <param name="loadingFromSqlAsNeeded"></param>
        internal void ApplyPanelInfos(IEnumerable<BasePanelInfo> panels, IEnumerable<LinksPanelInfo> links, bool loadingFromSqlAsNeeded = false)
        {
            // Returns without touching the panel list when CryptoHelper.IsEnabled(8) is true.
            if (CryptoHelper.IsEnabled(8))
                return;

            try
            {
                // The dictionary is cleared before the input is checked, so null or empty panels
                // leave the network with no controllers.
                GetPanelsById().Clear();

                if ((panels == null) || (panels.ToArray().Length == 0))
                {
                    return;
                }

                RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(416), Info.ID, Info.tDesc, (eNetworkStatus)Info.wStatus));
                foreach (var pi in panels)
                {
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(548), pi.ID, pi.IdHardware, pi.tDesc, (ePanelStatus)pi.wStatus));
                }

                // The first Ac825PanelInfo is the parent panel; if there is none, indexing throws
                // and the catch logs it, leaving the dictionary empty.
                var tempIFD = panels.Where(pn => pn is Ac825PanelInfo).ToArray()[0];
                RefreshPanelStatus(tempIFD);

                // The parent is enabled only when loading and its own bEnabled is set; with the
                // flag false every panel is added disabled.
                var tempEnabled = loadingFromSqlAsNeeded ? tempIFD.bEnabled : false;
                AddPanel(tempIFD, tempEnabled);

                foreach (var pi in links.Where(pi => pi.Hardware == tempIFD.IdHardware))
                {
                    // Links are attached through the hardware ID key, which relies on AddPanel
                    // having just stored the parent under IdHardware.
                    GetPanelsById()[tempIFD.IdHardware].GlobalLinks.Add(pi.ID, pi);
                }

                foreach (var pi in panels)
                {
                    // PanelExt825Info is tested before Ac825PanelInfo, so an object matching both
                    // goes down this branch.
                    if (pi is PanelExt825Info)
                    {
                        // Example: parent enabled, extension bEnabled false gives a disabled
                        // extension with status NotOnline; both true gives an enabled one copying
                        // the parent's status.
                        var ext825Enabled = tempEnabled ? pi.bEnabled : false;
                        AddPanel(pi, ext825Enabled);
                        // The status is written to the info record after AddPanel has used it.
                        pi.wStatus = pi.bEnabled ? tempIFD.wStatus : (byte)(ePanelStatus.NotOnline);

                        foreach (var pi2 in links.Where(pi2 => pi2.Hardware == pi.IdHardware))
                        {
                            GetPanelsById()[pi.IdHardware].GlobalLinks.Add(pi2.ID, pi2);
                        }
                    }
                    else if (pi is Ac825PanelInfo)
                    {
                        if (loadingFromSqlAsNeeded)
                        {
                            // When loading, each 825 panel's skip counter is set to -1 and its
                            // status to Unknown, which also overrides what RefreshPanelStatus gave
                            // the parent.
                            GetPanelsById()[pi.IdHardware].SetSkipCounter(-1);
                            GetPanelsById()[pi.IdHardware].Info.wStatus = (byte) ePanelStatus.Unknown;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                RILCommonDebug.ErrorLog(er);
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Add one message to the queue.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>
        /// true - if message was processed by a panel.
        /// </returns>
        public override bool AddMessage(BaseAc825ProtocolMessage msg)
        {
            try
            {
                RILCommonDebug.DBG(CryptoHelper.LookupString(642) + msg.GetType());
                // A disabled network accepts nothing and returns false.
                if (!Enabled)
                {
                    return false;
                }

                // Pending messages for the target ID are processed before the new message is
                // queued.
                ProcessPanelMessagesFor(msg.HardwareId());

                if (GetPanelsById().ContainsKey(msg.HardwareId()))
                {
                    var panel = GetPanelsById()[msg.HardwareId()];

                    if (msg is FirmwareStartMessage)
                    {
                        // A firmware start drops the stored ticket, resets the panel, clears its
                        // firmware text and enables it with status NoUserPass, whatever its
                        // previous enabled flag.
                        ticket = null;

                        panel.ResetPanelState(true);
                        panel.Info.tFirmware = "";
                        panel.Info.wStatus = (byte) ePanelStatus.NoUserPass;
                        panel.Info.bEnabled = true;
                    }
                    else if (msg is SetByteMessage)
                    {
                        // SetByteMessage also resets and enables the panel, but sets status
                        // FirmwareIncompatible and keeps the firmware text.
                        panel.ResetPanelState(true);
                        panel.Info.wStatus = (byte)ePanelStatus.FirmwareIncompatible;
                        panel.Info.bEnabled = true;
                    }
                    else
                    {
                        if (!panel.Info.bEnabled)
                        {
                            // A disabled panel accepts only control and DoublePanelMessage
                            // messages; anything else returns false without queuing.
                            if (!(msg is Ac825ControlMessage) && !(msg is DoublePanelMessage))
                            {
                                return false;
                            }
                        }

                        // A DoublePanelMessage is refused while upgrades are pending, and a
                        // NibblePackedMessage while saves are pending, even on an enabled panel.
                        if ((msg is DoublePanelMessage) && panel.HasPendingUpgrades() || ((msg is NibblePackedMessage) && panel.HasPendingSaves()))
                        {
                            return false;
                        }
                    }

                    RILCommonDebug.Write825Trace(CryptoHelper.LookupString(678), msg.Command.ToString());
                    // Reaching the panel's queue is the only path that returns true.
                    panel.Push(msg);
                    return true;
                }

                // With no controller, broadcast and control messages are buffered on the network,
                // but the method still returns false for them.
                if ((msg.HardwareId() == BroadcastAddress) || (msg is Ac825ControlMessage))
                {
                    AddMessageToBuffer(msg);
                }

                return false;
            }
            catch (Exception err)
            {
                RILCommonDebug.ErrorLog(err);
                return false;
            }
        }

        /// <summary>
        /// Add an array of messages to the queue.
        /// </summary>
        /// <param name="messages"></param>
        /// <returns>
        /// List of unprocessable messages.
        /// </returns>
        public override BaseAc825ProtocolMessage[] AddMessages(BaseAc825ProtocolMessage[] messages)
        {
            BaseAc825ProtocolMessage[] notProcessedMessages;

            try
            {
                if (!Enabled)
                {
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(702), messages.Length));
                    return messages;
                }

                notProcessedMessages = messages;

                // Messages are grouped by hardware ID so each panel gets its pending work
                // processed once and receives its group in one MassPush.
                foreach (var messageGroup in messages.GroupBy(msg => msg.HardwareId()))
                {
                    ProcessPanelMessagesFor(messageGroup.Key);

                    var ar = messageGroup.ToArray();
                    RILCommonDebug.DBG(string.Format(CryptoHelper.LookupString(814), ar.Length, messageGroup.Key));

                    if (GetPanelsById().ContainsKey(messageGroup.Key))
                    {
                        var panel = GetPanelsById()[messageGroup.Key];
                        // Both checks can fire for one group; SetByteMessage runs second, so a
                        // group holding both ends with status FirmwareIncompatible.
                        if (ar.Any(msg => msg is FirmwareStartMessage))
                        {
                            panel.ResetPanelState(true);
                            panel.Info.tFirmware = "";
                            panel.Info.wStatus = (byte) ePanelStatus.NoUserPass;
                            panel.Info.bEnabled = true;
                        }
                        if (ar.Any(msg => msg is SetByteMessage))
                        {
                            panel.ResetPanelState(true);
                            panel.Info.wStatus = (byte)ePanelStatus.FirmwareIncompatible;
                            panel.Info.bEnabled = true;
                        }

                        if (!panel.Info.bEnabled)
                        {
                            // A disabled panel keeps only control, DoublePanelMessage and
                            // FirmwareStartMessage entries; unlike the single-message path,
                            // pending upgrades or saves are not checked.
                            ar = ar.Where(msg => (msg is Ac825ControlMessage) || (msg is DoublePanelMessage) || (msg is FirmwareStartMessage)).ToArray();
                        }

                        if (ar.Length > 0)
                        {
                            panel.MassPush(ar);
                        }
                    }
                    else if (messageGroup.Key == BroadcastAddress || messageGroup.All(msg => msg is Ac825ControlMessage))
                    {
                        AddMessagesToBuffer(ar);
                    }

                    // Only the messages left in ar are removed, so those filtered out for a
                    // disabled panel stay in the result. Example: 3 messages for a disabled panel
                    // with 1 control message push 1 and return 2.
                    notProcessedMessages = notProcessedMessages.Except(ar).ToArray();
                }
            }
            catch (Exception er)
            {
                RILCommonDebug.ErrorLog(er);
                // On any exception the whole input is returned, including groups already pushed
                // before the failure.
                notProcessedMessages = messages;
            }
            return notProcessedMessages;
        }

        /// <summary>
        /// Add a maintenance message to the queue
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool AddMessage(DownloadInfo message)
        {
            // All pending panel messages are processed before the download message is built.
            ProcessPanelMessages();
            var tempMessage = CreateDownloadMessage(message);

            if (tempMessage != null)
            {
                if (PanelEventHandler.GetInstance().GetStopRequested() && !(tempMessage is DownloadExemptMessage))
                {
                    // The mode flag is set before routing, so it stays set even if the routed
                    // message is then refused.
                    configurationModeActive = true;
                }

                // Routed through the protocol-message overload, so the enabled, panel and
                // pending-work checks there apply and decide the result.
                return AddMessage(tempMessage);
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
