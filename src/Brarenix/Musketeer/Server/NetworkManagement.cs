/*
 * Keeps the networks held by NetworksManager in step with database changes, and turns network
 * activity into messages for MainEngine. The On* handlers add, rebuild, stop or remove networks
 * and panels when their records are inserted, updated or deleted. Each network built by AddNetwork
 * gets its events wired to the Add* handlers, which wrap the event in a BaseNetworkMessage and
 * push it to the engine. The SavePanel* overloads decode raw status bytes from classic and
 * AC825-type panels, write changed fields to the in-memory info objects and the database, and fire
 * status events through the remoting server. RemoveBaseNetworkEventHandlers undoes the
 * subscriptions made in AddEventHandlersToNetwork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Shared.ACEntities;

using Brarenix.Musketeer.Server.Messages;

using RILShared = Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Holds no network list of its own: every lookup goes through the NetworksManager and DB
    /// singletons, and this class only supplies the glue between records, network objects, the
    /// engine and the remoting server.
    /// </summary>
    class NetworkManagement
    {
        /// <summary>
        /// Receives every pushed BaseNetworkMessage and is asked to renew and send server and
        /// system status after network changes.
        /// </summary>
        private MainEngine _mainEngine = null;
        /// <summary>
        /// Used to fire panel, input, output, door and reader status events after a decoded status
        /// differs from the stored one.
        /// </summary>
        private RemotingServer _remmotingServer = null;
        public NetworkManagement(MainEngine p_mainEngine, RemotingServer p_remotServer)
        {
            _mainEngine = p_mainEngine;
            _remmotingServer = p_remotServer;
        }

        #region Handling v

        /// <summary>
        /// A delete for a network that is not loaded still sends the system status, but it skips
        /// removal and the server-status renewal.
        /// </summary>
        internal void OnNetworkDeleted(BaseNetworkInfo info)
        {
            try
            {
                if (NetworksManager.Instance.IsNetworkExist(info.ID))
                {
                    // RemoveNetwork stops polling and detaches the event handlers before the
                    // network leaves NetworksManager, so a deleted network does not keep pushing
                    // messages.
                    RemoveNetwork(info.ID);
                    DB.Instance.DeleteDownloadByNetwork(info.ID);
                    _mainEngine.RenewServerStatus();
                }
                _mainEngine.SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Acts only when the ID is not yet loaded, so a repeated insert for the same ID builds no
        /// second network object.
        /// </summary>
        internal void OnNetworkInserted(BaseNetworkInfo info)
        {
            try
            {
                if (!NetworksManager.Instance.IsNetworkExist(info.ID))
                {
                    IAcNetwork network;
                    // The concrete info type picks the network class. AC825 networks are built
                    // with init set to true, so their panels go through AddPanelsWithInitilize
                    // rather than UpdatePanels. Any other info type returns at once, before the
                    // system status is sent.
                    if (info is NetworkInfo)
                        network = AddNetwork((NetworkInfo)info);
                    else if (info is Ac825NetworkInfo)
                        network = AddNetwork((Ac825NetworkInfo)info, true);
                    else
                        return;
                    // AddNetwork returns null after logging a failure, so polling starts only for
                    // a network that was built and has its Info set.
                    if (network != null && network.Info != null)
                    {
                        network.StartPooling();
                    }
                    _mainEngine.RenewServerStatus();
                }
                _mainEngine.SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// An ID of 0 skips all network work and only sends the system status. Otherwise a loaded
        /// network is stopped, given the new info and restarted, and an unknown ID is built from
        /// scratch.
        /// </summary>
        internal void OnNetworkUpdated(BaseNetworkInfo info)
        {
            try
            {
                if (info.ID != 0)
                {
                    IAcNetwork network;
                    if (NetworksManager.Instance.IsNetworkExist(info.ID))
                    {
                        network = NetworksManager.Instance.GetNetwork(info.ID);
                        // Polling is stopped before Info is replaced so that no poll cycle runs
                        // against a half-swapped configuration. StartPooling below then resumes it
                        // with the new info.
                        network.StopPooling(true);
                        network.Info = info;
                    }
                    else
                    {
                        // An update for a network not yet loaded creates it here. The AC825 path
                        // uses the default init of false, unlike OnNetworkInserted, so panels are
                        // loaded through UpdatePanels.
                        if (info is NetworkInfo)
                            network = AddNetwork((NetworkInfo)info);
                        else if (info is Ac825NetworkInfo)
                            network = AddNetwork((Ac825NetworkInfo)info);
                        else
                            return;
                    }
                    // Sleep(0) gives up the rest of the current time slice between stopping and
                    // restarting polling.
                    Thread.Sleep(0);
                    network.StartPooling();
                }
                _mainEngine.SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The info's type decides which network class the loaded network is cast to. If the cast
        /// does not match, the 'as' yields null and no panel is removed from memory.
        /// </summary>
        internal void OnPanelDeleted(BasePanelInfo info)
        {
            try
            {
                if (info.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        if (info is PanelInfo)
                        {
                            Network network = NetworksManager.Instance.GetNetwork(info.IdNetwork) as Network;
                            if (network != null)
                            {
                                // Panels inside a network are addressed by their hardware ID, not
                                // by the database ID.
                                network.DeletePanel(info.IdHardware);
                            }
                        }
                        else if (info is Ac825PanelInfo || info is PanelExt825Info)
                        {
                            Ac825Network network = NetworksManager.Instance.GetNetwork(info.IdNetwork) as Ac825Network;
                            if (network != null)
                                network.DeletePanel(info.IdHardware);
                        }
                    }
                    // Download records are deleted by the panel's database ID whenever IdNetwork
                    // is nonzero, even if its network is not loaded.
                    DB.Instance.DeleteDownloadByPanel(info.ID);
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Panels are inserted only into networks already loaded. A panel whose network is absent
        /// is picked up when that network is later built from the database.
        /// </summary>
        internal void OnPanelInserted(BasePanelInfo info)
        {
            try
            {
                if (info.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        RILShared.RILCommonDebug.DBG("OnPanelInserted " + info.tDesc);
                        if (info is PanelInfo)
                        {
                            Network network = NetworksManager.Instance.GetNetwork(info.IdNetwork) as Network;
                            if (network != null)
                                network.InsertPanel((PanelInfo)info, false);
                        }
                        else if (info is Ac825PanelInfo || info is PanelExt825Info)
                        {
                            Ac825Network network = NetworksManager.Instance.GetNetwork(info.IdNetwork) as Ac825Network;
                            if (network != null)
                                network.InsertPanel(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// UpdatePanel is always called for a loaded network. A network that is not Enabled also
        /// gets its in-memory panel's enable flag and AC type copied right away, with a status
        /// event when either changes.
        /// </summary>
        internal void OnPanelUpdated(BasePanelInfo info)
        {
            try
            {
                if (info.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                        if (!network.Enabled)
                        {
                            IPanel panel = network[info.IdHardware];
                            if (panel != null)
                            {
                                // The change test is made before the new values are copied in;
                                // doing it afterwards would always compare equal values and the
                                // event would never fire.
                                bool sts = (info.bEnabled != panel.BaseInfo.bEnabled) || info.wACType != panel.BaseInfo.wACType;
                                panel.BaseInfo.bEnabled = info.bEnabled;
                                panel.BaseInfo.wACType = info.wACType;
                                if (sts) _remmotingServer.FirePanelStatusEvent(AC215Commands.ACK215, info);
                            }
                        }
                        network.UpdatePanel(info);
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Builds a classic network, subscribes to its events, loads its panels, links and cameras
        /// from the database when the ID is nonzero, and only then registers it with
        /// NetworksManager. On any exception it logs and returns null, and callers test for that.
        /// </summary>
        internal Network AddNetwork(NetworkInfo ni)
        {
            try
            {
                // The status is read before the Network is constructed, so a status that
                // construction changes is reported through AddNetworkStatusChanged like any other
                // network status change.
                byte wStatus = ni.wStatus;
                Network network = new Network(ni);
                AddEventHandlersToNetwork(network);
                // Panel password and modem command events exist only on the classic Network, so
                // they are subscribed here rather than in AddEventHandlersToNetwork.
                // RemoveBaseNetworkEventHandlers detaches them for Network instances.
                network.PanelPassword += AddPanelPassword;
                network.ModemCommandEvent += AddModemCommandEvent;
                if (wStatus != network.Info.wStatus)
                    AddNetworkStatusChanged(network, new StatusChangedEventArgs(network.Info, ni.wStatus));
                // A network with ID 0 has no database rows yet, so panel and camera loading is
                // skipped.
                if (ni.ID != 0)
                {
                    network.UpdatePanels(DB.Instance.GetPanelsByNet(ni.ID).Cast<PanelInfo>(), DB.Instance.GetLinksPanel());
                    network.UpdateCameras(DB.Instance.GetCameraViTraxByNetworkId(ni.ID));
                }
                NetworksManager.Instance.Add(network);
                return network;
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the classic overload, the network is registered with NetworksManager before its
        /// panels are loaded. With init true the panels are added with initialisation, otherwise
        /// they are merged through UpdatePanels with a false flag.
        /// </summary>
        internal Ac825Network AddNetwork(Ac825NetworkInfo ni, bool init = false)
        {
            try
            {
                byte wStatus = ni.wStatus;
                Ac825Network network = new Ac825Network(ni);
                AddEventHandlersToNetwork(network);
                if (wStatus != network.Info.wStatus)
                    AddNetworkStatusChanged(network, new StatusChangedEventArgs(network.Info, ni.wStatus));
                NetworksManager.Instance.Add(network);
                if (ni.ID != 0)
                    if (init)
                        network.AddPanelsWithInitilize(DB.Instance.GetFullPanelsByNet(ni.ID).Cast<BasePanelInfo>(), DB.Instance.GetLinksPanel());
                    else
                        network.UpdatePanels(DB.Instance.GetFullPanelsByNet(ni.ID).Cast<BasePanelInfo>(), DB.Instance.GetLinksPanel(), false);

                return network;
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Every subscription here has a matching unsubscription in RemoveBaseNetworkEventHandlers.
        /// An event added in one place needs the other, or a removed network would keep pushing
        /// messages into the engine.
        /// </summary>
        private void AddEventHandlersToNetwork(IAcNetwork net)
        {
            net.AnswerAck80 += AddAnswerAck80;
            net.AnswerEvents += AddAnswerEvents;
            net.AnswerFirmVer += AddAnswerFirmVer;
            net.AnswerFirmwareAck += AddAnswerFirmware;
            net.AnswerTime += AddAnswerTime;
            net.AnswerUsersStatus += AddAnswerUsersStatus;
            net.EventNumChanged += AddEventNumChanged;
            net.NetworkFailed += AddNetworkFailed;
            net.PanelFailed += AddPanelFailed;
            net.PanelFailCanceled += AddPanelFailCanceled;
            net.TimeOutNow += AddTimeOutNow;
            net.TransportState += AddTransportState;
            net.ManualOperationState += AddManualOperationState;
            net.PanelDetected += AddPanelDetected;
            net._ehSearchExtensionManual += SearchExtensionCompleted;
            net.PanelStatusChanged += AddPanelStatusChanged;
            net.LinkedMessageFinished += AddLinkedMessageFinished;
            net.FirmwareProgrammingStatus += AddFirmwareProgrammingStatus;
            net.FullUploadStatus += AddFullUploadStatus;
            net.PanelsUpdated += AddPanelsUpdated;
            net.StatusChanged += AddNetworkStatusChanged;
            net.FirmwareProgrammAC825ExtensionsState += AddFirmwareProgrammAC825ExtensionsState;
        }

        #endregion

        #region Handling ^

        /// <summary>
        /// The teardown order matters: classic networks drop an open modem connection and are
        /// disposed, while AC825 networks clear queued panel messages. Both kinds then stop
        /// polling, lose their handlers and leave NetworksManager, and finally their download
        /// records are deleted. An unknown ID does nothing.
        /// </summary>
        private void RemoveNetwork(int id)
        {
            try
            {
                RILShared.RILCommonDebug.DBG("RemoveNetwork " + id);
                if (NetworksManager.Instance.IsNetworkExist(id))
                {
                    IAcNetwork net = NetworksManager.Instance.GetNetwork(id);
                    if (net is Network)
                    {
                        Network tempNetwork = (Network)net;
                        // DisconnectModem is called only for a modem network that is currently
                        // connected.
                        if (tempNetwork.Connected && tempNetwork.IsModemNetwork)
                        {
                            tempNetwork.DisconnectModem();
                        }
                        tempNetwork.Dispose();
                    }
                    else if (net is Ac825Network)
                        ((Ac825Network)net).ClearPanelsMessages();

                    // False is passed here, whereas OnNetworkUpdated passes true when it stops a
                    // network only to restart it.
                    net.StopPooling(false);
                    RemoveBaseNetworkEventHandlers(net);
                    NetworksManager.Instance.Remove(id);
                    DB.Instance.DeleteDownloadByNetwork(id);
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Besides the shared events, a classic Network also has its OnMainTimerTick detached from
        /// the engine's TimerTick and loses its password and modem handlers. Removing a handler
        /// that was never added has no effect on a C# event.
        /// </summary>
        internal void RemoveBaseNetworkEventHandlers(IAcNetwork net)
        {
            try
            {
                if (net is Network)
                {
                    _mainEngine.TimerTick -= ((Network)net).OnMainTimerTick;
                    ((Network)net).PanelPassword -= AddPanelPassword;
                    ((Network)net).ModemCommandEvent -= AddModemCommandEvent;
                }
                net.AnswerAck80 -= AddAnswerAck80;
                net.AnswerEvents -= AddAnswerEvents;
                net.AnswerFirmVer -= AddAnswerFirmVer;
                net.AnswerFirmwareAck -= AddAnswerFirmware;
                net.AnswerTime -= AddAnswerTime;
                net.AnswerUsersStatus -= AddAnswerUsersStatus;
                net.EventNumChanged -= AddEventNumChanged;
                net.NetworkFailed -= AddNetworkFailed;
                net.PanelFailed -= AddPanelFailed;
                net.PanelFailCanceled -= AddPanelFailCanceled;
                net.TimeOutNow -= AddTimeOutNow;
                net.TransportState -= AddTransportState;
                net.ManualOperationState -= AddManualOperationState;
                net.PanelDetected -= AddPanelDetected;
                net._ehSearchExtensionManual -= SearchExtensionCompleted;
                net.PanelStatusChanged -= AddPanelStatusChanged;
                net.StatusChanged -= AddNetworkStatusChanged;
                net.LinkedMessageFinished -= AddLinkedMessageFinished;
                net.FirmwareProgrammingStatus -= AddFirmwareProgrammingStatus;
                net.FullUploadStatus -= AddFullUploadStatus;
                net.PanelsUpdated -= AddPanelsUpdated;
                net.FirmwareProgrammAC825ExtensionsState -= AddFirmwareProgrammAC825ExtensionsState;
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region Event Handlers v

        /// <summary>
        /// Each handler below is one pattern: the sender and the event arguments are wrapped in a
        /// BaseNetworkMessage tagged with a NetworkOperation value and pushed to MainEngine. The
        /// real handling happens where the engine consumes its queue, not on the network's raising
        /// thread.
        /// </summary>
        internal void AddAnswerAck80(object sender, AnswerAck80EventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerAck80));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddAnswerEvents(object sender, AnswerEventsEventArgs args)
        {
            try
            {
                // Besides queuing the message, this handler also writes a fixed debug line each
                // time it is called.
                RILShared.RILCommonDebug.DBG("osdpAddAnswerEvents");
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerEvents));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddAnswerFirmware(object sender, AnswerFirmwareEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerFirmware));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddAnswerFirmVer(object sender, AnswerFirmVerEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerFirmVer));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddTimeOutNow(object sender, TimeOutNowEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.TimeOutNow));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddTransportState(object sender, TransportStateEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.TransportState));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddPanelFailed(object sender, PanelFailedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelFailed));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddPanelFailCanceled(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelFailCanceled));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddAnswerUsersStatus(object sender, AnswerUsersStatusEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerUsersStatus));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddAnswerTime(object sender, AnswerTimeEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.AnswerTime));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddNetworkFailed(object sender, EventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.NetworkFailed));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddEventNumChanged(object sender, EventNumChangedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.EventNumChanged));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Subscribed only for classic Network instances, in the classic AddNetwork overload.
        /// </summary>
        internal void AddPanelPassword(object sender, PanelPasswordEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelPassword));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddManualOperationState(object sender, ManualOperationStateEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.ManualOperationState));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Takes the same ManualOperationStateEventArgs as AddManualOperationState, but tags the
        /// message with a separate operation so the engine can tell the two apart.
        /// </summary>
        internal void AddFirmwareProgrammAC825ExtensionsState(object sender, ManualOperationStateEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.FirmwareProgrammAC825ExtensionsState));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddPanelDetected(object sender, PanelDetectedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelDetected));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Handles the network's _ehSearchExtensionManual event. Its name breaks the Add* pattern,
        /// but it queues in the same way.
        /// </summary>
        internal void SearchExtensionCompleted(object sender, SearchExtensionManualEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.SearchExtensionManualCompleted));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddPanelStatusChanged(object sender, StatusChangedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelStatusChanged));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Besides being subscribed to StatusChanged, this handler is called directly by both
        /// AddNetwork overloads to report a status change during construction.
        /// </summary>
        internal void AddNetworkStatusChanged(object sender, StatusChangedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.NetworkStatusChanged));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.LinkedMessageFinished));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Subscribed only for classic Network instances, alongside AddPanelPassword.
        /// </summary>
        internal void AddModemCommandEvent(object sender, ModemCommandEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.ModemCommandEvent));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddFirmwareProgrammingStatus(object sender, FirmwareProgrammingEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.FirmwareProgrammingStatus));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddFullUploadStatus(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.FullUploadEventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.FullUploadStatus));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        internal void AddPanelsUpdated(object sender, EventArgs args)
        {
            try
            {
                _mainEngine.Push(new BaseNetworkMessage(sender, args, NetworkOperation.PanelsUpdated));
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region Public Methods v

        /// <summary>
        /// Finds the network by Info.ID across all loaded networks. An unknown ID is ignored
        /// without error.
        /// </summary>
        internal void AddConfigurationMode(int netID, bool conf)
        {
            IAcNetwork net = NetworksManager.Instance.GetNetworks().FirstOrDefault(n => n.Info.ID == netID);

            if (net != null)
            {
                net.AddConfigurationModeAC825(conf);
            }
        }

        /// <summary>
        /// Sends one full-area message per distinct panel that has a reader in the area. For
        /// example, readers on panels 4, 4 and 9 give two calls, one for each panel's hardware ID.
        /// </summary>
        internal void SendFullAreaMessage(AccAreaInfo acc, byte subgrp, bool full = false)
        {
            RILShared.RILCommonDebug.DBG("SendFullAreaMessage " + acc.tDescCarParking + " " + subgrp + " " + full);
            int[] pnlids = acc.AreaReaders.Select(r => r.IdPanel).Distinct().ToArray();
            foreach (int pnlid1 in pnlids)
            {
                int pnlid = pnlid1;
                // The network is found by the panel's database ID, since an area reader only
                // carries IdPanel. Panels that no loaded network holds are skipped.
                var net = NetworksManager.Instance.GetNetworks().FirstOrDefault(n => n.Panels.Any(p => p.BaseInfo.ID == pnlid));
                if (net != null)
                {
                    // First uses the same predicate that picked the network, so it finds the panel
                    // chosen above.
                    IPanel p = net.Panels.First(t => t.BaseInfo.ID == pnlid);
                    net.AddFullAreaMessage(p.BaseInfo.IdHardware, subgrp, full, acc);
                }
            }
        }

        #endregion

        #region Other v

        /// <summary>
        /// Classic panel layout. Bytes 5 to 7 hold 2-bit input states, four inputs per byte from
        /// the low bits up. Bytes 8 and 9, then 10 and 11, are little-endian 16-bit masks of the
        /// armed and manual flags for inputs 0 to 11. Every field that changes is saved, logged and
        /// fired, and a change to CUT is also reported to the engine.
        /// </summary>
        internal void SavePanelInputsStatus(Panel pnl, byte[] status)
        {
            try
            {
                byte wStatus;
                short val;
                byte[] buffer = new byte[2];
                for (int j = 0; j < 3; j++)
                {
                    val = status[j + 5];
                    // The input index is j*4+k, and the length check stops short of inputs the
                    // panel lacks. With 5 inputs, j=1 handles only index 4, and j=2 handles none.
                    for (int k = 0; (k < 4) && (((j << 2) + k) < pnl.Inputs.Length); k++)
                    {
                        InOutInfo inInfo = pnl.Inputs[ (j << 2) + k];
                        wStatus = inInfo.wStatus;
                        // Example: status[6] = 0x26 gives input 4 CUT (2), then 0x26>>2 = 9 gives
                        // input 5 OPEN (1), 9>>2 = 2 gives input 6 CUT, and 2>>2 = 0 gives input 7
                        // SHORTED. The value 3 matches no case and leaves the stored status as it
                        // was.
                        switch (val & 3)
                        {
                            case 0:
                                inInfo.wStatus = (byte)eInOutStatus.SHORTED;
                                break;
                            case 1:
                                inInfo.wStatus = (byte)eInOutStatus.OPEN;
                                break;
                            case 2:
                                inInfo.wStatus = (byte)eInOutStatus.CUT;
                                break;
                        }
                        if (inInfo.wStatus != wStatus)
                        {
                            DB.Instance.UpdateInputStatus(inInfo);
                            RILShared.RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);

                            // The door ID is looked up from the database before firing, so each
                            // input event carries the door the input belongs to.
                            inInfo.DoorId = DB.Instance.GetDoorID(inInfo.ID);
                            _remmotingServer.FireInputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                            if (inInfo.wStatus == (byte)eInOutStatus.CUT)
                            {
                                _mainEngine.OnInputStatusChanged(pnl, inInfo);
                            }
                        }
                        val = (short)(val >> 2);
                    }
                }
                
                // Bytes are reversed on big-endian hosts, so the pair is always read as low byte
                // first. For example, status[8] = 0x05 and status[9] = 0x00 give 5, which arms
                // inputs 0 and 2.
                Array.Copy(status, 8, buffer, 0, 2);
                if (!BitConverter.IsLittleEndian) Array.Reverse(buffer);
                val = BitConverter.ToInt16(buffer, 0);
                for (int j = 0; (j < 12) && (j < pnl.Inputs.Length); j++)
                {
                    InOutInfo inInfo = pnl.Inputs[j];
                    wStatus = inInfo.wInputArmed;
                    inInfo.wInputArmed = (byte)(val & 1);
                    if (inInfo.wInputArmed != wStatus)
                    {
                        DB.Instance.UpdateInputStatus(inInfo);
                        RILShared.RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);

                        inInfo.DoorId = DB.Instance.GetDoorID(inInfo.ID);
                        _remmotingServer.FireInputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                    }
                    // Shifting one bit per input moves the next input's flag into bit 0. At most
                    // 12 inputs are read from the 16-bit value.
                    val = (short)(val >> 1);
                }
                // The manual flags use the same layout and the same 12-input limit as the armed
                // mask above, taken from bytes 10 and 11.
                Array.Copy(status, 10, buffer, 0, 2);
                if (!BitConverter.IsLittleEndian) Array.Reverse(buffer);
                val = BitConverter.ToInt16(buffer, 0);
                for (int j = 0; (j < 12) && (j < pnl.Inputs.Length); j++)
                {
                    InOutInfo inInfo = pnl.Inputs[j];
                    wStatus = inInfo.wStatusManual;
                    inInfo.wStatusManual = (byte)(val & 1);
                    if (inInfo.wStatusManual != wStatus)
                    {
                        DB.Instance.UpdateInputStatus(inInfo);
                        RILShared.RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);
                        inInfo.DoorId = DB.Instance.GetDoorID(inInfo.ID);
                        _remmotingServer.FireInputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                    }
                    val = (short)(val >> 1);
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Classic panel layout. Bits 0 to 7 of status[0] are the output states and the same bits
        /// of status[2] are the manual flags. Bit i belongs to hardware output number i+1, at most
        /// 8 of them, and is given to a door when that door's IdOutput is i+1, and otherwise to the
        /// next plain output.
        /// </summary>
        internal void SavePanelOutputsStatus(Panel pnl, IList<byte> status)
        {
            try
            {
                byte t1 = status[0];
                byte t2 = status[2];

                for (int i = 0, j = 0, k = 0; (i < pnl.Doors.Length + pnl.Outputs.Length)&&(i < 8); i++)
                {
                    byte wStatus, wStatusManual;
                    // A door is matched only when it is next in line (index j), so the loop relies
                    // on Doors being ordered by IdOutput. Example: one door on output 2 and two
                    // plain outputs gives bit 0 to output 0, bit 1 to the door, and bit 2 to
                    // output 1.
                    if ((j < pnl.Doors.Length) && (pnl.Doors[j].IdOutput == i + 1))
                    {
                        DoorInfo dInfo = pnl.Doors[j];
                        wStatus = dInfo.wStatus;
                        dInfo.wStatus = (byte)(t1 & 1);
                        wStatusManual = dInfo.wStatusManual;
                        dInfo.wStatusManual = (byte)(t2 & 1);
                        if ((dInfo.wStatus != wStatus) || (wStatusManual != dInfo.wStatusManual))
                        {
                            DB.Instance.UpdateDoorStatus(dInfo);
                            RILShared.RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + dInfo.tDesc +" "+ dInfo.wStatus);
                            _remmotingServer.FireDoorStatusEvent(AC215Commands.COMMAND_NONE, dInfo);
                        }
                        j++;
                    }
                    else if (k < pnl.Outputs.Length)
                    {
                        InOutInfo inInfo = pnl.Outputs[k];
                        wStatus = inInfo.wStatus;
                        inInfo.wStatus = (byte)(t1 & 1);
                        wStatusManual = inInfo.wStatusManual;
                        inInfo.wStatusManual = (byte)(t2 & 1);
                        if ((inInfo.wStatus != wStatus) || (wStatusManual != inInfo.wStatusManual))
                        {
                            DB.Instance.UpdateOutputStatus(inInfo);
                            RILShared.RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                                " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);
                            _remmotingServer.FireOutputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                        }
                        k++;
                    }
                    // Both bytes shift together, so bit 0 always belongs to the position handled
                    // in the next iteration.
                    t1 = (byte)(t1 >> 1);
                    t2 = (byte)(t2 >> 1);
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Classic panel layout. Bytes 12..15 form a little-endian 32-bit value with one 4-bit
        /// field per reader, and the low 3 bits are the mode. Each reader takes its manual flag
        /// from its own bit of status[16], reader 0 in bit 0.
        /// </summary>
        internal void SavePanelReadersStatus(Panel pnl, byte[] status)
        {
            // Example: bytes 12 to 15 = 0x21, 0x00, 0x00, 0x00 give rslt = 0x21, so reader 0 has
            // mode 1 and reader 1 has mode 2. Bit 3 of each nibble is masked off by the & 7.
            try
            {
                byte st = status[16];
                byte[] res = new byte[4];
                Array.Copy(status, 12, res, 0, res.Length);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(res);
                int rslt = BitConverter.ToInt32(res, 0);
                for (int i = 0; (i < 8) && (i < pnl.Readers.Length); i++, rslt >>= 4, st >>= 1)
                {
                    ReaderInfo rInfo = pnl.Readers[i];
                    byte t1 = (byte)(rslt & 7);
                    byte t2 = (byte)(st & 1);
                    // The comparison is made before the new values are stored, so DB writes and
                    // events happen only for readers whose mode or manual flag really changed.
                    bool sts = ((rInfo.wStatus != t1) || rInfo.wStatusManual != t2);
                    rInfo.wStatus = t1;
                    rInfo.wStatusManual = t2;
                    if (sts)
                    {
                        DB.Instance.UpdateReaderStatus(rInfo);
                        RILShared.RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + rInfo.tDesc + " " + (eOperationMode)rInfo.wStatus + " " + rInfo.wStatusManual);
                        _remmotingServer.FireReaderStatusEvent(AC215Commands.COMMAND_NONE, rInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Byte 17 carries the sounder state in bits 0 to 2 and a manual flag in bit 7. The flag is
        /// kept as 128 or 0, not 1 or 0, so comparisons against it must use that form.
        /// </summary>
        internal void SavePanelStatus(Panel pnl, IList<byte> status)
        {
            try
            {
                byte sts = (byte)(status[17] & 7);
                byte sbm = (byte)(status[17] & 128);
                if ((pnl.BaseInfo.wSounder != sts) || (pnl.BaseInfo.wSounderManual != sbm))
                {
                    pnl.BaseInfo.wSounder = sts;
                    pnl.BaseInfo.wSounderManual = sbm;
                    DB.Instance.UpdatePanelStatus(pnl.Info);
                }

            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// AC825-type layout, with offsets chosen by info type: Ac825PanelInfo starts modes, armed
        /// and manual at bytes 9, 17 and 21, and other info types at 5, 9 and 11. There is no fixed
        /// input limit here, so the status array must be long enough for every input the panel has.
        /// </summary>
        internal void SavePanelInputsStatus(Ac825Panel pnl, byte[] status)
        {
            try
            {
                if (pnl.Info.Inputs == null || pnl.Info.Inputs.Length == 0)
                    return;
                int imode = pnl.Info is Ac825PanelInfo ? 9 : 5;
                int iarmed = pnl.Info is Ac825PanelInfo ? 17 : 9;
                int imanual = pnl.Info is Ac825PanelInfo ? 21 : 11;
                for (int i = 0; i < pnl.Inputs.Length; i++)
                {
                    InOutInfo inInfo = pnl.Inputs[i];
                    byte wStatus = inInfo.wStatus;

                    // Mode fields are 2 bits wide, four per byte: input i uses byte imode+i/4,
                    // shifted by 2*(i%4). Example for Ac825PanelInfo with i = 10: byte 11 shifted
                    // by 4. The value 3 leaves the status unchanged.
                    switch ((status[imode + (i >> 2)] >> ((i << 1) & 7)) & 3)
                    {
                        case 0:
                            inInfo.wStatus = (byte)eInOutStatus.SHORTED;
                            break;
                        case 1:
                            inInfo.wStatus = (byte)eInOutStatus.OPEN;
                            break;
                        case 2:
                            inInfo.wStatus = (byte)eInOutStatus.CUT;
                            break;
                    }

                    byte armed = inInfo.wInputArmed;
                    // Armed and manual flags are one bit per input, eight per byte. For i = 10 on
                    // Ac825PanelInfo the armed flag is bit 2 of byte 18 and the manual flag is bit
                    // 2 of byte 22.
                    inInfo.wInputArmed = (byte)((status[iarmed + (i >> 3)] >> (i & 7)) & 1);
                    byte istatusmanual = inInfo.wStatusManual;
                    inInfo.wStatusManual = (byte)((status[imanual + (i >> 3)] >> (i & 7)) & 1);

                    // One combined test means a change to any of the three fields yields a single
                    // DB update and a single event.
                    if (inInfo.wStatus != wStatus || inInfo.wInputArmed != armed || inInfo.wStatusManual != istatusmanual)
                    {
                        DB.Instance.UpdateInputStatus(inInfo);
                        RILShared.RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);

                        inInfo.DoorId = DB.Instance.GetDoorID(inInfo.ID);
                        _remmotingServer.FireInputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                        if (inInfo.wStatus == (byte)eInOutStatus.CUT)
                        {
                            _mainEngine.OnInputStatusChanged(pnl, inInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// AC825-type layout. Bytes 0 to 3 are state bits and bytes 4 to 7 the matching manual
        /// bits, one bit per hardware output number mbyte+1. Doors and plain outputs share the
        /// positions exactly as in the classic overload, but without the 8-output limit.
        /// </summary>
        internal void SavePanelOutputsStatus(Ac825Panel pnl, IList<byte> status)
        {
            try
            {
                for (int mbyte = 0, doors = 0, output = 0; (mbyte < pnl.Doors.Length + pnl.Outputs.Length); mbyte++)
                {
                    // Example: mbyte = 9 reads bit 1 of status[1] for the state and bit 1 of
                    // status[5] for the manual flag.
                    byte v1 = (byte)((status[mbyte >> 3] >> (mbyte & 7)) & 1);
                    byte v2 = (byte)((status[(mbyte >> 3) + 4] >> (mbyte & 7)) & 1);
                    byte wStatus, wStatusManual;
                    // As in the classic overload, a door is taken only when the next door in order
                    // sits on this output number, so Doors is expected sorted by IdOutput.
                    if ((doors < pnl.Doors.Length) && (pnl.Doors[doors].IdOutput == mbyte + 1))
                    {
                        DoorInfo dInfo = pnl.Doors[doors];
                        wStatus = dInfo.wStatus;
                        dInfo.wStatus = v1;
                        wStatusManual = dInfo.wStatusManual;
                        dInfo.wStatusManual = v2;
                        if ((dInfo.wStatus != wStatus) || (wStatusManual != dInfo.wStatusManual))
                        {
                            DB.Instance.UpdateDoorStatus(dInfo);
                            RILShared.RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + dInfo.tDesc + " " + dInfo.wStatus);
                            _remmotingServer.FireDoorStatusEvent(AC215Commands.COMMAND_NONE, dInfo);
                        }
                        doors++;
                    }
                    else if (output < pnl.Outputs.Length)
                    {
                        InOutInfo inInfo = pnl.Outputs[output];
                        wStatus = inInfo.wStatus;
                        inInfo.wStatus = v1;
                        wStatusManual = inInfo.wStatusManual;
                        inInfo.wStatusManual = v2;
                        if ((inInfo.wStatus != wStatus) || (wStatusManual != inInfo.wStatusManual))
                        {
                            DB.Instance.UpdateOutputStatus(inInfo);
                            RILShared.RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                                " " + inInfo.tDesc + " " + (eInOutStatus)inInfo.wStatus);
                            _remmotingServer.FireOutputStatusEvent(AC215Commands.COMMAND_NONE, inInfo);
                        }
                        output++;
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reader modes are 3 bits in each nibble, two readers per byte starting at imode. Manual
        /// flags are one bit per reader starting at imanual. Offsets are 25 and 30 for
        /// Ac825PanelInfo and 13 and 16 otherwise.
        /// </summary>
        internal void SavePanelReadersStatus(Ac825Panel pnl, byte[] status)
        {
            try
            {
                if (pnl.Readers == null  || pnl.Readers.Length == 0)
                    return;
                int imode = pnl.Info is Ac825PanelInfo ? 25 : 13;
                int imanual = pnl.Info is Ac825PanelInfo ? 30 : 16;
                for (int i = 0; i < pnl.Readers.Length; i++)
                {
                    ReaderInfo rInfo = pnl.Readers[i];

                    byte t1 = rInfo.wStatus;
                    // Example: reader 3 on Ac825PanelInfo reads byte 25+1 = 26 shifted right by 4,
                    // and its manual flag is bit 3 of byte 30.
                    rInfo.wStatus = (byte)((status[imode + (i >> 1)] >> ((i & 1) << 2)) & 7);
                    byte t2 = rInfo.wStatusManual;
                    rInfo.wStatusManual = (byte)((status[imanual + (i >> 3)] >> (i & 7)) & 1);

                    if (rInfo.wStatus != t1 || rInfo.wStatusManual != t2)
                    {
                        DB.Instance.UpdateReaderStatus(rInfo);
                        RILShared.RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware +
                            " " + rInfo.tDesc + " " + (eOperationMode)rInfo.wStatus + " " + rInfo.wStatusManual);
                        _remmotingServer.FireReaderStatusEvent(AC215Commands.COMMAND_NONE, rInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Extension panels (PanelExt825Info) return at once. For the others, the sounder comes
        /// from byte 30 or 16, and Ac825PanelInfo panels also decode their power flags, tamper bit
        /// and configuration-mode bit.
        /// </summary>
        internal void SavePanelStatus(Ac825Panel pnl, IList<byte> status)
        {
            try
            {
                if (pnl.Info is PanelExt825Info)
                    return;
                int imode = pnl.Info is Ac825PanelInfo ? 30 : 16;
                int idc = pnl.Info is Ac825PanelInfo ? 8 : 4;

                byte sounder = pnl.Info.wSounder;
                byte sounderm = pnl.Info.wSounderManual;
                // The sounder uses the same bit split as the classic overload: bits 0 to 2 for the
                // state and bit 7, kept as 128, for the manual flag.
                pnl.Info.wSounder = (byte)(status[imode] & 7);
                pnl.Info.wSounderManual = (byte)(status[imode] & 128);
                
                Ac825PanelInfo ac825Info = pnl.Info as Ac825PanelInfo;
                if (ac825Info != null)
                {
                    byte dcStatus = ((Ac825PanelInfo)pnl.Info).bytVoltageStatus;
                    // Inside this branch the info is Ac825PanelInfo, so idc is 8. Bits 0 to 6 of
                    // that byte map in order to aux, voltage in, voltage expansion, reader
                    // voltage, system source, aux power board and battery, and the tamper flag is
                    // bit 7 of the same byte.
                    ac825Info.bAuxStatus = (status[idc] & 1) != 0;
                    ac825Info.bVInStatus = (status[idc] & 2) != 0;
                    ac825Info.bVexpStatus = (status[idc] & 4) != 0;
                    ac825Info.bReadersVoltage = (status[idc] & 8) != 0;
                    ac825Info.bSrcOfSystem = (status[idc] & 16) != 0;
                    ac825Info.bAuxPowerBoard = (status[idc] & 32) != 0;
                    ac825Info.bBatteryStatus = (status[idc] & 64) != 0;
                    ac825Info.bCaseTamper = (status[8] & 128) != 0;

                    // Only the sounder fields are compared for the database write. The power and
                    // tamper flags above change the in-memory info alone.
                    if ((pnl.Info.wSounder != sounder) || pnl.Info.wSounderManual != sounderm)
                    {
                        DB.Instance.UpdatePanelStatus(pnl.Info);
                    }

                    // The configuration-mode bit is bit 0 of byte 33. When the SD configuration
                    // mode is set and the panel reports 0, the value is assigned and logged even
                    // if it is unchanged. Otherwise it is assigned and logged only when it
                    // differs.
                    int cmstatus = status[33] & 1 ;
                    if (pnl.ConfigurationModeSD == true && cmstatus == 0)
                    {
                        pnl.ConfigurationModePanelStatus = cmstatus;
                        RILShared.RILCommonDebug.DBG(String.Format("Ac825Panel # {0} => Configuration Mode on SD removed is {1}", ac825Info.ID, pnl.ConfigurationModePanelStatus));
                    }
                    else if (pnl.ConfigurationModePanelStatus != cmstatus)
                    {
                        pnl.ConfigurationModePanelStatus = cmstatus;
                        RILShared.RILCommonDebug.DBG(String.Format("Ac825Panel # {0} => Configuration Mode is {1}", ac825Info.ID, pnl.ConfigurationModePanelStatus));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Groups the requested inputs and outputs by panel, so each panel receives one manual
        /// operation carrying all its IDs. Example: (panel 3, id 1), (3, 4) and (7, 2) give {3: [1,
        /// 4], 7: [2]}, which means two AddManualOperation calls, addressed by each panel's
        /// hardware ID. Duplicate IDs are kept as given.
        /// </summary>
        internal void OpenOutputs(IEnumerable<InOutPanelInfo> outs, DateTime time, int op)
        {
            try
            {
                Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();
                foreach (InOutPanelInfo inout in outs)
                {
                    if (dict.ContainsKey(inout.IdPanel))
                        dict[inout.IdPanel].Add(inout.IdInOut);
                    else
                        dict.Add(inout.IdPanel, new List<int>() { inout.IdInOut });
                }
                foreach (int key in dict.Keys)
                {
                    BasePanelInfo p = DB.Instance.GetPanelsById(key);
                    // Panels whose network is not loaded are skipped silently. The panel record
                    // itself is read from the database, not from the loaded networks.
                    if (NetworksManager.Instance.IsNetworkExist(p.IdNetwork))
                    {
                        NetworksManager.Instance.GetNetwork(p.IdNetwork).AddManualOperation(new ManualOperaionInfo() { arrId = dict[key].ToArray(), iType = op, dtTime = time, ManualType = eManual.OutPut }, p.IdHardware);
                    }
                }
            }
            catch (Exception ex)
            {
                RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
