/*
 * Reacts to events raised by panels and networks. Each handler logs a debug line, updates the
 * database through DB.Instance (deleting finished download records, saving counters, statuses and
 * messages) and notifies clients through ServerRemoting. Uploaded events pass from OnAnswerEvents
 * through SendEvent into AccessDeniedCheck. For a recent unknown-card or timezone denial,
 * AccessDeniedCheck re-checks the employee with AccessEventIsAllowed. If that passes, it opens the
 * door through OpenDoorOutputManually and stores a follow-up event. Every method here catches and
 * logs its own exceptions, so none reaches the code that raised the event.
 */
using System;
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Server_State;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        #region Constants

        private const int CameraRecordingUndefinedDelay = -1;
        /// <summary>
        /// Public, unlike the other constants, so code outside this class can read the name.
        /// </summary>
        public const string COMP_NAME = "AxtraxNGServer";
        private const int MESSAGES_TO_PAUSE = 200;
        private const int Large_Queue_Size = 500;
        private const int Task_Queue_Size = 100;
        private const int Queue_Diffrential_Limit = 10;
        private const int Queue_Pool_Interval = 500;

        #endregion

        #region Event Handlers

        private void OnAnswerFirmVer(object sender, AnswerFirmVerEventArgs args)
        {
            try
            {
                BasePanelInfo info = args.Info;
                RILCommonDebug.DBG("OnAnswerFirmVer " + info.IdNetwork + "-" + info.IdHardware);

                // Panel data and event counters are written only when the event asks for it. The
                // client notification below is sent either way.
                if (args.SaveCounter)
                {
                    DB.Instance.UpdatePanel(info, true, true);
                    DB.Instance.UpdateEventNum(info.ID, args.PanelEventNum, args.FullUploadNum);                    
                }                
                // A nonzero MessageId links the answer to a stored download record, which is
                // removed now that the panel has replied. A zero id skips the delete.
                if (args.Message.MessageId != 0)
                    DB.Instance.DeleteDownload(args.Message.MessageId);

                ServerRemoting.FireDeviceEvent(AC215Commands.CMD_ANSWER_VER, new BaseEntityInfo[] { info }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnTimeOutNow(object sender, TimeOutNowEventArgs args)
        {
            try
            {
                // The sender is cast directly, so a sender that is not an IPanel throws, and the
                // catch below logs it.
                IPanel panel = (IPanel) sender;
                // The timed-out message is stored with false, where OnAnswerAck80 stores an
                // acknowledged one with true.
                SaveMessage(panel, args.Message, false);
                // Clients hear of the timeout only when both tests pass. First, the message is not
                // an automatic time update. Second, it has a MessageId or is a firmware request.
                // An automatic time update never notifies. A manual one with MessageId 0 notifies
                // only if it is also a firmware request.
                if ((!(args.Message is IUpdateTimeDateMessage) || !((IUpdateTimeDateMessage)args.Message).Automatic)
                    && (args.Message.MessageId != 0 ||
                    (args.Message is IRequestFirmwareMessage)))
                    ServerRemoting.FireDeviceEvent(args.Message.Command, new BaseEntityInfo[]{ panel.BaseInfo },false);
                // The debug line is guarded so a panel without network or base info still reaches
                // the end without throwing here.
                if (panel != null && panel.BaseNetInfo != null && panel.BaseInfo != null)
                    RILCommonDebug.DBG("OnTimeOutNow " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        static private void OnTransportState(object sender, TransportStateEventArgs args)
        {
            try
            {
                // Here the sender is the network info itself, not a panel.
                BaseNetworkInfo info = (BaseNetworkInfo) sender;
                RILCommonDebug.DBG("OnTransportState " + info.ID + " " + args.Response);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnPanelFailed(object sender, PanelFailedEventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnPanelFailed " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                // CMD_UNDEFINED is sent as the status command to mark the panel as failed for
                // clients.
                ServerRemoting.FirePanelStatusEvent(AC215Commands.CMD_UNDEFINED, panel.BaseInfo);
                // The communication-problem message is stored only when the SavePanelFailedMessage
                // setting is on. Localized and English texts are passed as pairs.
                if (DB.Instance.SavePanelFailedMessage)
                    DB.Instance.InsertMessageForm(Strings.strPanel,
                        Strings.GetEngByName("strPanel"),
                        Strings.strCommunicationProblems,
                        Strings.GetEngByName("strCommunicationProblems"),
                        "", "", panel.BaseInfo.ID, "", 0, "",
                        panel.BaseNetInfo.tDesc, panel.BaseNetInfo.tDesc);

            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnPanelFailCanceled(object sender, EntityEventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnPanelFailCanceled " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);

                // Uses the same setting as OnPanelFailed, so the failure and recovery messages are
                // stored together or not at all.
                if (DB.Instance.SavePanelFailedMessage)
                    DB.Instance.InsertMessageForm(Strings.strCommunication_was_established,
                        Strings.GetEngByName("strCommunication_was_established"),
                        panel.BaseInfo.tDesc,
                        panel.BaseInfo.tDesc,
                        panel.BaseNetInfo.tDesc,
                        panel.BaseNetInfo.tDesc, 
                        panel.BaseInfo.ID);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnAnswerAck80(object sender, AnswerAck80EventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                // Unlike most handlers here, a null sender is checked and only logged.
                if (panel == null)
                {
                    RILCommonDebug.DBG("OnAnswerAck80 panel is null " + args.Message.Command);
                }
                else
                {
                    RILCommonDebug.DBG("OnAnswerAck80 " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware + " " + args.Message.Command);

                    SaveMessage(panel, args.Message, true);
                    if (args.Message.MessageId != 0)
                        DB.Instance.DeleteDownload(args.Message.MessageId);
                    // Only manual time updates are announced to clients. Automatic ones are saved
                    // and deleted silently.
                    if (args.Message is IUpdateTimeDateMessage &&
                        !((IUpdateTimeDateMessage)args.Message).Automatic)
                        ServerRemoting.FireDeviceEvent(args.Message.Command, new[] { panel.BaseInfo }, true);
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }
        
        private void OnAnswerUsersStatus(object sender, AnswerUsersStatusEventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnAnswerUsersStatus " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                if (args.Message.MessageId != 0)
                    DB.Instance.DeleteDownload(args.Message.MessageId);
                // Statuses are saved only when the event asks for it, but they are always
                // forwarded to clients.
                if (args.SaveToDB)
                    DB.Instance.UpdateUserStatuses(args.Statuses);
                // The statuses are cast to BaseEntityInfo so they fit the generic device-event
                // signature.
                ServerRemoting.FireDeviceEvent(AC215Commands.CMD_ANSWER_STATUS_FOR_EMP, args.Statuses.Cast<BaseEntityInfo>().ToArray(), true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnAnswerTime(object sender, AnswerAck80EventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnAnswerTime " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                // The stored panel clock is updated only when the answer belongs to a stored
                // request. The reading is taken from panel.BaseInfo.dtPanelClock, which the panel
                // object already holds.
                if (args.Message.MessageId != 0)
                {
                    DB.Instance.DeleteDownload(args.Message.MessageId);
                    DB.Instance.UpdatePanelClock(panel.BaseInfo.ID, panel.BaseInfo.dtPanelClock);
                }
                ServerRemoting.FireDeviceEvent(AC215Commands.CMD_ANSWER_GET_TIME, new[] { panel.BaseInfo }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnAnswerFirmware(object sender, AnswerAck80EventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnAnswerFirmware " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                if (args.Message.MessageId != 0)
                    DB.Instance.DeleteDownload(args.Message.MessageId);
                ServerRemoting.FireDeviceEvent(AC215Commands.CMD_ANSWER_FIRMWARE, new[] { panel.BaseInfo }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnAnswerEvents(object sender, AnswerEventsEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("osdpOnAnswerEvents");
                IPanel panel = (IPanel)sender;
                // Counts every non-empty event, including ones the type filter below skips. It is
                // used only to decide whether to write the summary debug line.
                int messageNumber = 0;

                // For panels other than Ac825Panel, an unknown LastEvent is filled once from the
                // database. This gives the later-than comparison below a real starting point.
                if (panel is Ac825Panel == false)
                {
                    if (panel.LastEvent == EventPanelInfo.UNKNOWN_DATE)
                    {
                        panel.LastEvent = DB.Instance.GetDateOfLastEvent(panel.BaseInfo.ID);
                    }
                }
                bool reloadPanel = false;
                int eventIndex = 0;
                // Null args, a null list or an empty list skip event processing but still reach
                // the status handling below.
                if (args != null && args.Events != null && args.Events.Length > 0)
                {
                    try
                    {
                        // Null and zero-length entries are dropped before indexing, so the byte
                        // read at position 5 only sees non-empty arrays.
                        foreach (var evnt in args.Events.Where(evnt => evnt != null && evnt.Length != 0))
                        {
                            // EventsNum is parallel to Events, so each event takes the number at
                            // its own position, whatever was skipped before it.
                            eventIndex = Array.IndexOf(args.Events, evnt);
                            // Only events whose byte at position 5 lies in 17..207 are sent. For
                            // example, 16 and 208 are skipped. An array shorter than six bytes
                            // throws, which the general catch below logs, and the remaining events
                            // in this batch are not processed.
                            if (evnt[5] != 0
                                && (evnt[5] > 16 && evnt[5] < 208))
                            {
                                EventPanelInfo evInfo = SendEvent(panel, evnt, eventIndex, args.PanelEventNum,
                                    args.EventsNum[eventIndex], args.ConfigurationMode, args.EventPanel);

                                // Runs for every event that was sent, so a denied access can be
                                // rechecked right after it is recorded.
                                AccessDeniedCheck(panel, evInfo);                                

                                // LastEvent only moves forward, and never to a time later than
                                // now. An event stamped in the future leaves it unchanged.
                                if (evInfo != null && panel.LastEvent < evInfo.dtEventReal && evInfo.dtEventReal < DateTime.Now)
                                {
                                    panel.LastEvent = evInfo.dtEventReal;
                                }
                            }
                            messageNumber++;
                        }
                    }
                    catch (InvalidOperationException exc)
                    {
                        RILCommonDebug.ErrorLog(exc, true);
                        if (exc.InnerException!= null)
                            RILCommonDebug.ErrorLog(exc.InnerException, true);
                    }
                    catch (Exception exc)
                    {
                        RILCommonDebug.ErrorLog(exc, true);
                    }
                }
                if (messageNumber > 0)
                    RILCommonDebug.DBG("OnAnswerEvents " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                if (reloadPanel)
                {
                    RILCommonDebug.DBG("ReloadPanel " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                    panel.LastEvent = EventPanelInfo.UNKNOWN_DATE;
                    NetworksManager.Instance.GetNetwork(panel.BaseInfo.IdNetwork).AddFirmwareRequest(panel.BaseInfo.IdHardware, panel.BaseInfo.bDoublePanel, panel.BaseInfo.wACType);
                }
                else
                {
                    // Status arrays are saved per panel kind. Panel also saves camera status,
                    // while Ac825Panel saves only panel, inputs, outputs and readers.
                    if (args.Status != null)
                    {
                        if (panel is Panel)
                        {
                            _networkManagment.SavePanelStatus((Panel)panel, args.Status);
                            _networkManagment.SavePanelInputsStatus((Panel)panel, args.Status);
                            _networkManagment.SavePanelOutputsStatus((Panel)panel, args.Status);
                            _networkManagment.SavePanelReadersStatus((Panel)panel, args.Status);
                            SavePanelCameraStatus((Panel)panel, args.Status);
                        }
                        else if (panel is Ac825Panel)
                        {
                            _networkManagment.SavePanelStatus((Ac825Panel)panel, args.Status);
                            _networkManagment.SavePanelInputsStatus((Ac825Panel)panel, args.Status);
                            _networkManagment.SavePanelOutputsStatus((Ac825Panel)panel, args.Status);
                            _networkManagment.SavePanelReadersStatus((Ac825Panel)panel, args.Status);
                        }
                    }
                    // Throttles the system status broadcast to at most one per STATUS_SENT_PERIOD,
                    // measured from dLastStatusSent.
                    if (DateTime.Now - dLastStatusSent >= STATUS_SENT_PERIOD)
                        SendSystemStatus();
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void AccessDeniedCheck(IPanel pnl, EventPanelInfo info)
        {
            try
            {
                // Returns at once for any event that is not an access denial. Only the denial
                // subtypes listed below are handled further.
                if (info.IsAccessDeniedEvent() == false)
                {
                    return;
                }
                switch ((eEventDetailsAccessDenied) info.iEventSubType)
                {
                    case eEventDetailsAccessDenied.ADE_CardInvalidTZ:
                    case eEventDetailsAccessDenied.ADE_CardUnknown:
                    case eEventDetailsAccessDenied.ADE_CardUnknown2:
                    case eEventDetailsAccessDenied.ADE_LongCardUnknown:
                    case eEventDetailsAccessDenied.ADE_RealCardUnknown:
                        // Only acts on events stamped between 5 seconds before and 10 seconds
                        // after the current time. For example, an event 3 seconds old is
                        // rechecked, but one 6 seconds old is not. This keeps a late upload of old
                        // events from opening doors.
                        if (info.dtEventReal > DateTime.Now.AddSeconds(-5) && info.dtEventReal < DateTime.Now.AddSeconds(10))
                        {
                            EmployeeInfo emp = null;
                            // Loads the employee into emp while checking, so the door message and
                            // the new event can use its description.
                            var b = AccessEventIsAllowed(info, ref emp);
                            if (b == true)
                            {
                                OpenDoorOutputManually(info, emp, true);
                                EmployeeAutoOpenOutputGroupByEmployee(pnl, info);

                                bool bLprAccessGranted = false;
                                bool bLprAccessDenied = false;
                                // The two flags are filled by CameraGranted. A snapshot or
                                // recording is started only when at least one of them is set.
                                CameraGranted(info, ref bLprAccessGranted, ref bLprAccessDenied);
                                if (bLprAccessGranted || bLprAccessDenied)
                                {
                                    CreatesnapOrStartRecord(info, bLprAccessGranted, bLprAccessDenied);
                                }

                                // newEvent refers to the same object as info, not a copy, so these
                                // assignments also change info itself.
                                EventPanelInfo newEvent = info;
                                newEvent.dtEventReal = newEvent.dtEventReal.AddSeconds(1);
                                // The event type is shifted down by 16 and the subtype set to 241.
                                // For example, type 40 becomes 24. The time is pushed one second
                                // later than the denial.
                                newEvent.iEventType = (Byte)(info.iEventType - 16);
                                newEvent.iEventSubType = (Byte)241;
                                newEvent.tFullName = emp.tDesc;
                                DB.Instance.InsertEvent(newEvent);
                            }
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private bool OpenDoorOutputManually(EventPanelInfo info, EmployeeInfo emp, bool downuser)
        {
            try
            {
                // The door output is found from the event's reader and becomes the only id in the
                // manual operation.
                int arrOutput = (int)DB.Instance.GetDoorOutputByReader(info.IdReader);
                ManualOperaionInfo mi = new ManualOperaionInfo
                {
                    IdPanel = info.IdPanel,
                    ManualType = eManual.MANUAL_OPEN_DOOR,
                    arrId = new[] { arrOutput },
                    iType = 2,
                    dtTime = new DateTime(2000, 1, 1, 12, 0, 4)
                };
                // The handler reads the panel info first and the operation second from this array,
                // the same shape a manual operation from a client would use.
                var data = new BaseEntityInfo[]
                {
                    DB.Instance.GetPanelsById(info.IdPanel),
                    mi
                };
                var args = new EntityEventArgs(data, info.IdPanel);
                AddPanelManualOperat(this, args);
                // When downuser is true, the employee record is also downloaded to the panels
                // through DB.Instance.DownloadUser.
                if (downuser)
                    DB.Instance.DownloadUser(emp);

                // Records the forced opening with "Server" as operator. The details include card
                // code, employee number and name.
                MessageInfo message = new MessageInfo
                {
                    dtDate = DateTime.Now,
                    tEvent = String.Format("{0} - {1}",ErrorMessagesStrings.strPanel_Server_Enforce_Open,info.dtEventReal),
                    tLocation = info.tDesc,
                    tDetails = String.Format("Card Code: {0} Employee ID: {1} - {2}", info.iCardCode,info.IdEmpNum,emp.tDesc),
                    tOperator = "Server",
                    IdUser = info.IdEmpNum,
                    IdPanel = info.IdPanel
                };
                DB.Instance.InsertMessage(message);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
            return false;
        }

        private bool AccessEventIsAllowed(EventPanelInfo info, ref EmployeeInfo emp)
        {
            try
            {
                // The employee is looked up by the number on the event, and the result is returned
                // through emp even when access is refused.
                emp = DB.Instance.GetEmployeeByNumber(info.IdEmpNum, false);
                // Access requires an existing employee with a nonzero ID whose start date has
                // passed. When bValidDate is set, the stop date must also not have passed.
                if (emp != null && emp.ID != 0 && DateTime.Compare(emp.dtStartDate, DateTime.Now) <= 0 && !(emp.bValidDate && DateTime.Compare(emp.dtStopDate, DateTime.Now) < 0))
                {
                    // Access group 1 grants access with no timezone check.
                    if (emp.UserAccGrp.ID == 1)
                        return true;
                    // Groups numbered 1,000,000 or more, groups with no reader timezones, and
                    // readers not listed in the group all fall through to false.
                    if (emp.UserAccGrp.ID < 1000000)
                    {
                        var arrtz = DB.Instance.GetReadresTZByAcc(emp.UserAccGrp.ID);
                        if (arrtz != null && arrtz.Length > 0)
                        {
                            // The first timezone entry for the event's reader decides the result.
                            // For example, if reader 7 maps to timezone 3, the answer is whether
                            // timezone 3 is active now.
                            var tz = arrtz.Where(p => p.IdReader == info.IdReader).ToList().FirstOrDefault();
                            if (tz != null)
                            {
                                return TimezoneChecker.Instance.IsTimezoneNow(tz.IdTimeZone);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
            return false;
        }
        private void OnFirmwareProgrammAC825ExtensionsState(object sender, ManualOperationStateEventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                ServerRemoting.FireDeviceEvent(AC215Commands.CMD_FIRMWARE_EXTENSION_PROGRAM, new[] { panel.BaseInfo }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnNetworkFailed(object sender, EventArgs args)
        {
            try
            {
                IAcNetwork network = sender as IAcNetwork;
                RILCommonDebug.DBG("OnNetworkFailed " + network.Info.ID);
                // The server status is recomputed and broadcast only in these four states. In any
                // other state, only the network status and system status are sent.
                switch (SystemState.ServerStatus)
                {
                    case eServerStatus.ACCS_STATUS_IDLE:
                    case eServerStatus.ACCS_STATUS_IDENTIFY:
                    case eServerStatus.ACCS_STATUS_ATTENTION:
                    case eServerStatus.ACCS_STATUS_RECORDING:
                        ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
                        break;
                }
                // CMD_UNDEFINED is reused here to report the network as failed.
                ServerRemoting.FireNetworkStatusEvent(AC215Commands.CMD_UNDEFINED, network.Info);
                SendSystemStatus();
                if (DB.Instance.SavePanelFailedMessage)
                    DB.Instance.InsertMessageForm(Strings.strNetwork,
                        Strings.GetEngByName("strNetwork"),
                        Strings.strCommunicationProblems,
                        Strings.GetEngByName("strCommunicationProblems"),
                        "", "", Ac825PanelInfo.IdHardware825, "", 0, "",
                       network.Info.tDesc, network.Info.tDesc);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }

        private void OnEventNumChanged(object sender, EventNumChangedEventArgs args)
        {
            try
            {
                IPanel panel = (IPanel)sender;
                RILCommonDebug.DBG("OnEventNumChanged " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware);
                // The in-memory counter is updated before the database, so later code on this
                // panel sees the new number even if the database write fails.
                panel.BaseInfo.iEventNum = args.EventNum;
                DB.Instance.UpdateEventNum(panel.BaseInfo.ID, panel.BaseInfo.iEventNum, args.FullUpload);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true);
            }
        }
        
        #endregion
    }
}
