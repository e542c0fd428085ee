/*
 * Keeps the server's live panel network connections in step with configuration changes, and turns
 * the status frames those panels send into database updates and dispatched events. Network and
 * panel add, update and remove requests look up the connection in NetworksManager by network ID.
 * Depending on the request, they build a new Ac215PanelMessageReceiver or Ac825PanelNetwork,
 * reconfigure the existing connection, or tear it down. Every network built here gets the same
 * handler set, and each handler only wraps its arguments in a DatabaseEventMessage and posts it to
 * the shared PanelEventHandler. The Process* methods decode bit-packed status bytes into inputs,
 * outputs, doors, readers and sounder, and write to ServerDatabase and fire an event only for
 * items whose value changed. Most methods catch and log their own exceptions, so their callers
 * never see a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Ac825Panels;
using PanelProtocol;
using SOLLERACommonDebug = Brarenix.Musketeer.Shared.SOLLERAShared.SOLLERACommonDebug;
using NetworkInfo = Brarenix.Musketeer.Shared.ACEntities.NetworkInfo;
using NetworksManager = Brarenix.Musketeer.Server.NetworksManager;
using PanelExt825Info = Brarenix.Musketeer.Shared.ACEntities.PanelExt825Info;
using PanelInfo = Brarenix.Musketeer.Shared.ACEntities.PanelInfo;

namespace PanelSync
{
    /// <summary>
    /// Owns no connections itself: every live connection lives in NetworksManager, and this class
    /// only creates, reconfigures, removes and listens to them.
    /// </summary>
    internal class NetworkEventHandler
    {
        #region Fields

        /// <summary>
        /// Receives every posted network event message, is asked to refresh server and system
        /// status, and applies links when an input goes short; its StatusRefreshed event is also
        /// detached from AC215 receivers on teardown.
        /// </summary>
        private PanelEvents.PanelEventHandler panelEventHandler;

        /// <summary>
        /// Raises the per-item status events (panel, input, output, door, reader) after a change
        /// has been stored.
        /// </summary>
        private xnUEcawoL1LDySEtoG.EventDispatcher eventDispatcher;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Stores both collaborators as given; nothing here checks them.
        /// </summary>
        public NetworkEventHandler(PanelEvents.PanelEventHandler handler, xnUEcawoL1LDySEtoG.EventDispatcher dispatcher)
        {
            panelEventHandler = null;
            eventDispatcher = null;
            panelEventHandler = handler;
            eventDispatcher = dispatcher;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Delete a given network helper.
        /// </summary>
        /// <param name="networkInfo">the network information.</param>
        internal void RemoveNetwork(BaseNetworkInfo networkInfo)
        {
            try
            {
                // Only an existing connection is destroyed; for an unknown ID the method only
                // refreshes the system status.
                if (NetworksManager.Instance.ConnectionExists(networkInfo.ID))
                {
                    DestroyNetwork(networkInfo.ID);

                    // DestroyNetwork also deletes this network's downloads inside its own try
                    // block; this second delete runs after it returns.
                    ServerDatabase.Instance.DeleteDownloadByNetwork(networkInfo.ID);
                    // Server status is refreshed only when a connection was actually removed.
                    panelEventHandler.RefreshServerStatus();
                }
                // Runs whether or not a connection existed.
                panelEventHandler.RefreshSystemStatus();
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Builds and starts a connection for a network that has none yet; an existing connection
        /// is left alone and only the system status is refreshed.
        /// </summary>
        internal void StartNetwork(BaseNetworkInfo networkInfo)
        {
            try
            {
                if (false == NetworksManager.Instance.ConnectionExists(networkInfo.ID))
                {
                    ModemSupport.IPanelNetwork net;
                    // The concrete info type picks the connection kind, and AC825 networks are
                    // created with forceConnect true, so their panels are loaded through
                    // SetPanelInfos. Any other BaseNetworkInfo returns here without refreshing
                    // either status.
                    if (networkInfo is NetworkInfo)
                        net = CreateNetwork((NetworkInfo)networkInfo);
                    else if (networkInfo is Ac825NetworkInfo)
                        net = CreateAc825Network((Ac825NetworkInfo)networkInfo, true);
                    else
                        return;

                    // Create* returns null after logging when construction throws, so polling
                    // starts only for a connection that was built and has an Info.
                    if (net != null && net.Info != null)
                    {
                        net.StartPooling();
                    }
                    // Server status is refreshed even when creation returned null.
                    panelEventHandler.RefreshServerStatus();
                }
                panelEventHandler.RefreshSystemStatus();
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Update a given network.
        /// </summary>
        /// <param name="networkInfo">the network information.</param>
        internal void UpdateNetwork(BaseNetworkInfo networkInfo)
        {
            try
            {
                // An ID of 0 marks a network with no database identity; it gets no connection
                // work, only the system status refresh.
                if (networkInfo.ID != 0)
                {
                    ModemSupport.IPanelNetwork net;
                    // An existing connection is reused: polling is stopped with true, the new info
                    // is swapped in, and polling restarts below with it.
                    if (NetworksManager.Instance.ConnectionExists(networkInfo.ID))
                    {
                        net = NetworksManager.Instance.FindConnection(networkInfo.ID);
                        net.StopPooling(true);
                        net.Info = networkInfo;
                    }
                    else
                    {
                        // With no connection yet, one is built as in StartNetwork, except that
                        // AC825 networks take the default forceConnect false and so load panels
                        // through ApplyPanelInfos.
                        if (networkInfo is NetworkInfo)
                            net = CreateNetwork((NetworkInfo)networkInfo);
                        else if (networkInfo is Ac825NetworkInfo)
                            net = CreateAc825Network((Ac825NetworkInfo)networkInfo);
                        else
                            return;
                    }

                    // Sleep(0) gives the rest of the current time slice to other ready threads
                    // before polling restarts.
                    Thread.Sleep(0);
                    net.StartPooling();
                }
                panelEventHandler.RefreshSystemStatus();
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        /// <summary>
        /// Delete a given panel helper.
        /// </summary>
        /// <param name="panelInfo">the panel information.</param>
        internal void RemovePanel(BasePanelInfo panelInfo)
        {
            try
            {
                // Panels with IdNetwork 0 belong to no network and are skipped entirely, including
                // the download cleanup.
                if (panelInfo.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.ConnectionExists(panelInfo.IdNetwork))
                    {
                        // AC215 panels are deleted from the receiver directly by hardware address,
                        // while AC825 panels and their extensions are queued for deletion; if the
                        // connection is not of the expected class, the as-cast yields null and
                        // nothing is removed.
                        if (panelInfo is PanelInfo)
                        {
                            var net = NetworksManager.Instance.FindConnection(panelInfo.IdNetwork) as Ac215PanelMessageReceiver;
                            if (net != null)
                            {
                                net.DeletePanel(panelInfo.IdHardware);
                            }
                        }
                        else
                            if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info)
                        {
                            var net = NetworksManager.Instance.FindConnection(panelInfo.IdNetwork) as Ac825PanelNetwork;
                            if (net != null)
                            {
                                net.QueueDeletePanel(panelInfo.IdHardware);
                            }
                        }                           

                    }
                    // Downloads for the panel are deleted by its database ID even when its network
                    // has no live connection.
                    ServerDatabase.Instance.DeleteDownloadByPanel(panelInfo.ID);
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }
        /// <summary>
        /// Insert a new panel helper.
        /// </summary>
        /// <param name="panelInfo">the panel information.</param>
        internal void AddPanel(BasePanelInfo panelInfo)
        {
            try
            {
                if (panelInfo.IdNetwork != 0)
                {
                    // Only a panel whose network is currently connected is pushed to it;
                    // CreateNetwork and CreateAc825Network load a network's stored panels from the
                    // database when the connection is built.
                    if (NetworksManager.Instance.ConnectionExists(panelInfo.IdNetwork))
                    {
                        SOLLERACommonDebug.DBG("AddingPANEL:" + panelInfo.tDesc);
                        // The panel type picks both the expected connection class and the call: a
                        // direct insert for AC215, a queued insert for AC825 panels and
                        // extensions.
                        if (panelInfo is PanelInfo)
                        {
                            var net = NetworksManager.Instance.FindConnection(panelInfo.IdNetwork) as Ac215PanelMessageReceiver;
                            if (net != null)
                            {
                                net.InsertPanel(panelInfo as PanelInfo , true);
                            }
                        }
                        else if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info)
                        {
                            var net = NetworksManager.Instance.FindConnection(panelInfo.IdNetwork) as Ac825PanelNetwork;
                            if (net != null)
                            {
                                net.QueuePanelInsert(panelInfo, true);
                            }
                        }                                                           

                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Update a given panel helper.
        /// </summary>
        /// <param name="panelInfo">the panel information.</param>
        internal void UpdatePanel(BasePanelInfo panelInfo)
        {
            try
            {
                if (panelInfo.IdNetwork != 0)
                {
                    // Panels of an unconnected network are ignored here.
                    if (NetworksManager.Instance.ConnectionExists(panelInfo.IdNetwork))
                    {
                        var net = NetworksManager.Instance.FindConnection(panelInfo.IdNetwork);
                        // While the network is not enabled, the enabled flag and type are copied
                        // straight into the live panel found by hardware address. A panel status
                        // event is fired only when either of them actually changed.
                        if (false == net.Enabled)
                        {
                            var panel = net[panelInfo.IdHardware];
                            if (panel != null)
                            {
                                // The change test must run before the two assignments below
                                // overwrite the old values.
                                var change = panelInfo.bEnabled != panel.BaseInfo.bEnabled || panelInfo.wACType != panel.BaseInfo.wACType;

                                panel.BaseInfo.bEnabled = panelInfo.bEnabled;
                                panel.BaseInfo.wACType = panelInfo.wACType;
                                if (change)
                                    eventDispatcher.FirePanelStatusEvent(AC215Commands.COMMND_GET_PANEL_STATUS, panelInfo);
                            }
                        }
                        // Forwarded for enabled and disabled networks alike.
                        net.UpdatePanel(panelInfo);
                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }
        #endregion Methods

        /// <summary>
        /// Builds an AC215 receiver, wires its events, loads its panels and cameras, registers it
        /// and returns it; returns null after logging if any step throws.
        /// </summary>
        internal Ac215PanelMessageReceiver CreateNetwork(NetworkInfo networkInfo)
        {
            try
            {
                // The status is captured before construction because the constructor may change it
                // while no handler is attached yet.
                var oldStatus = networkInfo.wStatus;
                var net = new Ac215PanelMessageReceiver(networkInfo);
             
                SubscribeNetworkEvents(net);

                // These two events exist only on the AC215 receiver, so they are wired here rather
                // than in SubscribeNetworkEvents; UnsubscribeNetworkEvents removes them for that
                // class.
                net.PanelPasswordRequested += OnPanelPassword;

                net.ModemCommandIssued += OnModemCommand;

                // A status change made during construction is reported by calling OnStatusChanged
                // directly, because the subscription above came too late to catch it.
                if (oldStatus != net.Info.wStatus)
                {
                    OnStatusChanged(net, new StatusChangedEventArgs(net.Info, networkInfo.wStatus));
                }

                // A network with ID 0 has nothing stored to load.
                if (networkInfo.ID != 0)
                {
                    net.SetPanels(ServerDatabase.Instance.GetPanelsByNet(networkInfo.ID).Cast<PanelInfo>(), ServerDatabase.Instance.GetLinksPanel());
                    net.SetCameras(ServerDatabase.Instance.GetCameraViTraxByNetworkId(networkInfo.ID));
                }
                // Registration comes last, so if loading panels or cameras throws, no connection
                // is left in NetworksManager.
                NetworksManager.Instance.AddConnection(net);
                return net;
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
                return null;
            }
        }

        /// <summary>
        /// Builds an AC825 network, reporting a status change made during construction the same way
        /// CreateNetwork does.
        /// </summary>
        internal Ac825PanelNetwork CreateAc825Network(Ac825NetworkInfo networkInfo , bool forceConnect = false)
        {
            try
            {
                var oldStatus = networkInfo.wStatus;
                var net = new Ac825PanelNetwork(networkInfo);
                SubscribeNetworkEvents(net);
                if (oldStatus != net.Info.wStatus)
                {
                    OnStatusChanged(net, new StatusChangedEventArgs(net.Info, networkInfo.wStatus));
                }
                // Unlike CreateNetwork, the connection is registered before its panels are loaded,
                // so if loading throws, the connection stays in NetworksManager while null is
                // returned.
                NetworksManager.Instance.AddConnection(net);
                if (networkInfo.ID != 0)
                {
                    // forceConnect true (from StartNetwork) sets the stored panel infos; false
                    // (from UpdateNetwork) applies them with a final false argument.
                    if (forceConnect)
                    {
                        net.SetPanelInfos(ServerDatabase.Instance.GetFullPanelsByNet(networkInfo.ID).Cast<BasePanelInfo>(), ServerDatabase.Instance.GetLinksPanel());
                    }
                    else
                        net.ApplyPanelInfos(ServerDatabase.Instance.GetFullPanelsByNet(networkInfo.ID).Cast<BasePanelInfo>(), ServerDatabase.Instance.GetLinksPanel() , false);
                }
                return net;
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
                return null;
            }
        }



        /// <summary>
        /// Attaches this object's handlers to every event the two network kinds share.
        /// UnsubscribeNetworkEvents removes the same 22 handlers, so a handler added here must also
        /// be removed there, or the network keeps this object reachable through its event.
        /// </summary>
        private void SubscribeNetworkEvents(ModemSupport.IPanelNetwork network)
        {
            network.AnswerAck80 += OnAnswerAck80;

            network.AnswerEvents += OnAnswerEvents;

            network.AnswerFirmVer += OnAnswerFirmVer;

            network.AnswerFirmwareAck += OnAnswerFirmware;

            network.AnswerTime += OnAnswerTime;

            network.AnswerUsersStatus += OnUsersStatus;

            network.EventNumChanged += OnEventNumChanged;

            network.NetworkFailed += OnNetworkFailed;

            network.PanelFailed += OnPanelFailed;

            network.PanelFailCanceled += OnPanelFailCanceled;

            network.TimeOutNow += OnTimeOutNow;

            network.TransportState += OnTransportState;

            network.ManualOperationState += OnManualOperationState;

            network.PanelDetected += OnPanelDetected;

            network._ehSearchExtensionManual += OnSearchExtensionManual;

            network.PanelStatusChanged += OnPanelStatusChanged;

            network.LinkedMessageFinished += OnLinkedMessageFinished;

            network.FirmwareProgrammingStatus += OnFirmwareProgramming;

            network.FullUploadStatus += OnFullUploadStatus;

            network.PanelsUpdated += OnPanelsUpdated;

            network.StatusChanged += OnStatusChanged;

            network.FirmwareProgrammAC825ExtensionsState += OnFirmwareAc825ExtensionsState;
        }

        /// <summary>
        /// Tears down a live connection in a fixed order: hardware-specific cleanup, stop polling,
        /// detach handlers, unregister, drop its downloads. An unknown ID does nothing beyond the
        /// debug line.
        /// </summary>
        private void DestroyNetwork(int networkId)
        {
            try
            {
                SOLLERACommonDebug.DBG("Deleting..." + networkId, false, "IsNetworkExists");
                if (NetworksManager.Instance.ConnectionExists(networkId))
                {
                    var net = NetworksManager.Instance.FindConnection(networkId);
                    // A connected AC215 modem network has its modem reset before the receiver is
                    // disposed; AC825 networks only have their queued panel messages cleared.
                    if (net is Ac215PanelMessageReceiver)
                    {
                        var receiver = (Ac215PanelMessageReceiver)net;
                        if (receiver.Connected && receiver.IsModemNetwork())
                            receiver.ResetModem();
                        receiver.Dispose();
                    }
                    else
                        if(net is Ac825PanelNetwork)
                        ((Ac825PanelNetwork)net).ClearPanelsMessages();

                    // Polling is stopped with false here, whereas UpdateNetwork, which keeps the
                    // connection, passes true.
                    net.StopPooling(false);

                    // Handlers are detached before the connection is unregistered, so later events
                    // from it no longer reach this object.
                    UnsubscribeNetworkEvents(net);

                    NetworksManager.Instance.RemoveConnection(networkId);

                    ServerDatabase.Instance.DeleteDownloadByNetwork(networkId);
                }
            }
            catch (Exception ex)
            {
                SOLLERACommonDebug.ErrorLog(ex, true, "IsNetworkExists");
            }
        }

        /// <summary>
        /// Removes everything SubscribeNetworkEvents and CreateNetwork attached, plus the AC215
        /// redial-timer handler on panelEventHandler.StatusRefreshed.
        /// </summary>
        internal void UnsubscribeNetworkEvents(ModemSupport.IPanelNetwork network)
        {
            try
            {
                if (network is Ac215PanelMessageReceiver)
                {
                    // Removing a delegate that was never added has no effect on a .NET event, so
                    // this line runs the same whether or not OnRedialTimerTick was attached.
                    panelEventHandler.StatusRefreshed -= ((Ac215PanelMessageReceiver)network).OnRedialTimerTick;

                    ((Ac215PanelMessageReceiver)network).PanelPasswordRequested -= OnPanelPassword;

                    ((Ac215PanelMessageReceiver)network).ModemCommandIssued -= OnModemCommand;
                }
                network.AnswerAck80 -= OnAnswerAck80;

                network.AnswerEvents -= OnAnswerEvents;

                network.AnswerFirmVer -= OnAnswerFirmVer;

                network.AnswerFirmwareAck -= OnAnswerFirmware;

                network.AnswerTime -= OnAnswerTime;

                network.AnswerUsersStatus -= OnUsersStatus;

                network.EventNumChanged -= OnEventNumChanged;

                network.NetworkFailed -= OnNetworkFailed;

                network.PanelFailed -= OnPanelFailed;

                network.PanelFailCanceled -= OnPanelFailCanceled;

                network.TimeOutNow -= OnTimeOutNow;

                network.TransportState -= OnTransportState;

                network.ManualOperationState -= OnManualOperationState;

                network.PanelDetected -= OnPanelDetected;

                network._ehSearchExtensionManual -= OnSearchExtensionManual;

                network.PanelStatusChanged -= OnPanelStatusChanged;

                network.StatusChanged -= OnStatusChanged;

                network.LinkedMessageFinished -= OnLinkedMessageFinished;

                network.FirmwareProgrammingStatus -= OnFirmwareProgramming;

                network.FullUploadStatus -= OnFullUploadStatus;

                network.PanelsUpdated -= OnPanelsUpdated;

                network.FirmwareProgrammAC825ExtensionsState -= OnFirmwareAc825ExtensionsState;
            }
            catch (Exception ex) { SOLLERACommonDebug.ErrorLog(ex); }
        }

        #region
        /// <summary>
        /// Each handler below does no processing of its own: it wraps sender, arguments and a
        /// DatabaseEventKind into a DatabaseEventMessage and posts it to panelEventHandler. Any
        /// exception is logged rather than thrown back to the network that raised the event.
        /// </summary>
        internal void OnAnswerAck80(object sender, AnswerAck80EventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerAck80));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Besides posting, this handler logs each receipt under its own debug category, which its
        /// error log also uses.
        /// </summary>
        internal void OnAnswerEvents(object sender, AnswerEventsEventArgs e)
        {
            try
            {
                SOLLERACommonDebug.DBG("Received", false, "nethelper_AnswerEvents");
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerEvents));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "nethelper_AnswerEvents");
            }
        }

        /// <summary>
        /// Attached to AnswerFirmwareAck; the posted kind is AnswerFirmware.
        /// </summary>
        internal void OnAnswerFirmware(object sender, AnswerFirmwareEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerFirmware));

            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnAnswerFirmVer(object sender, AnswerFirmVerEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerFirmVer));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnTimeOutNow(object sender, TimeOutNowEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.TimeOutNow));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnTransportState(object sender, TransportStateEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.TransportState));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnPanelFailed(object sender, PanelFailedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelFailed));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Failure cancellation arrives with the shared EntityEventArgs rather than a dedicated
        /// type.
        /// </summary>
        internal void OnPanelFailCanceled(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelFailCanceled));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnUsersStatus(object sender, AnswerUsersStatusEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerUsersStatus));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        internal void OnAnswerTime(object sender, AnswerTimeEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.AnswerTime));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// NetworkFailed carries plain EventArgs, so the posted message holds little beyond the
        /// sender.
        /// </summary>
        internal void OnNetworkFailed(object sender, System.EventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.NetworkFailed));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }
        internal void OnEventNumChanged(object sender, EventNumChangedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.EventNumChanged));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        /// <summary>
        /// Attached only to AC215 receivers, in CreateNetwork.
        /// </summary>
        internal void OnPanelPassword(object sender, PanelPasswordEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelPassword));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        internal void OnManualOperationState(object sender, ManualOperationStateEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.ManualOperationState));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Handles FirmwareProgrammAC825ExtensionsState, whose arguments are
        /// ManualOperationStateEventArgs.
        /// </summary>
        internal void OnFirmwareAc825ExtensionsState(object sender, ManualOperationStateEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.FirmwareAc825ExtensionsState));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnPanelDetected(object sender, PanelDetectedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelDetected));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Attached to the network's _ehSearchExtensionManual event.
        /// </summary>
        internal void OnSearchExtensionManual(object sender, SearchExtensionManualEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.SearchExtensionManual));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnPanelStatusChanged(object sender, StatusChangedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelStatusChanged));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }
        /// <summary>
        /// Also invoked directly by CreateNetwork and CreateAc825Network for a status change made
        /// during construction.
        /// </summary>
        internal void OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.StatusChanged));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        internal void OnLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.LinkedMessageFinished));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Attached only to AC215 receivers, in CreateNetwork.
        /// </summary>
        internal void OnModemCommand(object sender, ModemCommandEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.ModemCommand));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }


        internal void OnFirmwareProgramming(object sender, FirmwareProgrammingEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.FirmwareProgramming));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        internal void OnFullUploadStatus(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.FullUploadEventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.FullUploadStatus));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// PanelsUpdated carries plain EventArgs, so the message holds only the sender.
        /// </summary>
        internal void OnPanelsUpdated(object sender, System.EventArgs e)
        {
            try
            {
                panelEventHandler.PostMessage(new DatabaseEventMessages.DatabaseEventMessage(sender, e, PanelEventCodes.DatabaseEventKind.PanelsUpdated));
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex);
            }
        }

        /// <summary>
        /// Turns AC825 configuration mode on or off for the first connection whose Info.ID matches;
        /// an unknown ID does nothing. This method has no catch, so exceptions reach the caller.
        /// </summary>
        internal void SetConfigurationMode(int networkId, bool enabled)
        {
            var net = NetworksManager.Instance.GetConnectionList().FirstOrDefault(n => n.Info.ID == networkId);
            if (net != null)
                net.AddConfigurationModeAC825(enabled);


        }

        /// <summary>
        /// Sends one full-area message per distinct panel that owns a reader in the area, addressed
        /// by hardware ID; panels with no live connection are skipped. This method has no catch
        /// either.
        /// </summary>
        internal void SendAreaMessage(AccAreaInfo area, byte unlockLevel, bool armLocation)
        {
            SOLLERACommonDebug.DBG("Full Update: at AreaId=" + area.tDescCarParking + "," + unlockLevel + "," + armLocation.ToString(), false, "CNetworkManager_OnFullAreaUpdate");
            // Distinct keeps a panel with several readers in the area from getting the message
            // twice; readers on panels 4, 4 and 9 give two messages.
            var readers = area.AreaReaders.Select(r => r.IdPanel).Distinct().ToArray();
            foreach (var pnl in readers)
            {
                // The connection is found by searching every live connection's panels for the
                // database ID; First below cannot fail because this search just matched.
                var net = NetworksManager.Instance.GetConnectionList().FirstOrDefault(n => n.Panels.Any(p => p.BaseInfo.ID == pnl));
                if (net != null)
                {
                    var panel = net.Panels.First(p => p.BaseInfo.ID == pnl);
                    net.AddFullAreaMessage(panel.BaseInfo.IdHardware, unlockLevel, armLocation, area);
                }
            }
        }

        /// <summary>
        /// Decodes an AC215 status frame for up to 12 inputs: two-bit states in bytes 5 to 7, armed
        /// bits in bytes 8 and 9, and manual bits in bytes 10 and 11. Each input whose value
        /// changed is stored, given its door ID and announced.
        /// </summary>
        internal void ProcessInputStatus(Panel panel, byte[] data)
        {
            try
            {
                byte oldValue;
                short val;
                byte[] tmp = new byte[2];
                // Each of bytes 5, 6 and 7 packs four inputs, lowest two bits first. For example,
                // byte 6 = 0x09 (00 00 10 01) gives input 4 state 1 (close), input 5 state 2
                // (short), and inputs 6 and 7 state 0 (release).
                for (int index = 0; index < 3; index++)
                {
                    val = data[index + 5];
                    // The length bound stops early on panels with fewer than 12 inputs.
                    for (int i = 0; i < 4 && index * 4 + i < panel.Inputs.Length; i++)
                    {
                        InOutInfo info = panel.Inputs[index * 4 + i];
                        oldValue = info.wStatus;
                        // A two-bit value of 3 matches no case and leaves the previous status in
                        // place.
                        switch (val & 0x03)
                        {
                            case 0:
                                info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_RELEASE;
                                break;
                            case 1:
                                info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_CLOSE;
                                break;
                            case 2:
                                info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_SHORT;
                                break;
                        }
                        // Nothing is written or fired unless the state changed, so a repeated
                        // frame causes no database writes.
                        if (info.wStatus != oldValue)
                        {
                            ServerDatabase.Instance.UpdateInputStatus(info);
                            SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnInOutUpdate");
                            info.DoorId = ServerDatabase.Instance.GetDoorID(info.ID);
                            eventDispatcher.FireInputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                            // A change into the short state also runs the links configured for
                            // that input.
                            if (info.wStatus == (byte)eInOutStatus.IN_OUT_STATUS_SHORT)
                            {
                                panelEventHandler.ApplyLinksToInput(panel, info);
                            }
                        }
                        val >>= 2;
                    }

                }

                // Bytes 8 and 9 form a 16-bit little-endian mask, one armed bit per input with bit
                // 0 for input 0. On a big-endian host the copy is reversed so ToInt16 still reads
                // it that way: 0x05, 0x00 gives 5, arming inputs 0 and 2.
                Array.Copy(data, 8, tmp, 0, 2);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(tmp);
                val = BitConverter.ToInt16(tmp, 0);
                for (int index = 0; index < 12 && index < panel.Inputs.Length; index++)
                {
                    InOutInfo info = panel.Inputs[index];
                    oldValue = info.wInputArmed;
                    info.wInputArmed = (byte)(val & 0x01);
                    if (info.wInputArmed != oldValue)
                    {
                        ServerDatabase.Instance.UpdateInputStatus(info);
                        SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnInOutUpdate");
                        info.DoorId = ServerDatabase.Instance.GetDoorID(info.ID);
                        eventDispatcher.FireInputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                    }
                    val >>= 1;
                }

                // Bytes 10 and 11 are decoded the same way into the manual flag.
                Array.Copy(data, 10, tmp, 0, 2);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(tmp);
                val = BitConverter.ToInt16(tmp, 0);
                for (int index = 0; index < 12 && index < panel.Inputs.Length; index++)
                {
                    InOutInfo info = panel.Inputs[index];
                    oldValue = info.wStatusManual;
                    info.wStatusManual = (byte)(val & 0x01);
                    if (info.wStatusManual != oldValue)
                    {
                        ServerDatabase.Instance.UpdateInputStatus(info);
                        SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnInOutUpdate");
                        info.DoorId = ServerDatabase.Instance.GetDoorID(info.ID);
                        eventDispatcher.FireInputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                    }
                    val >>= 1;
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnInOutUpdate");
            }
        }
        /// <summary>
        /// Decodes one status bit and one lock bit per output position, from byte 0 and byte 2 with
        /// bit 0 first, for at most 8 positions. Each position is handed to a door or a plain
        /// output.
        /// </summary>
        internal void ProcessOutputStatus(Panel panel, IList<byte> data)
        {
            try
            {
                byte val = data[0];
                byte valLock = data[2];
                // A position goes to the next unmatched door when that door's IdOutput equals the
                // 1-based position, otherwise to the next plain output. With doors on outputs 1
                // and 3 and two outputs, positions 0 to 3 map to door 0, output 0, door 1, output
                // 1. Because dcounter only moves forward, doors are matched only when ordered by
                // ascending IdOutput.
                for (int did = 0, dcounter = 0, oCounter = 0; did < 8 && did < panel.Doors.Length + panel.Outputs.Length; did++)
                {
                    byte oldValue, oldValue2;
                    if (dcounter < panel.Doors.Length && panel.Doors[dcounter].IdOutput == did + 1)
                    {
                        DoorInfo info = panel.Doors[dcounter];
                        oldValue = info.wStatus;
                        info.wStatus = (byte)(val & 0x01);
                        oldValue2 = info.wStatusManual;
                        info.wStatusManual = (byte)(valLock & 0x01);
                        if (oldValue != info.wStatus || oldValue2 != info.wStatusManual)
                        {
                            ServerDatabase.Instance.UpdateDoorStatus(info);
                            SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (byte)info.wStatus, false, "OnDoorUpdate");

                            eventDispatcher.FireDoorStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                        }
                        dcounter++;
                    }
                    else if (oCounter < panel.Outputs.Length)
                    {
                        InOutInfo info = panel.Outputs[oCounter];
                        oldValue = info.wStatus;
                        info.wStatus = (byte)(val & 0x01);
                        oldValue2 = info.wStatusManual;
                        info.wStatusManual = (byte)(valLock & 0x01);
                        if (oldValue != info.wStatus || oldValue2 != info.wStatusManual)
                        {
                            ServerDatabase.Instance.UpdateOutputStatus(info);
                            SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnDoorUpdate");
                            eventDispatcher.FireOutputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                        }
                        oCounter++;
                    }
                    // Both masks shift at every position, whether or not an item consumed it.
                    val >>= 1;
                    valLock >>= 1;
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnDoorUpdate");
            }
        }

        /// <summary>
        /// Decodes up to 8 reader modes from a 32-bit little-endian word in bytes 12 to 15, four
        /// bits per reader with only the low three used. It also reads one manual bit per reader
        /// from byte 16.
        /// </summary>
        internal void ProcessReaderStatus(Panel panel, byte[] data)
        {
            try
            {
                byte valLock = data[16];
                byte[] val = new byte[4];
                Array.Copy(data, 12, val, 0, val.Length);//+15
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(val);
                int value = BitConverter.ToInt32(val, 0);
                // value shifts by four after each reader, so reader 0 reads bits 0 to 2 and reader
                // 1 bits 4 to 6; bytes 0x21, 0x00, 0x00, 0x00 give reader 0 mode 1 and reader 1
                // mode 2.
                for (int index = 0; index < 8 && index < panel.Readers.Length; index++, value >>= 4)
                {
                    ReaderInfo info = panel.Readers[index];
                    byte newValue = (byte)(value & 0x07);
                    // Byte 16 holds one manual bit per reader, bit 0 for reader 0.
                    byte newValueLock = (byte)((valLock >> index) & 0x01);
                    // The difference is taken before the assignments that overwrite the stored
                    // values.
                    var differ = info.wStatus != newValue || info.wStatusManual != newValueLock;
                    info.wStatus = newValue;
                    info.wStatusManual = newValueLock;
                    if (differ)
                    {
                        ServerDatabase.Instance.UpdateReaderStatus(info);
                        SOLLERACommonDebug.DBG("AC" + panel.BaseInfo.IdNetwork + "," + panel.BaseInfo.IdHardware + "," + info.tDesc + "," + (eOperationMode)info.wStatus + "," + info.wStatusManual, false, "OnReaderModeUpdate");

                        eventDispatcher.FireReaderStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnReaderModeUpdate");
            }
        }
        /// <summary>
        /// Reads the sounder mode from the low three bits of byte 17 and the manual flag from bit
        /// 7. The flag is kept as the raw masked value, 0x80 rather than 1 when set, and compared
        /// that way too.
        /// </summary>
        internal void ProcessSounderStatus(Panel panel, IList<byte> data)
        {
            try
            {
                byte val = (byte)(data[17] & 0x07);
                byte valL = (byte)(data[17] & 0x80);

                // The panel row is saved only when either value differs.
                if (panel.Info.wSounder != val || panel.Info.wSounderManual != valL)
                {
                    panel.BaseInfo.wSounder = val;
                    panel.BaseInfo.wSounderManual = valL;
                    ServerDatabase.Instance.UpdatePanelStatus(panel.Info);
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnSounderUpdate");
            }

        }

        /// <summary>
        /// AC825 counterpart of ProcessInputStatus, covering every input of the controller. Offsets
        /// depend on the panel kind: an Ac825PanelInfo uses status 9, armed 17 and manual 21, and
        /// any other info uses 5, 9 and 11.
        /// </summary>
        internal void ProcessInputFrame(Ac825PanelController controller, byte[] data)
        {
            try
            {
                // A panel without inputs has nothing to decode.
                if (controller.Info.Inputs == null || controller.Info.Inputs.Length == 0)
                {
                    return;
                }
                var statusOffset = (controller.Info is Ac825PanelInfo) ? 9 : 5;
                var armOffset = (controller.Info is Ac825PanelInfo) ? 17 : 9;
                var pulseArmOffset = (controller.Info is Ac825PanelInfo) ? 21 : 11;
                for (var index = 0; index < controller.Inputs.Length; index++)
                {
                    var info = controller.Inputs[index];
                    var oldStatus = info.wStatus;
                    // Four inputs share a status byte: index >> 2 picks the byte and (index << 1)
                    // & 7 the shift 0, 2, 4 or 6. Input 5 of an Ac825PanelInfo reads byte 10
                    // shifted right by 2, and a value of 3 leaves the status as it was.
                    switch ((data[statusOffset + (index >> 2)] >> ((index << 1) & 7)) & 0x03)
                    {
                        case 0:
                            info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_RELEASE;
                            break;
                        case 1:
                            info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_CLOSE;
                            break;
                        case 2:
                            info.wStatus = (byte)eInOutStatus.IN_OUT_STATUS_SHORT;
                            break;
                    }
                    var oldInputArmed = info.wInputArmed;
                    // Armed and manual flags pack eight inputs per byte, at bit index & 7 of byte
                    // index >> 3; input 10 reads bit 2 of the second byte of each field.
                    info.wInputArmed = (byte)((data[armOffset + (index >> 3)] >> (index & 7)) & 0x01);

                    var oldInputStatusManual = info.wStatusManual;
                    info.wStatusManual = (byte)((data[pulseArmOffset + (index >> 3)] >> (index & 7)) & 0x01);


                    // One database write and one event cover any combination of the three changes;
                    // only a status of short runs the input's links.
                    if (info.wStatus != oldStatus || info.wInputArmed != oldInputArmed || info.wStatusManual != oldInputStatusManual)
                    {
                        ServerDatabase.Instance.UpdateInputStatus(info);

                        SOLLERACommonDebug.DBG("AC" + controller.BaseInfo.IdNetwork + "," + controller.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnInOutUpdate");
                        info.DoorId = ServerDatabase.Instance.GetDoorID(info.ID);

                        eventDispatcher.FireInputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                        if (info.wStatus == (byte)eInOutStatus.IN_OUT_STATUS_SHORT)
                        {
                            panelEventHandler.ApplyLinksToInput(controller, info);
                        }
                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnInOutUpdate");
            }
        }

        /// <summary>
        /// AC825 counterpart of ProcessOutputStatus without the 8-position limit. Status bits come
        /// from bytes 0 to 3 and manual bits from bytes 4 to 7, at bit did &amp; 7 of byte did
        /// &gt;&gt; 3, so position 9 reads bit 1 of byte 1 and bit 1 of byte 5. Doors and outputs
        /// share positions in the same ascending-IdOutput order.
        /// </summary>
        internal void ProcessOutputFrame(Ac825PanelController controller, IList<byte> data)
        {
            try
            {
                for (int did = 0, dcounter = 0, oCounter = 0; did < controller.Doors.Length + controller.Outputs.Length; did++)
                {
                    byte oldValue, oldValue2;
                    // Bits are picked by position directly, so unlike ProcessOutputStatus no mask
                    // has to be shifted along.
                    var newValue = (byte)(((data[did >> 3] >> (did & 7)) & 0x01));
                    var newValue2 = (byte)(((data[(did >> 3) + 4] >> (did & 7)) & 0x01));
                    if (dcounter < controller.Doors.Length && controller.Doors[dcounter].IdOutput == did + 1)
                    {
                        DoorInfo info = controller.Doors[dcounter];
                        oldValue = info.wStatus;
                        info.wStatus = newValue;
                        oldValue2 = info.wStatusManual;
                        info.wStatusManual = newValue2;
                        if (oldValue != info.wStatus || oldValue2 != info.wStatusManual)
                        {
                            ServerDatabase.Instance.UpdateDoorStatus(info);
                            SOLLERACommonDebug.DBG("AC" + controller.BaseInfo.IdNetwork + "," + controller.BaseInfo.IdHardware + "," + info.tDesc + "," + (byte)info.wStatus, false, "OnDoorUpdate");

                            eventDispatcher.FireDoorStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                        }
                        dcounter++;
                    }
                    else if (oCounter < controller.Outputs.Length)
                    {
                        InOutInfo info = controller.Outputs[oCounter];
                        oldValue = info.wStatus;
                        info.wStatus = newValue;
                        oldValue2 = info.wStatusManual;
                        info.wStatusManual = newValue2;
                        if (oldValue != info.wStatus || oldValue2 != info.wStatusManual)
                        {
                            ServerDatabase.Instance.UpdateOutputStatus(info);
                            SOLLERACommonDebug.DBG("AC" + controller.BaseInfo.IdNetwork + "," + controller.BaseInfo.IdHardware + "," + info.tDesc + "," + (eInOutStatus)info.wStatus, false, "OnDoorUpdate");
                            eventDispatcher.FireOutputStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                        }
                        oCounter++;
                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnDoorUpdate");
            }
        }

        /// <summary>
        /// AC825 counterpart of ProcessReaderStatus. Modes are packed two readers per byte from
        /// offset 25 (Ac825PanelInfo) or 13 (other), in the low three bits of each nibble; manual
        /// bits are packed eight per byte from offset 30 or 16.
        /// </summary>
        internal void ProcessReaderFrame(Ac825PanelController controller, byte[] data)
        {
            try
            {
                // A panel without readers has nothing to decode.
                if (controller.Readers == null || controller.Readers.Length == 0)
                {
                    return;
                }
                var offset1 = (controller.Info is Ac825PanelInfo) ? 25 : 13;
                var offset2 = (controller.Info is Ac825PanelInfo) ? 30 : 16;
                for (var index = 0; index < controller.Readers.Length; index++)
                {
                    var info = controller.Readers[index];

                    var oldStatus = info.wStatus;
                    var oldStatusManual = info.wStatusManual;

                    // index >> 1 picks the byte and (index & 1) << 2 the shift, 0 or 4; reader 3
                    // reads the high nibble of the second byte.
                    info.wStatus = (byte)((data[offset1 + (index >> 1)] >> ((index & 1) << 2)) & 0x07);

                    // Reader 3's manual flag is bit 3 of the byte at offset2.
                    info.wStatusManual = (byte)((data[offset2 + (index >> 3)] >> ((index & 7))) & 0x01);

                    if (info.wStatus != oldStatus || info.wStatusManual != oldStatusManual)
                    {
                        ServerDatabase.Instance.UpdateReaderStatus(info);
                        SOLLERACommonDebug.DBG("AC" + controller.BaseInfo.IdNetwork + "," + controller.BaseInfo.IdHardware + "," + info.tDesc + "," + (eOperationMode)info.wStatus + "," + info.wStatusManual, false, "OnReaderModeUpdate");

                        eventDispatcher.FireReaderStatusEvent(AC215Commands.COMMND_GET_INPUT, info);
                    }
                }

            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnReaderModeUpdate");
            }
        }

        /// <summary>
        /// Extension panels are ignored here. For other panels the method reads the sounder mode
        /// and manual flag (bit 7, kept as 0x80) from byte 30 on an Ac825PanelInfo or 16 otherwise.
        /// On an Ac825PanelInfo it then decodes power and tamper flags and tracks the byte 33
        /// counter.
        /// </summary>
        internal void ProcessSounderFrame(Ac825PanelController controller, IList<byte> data)
        {
            try
            {
                if (controller.Info is PanelExt825Info)
                    return;
                var offset1 = (controller.Info is Ac825PanelInfo) ? 30 : 16;
                var offset2 = (controller.Info is Ac825PanelInfo) ? 8 : 4;
                byte oldSounder = controller.Info.wSounder, oldSounderM = controller.Info.wSounderManual;

                controller.Info.wSounder = (byte)(data[offset1] & 0x07);
                controller.Info.wSounderManual = (byte)(data[offset1] & 0x80);
                // Power flags and the database save run only for Ac825PanelInfo, so on other panel
                // kinds the sounder values change in memory without being stored.
                var info = controller.Info as Ac825PanelInfo;
                if (info != null)
                {
                    var oldN1 = ((Ac825PanelInfo)controller.Info).bytVoltageStatus;
                    // offset2 is 8 here, since info is non-null only for Ac825PanelInfo; bits 0 to
                    // 6 of byte 8 hold the power flags in the order below, and bit 7 of the same
                    // byte is the case tamper.
                    info.bAuxStatus = (data[offset2] & 0x01) != 0;
                    info.bVInStatus = ((data[offset2] >> 1) & 0x01) != 0;
                    info.bVexpStatus = ((data[offset2] >> 2) & 0x01) != 0;
                    info.bReadersVoltage = ((data[offset2] >> 3) & 0x01) != 0;
                    info.bSrcOfSystem = ((data[offset2] >> 4) & 0x01) != 0;
                    info.bAuxPowerBoard = ((data[offset2] >> 5) & 0x01) != 0;
                    info.bBatteryStatus = ((data[offset2] >> 6) & 0x01) != 0;
                    info.bCaseTamper = ((data[8] >> 7) & 0x01) != 0;

                    // Only sounder changes trigger a save; the power and tamper flags above are
                    // updated in memory only.
                    if (controller.Info.wSounder != oldSounder || controller.Info.wSounderManual != oldSounderM)
                    {
                        ServerDatabase.Instance.UpdatePanelStatus(controller.Info);
                    }

                    //Handle N1 Update
                    if (controller.IsSaveRequested() && data[33] == 0)//receive N1 only once after reconnection
                    {
                        // Reached while a save is requested and byte 33 is zero: the stored
                        // counter is set to 0 and logged.
                        controller.SetSkipCounter(data[33]);
                        SOLLERACommonDebug.DBG(string.Format("PanelExId:{0} first time connected ignoring N1 {1}", info.ID, controller.GetSkipCounter()), false, "OnAnswerAC825Name");
                    }
                    else if (controller.GetSkipCounter() != data[33])
                    {
                        // Otherwise any byte 33 value that differs from the stored counter
                        // replaces it; an equal value does nothing.
                        controller.SetSkipCounter(data[33]);
                        SOLLERACommonDebug.DBG(string.Format("PanelExId:{0} differs to {1}", info.ID, controller.GetSkipCounter()), false, "OnAnswerAC825Name");
                    }
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "OnSounderUpdate");
            }

        }

        /// <summary>
        /// Groups the given input/output ids by panel and sends one digital manual operation per
        /// panel, with the given time and type, to that panel's network if it is connected.
        /// </summary>
        internal void SendManualOperations(IEnumerable<InOutPanelInfo> inputs, DateTime time, int type)
        {
            try
            {
                var lstPanelToInOut = new Dictionary<int, List<int>>();

                foreach (var pnlInput in inputs)
                {
                    // Ids are appended in input order and duplicates are kept: (panel 2, io 5),
                    // (2, 7), (3, 1) gives panel 2 → [5, 7] and panel 3 → [1].
                    if (lstPanelToInOut.ContainsKey(pnlInput.IdPanel))
                        lstPanelToInOut[pnlInput.IdPanel].Add(pnlInput.IdInOut);
                    else
                        lstPanelToInOut.Add(pnlInput.IdPanel, new List<int>() { pnlInput.IdInOut });
                }

                foreach (var pnlId in lstPanelToInOut.Keys)
                {
                    // The panel's network and hardware address come from the database, not from
                    // the live connections.
                    var panel = ServerDatabase.Instance.GetPanelsById(pnlId);
                    // Panels whose network has no live connection are skipped silently. An
                    // exception for any panel, such as from the lookup, ends the whole loop and is
                    // logged, so later panels get nothing.
                    if (NetworksManager.Instance.ConnectionExists(panel.IdNetwork))
                        NetworksManager.Instance.FindConnection(panel.IdNetwork).AddManualOperation(new ManualOperaionInfo { arrId = lstPanelToInOut[pnlId].ToArray(), iType = type, dtTime = time, ManualType = eManual.MANUAL_OPERATION_DIGITAL }, panel.IdHardware);
                }
            }
            catch (Exception nex)
            {
                SOLLERACommonDebug.ErrorLog(nex, true, "SetInputOp");
            }
        }
        #endregion
    }
}
