/*
 * Turns panel, network, modem and firmware notifications from the event manager into database
 * writes and event-hub broadcasts. Each handler checks Resources.CryptoHelper.IsEnabled with its
 * own number before doing any work. It then casts the sender or the event info to the panel or
 * network type it expects and logs a debug line. Next it records message rows or queued downloads
 * through ServerDatabase.Instance and fires the matching event through GetEventHub(). The status
 * and modem handlers also call RefreshSystemStatus, and every handler catches all exceptions and
 * passes them to RILCommonDebug.ErrorLog, so a failing event is never rethrown to whatever raised
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AckMessages;
using ModemSupport;
using PanelProtocol;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Messages.ACProtocol;
using Strings = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Server.Networks;
using Brarenix.Musketeer.Server.Panels;
using Brarenix.Musketeer.Shared.Comm;
using Brarenix.Musketeer.Server.Server_State;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnManualOperationState(object sender, ManualOperationStateEventArgs e)
        {

            // The whole body runs only when IsEnabled(412) returns true; otherwise the
            // manual-operation event is ignored without any log entry.
            if (Resources.CryptoHelper.IsEnabled(412))
            {             

                try
                {

                    // The sender is expected to be the panel that produced the message; any other
                    // type throws InvalidCastException, which the catch at the end logs.
                    IPanel device = (IPanel)sender;

                    RILCommonDebug.DBG(Strings.strToPanel + device.BaseNetInfo.ID + "," + device.BaseInfo.IdHardware, false);

                    // Dispatches on the command of the received message; commands with no case
                    // here fall through with no action.
                    switch (e.getReceivedAC120().Command)
                    {
                        case AC215Commands.GC215_PANEL_MANUAL_INPUT:

                            IInputManualMessage iInputManual = (IInputManualMessage)e.getReceivedAC120();
                            List<InOutInfo> listInputInfoToFire = new List<InOutInfo>();

                            // Operations is indexed by slot, so entry i describes
                            // device.Inputs[i]. The loop stops at the shorter array, which skips
                            // extras instead of throwing: 8 operations on a panel with 4 inputs
                            // examine only slots 0 to 3.
                            for (int i = 0; i < iInputManual.Operations.Length && i < device.Inputs.Length; i++)
                            {

                                // Only slots with a real operation are recorded and fired; None
                                // means that input was not touched.
                                if (iInputManual.Operations[i] != ManualOperation.None)
                                {
                                    InOutInfo input = device.Inputs[i];
                                    // Each touched input gets a message-download row with
                                    // localized and English text, tagged with the input's own
                                    // IdPanel.
                                    listInputInfoToFire.Add(input);
                                    //Writing to the DB the message */
                                    ServerDatabase.Instance.InsertMessageDownload(e.Received, Strings.strManualOperation + " " + input.tDesc,
                                        Strings.GetEngByName("Manual operation") + " " + input.tDesc, device.BaseInfo.tDesc,
                                        input.IdPanel);
                                }

                            }

                            // One event carries all touched inputs together; if none were touched
                            // it still fires, with an empty array.
                            GetEventHub().FireDeviceEvent(iInputManual.Command, listInputInfoToFire.Cast<BaseEntityInfo>().ToArray(), e.Received);
                            break;

                        case AC215Commands.GC215_PANEL_MANUAL_OUTPUT:

                            IOutputManualMessage iOutputManual = (IOutputManualMessage)e.getReceivedAC120();
                            List<InOutInfo> listOutputInfoToFire = new List<InOutInfo>();
                            // Outputs and doors are merged into one array so its indexes line up
                            // with the operation slots of the output message; slot order is
                            // whatever PanelOutputsAndDoorArrray produces.
                            InOutInfo[] inOutputInfoArray = device.BaseInfo.PanelOutputsAndDoorArrray(device.Outputs, device.Doors);


                            for (int i = 0; i < iOutputManual.Operations.Length && i < inOutputInfoArray.Length; i++)
                            {
                                // Here each operation is a structure, and its OpType decides
                                // whether the slot was touched.
                                if (iOutputManual.Operations[i].OpType != ManualOutputOp.None)
                                {

                                    InOutInfo output = inOutputInfoArray[i];
                                    // The row for an output or door is tagged with the panel's
                                    // device.BaseInfo.ID rather than the entry's IdPanel.
                                    listOutputInfoToFire.Add(output);
                                    //Writing to DB
                                    ServerDatabase.Instance.InsertMessageDownload(e.Received, Strings.strManualOperation + " " + output.tDesc,
                                        Strings.GetEngByName("Manual operation") + " " + output.tDesc, device.BaseInfo.tDesc, device.BaseInfo.ID);

                                }
                            }

                            // All touched outputs and doors go out in a single event, empty or
                            // not.
                            GetEventHub().FireDeviceEvent(iOutputManual.Command, listOutputInfoToFire.Cast<BaseEntityInfo>().ToArray(), e.Received);


                            break;
                        case AC215Commands.GC215_PANEL_MANUAL_READER:

                            IReaderManualMessage iReaderManual = (IReaderManualMessage)e.getReceivedAC120();
                            List<ReaderInfo> readersToFire = new List<ReaderInfo>();

                            // Uses the same slot-matching rule as inputs, bounded by both
                            // Operations and device.Readers.
                            for (int i = 0; i < iReaderManual.Operations.Length && i < device.Readers.Length; i++)
                            {
                                if (iReaderManual.Operations[i] != ManualOperation.None)
                                {
                                    ReaderInfo reader = device.Readers[i];
                                    readersToFire.Add(reader);
                                    //Writing to the DB the message */
                                    ServerDatabase.Instance.InsertMessageDownload(e.Received, Strings.strManualOperation + " " + reader.tDesc,
                                        Strings.GetEngByName("Manual operation") + " " + reader.tDesc, device.BaseInfo.tDesc, reader.IdPanel);

                                }

                            }

                            // Readers are upcast to BaseEntityInfo so the same FireDeviceEvent
                            // overload serves every manual command.
                            GetEventHub().FireDeviceEvent(iReaderManual.Command, readersToFire.Cast<BaseEntityInfo>().ToArray(), e.Received);


                            break;
                        case AC215Commands.GC215_PANEL_READ_TIME:

                            // For a time-read reply the event names only the panel itself as the
                            // affected entity.
                            GetEventHub().FireDeviceEvent(e.getReceivedAC120().Command, new BaseEntityInfo[] { device.BaseInfo }, e.Received);

                            break;
                        // The case label is ConditionalCommandCode cast to the command enum, so it
                        // must differ from every other label for the switch to compile.
                        case (AC215Commands)ConditionalCommandCode:

                            // The event fires only when the message is a GatedMessage and its
                            // IsEnabled returns true; otherwise the message is dropped. The is
                            // test guards the cast that follows it.
                            if (e.getReceivedAC120() is GatedMessage && ((GatedMessage)e.getReceivedAC120()).IsEnabled())
                            {
                                GetEventHub().FireDeviceEvent(e.getReceivedAC120().Command, new BaseEntityInfo[] { device.BaseInfo }, e.Received);
                            }

                            break;
                        case AC215Commands.GC215_REQUEST_ANTIPASSBACK:

                            IForgiveAntipassbackMessage iForgiveApb = (IForgiveAntipassbackMessage)e.getReceivedAC120();
                            // The message carries slot numbers local to this panel, so the reader
                            // and the user are resolved through the database scoped by the panel
                            // ID. The user slot is mapped to a user number first and then to the
                            // employee record.
                            ReaderInfo readerF = ServerDatabase.Instance.GetReaderBySlot(iForgiveApb.Reader, device.BaseInfo.ID);
                            int userNumber = ServerDatabase.Instance.GetUserIdBySlot(iForgiveApb.UserSelection, device.BaseInfo.ID);
                            EmployeeInfo user = ServerDatabase.Instance.GetEmployeeByNumber(userNumber, false);
                            //Writing to the DB the message */
                            ServerDatabase.Instance.InsertMessageDownload(e.Received, Strings.strAntipassbackForgiveManually + " " + readerF.tDesc,
                                Strings.GetEngByName("Antipassback forgive") + " " + readerF.tDesc, user.tDesc, readerF.IdPanel);

                            // The forgive event carries both the reader and the user, in that
                            // order.
                            GetEventHub().FireDeviceEvent(iForgiveApb.Command, new BaseEntityInfo[] { readerF, user }, e.Received);

                            break;

                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a bad cast or a lookup failure, is logged and the event
                    // is dropped.
                    RILCommonDebug.ErrorLog(ex, true);
                }

            }

        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnPanelDetected(object sender, PanelDetectedEventArgs e)
        {
            
            // Returns at once when IsEnabled(416) is true, so detection is processed only when it
            // returns false.
            if (Resources.CryptoHelper.IsEnabled(416))
                return;

            try
            {

                
                // The log uses fallback text when the args carry no panel, but the fire call below
                // still passes whatever GetPanel returns.
                RILCommonDebug.DBG("Event triggered with detected panel: " + (e.GetPanel() != null ? e.GetPanel().IdNetwork + "," + e.GetPanel().IdHardware : "Some Panel"), false);

                // The global Detect command is cast into the AC215 command enum, and a literal
                // true takes the place where the manual-operation path passes e.Received.
                GetEventHub().FireDeviceEvent((AC215Commands)eGlobalCommands.Detect, new BaseEntityInfo[] { e.GetPanel() }, true);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnPanelStatusChanged(object sender, StatusChangedEventArgs e)
        {

            // Like panel detection, this handler skips all work when IsEnabled(420) returns true.
            if (Resources.CryptoHelper.IsEnabled(420))
                return;

            try
            {

                // e.Info must be a BasePanelInfo whose wStatus already holds the new status, while
                // e.PrevStatus holds the old status as a byte.
                BasePanelInfo panel = (BasePanelInfo)e.Info;
                RILCommonDebug.DBG(string.Format("Event triggered with SENDER: {0} {1}   Status: {2} -->  {3}", panel.IdNetwork, panel.IdHardware
                    , (ePanelStatus)e.PrevStatus
                    , (ePanelStatus)panel.wStatus
                    ), false);

                // Only the Disable and Enabled transitions have side effects; Calling, Busy,
                // NotAvailable and Init reach only the shared update after the switch.
                switch ((ePanelStatus)panel.wStatus)
                {

                    case ePanelStatus.Disable:

                        // Disabling a panel deletes its pending downloads, keyed by hardware id,
                        // so nothing already queued is sent to it later.
                        ServerDatabase.Instance.DeleteDownloadByPanel(panel.IdHardware);

                        break;

                    case ePanelStatus.Enabled:

                        // On recovery from a time mismatch over a modem network, a set-time
                        // download is queued. For example, a change from PanelTimeMismatch to
                        // Enabled on a modem Ac215PanelMessageReceiver inserts one
                        // GC215_PANEL_SET_TIME row for the pair (network ID, panel ID).
                        if (e.PrevStatus == (byte)ePanelStatus.PanelTimeMismatch)
                        {
                            // The as cast yields null for senders that are not networks, and the
                            // is test below then fails, so no cast exception is possible.
                            IPanelNetwork networkSender = sender as IPanelNetwork;
                            if (networkSender is Ac215PanelMessageReceiver &&
                                ((Ac215PanelMessageReceiver)networkSender).IsModemNetwork())
                            {

                                ServerDatabase.Instance.InsertDownload(new DownloadInfo(networkSender.Info.ID, panel.ID,
                                    AC215Commands.GC215_PANEL_SET_TIME, 0, 0, 0));

                            }
                        }

                        break;
                    case ePanelStatus.Calling:
                        break;
                    case ePanelStatus.Busy:
                        break;

                    case ePanelStatus.NotAvailable:


                        break;

                    case ePanelStatus.Init:




                        break;
                }
                // Whatever the status, the panel row is saved, a panel status event is fired with
                // code 0 and system status is refreshed, in that order.
                ServerDatabase.Instance.UpdatePanelStatus(panel);

                GetEventHub().FirePanelStatusEvent(0, panel);
                RefreshSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }


        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnNetworkStatusChanged(object sender, StatusChangedEventArgs e)
        {
            // This handler and every handler after it run only when their IsEnabled check returns
            // true.
            if (!Resources.CryptoHelper.IsEnabled(424))
                return;

            try
            {

                BaseNetworkInfo net = (BaseNetworkInfo)e.Info;
                RILCommonDebug.DBG("Event triggered  " + net.ID + "    " + (eNetworkStatus)net.wStatus, false);

                // A disabled network is forced to UnAvailable before the switch, which changes the
                // passed info object, so it takes the down path whatever status was reported.
                if (!net.bEnabled)
                { 

                    net.wStatus = (byte)eNetworkStatus.UnAvailable; 
                }

                switch ((eNetworkStatus)net.wStatus)
                {
                    // All down-like statuses share one path.
                    case eNetworkStatus.UnAvailable:
                    case eNetworkStatus.ModemComunicationError:
                    case eNetworkStatus.ModemRemoted:
                    case eNetworkStatus.Unmonitored:
                    case eNetworkStatus.Disconnected:

                        // Only modem networks track a connection time; storing NOT_CONNECTED makes
                        // the saved record show the modem as disconnected.
                        if (net is NetworkInfo && ((NetworkInfo)net).IsModemNetwork)
                        {
                            net.dtConnected = BaseNetworkInfo.NOT_CONNECTED;
                            // UpdateNetwork returns the record that replaces net for the rest of
                            // the method, so the later status write and events use the saved copy.
                            net = ServerDatabase.Instance.UpdateNetwork(net, true);
                            RefreshSystemStatus();

                        }

                        break;

                    case eNetworkStatus.Available:

                        if (net is NetworkInfo && ((NetworkInfo)net).IsModemNetwork)
                        {

                            // The connection time is stamped in local time.
                            net.dtConnected = DateTime.Now;
                            net = ServerDatabase.Instance.UpdateNetwork(net, true);
                            RefreshSystemStatus();

                            //Check & enqueue a GC215_COMMUNICATION_CONNECT message for all panels in the network.

                            BasePanelInfo[] panelsList = ServerDatabase.Instance.GetPanelsEnabledByNet(net.ID, true);

                            // Each panel returned for the network gets a
                            // GC215_COMMUNICATION_CONNECT download queued as soon as the modem
                            // becomes available.
                            foreach (BasePanelInfo panel in panelsList)
                            {

                                ServerDatabase.Instance.InsertDownload(new DownloadInfo(net.ID, panel.ID,
                                                              AC215Commands.GC215_COMMUNICATION_CONNECT, 0, 0, 0));

                            }

                        }



                        break;

                    default:

                        break;


                }

                // The status is stored for every network, whether modem or not.
                ServerDatabase.Instance.UpdateNetworkStatus(net.ID, (eNetworkStatus)net.wStatus);

                // The server status is recomputed and broadcast only while the server is Running,
                // Starting, Loading or Connecting; in any other state the broadcast is skipped.
                switch (SystemState.ServerStatus)
                {
                    case eServerStatus.Running:
                    case eServerStatus.Starting:
                    case eServerStatus.Loading:
                    case eServerStatus.Connecting:

                        GetEventHub().FireServerStatusChanged(new ServerStatusChangedEventArgs(ComputeServerStatus()));

                        break;

                    default:

                        break;

                }

                // The network event is fired after the database write, so listeners that read the
                // database see the new status.
                GetEventHub().FireNetworkStatusEvent(0, net);

                RefreshSystemStatus();
            }
            catch (Exception ex)
            {

                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs e)
        {
            if (!Resources.CryptoHelper.IsEnabled(428))
                return;
            try
            {
                RILCommonDebug.DBG(e.GetLinkedMessage().NetworkId + "," + e.GetLinkedMessage().GetPanelId() + " : " + e.GetLinkedMessage().GetType().Name + " : " + e.GetStatus().ToString(), false);
                
                // A MessageId of 0 skips deletion; any other id deletes the matching download row,
                // whatever GetStatus reports.
                if (e.GetLinkedMessage().MessageId != 0)
                {
                    ServerDatabase.Instance.DeleteDownload(e.GetLinkedMessage().MessageId);                                           
                }
            }
            catch (Exception ex)
            {

                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnModemCommand(object sender, ModemCommandEventArgs e)
        {
            if (!Resources.CryptoHelper.IsEnabled(432))
                return;
            try
            {

                // The sender must be the network line that raised the modem command.
                IPanelNetwork trLine = (IPanelNetwork)sender;

                RILCommonDebug.DBG("Event triggered  " + trLine.Info.ID + "   " + e.Command, false);

                // The modem command is broadcast first, for every command value, before any
                // connection handling.
                GetEventHub().FireModemCommandStatus(e.Command, trLine.Info.ID);

                switch (e.Command)
                {                    
                    case eModemStatus.OFF_LINE:
                    case eModemStatus.ON_LINE:
                        

                        // For OFF_LINE or ON_LINE, the connection is removed through
                        // NetworksManager only when the network ID is 0; other networks only
                        // refresh status.
                        if (trLine.Info.ID == 0)
                        {
                            Brarenix.Musketeer.Server.NetworksManager.Instance.RemoveConnection(0);
                        }
                        break;                    
                }
                // Status is refreshed after every modem command, whether or not a connection was
                // removed.
                RefreshSystemStatus();

            }
            catch (Exception ex)
            {

                RILCommonDebug.ErrorLog(ex, true);
            }

        }

        /// <summary>
        /// Handling the events of the event manager.
        /// </summary>
        private void OnFirmwareProgramming(object sender, FirmwareProgrammingEventArgs e)
        {
            if (!Resources.CryptoHelper.IsEnabled(436))
                return;

            try
            {
                IPanel device = (IPanel)sender;

                RILCommonDebug.DBG(device.BaseInfo.IdNetwork + "," + device.BaseInfo.IdHardware + " : " +
                                        e.GetStatus() + " : " + e.GetProblem(), false);

                // If the status matches none of the three cases, these empty defaults stay and
                // blsPanel stays true, so a row with empty title and description is still
                // inserted.
                string stDesc = "";
                string stTitle = "";
                string stDetailDesc = "";
                bool blsPanel = true;

                switch (e.GetStatus())
                {
                    case eDownloadFirmwareStatus.Starting:

                        stTitle = Strings.strStarted;
                        stDesc = Strings.GetEngByName("Firmware download started");

                        break;
                    case eDownloadFirmwareStatus.End:

                        stTitle = Strings.strComplete;
                        stDesc = Strings.GetEngByName("Firmware download ended successfully");

                        break;
                    case eDownloadFirmwareStatus.Error:

                        stTitle = Strings.strFailed;
                        stDesc = Strings.GetEngByName("Firmware download failure");
                        stDetailDesc = e.GetProblem();
                        // On error, a row is written only when the device's BaseInfo is a
                        // PanelInfo; Starting and End always write one.
                        blsPanel = (device.BaseInfo is PanelInfo);

                        break;
                }

                // The row pairs the title with the English description and, on error only, the
                // problem text returned by GetProblem.
                if (blsPanel)
                {
                    //Writing to the DB the message */
                    ServerDatabase.Instance.InsertMessageForm(stTitle, stDesc, Strings.strFirmware_update,
                        Strings.GetEngByName("Device"), device.BaseInfo.tDesc, device.BaseInfo.tDesc,
                        device.BaseInfo.ID, ServerRoot.CompanySolution.tSoftwareName, 0, "", stDetailDesc,
                        Strings.GetEngByName("Service"));
                }

            }
            catch (Exception ex)
            {

                RILCommonDebug.ErrorLog(ex, true);
            }

        }
    }
}
