/*
 * Drives one controller network over a TCP socket or a COM port, with or without a modem. Pool
 * starts a single background worker that calls TryConnect while offline and Pooling while online,
 * and Received parses each answer frame. Other threads ask to insert, update or delete panels by
 * adding to a locked side list, and MoveFromBuffer later applies those requests to the panel
 * dictionary. The entry points that look up panels call MoveFromBuffer first. Stored download
 * records become protocol messages through CreateMessage and CreateMessages and are pushed onto
 * per-panel queues, which Pooling walks in rounds, filling idle turns with event requests. On
 * modem networks, dialling, hang-up and initialisation are driven by a pending command that the
 * main timer and callers set and the worker consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using System.IO.Ports;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;
using System.Text;
using System.Data.SqlClient;
using Brarenix.Musketeer.Shared.SharedResources;
using System.Threading.Tasks;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Metrics;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Inherits the connection, queue, buffer and lock members used here (conConnection, bufIn,
	/// lstMessages, SendMessage and others). This class adds the panel dictionary, modem control
	/// and the answer parser.
	/// </summary>
	internal sealed class Network : AcNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
	{
		/// <summary>
		/// Paces Pooling's panel loop. Pooling sets PanelNumber from the dictionary size, calls its
		/// start, reset and check methods, and reads LeaveLoop and LeavePool to decide when to
		/// leave a panel or end the pass.
		/// </summary>
		private PanelPoolScheduler _panelPoolScheduler { get; }
		/// <summary>
		/// Live panels keyed by hardware ID, the value compared against the source byte of each
		/// answer, not by database ID. Only UpdatePanels and the Do* methods applied by
		/// MoveFromBuffer change which panels are in it.
		/// </summary>
		private Dictionary<int, Panel> dctPanels { get; } = new Dictionary<int, Panel>();
		/// <summary>
		/// Number of consecutive event-less polling passes after which a modem network with
		/// wModDisc 1 hangs up. With 5, the fifth pass in a row without events triggers the
		/// disconnect.
		/// </summary>
		private const int DISC_AFTER_LOOPS = 5;
		private const string MODEM_ATH = "ATH\n\r";
		private const string MODEM_CONNECT = "CONNECT";
		private const string MODEM_CONN = "CONN";
		private const string MODEM_REQUEST = "+++";
		private const string MODEM_OK = "OK";
		private const string MODEM_NO_CARRIER = "NO CARRIER";
		private const string MODEM_AT = "AT\n\r";
		private const string MODEM_ATS0 = "ATS0=";
		private const string MODEM_WZ = "&WZ\n\r";
		/// <summary>
		/// Guards lstPanelBuffer between callers that queue panel changes and MoveFromBuffer, which
		/// applies them.
		/// </summary>
		private readonly object objPanelBufferLock = new object();
		/// <summary>
		/// Guards mcmCommand, which the timer and other threads write and the worker reads and
		/// resets.
		/// </summary>
		private readonly object objModemLock = new object();
		private readonly System.Text.UTF8Encoding encUtf8 = new System.Text.UTF8Encoding();
		/// <summary>
		/// Replies that OnModemDataRead accepts for the modem command in flight. Each modem step
		/// replaces it before calling SendModem.
		/// </summary>
		private string[] strModemAnswers;
		/// <summary>
		/// Pending insert, update and delete requests, applied in arrival order by MoveFromBuffer
		/// and then cleared.
		/// </summary>
		private List<PanelMessage> lstPanelBuffer { get; } = new List<PanelMessage>();
		/// <summary>
		/// Set when a hang-up starts. It is passed to TimezoneChecker by both the redial test in
		/// OnMainTimerTick and the timezone hang-up test in Pooling.
		/// </summary>
		private DateTime dLastModemDisconnect;
		/// <summary>
		/// Command taken from mcmCommand for the current worker pass, so later writes to mcmCommand
		/// do not change what this pass does.
		/// </summary>
		private ModemCommand mcm;
		/// <summary>
		/// Pending modem request; Nothing means there is no request.
		/// </summary>
		private ModemCommand mcmCommand = ModemCommand.Nothing;
		private DateTime dLastCheckFirmware;
		/// <summary>
		/// Set on every offline pass and cleared by CheckFirmware. After a reconnection, firmware
		/// is therefore rechecked once CHECK_FIRMWARE_PERIOD has passed since the previous check.
		/// </summary>
		private bool haveCheckFirmware = false;
		/// <summary>
		/// Consecutive polling passes that saw no events. Any pass with events resets it to 0, and
		/// so does BeforeThreadStop.
		/// </summary>
		private int noEventsCount;
		private readonly TimeSpan CHECK_FIRMWARE_PERIOD = new TimeSpan(0, 5, 0);
		/// <summary>
		/// Named after the network description. Pooling times each sent message under the panel
		/// name plus " TCP", with the command as the timer context.
		/// </summary>
		private Metrics.MetricsContext MetricsContext { get; }

		/// <summary>
		/// Makes the null test and the creation of cts in Start atomic, so two Pool calls cannot
		/// start two workers.
		/// </summary>
		private readonly object objLockPool = new object();

		/// <summary>
		/// Set by Start and disposed and nulled by Stop. A non-null value is how Start knows a
		/// worker is already running.
		/// </summary>
		private System.Threading.CancellationTokenSource cts { get; set; }


		internal Network(NetworkInfo ni)
		{
			try
			{
				Info = ni;

				// Runs after Info is assigned because it reads Info.wStatus to pick the thread
				// priority.
				ReadIniSettings();

				strNetworkName = "Network" + Info.ID;
				bufIn.Name = strNetworkName + " Socket";


				_panelPoolScheduler = new PanelPoolScheduler(0);

				// Only modem networks listen to the main timer, which requests a redial.
				// OnChangingInfo adds or removes this subscription when the network type changes.
				if (IsModemNetwork)
				{
					MainEngine.Instance.TimerTick += OnMainTimerTick;
				}

				MetricsContext = Metrics.Metric.Context(ni.tDesc ?? "");
            }
            catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// Runs on each main-engine tick. It requests a dial when an enabled modem network is
		/// offline and TimezoneChecker reports the configured time zone active relative to the last
		/// hang-up; the worker picks the request up in TryConnect.
		/// </summary>
		internal void OnMainTimerTick(object sender, EventArgs args)
		{
			try
			{
				if (Enabled && IsModemNetwork && !Connected && TimezoneChecker.Instance.IsTimezoneNow(itInfo.wTimeZone, dLastModemDisconnect, true))
				{
					SetModemCommand(ModemCommand.Connect);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// A connected modem line is hung up before the base class stops the network, while
		/// conConnection is still open for the modem commands.
		/// </summary>
		public override void StopNetwork()
		{
			if (Connected && IsModemNetwork)
			{
				DisconnectModem();
			}
			base.StopNetwork();
		}
		/// <summary>
		/// Stop cancels the worker token before the input buffer is dropped and the connection
		/// disposed.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				Stop();

                bufIn = null;
                conConnection?.Dispose();
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		public override void ReadIniSettings()
		{
			try
			{
				base.ReadIniSettings();

				bDisableBootCheck = IniFile.GetValue("DisableBootCheck", "0") == "1";

				// The previous fast-download flag is kept so that SetFastDownload(false) is called
				// only when the setting changes from on to off, not on every reload.
				bool bef = bEnableFastDownload;

				bEnableFastDownload = IniFile.GetValue("EnableFastDownload", "1") == "1";
                
                if (bef && !bEnableFastDownload)
					SetFastDownload(false);

				bLowerPriorityProblenNetworks = IniFile.GetValue("LowerPriorityProblenNetworks", "0") == "1";

                // With LowerPriorityProblenNetworks set, a network whose status is not Normal runs
                // at BelowNormal priority; in every other case Normal priority is set.
                SetThreadPriority(bLowerPriorityProblenNetworks && Info.wStatus != (byte)eNetworkStatus.Normal ? ThreadPriority.BelowNormal : ThreadPriority.Normal);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		
		public event EventHandler<ModemCommandEventArgs> ModemCommandEvent;
		public event EventHandler<PanelPasswordEventArgs> PanelPassword;

		/// <summary>
		/// Applies pending changes for this ID first, so a just-inserted panel is found. Returns
		/// null for an unknown hardware ID or on error.
		/// </summary>
		public override IPanel this[int id]
		{
			get
			{
				try
				{
					MoveFromBuffer(id);
					return !dctPanels.ContainsKey(id) ? null : dctPanels[id];
				}
				catch (Exception EX)
				{
					RILCommonDebug.ErrorLog(EX, true);
					return null;
				}
			}
		}
		/// <summary>
		/// Returns a snapshot array, so callers can enumerate it while the dictionary changes.
		/// </summary>
		public override IEnumerable<IPanel> Panels => dctPanels.Values.ToArray();
		/// <summary>
		/// While true, Pooling skips its automatic hang-up. BeforeThreadStop, OnEnabledChanged and
		/// transport changes in OnChangingInfo reset it to false.
		/// </summary>
		internal bool ManualModem { private get; set; }
		internal bool DetectPanels { get; set; }
		internal CameraViTraxInfo[] Cameras { get; private set; }
		/// <summary>
		/// While panel detection runs, GetRetries limits firmware-version requests to a single try.
		/// </summary>
		protected override bool FastCommand => DetectPanels;
		public bool IsModemNetwork => itInfo.IsModemNetwork;

		/// <summary>
		/// Rebuilds the dictionary from pnls. It checks statuses, empties the dictionary and
		/// inserts each panel directly, bypassing the buffer. It also attaches each panel's links
		/// that have bGlobalOutput or bGlobalOutputManual set, keyed by link ID; the lookup uses
		/// IdHardware because that is the dictionary key.
		/// </summary>
		internal void UpdatePanels(IEnumerable<PanelInfo> pnls, LinksPanelInfo[] links)
		{
			try
			{
				CheckPanelStatuses();
				dctPanels.Clear();
				foreach (PanelInfo pi in pnls)
				{
					CorrectPanelInfo(pi);
					DoInsertPanel(pi, false);

					foreach (LinksPanelInfo link in links.Where(link => link.IdPanel == pi.ID && (link.bGlobalOutput || link.bGlobalOutputManual))) dctPanels[pi.IdHardware].GlobalLinks.Add(link.ID, link);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// An info object that is not a PanelInfo becomes null and is ignored by the private
		/// overload.
		/// </summary>
		public override void UpdatePanel(BasePanelInfo info)
        {
			UpdatePanel(info as PanelInfo);
		}
		/// <summary>
		/// Returns true only when the message went onto a known panel's queue. For an unknown
		/// panel, messages for ID 255 and firmware requests are buffered through
		/// AddMessageToBuffer, but false is still returned. A disabled panel accepts only firmware
		/// requests, init messages and firmware programming.
		/// </summary>
		public override bool AddMessage(BaseAcProtocolMessage msg)
		{
			try
			{
				if (!Enabled) return false;
				MoveFromBuffer(msg.PanelId);
				if (dctPanels.ContainsKey(msg.PanelId))
				{
					Panel pel = dctPanels[msg.PanelId];

					if (msg is FirmwareProgrammingMessage)
					{
						// Enabling a disabled panel starts its initialisation (OnPanelEnabledChanged):
						// done first, so that the clearing drops it and the panel stays in Upgrade.
						pel.Info.bEnabled = true;
						pel.Clear(true);
						pel.Info.tFirmware = "";
						pel.Info.wStatus = (byte)ePanelStatus.Upgrade;
					}
					else if (!pel.Info.bEnabled && !(msg is RequestFirmwareMessage) && !(msg is InitPanelMessage)) return false;
					pel.Push(msg);
					return true;
				}
				else
				{
					if (msg.PanelId == 255 || msg is RequestFirmwareMessage)
						AddMessageToBuffer(msg);
					return false;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
				return false;
			}
		}
		/// <summary>
		/// Returns false when no message could be built, for example when no panel has that
		/// database ID or the command is not handled.
		/// </summary>
		public override bool AddMessage(DownloadInfo dwn)
		{
			MoveFromBuffer();
			BaseAcProtocolMessage msg = CreateMessage(dwn);
			return msg != null && AddMessage(msg);
		}
		/// <summary>
		/// Groups messages by panel ID and returns those not taken. Example: five messages, three
		/// for panel 2 and two for unknown panel 7 that are not firmware requests. Panel 2's three
		/// are queued, panel 7's two are dropped, and an empty array is returned. For a disabled
		/// panel, messages removed by the filter remain in the result. On an exception the whole
		/// input is returned.
		/// </summary>
		public override BaseAcProtocolMessage[] AddMessages(BaseAcProtocolMessage[] msgs)
		{
			try
			{
				BaseAcProtocolMessage[] msgsLeft = msgs;
				if (!Enabled) return msgsLeft;


				foreach (IGrouping<int, BaseAcProtocolMessage> g in msgs.GroupBy(msg => msg.PanelId))
				{
					MoveFromBuffer(g.Key);
					BaseAcProtocolMessage[] msgsByPanel = g.ToArray();

					if (dctPanels.ContainsKey(g.Key))
					{
						Panel pel = dctPanels[g.Key];

						// Clear panel if firmware is programming.
						if (msgsByPanel.Any(msg => msg is FirmwareProgrammingMessage))
						{
							pel.Info.bEnabled = true;
							pel.Clear(true);
							pel.Info.tFirmware = "";
							pel.Info.wStatus = (byte)ePanelStatus.Upgrade;
						}

						// Filter messages for the disabled panel.
						if (!pel.Info.bEnabled)
						{
							msgsByPanel = msgsByPanel.Where(msg => (msg is RequestFirmwareMessage) || (msg is InitPanelMessage) || (msg is FirmwareProgrammingMessage)).ToArray();
						}

						// Push messages to panel if not empty.
						if (msgsByPanel.Length > 0)
						{
							pel.MassPush(msgsByPanel);
						}
					}
					else
					{
						if ((g.Key == 255) || (g.All(msg => msg is RequestFirmwareMessage)))
						{
							// Passing RequestFirmwareMessage (the only one that accepts 255 panel ID) to the buffer. All others are discarded.
							AddMessagesToBuffer(msgsByPanel);
						}
					}
					// msgsByPanel is the filtered set at this point, so only the queued or
					// buffered messages are removed from the result.
					msgsLeft = msgsLeft.Except(msgsByPanel).ToArray();
				}

				return msgsLeft;
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
				return msgs;
			}
		}
		/// <summary>
		/// True when every message built from dwns was accepted. Downloads that yield no message do
		/// not count against the result, and an empty or null input returns false.
		/// </summary>
		public override bool AddMessages(DownloadInfo[] dwns)
		{
			if (dwns == null || !dwns.Any()) return false;

			MoveFromBuffer();
			BaseAcProtocolMessage[] msgs = CreateMessages(dwns);
			return AddMessages(msgs).Length == 0;
		}
		public override bool AddFirmwareRequest(int pnlid, bool isdouble, eACType ACType =0)
		{
			MoveFromBuffer();
			return AddMessage(new RequestFirmwareMessage(0, Info.ID, pnlid){PanelType = isdouble ? PanelType.TwoDoors : PanelType.SingleDoor});
		}
		public override bool AddSearchExtensionManualRequset(int pnlid)
		{
			return false;
		}
		/// <summary>
		/// Builds an eight-entry flag array with one entry per panel reader, in order. A flag is
		/// true when the area lists that reader's ID as a non-exit reader. Example: readers 11 and
		/// 12, with the area listing 11 as entry and 12 as exit, give {true, false, ...}.
		/// </summary>
		public override bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc)
		{
			MoveFromBuffer();
			bool[] lastAnti = new bool[8];
			IPanel pnl = this[pnlid];
			if (pnl == null) return false;
			for (int i = 0; i < pnl.Readers.Length; i++)
				lastAnti[i] = acc.AreaReaders.Any(r => r.IdReader == pnl.Readers[i].ID && !r.bExit);
			return AddMessage(new FullAreaMessage(0, Info.ID, pnlid, subgrp, lastAnti, full));
		}
		/// <summary>
		/// Maps the manual operation kind to its message; ForgiveAntipassback uses only the first
		/// ID in arrId. Any other kind returns false without queuing anything.
		/// </summary>
		public override bool AddManualOperation(ManualOperaionInfo manual, int pnlid)
		{
			MoveFromBuffer();
			BaseAcProtocolMessage msg;
			switch (manual.ManualType)
			{
				case eManual.Inputs:
					msg = new InputManualMessage(0, Info.ID, pnlid, manual);
					break;
				case eManual.Outputs:
					msg = new OutputManualMessage(0, Info.ID, pnlid, manual);
					break;
				case eManual.Readers:
					msg = new ReaderManualMessage(0, Info.ID, pnlid, manual);
					break;
				case eManual.Sounders:
					msg = new SounderManualMessage(0, Info.ID, pnlid, manual);
					break;
				case eManual.ForgiveAntipassback:
					msg = new ForgiveAntipassbackMessage(0, Info.ID, pnlid, (int)manual.iType, manual.arrId[0], manual.iUserSlot);
					break;
				default:
					return false;
			}
			return AddMessage(msg);
		}
		public override bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb)
		{
			MoveFromBuffer(pnlid);
			return AddMessage(new RequestUsersStatusMessage(0, Info.ID, pnlid, usrs, savetodb));
		}
		public override bool AddUpdateTime(int pnlid, bool automatic)
		{
			MoveFromBuffer(pnlid);
			// The panel must be present to compute its clock offset, so an unknown ID returns
			// false without building a message.
			return dctPanels.ContainsKey(pnlid) && AddMessage(new UpdateTimeDateMessage(0, Info.ID, pnlid, PanelClockOffset(dctPanels[pnlid].Info), automatic));
		}
		public override bool AddRequestTime(int pnlid)
		{
			MoveFromBuffer(pnlid);
			return AddMessage(new RequestTimeDateMessage(0, Info.ID, pnlid));
		}
		public override bool AddFirmwareUpgrade(int pnlid, string firmware)
		{
			MoveFromBuffer(pnlid);
			return AddMessage(new FirmwareProgrammingMessage(0, Info.ID, pnlid, firmware));
		}

		public override bool AddFirmwareUpgradeExtensions(int pnlid, string firmware, int[] extIds, string frmwareVersion)
		{
			return false;
		}
		public override void AddConfigurationModeAC825(bool conf)
		{
		}
		/// <summary>
		/// Global antipass data goes to the panel's side store rather than its queue. Pooling
		/// attaches it to the next event request sent to that panel.
		/// </summary>
		public override void AddGlobalAntipass(GlobalAntipUserSlotInfo info)
		{
			try
			{
				MoveFromBuffer(info.PanelIdHardware);
				if (dctPanels.ContainsKey(info.PanelIdHardware))
				{
					dctPanels[info.PanelIdHardware].PushGlobalAntipass(info);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Only records the request. The panel appears in the dictionary when MoveFromBuffer next
		/// drains the list.
		/// </summary>
		internal void InsertPanel(PanelInfo pnl, bool getcounters)
		{
			try
			{
				lock (objPanelBufferLock)
				{
					RILCommonDebug.DBG("InsertPanel " + Standards.ToString(pnl));
					lstPanelBuffer.Add(new InsertPanelMessage(pnl, getcounters));
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Builds the live panel and sets its starting status. A panel already present under the
		/// same hardware ID is left untouched.
		/// </summary>
		private void DoInsertPanel(PanelInfo pi, bool getcounters = false)
		{
			try
			{
				if (dctPanels.ContainsKey(pi.IdHardware)) return;
				Panel pnl = new Panel(pi, () => itInfo);
				// A panel loaded in Upgrade status is switched to InvalidFirmware and disabled,
				// and a status change from Upgrade is reported.
				if (pnl.Info.wStatus == (byte)ePanelStatus.Upgrade)
				{
					pnl.Info.wStatus = (byte) ePanelStatus.InvalidFirmware;
					pnl.Info.bEnabled = false;
					OnPanelStatusChanged(pnl, new EntityStatusChangedEventArgs((byte)ePanelStatus.Upgrade));
				}
				// DoDeletePanel removes these four subscriptions again.
				pnl.PanelFailed += OnPanelFailed;
				pnl.PanelFailCanceled += OnPanelFailCanceled;
				pnl.StatusChanged += OnPanelStatusChanged;
				pnl.EnabledChanged += OnPanelEnabledChanged;
				if (!pnl.Info.bEnabled)
				{
					// A disabled panel starts as Unknown unless it is already marked
					// InvalidFirmware.
					if (pnl.Info.wStatus != (byte)ePanelStatus.InvalidFirmware) pnl.Info.wStatus = (byte)ePanelStatus.Unknown;
				}
				else
				{
					// GetPanelStatus recomputes the status when the panel can be polled or is
					// Unknown. Otherwise the stored status is kept, unless GetPanelStatus reports
					// V8.
					if (pnl.CanPooling || pnl.Info.wStatus == (byte)ePanelStatus.Unknown)
						pnl.Info.wStatus = GetPanelStatus(pnl.Info);
					else if (GetPanelStatus(pnl.Info) == (byte)ePanelStatus.V8)
						pnl.Info.wStatus = (byte)ePanelStatus.V8;
					// With getcounters set, InitPanel runs before the panel enters the dictionary.
					if (getcounters) InitPanel(pnl);
					CheckPanelStatuses();
				}

				lock (objDictonaryLock)
				{
					dctPanels[pi.IdHardware] = pnl;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		internal void DeletePanel(int id)
		{
			try
			{
				lock (objPanelBufferLock)
				{
					RILCommonDebug.DBG("DeletePanel " + id);
					lstPanelBuffer.Add(new DeletePanelMessage(id));
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Unsubscribes the handlers under the panel's own lock and marks the panel Removed, so
		/// anything still holding the Panel object can see it is gone. It then recomputes the
		/// network status and the download progress.
		/// </summary>
		private void DoDeletePanel(int id)
		{
			try
			{
				lock (objDictonaryLock)
				{
					if (dctPanels.ContainsKey(id))
					{
						Panel pnl = dctPanels[id];
						lock (pnl.PanelLock)
						{
							pnl.PanelFailed -= OnPanelFailed;
							pnl.PanelFailCanceled -= OnPanelFailCanceled;
							pnl.StatusChanged -= OnPanelStatusChanged;
							pnl.EnabledChanged -= OnPanelEnabledChanged;
							pnl.Removed = true;
						}
						dctPanels.Remove(id);
						CheckPanelStatuses();
						OnDownloadStatusChanged();
					}
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Null is ignored; any other value is queued the same way as InsertPanel.
		/// </summary>
		private void UpdatePanel(PanelInfo info)
		{
			try
			{
				if (info == null) return;
				lock (objPanelBufferLock)
				{
					RILCommonDebug.DBG("UpdatePanel " + Standards.ToString(info));
					lstPanelBuffer.Add(new UpdatePanelMessage(info));
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Replaces the panel's Info but carries iEventNum and iFullUploadNum over from the live
		/// object, because Received advances those as answers arrive. Example: a live event number
		/// of 340 and an incoming 120 keep 340. An update for an unknown hardware ID inserts the
		/// panel instead.
		/// </summary>
		private void DoUpdatePanel(PanelInfo info)
        {
            CorrectPanelInfo(info);
            if (dctPanels.ContainsKey(info.IdHardware))
			{
				Panel pnl = dctPanels[info.IdHardware];
				int evn = pnl.Info.iEventNum;
				int flupn = pnl.Info.iFullUploadNum;
				pnl.Info = info;
				pnl.Info.iEventNum = evn;
				pnl.Info.iFullUploadNum = flupn;
				if (info.bUpdateComponents)	pnl.UpdatePanelComponenets();
			}
			else
			{
				DoInsertPanel(info);
			}
			CheckPanelStatuses();
        }
		/// <summary>
		/// The last write wins: a request set before the worker takes it replaces the earlier one.
		/// </summary>
		internal void SetModemCommand(ModemCommand cmd)
		{
			lock (objModemLock)
				mcmCommand = cmd;
		}
		/// <summary>
		/// Replaces the camera list and sets bRecordStatus back to true on new entries whose ID was
		/// recording before. Every panel's HasCamera follows whether the new list is non-empty, and
		/// the per-panel recording flags are cleared when it is empty.
		/// </summary>
		internal void UpdateCameras(CameraViTraxInfo[] cameras)
		{
			try
			{
				MoveFromBuffer();
				List< int > lstRecord = new List<int>();

				if (Cameras != null)
				{
					lstRecord.AddRange(Cameras.Where(cam => cam.bRecordStatus).Select(cam => cam.ID));
				}

				Cameras = cameras;

				foreach (CameraViTraxInfo cam in Cameras.Where(cam => lstRecord.Any(id => id == cam.ID)))
				{
					cam.bRecordStatus = true;
				}

				foreach (Panel panel in dctPanels.Values)
				{
					panel.HasCamera = Cameras.Length > 0;
					if (!panel.HasCamera)
					{
						panel.CameraARecordingNow = false;
						panel.CameraBRecordingNow = false;
					}
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// Starts at most one worker. The lock makes the cts check and creation atomic, and the
		/// task runs RunNetworkWork until it is cancelled or the network is disabled.
		/// </summary>
		private void Start()
		{

			lock (objLockPool)
			{
				if (cts != null)
					return;

				cts = new System.Threading.CancellationTokenSource();
			}

			RILCommonDebug.DBG(string.Format("Starting Network {0}, {1} ...", Info.ID, Info.tDesc ?? ""));

			// The task is not awaited; RunNetworkWork logs its own errors.
			var task = Task.Run(() => RunNetworkWork(cts.Token), cts.Token).ConfigureAwait(false);
		}

		/// <summary>
		/// Worker loop, one pass every half second: TryConnect while offline, Pooling while online.
		/// CanPool stays false for its lifetime, so Pool does not start another worker. The finally
		/// block restores CanPool and calls Stop, so a later Pool can start a fresh worker.
		/// </summary>
		private void RunNetworkWork(System.Threading.CancellationToken token)
		{
			CanPool = false;
			try
			{
				while (Enabled)
				{
					token.ThrowIfCancellationRequested();

					using (RILCommonDebug.SetTrackingId(null))
					{
						if (!Connected)
						{
							// Each offline pass arms the firmware recheck, so it can run once the
							// link is back.
							haveCheckFirmware = true;
							TryConnect();
						}
						else
						{
							Pooling();
						}
					}

					Thread.Sleep(500);

				}
			}
			catch (OperationCanceledException) { }
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			finally
			{
				CanPool = true;
				Stop();
			}
		}
		/// <summary>
		/// Cancelling makes the worker's next ThrowIfCancellationRequested end its loop. The null
		/// check lets RunNetworkWork's finally call this again after an external Stop.
		/// </summary>
		private void Stop()
		{
			try
			{
				if (cts == null)
				{
					return;
				}

				RILCommonDebug.DBG(string.Format("Stopping Network {0}, {1} ...", Info.ID, Info.tDesc ?? ""));
				cts?.Cancel();
				cts?.Dispose();
				cts = null;

			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// External entry point: starts the worker unless one is already running, which shows as
		/// CanPool being false.
		/// </summary>
		public override void Pool()
		{
			if (!this.CanPool) return;
			Start();
		}

		/// <summary>
		/// Counts the attempt in tryconnect. On modem networks it consumes the pending command:
		/// Connect opens the port and dials, and Initialize opens, configures and then drops the
		/// connection. Any other command, or a failed open, ends the pass through BeforeThreadStop.
		/// Other networks just open the connection; after more than ten failed attempts they set
		/// ConnectionError, reset the counter and stop panel detection.
		/// </summary>
		private void TryConnect()
		{
			try
			{
				if (!Enabled)
				{
					BeforeThreadStop(mcmCommand);
					return;
				}

				if (!Connected)
				{
					tryconnect++;
					if (IsModemNetwork)
					{
						lock (objModemLock)
						{
							mcm = mcmCommand;
							mcmCommand = ModemCommand.Nothing;
						}
						if ((mcm == ModemCommand.Connect || mcm == ModemCommand.Initialize) && OpenConnection())
						{
							switch (mcm)
							{
								case ModemCommand.Connect:
									RaiseModemCommandEvent(eModemStatus.StartConnecting);
									Info.wStatus = (byte)eNetworkStatus.Connecting;
									// A successful dial sets status Normal; a failed one tears the
									// link down through BeforeThreadStop and returns.
									if (ConnectModem())
									{
										RaiseModemCommandEvent(eModemStatus.Connected);
										Info.wStatus = (byte)eNetworkStatus.Normal;
									}
									else
									{
										RaiseModemCommandEvent(eModemStatus.ConnectFailed);
										BeforeThreadStop(mcmCommand);
										return;
									}
									break;
								case ModemCommand.Initialize:
									RaiseModemCommandEvent(eModemStatus.StartInitializing);
									Info.wStatus = (byte)eNetworkStatus.Initializing;
									RaiseModemCommandEvent(InitalizeModem() ? eModemStatus.Initialized : eModemStatus.InitalizationFailed);
									// Both outcomes of initialisation end with BeforeThreadStop,
									// so the next pass finds the network offline again.
									BeforeThreadStop(mcmCommand);
									return;
							}
						}
						else
						{
							BeforeThreadStop(mcm);
							return;
						}
					}
					else
					{
						if (!OpenConnection())
						{
							RILCommonDebug.DBG("Network " + Info.ID + " connection failed");
							// tryconnect counts offline passes and each pass is followed by a 500
							// ms pause, so the error status appears on the eleventh failed
							// attempt.
							if (tryconnect > 10)
							{
								Info.wStatus = (byte)eNetworkStatus.ConnectionError;
								tryconnect = 0;
								DetectPanels = false;
							}
						}
					}
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// Queues a firmware-version request on every enabled panel whose version was accepted and
		/// which is neither initializing nor upgrading. It then stamps the check time and clears
		/// the arming flag.
		/// </summary>
		private void CheckFirmware()
        {
			try
			{
				lock (objDictonaryLock)
				{
					foreach (Panel pnl in dctPanels.Values.Where(p => p.Info.bEnabled && p.Info.bVersionOK && p.Info.wStatus != (byte) ePanelStatus.Initializing && p.Info.wStatus != (byte) ePanelStatus.Upgrade))
					{
						RequestFirmwareMessage rfm = new RequestFirmwareMessage(0, Info.ID, pnl.Info.IdHardware, false, false);
						rfm.PanelType = pnl.Info.bDoublePanel ? PanelType.TwoDoors : PanelType.SingleDoor;
						pnl.Push(rfm);
					}
				}
				dLastCheckFirmware = DateTime.Now;
				haveCheckFirmware = false;
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Pushes automatic time updates to panels that are ready for download, skipping any panel
		/// with a camera recording, and restarts the UPDATE_TIME_PERIOD interval.
		/// </summary>
		public override void UpdateTimeDate()
		{
			try
			{
				lock (objDictonaryLock)
				{
					foreach (Panel pnl in dctPanels.Values
						.Where(pnl => pnl.PanelReadyForDownload() && !pnl.CameraARecordingNow && !pnl.CameraBRecordingNow))
					{
						pnl.Push(new UpdateTimeDateMessage(0, Info.ID, pnl.Info.IdHardware, PanelClockOffset(pnl.Info), true));
					}
				}
				dLastTimeUpdate = DateTime.Now;
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		public override string GetStatus()
		{
			try
			{
				StringBuilder sb = new StringBuilder(base.GetStatus());
				if (conConnection != null) sb.AppendFormat("conConnection.Connected={0}\n\r", conConnection.Connected);
				return sb.ToString();
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
				return "ERROR";
			}
		}

		/// <summary>
		/// One worker pass while online, in this order: reset the connection status and counter,
		/// handle a pending modem hang-up, run panel detection, recheck firmware, send the periodic
		/// time update and load downloads. It then either handles one item from the network queue
		/// or, if that queue is empty, walks every panel's queue in scheduler-paced rounds. Last,
		/// it applies the modem auto-hang-up rules.
		/// </summary>
		protected override void Pooling()
		{
			try
			{
				if (!Enabled)
				{
					BeforeThreadStop(mcmCommand);
					return;
				}

				// A link that dropped after TryConnect gets the same more-than-ten-attempts limit
				// as TryConnect.
				if(!Connected)
				{
					RILCommonDebug.DBG("Network " + Info.ID + " !connected");
					if (tryconnect > 10)
					{
						Info.wStatus = (byte)eNetworkStatus.ConnectionError;
						tryconnect = 0;
						DetectPanels = false;
					}
					return;
				}
				// A live link changes Listen and ConnectionError to Normal; other statuses are
				// kept.
				switch ((eNetworkStatus)Info.wStatus)
				{
					case eNetworkStatus.Listen:
					case eNetworkStatus.ConnectionError:
						Info.wStatus = (byte)eNetworkStatus.Normal;
						break;
				}

				tryconnect = 0;

				if(IsModemNetwork)
				{
					lock (objModemLock)
					{
						mcm = mcmCommand;
						mcmCommand = ModemCommand.Nothing;
					}
					// Only Disconnect is acted on here. Any other command taken while online is
					// discarded, since mcmCommand has already been reset.
					if (mcm == ModemCommand.Disconnect)
					{
						RaiseModemCommandEvent(eModemStatus.StartDisconnecting);

						Info.wStatus = (byte)eNetworkStatus.Disconnecting;
						RaiseModemCommandEvent(DisconnectModem() ? eModemStatus.Disconnected : eModemStatus.DisconnectFailed);
						BeforeThreadStop(mcm);
						return;
					}
				}
				// Probes hardware IDs 1 to 32, each as a single-door and a two-door panel, so up
				// to 64 firmware requests go out directly, bypassing the queues. Answers reach
				// RaisePanelDetected through Received. Clearing DetectPanels elsewhere stops the
				// scan, and only a scan that runs to the end raises the final
				// RaisePanelDetected(null).
				if(DetectPanels)
				{
					for (int panId = 0; panId < 32 && DetectPanels; panId++)
					{
						for (int type = 0; type < 2 && DetectPanels; type++)
						{
							BaseAcProtocolMessage msg = new RequestFirmwareMessage(0, Info.ID, panId + 1, false, false);
							switch (type)
							{
								case 0:
									msg.PanelType = PanelType.SingleDoor;
									break;
								case 1:
									msg.PanelType = PanelType.TwoDoors;
									break;
							}
							SendMessage(msg);
						}
					}
					if (DetectPanels)
					{
						RaisePanelDetected(null);
						DetectPanels = false;
					}
				}

				//UPDATING FIRMWARE OF PANELS MESSING BAUD RATES
				if (haveCheckFirmware && DateTime.Now - dLastCheckFirmware > CHECK_FIRMWARE_PERIOD)
                {
					CheckFirmware();
				}

				//SENDING TIME AND DATE TO PANELS
				if (DateTime.Now - dLastTimeUpdate > UPDATE_TIME_PERIOD)
				{
					// Time is sent only if at least one panel is ready, and the same ready set is
					// passed to FixUsersAndCardsSlots. When no panel is ready, dLastTimeUpdate
					// keeps its old value, so the test repeats on every pass.
					Panel[] lstPnls = dctPanels.Values.Where(p => p.PanelReadyForDownload()).ToArray();
					if (lstPnls.Any())
					{
						UpdateTimeDate();
						FixUsersAndCardsSlots(lstPnls);
					}
				}

				// Refills the empty queues of enabled panels from stored downloads before anything
				// is sent.
				DownloadsFromDatabase();

				// The network-level queue comes first: while it holds anything, one item is
				// handled per pass and the panel queues wait.
				if (MessageCount > 0)
				{
					lock (objQueueLock)
					{
						MoveFromBufferToQueue();

						BaseAcProtocolMessage msg = lstMessages[0];
						// A linked message is removed and its parts are sent back to back. Sending
						// stops at the first expired or failed part, and the finish event reports
						// success only if no parts remain.
						if (msg is LinkedMessage lmsg)
						{
							lstMessages.RemoveAt(0);
							while ((msg = lmsg.PopLinkedMessage()) != null)
							{
								if (msg.CanBeExpirated && msg.Created + msg.ExpirationTime < DateTime.Now)
								{
									RILCommonDebug.DBG("Time of message expirated: " + msg.Command + " " + msg.Created.ToShortTimeString());
									break;
								}
								else if (!SendMessage(msg)) break;
							}

							RaiseLinkedMessageFinished(!lmsg.HasMessages, lmsg);
						}
						else
						{
							// An expired plain message is dropped unsent. A plain message that is
							// sent is removed whether or not SendMessage succeeded.
							if (msg.CanBeExpirated && msg.Created + msg.ExpirationTime < DateTime.Now)
							{
								RILCommonDebug.DBG("Time of message expirated: " + msg.Command + " " + msg.Created.ToShortTimeString());
							    lstMessages.RemoveAt(0);
                                return;
                            }

                            SendMessage(msg);
							lstMessages.RemoveAt(0);
						}
					}
				}
				else
				{
					try
					{
						// Copies the panels under the dictionary lock, so the loop below works on
						// a fixed list while other threads change the dictionary.
						List<Panel> lstPnl = new List<Panel>();
						lock (objDictonaryLock)
						{
							lstPnl.AddRange(dctPanels.Values);

							_panelPoolScheduler.PanelNumber = dctPanels.Count;
						}

						MoveFromBuffer();

						// Stays true only if every successful send in this pass left pnl.NoEvents
						// true, meaning no panel reported events.
						bool noEvents = true;

						_panelPoolScheduler.StartPoolLoop();
						// Repeats full rounds over all panels until the scheduler sets LeavePool.
						do
						{

							foreach (Panel pnl in lstPnl)
							{
								_panelPoolScheduler.ResetPanelLoop();

								// msgSent records that an event request was built. The while loop
								// below stays on this panel while it has queued messages or until
								// that happens, unless the scheduler sets LeaveLoop.
								bool msgSent = false;
								_panelPoolScheduler.LeaveLoop = false; // For case when we entered this loop and we have no messages in the queue.

								// We can also send responses to panel software requests event in case of user account info change - otherwise Panel SW can hang.
								while (pnl.Count() > 0 || !msgSent)
								{
									_panelPoolScheduler.StartPanelLoop();
									if (_panelPoolScheduler.LeaveLoop)
									{
										break;
									}

									if (!Enabled)
									{
										BeforeThreadStop(mcmCommand);
										return;
									}
									lock (pnl.PanelLock)
									{
										if (!pnl.Skip())
										{
											LinkedMessage lmsg = null;
											GlobalAntipUserSlotInfo[] antips = null;

											// Push more messages if needed.
											if (pnl.Count() == 0)
											{
												// An empty queue is refilled from stored downloads
												// before Top is read.
												RestoreDownloadsFromDB(pnl);
											}

											// Get message.
											BaseAcProtocolMessage msg = pnl.Top();
											if (msg == null)
											{
												// With an idle queue, Normal and V215 panels get an
												// event request carrying any pending global antipass
												// data. A panel in any other status ends its turn.
												if (pnl.Info.wStatus == (byte)ePanelStatus.Normal || pnl.Info.wStatus == (byte)ePanelStatus.V215)
												{
													// If there are global antipassback data, send them only if the queue is empty.
													antips = pnl.PopGlobalAntipass();
													msg = new RequestEventMessage(0, Info.ID, pnl.Info.IdHardware, antips, pnl.Info);
													msgSent = true;
												}
												else break;
											}
											else if (msg is LinkedMessage ms) // Linked messages are prepared to send only on demand.
											{
												lmsg = ms;
												// Only the next part of a linked message is taken.
												// An exhausted linked message is finished as
												// successful and the panel's turn ends.
												msg = lmsg.PopLinkedMessage();
												if (msg == null)
												{
													RaiseLinkedMessageFinished(true, lmsg, pnl);
													_panelPoolScheduler.LeaveLoop = true;
													break;
												}
											}

											// Check if we can send msgs to a panel.
											switch ((ePanelStatus)pnl.Info.wStatus)
											{
												// Gating by panel status. A disabled Unknown panel
												// accepts only firmware requests. An Initializing
												// panel accepts only parts of an InitPanelMessage,
												// and drops to Idle unless it is waiting for init or
												// the message is an event request. V8, Idle and
												// InvalidFirmware accept only firmware requests.
												case ePanelStatus.Unknown:
													if (!pnl.Info.bEnabled && !(msg is RequestFirmwareMessage))
														_panelPoolScheduler.LeaveLoop = true;
													break;
												case ePanelStatus.Initializing:
													if (!(lmsg is InitPanelMessage))
													{
														if (!((msg is RequestEventMessage) || pnl.WaitInit()))
															pnl.Info.wStatus = (byte)ePanelStatus.Idle;
														_panelPoolScheduler.LeaveLoop = true;
													}
													break;
												case ePanelStatus.V8:
												case ePanelStatus.Idle:
												case ePanelStatus.InvalidFirmware:
													if (!(msg is RequestFirmwareMessage))
														_panelPoolScheduler.LeaveLoop = true;
													break;
											}

											// If we ignore messages for that one then break the loop.
											if (_panelPoolScheduler.LeaveLoop)
											{
												break;
											}

											// The door type is set from the panel just before
											// sending, overriding whatever the message creator
											// set.
											msg.PanelType = pnl.Info.bDoublePanel ? PanelType.TwoDoors : PanelType.SingleDoor;
											// Cleared before each send. Received sets it again
											// from an events answer, and the result feeds noEvents
											// below.
											pnl.NoEvents = false;

											if (msg is StartBootloaderProgramMessage)
												RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Start, "");

											// Check if the message can be expirated, and if time passed.
											if (msg.CanBeExpirated && msg.Created + msg.ExpirationTime < DateTime.Now)
											{
												// An expired linked message is finished, counted as
												// successful only when it is a firmware programming
												// message still at part 0. An expired plain message
												// is deleted, and the panel's turn ends either way.
												RILCommonDebug.DBG(string.Format("Time of message expired {0} second passed: " + msg.Command + " " + pnl.Info.tDesc + " " + msg.Created.ToShortTimeString(), msg.ExpirationTime));
												if (lmsg != null)
													RaiseLinkedMessageFinished(lmsg is FirmwareProgrammingMessage && lmsg.MessageNumber == 0, lmsg, pnl);
												else
													pnl.Delete(msg);
												break;
											}

											// Recorded before sending.
											pnl.LastSentMessage = msg;
	
											bool sent = false;
											using (MetricsContext.Timer(pnl.Info.tDesc + " TCP", Unit.Requests).NewContext(msg.Command.ToString()))
											{
												sent = SendMessage(msg);
											}

											// A failed plain message adds a timeout. An event
											// request is not re-queued, but its antipass entries
											// go back to the panel; any other plain message is
											// deleted. A failed linked message is finished under
											// the same rule as an expired one.
											if (!sent) // Timout on send or receive answer.
											{
												if (lmsg == null)
												{
													pnl.Timeouts++;
													if (msg is RequestEventMessage)
													{
														GlobalAntipUserSlotInfo[] ga = msg.Infos.Cast<GlobalAntipUserSlotInfo>().ToArray();
														if (ga.Length != 0) pnl.AddGlobalAntipass(ga);
													}
                                                    else
														pnl.Delete(msg);
												}
												else
													RaiseLinkedMessageFinished(lmsg is FirmwareProgrammingMessage && lmsg.MessageNumber == 0, lmsg, pnl);

												// Put back if there are global antipass messages.
												if (antips != null && antips.Length != 0)
												{
													pnl.PushGlobalAntipass(antips);
												}
											}
											else
											{
												// A successful send resets the timeout count. For
												// linked messages, progress is recalculated and the
												// firmware block acknowledgement, set by Received,
												// decides the next step.
												pnl.Timeouts = 0;
												noEvents &= pnl.NoEvents;

												if (lmsg != null)
												{
													pnl.CalculateMessages();
													OnDownloadStatusChanged();

													if (msg is DownloadDataBlockMessage message)
													{
														RILCommonDebug.DBG(message.Acknowlege.ToString());
														// Unknown pushes the same block back on top so it is
														// resent; BadChecksum and BadAddress end the linked
														// message as failed. Any other value moves on to the
														// next block.
														switch (message.Acknowlege)
														{
															case eFirmwareAck.InvalidImage:
																if (message.MessageFailed())	// on the panel not failed; failed by Server soft - image not found - event normal abort
																	RaiseLinkedMessageFinished(false, lmsg, pnl);
																else
																	lmsg.PushToTopLinkedMessage(msg);
																break;
															case eFirmwareAck.Unknown:
																lmsg.PushToTopLinkedMessage(msg);
																break;
															case eFirmwareAck.BadChecksum:
															case eFirmwareAck.BadAddress:
																RaiseLinkedMessageFinished(false, lmsg, pnl);
																break;
														}
													}

													// Placed only if a linked message has all messages sent.
													if (!lmsg.HasMessages)
													{
														RaiseLinkedMessageFinished(true, lmsg, pnl);
													}
												}
											}
										}
									}
									// The panel's remaining queue length is reported to the
									// scheduler after every step.
									_panelPoolScheduler.CheckPanelOperationsDuration(pnl.Count());
								}
							}
							_panelPoolScheduler.CheckPoolOperationDuration();
						} while (!_panelPoolScheduler.LeavePool);
						_panelPoolScheduler.StopPoolOperation();

						// Check for disconnect after  DISC_AFTER_LOOPS  loops after which no events to upload.
						if (noEvents)
						{
							// Saturates at int.MaxValue instead of overflowing.
							if (noEventsCount < int.MaxValue) noEventsCount++;
						}
						else noEventsCount = 0;

						// Automatic hang-up, skipped while ManualModem is set. With wModDisc 0 it
						// happens once the time zone is no longer active; with wModDisc 1 it
						// happens after DISC_AFTER_LOOPS consecutive event-less passes.
						if (IsModemNetwork && !ManualModem)
						{
                            if ((itInfo.wModDisc == 0 && !TimezoneChecker.Instance.IsTimezoneNow(itInfo.wTimeZone, dLastModemDisconnect, true))
                            || (itInfo.wModDisc == 1 && noEventsCount >= DISC_AFTER_LOOPS))
                            {
                                RaiseModemCommandEvent(eModemStatus.StartDisconnecting);

                                Info.wStatus = (byte)eNetworkStatus.Disconnecting;
                                RaiseModemCommandEvent(DisconnectModem() ? eModemStatus.Disconnected : eModemStatus.DisconnectFailed);
                                BeforeThreadStop(mcmCommand);
                                return; // Stop pooling.
                            }
                        }
					}
					catch (Exception EX)
					{
						RILCommonDebug.ErrorLog(EX, true);
					} // MessageCount is 0;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Shared exit path for modem commands and disabled networks. It raises the failure event
		/// mapped to the given command, clears that command if it is still the pending one,
		/// disconnects the transport and sets the disconnected status. The next worker pass
		/// therefore goes back to TryConnect.
		/// </summary>
		private void BeforeThreadStop(ModemCommand mcm)
		{
			try
			{
				RILCommonDebug.DBG("Thread stop " + Info.ID);
				// Cleanup
				ManualModem = false;
				noEventsCount = 0;
				if (IsModemNetwork)
				{
					switch (mcm)
					{
						case ModemCommand.Connect:
							RaiseModemCommandEvent(eModemStatus.ConnectFailed);
							break;
						case ModemCommand.Disconnect:
							RaiseModemCommandEvent(eModemStatus.DisconnectFailed);
							break;
						case ModemCommand.Initialize:
							RaiseModemCommandEvent(eModemStatus.InitalizationFailed);
							break;
					}
					lock (objModemLock)
					{
						// A command set since this one was taken (the timer's dial) is kept for
						// the next pass.
						if (mcmCommand == mcm)
							mcmCommand = ModemCommand.Nothing;
					}
				}
				// Disconnect rather than Dispose keeps the object, which OpenConnection disposes
				// before building a new one.
				if (conConnection != null)
				{
					// Emulate disconnect.
					conConnection.Disconnect();
				}
				SetNetworkDisconnected();
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Disposes any previous transport and builds a new one from the network type: a socket to
		/// the configured IPv4 address and port, or a COM port at the configured speed with no
		/// parity, 8 data bits and one stop bit. A missing COM port disables the network. On
		/// success the data handler is attached and true is returned. Non-modem networks become
		/// Normal here, while modem networks wait for the dial.
		/// </summary>
		protected override bool OpenConnection()
		{
			try
			{
				RILCommonDebug.DBG($"{Info.ID} - {Info.tDesc} - Open Connection");
				if (!Enabled) return false;
				try
				{
					conConnection?.Dispose();
					conConnection = null;
					switch (itInfo.wType)
					{
						case eNetworkType.SIP:
							{
								byte[] ip = new byte[4] { Info.wIp1, Info.wIp2, Info.wIp3, Info.wIp4 };
								conConnection = new Winsock(ip, Info.iPort, true);
							}
							break;
						case eNetworkType.RS232:
						case eNetworkType.Modem:
							if (!ComPort.PortExists(itInfo.iComPort))
							{
								RILCommonDebug.DBG("COM" + itInfo.iComPort + " doesn't exist");
								Enabled = false;
								return false;
							}
							conConnection = new ComPort(itInfo.iComPort, itInfo.iSpeed, Parity.None, 8, StopBits.One);
							break;
						default:
							return false;
					}
					if (conConnection == null) return false;
					// If Connect succeeds but Connected is still false, the method returns false
					// without changing status.
					if (conConnection.Connect())
					{
						conConnection.SockRead += OnDataRead;
						if (Connected)
						{
							if (!IsModemNetwork)
							{
								Info.wStatus = (byte)eNetworkStatus.Normal;
							}
							RaiseTransportState(TransportResponse.Ok);

							RILCommonDebug.DBG("Network " + Info.ID + " connected");
                            return true;
						}
					}
					else
					{
						if (!Connected)
						{
							SetNetworkDisconnected();
							RaiseTransportState(TransportResponse.Timeout);
						}
					}
					return false;
				}
				catch (Exception EX)
				{
					RILCommonDebug.ErrorLog(EX, true);
					return false;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			return false;
		}
		protected override void SetNetworkDisconnected()
		{
			// Listen while enabled, so the worker keeps retrying; Disconnect otherwise.
			Info.wStatus = Enabled ? (byte)eNetworkStatus.Listen : (byte)eNetworkStatus.Disconnect;

			MoveFromBuffer();

			// Panels caught in Initializing drop to Idle, since their initialisation cannot finish
			// without the link.
			foreach (Panel pnl in dctPanels.Values.Where(pnl => pnl.Info.wStatus == (byte)ePanelStatus.Initializing))
			{
				pnl.Info.wStatus = (byte)ePanelStatus.Idle;
			}
		}
		/// <summary>
		/// Dials out over the open COM port using text commands. It sends the escape sequence (its
		/// reply is not required), then ATH expecting OK or NO CARRIER, then AT expecting OK, then
		/// the dial string plus the number expecting CONNECT or CONN. Any failed step returns
		/// false.
		/// </summary>
		private bool ConnectModem()
		{
			try
			{
				// While the modem talks text, replies go to OnModemDataRead instead of the
				// protocol parser. The finally block swaps the handlers back on every exit path.
				conConnection.SockRead -= OnDataRead;
				conConnection.SockRead += OnModemDataRead;

				bufIn.ClearBuffer();

				byte[] cmd;

				cmd = encUtf8.GetBytes(MODEM_REQUEST);
				strModemAnswers = new string[] { MODEM_OK };
				SendModem(cmd, MODEM_TIMEOUT);

				cmd = encUtf8.GetBytes(MODEM_ATH);
				strModemAnswers = new string[] { MODEM_OK, MODEM_NO_CARRIER };
				if (!SendModem(cmd, MODEM_TIMEOUT)) return false;

				cmd = encUtf8.GetBytes(MODEM_AT);
				strModemAnswers = new string[] { MODEM_OK };
				if (!SendModem(cmd, 40000)) return false;

				cmd = encUtf8.GetBytes(itInfo.tNetModDialStr + itInfo.tNumPCModem + "\n\r");
				strModemAnswers = new string[] { MODEM_CONNECT, MODEM_CONN };
				return SendModem(cmd, 40000);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			finally
			{
				conConnection.SockRead += OnDataRead;
				conConnection.SockRead -= OnModemDataRead;
			}
			return false;
		}
		/// <summary>
		/// Records the hang-up time, waits MODEM_WAIT, sends the escape sequence, then sends ATH
		/// with a 40-second limit. Only the ATH step decides the return value.
		/// </summary>
		internal bool DisconnectModem()
		{
			try
			{
				conConnection.SockRead -= OnDataRead;
				conConnection.SockRead += OnModemDataRead;

				dLastModemDisconnect = DateTime.Now;

				bufIn.ClearBuffer();

				// Wait before disconnect (needed for remote networks). 
				Thread.Sleep(MODEM_WAIT);

				byte[] cmd;

				cmd = encUtf8.GetBytes(MODEM_REQUEST);
				strModemAnswers = new string[] { MODEM_OK };
				SendModem(cmd, MODEM_TIMEOUT);

				cmd = encUtf8.GetBytes(MODEM_ATH);
				strModemAnswers = new string[] { MODEM_OK, MODEM_NO_CARRIER };
				return SendModem(cmd, 40000);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			finally
			{
				conConnection.SockRead += OnDataRead;
				conConnection.SockRead -= OnModemDataRead;
			}
			return false;
		}
		/// <summary>
		/// Sends AT, then the configured init string for a PC modem or a local panel modem, then
		/// ATS0= with the matching configured value and &amp;WZ, each expecting OK. Example: a
		/// value of 3 sends "ATS0=3&amp;WZ" plus the line end. Any other modem kind returns false.
		/// </summary>
		private bool InitalizeModem()
		{
			try
			{
				conConnection.SockRead -= OnDataRead;
				conConnection.SockRead += OnModemDataRead;

				bufIn.ClearBuffer();

				byte[] cmd;

				cmd = encUtf8.GetBytes(MODEM_AT);
				strModemAnswers = new string[] { MODEM_OK };
				if (!SendModem(cmd, 40000)) return false;

				switch (itInfo.eModemCommand)
				{
					case eNetworkModemCommand.PCModem:
						cmd = encUtf8.GetBytes(itInfo.tInitStrPC + "\n\r");
						break;
					case eNetworkModemCommand.LocalPanelModem:
						cmd = encUtf8.GetBytes(itInfo.tInitStrPanel + "\n\r");
						break;
					default: return false;
				}
				if (!SendModem(cmd, 40000)) return false;

				switch (itInfo.eModemCommand)
				{
					case eNetworkModemCommand.PCModem:
						cmd = encUtf8.GetBytes(MODEM_ATS0 + itInfo.wModRetr + MODEM_WZ);
						break;
					case eNetworkModemCommand.LocalPanelModem:
						cmd = encUtf8.GetBytes(MODEM_ATS0 + itInfo.wNetRetr + MODEM_WZ);
						break;
					default:
						return false;
				}
				return SendModem(cmd, 40000);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			finally
			{
				conConnection.SockRead += OnDataRead;
				conConnection.SockRead -= OnModemDataRead;
			}
			return false;
		}
		/// <summary>
		/// Applies every pending panel change in arrival order while holding the buffer lock, so
		/// new requests wait until the batch is done. It then clears the list and raises
		/// PanelsUpdated once. Example: an insert of 4 followed by a delete of 4 leaves no panel 4.
		/// </summary>
		private void MoveFromBuffer()
		{
			try
			{
				lock (objPanelBufferLock)
				{
					if (lstPanelBuffer.Count > 0)
					{
						foreach (PanelMessage pm in lstPanelBuffer)
						{
							RILCommonDebug.DBG("MoveFromBuffer " + Standards.ToString(pm));
							if (pm is InsertPanelMessage ipm)
							{
								DoInsertPanel(ipm.Info as PanelInfo, ipm.GetCounters);
							}
							else if (pm is UpdatePanelMessage upm)
							{
								DoUpdatePanel(upm.Info as PanelInfo);
							}
							else if (pm is DeletePanelMessage dtm)
							{
								DoDeletePanel(dtm.ID);
							}
						}
						lstPanelBuffer.Clear();

						RaisePanelsUpdated();
					}
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Drains the whole list, not just this ID, but only when an entry for this ID is pending.
		/// Otherwise nothing is applied.
		/// </summary>
		private void MoveFromBuffer(int pnlid)
		{
			try
			{
				if (lstPanelBuffer.Any(pnl => pnl.ID == pnlid))
				{
					MoveFromBuffer();
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Parses one answer to msgLastCommand. CheckAnswer locates the frame start, rxpos. Byte
		/// rxpos+6 must match the door type and rxpos+7 the panel ID; rxpos+9 holds the payload
		/// length and rxpos+10 the answer command, with the payload starting at rxpos+11. Header
		/// mismatches raise a receive fault. A matching answer updates the panel and raises its
		/// event, then the buffer is cleared and ContinuePooling(true) is called.
		/// </summary>
		protected override void Received(byte[] data, ByteBuffer buff)
		{
			try
			{
				if (bLogAllMessages)
				{
					RILCommonDebug.DBG(ByteBuffer.ByteArrToString(data));
				}
				RILCommonDebug.DBG($"Received: Network {Info.ID} - {RILCommonDebug.ConvertCommand(data)}");

				lock (objMessageLock)
				{
					int rxpos = buff.CheckAnswer(data, true, bytMsgNum);

					// -1 means no complete answer was found. Non-uniform data counts as a fault,
					// while uniform data is dropped silently.
					if (rxpos == -1)	//rxpos 0-5 Start CMD_index
					{
						if (!ByteBuffer.IsArrayUniform(data))
						{
							SetReceiveFault(true, buff);
						}
						return;
					}

					if (msgLastCommand == null)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG("Last command is null");
						}
						return;
					}
                    if (buff[rxpos + 7] != msgLastCommand.PanelId)
                    {
                        if (bLogHeaderErrors)
                        {
							RILCommonDebug.DBG($"Invalid source ID. Received: {buff[rxpos + 7]} Expected: {msgLastCommand.PanelId}");
                        }
                        SetReceiveFault(true, buff);
                        return;
                    }
                    if (buff[rxpos + 6] != (int)msgLastCommand.PanelType)
                    {
                        if (bLogHeaderErrors)
                        {
							RILCommonDebug.DBG($"Invalid source sys. Received: {buff[rxpos + 6]} Expected: {(int)msgLastCommand.PanelType}");
                        }
                        SetReceiveFault(true, buff);
                        return;
                    }

                    // Frame length is the payload length plus 11. Example: a length byte of 9
                    // gives msglen 20, one of the two sizes the firmware answer treats as carrying
                    // no firmware.
                    int msglen = buff[rxpos + 9] + 11;
					int pldlen = rxpos + 11;

					if (bLogAllMessages)
					{
						RILCommonDebug.DBG("Received after check: " + buff.ToString(rxpos, msglen));
					}

					Panel p = null;
					if (dctPanels.ContainsKey(msgLastCommand.PanelId)) p = dctPanels[msgLastCommand.PanelId];

					AC215Commands command = (AC215Commands)buff[rxpos + 10];
					// An unexpected bootloader firmware answer queues a fresh firmware request for
					// the panel and is not counted as a fault. Any other unexpected answer is a
					// fault.
					if (command != msgLastCommand.ExpectedResponse && command != msgLastCommand.AlternativeExpectedResponse)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG($"Invalid response {command} to command {msgLastCommand.Command}");
						}
						if (command == AC215Commands.BootloaderAnswerFirmwareVersion)	//UPDATING FIRMWARE OF PANELS MESSING BAUD RATES
                        {
							RILCommonDebug.DBG("No firmware, bootloader acknowledge received");
							if (p != null)
								AddFirmwareRequest(p.Info.IdHardware, p.Info.bDoublePanel, 0);
                            SetReceiveFault(false, buff);
                        }
                        else
                        {
                            SetReceiveFault(true, buff);
                        }
						return;
					}

					RILCommonDebug.DBG($"Received: Network {Info.ID}, CMD {command} - {ByteBuffer.ByteArrToString(data)}");

					SetReceiveFault(false, buff);
					switch (command)
					{
						case AC215Commands.AnswerOK:
							if (p != null)
							{
								switch (msgLastCommand.Command)
								{
									case AC215Commands.UpdateTime:
										// The panel clock becomes now plus the stored offset and
										// is saved to the database.
										p.Info.dtPanelClock = DateTime.Now + new TimeSpan(p.Info.lTimespanTicks);
										DB.Instance.UpdatePanelClock(p.Info.ID, p.Info.dtPanelClock);
										// Status returns to Normal only when no full upload is
										// running (iFullUploadNum 0); the same rule recurs below.
										if(p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte)ePanelStatus.Normal;
										break;
									case AC215Commands.EnterBootloader:
										p.Info.bVersionOK = false;
										p.Info.bEnabled = false;
										p.Info.wStatus = (byte) ePanelStatus.InvalidFirmware;
										break;
									case AC215Commands.Reset:
										p.Info.wStatus = (byte) ePanelStatus.Upgrade;
                                        break;
									default:
										if(p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte)ePanelStatus.Normal;
										break;
								}
								// The command leaves the panel queue only when OK was its primary
								// expected answer. Its download record is deleted as well when it
								// came from one, which shows as a non-zero MessageId.
								if (msgLastCommand.ExpectedResponse == AC215Commands.AnswerOK)
								{
									p.Delete(msgLastCommand);
									if (msgLastCommand.MessageId != 0)
									{
										DB.Instance.DeleteDownload(msgLastCommand.MessageId);
									}
								}
							}
							RaiseAnswerAck80(p, msgLastCommand);
							break;
						case AC215Commands.AnswerUsersStatus:
							// The payload holds eight 4-byte records: a 2-byte big-endian user
							// slot, then 2 bytes whose top bit is bCounter and whose other 15 bits
							// are the counter. FF FF means no counter. Example: 00 07 80 05 gives
							// slot 7, bCounter true and iCounter 5. Slots without a user (IdEmp 0)
							// are not reported.
							List<UserStatusInfo> lstUsrStInfo = new List<UserStatusInfo>();
							byte[] arr = new byte[2];
							for (int i = 0; i < 8; i++)
							{
								UserStatusInfo usi = new UserStatusInfo();
								int indexUser = pldlen + (i << 2);	//i*4
								buff.CopyTo(indexUser, arr);
								if (BitConverter.IsLittleEndian) Array.Reverse(arr);
								usi.PanelId = p?.Info.ID ?? 0;
								usi.IdEmp = DB.Instance.GetUserIdBySlot(BitConverter.ToInt16(arr, 0), usi.PanelId);
								if ((buff[indexUser + 2] != 255 || buff[indexUser + 3] != 255) && usi.IdEmp > 0)
								{
									usi.bCounter = (buff[indexUser + 2] & 0x80) > 0;
									buff.CopyTo(indexUser + 2, arr);
									arr[0] &= 0x7F;
									if (BitConverter.IsLittleEndian) Array.Reverse(arr);
									usi.iCounter = BitConverter.ToInt16(arr, 0);
								}
								if (usi.IdEmp != 0) lstUsrStInfo.Add(usi);

								if (p != null) NetworkBase.UserCounterCheck(usi, p.Info, usi.IdEmp);
							}
							RaiseAnswerUsersStatus(p, msgLastCommand, lstUsrStInfo.ToArray(), ((RequestUsersStatusMessage) msgLastCommand).SaveToDB);
							if (msgLastCommand.ExpectedResponse == AC215Commands.AnswerUsersStatus)
								p?.Delete(msgLastCommand);
							if (p != null && p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte)ePanelStatus.Normal;
							break;
						case AC215Commands.AnswerRealTimeClock:
							if (p != null)
							{
								if (msgLastCommand.ExpectedResponse == AC215Commands.AnswerRealTimeClock)
									p.Delete(msgLastCommand);
								RealTimeClockReceived(p, msgLastCommand, pldlen, buff);
								if (p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte) ePanelStatus.Normal;
							}
							break;
						case AC215Commands.AnswerFirmwareVersion:
							PanelInfo pi;
							// During detection, or for an unknown panel, a fresh PanelInfo is
							// built. Otherwise the live info is cloned, so the live panel only
							// changes where pi is assigned back.
							if (DetectPanels || p == null)
							{
								pi = new PanelInfo()
								{
									IdHardware = msgLastCommand.PanelId,
									IdNetwork = Info.ID
								};
							}
							else
							{
								pi = (PanelInfo)p.Info.Clone();
							}

							// Remove Request Firmware version message if present in panel message list.
							if (p != null)
							{
								BaseAcProtocolMessage nextMsg = p.Top();
								if (nextMsg != null && nextMsg is RequestFirmwareMessage)
								{
									p.Delete(nextMsg);
								}
							}

							char[] tmpString = new []{(char) 0};
							bool old224 = false;

							byte[] btEntireBuffer;
							// A 20- or 24-byte frame carries an 8-byte bootloader field at the
							// payload start. A longer frame carries a 16-byte field 16 bytes into
							// the payload.
							if ((msglen == 20) || (msglen == 24))
							{
								btEntireBuffer = new byte[8];
								buff.CopyTo(pldlen, btEntireBuffer); 
							}
							else 
							{
								btEntireBuffer = new byte[16];
								buff.CopyTo(pldlen + 16, btEntireBuffer);
							}

							// old224 marks the older bootloader layout, where the firmware field
							// may be 6 or 16 bytes.
							if (FWConfigurationSettings.BootloaderValidationAC215OLD(btEntireBuffer))
							{
								pi.tBootloader = FWConfigurationSettings.BootloaderAC215OLD;
								pi.bVersionOK = true;
								old224 = true;
							}
							else if (buff[pldlen + 17] == 0x30 && buff[pldlen + 18] == 0x34 && buff[pldlen + 9] < 0x0F)
							{
								pi.tBootloader = FWConfigurationSettings.BootloaderAC215OLD;
								pi.bVersionOK = true;
								old224 = true;
							}
							else
							{
								// Otherwise the bootloader is read as ASCII with NULs trimmed.
								// Unless DisableBootCheck is set, an unaccepted bootloader is
								// reported and the answer ends here without updating the panel.
								pi.tBootloader = Encoding.ASCII.GetString(btEntireBuffer).Trim(tmpString);
								if (!bDisableBootCheck)
								{
									pi.bVersionOK = FWConfigurationSettings.BootloadersValidationACLegacy(pi.tBootloader);
                                    if (!pi.bVersionOK)
                                    {
										NetworkBase.ReceivingUnsuitablePanelInformationMessages(pi, NetworkBase.eWrongUploadDataType.Bootloader, pi.tBootloader);
                                        buff.ClearBuffer();
                                        ContinuePooling(true);
                                        return;
                                    }
								}
								else
								{
									pi.bVersionOK = true;
								}
							}

							bool invalidFirmware = false;
							// The same two frame lengths mean no firmware at all, so the panel is
							// marked as having invalid firmware.
							if ((msglen == 20) || (msglen == 24))
							{
								pi.tFirmware = "";
								pi.bVersionOK = false;
								invalidFirmware = true;
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(pi, NetworkBase.eWrongUploadDataType.FirmwareNone, "");
							}
							else
							{
								//read info from hardware
								pi.tFirmware = buff.GetString(pldlen, old224 ? 6 : 16).Trim(tmpString);
								if (old224)	// cannot determine if the firmware comes as 6 or 16 bytes
								{
									string tmpFw16 = buff.GetString(pldlen, 16).Trim(tmpString);
									if (FWConfigurationSettings.FirmwaresValidationACLegacy(tmpFw16))
                                    {
										pi.tFirmware = tmpFw16;
                                    }
								}

                                //validate firmware
                                if (!FWConfigurationSettings.FirmwaresValidationACLegacy(pi.tFirmware))
                                {
                                    pi.bVersionOK = false;
                                    invalidFirmware = true;
									NetworkBase.ReceivingUnsuitablePanelInformationMessages(pi, NetworkBase.eWrongUploadDataType.FirmwareInvalid, pi.tFirmware);
                                }
								else
								{
									// Accepted firmware clears old224, so only an old-layout panel
									// whose firmware was not accepted is disabled below.
									old224 = false;
								}

                                // The event number is 2 bytes, big-endian, at payload offset 32. A
                                // preserved value from the database takes precedence. Otherwise an
                                // invalid number becomes 1, and a full upload in progress is
                                // reported finished and cleared.
                                byte[] arrevn = new byte[2];
								buff.CopyTo(pldlen + 32, arrevn);
								if (BitConverter.IsLittleEndian) Array.Reverse(arrevn);

								int precell = DB.Instance.GetIfPreserveEventNumberByPanel(pi.ID);
								if (precell > 0)
								{
									pi.iEventNum = precell;
								}
								else
								{
									int recn = BitConverter.ToInt16(arrevn, 0);
									if (pi.IsValidEventNumber(recn))
									{
										pi.iEventNum = recn;
									}
									else
									{
										pi.iEventNum = 1;
										NetworkBase.ReceivingUnsuitablePanelInformationMessages(pi, NetworkBase.eWrongUploadDataType.EventNumber, recn.ToString());
									}

									if (pi.iFullUploadNum > 0 && p != null)
									{
										p.Info.wStatus = (byte)ePanelStatus.Normal;
										RaiseFullUploadStatus(p.Info, true);
									}
									pi.iFullUploadNum = 0;
								}

								// The hardware check uses payload byte 34 and the top three bits
								// of byte 35.
								if (!((RequestFirmwareMessage) msgLastCommand).ValidUploadDataHardware(buff[34 + pldlen], buff[35 + pldlen] & 0xE0, pi))	//second and third bytes ignored
                                    NetworkBase.ReceivingUnsuitablePanelInformationMessages(pi, NetworkBase.eWrongUploadDataType.PanelHardware, buff[34 + pldlen].ToString("X2") + " " + (buff[35 + pldlen] & 0xE0).ToString("X2"));
							}
                            
                            pi.dtLastDate = DateTime.Now;
							pi.wStatus = invalidFirmware ? (byte)ePanelStatus.InvalidFirmware : GetPanelStatus(pi);
							// A sender type byte of 2 marks a single-door panel; any other value
							// marks a double panel.
							pi.bDoublePanel = !(buff[6 + rxpos] == 2);	//sender panel type

							if (DetectPanels || p == null)
							{
								RaisePanelDetected(pi);
							}
							else
							{
								// For a known panel, pi is written to the database and the live
								// panel only in the three cases below; otherwise p.Info is
								// unchanged and only the answer event is raised.
								if (old224)
								{
									pi.bEnabled = false;
									pi.wStatus = (byte) ePanelStatus.InvalidFirmware;
									pi.tFirmware = "";
									DB.Instance.UpdatePanel(pi);
									p.Info = pi;
								}
								else
								{
									var panelDBInfo = DB.Instance.GetPanelsById(pi.ID);
									// A counter-saving request whose AC type differs from the
									// database disables the panel through
									// DisablePanelOnConfigurationMismatch.
									if (((RequestFirmwareMessage)msgLastCommand).SaveCounter && pi.wACType != panelDBInfo.wACType)
									{
										DisablePanelOnConfigurationMismatch(ref p, pi, panelDBInfo);
									}
									else if (((RequestFirmwareMessage)msgLastCommand).SaveCounter || (pi.bEnabled && (invalidFirmware || !pi.bVersionOK)))
									{
										// Enabled survives only with a valid version. Invalid
										// firmware keeps InvalidFirmware; otherwise an enabled
										// panel keeps its live status and a disabled one becomes
										// Unknown.
										pi.bEnabled = pi.bEnabled && pi.bVersionOK;
										pi.tFirmware = pi.bVersionOK ? pi.tFirmware : "";
										pi.wStatus = invalidFirmware ? (byte) ePanelStatus.InvalidFirmware : pi.bEnabled ? p.Info.wStatus : (byte) ePanelStatus.Unknown;
										DB.Instance.UpdatePanel(pi);
										p.Info = pi;
									}
								}

								RaiseAnswerFirmVer(p, msgLastCommand, pi, ((RequestFirmwareMessage)msgLastCommand).SaveCounter, p.Info.iEventNum, p.Info.iFullUploadNum);
							}
							break;
						case AC215Commands.AnswerFirmwareAcknowledge:
							((DownloadDataBlockMessage)msgLastCommand).Acknowlege = (eFirmwareAck)buff[pldlen];
							if (p != null) p.Info.wStatus = (byte)ePanelStatus.Upgrade;
							RaiseAnswerFirmwareAck(p, msgLastCommand, (eFirmwareAck)buff[pldlen]);
							if (p != null && !Enum.IsDefined(typeof(eFirmwareAck), buff[pldlen]))
								NetworkBase.ReceivingUnsuitablePanelInformationMessages(p.BaseInfo, NetworkBase.eWrongUploadDataType.AnswerFirmwareAck, buff[pldlen].ToString());

							break;
						case AC215Commands.AnswerChallenge:
							if (p != null)
							{
								// The password is read from offset 13 of the frame, relative to
								// rxpos. Padding '?' characters are trimmed before the
								// comparison.
								string password = buff.GetString(rxpos + 13, 8).Trim('?');
								// A mismatch disables the panel, but the received password is
								// still passed to the PanelPassword handlers.
								if (password != itInfo.tPassword)
								{
									p.Info.bEnabled = false;
									RILCommonDebug.DBG("Invalid password");
								}
								if (p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte)ePanelStatus.Normal;
								RaisePanelPassword(p, msgLastCommand, password);
							}
							break;
						case AC215Commands.AnswerEvents:
							// The payload holds 18 status bytes, two 16-byte event records at
							// offsets 18 and 34, and their 2-byte IDs at offsets 50 and 52.
							byte[][] arrevnt = new byte[2][];
							byte[] recstatus = new byte[18];
							buff.CopyTo(pldlen, recstatus);
							byte[][] eventNums = new byte[2][];
							int modifiedEventsCount = 0;

							//VALIDATING EVENT NUMBER
							if (p != null && !(DB.Instance.GetIfPreserveEventNumberByPanel(p.Info.ID) > 0))
							{
								// Records are checked only when the panel does not preserve its
								// event number. A record that passes the default IsArrayUniform
								// test is skipped without being counted. Other records add to
								// modifiedEventsCount; 0xFF- or 0xDD-filled ones are then dropped,
								// and the rest are delivered only if ValidEventNum accepts their
								// ID.
								for (int i = 0; i < 2; i++)
								{
									eventNums[i] = new byte[2];
									// get event id
									buff.CopyTo(pldlen + 18 + 32 + (i << 1), eventNums[i]);

									byte[] temparr = new byte[16];
									//Get event
									buff.CopyTo(pldlen + 18 + (i << 4), temparr);
									if (ByteBuffer.IsArrayUniform(temparr)) continue;
									++modifiedEventsCount;
									if (ByteBuffer.IsArrayUniform(temparr, 0xFF)		//empty
										|| ByteBuffer.IsArrayUniform(temparr, 0xDD))	//strange AC215 format occurance
										continue;
									if (ValidEventNum(eventNums[i], p.Info, i == 0))
										arrevnt[i] = temparr;
								}
							}

							//INCREMENT EVENT NUMBER
							if (p != null)
							{
								if (p.Info.iFullUploadNum == 0) p.Info.wStatus = (byte)ePanelStatus.Normal;
								// The event number advances by the count of changed records.
								// Example: 100 with two changed records becomes
								// ValidEventNum(102).
								if ((modifiedEventsCount > 0) || p.SaveStatus)
								{
									int oldevnum = p.Info.iEventNum;
									if (modifiedEventsCount > 0)
									{
										p.Info.iEventNum = p.Info.ValidEventNum(p.Info.iEventNum + modifiedEventsCount);// all event numbers between old and new are skipped
										
										// The full upload ends when the event number reaches
										// iFullUploadNum or the number after it.
										if(p.Info.iFullUploadNum != 0 && (p.Info.iEventNum == p.Info.iFullUploadNum || p.Info.iEventNum == PanelInfo.ValidEventNum(p.Info.iFullUploadNum + 1, p.Info.wACType)))
											FinishFullUpload(p);
									}
									else if (p.Info.iFullUploadNum == -1)
									{
										// An iFullUploadNum of -1 with no changed records starts a
										// full upload. Example: event number 500 becomes the end
										// mark 500, and the counter jumps to 502.
										p.Info.iFullUploadNum = p.Info.iEventNum;
										p.Info.iEventNum = p.Info.iEventNum + 2;//THE ESSENCE OF FULL UPLOAD IS ABOUT TO START - THIS CODE SKIPS FIRST 2 EVENT NUMBERS TO NOTIFY START OF THE UPLOAD

										RILCommonDebug.DBG("Full upload started on panel " + p.Info.tDesc);

										p.Info.wStatus = (byte)ePanelStatus.FullUploadStarted;
										RaiseFullUploadStatus(p.Info, false);
										RaiseEventNumChanged(p, p.Info.iEventNum, p.Info.iFullUploadNum);
									}

									// Status and accepted events are raised together. When no
									// events were accepted, the status is raised only if
									// SaveStatus is set and it differs from the last saved status.
									if (arrevnt[0] != null || arrevnt[1] != null)
									{
										RaiseAnswerEvents(p, recstatus, arrevnt, oldevnum, eventNums, -1, null);
										p.StatusSaving(recstatus);
									}
									else
									{
										if (p.SaveStatus && (p.LastSavedStatus == null || !ByteBuffer.CompareArrays(p.LastSavedStatus, recstatus)))
										{
											RaiseAnswerEvents(p, recstatus, arrevnt, oldevnum, eventNums, -1, null);
											p.StatusSaving(recstatus);
										}

										// Event1 and Event2 equal zeros, we are in FW 2.24
										p.NoEvents = p.Info.iFullUploadNum <= 0;
									
										// During a full upload, an empty answer still moves the
										// event number forward by one.
										if (p.Info.iFullUploadNum > 0)
										{
											p.Info.iEventNum = p.Info.ValidEventNum(p.Info.iEventNum + 1);
											RaiseEventNumChanged(p, p.Info.iEventNum, p.Info.iFullUploadNum);
										}
									}
								}
								else
								{
									// With no changed records and no status saving, the event
									// number progresses only during a full upload.
									p.NoEvents = EventNumProgressOnFullUpload(p);
								}
							}
							break;
					}

					buff.ClearBuffer();
					ContinuePooling(true);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
				ContinuePooling(false);
			}
		}

		/// <summary>
		/// Disables the live panel and restores the database's AC type and IO board flag on it. It
		/// keeps the newly read firmware (if valid) and bootloader, clears the panel's queue and
		/// logs a panel-disabled message with the configuration-mismatch text.
		/// </summary>
		private void DisablePanelOnConfigurationMismatch(ref Panel pnl, BasePanelInfo info, BasePanelInfo panelDBInfo)
		{
			try
			{
				pnl.Info.bEnabled = false;
				pnl.Info.wStatus = (byte)ePanelStatus.Unknown;
				pnl.Info.wACType = panelDBInfo.wACType;
				pnl.Info.wIODOBoardExist = panelDBInfo.wIODOBoardExist;
				// Revert changes
				pnl.Info.tFirmware = info.bVersionOK ? info.tFirmware : "";
				pnl.Info.tBootloader = info.tBootloader;
				pnl.Info.bVersionOK = info.bVersionOK;
				pnl.Clear(true);
				DB.Instance.InsertMessageForm(
					Strings.strPanelDisabled, Strings.GetEngByName("strPanelDisabled"),
					Strings.strPanel, Strings.GetEngByName("strPanel"),
					info.tDesc, info.tDesc, info.ID,
					"",
					0, "",
					ErrorMessagesStrings.strPanel_configuration_mismatch, ErrorMessagesStrings.GetEngByName("strPanel_configuration_mismatch")
				);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// During a full upload it steps the event number by one, finishes the upload when the end
		/// mark is reached and returns false, meaning events are still expected. Otherwise it
		/// returns true.
		/// </summary>
		private bool EventNumProgressOnFullUpload(Panel pnl)
		{
			bool result = true;
			try
			{
				if (pnl.Info.iFullUploadNum > 0)
				{
					pnl.Info.iEventNum = pnl.Info.ValidEventNum(pnl.Info.iEventNum + 1);
					if(pnl.Info.iEventNum == pnl.Info.iFullUploadNum || pnl.Info.iEventNum == PanelInfo.ValidEventNum(pnl.Info.iFullUploadNum + 1, pnl.Info.wACType))
						FinishFullUpload(pnl);
					result = false;
					RaiseEventNumChanged(pnl, pnl.Info.iEventNum, pnl.Info.iFullUploadNum);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}

			return result;
		}
		/// <summary>
		/// Accepts event IDs up to 4 unconditionally; otherwise only the next expected number
		/// passes: iEventNum+1 for the first record and iEventNum+2 for the second. Example: with
		/// iEventNum 100, the first record needs 101 and the second 102, while ID 3 passes either
		/// way.
		/// </summary>
		private bool ValidEventNum(byte[] eventnum, PanelInfo pan, bool first)
		{
			int changedEventId = EventNumberFromByteArray(eventnum);
			int inc = first ? 0 : 1;
			int normcount = pan.iEventNum + inc + 1;
			int maxeventid = 4;
			if (changedEventId <= maxeventid) return true;
			if ((changedEventId > maxeventid) && (changedEventId == normcount)) return true;		// equal means panel is valid - enters if statement - 
			RILCommonDebug.DBG(pan.tDesc + "(" + pan.IdNetwork + "\\" + pan.IdHardware + ") Received wrong event number : " + changedEventId + " instead  of " + normcount);
			return false;
		}
		/// <summary>
		/// Treats the bytes as big-endian and pads them to four: a 2-byte value gets two zero bytes
		/// in front, any other length one. Example: {0x01, 0x02} becomes 00 00 01 02, which reads
		/// as 258. Returns -1 on error.
		/// </summary>
		private int EventNumberFromByteArray(byte[] evnum)
		{
			try
			{
				byte[] arr = (byte[])evnum.Clone();
				arr = arr.Length == 2 ? new byte[2].Concat(arr).ToArray() : new byte[1].Concat(arr).ToArray();
				if (BitConverter.IsLittleEndian) Array.Reverse(arr);
				return BitConverter.ToInt32(arr, 0);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			return -1;
		}
		/// <summary>
		/// Accumulates modem text in bufIn. When any expected reply appears anywhere in it,
		/// ignoring case, the buffer is cleared and ContinuePooling(true) is called; a partial
		/// reply stays buffered until the next chunk arrives.
		/// </summary>
		private void OnModemDataRead(object sender, DataReadEventArgs args)
		{
			try
			{
				bufIn.CopyFrom(args.Data);
				string strData = bufIn.GetString().Trim();

				RILCommonDebug.DBG("OnModemDataRead " + strData);

				if (strModemAnswers.Any(answer => strData.IndexOf(answer, StringComparison.CurrentCultureIgnoreCase) != -1))
				{
					bufIn.ClearBuffer();
					ContinuePooling(true);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Sends once and waits up to tmout milliseconds; success needs both the signal and
		/// bPassed. A receive fault during the wait grants one more send. A dropped connection
		/// raises NetworkFailed and returns false.
		/// </summary>
		private bool SendModem(byte[] data, int tmout = 40000)
		{
			try
			{
				areAnswer.Reset();

				int tries = 1;
				while (tries > 0)
				{
					if (!conConnection.Connected)
					{
						RaiseNetworkFailed();
						return false;
					}
					tries--;

					bReceiveFault = false;
					conConnection.SendData(data, data.Length);

					if (areAnswer.WaitOne(tmout, false) && bPassed)
					{
						return true;
					}
					if (bReceiveFault)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG("Answer receiving fault");
						}
						tries++;
					}
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			return false;
		}

		protected override int GetRetries(BaseAcProtocolMessage msg)
        {
			// One try for EnterBootloader, for firmware requests while detection runs, and for
			// panel ID 255; three tries otherwise.
			return !(msg.Command != AC215Commands.EnterBootloader && !(msg.Command == AC215Commands.RequestFirmwareVersion && FastCommand) && msg.PanelId != 255) ? 1 : 3;
        }
		private void RaisePanelPassword(Panel pnl, BaseAcProtocolMessage msg, string pass)
		{
			EventHandler<PanelPasswordEventArgs> h = PanelPassword;
			h?.Invoke(pnl, new PanelPasswordEventArgs(msg, pass));
		}
		private void RaiseModemCommandEvent(eModemStatus cmd)
		{
			EventHandler<ModemCommandEventArgs> h = ModemCommandEvent;
			h?.Invoke(this, new ModemCommandEventArgs(cmd));
		}
		/// <summary>
		/// Builds the protocol message for one stored download, looking the panel up by database ID
		/// when none is given. Data comes from database reads. An unhandled command, an unknown
		/// panel or an exception gives null.
		/// </summary>
		private BaseAcProtocolMessage CreateMessage(DownloadInfo info, Panel p = null)
		{
			try
			{
				if (p == null)
				{
					p = dctPanels.Values.FirstOrDefault(pnl => pnl.Info.ID == info.IdPanel);
				}

				if (p == null) return null;
				PanelInfo panel = p.Info;

				switch (info.eCommand)
				{
					case AC215Commands.RequestFirmwareVersion:
						return new RequestFirmwareMessage(info.ID, info.IdNetwork, panel.IdHardware, true, false);
					case AC215Commands.ChallengePassword:
						return new RequestPanelPasswordMessage(info.ID, info.IdNetwork, panel.IdHardware);
					case AC215Commands.RequestTime:
						return new RequestTimeDateMessage(info.ID, info.IdNetwork, panel.IdHardware);
					case AC215Commands.Init:
						return new InitPanelMessage(info.ID, info.IdNetwork, panel.IdHardware, true);
					case AC215Commands.StartFirmwareProgram:
						return new StartBootloaderProgramMessage(info.ID, info.IdNetwork, panel.IdHardware);
					case AC215Commands.UpdateDoorConfigurations:
						return new UpdateDoorConfigurationsMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetDoorById(info.IdRecord));

					case AC215Commands.UpdateEventFilter:
						return new UpdateEventFilterMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetFilterByIdPanel(panel.ID));
					case AC215Commands.UpdateGlobalAntipass:
						return new UpdateGlobalAntipassbackMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetReadersForCommand(info.IdPanel));
					case AC215Commands.UpdateAllHolidays:
						return new UpdateHolidaysMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetHolidaysEnabled());
					case AC215Commands.UpdateIdCodes1:
						CardInfo crd = DB.Instance.GetCardByPanel(info.IdRecord, info.IdPanel);
						// A card missing either its card slot or its user slot gets iTemp1 as its
						// card slot and is built without a reader format.
						if (crd.IdCardSlot == 0 || crd.IdUserSlot == 0)
						{
							crd.IdCardSlot = info.iTemp1;
							return new UpdateIdCodesMessage(info.ID, info.IdNetwork, panel.IdHardware, new Code(crd));
						}
						else
							return new UpdateIdCodesMessage(info.ID, info.IdNetwork, panel.IdHardware, new Code(crd, NetworkBase.ReaderFormats[(int)crd.eCardType]));
					case AC215Commands.DeleteIdCode:
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, panel.IdHardware, new Code(new CardInfo(info.iTemp1, info.ID)));
					case AC215Commands.UpdateInputsConfigurations:
						return new UpdateInputsConfigurationsMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetInputsByPanel(info.IdPanel), panel);
					case AC215Commands.UpdateInputGroups:
						return new UpdateInputsGroupsMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetInputForCommand(info.iTemp1, info.IdPanel, info.IdRecord), info.iTemp1);
					case AC215Commands.UpdateLinkConfigurations:
                        LinksPanelInfo linkPanelInfo = info.IdRecord > 0 ? DB.Instance.GetLinksPanelById(info.IdRecord) : null;
						byte wSource;
						byte eSourceType = 0;
						byte globalGroupNumber = 0;
						if (linkPanelInfo != null)
						{
							// Output-group sources below 16 are shifted up by 16, so 3 becomes 19.
							// A global-group source sends the source type as iTemp1 and its
							// wSource as the group number.
							if(linkPanelInfo.eSourceType == eLinkSorce.OUTPUT_GROUP && info.iTemp1 < 16)
								info.iTemp1 = info.iTemp1 + 16;
							wSource = linkPanelInfo.wSource;
							if (linkPanelInfo.eSourceType == eLinkSorce.GLOBAL_GROUP)
							{
								eSourceType = (byte) linkPanelInfo.eSourceType;
								info.iTemp1 = (int) linkPanelInfo.eSourceType;
								globalGroupNumber = linkPanelInfo.wSource;
							}
						}
						else
						{
							wSource = (byte)info.iTemp1;
                            //huge hack - only way to share globalgroup numbers
                            if (info.IdRecord < 0)
                            {
                                globalGroupNumber = (byte)-info.IdRecord;
                            }
						}
						return new UpdateLinksConfigurationsMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetLinksPanelCountBySource(info.IdPanel, wSource, eSourceType), (byte)info.iTemp1, globalGroupNumber);
					case AC215Commands.UpdateLinkGroups:
						return new UpdateOutputsGroupsMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetOutputForCommand(info.iTemp1, info.IdPanel, info.IdRecord), info.iTemp1);
					case AC215Commands.UpdatePanelConfiguration:
						DoorInfo[] ds = DB.Instance.GetDoorsByPanel(info.IdPanel);
						byte interlock = 0;
						// Interlock bitmask built from the first eight doors. Example: doors 0 and
						// 2 interlocked give 0b101 = 5.
						for (int i = 0; i < 8 && i < ds.Length; i++)
							interlock |= (byte)(ds[i].bInterlock ? (1 << i) : 0);
						ReaderInfo[] rdrs = DB.Instance.GetReadersByPanel(info.IdPanel);
						// The panel settings for this message are re-read from the database rather
						// than taken from the live panel.
						panel = (PanelInfo)DB.Instance.GetPanelsById(panel.ID);
						DoorAntip[] arradt = new DoorAntip[rdrs.Length];
						for (int i = 0; i < rdrs.Length; i++)
							arradt[i] = new DoorAntip(rdrs[i].bAntipassEnabled, panel.bAntipassSoft, panel.IdTimezoneAntipass);

                        // create time span distance to 1-1-0001
						return new UpdatePanelConfigurationsMessage(
                            info.ID, 
                            info.IdNetwork, 
                            panel.IdHardware, 
                            interlock, 
                            panel.wEventFilter > 0, 
                            arradt, 
                            panel.wUSBAlarmRange, 
                            panel.iTimeZoneLocation, 
                            panel.bDayLight, 
                            panel.bPTZpresetCamera1, 
                            panel.bPTZpresetCamera2, 
                            panel.dtCommunicationTimeout - new DateTime()
                        );
                    case AC215Commands.UpdateReader:
						return new FullUpdateReaderMessage(info.ID, info.IdNetwork, panel.IdHardware, DB.Instance.GetReaderById(info.IdRecord), panel.wACType);
					case AC215Commands.UpdateTimezone:
						TimezoneInfo tmz = DB.Instance.GetTimezoneById(info.IdRecord);
						// A timezone the database returns with ID 0 is given the requested record
						// ID.
						if (tmz.ID == 0) tmz.ID = info.IdRecord;
						bool ac215 = PanelInfo.Is215((int)panel.wACType);
						return new UpdateTimezonesMessage(info.ID, info.IdNetwork, panel.IdHardware, tmz, info.iTemp1, ac215);
					case AC215Commands.DeleteUserSlot:
						EmployeeInfo emptmp = DB.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
						// Just clear user if slot was not assigned to it.
						if (emptmp.iEmpSlot == 0)
						{
							return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, panel.IdHardware, new UserInfo((ushort)info.iTemp1));
						}
						else
						{
							emptmp.iCounter = DB.Instance.GetUserCounterForDownload(info.IdPanel, info.IdRecord);
							return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, panel.IdHardware, new UserInfo(emptmp, info.IdPanel));
						}
					case AC215Commands.ClearUserSlot:
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, panel.IdHardware, new UserInfo((ushort)info.iTemp1));
					case AC215Commands.UpdateIP:
						return new UpdateNetworkModemMessage(info.ID, info.IdNetwork, panel.IdHardware, itInfo.tPassword);
					case AC215Commands.DeleteUsersSlots:
						IEnumerable<EmployeeInfo> emps = DB.Instance.GetEmployeesByDownloadId(Info.ID, info.IdPanel);
						foreach (EmployeeInfo emp in emps)
						{
							emp.iCounter = DB.Instance.GetUserCounterForDownload(info.IdPanel, info.IdRecord);
						}
						List<UserInfo> lstUsrs = emps.Select(t => new UserInfo(t, info.IdPanel)).ToList();
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, panel.IdHardware, lstUsrs);
					case AC215Commands.ClearUsersSlots:
						List<UserInfo> lstUsrs2 = info.MassIds.Select(t => new UserInfo((ushort)t)).ToList();
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, panel.IdHardware, lstUsrs2);
					case AC215Commands.UpdateIdCodes4:
						CardInfo[] crds = DB.Instance.GetCardsByDownloadId(Info.ID, info.IdPanel);
						Code[] codes = crds.Select(crd => new Code(crd, NetworkBase.ReaderFormats[(int)crd.eCardType])).ToArray();
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, panel.IdHardware, codes);
					case AC215Commands.DeleteIdCodes:
						Code[] codes2 = info.MassIds.Select(crd => new Code(new CardInfo(crd, info.ID))).ToArray();
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, panel.IdHardware, codes2);
					case AC215Commands.RequestUserProperties:
						int id = DB.Instance.GetSlotUserById(info.IdRecord, info.IdPanel);
						// A user with no slot on this panel gives null, so nothing is queued.
						return id > 0 ? new RequestUsersStatusMessage(info.ID, info.IdNetwork, panel.IdHardware, new[] { id }, true) : null;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
			return null;
		}
		/// <summary>
		/// Indexes this network's panels by database ID, groups downloads by command and builds one
		/// message per download. Card batches (UpdateIdCodes4) and user batches (DeleteUsersSlots)
		/// are fetched with one database call per panel. Downloads for panels not on this network
		/// are skipped. A failure outside the per-item handlers returns null.
		/// </summary>
		private BaseAcProtocolMessage[] CreateMessages(DownloadInfo[] infos)
		{
			List<BaseAcProtocolMessage> lstAcMsg = new List<BaseAcProtocolMessage>();
			try
			{
				if (infos != null && infos.Length != 0)
				{
					Dictionary<int, Panel> dctPnlsMassUpd = new Dictionary<int, Panel>();
					foreach (Panel pnl in dctPanels.Values)
					{
						if (!dctPnlsMassUpd.ContainsKey(pnl.Info.ID))
							dctPnlsMassUpd[pnl.Info.ID] = pnl;
					}
					Dictionary<AC215Commands, DownloadInfo[]> dctGrps = infos.GroupBy(d => d.eCommand).ToDictionary(k => k.Key, v => v.ToArray());

					foreach (KeyValuePair<AC215Commands, DownloadInfo[]> kvp in dctGrps)
					{
						switch (kvp.Key)
						{
							case AC215Commands.UpdateIdCodes4:
								foreach (IGrouping<int, DownloadInfo> dlps in kvp.Value.GroupBy(d => d.IdPanel))
								{
									if (!dctPnlsMassUpd.ContainsKey(dlps.Key)) continue;
									try
									{
										int[] Ids = dlps.Select(d => d.ID).ToArray();
										Dictionary<int, Dictionary<int, CardInfo>> iddicts = DB.Instance.GetCardsByPanelDownloadIds(Ids, dlps.Key);
										foreach (KeyValuePair<int, Dictionary<int, CardInfo>> iddict in iddicts)
										{
											try
											{
												if (iddict.Value != null && iddict.Value.Count > 0)	//check if this is null
												{
													Code[] codes = iddict.Value.Select(t => new Code(t.Value,
														    NetworkBase.ReaderFormats[(int)t.Value.eCardType]))
														.ToArray();
													UpdateIdCodesMessage msg = new UpdateIdCodesMessage(iddict.Key,
														dctPnlsMassUpd[dlps.Key].Info.IdNetwork,
														dctPnlsMassUpd[dlps.Key].Info.IdHardware, codes);
													if (msg != null) lstAcMsg.Add(msg);
												}
											}
											catch (KeyNotFoundException e)
											{
												Exception ex = new Exception($"Key {iddict.Key} doesn't exist for Cards formats", e.InnerException);
												RILCommonDebug.ErrorLog(ex, true);
											}
											catch (Exception ex)
											{
												RILCommonDebug.ErrorLog(ex, true);
											}
										}
									}
									catch (Exception ex)
									{
										RILCommonDebug.ErrorLog(ex, true);
									}
								}
								break;
							case AC215Commands.DeleteUsersSlots:
								foreach (IGrouping<int, DownloadInfo> dlps in kvp.Value.GroupBy(d => d.IdPanel))
								{
									try
									{
										if (!dctPnlsMassUpd.ContainsKey(dlps.Key)) continue;
										int[] Ids = dlps.Select(d => d.ID).ToArray();
										Dictionary<int, Dictionary<int, EmployeeInfo>> iddicts = DB.Instance.GetEmployeesByPanelDownloadIds(Ids, dlps.Key);
										foreach (KeyValuePair<int, Dictionary<int, EmployeeInfo>> iddict in iddicts)
										{
											try
											{
												if (iddict.Value != null && iddict.Value.Count > 0)
												{
													List<UserInfo> lstUsrs = iddict.Value.Select(t => new UserInfo(t.Value, dlps.Key)).ToList();
													UpdateUserPropertiesMessage msg = new UpdateUserPropertiesMessage(iddict.Key, dctPnlsMassUpd[dlps.Key].Info.IdNetwork, dctPnlsMassUpd[dlps.Key].Info.IdHardware, lstUsrs);
													if (msg != null) lstAcMsg.Add(msg);
												}
											}
											catch (KeyNotFoundException e)
											{
												Exception ex = new Exception($"Key {iddict.Key} doesn't exist for Users formats", e.InnerException);
												RILCommonDebug.ErrorLog(ex, true);
											}
											catch (Exception ex)
											{
												RILCommonDebug.ErrorLog(ex, true);
											}
										}
									}
									catch (Exception ex)
									{
										RILCommonDebug.ErrorLog(ex, true);
									}
								}
								break;
							default:
								foreach (DownloadInfo info in kvp.Value)
								{
									try
									{
										if (!dctPnlsMassUpd.ContainsKey(info.IdPanel)) continue;
										BaseAcProtocolMessage msg = CreateMessage(info, dctPnlsMassUpd[info.IdPanel]);
										if (msg != null)
											lstAcMsg.Add(msg);
									}
									catch (Exception ex)
									{
										RILCommonDebug.ErrorLog(ex, true);
									}
								}
								break;
						}
					}
				}
				return lstAcMsg.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Normal when the network is enabled and no enabled panel has failed. Otherwise
		/// ErrorNotUsed when the failed count equals the panel count, and Error if not. Example:
		/// three panels with one failed give Error, while an enabled network with no panels is
		/// Normal.
		/// </summary>
		protected override void CheckPanelStatuses()
		{
			try
			{
				iFailedPanels = dctPanels.Values.Count(pnl => pnl.Failed && pnl.Info.bEnabled);
				if (iFailedPanels == 0 && Info.bEnabled)
				{
					Info.wStatus = (byte)eNetworkStatus.Normal;
				}
				else
				{
					Info.wStatus = iFailedPanels == dctPanels.Count ? (byte)eNetworkStatus.ErrorNotUsed : (byte)eNetworkStatus.Error;
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		protected override bool HasPanel(int id)
		{
			return dctPanels.ContainsKey(id);
		}
		protected override void DownloadsFromDatabase()
		{
			try
			{
				// Only enabled panels with an empty queue are refilled.
				foreach (Panel pnl in dctPanels.Values.Where(p => p.Info.bEnabled && p.Count() == 0))
				{
					DownloadsFromDatabaseByPanel(pnl);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}

		/// <summary>
		/// Acts only on disable. It sets the disconnected status, clears ManualModem and empties
		/// both network queues, taking the buffer lock inside the queue lock. It then resets every
		/// panel's timeouts and queue, hangs up a connected modem, stops polling and closes the
		/// connection.
		/// </summary>
		protected override void OnEnabledChanged(object sender, EventArgs args)
		{
			try
			{
				base.OnEnabledChanged(sender, args);

				if (Enabled) return;

				SetNetworkDisconnected();

				ManualModem = false;

				lock (objQueueLock)
				{
					lock (objBufferLock)
					{
						lstBufferMessages.Clear();
					}
					lstMessages.Clear();
				}
				try
				{
					lock (objDictonaryLock)
					{
						foreach (Panel pan in Panels)
						{
							pan.Timeouts = 0;
							pan.Clear(false);
						}
					}
				}
				catch (Exception EX)
				{
					RILCommonDebug.ErrorLog(EX, true);
				}
				if (Connected && IsModemNetwork) DisconnectModem();
				StopPooling(false);
				CloseConnection();
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		protected override void OnChangingInfo(NetworkInfo oldinfo)
		{
			try
			{
				// A change of type, COM port, port or speed closes the connection, so the next
				// attempt uses the new settings. Switching to or from modem moves the timer
				// subscription.
				if ((oldinfo.wType != itInfo.wType) || (oldinfo.iComPort != itInfo.iComPort) ||
				    (oldinfo.iPort != itInfo.iPort) || (oldinfo.iSpeed != itInfo.iSpeed))
				{
					ManualModem = false;

					if (oldinfo.wType != itInfo.wType)
					{
						if (oldinfo.IsModemNetwork)
							MainEngine.Instance.TimerTick -= OnMainTimerTick;
						else if (IsModemNetwork)
							MainEngine.Instance.TimerTick += OnMainTimerTick;
					}
					CloseConnection();
				}

				base.OnChangingInfo(oldinfo);
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
		/// <summary>
		/// Init and post-upgrade firmware requests wait 40 seconds; everything else uses
		/// REQUEST_TIMEOUT.
		/// </summary>
		protected override int GetMessageTimeout(BaseAcProtocolMessage msg)
		{
			switch (msg.Command)
			{
				case AC215Commands.Init: return 40000;
				case AC215Commands.RequestFirmwareVersion: return ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade ? 40000 : REQUEST_TIMEOUT;
			}
			return REQUEST_TIMEOUT;
		}
		internal override void ClearPanelsMessages()
		{
			try
			{
				foreach (Panel pnl in dctPanels.Values)
				{
					pnl.Clear(false);
				}
			}
			catch (Exception EX)
			{
				RILCommonDebug.ErrorLog(EX, true);
			}
		}
	}
}
