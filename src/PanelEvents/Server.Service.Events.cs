/*
 * Handles callbacks raised by panels and the panel network: event batches, manual-operation state,
 * server status ticks, event-number changes and ack-80 answers. Event records whose type byte
 * falls in the accepted range are turned into EventPanelInfo by ProcessPanelEvent, and the panel's
 * LastEvent is moved forward from them. Recent access-denied events of the pass-back, limit and
 * reader-site subtypes go through InsertEventToFinalTable. It checks the employee with
 * IsEmployeeAllowed, relays an enforce-open operation through RecordEnforceOpen and stores a
 * derived enforce-access event. Each handler catches and logs its own exceptions.
 */
namespace PanelEvents
{
    #region using
    using Ac825Panels;
    using Brarenix.Musketeer.Server;
    using Brarenix.Musketeer.Server.Device_State.Neuron;
    using Brarenix.Musketeer.Server.Server_State;
    using Brarenix.Musketeer.Server.Tcp;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
    using Brarenix.Musketeer.StatisticCounters;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    #endregion

    internal sealed partial class PanelEventHandler
    {
        #region Devices Instance Events

        /// <summary>
        /// Occurs when event received from panel, and set the panel last event 
        /// </summary>
        /// <param name="sender">Source (panel)</param>
        /// <param name="e">The answer event event arguments</param>
        private void OnAnswerEvents(object sender, AnswerEventsEventArgs e)
        {
            // Any exception outside the per-record loop, including on the status frame, is logged
            // here and ends this callback.
            try
            {
                RILCommonDebug.DBG("OnPanelEventDataAckReceived", false, LOG_INFO, this.GetType().ToString(), 0xf8);

                // The sender must implement IPanel; otherwise the cast throws and the outer catch
                // logs it.
                IPanel networkInterface = (IPanel)sender;
                int nEvents = 0;

                //Load LastEvent if server restarted
                if (!(networkInterface is Ac825PanelController))
                {
                    // After a restart LastEvent still holds UNKNOWN_DATE, so it is reloaded from
                    // the database. Ac825 controllers skip this and keep whatever value they
                    // already have.
                    if (networkInterface.LastEvent == EventPanelInfo.UNKNOWN_DATE) networkInterface.LastEvent = ServerDatabase.Instance.GetDateOfLastEvent(networkInterface.BaseInfo.ID);
                }

                // Index of the current record in e.Events, passed to ProcessPanelEvent and used to
                // pick that record's entry in N300WaitBufStatus().
                int iEventIndexFromArray = 0;
                if (e != null)
                {
                    if (e.Events != null && e.Events.Length > 0)
                    {
                        try
                        {
                            // Null and empty records are skipped, so they are neither processed
                            // nor counted.
                            foreach (byte[] b in e.Events.Where(evnt => evnt != null && evnt.Length > 0))
                            {
                                // The wait-buffer status array is parallel to Events, so each
                                // record takes the slot at its own position.
                                iEventIndexFromArray = Array.IndexOf(e.Events, b);
                                // Only if b[5] is different from 0...
                                if ((b[5] != 0) && (b[5] > (byte)eEventType.Area && b[5] < (byte)eEventType.System_Event_Z200 ))
                                {
                                    // The SNTP time, wait-buffer status, command data size and
                                    // flash usage come from the whole answer, so every record in
                                    // the batch receives the same values apart from its own status
                                    // slot.
                                    EventPanelInfo EventInfo = ProcessPanelEvent(networkInterface, b, iEventIndexFromArray, e.SntpTime(), e.N300WaitBufStatus()[iEventIndexFromArray], e.DataSizeOfEventsCommand(), e.BufferFlashUsage());
                                    // This runs before the null check below. If EventInfo is null,
                                    // the handler's own catch logs the resulting exception and the
                                    // loop continues.
                                    InsertEventToFinalTable(networkInterface, EventInfo);

                                    if (EventInfo != null)
                                    {
                                        // LastEvent only moves forward and never to a time in the
                                        // future. For example, with LastEvent at 10:00 and now
                                        // 10:05, a 10:03 event sets it to 10:03, while a 10:07
                                        // event leaves it unchanged.
                                        if ((networkInterface.LastEvent < EventInfo.dtEventReal) && (EventInfo.dtEventReal < DateTime.Now))
                                        {
                                            networkInterface.LastEvent = EventInfo.dtEventReal;
                                        }
                                    }


                                }//end if event that store

                                // Counts every non-empty record, including those whose type byte
                                // fell outside the stored range.
                                nEvents++;
                            }//end foreach
                        }
                        catch (InvalidOperationException ex)
                        {
                            // An exception stops the whole loop, so the remaining records in the
                            // batch are not processed. The status-frame handling below still runs.
                            RILCommonDebug.ErrorLog(ex, true, this.LOG_ERROR, this.GetType().ToString(), 0x12c);
                            if (ex.InnerException != null)
                            {
                                RILCommonDebug.ErrorLog(ex.InnerException, true, this.LOG_ERROR, this.GetType().ToString(), 0x12f);
                            }
                        }
                        catch (Exception exc)
                        {
                            RILCommonDebug.ErrorLog(exc, true, this.LOG_ERROR, this.GetType().ToString(), 0x134);
                        }
                    }
                }

                // Only logs; nothing else depends on the count.
                if (nEvents > 0)
                {
                    RILCommonDebug.DBG("Events received: " + networkInterface.BaseNetInfo.ID + "_" + networkInterface.BaseInfo.IdHardware, false, LOG_INFO, this.GetType().ToString(), 0x13a);
                }

                // Set: sTCP panel last packet counter 
                if (e.sTcp() != null)
                {
                    // The status frame is dispatched by concrete panel type. A panel that is
                    // neither Panel nor Ac825PanelController gets no status processing.
                    if (networkInterface is Panel)
                    {
                        // Sounder, session counter, output, reader and recording status are all
                        // updated from the same frame, for a Panel.
                        networkEventHandler.ProcessSounderStatus((Panel)networkInterface, e.sTcp());
                        networkEventHandler.SetSessionTcpCountersToPanel((Panel)networkInterface, e.sTcp());
                        networkEventHandler.ProcessOutputStatus((Panel)networkInterface, e.sTcp());
                        networkEventHandler.ProcessReaderStatus((Panel)networkInterface, e.sTcp());
                        UpdateRecordingStatus((Panel)networkInterface, e.sTcp());

                    }
                    else if (networkInterface is Ac825PanelController)
                    {
                        // The Ac825 path works on frames instead: counters, then input, output and
                        // reader frames.
                        networkEventHandler.SetTcpCountersToPanels((Ac825PanelController)networkInterface, e.sTcp());
                        networkEventHandler.ProcessInputFrame((Ac825PanelController)networkInterface, e.sTcp());
                        networkEventHandler.ProcessOutputFrame((Ac825PanelController)networkInterface, e.sTcp());
                        networkEventHandler.ProcessReaderFrame((Ac825PanelController)networkInterface, e.sTcp());
                    }
                }

                // Throttles RefreshSystemStatus to at most once per IdleInterval. This relies on
                // lastRefreshTime being advanced elsewhere; a non-zero-time check here is all this
                // handler does.
                if ((DateTime.Now - lastRefreshTime) >= IdleInterval)
                {
                    RefreshSystemStatus();
                }

            }//try

            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x15f);
            }
        }


        /// <summary>
        /// Adds a server enforce-open only for qualifying access-denied events. Any other event
        /// returns without writing anything here.
        /// </summary>
        private void InsertEventToFinalTable(IPanel panel, EventPanelInfo eventInfo)
        {
            //insert  enforceOpen msg
            try
            {
                // Only these four access-denied subtypes continue; every other subtype returns
                // here.
                if ((eventInfo.IsAccessDeniedEvent()))
                {
                    eEventDetailsAccessDenied subtype = (eEventDetailsAccessDenied)eventInfo.iEventSubType;
                    if (!(subtype == eEventDetailsAccessDenied.NOT_LIMIT_PASS_BACK 
                        || subtype == eEventDetailsAccessDenied.LIMIT_PASS_BACK
                        || subtype == eEventDetailsAccessDenied.PASS_BACK_ANTI_PASS_BACK
                        || subtype==eEventDetailsAccessDenied.INCORRECT_READER_SITE))
                        return;

                        // Only events near real time are enforced: later than 5 s before now and
                        // earlier than 10 s after now. At now = 12:00:00, 11:59:56 passes, while
                        // 11:59:54 and 12:00:11 are skipped, so replayed old events do not reopen
                        // doors.
                        if (eventInfo.dtEventReal > DateTime.Now.AddSeconds(-5)
                            && eventInfo.dtEventReal < DateTime.Now.AddSeconds(10))
                        {
                            //search for the employee in order to decide if we need to download it again
                            EmployeeInfo tempEmployee = null;
                            // IsEmployeeAllowed loads the employee into tempEmployee even when it
                            // returns false.
                            bool bSendEmployee = IsEmployeeAllowed(eventInfo, ref tempEmployee);
                            if (bSendEmployee == true)
                            {

                                // The true argument makes RecordEnforceOpen also call DownloadUser
                                // for this employee. Its return value is not used.
                                RecordEnforceOpen(eventInfo, tempEmployee, true);
                                //FireEvent  enforceOpen msg
                                TryAutoOpenOutputs(panel, eventInfo);

                                bool b_isCardAddedToAPB = false;
                                bool b_isCardAddedToLimit = false;

                                // ResolveCameraOptions sets the two flags; a snapshot is attached
                                // only if at least one is set.
                                ResolveCameraOptions(eventInfo, ref b_isCardAddedToAPB, ref b_isCardAddedToLimit);

                                if (b_isCardAddedToAPB || b_isCardAddedToLimit)
                                {
                                    AttachCameraSnapshot(eventInfo, b_isCardAddedToAPB, b_isCardAddedToLimit);
                                }

                                // The enforce record copies the original event with its time moved
                                // 1 s later, so it sorts after the denial.
                                EventPanelInfo enforceEvent = eventInfo;
                                enforceEvent.dtEventReal = enforceEvent.dtEventReal.AddSeconds(1);

                                if (enforceEvent.IsAccessControlEvent())
                                {
                                    // For access-control events the type byte is lowered by 0x10
                                    // (0x25 becomes 0x15) and the subtype is set to the
                                    // access-control ENFORCE_ACCESS. Other events keep their type
                                    // and take the any-panel ENFORCE_ACCESS subtype.
                                    enforceEvent.iEventType = (byte)(eventInfo.iEventType - 0x10);
                                    enforceEvent.iEventSubType = (byte)eEventDetailsAccessControl.ENFORCE_ACCESS;
                                }
                                else
                                {
                                    enforceEvent.iEventSubType = (byte)eEventDetailsAnyPanel.ENFORCE_ACCESS;
                                }

                                // The employee's description is stored as the event's full name.
                                enforceEvent.tFullName = tempEmployee.tDesc;
                                ServerDatabase.Instance.InsertEvent(enforceEvent);
                            }
                        }


                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 400);
            }
        }

        /// <summary>
        /// Relays a reader enforce-open manual operation, optionally downloads the employee, and
        /// writes a server message. The result is false on every path.
        /// </summary>
        private bool RecordEnforceOpen(EventPanelInfo eventInfo, EmployeeInfo tempEmployee, bool downloadEmployee)
        {
            try
            {

                // The manual operation addresses the reader by its index from the database, not by
                // the event's device id.
                int reader_id = ServerDatabase.Instance.GetReaderIndexByDeviceId(eventInfo.IdReader);
                ManualOperaionInfo manOpReq = new ManualOperaionInfo
                {
                    IdPanel = eventInfo.IdPanel,
                    ManualType = eManual.ENFORCE_OPEN,
                    arrId = new int[] { reader_id },
                    iType = (int)eManualOperation.READER,
                    dtTime = new DateTime(2000, 1, 1, 12, 0, 4)
                };
                 // The relayed request pairs the panel entity with the manual operation, in that
                 // order, keyed by the event's panel id.
                 BaseEntityInfo[] arrInfoReq = new BaseEntityInfo[2]{ 
                    ServerDatabase.Instance.GetPanelsById(eventInfo.IdPanel),
                    manOpReq};
                 EntityEventArgs eea = new EntityEventArgs(arrInfoReq, eventInfo.IdPanel);
               
                this.RelayPanelManualOperation(this, eea);

                if (downloadEmployee)
                {
                    // Runs after the relay has been issued. A failure here is logged by the catch
                    // below, and the message is then not written.
                    ServerDatabase.Instance.DownloadUser(tempEmployee);
                }
                // The message text carries the original event time in both localized and English
                // forms. The details hold the card code, employee number and the employee's
                // description.
                MessageInfo message = new MessageInfo
                {
                    dtDate = DateTime.Now,
                    tEvent = string.Format("{0} ( {1} )", Brarenix.Musketeer.Shared.SharedResources.Resources.ErrorMessagesStrings.strPanel_Server_Enforce_Open, eventInfo.dtEventReal),
                    tEventEng = string.Format("{0} ( {1} )", Brarenix.Musketeer.Shared.SharedResources.Resources.ErrorMessagesStrings.GetEngByName("strPanel_Server_Enforce_Open"), eventInfo.dtEventReal),
                    tLocation = eventInfo.tDesc,
                    tDetails = string.Format(CultureInfo.CurrentCulture, "{0}: {1}\t{2}: {3}\t{4}", new object[] { Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strCardNumber, eventInfo.iCardCode, Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUser, eventInfo.IdEmpNum, tempEmployee.tDesc }),
                    tOperator = "Server",
                    IdUser = eventInfo.IdEmpNum,
                    IdPanel = eventInfo.IdPanel                    
                };
                ServerDatabase.Instance.InsertMessage(message);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, LOG_ERROR, this.GetType().ToString(), 441);
            }
            return false;
        }


        /// <summary>
        /// Returns false when the employee is missing, has ID 0, starts in the future, or has a
        /// valid-date limit that has already passed.
        /// </summary>
        private bool IsEmployeeAllowed(EventPanelInfo info, ref EmployeeInfo employee)
        {
            try
            {
                employee = ServerDatabase.Instance.GetEmployeeByNumber(info.IdEmpNum, false);
                if (employee == null || employee.ID == 0 || DateTime.Compare(employee.dtStartDate, DateTime.Now) > 0 || (true == employee.bValidDate && DateTime.Compare(employee.dtStopDate, DateTime.Now) < 0))
                {
                    return false;
                }
                // Access group 1 is allowed on every reader with no time-zone check.
                if (employee.UserAccGrp.ID == 1)
                {
                    return true;
                }
                // Groups numbered 1000000 and above skip the lookup and fall through to false.
                if (employee.UserAccGrp.ID < 1000000)
                {
                    AccReaderTZInfo[] accReaderTZInfoArray = ServerDatabase.Instance.GetReadresTZByAcc(employee.UserAccGrp.ID);
                    if (accReaderTZInfoArray != null && accReaderTZInfoArray.Length != 0)
                    {
                        // Takes the first reader/time-zone row for the event's reader. Whether the
                        // employee is allowed then depends only on that time zone being valid now.
                        AccReaderTZInfo accReaderTZInfo = (AccReaderTZInfo)accReaderTZInfoArray.Where(r => info.IdReader == r.IdReader).ToList<AccReaderTZInfo>().FirstOrDefault<AccReaderTZInfo>();
                        if (accReaderTZInfo != null)
                        {
                            return DbCleanup.TimeZoneService.GetInstance().IsReaderValidTimeZone(accReaderTZInfo.IdTimeZone);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x1dc);
            }
            // Reached when there are no rows, no row for this reader, a group of 1000000 or more,
            // or an exception.
            return false;
        }

        private void OnManualOperationState2(object sender, ManualOperationStateEventArgs e)
        {
            try
            {
                IPanel networkInterface = (IPanel)sender;
                // Forwards the manual-operation state as a device event for the sender panel's
                // info; the event args are not read.
                GetEventHub().FireDeviceEvent((AC215Commands)0x92, new BaseEntityInfo[] { networkInterface.BaseInfo }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x1eb);
            }
        }

        private void OnServerStatusEvent(object sender, EventArgs e)
        {
            try
            {
                // The sender must be a ModemSupport.IPanelNetwork.
                ModemSupport.IPanelNetwork network = (ModemSupport.IPanelNetwork)sender;
                RILCommonDebug.DBG("m_RefreshServerStatusTimer_Tick" + network.Info.ID, false, LOG_INFO, this.GetType().ToString(), 0x1f4);
                eServerStatus oldServerStatus = SystemState.ServerStatus;

                // A server status change is fired only from the RUNNING, STARTUP, WARNING or ERROR
                // states. Any other state is left as it is and only the network event is fired.
                if (oldServerStatus == eServerStatus.RUNNING || oldServerStatus == eServerStatus.STARTUP || oldServerStatus == eServerStatus.WARNING || oldServerStatus == eServerStatus.ERROR)
                {
                    GetEventHub().FireServerStatusChanged(new ServerStatusChangedEventArgs(this.ComputeServerStatus()));
                }

                GetEventHub().FireNetworkStatusEvent((AC215Commands)0x00, network.Info);

                // Refreshes here on every tick, without the IdleInterval check used by
                // OnAnswerEvents.
                RefreshSystemStatus();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x203);
            }
        }

        private void OnEventNumChanged(object sender, EventNumChangedEventArgs e)
        {
            try
            {
                IPanel panel = (IPanel)sender;

                RILCommonDebug.DBG("NdPanel_EventNumChanged: " + panel.BaseNetInfo.ID + "_" + panel.BaseInfo.IdHardware, false, LOG_INFO, this.GetType().ToString(), 0x20c);

                // The in-memory event number is set first, then persisted together with the
                // event's logical id.
                panel.BaseInfo.iEventNum = e.EventNumber();
                ServerDatabase.Instance.UpdateEventNum(panel.BaseInfo.ID, panel.BaseInfo.iEventNum, e.LogicalID());
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x212);
            }
        }

        private void OnAnswerAck80(object sender, AnswerAck80EventArgs e)
        {

            try
            {
                IPanel networkInterface = (IPanel)sender;
                RILCommonDebug.DBG("OnClearLogicalPanelAckReceived: " + networkInterface.BaseNetInfo.ID + "_" + networkInterface.BaseInfo.IdHardware, false, LOG_INFO, this.GetType().ToString(), 0x21b);

                // A message id of 0 means there is no download row to remove.
                if (e.pCmdData().MessageId != 0)
                {
                    ServerDatabase.Instance.DeleteDownload(e.pCmdData().MessageId);
                }

                // The removal event fires whether or not a download row was deleted.
                GetEventHub().FireDeviceEvent(AC215Commands.CMD_REMOVE_ACCESS_EMPLOYEE, new BaseEntityInfo[] { networkInterface.BaseInfo }, true);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc, true, LOG_ERROR, this.GetType().ToString(), 0x224);
            }

        }

        #endregion
    }
}
