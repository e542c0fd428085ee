/*
 * Routes protocol messages, download requests, firmware requests and area messages for one panel
 * network. Each message goes to a per-panel queue keyed by hardware id, or to the network-wide
 * buffer when it targets id 255 or is a firmware request. Every entry point first flushes messages
 * waiting for the target panel (ProcessPanelMessagesFor) or for all panels
 * (ProcessPendingPanelMessages), so routing sees the current panel table and flags. The panel
 * table is rebuilt by SetPanels. Modem state (hang-up flag, dial start time) drives redialing on a
 * timer and the modem reset on stop. Most public methods log exceptions and return null, false or
 * the untouched input rather than throwing.
 */
namespace PanelProtocol
{
    [System.ComponentModel.LicenseProviderAttribute(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed partial class Ac215PanelMessageReceiver : AccessControlNetworks.PanelNetworkBase<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, Brarenix.Musketeer.Shared.ACEntities.NetworkInfo, Brarenix.Musketeer.Server.Panel, Brarenix.Musketeer.Shared.ACEntities.PanelInfo, Brarenix.Musketeer.Server.ByteBuffer>
    {
        private const int MaxAttempts = 5;
        /// <summary>
        /// Hayes-style modem commands and replies; commands end with a line feed followed by a
        /// carriage return.
        /// </summary>
        private const string HangUpCommand = "ATH\n\r";
        private const string ConnectResponse = "CONNECT";
        private const string ConnectPrefix = "CONN";
        private const string EscapeSequence = "+++";
        private const string OkResponse = "OK";
        private const string NoCarrierResponse = "NO CARRIER";
        private const string AttentionCommand = "AT\n\r";
        private const string AutoAnswerCommand = "ATS0=";
        private const string SaveProfileCommand = "&WZ\n\r";
        private readonly object syncRoot;
        private readonly object connectionLock;
        private readonly System.TimeSpan responseTimeout;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly UsageLimits.UsageTimer usageTimer;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly System.Collections.Generic.Dictionary<int, Brarenix.Musketeer.Server.Panel> panels;
        private string[] expectedResponses;
        private readonly System.Text.UTF8Encoding encoder;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly System.Collections.Generic.List<Brarenix.Musketeer.Server.Messages.PanelMessage> pendingMessages;
        /// <summary>
        /// Reference time handed to the time-zone service when deciding whether a redial is due.
        /// </summary>
        private System.DateTime dialStartTime;
        private ModemControl.NetworkCommand pendingCommand;
        private ModemControl.NetworkCommand lastCommand;
        private bool isDialing;
        private System.DateTime lastActivity;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Metrics.MetricsContext metrics;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> modemCommandHandler;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> panelPasswordHandler;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isConnecting;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isHangingUp;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] cameras;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Threading.CancellationTokenSource cancellation;
        private readonly object writeLock;
        private object pendingState;

        [System.Runtime.CompilerServices.SpecialName]
        private UsageLimits.UsageTimer GetModemPort()
        {
            return this.usageTimer;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private System.Collections.Generic.Dictionary<int, Brarenix.Musketeer.Server.Panel> GetPanels()
        {
            return this.panels;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private System.Collections.Generic.List<Brarenix.Musketeer.Server.Messages.PanelMessage> GetPendingMessages()
        {
            return this.pendingMessages;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private Metrics.MetricsContext GetMetrics()
        {
            return this.metrics;
        }

        /// <summary>
        /// Dials again only when all four conditions hold: the network is enabled, it is a modem
        /// network, it is not connected, and the time-zone service, given the network's time zone
        /// and dialStartTime, says a redial is due.
        /// </summary>
        internal void OnRedialTimerTick(object sender, System.EventArgs e)
        {
            try
            {
                if (this.Enabled && this.IsModemNetwork() && !this.Connected && DbCleanup.TimeZoneService.GetInstance().IsRedialDue(this.itInfo.wTimeZone, this.dialStartTime, true))
                {
                    this.SendModemCommand(ModemControl.NetworkCommand.Dial);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged here instead of escaping, so one failed tick does not
                // surface to the timer's caller.
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(87940), Resources.CryptoHelper.LookupString(87846), 88);
            }
        }

        /// <summary>
        /// A modem link is reset only while connected; a network that is not a modem network, or is
        /// not connected, goes straight to the base shutdown, which runs in every case.
        /// </summary>
        public override void StopNetwork()
        {
            if (this.Connected && this.IsModemNetwork())
            {
                this.ResetModem();
            }

            base.StopNetwork();
        }

        /// <summary>
        /// Cancels pending work before dropping the input buffer and disposing the connection. Any
        /// failure in these steps is logged and not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                this.CancelPendingOperations();
                this.bufIn = null;
                this.conConnection?.Dispose();
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(87974), Resources.CryptoHelper.LookupString(87846), 113);
            }
        }

        public override void ReadIniSettings()
        {
            try
            {
                // Base settings load first, so the values below are applied on top of them.
                base.ReadIniSettings();
                // Each flag is true only when the stored value, or the given default when absent,
                // equals the same looked-up comparison string.
                this.IsPollingPaused = ConfigCache.SettingsStore.GetValueOrDefault(Resources.CryptoHelper.LookupString(186), Resources.CryptoHelper.LookupString(222)) == Resources.CryptoHelper.LookupString(228);
                // The earlier value is kept to detect an on-to-off change of throttling.
                bool wasThrottling = this.IsThrottlingEnabled;
                this.IsThrottlingEnabled = ConfigCache.SettingsStore.GetValueOrDefault(Resources.CryptoHelper.LookupString(234), Resources.CryptoHelper.LookupString(228)) == Resources.CryptoHelper.LookupString(228);
                // Fast download is switched off only on the transition from enabled to disabled,
                // not on every read while disabled.
                if (wasThrottling && !this.IsThrottlingEnabled)
                {
                    this.SetFastDownload(false);
                }

                this.LowerPriorityWhenIdle = ConfigCache.SettingsStore.GetValueOrDefault(Resources.CryptoHelper.LookupString(274), Resources.CryptoHelper.LookupString(222)) == Resources.CryptoHelper.LookupString(228);
                // The thread drops to BelowNormal only when LowerPriorityWhenIdle is set and the
                // network status is not 1; in every other case it runs at Normal.
                this.SetThreadPriority(this.LowerPriorityWhenIdle && this.Info.wStatus != 1 ? System.Threading.ThreadPriority.BelowNormal : System.Threading.ThreadPriority.Normal);
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(334), Resources.CryptoHelper.LookupString(87846), 136);
            }
        }

        /// <summary>
        /// Lock-free subscription: the handler is read, combined with the new delegate and swapped
        /// in with CompareExchange. If another thread changed the field in between, CompareExchange
        /// returns that newer value, which differs from previous, and the loop retries with it. For
        /// example, two threads adding A and B at once end with both attached.
        /// </summary>
        public event System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> ModemCommandIssued
        {
            add
            {
                System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> current = this.modemCommandHandler;
                System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> previous;
                do
                {
                    previous = current;
                    System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> combined = (System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.modemCommandHandler, combined, previous);
                } while (current != previous);
            }

            // Same retry loop as add, but removes the delegate; removing one that is not attached
            // leaves the field unchanged.
            remove
            {
                System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> current = this.modemCommandHandler;
                System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> previous;
                do
                {
                    previous = current;
                    System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs> combined = (System.EventHandler<Brarenix.Musketeer.Server.ModemCommandEventArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.modemCommandHandler, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Lock-free subscription using the same CompareExchange retry loop as ModemCommandIssued.
        /// </summary>
        public event System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> PanelPasswordRequested
        {
            add
            {
                System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> current = this.panelPasswordHandler;
                System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> previous;
                do
                {
                    previous = current;
                    System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> combined = (System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.panelPasswordHandler, combined, previous);
                } while (current != previous);
            }

            remove
            {
                System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> current = this.panelPasswordHandler;
                System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> previous;
                do
                {
                    previous = current;
                    System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs> combined = (System.EventHandler<Brarenix.Musketeer.Server.PanelPasswordEventArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.panelPasswordHandler, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Pending messages for the panel are processed before the lookup, so the returned panel
        /// reflects them. Returns null for an unknown id and also when anything throws.
        /// </summary>
        public override Brarenix.Musketeer.Server.IPanel this[int panelId]
        {
            get
            {
                try
                {
                    this.ProcessPanelMessagesFor(panelId);
                    return !this.GetPanels().ContainsKey(panelId) ? null : this.GetPanels()[panelId];
                }
                catch (System.Exception ex)
                {
                    Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(404), Resources.CryptoHelper.LookupString(87846), 161);
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies the values to an array so callers can enumerate while the dictionary is later
        /// cleared or refilled.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Brarenix.Musketeer.Server.IPanel> Panels
        {
            get
            {
                return System.Linq.Enumerable.ToArray<Brarenix.Musketeer.Server.Panel>(this.GetPanels().Values);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        private bool GetIsConnecting()
        {
            return this.isConnecting;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetIsConnecting(bool value)
        {
            this.isConnecting = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool GetIsHangingUp()
        {
            return this.isHangingUp;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetIsHangingUp(bool value)
        {
            this.isHangingUp = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameras()
        {
            return this.cameras;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCameras(Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] value)
        {
            this.cameras = value;
        }

        /// <summary>
        /// Commands count as fast only while a hang-up is in progress.
        /// </summary>
        protected override bool FastCommand
        {
            get
            {
                return this.GetIsHangingUp();
            }
        }

        /// <summary>
        /// Reads the modem flag from the network info; redialing and StopNetwork both check it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsModemNetwork()
        {
            return this.itInfo.IsModemNetwork;
        }

        /// <summary>
        /// Rebuilds the panel table from scratch: statuses are checked, the dictionary is cleared,
        /// then each panel is refreshed, registered and given its global links.
        /// </summary>
        internal void SetPanels(System.Collections.Generic.IEnumerable<Brarenix.Musketeer.Shared.ACEntities.PanelInfo> panelInfos, Brarenix.Musketeer.Shared.ACEntities.LinksPanelInfo[] links)
        {
            try
            {
                this.CheckPanelStatuses();
                // Clearing first means panels absent from panelInfos disappear. An exception later
                // in the loop leaves the table holding only the panels handled so far.
                this.GetPanels().Clear();
                using (System.Collections.Generic.IEnumerator<Brarenix.Musketeer.Shared.ACEntities.PanelInfo> enumerator = panelInfos.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // A new filter object per panel carries that panel as Target; its
                        // predicate delegate is created on first use and cached in LinkFilter.
                        Ac215PanelMessageReceiver.PanelLinkFilter filter = new Ac215PanelMessageReceiver.PanelLinkFilter();
                        filter.Target = enumerator.Current;
                        this.RefreshPanelStatus(filter.Target);
                        this.RegisterPanel(filter.Target, false);
                        foreach (Brarenix.Musketeer.Shared.ACEntities.LinksPanelInfo link in System.Linq.Enumerable.Where<Brarenix.Musketeer.Shared.ACEntities.LinksPanelInfo>(links, filter.LinkFilter ?? (filter.LinkFilter = new System.Func<Brarenix.Musketeer.Shared.ACEntities.LinksPanelInfo, bool>(filter.IsGlobalOutputLink))))
                        {
                            // The lookup by IdHardware needs RegisterPanel to have stored the
                            // panel under that key; otherwise the indexer throws and the rebuild
                            // stops in the catch below.
                            this.GetPanels()[filter.Target.IdHardware].GlobalLinks.Add(link.ID, link);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(520), Resources.CryptoHelper.LookupString(87846), 240);
            }
        }

        public override void UpdatePanel(Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo panelInfo)
        {
            // The as-cast passes null when the argument is a different BasePanelInfo subtype.
            this.UpdatePanelInfo(panelInfo as Brarenix.Musketeer.Shared.ACEntities.PanelInfo);
        }

        /// <summary>
        /// Returns true only when the message was pushed to a known panel. A message buffered at
        /// network level, because the panel is unknown, still returns false.
        /// </summary>
        public override bool AddMessage(Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage message)
        {
            try
            {
                if (!this.Enabled)
                {
                    return false;
                }

                this.ProcessPanelMessagesFor(message.GetPanelId());
                if (this.GetPanels().ContainsKey(message.GetPanelId()))
                {
                    Brarenix.Musketeer.Server.Panel panel = this.GetPanels()[message.GetPanelId()];
                    // A restart message revives the panel: state is reset, firmware text cleared,
                    // status set to 6 and the panel enabled. The restart itself is then pushed
                    // like any other message.
                    if (message is Upgrades2.PanelRestartMessage)
                    {
                        panel.ResetPanelState(true);
                        panel.Info.tFirmware = "";
                        panel.Info.wStatus = (byte)(6);
                        panel.Info.bEnabled = true;
                    }
                    else if (!panel.Info.bEnabled && !(message is FirmwareMessages.FirmwareRequestMessage) && !(message is PollMessages.PanelPollMessage))
                    {
                        return false;
                    }

                    panel.Push(message);
                    return true;
                }

                // Messages for the broadcast id 255, or firmware requests for a panel not in the
                // table, go to the network buffer. For example, a poll for unknown panel 12 is
                // neither queued nor buffered.
                if (message.GetPanelId() == (int)(byte.MaxValue) || message is FirmwareMessages.FirmwareRequestMessage)
                {
                    this.AddMessageToBuffer(message);
                }

                return false;
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(678), Resources.CryptoHelper.LookupString(87846), 283);
                return false;
            }
        }

        /// <summary>
        /// Converts the download into one command message. A null conversion returns false. The
        /// base call is non-virtual, so this class's per-panel routing override is not applied to
        /// it.
        /// </summary>
        public override bool AddMessage(Brarenix.Musketeer.Shared.ACEntities.DownloadInfo download)
        {
            this.ProcessPendingPanelMessages();
            Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage message = this.CreateCommandMessage(download, null);
            return message != null && base.AddMessage(message);
        }

        /// <summary>
        /// Handles a batch per panel id and returns the messages not taken; a disabled network
        /// gives back the whole input, and an exception returns the original array.
        /// </summary>
        public override Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] AddMessages(Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] messages)
        {
            Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] result;
            try
            {
                Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] remaining = messages;
                if (!this.Enabled)
                {
                    return remaining;
                }

                // Grouping lets each panel be flushed once and receive its messages in a single
                // MassPush.
                foreach (System.Linq.IGrouping<int, Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage> group in System.Linq.Enumerable.GroupBy<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, int>(messages, new System.Func<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, int>((Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage msg) => msg.GetPanelId())))
                {
                    this.ProcessPanelMessagesFor(group.Key);
                    Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] groupMessages = System.Linq.Enumerable.ToArray<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(group);
                    if (this.GetPanels().ContainsKey(group.Key))
                    {
                        Brarenix.Musketeer.Server.Panel panel = this.GetPanels()[group.Key];
                        // One restart anywhere in the group revives the panel before filtering.
                        // Because that also sets bEnabled, the filter below is then skipped.
                        if (System.Linq.Enumerable.Any<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(groupMessages, new System.Func<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, bool>((Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage msg) => msg is Upgrades2.PanelRestartMessage)))
                        {
                            panel.ResetPanelState(true);
                            panel.Info.tFirmware = "";
                            panel.Info.wStatus = (byte)(6);
                            panel.Info.bEnabled = true;
                        }

                        // A disabled panel keeps only firmware, poll and restart messages. E.g. a
                        // group of one poll and one door command keeps just the poll.
                        if (!panel.Info.bEnabled)
                        {
                            groupMessages = System.Linq.Enumerable.ToArray<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(System.Linq.Enumerable.Where<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(groupMessages, new System.Func<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, bool>((Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage msg) => msg is FirmwareMessages.FirmwareRequestMessage || msg is PollMessages.PanelPollMessage || msg is Upgrades2.PanelRestartMessage)));
                        }

                        // MassPush is skipped when filtering leaves nothing.
                        if (groupMessages.Length != 0)
                        {
                            panel.MassPush(groupMessages);
                        }
                    }
                    else if (group.Key == (int)(byte.MaxValue) || System.Linq.Enumerable.All<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(group, new System.Func<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage, bool>((Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage msg) => msg is FirmwareMessages.FirmwareRequestMessage)))
                    {
                        base.AddMessagesToBuffer(groupMessages);
                    }

                    // The whole group is removed from remaining after its branch runs, whether its
                    // messages were pushed, filtered out or buffered.
                    remaining = System.Linq.Enumerable.ToArray<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(System.Linq.Enumerable.Except<Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage>(remaining, groupMessages));
                }

                result = remaining;
            }
            catch (System.Exception ex)
            {
                Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(788), Resources.CryptoHelper.LookupString(87846), 337);
                result = messages;
            }

            return result;
        }

        public override bool AddMessages(Brarenix.Musketeer.Shared.ACEntities.DownloadInfo[] downloads)
        {
            // Null or empty input returns false before any pending panel messages are processed.
            if (downloads == null || !System.Linq.Enumerable.Any<Brarenix.Musketeer.Shared.ACEntities.DownloadInfo>(downloads))
            {
                return false;
            }
            else
            {
                this.ProcessPendingPanelMessages();
                Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage[] messages = this.BuildDownloadMessages(downloads);
                // Success means the base call took every built message, i.e. returned an empty
                // leftover array.
                return base.AddMessages(messages).Length == 0;
            }
        }

        public override bool AddFirmwareRequest(int panelId, bool urgent, eACType acType = default(eACType))
        {
            this.ProcessPendingPanelMessages();
            // The request is addressed by this network's ID and the given panel id; urgent selects
            // the urgent channel mode, otherwise the normal one.
            FirmwareMessages.FirmwareRequestMessage request = new FirmwareMessages.FirmwareRequestMessage(0, this.Info.ID, panelId, false, false);
            request.SetChannelMode(urgent ? ChannelModes.ChannelMode.Urgent : ChannelModes.ChannelMode.Normal);
            return base.AddMessage(request);
        }

        public override bool AddSearchExtensionManualRequset(int panelId)
        {
            // Always declines; nothing is queued for manual extension search on this network.
            return false;
        }

        /// <summary>
        /// Builds one access message covering up to eight reader slots of the panel. Returns false
        /// when the panel is unknown; the indexer also flushes its pending messages.
        /// </summary>
        public override bool AddFullAreaMessage(int panelId, byte areaId, bool fullArea, Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo area)
        {
            Ac215PanelMessageReceiver.AreaPanelScope scope = new Ac215PanelMessageReceiver.AreaPanelScope();
            this.ProcessPendingPanelMessages();
            // Slots beyond the panel's reader count stay false.
            bool[] readerFlags = new bool[8];
            scope.Current = this[panelId];
            if (scope.Current == null)
            {
                return false;
            }

            for (int i = 0; i < scope.Current.Readers.Length; i++)
            {
                // Each reader gets its own guard holding the panel scope and the reader index,
                // which IsMatchingReader uses to test the area's readers.
                Ac215PanelMessageReceiver.LicenseGuard guard = new Ac215PanelMessageReceiver.LicenseGuard();
                guard.Holder = scope;
                guard.ReaderIndex = i;
                // A slot is true when any reader of the area matches it. E.g. a two-reader panel
                // whose area lists only reader index 1 gives false, true, then six false.
                readerFlags[i] = System.Linq.Enumerable.Any<Brarenix.Musketeer.Shared.ACEntities.AccAreaReaderInfo>(area.AreaReaders, new System.Func<Brarenix.Musketeer.Shared.ACEntities.AccAreaReaderInfo, bool>(guard.IsMatchingReader));
            }

            // The message is queued through the base, non-virtual AddMessage, not through this
            // class's per-panel routing.
            return base.AddMessage(new AreaMessages.AreaAccessMessage(0, this.Info.ID, panelId, areaId, readerFlags, fullArea));
        }
    }
}
