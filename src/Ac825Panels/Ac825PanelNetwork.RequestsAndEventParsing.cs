/*
 * Turns server requests into AC825 protocol messages for this network's queue, and parses raw
 * panel events into InitMessage replies. Most Add* methods first process pending panel messages,
 * either generally or for one id, then build one message and pass it to AddMessage. AddMessages
 * converts download records through Downloads and can switch configuration mode on through
 * AddConfigurationModeAC825 when a stop has been requested. ParseEvent resolves the employee
 * behind access and PIN events. When that employee has a slot, it gathers door, interlock,
 * antipassback, panel and car-park data into a fuller reply. IsCarParkFull reads and changes the
 * area counters held by the PanelEventHandler instance.
 */
using System;
using System.Linq;
using System.Net.Sockets;

using AccessControlNetworks;
using AckMessages;
using App.Access.Init;
using App.Access.TimeSync;
using FlagCommands;
using PanelEvents;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using TicketCommands;

namespace Ac825Panels
{
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        /// <summary>
        /// Returns true only when the base queue accepted every message built from the list. Null
        /// or empty input returns false without touching the queue.
        /// </summary>
        public override bool AddMessages(DownloadInfo[] messageList)
        {
            if (messageList != null && messageList.Any())
            {
                ProcessPanelMessages();
                RILCommonDebug.DBG("RSLComTCP.AddMessages: messageList : " + messageList.Length);
                BaseAc825ProtocolMessage[] createdMsg = Downloads(messageList);
                RILCommonDebug.DBG("RSLComTCP.AddMessages - createdMsg : " + createdMsg.Length);
                // If a stop has been requested and at least one message was built, the
                // configuration flag is set and its SetFlag message is requested before the
                // downloads are handed to the base queue.
                if (PanelEventHandler.GetInstance().GetStopRequested() && createdMsg != null && createdMsg.Length>0)
                {
                    configurationModeActive = true;
                    AddConfigurationModeAC825(true);
                }
                BaseAc825ProtocolMessage[] notAdded = base.AddMessages(createdMsg);
                RILCommonDebug.DBG("RSLComTCP.AddMessages: notAdded : " + notAdded.Length);
                return notAdded.Length == 0;
            }
            return false;

        }

        /// <summary>
        /// Only the 825 hardware id is handled, and any other id returns false. Passing original
        /// selects Packet2 and anything else selects Packet1, while the command code is derived
        /// from the panel type.
        /// </summary>
        public override bool AddFirmwareRequest(int id, bool original, eACType panelType)
        {
            if (id == Ac825PanelInfo.IdHardware825)
            {
                RILCommonDebug.DBG("Hardware id is  (825) Firmware upload request with parameters:");
                ProcessPanelMessages();
                Ac825PanelNetwork _this = this;
                var messages = new Ac825ControlMessage(0, Info.ID, id, false, false, true, false, false);
                messages.SetChannelMode(original ? ChannelMode.Packet2 : ChannelMode.Packet1);
                messages.SetCommandCode(ToCommandCode(panelType));
                return _this.AddMessage(messages);
            }
            return false;
        }

        /// <summary>
        /// Like the firmware request, this accepts only the 825 hardware id and queues a ticket
        /// settings message for it.
        /// </summary>
        public override bool AddSearchExtensionManualRequset(int id)
        {
            if (id == Ac825PanelInfo.IdHardware825)
            {
                RILCommonDebug.DBG("Hardware id is  (825) AddSearchExtensionManualRequset parameters:");
                ProcessPanelMessages();
                return AddMessage(new TicketSettingsMessage(0, Info.ID, id));
            }
            return false;

        }

        /// <summary>
        /// Returns false when no panel matches the id. Otherwise each reader position i is marked
        /// true when the area lists that reader with bExit set.
        /// </summary>
        public override bool AddFullAreaMessage(int id, byte indReader, bool willBeOpened, AccAreaInfo airInfo)
        {
            RILCommonDebug.DBG("Hardware id is  (825) AddFullAreaMessage");
            ProcessPanelMessages();
            var i = 0;
            var readersExitStatus = new bool[10];
            var pnl = this[id];
            if (pnl == null)
                return false;

            // For example, panel readers with IDs 5 and 7, where the area lists reader 7 as an
            // exit, give [false, true, false, ...] across the ten slots.
            while (i < pnl.Readers.Length)
            {
                readersExitStatus[i] = airInfo.AreaReaders.Any(rdr => rdr.IdReader == pnl.Readers[i].ID && rdr.bExit);
                i++;
            }
            return AddMessage(new FullAreaMessage(0, Info.ID, id, indReader, readersExitStatus, willBeOpened));
        }

        /// <summary>
        /// Each supported manual type maps to exactly one message class. Any other type returns
        /// false and queues nothing.
        /// </summary>
        public override bool AddManualOperation(ManualOperaionInfo moInfo, int id)
        {
            RILCommonDebug.DBG("Hardware id is  (825) AddManualOperation");
            ProcessPanelMessages();
            BaseAc825ProtocolMessage msg;
            switch (moInfo.ManualType)
            {
                case eManual.DoorSetNormal:
                    msg = new DoorSetNormalMessage825(0, Info.ID, id, moInfo);
                    break;

                case eManual.DoorTempNormal:
                    msg = new DoorTempNormalMessage825(0, Info.ID, moInfo, id);
                    break;

                case eManual.GroupTempNormal:
                    // Only the first id in arrId is passed on, together with the type and the user
                    // slot.
                    msg = new GroupAccessLevelMessage825(0, Info.ID, id, moInfo.iType, moInfo.arrId[0], moInfo.iUserSlot);
                    break;
                case eManual.PanalLockdown:
                    // A lockdown uses Packet2 for a double panel and Packet1 otherwise.
                    msg = new GatedMessage(0, Info.ID, id, false, GetPanelsById()[id].Info.bDoublePanel?ChannelMode.Packet2:ChannelMode.Packet1, true);
                    break;
                case eManual.OutputControl:
                    msg = new Output_Control_Message(0, Info.ID, id, moInfo);
                    break;
                case eManual.OutputSetNormal:
                    msg = new OutputSetNormalMessage825(0, Info.ID, id, moInfo);
                    break;
                default:
                    return false;
            }
            return AddMessage(msg);
        }

        /// <summary>
        /// Pending messages for this id are processed before the exempt-user download is queued.
        /// </summary>
        public override bool AddRequestUserStatus(int id, int[] panelEmployees, bool fullPanelMode)
        {
            RILCommonDebug.DBG("Hardware id is  (825) AddRequestUserStatus");
            ProcessPanelMessagesFor(id);
            return AddMessage(new DownloadExemptMessage(0, Info.ID, panelEmployees, fullPanelMode, id));
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so an unknown id returns false and builds no message. The
        /// time sent is the 825 panel's stored timespan ticks plus the network daylight offset, or
        /// a zero offset when none is set. For example, 2h of ticks with a 1h daylight offset gives
        /// 3h.
        /// </summary>
        public override bool AddUpdateTime(int id, bool forcedEvent)
        {
            RILCommonDebug.DBG("Hardware id is  (825) AddUpdateTime");
            return (GetPanelsById().ContainsKey(id) && AddMessage(new UpdateTimeDateMessage(0, Info.ID, id, new TimeSpan(GetPanelsById()[(int) Ac825PanelInfo.IdHardware825].Info.lTimespanTicks).Add(Info.NetworkDaylight != null ? Info.NetworkDaylight.GetTimespan() : new TimeSpan()), forcedEvent)));
        }

        public override bool AddRequestTime(int id)
        {
            RILCommonDebug.DBG("Hardware id is  (825) AddRequestTime");
            ProcessPanelMessagesFor(id);
            return (AddMessage(new PanelStatusMessage(0, Info.ID, id)));
        }
        
        /// <summary>
        /// A request to clear the flag (b false) is ignored while the 825 panel has a save pending.
        /// A flag message is queued only if a stop is requested, the panel is enabled, its version
        /// is OK and its wStatus is not 6.
        /// </summary>
        public override void AddConfigurationModeAC825(bool b)
        {
            if (GetPanelsById()[(int) Ac825PanelInfo.IdHardware825].IsSaveRequested() && !b)
            {
                return;
            }

            var rslListnr=PanelEventHandler.GetInstance();
            if (rslListnr.GetStopRequested() && GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info.bEnabled 
                              && GetPanelsById()[(int) Ac825PanelInfo.IdHardware825].Info.bVersionOK
                              && GetPanelsById()[(int) Ac825PanelInfo.IdHardware825].Info.wStatus != 6
                    )
            {
                AddMessage(new SetFlagMessage(0, Info.ID, (int) Ac825PanelInfo.IdHardware825, b));
            }
        }

        /// <summary>
        /// configMode is byte 7 minus 33 when that byte is above 32, and 0 otherwise, so 40 gives
        /// 7. The default reply takes its index from the buffer at offsetPos + 9, shifted by 6 when
        /// bEventByffer is set. That reply is returned unchanged for any event type that is not a
        /// configuration-mode event, and eventFirst is only replaced past that check.
        /// </summary>
        public InitMessage ParseEvent(Ac825PanelController info, byte[] eventData, Ac825ByteBuffer msgBuffer, int offsetPos,  ref EventPanelInfo eventFirst)
        {
            var configMode = (byte) (eventData[7] > 32 ? eventData[7] - 33 : 0);
            var eventMsg = new InitMessage((int) msgBuffer[offsetPos + 9 + (msgBuffer.bEventByffer ? 6 : 0)], Info.ID,
                    (int) Ac825PanelInfo.IdHardware825, info.Info.IdHardware, configMode);
            try
            {
                if (!EventPanelInfo.IsConfigurationModeEvent((int) eventData[5])) return eventMsg;
                eventFirst = new EventPanelInfo();
                EmployeeInfo employ = null;
                ReaderInfo r = null;
                DoorInfo d = null;
                // The event location comes from byte 7 and fills eventFirst through its ref
                // parameter. The result is cast to ReaderInfo.
                r = (ReaderInfo) Brarenix.Musketeer.Server.ServerDatabase.Instance.EventLocation(eventData[7], info.BaseInfo, ref eventFirst);
                eventFirst.iEventType = eventData[5];
                eventFirst.dtEventReal = PanelEventHandler.DecodeEventTime(eventData, info.BaseInfo);

                switch ((eEventCategory) eventFirst.iEventType)
                {
                    case eEventCategory.AccessGrant:
                    case eEventCategory.AccessDeny:
                    {
                        CardInfo card = null;
                        // The flag argument is true when byte 9 of the event is zero.
                        employ = PanelEventHandler.ResolveEmployeeByCard(ref eventFirst, eventData, info.BaseInfo, eventData[9] == 0,
                            ref card);
                        //if empNum is 0 and accgrp null 
                        if (card == null || card.IdEmpNum == 0 || employ.UserAccGrp.ID == 1000000)
                        {
                            employ = null;
                        }
                        // The card and site codes are copied whenever a card with a non-negative
                        // code was found, even if the employee was dropped just above.
                        if (card!=null && card.iCardCode >= 0)
                        {
                            eventFirst.iCardCode = card.iCardCode;
                            eventFirst.iSiteCode = (ushort)card.iSiteCode;
                            }
                    }
                        break;
                    case eEventCategory.CodeEntering:
                    {
                        // If a PIN matches no employee, or one with ID 0, the event name falls
                        // back to the PIN label followed by the code.
                        var pinCode = PanelEventHandler.DecodePinCode(eventData, info.BaseInfo);
                        if (!string.IsNullOrEmpty(pinCode))
                        {
                            employ = PanelEventHandler.FindEmployeeByPin(pinCode);
                            if (employ == null || employ.ID == 0)
                            {
                                eventFirst.tFullName = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strPINCode + ": " + pinCode;

                            }
                        }
                    }
                    break;
                    // Other event categories keep the default reply.
                    default:
                        return eventMsg;
                }
                // The employee is reloaded as stored for this panel. The detailed reply is built
                // only when that record has a slot above zero.
                if (employ != null && employ.ID > 0)
                {
                    employ = Brarenix.Musketeer.Server.ServerDatabase.Instance.GetUserByPanel(employ.ID, info.Info.ID);

                    eventFirst.tFullName = employ.tDesc;
                    eventFirst.IdEmpNum = employ.ID;

                    if (employ.iEmpSlot > 0)
                    {
                        eventFirst.IdEmpSlot = employ.iEmpSlot;
                        d = ServerDatabase.Instance.GetDoorById(r.IdDoor);

                        // Link lookups use the reader number offset by 64 as the source byte.
                        var db = ServerDatabase.Instance.GetLinksPanelBySource(info.Info.ID, (byte) (r.wReader + 64));
                        eventFirst.IdEmpSlot = employ.iEmpSlot;
                        var inters = ServerDatabase.Instance.GetDoorsByPanel(info.Info.ID)
                            .Where((s) => s.bInterlock)
                            .Select((t) => t.wDoorNumber).ToArray();
                        var psgread = ServerDatabase.Instance.GetReadersByPanel(info.Info.ID).Where((rdr) => rdr.bAntipassEnabled)
                            .Select((rdr) => rdr.wReader)
                            .ToArray();
                        var padb = ServerDatabase.Instance.GetPanelsById(info.Info.ID);
                        byte antipass = 0;
                        // antipass stays 0 unless the event time minus the panel offset exceeds
                        // the threshold and the slot is blocked on this reader. In that case it is
                        // 2 for a soft setting and 1 otherwise. The command reader list is indexed
                        // by wReader - 1.
                        if (eventFirst.dtEventReal - new TimeSpan(info.BaseInfo.lTimespanTicks) >
                            PanelEventHandler.AntipassbackThreshold && info.IsSlotBlocked(employ.iEmpSlot, r.wReader))
                        {
                            var apbset = ServerDatabase.Instance.GetReadersForCommand(info.Info.ID)[r.wReader - 1];

                            if (apbset != null)
                            {
                                antipass = (byte) (apbset.bSoft ? 2 : 1);
                            }
                        }
                        // The detailed reply takes its index from eventData at 9, shifted by 6 for
                        // event buffers. Computing IsCarParkFull here also updates the area
                        // counters.
                        eventMsg = new InitMessage(
                            (int) eventData[9 + (msgBuffer.bEventByffer ? 6 : 0)], Info.ID,
                            (int) Ac825PanelInfo.IdHardware825,
                            employ, r, d, inters, padb, antipass, IsCarParkFull(r, employ), db);
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception is logged, and the reply built so far is returned.
                RILCommonDebug.ErrorLog(x);
            }
            return eventMsg;
        }

        /// <summary>
        /// The decision comes from the first access area that contains the reader. In group mode,
        /// areas with no record for the user's group are skipped. An entry reader raises the count,
        /// capped at the maximum, and the result is true once the count reaches the maximum. For
        /// example, max 10 and count 9 becomes 10 on entry and returns true. Exit readers leave the
        /// count unchanged.
        /// </summary>
        private bool IsCarParkFull(ReaderInfo r, EmployeeInfo emp)
        {
            try
            {
                var aareas = PanelEventHandler.GetInstance().GetAccessAreas();
                foreach (var area in aareas.Values)
                {
                    var readerArea = area.AreaReaders.FirstOrDefault(rz => rz.IdReader.Equals(r.ID));
                    if (readerArea == null) continue;
                    if (area.bCarParkingByGroup)
                    {
                        // Group-counted areas cannot apply without an employee, so the search
                        // moves to the next area.
                        if (emp == null) continue;
                        var userGroupCarParking = area.UserGroupCarParkings.FirstOrDefault(ez => emp.UserAccGrp.ID == ez.IdUserGroup);
                        if (userGroupCarParking == null) continue;

                        if (!readerArea.bExit)
                        {
                            userGroupCarParking.iCarParkingCurrCount++;
                            if (userGroupCarParking.iCarParkingCurrCount > userGroupCarParking.iCarParkingMaxCount)
                            {
                                userGroupCarParking.iCarParkingCurrCount = userGroupCarParking.iCarParkingMaxCount;
                            }
                        }
                        return userGroupCarParking.iCarParkingCurrCount >= userGroupCarParking.iCarParkingMaxCount;
                    }
                    if (!readerArea.bExit)
                    {
                        area.iCarParkingCurrCounter++;
                        if (area.iCarParkingCurrCounter > area.iCarParkingMaxCounter)
                        {
                            area.iCarParkingCurrCounter = area.iCarParkingMaxCounter;
                        }
                    }
                    return area.iCarParkingCurrCounter >= area.iCarParkingMaxCounter;
                }
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x);
            }
            // Also reached when no area contains the reader or an exception was logged.
            return false;
        }

        /// <summary>
        /// True when any global antipassback record names a source reader that cannot be found or
        /// that belongs to this panel.
        /// </summary>
        private bool IsGlobalAntipassbackBlocked(ReaderInfo r, int empSlot, BasePanelInfo info)
        {
            var antipass = ServerDatabase.Instance.CheckGlobalAnitpassback(r.ID, empSlot);
            return antipass.Any(ez =>
            {
                var bReader = ServerDatabase.Instance.GetReaderById(ez.IdFrom, eUserType.type_Employee, 0);
                return bReader == null || (bReader.IdAC == info.ID);
            });
        }
        /// <summary>
        /// Pending messages for the id are processed first, then the full upload request is queued
        /// with -1 as its third argument.
        /// </summary>
        public bool RequestFullUpload(int id)
        {
            RILCommonDebug.DBG("RSLComTCP addFullUploadRequest");
            ProcessPanelMessagesFor(id);
            return AddMessage(new GetFullUploadMessage(0, Info.ID, -1, id));
        }
    }
}
