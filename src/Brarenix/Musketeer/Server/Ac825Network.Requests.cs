/*
 * Queues AC825 protocol messages for this network's panels and builds the reply a panel gets for a
 * configuration-mode card or keypad event. Most request methods call MoveFromBuffer before
 * AddMessage. Panels are looked up in dctPanels by hardware id; time, configuration-mode and clock
 * messages always target the Ac825PanelInfo.IdHardware825 entry. UpdateTimeDate records
 * dLastTimeUpdate, which AddUpdateTime reads to throttle automatic time updates.
 * EventAcknowledgeMessage fills the reply from the database, reader antipassback state and the
 * shared car parking counters. Start launches the polling loop once, guarded by cts.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Collections.Concurrent;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using FirmwareProgrammingMessage = Brarenix.Musketeer.Server.Messages.Protocol825.FirmwareProgrammingMessage;
using InputManualMessage = Brarenix.Musketeer.Server.Messages.Protocol825.InputManualMessage;
using OutputManualMessage = Brarenix.Musketeer.Server.Messages.Protocol825.OutputManualMessage;
using RequestTimeDateMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestTimeDateMessage;
using RequestUsersStatusMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestUsersStatusMessage;
using SendSpecialRequestsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.SendSpecialRequestsMessage;
using SounderManualMessage = Brarenix.Musketeer.Server.Messages.Protocol825.SounderManualMessage;
using UpdateTimeDateMessage = Brarenix.Musketeer.Server.Messages.Protocol825.UpdateTimeDateMessage;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages;
using System.Threading;
using System.Threading.Tasks;

namespace Brarenix.Musketeer.Server
{
	internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
	{
		/// <summary>
		/// Maps the manual type to its protocol message and returns AddMessage's result; an unknown
		/// type queues nothing and returns false.
		/// </summary>
		public override bool AddManualOperation(ManualOperaionInfo manual, int pnlid)
		{
			RILCommonDebug.DBG("osdpadd manual operation message");
			MoveFromBuffer();

			switch ((eManual)manual.ManualType)
			{
				case eManual.Input:
					return AddMessage(new InputManualMessage(0, Info.ID, pnlid, manual));
				case eManual.Ouput:
					return AddMessage(new OutputManualMessage(0, Info.ID, pnlid, manual));
				case eManual.Reader:
					return AddMessage(new ReaderManual825Message(0, Info.ID, pnlid, manual));
				case eManual.Sounder:
					return AddMessage(new SounderManualMessage(0, Info.ID, manual, pnlid));
				case eManual.Forgive:
					// Forgive needs the panel's database ID, not its hardware id, to resolve the
					// user's slot; only the first entry of arrId is sent.
					int IdPanel = DB.Instance.GetPanelByHardware(Info.ID, pnlid).ID;
					manual.iUserSlot = SlotDB.Instance.GetSlotUserById(manual.UserID, IdPanel);
					return AddMessage(new Forgive825AntipassbackMessage(0, Info.ID, pnlid, manual.iType, manual.arrId[0], manual.iUserSlot));
				case eManual.SpecialRequests:
					// The double-panel flag selects the panel type in the request: PP825 when set,
					// otherwise PCU902L.
					return AddMessage(new SendSpecialRequestsMessage(0, Info.ID, pnlid, false, dctPanels[pnlid].Info.bDoublePanel ? PanelType.PP825 : PanelType.PCU902L, true));
				default:
					return false;
			}
		}

		public override bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb)
		{
			RILCommonDebug.DBG("osdpadd request user status ");
			MoveFromBuffer(pnlid);
			return AddMessage(new RequestUsersStatusMessage(0, Info.ID, usrs, savetodb, pnlid));
		}

		public override bool AddUpdateTime(int pnlid, bool automatic)
		{
			// Automatic requests are dropped within one minute of the last UpdateTimeDate; e.g.
			// last update 10:00:00, automatic call at 10:00:40 gives 40 s < 1 min, so false is
			// returned.
			if (automatic && DateTime.Now - dLastTimeUpdate < new TimeSpan(0, 1, 0) )
				return false;
			RILCommonDebug.DBG("osdpadd update time");
			if ( !dctPanels.ContainsKey(pnlid)) return false;
			// pnlid is only checked for presence; the message always goes to the IdHardware825
			// panel with that panel's clock offset.
			return AddMessage(new UpdateTimeDateMessage(0, Info.ID, Ac825PanelInfo.IdHardware825, PanelClockOffset(dctPanels[(int)Ac825PanelInfo.IdHardware825].Info), automatic));
		}

		public override bool AddRequestTime(int pnlid)
		{
			RILCommonDebug.DBG("osdpadd request time");
			MoveFromBuffer(pnlid);
			return AddMessage(new RequestTimeDateMessage(0, Info.ID, pnlid));
		}

		public override void AddConfigurationModeAC825(bool conf)
		{
			// While the panel is in SD configuration mode, requests to leave configuration mode
			// are ignored; requests to enter still continue.
			if (dctPanels[(int)Ac825PanelInfo.IdHardware825].ConfigurationModeSD && !conf)
				return;
			// Nothing is queued unless configuration mode is enabled globally and the panel is
			// enabled, version-checked and not reported as off.
			if (MainEngine.Instance.ConfigurationModeEnable &&  dctPanels[(int)Ac825PanelInfo.IdHardware825].Info.bEnabled &&  dctPanels[(int)Ac825PanelInfo.IdHardware825].Info.bVersionOK &&
					(dctPanels[(int)Ac825PanelInfo.IdHardware825].Info.wStatus != (int)eHardwareStatus.eHardwareOff))
				AddMessage(new ConfigurationModeAC825Message(0, Info.ID, Ac825PanelInfo.IdHardware825, conf));
		}

		/// <summary>
		/// Returns a default reply unless the event is a configuration-mode card or keypad event
		/// with a resolved user holding a slot; any exception is logged and the reply built so far
		/// is returned.
		/// </summary>
		public UpdateUserDataAndPanelConfigurationMessage EventAcknowledgeMessage(Ac825Panel pan, byte[] evnt, Ac825ByteBuffer buff, int pos, ref EventPanelInfo evnt_pnl)
		{
			// Event byte 7 is shifted down by 33 when above 32, otherwise 0; e.g. 40 gives 7, and
			// 20 gives 0.
			byte by = (byte)(evnt[7] > 32 ? evnt[7] - 33 : 0);
			//Load default message
			UpdateUserDataAndPanelConfigurationMessage update = new UpdateUserDataAndPanelConfigurationMessage(buff[pos + 9 + (buff.bEventByffer ? 6 : 0)], Info.ID, (int)Ac825PanelInfo.IdHardware825, pan.Info.IdHardware, by);
			try
			{
                if (!EventPanelInfo.IsConfigurationModeEvent(evnt[5]))
                    return update;

                // evnt_pnl is replaced only on this path, so the caller's value is untouched for
                // other events.
                evnt_pnl = new EventPanelInfo();
                EmployeeInfo emp_info = null;
                ReaderInfo reader = null;
                DoorInfo door = null;
                CardInfo card = null;
                reader = (ReaderInfo)DB.Instance.EventLocation(evnt[7], pan.BaseInfo, ref evnt_pnl);
                evnt_pnl.iEventType = evnt[5];
                evnt_pnl.dtEventReal = MainEngine.EventDate(evnt, pan.BaseInfo);

                switch ((eEventCategory)evnt_pnl.iEventType)
                {
                    case eEventCategory.Card:
                    case eEventCategory.CardMIFARE:
                        emp_info = MainEngine.UserIDByCard(ref evnt_pnl, evnt, pan.BaseInfo, evnt[9] == 0, ref card);
                        // The employee is kept only if the card exists, is linked to an employee,
                        // is enabled, and the employee's access group is not the automatic group.
                        if (!(card != null && card.IdEmpNum != 0 && emp_info.UserAccGrp.ID != BaseEntities.iAUTO_GROUP && card.wStatus == (int)eUserStatus.Enabled))
                            emp_info = null;
                        // Card and site codes are copied only when the card code is non-negative.
                        if (card != null && card.iCardCode >= 0)
                        {
                            evnt_pnl.iCardCode = card.iCardCode;
                            evnt_pnl.iSiteCode = card.iSiteCode;
                        }
                        MainEngine.EventAccessCardCredentialType(evnt_pnl, card, emp_info); 
                        break;
                    case eEventCategory.Keypad:
                        string pincode = MainEngine.PINCode(evnt, pan.BaseInfo);
                        if (!string.IsNullOrEmpty(pincode))
                        {
                            emp_info = MainEngine.GetEmployeeByPINOrDuress(pincode);
                            // A matched PIN shows the user's description with the PIN label;
                            // otherwise the label and the raw PIN are shown.
                            evnt_pnl.tFullName = emp_info?.ID > 0 ?  emp_info.tDesc + " (" + Strings.strPINCode + ")" : Strings.strPINCode + ": " + pincode;
                        }
                        break;					
                    default:
                        return update;
                }

                if (emp_info != null && emp_info.ID > 0)
                {
                    // The user is reloaded for this panel so that iEmpSlot is this panel's slot; a
                    // slot of 0 leaves the default reply.
                    emp_info = DB.Instance.GetUserByPanel(emp_info.ID, pan.Info.ID);

                    evnt_pnl.IdEmpNum = emp_info.ID;
                    if (emp_info.iEmpSlot > 0)
					{
						evnt_pnl.IdEmpSlot = emp_info.iEmpSlot;
                        door = DB.Instance.GetDoorById(reader.IdDoor);
						// Links are looked up by source id, which is the reader number plus the
						// ACReader hardware type value.
						LinksPanelInfo[] LinksInputs = DB.Instance.GetLinksPanelBySource(pan.Info.ID, (byte)(reader.wReader + (byte)eHardwareType.ACReader));

						evnt_pnl.IdEmpSlot = emp_info.iEmpSlot;
						byte[] interlockDoor = DB.Instance.GetDoorsByPanel(pan.Info.ID).Where(d => d.bInterlock).Select(d => (byte)d.wDoorNumber).ToArray();
						byte[] antipassInReaders = DB.Instance.GetReadersByPanel(pan.Info.ID).Where(r => r.bAntipassEnabled).Select(r => (byte)r.wReader).ToArray();
						BasePanelInfo master = DB.Instance.GetPanelsById(pan.Info.ID);
						byte bGlobalApbResault = (byte)0;
						// Global antipassback result is 0 for none, 1 for hard and 2 for soft; it
						// is set only for events later than MainEngine.UP_TIME after the panel
						// timespan, where the slot is blocked at this reader.
						if (evnt_pnl.dtEventReal - new TimeSpan(pan.BaseInfo.lTimespanTicks) > MainEngine.UP_TIME)
						if (pan.IsSlotBlocked(emp_info.iEmpSlot, reader.wReader))
						{
								// Reader numbers are 1-based, so reader n is at index n-1.
								GlobalAntipReaderInfo rdrInfo = DB.Instance.GetReadersForCommand(pan.Info.ID)[reader.wReader - 1];
								if (rdrInfo != null)
									bGlobalApbResault = (byte)(rdrInfo.bSoft ? (byte)2 : (byte)1);
						}
						// A card slot of 0 is sent when no card was read.
						int iSlotCard = card == null ? 0 : SlotDB.Instance.GetSlotCardById(card.ID, pan.Info.ID);
						update = new UpdateUserDataAndPanelConfigurationMessage(buff[pos + 9 + (buff.bEventByffer ? 6 : 0)], Info.ID, (int)Ac825PanelInfo.IdHardware825, emp_info, reader, door, interlockDoor, master, bGlobalApbResault, CarParkingStatusPerreaderAndUser(reader, emp_info), LinksInputs, iSlotCard);
                    }
                }
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
            return update;
		}

		/// <summary>
		/// Scans parking areas for one containing the reader, counts an entry and reports whether
		/// the area, or the user's parking subgroup, is full; it returns false when no area matches
		/// or on error.
		/// </summary>
		private bool CarParkingStatusPerreaderAndUser(ReaderInfo reader, EmployeeInfo emp)
		{
            try
            {
                var dicCarParking = MainEngine.Instance.GetarParkingDic();
                // Counters live in MainEngine's shared dictionary, so each entry event changes
                // them for all later callers.
                foreach (var acAreaInfo in dicCarParking.Values)
                {
                    var readerNumInAreaCarParking = acAreaInfo.AreaReaders.FirstOrDefault(r => r.IdReader == reader.ID);
                    if (readerNumInAreaCarParking != null)
                    {
                        if (!acAreaInfo.bCarParkingByGroup)
                        {
                            if (!readerNumInAreaCarParking.bExit)
                            {
                                // Entry readers add one, capped at the maximum; exit readers
                                // change nothing here. E.g. max 10, current 9: an entry gives 10,
                                // so true is returned.
                                acAreaInfo.iCarParkingCurrCounter++;
                                if (acAreaInfo.iCarParkingCurrCounter > acAreaInfo.iCarParkingMaxCounter)
                                {
                                    acAreaInfo.iCarParkingCurrCounter = acAreaInfo.iCarParkingMaxCounter;
                                }
                            }
                            return (acAreaInfo.iCarParkingCurrCounter >= acAreaInfo.iCarParkingMaxCounter);
                        }
                        else if (emp != null)
                        {
                            // In group mode the employee's parking subgroup is used; with no
                            // employee or no matching subgroup, the scan goes on to the next area.
                            var subGroupCarParking = acAreaInfo.UserGroupCarParkings.FirstOrDefault(g => g.ID == emp.wParkingSubGroup);
                            if (subGroupCarParking != null)
                            {
                                if (!readerNumInAreaCarParking.bExit)
                                {
                                    subGroupCarParking.iCarParkingCurrCount++;
                                    if (subGroupCarParking.iCarParkingCurrCount > subGroupCarParking.iCarParkingMaxCount)
                                    {
                                        subGroupCarParking.iCarParkingCurrCount = subGroupCarParking.iCarParkingMaxCount;
                                    }
                                }
                                return (subGroupCarParking.iCarParkingCurrCount >= subGroupCarParking.iCarParkingMaxCount);
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);

            }
            return false;

        }

        bool GlobalAntipSlotInfo(ReaderInfo reader, int IdEmpNum, BasePanelInfo baspan)
        {

			var lstGlobalAntipUserSlot = DB.Instance.CheckGlobalAnitpassback(reader.ID, IdEmpNum);
			// True only when a record for this reader and employee matches reader number, panel
			// hardware id and this network's id, and is marked blocked.
			return lstGlobalAntipUserSlot.Any(g => g.ReaderNum == reader.wReader && g.PanelIdHardware == baspan.IdHardware && g.NetworkId == Info.ID && g.Blocked ==1);
			
		}

		public bool AddStartFullUpload(int pnlid)
		{
			RILCommonDebug.DBG("osdpadd start full upload");
			MoveFromBuffer(pnlid);
			// Passes -1 as the start value, where the overload taking from passes the caller's
			// value.
			return AddMessage(new GetFullUploadMessage(0, Info.ID, -1, pnlid));
		}

		public bool AddStartFullUpload(DateTime dt, int pnlid)
		{
			RILCommonDebug.DBG("osdpadd start full upload");
			MoveFromBuffer(pnlid);
			return AddMessage(new FullUploadMessage(0, Info.ID, dt, pnlid));
		}

		public bool AddStartFullUpload(int from, int pnlid)
		{
			RILCommonDebug.DBG("osdpadd start full upload");
			MoveFromBuffer(pnlid);
			return AddMessage(new GetFullUploadMessage(0, Info.ID, from, pnlid));
		}

		public override bool AddFirmwareUpgrade(int pnlid, string firmware)
		{
			RILCommonDebug.DBG("osdpadd FW upgrade");
			MoveFromBuffer(pnlid);
			// The panel's configuration mode status is reset to -1 before the firmware message is
			// queued.
			dctPanels[pnlid].ConfigurationModePanelStatus = -1;
			return AddMessage(new FirmwareProgrammingMessage(0, Info.ID, firmware, pnlid));
		}

		public override bool AddFirmwareUpgradeExtensions(int pnlid, string firmware, int[] extIds, string frmwareVersion)
		{
			RILCommonDebug.DBG("osdp add FW upgrade of extensions");
			MoveFromBuffer(pnlid);
			return AddMessage(new FullDownloadHEXfileAC825Extensions(0, Info.ID, firmware, pnlid, extIds, frmwareVersion));			
		}

		public override void AddGlobalAntipass(GlobalAntipUserSlotInfo info)
		{
			try
			{
				RILCommonDebug.DBG("osdpadd global antipass");
				// Pushed straight onto the panel's queue rather than through AddMessage; an
				// unknown panel id is ignored.
				MoveFromBuffer(info.PanelIdHardware);
				if (dctPanels.ContainsKey(info.PanelIdHardware)) 
                    dctPanels[info.PanelIdHardware].PushGlobalAntipass(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public override void UpdatePanel(BasePanelInfo info)
		{
			try
			{
				RILCommonDebug.DBG("osdpupdate panel");
				if (info == null) return;
				// The panel update is buffered and moved out while the buffer lock is held.
				lock (objPanelBufferLock)
				{
					RILCommonDebug.DBG("UpdatePanel " + Standards.ToString(info, 0));
					lstPanelBuffer.Add(new UpdatePanelMessage(info));
					MoveFromBuffer();
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public override void UpdateTimeDate()
		{
			try
			{
				lock (objDictonaryLock)
				{
					Ac825Panel pan;
					// With no IdHardware825 panel, the method returns before dLastTimeUpdate is
					// set.
					if (!dctPanels.TryGetValue((int)Ac825PanelInfo.IdHardware825, out pan)) return;
					if (pan.PanelReadyForDownload())
					{
						//232 + day-light saving time
						UpdateTimeDateMessage msg = new UpdateTimeDateMessage(0, Info.ID, Ac825PanelInfo.IdHardware825, PanelClockOffset(pan.Info), true);
						pan.Push(msg);
					}
					// The timestamp is set even when the panel was not ready, so automatic
					// AddUpdateTime calls in the next minute are still refused.
					dLastTimeUpdate = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public override string GetStatus()
		{
			try
			{
				RILCommonDebug.DBG("osdpget status");
				// Adds connection and listener state to the base status, separated by "\n\r";
				// "ERROR" is returned on exception.
				StringBuilder sb = new StringBuilder(base.GetStatus());
				if (conConnection != null)
					sb.AppendFormat("conConnection.Connected={0}\n\r", conConnection.Connected);
				if (plsReceiveConnection != null)
				{
					sb.AppendFormat("plsReceiveConnection.Connected={0}\n\r", plsReceiveConnection.Connected);
					sb.AppendFormat("plsReceiveConnection.IsListen={0}\n\r", plsReceiveConnection.IsListen);
					sb.AppendFormat("plsReceiveConnection.Port={0}\n\r", plsReceiveConnection.Port);
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				return "ERROR";
			}
		}

		/// <summary>
		/// Non-null once polling has started; Start reads and sets it under objLockPool, so only
		/// the first call creates it.
		/// </summary>
		private CancellationTokenSource cts { get; set; }

		#region Polling

		/// <summary>
		/// Start polling
		/// </summary>
		private void Start()
		{
			lock (objLockPool)
			{
				if (cts != null) return;
				cts = new CancellationTokenSource();
			}
			RILCommonDebug.DBG(string.Format("Starting Network {0}, {1} ...", Info.ID, Info.tDesc));

			// The polling work runs in the background and is not awaited; Start returns at once.
			Task.Run(() => RunNetworkWork(cts.Token), cts.Token).ConfigureAwait(false);
	  }
	  #endregion
   }
}
