/*
 * Manages one AC825 network: it keeps the enabled panels keyed by panel id, turns download and
 * protocol messages into per-panel queue pushes, and holds messages for panels that are not yet
 * present in a separate panel buffer. UpdatePanels must run first to fill dctPanels, because every
 * AddMessage path looks panels up there and drops or buffers messages it cannot match. Each public
 * entry point calls MoveFromBuffer before the lookup, so buffered messages are applied before new
 * ones are routed. A second socket, served by a PortListner and its own byte buffer, receives data
 * alongside the main buffer. The DownloadInfo overloads convert downloads into protocol messages
 * and pass them to the protocol-message overloads, recording in hasDownloadMessage that
 * configuration-mode downloads were queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages;
using Metrics;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
    {
        private const int DELETE_PANEL_TIMEOUT = 300000;
        private const int DELETE_extPANEL_TIMEOUT = 300000;
        /// <summary>
        /// Written as a sum of two parts, 90000 + 30000 = 120000.
        /// </summary>
        private const int ProgramAC825Extension_TIMEOUT = 90000 + 30000;
        private const int GLOBAL_ANTIP_TIMEOUT = 17000;
        private const int REQUEST_FW_AC825_TIMEOUT = 10000;
        private const int Check_Listner_Status_Delay = 2000;
        private const int Enter_Boot_Delay = 10000;
        private const int Download_Size_For_Event_Sending = 2;
        private const int PDU825EventOffset = 6;
        private const int MAIN_PANEL_ID = 1;
        private const int Max_Connection_Tries_Befor_TerminatingProcess = 3;
        /// <summary>
        /// Although named as a timeout, AddMessage and AddMessages compare this value with a panel
        /// id. Messages for panel 255 are buffered rather than dropped when no such panel exists.
        /// </summary>
        private const int CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD = 255;
        private const int NACK_COUNT_NOT_RESPONDING = 2;
        private const int NACK_COUNT_DISABLED = 12;
        private int iSkip, iTimeouts;
        private PortListner plsReceiveConnection;
		/// <summary>
		/// Buffer for the second socket ("Socket1"), separate from the main bufIn; readonly, so it
		/// is only assigned in the constructor.
		/// </summary>
		private readonly Ac825ByteBuffer bufReceivedIn;
        private int iReceiveTimeouts;
        private byte[] arrRunTicket;
        private bool bSocket1ReceiveFault;
		private MetricsContext MetricsContext { get; }

		#region Private Members

		// Holds the list of the enabled panels in the networkc
		private List<Ac825Panel> pnls { get; } = new List<Ac825Panel>();
		//Holds the list of the Enabled panels in pair: id, panel
		private Dictionary<int, Ac825Panel> dctPanels { get; } = new Dictionary<int, Ac825Panel>();
		// Holds a panel messages from previous configuration until the configuration is create
		private readonly object objPanelBufferLock = new object();
		private List<PanelMessage> lstPanelBuffer { get; } = new List<PanelMessage>();

        private Dictionary<int, BasePanelInfo> dcDisabledPanels { get; } = new Dictionary<int, BasePanelInfo>();
        private int connectionTries_before_termintatinProcess = 0;
		private bool hasDownloadMessage = false;
		// reducing the connect loop during first connections.
        private bool reconnect825 = false;
		private readonly object objLockPool = new object();
		#endregion



		#region Constructors
        internal Ac825Network(Ac825NetworkInfo ni)
        {
            // Exceptions are logged and not rethrown, so a failure can leave the network partly
            // built, for example with plsReceiveConnection still null, which StopNetwork and
            // ReceiveConnected check for.
            try
            {
                Info = ni;

                // The name prefixes both buffer names and is given to the listener, so log lines
                // from both sockets can be told apart.
                strNetworkName = "Ac825Network" + Info.ID.ToString();

                bufIn.IsMainBuffer = true;

				bufIn.Name = strNetworkName + " Socket0";

				// The receive buffer reuses this network's checksum and pooling callbacks and,
				// unlike the main buffer, requires an answer.
				bufReceivedIn = new Ac825ByteBuffer()
				{
					VerifyChecksum = VerifyChecksum,
					ContinuePooling = ContinuePooling,
					AnswerRequired = true,
					Name = strNetworkName + " Socket1",
				};

				// Runs after Info is set because ReadIniSettings reads Info.wStatus to choose the
				// thread priority.
				ReadIniSettings();

				MetricsContext = Metric.Context(ni.tDesc ?? "");

                plsReceiveConnection = new PortListner(strNetworkName);
                plsReceiveConnection.SockRead += OnReceiveDataRead;
                plsReceiveConnection.SockConnected += OnReceiveConnected;
                plsReceiveConnection.SockDisconnected += OnReceiveDisconnected;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Public Methods
        //------------------------------------------------------------------------------------
        public override void Dispose()
        {
            try
            {
                // Stops processing before the buffer and sockets are released; unlike the other
                // methods here, errors are rethrown after logging.
                Stop();

				bufIn = null;
				conConnection?.Dispose();               
                plsReceiveConnection?.Dispose();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                throw;
            }
        }
        //------------------------------------------------------------------------------------
        public override void ReadIniSettings()
        {
            try
            {
                base.ReadIniSettings();

                // Only the exact string "1" enables an option; any other value disables it.
                bDisableBootCheck = (IniFile.GetValue("DisableBootCheck", "0") == "1");

				// Only a switch from enabled to disabled calls SetFastDownload(false); turning the
				// option on does not call it here.
				bool oldEnableFastDownload = bEnableFastDownload;
				bEnableFastDownload = (IniFile.GetValue("EnableFastDownload", "1") == "1");
				if (oldEnableFastDownload && !bEnableFastDownload)
				{
					SetFastDownload(false);
				}

				bLowerPriorityProblenNetworks = (IniFile.GetValue("LowerPriorityProblenNetworks", "0") == "1");
				// Priority drops to BelowNormal only when the option is on and the network status
				// is not Enabled; otherwise it is reset to Normal.
				SetThreadPriority((bLowerPriorityProblenNetworks && Info.wStatus != (int)eNetworkStatus.Enabled) ? ThreadPriority.BelowNormal : ThreadPriority.Normal);

			}
			catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        //------------------------------------------------------------------------------------
        public override void StopNetwork()
        {
            if (plsReceiveConnection != null)
            {
                // The receive listener is stopped before the base class shuts down the main
                // connection.
                plsReceiveConnection.StopListen();
            }

            base.StopNetwork();
        }
        //------------------------------------------------------------------------------------
        #endregion

        #region Private Properties
        //------------------------------------------------------------------------------------

        private bool ReceiveConnected { get { try { return plsReceiveConnection != null && plsReceiveConnection.Connected; } catch (Exception ex) { RILCommonDebug.ErrorLog(ex); } return false; } }

        #endregion

        #region Public Properties
        //------------------------------------------------------------------------------------
        public override IPanel this[int id]
        {
            get
            {
                try
                {
                    // Flushes buffered messages for this id first, so the returned panel reflects
                    // them; a missing id returns null.
                    MoveFromBuffer(id);
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }

                dctPanels.TryGetValue(id, out Ac825Panel p);

                return p;
            }
        }

        /// <summary>
        /// Returns a snapshot array, so callers iterate a copy rather than the live dictionary that
        /// UpdatePanels clears.
        /// </summary>
        public override IEnumerable<IPanel> Panels => dctPanels.Values.ToArray();

		protected override int SizeOffset
		{
			get { return 4; }
		}

		#endregion

		#region Internal Methods
		//------------------------------------------------------------------------------------
		internal void AddPanelsWithInitilize(IEnumerable<BasePanelInfo> pnls, IEnumerable<LinksPanelInfo> links)
			=> UpdatePanels(pnls, links, true);

		/// <summary>
		/// Adding panel info to the network. the network contains the panel list
		/// </summary>
		/// <param name="pnls"></param>
		internal void UpdatePanels(IEnumerable<BasePanelInfo> pnls, IEnumerable<LinksPanelInfo> links, bool init = false)
		{
			try
			{
				// Cleared first, so a null or empty panel list leaves the network with no panels
				// at all.
				dctPanels.Clear();

				if (pnls == null || pnls.ToArray().Length == 0)
				{
					return;
				}

				RILCommonDebug.DBG($"Network #{Info.ID} - {Info.tDesc}, Status:{(eNetworkStatus)Info.wStatus}, Updating panels...");

				foreach (var panel in pnls)
				{
					RILCommonDebug.DBG($"panel #{panel.ID}, Hardware ID:{panel.IdHardware} - {panel.tDesc}, Status {(ePanelStatus)panel.wStatus}");
				}

				// First creating ac825 panel
				var p = pnls.Where((pn) => pn is Ac825PanelInfo).ToArray()[0];
				// Takes the first Ac825PanelInfo in the list; if there is none, the [0] index
				// throws, the catch logs it, and dctPanels stays empty.
				CorrectPanelInfo(p);
				// Panels are inserted enabled only on initialisation and only if their info says
				// enabled; a plain update inserts them disabled.
				bool x = init ? p.bEnabled : false;
				DoInsertPanel(p, x);

				var pi = p as BasePanelInfo;
				// Attaches this panel's global-output links, automatic or manual, keyed by link
				// ID; Dictionary.Add throws if the same link ID appears twice.
				foreach (var link in links.Where((LinksPanelInfo link) => link.IdPanel == pi.ID && (link.bGlobalOutput || link.bGlobalOutputManual)))
				{
					(dctPanels[p.IdHardware] as Ac825Panel).GlobalLinks.Add(link.ID, link);
				}

				// Now that we have the ac825, we can create extensions, incl. the creation of a dummy panel for the ac825
				foreach (var pnl in pnls)
				{
					if (pnl is PanelExt825Info)
					{
						// Extensions need the main panel already inserted. An enabled extension
						// takes the main panel's status, for example Inactive, and a disabled one
						// is marked Disabled.
						x = init ? pnl.bEnabled : false;
						DoInsertPanel(pnl, x);					
						pnl.wStatus = pnl.bEnabled ? p.wStatus : (byte)ePanelStatus.Disabled;								

						pi = pnl as BasePanelInfo;
						foreach (var link in links.Where((LinksPanelInfo link) => link.IdPanel == pi.ID && (link.bGlobalOutput || link.bGlobalOutputManual)))
						{
							(dctPanels[pnl.IdHardware] as Ac825Panel).GlobalLinks.Add(link.ID, link);
						}

					}
					else if (pnl is Ac825PanelInfo)
					{
						// On initialisation the main panel starts with the NoSDCard
						// configuration-mode status and Inactive status until it reports
						// otherwise.
						if (init)
						{							
							(dctPanels[pnl.IdHardware] as Ac825Panel).ConfigurationModePanelStatus = (int)ePanelConfigurationModeStatus.NoSDCard;						
							dctPanels[pnl.IdHardware].Info.wStatus = (byte)ePanelStatus.Inactive;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// Add a message to the standard queue if panel is enabled
		/// Otherwise add a message to the panel buffer
		/// </summary>
		/// <param name="msg"></param>
		public override bool AddMessage(BaseAc825ProtocolMessage msg)
        {
            // Checks run in order: network enabled, panel present, then message-specific rules,
            // and only then the push. Returns false for any message not queued.
            try
            {
                RILCommonDebug.DBG("osdpadd message " + msg.GetType().ToString());

                // network disabled.
                if (!Enabled)
                {
                    return false;
                }

                //  check if 825 panel exist
                MoveFromBuffer(msg.PanelId);
                if (dctPanels.ContainsKey(msg.PanelId))
                {
                    Ac825Panel p = dctPanels[msg.PanelId];
                    if (msg is FirmwareProgrammingMessage)
                    {
                        // Firmware programming drops the run ticket, the panel's queue and its
                        // firmware string, and forces the panel enabled so the programming message
                        // and later ones pass the disabled check below.
                        arrRunTicket = null;
                        // clear panel before sending FW
                        p.Clear(true);
                        p.Info.tFirmware = "";
                        p.Info.wStatus = (byte)ePanelStatus.FW_programming;
                        p.Info.bEnabled = true;
                    }
                    else if (msg is ProgramAC825Extensions)
                    {
                        // clear panel before sending Program
                        p.Clear(true);
                        p.Info.wStatus = (byte)ePanelStatus.Program_Extensions;
                        p.Info.bEnabled = true;
                    }
                    else if (!p.Info.bEnabled && !(msg is RequestFirmwareMessage || msg is InitPanelMessage))
                    {
                        //If we are here after the firmware programming, or for some reason the panel was disabled
                        //The only commands we don't clear from the buffer and continue to push to the firmware are InitPanel and RequestFirmware
                        //Any other command is irrelevant as we just did firmware on the panel, so it's useless to send it.
                        return false;
                    }
					else if (msg is InitPanelMessage && (p as Ac825Panel).HasInitPanel ||
							msg is Update825PanelConfigurationsMessage && (p as Ac825Panel).HasUpdatePanel)
					{
						// we already performed these tasks on reconnect
						return false;
					}

					// Reached only after the filters above: disabled panels accept just
					// RequestFirmware and InitPanel, and init or update messages are skipped if
					// the panel already ran them.
					RILCommonDebug.Write825Trace("AddMessage", msg.Command.ToString());

					p.Push(msg);

                    return true;
                }
                else
                {
					// this is probably a panel we already saved in our lib. we need to update our connection with it
					if (msg.PanelId == CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD || msg is RequestFirmwareMessage)
					{
						// For an unknown panel, only id 255 or a firmware request is kept in the
						// buffer; both cases still return false.
						AddMessageToBuffer(msg);
					}
                    return false;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return false;
        }
        //------------------------------------------
        public override BaseAc825ProtocolMessage[] AddMessages(BaseAc825ProtocolMessage[] msgs)
        {
            // Returns the messages that were not taken; when the network is disabled, the whole
            // input comes back.
            try
            {
                // network disabled.
                if (!Enabled)
                {
                    RILCommonDebug.DBG($"network disabled, returning {msgs.Length} messages ");
                    return msgs;
                }

                BaseAc825ProtocolMessage[] umsgs = msgs;
                // Messages are handled per panel, and each group first flushes that panel's
                // buffered messages.
                foreach (var g in msgs.GroupBy((msg) => msg.PanelId))
                {
                    MoveFromBuffer(g.Key);
                    BaseAc825ProtocolMessage[] list = g.ToArray();
                    RILCommonDebug.DBG($"add #{list.Length} messages to panel #{g.Key}");

                    if (dctPanels.ContainsKey(g.Key))
                    {
                        Ac825Panel p = dctPanels[g.Key];

                        // The clear happens before any message of the group is pushed, so messages
                        // earlier in the same group are still queued after it.
                        if (list.Any((msg) => msg is FirmwareProgrammingMessage))
                        {
                            // clear panel before sending FW
                            p.Clear(true);
                            p.Info.tFirmware = "";
                            p.Info.wStatus = (byte)ePanelStatus.FW_programming;
                            p.Info.bEnabled = true;
                        }

                        if (list.Any((msg) => msg is ProgramAC825Extensions))
                        {
                            // clear panel before sending Program
                            p.Clear(true);
                            p.Info.wStatus = (byte)ePanelStatus.Program_Extensions;
                            p.Info.bEnabled = true;
                        }

                        // Keeps firmware request, init and firmware programming messages for a
                        // disabled panel. The HasInitPanel and HasUpdatePanel checks of the
                        // single-message path are not applied here.
                        if (!p.Info.bEnabled)
                        {
                            list = list.Where((msg) => msg is RequestFirmwareMessage ||
                                                       msg is InitPanelMessage ||
                                                       msg is FirmwareProgrammingMessage).ToArray();
                        }
                        if (list.Length > 0)
                        {
                            p.MassPush(list);// push the message to the list
                        }
                    }
                    else if (g.Key == CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD || g.All((msg) => msg is RequestFirmwareMessage))
                    {
                        // this is probably a panel we already saved in our lib. we need to update our connection with it
                        AddMessagesToBuffer(list);
                    }
                    // The whole group is removed from the result, including messages filtered out
                    // above and groups for unknown panels that were not buffered. For example,
                    // three messages for an absent panel 5 that are not all firmware requests are
                    // neither queued nor returned.
                    umsgs = umsgs.Except(list).ToArray();
                }
                return umsgs;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            return msgs;
        }
        //------------------------------------

        public override bool AddMessage(DownloadInfo dwn)
        {
			// Applies any buffered messages before the download is converted and routed.
			MoveFromBuffer();

			var m = this.CreateMessage(dwn);

			// Set before AddMessage runs, so the flag stays true even if the message is then
			// rejected; user-status requests never set it.
			if (m != null && MainEngine.Instance.ConfigurationModeEnable && !(m is RequestUsersStatusMessage))
			{
				hasDownloadMessage = true;
			}

            return m != null && AddMessage(m);
        }
        //------------------------------------
        public override bool AddMessages(DownloadInfo[] dwns)
        {
            // A null or empty batch is reported as not added.
            if (dwns == null || !dwns.Any())
            {
                return false;
            }

            MoveFromBuffer();

            RILCommonDebug.DBG($"Creating download messages for #{dwns.Length} downloads");
            var ms = this.CreateMessages(dwns);
            RILCommonDebug.DBG($"Created #{ms.Length} download messages");

			// Unlike the single-download path, a batch in configuration mode also calls
			// AddConfigurationModeAC825(true).
			if (MainEngine.Instance.ConfigurationModeEnable && ms != null && ms.Length > 0)
			{
				hasDownloadMessage = true;
				AddConfigurationModeAC825(true);
			}

			var rms = AddMessages(ms);
            RILCommonDebug.DBG($"Messages left to add: #{rms.Length}");
            // True only when every created message was accepted, that is, none came back from
            // AddMessages.
            return rms.Length == 0;
        }

        //------------------------------------------
        public override bool AddFirmwareRequest(int pnlid, bool isdouble, eACType ACType)
        {
			
				// Only the main AC825 hardware id is accepted; the single or double panel type
				// comes from isdouble and the AC type is mapped for the message.
				if (pnlid == Ac825PanelInfo.IdHardware825)
				{
					RILCommonDebug.DBG("osdpadd FW request");
					// send download info.
					MoveFromBuffer();
					return AddMessage(
						new RequestFirmwareMessage(0, Info.ID, pnlid, false, false, true, false, false)
						{
							PanelType = isdouble ? Messages.Protocol.PanelType.Ac825Double : Messages.Protocol.PanelType.Ac825Single,
							PanelTypeAC825 = PanelTypeAC825byExt825ACType(ACType)
						}
					);
				}
				else return false;
						
		}
        //------------------------------------------
        public override bool AddSearchExtensionManualRequset(int pnlid)
        {

			// Uses the same main-panel-only rule as AddFirmwareRequest; any other id returns false
			// without queuing.
			if (pnlid == Ac825PanelInfo.IdHardware825)
			{
				RILCommonDebug.DBG("osdpadd manual FW request");
				// send download info.
				MoveFromBuffer();
				return AddMessage(
					new SearchExtensionManualMessage(0, Info.ID, pnlid)
				);
			}
			else return false;
		}
		//------------------------------------------------------------------------------------
		// always for Ac825 only!!!! SubGroupNum in this mode is dependent on the Ac825 panel, not on each AC type

		public override bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc)
        {
			// Builds a ten-slot reader mask for the panel and queues a FullAreaMessage for the
			// given sub-group.
			RILCommonDebug.DBG("osdpadd full area message");
			// clear old messages and send new message.
			MoveFromBuffer();

			// get io config by sub group num
			bool[] rd = new bool[10];
			// The indexer also flushes buffered messages for pnlid, and returns null when the
			// panel is not in dctPanels.
			IPanel p = this[pnlid];

			if (p == null) return false;	//probably means the Ac825 is disabled

			// Slot i is true when the area lists the panel's i-th reader as an entry (non-exit)
			// reader. rd has ten slots, so more than ten readers would index past it and throw out
			// of this method.
			for (int i = 0; i < p.Readers.Length; i++)
			{
				rd[i] = acc.AreaReaders.Any((r) => r.IdReader == p.Readers[i].ID && !r.bExit);
			}
			return AddMessage(new FullAreaMessage(0, Info.ID, pnlid, subgrp, rd, full));
		}
		#endregion


	}
}
