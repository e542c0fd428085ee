/*
 * Keeps the server's live network objects in step with configuration events and turns panel status
 * messages into per-entity state. The network and panel handlers look networks up in
 * NetworksManager, build a StandardNetwork or Ac825Network depending on the info type, and wire
 * each network's events to forwarder methods. Each forwarder wraps its event in an EventMessage
 * and posts it through the shared EventDispatcher. The Parse methods read bit fields out of a
 * panel message, write changed input, door, output and reader states to DB, and raise status
 * events through the StatusEventRaiser; short circuits on inputs also queue alarms. DeleteNetwork
 * undoes what the builders set up: it stops polling, detaches the handlers and removes the network
 * from NetworksManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Server;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.SOLLERAShared;

using App.Messages.Events;

using BrarenixSystemEventArgs = Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace PanelNetworkBridge {
    /// <summary>
    /// Holds no network state of its own: live networks sit in the NetworksManager singleton and
    /// persistence goes through DB.Instance, so these handlers look everything up by id on each
    /// call.
    /// </summary>
    internal class NetworkPanelHandler {
        /// <summary>
        /// Dispatcher that receives every forwarded network event via Post, queued input alarms,
        /// and the wake and refresh calls after network changes; UnsubscribeNetworkEvents also
        /// detaches standard networks from its GlobalNotify event.
        /// </summary>
        private EventDispatcher _GELs;
        /// <summary>
        /// Raises panel, input, door, output and reader status events; OnPanelUpdated and the Parse
        /// methods call it only after a value has actually changed.
        /// </summary>
        private StatusEventRaiser _statusRaiser;

        /// <summary>
        /// Stores both collaborators without checking them; a null one surfaces later as an
        /// exception inside a handler that uses it, and each of those handlers catches and logs it.
        /// </summary>
        public NetworkPanelHandler(EventDispatcher dispatcher, StatusEventRaiser statusRaiser) {
            this._GELs = null;
            this._statusRaiser = null;

            this._GELs = dispatcher;
            this._statusRaiser = statusRaiser;
        }

        #region handler implementations
        #region network

        /// <summary>
        /// Tears down a network only when it is loaded: DeleteNetwork stops and detaches it,
        /// download records for the network are cleared, and listeners are woken. The refresh call
        /// runs whether or not the id was known, so a delete for an unloaded network still
        /// refreshes listeners.
        /// </summary>
        internal void handlerNetworkDeleteEvent(BaseNetworkInfo objEventargsBase) {
            try {
                if (NetworksManager.Instance.contains(objEventargsBase.ID)) {
                    // The id is cast to int for DeleteNetwork, which looks the network up again
                    // and returns without action if it is gone by then.
                    DeleteNetwork((int)objEventargsBase.ID);
                    DB.Instance.DeleteDownloadByNetwork(objEventargsBase.ID);
                    this._GELs.wakeUpGlobalEventListeners();
                }
                this._GELs.refreshGlobalEventListeners();
            } catch (Exception e) {
                // Any failure is logged and swallowed so the caller carries on; steps that ran
                // before the failure stay applied.
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Builds and starts a network only when its id is not already registered, so a repeated
        /// create for the same id only refreshes listeners. The runtime type of the info picks the
        /// builder: NetworkInfo gives a StandardNetwork, Ac825NetworkInfo an Ac825Network loaded
        /// with full panel data.
        /// </summary>
        internal void OnNetworkCreated(BaseNetworkInfo objEventargsBase) {
            try {
                if (!NetworksManager.Instance.contains(objEventargsBase.ID)) {
                    INetwork pe = null;
                    if (objEventargsBase is NetworkInfo) {
                        pe = buildNetwork((NetworkInfo)objEventargsBase);
                    } else if (objEventargsBase is Ac825NetworkInfo) {
                        // The true argument makes CreateAc825Network load panels through
                        // SetFullPanelsInfo.
                        pe = CreateAc825Network((Ac825NetworkInfo)objEventargsBase, true);
                    }
                    else {
                        // Any other info type exits here, before the refresh call, so listeners
                        // are not refreshed for it.
                        return;
                    }
                    // The builders return null when they catch an error; polling starts only for a
                    // built network whose Info is set.
                    if (pe != null && pe.Info != null) {
                        pe.StartPooling();
                    }
                    // Listeners are woken even when the builder returned null.
                    _GELs.wakeUpGlobalEventListeners();
                }
                _GELs.refreshGlobalEventListeners();
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Reapplies changed network settings. An id of 0 skips everything except the refresh. A
        /// loaded network has its polling stopped, its Info replaced and its polling restarted; an
        /// unknown id is built like a new network, and an Ac825 network then takes the non-full
        /// panel load.
        /// </summary>
        internal void OnNetworkUpdated(BaseNetworkInfo objEventargsBase) {
            try {
                if (objEventargsBase.ID != 0) {
                    INetwork pe = null;
                    if (NetworksManager.Instance.contains(objEventargsBase.ID)) {
                        pe = NetworksManager.Instance.Get(objEventargsBase.ID);
                        // Polling is stopped before Info is replaced and started again below, so
                        // the new settings take effect through a fresh StartPooling.
                        pe.StopPooling(true);
                        pe.Info = objEventargsBase;
                    } else {
                        if (objEventargsBase is NetworkInfo) {
                            pe = buildNetwork((NetworkInfo)objEventargsBase);
                        } else if (objEventargsBase is Ac825NetworkInfo) {
                            pe = CreateAc825Network((Ac825NetworkInfo)objEventargsBase);
                        }
                        else {
                            return;
                        }
                    }
                    // Thread.Sleep(0) gives up the rest of the current time slice to other ready
                    // threads before polling restarts.
                    Thread.Sleep(0);
                    // If a builder returned null, this call throws; the exception is logged below
                    // and the refresh is skipped.
                    pe.StartPooling();
                }
                _GELs.refreshGlobalEventListeners();
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        #endregion
        #region panel

        /// <summary>
        /// Removes a panel from its live network and clears its download records. The type of the
        /// panel info decides which network type is expected; the as-cast yields null when the
        /// loaded network is of the other kind, and the removal is then skipped.
        /// </summary>
        internal void OnPanelDeleted(BasePanelInfo panelInfo) {
            try {
                if (panelInfo.IdNetwork != 0) {
                    if (NetworksManager.Instance.contains(panelInfo.IdNetwork)) {
                        if (panelInfo is PanelInfo) {
                            StandardNetwork panel = NetworksManager.Instance.Get(panelInfo.IdNetwork) as StandardNetwork;
                            if (panel != null) {
                                // Panels are removed from the network by hardware address, not by
                                // database id.
                                panel.DeletePanel(panelInfo.IdHardware);
                            }
                        } else if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info) {
                            Ac825Network panel = NetworksManager.Instance.Get(panelInfo.IdNetwork) as Ac825Network;
                            if (panel != null) {
                                panel.DeletePanel(panelInfo.IdHardware);
                            }
                        }
                    }
                    // Runs whenever IdNetwork is nonzero, even when the network is not loaded, and
                    // is keyed by the panel's database ID.
                    DB.Instance.DeleteDownloadByPanel(panelInfo.ID);
                }
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Adds a panel to a loaded network. Standard panels go through AddPanel; AC-825 panels and
        /// their extensions make the network rebuild its AC-825 children from the given info.
        /// Panels with IdNetwork 0 or on an unloaded network are ignored.
        /// </summary>
        internal void OnPanelAdded(BasePanelInfo panelInfo) {
            try {
                if (panelInfo.IdNetwork != 0 && NetworksManager.Instance.contains(panelInfo.IdNetwork)) {
                    SOLLERACommonDebug.DBG("handlerPanelDisableEvent = " + panelInfo.tDesc);
                    if (panelInfo is PanelInfo) {
                        StandardNetwork panel = NetworksManager.Instance.Get(panelInfo.IdNetwork) as StandardNetwork;
                        if (panel != null) {
                            panel.AddPanel(panelInfo as PanelInfo, true);
                        }
                    } else if (panelInfo is Ac825PanelInfo || panelInfo is PanelExt825Info) {
                        Ac825Network panel = NetworksManager.Instance.Get(panelInfo.IdNetwork) as Ac825Network;
                        if (panel != null) {
                            // The same call covers both a main AC-825 panel and an extension,
                            // since both info types take this branch.
                            panel.RebuildAc825Children(panelInfo, true);
                        }
                    }
                }
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true, "handlerPanelDisableEvent");
            }
        }

        /// <summary>
        /// Applies a panel edit to its loaded network. While the network is disabled, the enabled
        /// flag and type are copied straight onto the in-memory panel, and a panel status event
        /// fires only if either one differed before the copy.
        /// </summary>
        internal void OnPanelUpdated(BasePanelInfo e) {
            try {
                if (e.IdNetwork != 0 && NetworksManager.Instance.contains(e.IdNetwork)) {
                    INetwork pe = NetworksManager.Instance.Get(e.IdNetwork);
                    if (!pe.Enabled) {
                        // The indexer looks the panel up by hardware address; null means the
                        // network has no such panel, and the direct copy is skipped.
                        IPanel panel = pe[e.IdHardware];
                        if (panel != null) {
                            // Computed before the assignments below, because afterwards the old
                            // and new values would always match.
                            bool fire_panel_status_event =
                                e.bEnabled != panel.BaseInfo.bEnabled ||
                                e.wACType != panel.BaseInfo.wACType;

                            panel.BaseInfo.bEnabled = e.bEnabled;
                            panel.BaseInfo.wACType = e.wACType;

                            if (fire_panel_status_event)
                                _statusRaiser.FirePanelStatusEvent(AC215Commands.Network, e);
                        }
                    }
                    // Called for every loaded network, enabled or not, after any direct copy
                    // above.
                    pe.UpdatePanel(e);
                }
            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true, "handlerPanelEnableEvent");
            }
        }

        #endregion
        #region build network

        /// <summary>
        /// Creates a StandardNetwork from its info, wires all of its events to this handler, loads
        /// panels, panel links and cameras from the database when the id is nonzero, and registers
        /// it in NetworksManager. Returns null if any step throws; the network is then not
        /// registered, because registration is the last step, although its events may already be
        /// wired.
        /// </summary>
        internal StandardNetwork buildNetwork(NetworkInfo info) {
            try {
                // The status is captured before construction so that a change made by the
                // constructor can be detected below.
                byte curStat = info.wStatus;

                StandardNetwork pe = new StandardNetwork(info);
                Connect_BuildNetworkSubEvents(pe);

                // These two events are wired only for standard networks, and
                // UnsubscribeNetworkEvents removes them only for a StandardNetwork.
                pe.ePanelPassword += new EventHandler<PanelPasswordEventArgs>(OnPanelPasswordRequested);
                pe.eModemCommand += new EventHandler<ModemCommandEventArgs>(forward_pe_eModemCommand);

                // When construction changed the status, a StatusChanged message is posted directly
                // through OnStatusChanged, with the network as sender.
                if (curStat != pe.Info.wStatus)
                    OnStatusChanged(pe, new StatusChangedEventArgs(pe.Info, info.wStatus));

                if (info.ID != 0) {
                    // Panels, panel links and cameras are loaded only for a saved network (ID
                    // nonzero); an ID of 0 yields a network with none of them.
                    pe.SetPanelsInfo(
                        from PanelInfo pi in DB.Instance.GetPanelsByNet(info.ID).Cast<PanelInfo>()
                        select pi, DB.Instance.GetLinksPanel());

                    pe.SetCameraInfo(DB.Instance.GetCameraViTraxByNetworkId(info.ID));
                }

                NetworksManager.Instance.Add(pe);

                return pe;
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
                return null;
            }
        }

        /// <summary>
        /// Creates an Ac825Network in the same way, but without the password and modem events, and
        /// the network is registered before its panels are loaded, so a failure while loading
        /// panels returns null yet leaves it in NetworksManager. The full flag chooses
        /// SetFullPanelsInfo; otherwise SetPanelsInfo runs with a false flag. Both take the same
        /// full panel list from DB.
        /// </summary>
        internal Ac825Network CreateAc825Network(Ac825NetworkInfo info, bool full = false) {
            try {
                byte curStat = info.wStatus;

                Ac825Network pe = new Ac825Network(info);
                Connect_BuildNetworkSubEvents(pe);

                if (curStat != pe.Info.wStatus)
                    OnStatusChanged(pe, new StatusChangedEventArgs(pe.Info, info.wStatus));

                // Registered before the panel load below, unlike in buildNetwork.
                NetworksManager.Instance.Add(pe);

                if (info.ID != 0) {
                    // OnNetworkCreated passes true here; OnNetworkUpdated uses the default false.
                    if (full) {
                        pe.SetFullPanelsInfo(
                            from BasePanelInfo pi in DB.Instance.GetFullPanelsByNet(info.ID).Cast<BasePanelInfo>()
                            select pi, DB.Instance.GetLinksPanel());
                    } else {
                        pe.SetPanelsInfo(
                            from BasePanelInfo pi in DB.Instance.GetFullPanelsByNet(info.ID).Cast<BasePanelInfo>()
                            select pi, DB.Instance.GetLinksPanel(), false);
                    }
                }
                return pe;
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
                return null;
            }
        }

        /// <summary>
        /// Wires the event set shared by both network kinds to this handler's forwarders.
        /// UnsubscribeNetworkEvents removes the same set, so an event added here must also be
        /// removed there, or a deleted network that still raises it keeps posting messages.
        /// </summary>
        private void Connect_BuildNetworkSubEvents(INetwork pe) {
            pe.AnswerAck80 += new EventHandler<AnswerAck80EventArgs>(forward_pe_AnswerAck80);
            pe.AnswerEvents += new EventHandler<AnswerEventsEventArgs>(OnAnswerEvents);
            pe.AnswerFirmVer += new EventHandler<AnswerFirmVerEventArgs>(OnAnswerFirmVer);
            pe.AnswerFirmwareAck += new EventHandler<AnswerFirmwareEventArgs>(OnAnswerFirmwareAck);
            pe.AnswerTime += new EventHandler<AnswerTimeEventArgs>(OnAnswerTime);
            pe.AnswerUsersStatus += new EventHandler<AnswerUsersStatusEventArgs>(OnAnswerUsersStatus);
            pe.EventNumChanged += new EventHandler<EventNumChangedEventArgs>(OnEventNumChanged);
            pe.NetworkFailed += new EventHandler<EventArgs>(OnNetworkFailed);
            pe.PanelFailed += new EventHandler<PanelFailedEventArgs>(OnPanelFailed);
            pe.PanelFailCanceled += new EventHandler<BrarenixSystemEventArgs.EntityEventArgs>(OnPanelFailCanceled);
            pe.TimeOutNow += new EventHandler<TimeOutNowEventArgs>(OnTimeOutNow);
            pe.TransportState += new EventHandler<TransportStateEventArgs>(OnTransportState);
            pe.ManualOperationState += new EventHandler<ManualOperationStateEventArgs>(OnManualOperationState);
            pe.PanelDetected += new EventHandler<PanelDetectedEventArgs>(OnPanelDetected);
            pe._ehSearchExtensionManual += new EventHandler<SearchExtensionManualEventArgs>(OnSearchExtensionManual);
            pe.PanelStatusChanged += new EventHandler<StatusChangedEventArgs>(OnPanelStatusChanged);
            pe.LinkedMessageFinished += new EventHandler<LinkedMessageFinishedEventArgs>(OnLinkedMessageFinished);
            pe.FirmwareProgrammingStatus += new EventHandler<FirmwareProgrammingEventArgs>(OnFirmwareProgramming);
            pe.FullUploadStatus += new EventHandler<BrarenixSystemEventArgs.FullUploadEventArgs>(OnFullUploadStatus);
            pe.PanelsUpdated += new EventHandler<EventArgs>(OnPanelsUpdated);
            pe.StatusChanged += new EventHandler<StatusChangedEventArgs>(OnStatusChanged);
            pe.FirmwareProgrammAC825ExtensionsState += new EventHandler<ManualOperationStateEventArgs>(OnFirmwareProgrammAc825ExtensionsState);
        }
        
        /// <summary>
        /// Shuts a network down in a fixed order. A connected standard network is sent a reset,
        /// AC215ResetCompletion is called when that send succeeds, and the network is then
        /// disposed; an AC-825 network has its panel messages cleared. Polling is then stopped,
        /// handlers are detached, the network is removed from NetworksManager and its download
        /// records are deleted. An unknown id does nothing.
        /// </summary>
        private void DeleteNetwork(int networkId) {
            try {
                SOLLERACommonDebug.DBG("deleteNetwork, id: " + networkId.ToString());
                if (NetworksManager.Instance.contains(networkId)) {
                    INetwork pe = NetworksManager.Instance.Get(networkId);
                    if (pe is StandardNetwork) {
                        StandardNetwork np = (StandardNetwork)pe;
                        // The conditions are checked left to right, so the reset is sent only to a
                        // connected network.
                        if (np.Connected == true && np.Send_AC215Reset() == true) {
                            np.AC215ResetCompletion();
                        }
                        np.Dispose();
                    } else if (pe is Ac825Network) {
                        ((Ac825Network)pe).ClearPanelsMessages();
                    }
                    // Runs for both kinds; for a standard network it comes after Dispose.
                    pe.StopPooling(false);
                    UnsubscribeNetworkEvents(pe);
                    // Removed only after unsubscribing, so the network leaves the registry with
                    // this class's handlers already detached.
                    NetworksManager.Instance.Remove(networkId);
                    DB.Instance.DeleteDownloadByNetwork(networkId);
                }
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Mirrors Connect_BuildNetworkSubEvents plus the standard-only subscriptions. Each removal
        /// builds a new delegate; delegate removal matches by target and method, so this detaches
        /// the delegate added earlier. A standard network is also detached from the dispatcher's
        /// GlobalNotify.
        /// </summary>
        internal void UnsubscribeNetworkEvents(INetwork npe) {
            try {

                if (npe is StandardNetwork) {
                    StandardNetwork p = (StandardNetwork)npe;
                    _GELs.GlobalNotify -= new EventHandler(p.OnGlobalNotify);
                    p.ePanelPassword -= new EventHandler<PanelPasswordEventArgs>(OnPanelPasswordRequested);
                    p.eModemCommand -= new EventHandler<ModemCommandEventArgs>(forward_pe_eModemCommand);
                }

                npe.AnswerAck80 -= new EventHandler<AnswerAck80EventArgs>(forward_pe_AnswerAck80);
                npe.AnswerEvents -= new EventHandler<AnswerEventsEventArgs>(OnAnswerEvents);
                npe.AnswerFirmVer -= new EventHandler<AnswerFirmVerEventArgs>(OnAnswerFirmVer);
                npe.AnswerFirmwareAck -= new EventHandler<AnswerFirmwareEventArgs>(OnAnswerFirmwareAck);
                npe.AnswerTime -= new EventHandler<AnswerTimeEventArgs>(OnAnswerTime);
                npe.AnswerUsersStatus -= new EventHandler<AnswerUsersStatusEventArgs>(OnAnswerUsersStatus);
                npe.EventNumChanged -= new EventHandler<EventNumChangedEventArgs>(OnEventNumChanged);
                npe.NetworkFailed -= new EventHandler<EventArgs>(OnNetworkFailed);
                npe.PanelFailed -= new EventHandler<PanelFailedEventArgs>(OnPanelFailed);
                npe.PanelFailCanceled -= new EventHandler<BrarenixSystemEventArgs.EntityEventArgs>(OnPanelFailCanceled);
                npe.TimeOutNow -= new EventHandler<TimeOutNowEventArgs>(OnTimeOutNow);
                npe.TransportState -= new EventHandler<TransportStateEventArgs>(OnTransportState);
                npe.ManualOperationState -= new EventHandler<ManualOperationStateEventArgs>(OnManualOperationState);
                npe.PanelDetected -= new EventHandler<PanelDetectedEventArgs>(OnPanelDetected);
                npe._ehSearchExtensionManual -= new EventHandler<SearchExtensionManualEventArgs>(OnSearchExtensionManual);
                npe.PanelStatusChanged -= new EventHandler<StatusChangedEventArgs>(OnPanelStatusChanged);
                npe.StatusChanged -= new EventHandler<StatusChangedEventArgs>(OnStatusChanged);
                npe.LinkedMessageFinished -= new EventHandler<LinkedMessageFinishedEventArgs>(OnLinkedMessageFinished);
                npe.FirmwareProgrammingStatus -= new EventHandler<FirmwareProgrammingEventArgs>(OnFirmwareProgramming);
                npe.FullUploadStatus -= new EventHandler<BrarenixSystemEventArgs.FullUploadEventArgs>(OnFullUploadStatus);
                npe.PanelsUpdated -= new EventHandler<EventArgs>(OnPanelsUpdated);
                npe.FirmwareProgrammAC825ExtensionsState -= new EventHandler<ManualOperationStateEventArgs>(OnFirmwareProgrammAc825ExtensionsState);
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        #endregion
        #region forward events
        /// <summary>
        /// Each forwarder below does one thing: it wraps the sender and args in an EventMessage
        /// tagged with its EventKind and posts it to the dispatcher, logging and swallowing any
        /// exception so that none propagates back into the raising network.
        /// </summary>
        internal void forward_pe_AnswerAck80(object sender, AnswerAck80EventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerAck80));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// This forwarder alone also writes a debug line before posting.
        /// </summary>
        internal void OnAnswerEvents(object sender, AnswerEventsEventArgs args) {
            try {
                SOLLERACommonDebug.DBG("forward_pe_AnswerEvents");
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerEvents));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnAnswerFirmwareAck(object sender, AnswerFirmwareEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerFirmwareAck));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnAnswerFirmVer(object sender, AnswerFirmVerEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerFirmVer));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnTimeOutNow(object sender, TimeOutNowEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_TimeOutNow));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnTransportState(object sender, TransportStateEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_TransportState));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// A panel failure is posted under MT_Repeats_Panel, and listeners see it under that kind.
        /// </summary>
        internal void OnPanelFailed(object sender, PanelFailedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_Repeats_Panel));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnPanelFailCanceled(object sender, BrarenixSystemEventArgs.EntityEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_PanelFailCanceled));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnAnswerUsersStatus(object sender, AnswerUsersStatusEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerUsersStatus));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnAnswerTime(object sender, AnswerTimeEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_AnswerTime));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// A network failure is likewise posted as MT_Repeats_Net.
        /// </summary>
        internal void OnNetworkFailed(object sender, EventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_Repeats_Net));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnEventNumChanged(object sender, EventNumChangedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_EventNumChanged));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Subscribed only on standard networks, in buildNetwork.
        /// </summary>
        internal void OnPanelPasswordRequested(object sender, PanelPasswordEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_ePanelPassword));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnManualOperationState(object sender, ManualOperationStateEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_ManualOperation_State));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Reuses ManualOperationStateEventArgs but posts under its own kind, so listeners can tell
        /// it apart from OnManualOperationState.
        /// </summary>
        internal void OnFirmwareProgrammAc825ExtensionsState(object sender, ManualOperationStateEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_FirmwareProgrammAC825Extensions_State));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnPanelDetected(object sender, PanelDetectedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_PanelDetected));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnSearchExtensionManual(object sender, Brarenix.Musketeer.Server.SearchExtensionManualEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_SearchExtensionManual));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Panel-level status changes get MT_StatusChanged_Panel; network-level ones go through
        /// OnStatusChanged below as MT_StatusChanged.
        /// </summary>
        internal void OnPanelStatusChanged(object sender, StatusChangedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_StatusChanged_Panel));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Also called directly by both builders when construction changed a network's status.
        /// </summary>
        internal void OnStatusChanged(object sender, StatusChangedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_StatusChanged));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_Linked_Message_Finished));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        /// <summary>
        /// Subscribed only on standard networks, in buildNetwork.
        /// </summary>
        internal void forward_pe_eModemCommand(object sender, ModemCommandEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_eModemCommand));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnFirmwareProgramming(object sender, FirmwareProgrammingEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_FirmwareProgrammingEventArgs));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnFullUploadStatus(object sender, BrarenixSystemEventArgs.FullUploadEventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_FullUploadEventArgs));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }

        internal void OnPanelsUpdated(object sender, EventArgs args) {
            try {
                _GELs.Post(new EventMessage(sender, args, EventKind.MT_PanelsUpdated));
            } catch (Exception e) {
                SOLLERACommonDebug.ErrorLog(e, true);
            }
        }
        #endregion
        #region firmware
        /// <summary>
        /// Finds the loaded network by a linear scan over Info.ID and queues the configuration-mode
        /// change; an unknown id does nothing. There is no try/catch here, so exceptions reach the
        /// caller.
        /// </summary>
        internal void SetConfigurationMode(int IdNetwork, bool enable) {
            INetwork pe = NetworksManager.Instance.Get().FirstOrDefault(p => p.Info.ID == IdNetwork);
            if (pe != null) {
                pe.AddConfigurationModeAC825(enable);
            }
        }

        #endregion
        /// <summary>
        /// Queues a full-area message on every panel that hosts one of the area's readers. Reader
        /// panel ids are deduplicated first, so a panel with several readers in the area gets one
        /// message. Exceptions are not caught here and reach the caller.
        /// </summary>
        internal void SendAreaMessage(AccAreaInfo area, byte message, bool command) {
            SOLLERACommonDebug.DBG("handlerAccAreaAllSelectiveMessagesEvent, area: " + area.tDescCarParking + ", message: " + message + ", isFullArea: " + command);
            int[] PanelIDs = (from reader in area.AreaReaders
                              select reader.IdPanel).Distinct().ToArray();
            foreach (int panelId in PanelIDs) {
                // Scans every loaded network for a panel whose database ID matches; a panel not
                // loaded in any network is skipped.
                INetwork pollingEntity = NetworksManager.Instance.Get().FirstOrDefault(p => p.Panels.Any(pp => ((BaseEntityInfo)pp.BaseInfo).ID == panelId));

                if (pollingEntity != null) {
                    // First cannot fail here, because pollingEntity was chosen for containing this
                    // id.
                    IPanel panel = pollingEntity.Panels
                        .First(p => ((BaseEntityInfo)p.BaseInfo).ID == panelId);
                    // The network addresses panels by hardware address, so the database id is
                    // converted through the panel that was found.
                    pollingEntity.AddFullAreaMessage(panel.BaseInfo.IdHardware, message, command, area);
                }
            }
        }
        /*********************************
         * Panel Stream Event Parsers 
        */
        #region Panel stream parsers

        internal void ParseInputStatus(Panel p, byte[] messageBytes) {
            // Reads the state of up to the first 12 inputs. Bytes 5 to 7 hold four 2-bit circuit
            // codes each, lowest bits first; after them, two little-endian 16-bit words at offsets
            // 8 and 10 give one armed bit and one manual bit per input. Every field that changes
            // is written to DB and reported.
            try {
                byte panelInStatus;
                short curInStat;
                byte[] tmpAr = new byte[2];
                // Example: input 6 is j=1, i=2, so it takes byte 6 and, after two shifts of
                // curInStat, its bits 4-5.
                for (int j = 0; j < 3; ++j) {
                    curInStat = messageBytes[j + 5];
                    for (int i = 0; ((j << 2) + i < p.Inputs.Length) && i < 4; ++i) {
                        InOutInfo inputInfo = p.Inputs[(j << 2) + i];
                        panelInStatus = inputInfo.wStatus;
                        // Code 3 matches no case and leaves wStatus as it was.
                        switch (curInStat & 0x3) {
                            case 0: inputInfo.wStatus = (byte)eInOutStatus.CircuitNormal; break;
                            case 1: inputInfo.wStatus = (byte)eInOutStatus.CircuitOpen; break;
                            case 2: inputInfo.wStatus = (byte)eInOutStatus.CircuitShort; break;
                        }
                        if (inputInfo.wStatus != panelInStatus) {
                            DB.Instance.UpdateInputStatus(inputInfo);
                            SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + inputInfo.tDesc + "\t" + ((eInOutStatus)inputInfo.wStatus).ToString());
                            // Gets parent door id, for database handling.
                            inputInfo.DoorId = DB.Instance.GetDoorID(inputInfo.ID);
                            _statusRaiser.FireInputStatusEvent(AC215Commands.ActiveInformation, inputInfo);

                            // Input alarm event handling.
                            if (inputInfo.wStatus == (byte)eInOutStatus.CircuitShort) {
                                _GELs.QueueInputAlarmEvent(p, inputInfo);
                            }
                        }

                        // The shift runs for every input, changed or not, so the next input lines
                        // up with bits 0-1.
                        curInStat >>= 2;
                    }
                }

                // Panel Inputs ArmStat [byte(8-9)]
                Array.Copy(messageBytes, 0x08, tmpAr, 0, 2);
                // The bytes are reversed on big-endian hosts, so byte 8 is always read as the low
                // byte of the word.
                if (!(BitConverter.IsLittleEndian)) { Array.Reverse(tmpAr); }
                curInStat = BitConverter.ToInt16(tmpAr, 0);

                // Bit i of the word is the armed flag of input i; for example, 0x0005 arms inputs
                // 0 and 2.
                for (int i = 0; i < 12 && i < p.Inputs.Length; ++i) {
                    InOutInfo inputInfo = p.Inputs[i];
                    panelInStatus = inputInfo.wInputArmed;
                    inputInfo.wInputArmed = (byte)(curInStat & 0x1);

                    if (panelInStatus != inputInfo.wInputArmed) {
                        DB.Instance.UpdateInputStatus(inputInfo);
                        SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + inputInfo.tDesc + "\t" + ((eInOutStatus)inputInfo.wStatus).ToString());
                        // Gets parent door id, for database handling.
                        inputInfo.DoorId = DB.Instance.GetDoorID(inputInfo.ID);
                        _statusRaiser.FireInputStatusEvent(AC215Commands.ActiveInformation, inputInfo);
                    }
                    curInStat >>= 1;
                }

                // Manual Input Data - Offset 10
                // Panel Inputs ManualStat [byte(10-11)]
                Array.Copy(messageBytes, 0x0A, tmpAr, 0, 2);
                if (!(BitConverter.IsLittleEndian)) { Array.Reverse(tmpAr); }
                curInStat = BitConverter.ToInt16(tmpAr, 0);

                // Bit i of the manual word becomes the wStatusManual of input i; the log line
                // still prints the circuit status.
                for (int i = 0; i < 12 && i < p.Inputs.Length; ++i) {
                    InOutInfo inputInfo = p.Inputs[i];
                    panelInStatus = inputInfo.wStatusManual;
                    inputInfo.wStatusManual = (byte)(curInStat & 0x1);

                    if (panelInStatus != inputInfo.wStatusManual) {
                        DB.Instance.UpdateInputStatus(inputInfo);
                        SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + inputInfo.tDesc + "\t" + ((eInOutStatus)inputInfo.wStatus).ToString());
                        // Gets parent door id, for database handling.
                        inputInfo.DoorId = DB.Instance.GetDoorID(inputInfo.ID);
                        _statusRaiser.FireInputStatusEvent(AC215Commands.ActiveInformation, inputInfo);
                    }
                    curInStat >>= 1;
                }
            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Walks up to eight output positions, taking bit i of byte 0 as status and of byte 2 as
        /// manual flag. Position i goes to the next door when that door's IdOutput equals i+1, and
        /// otherwise to the next plain output. Doors are matched in array order, so they must be
        /// sorted by IdOutput. Example: with one door on output 2 and outputs A and B, bit 0 goes
        /// to A, bit 1 to the door and bit 2 to B.
        /// </summary>
        internal void ParseDoorOutputStatus(Panel p, IList<byte> messageBytes) {
            try {
                // door values 
                byte doorOutStatus = messageBytes[0];
                byte doorOutManual = messageBytes[2];

                for (int j = 0, i = 0, k = 0; i < 8 && i < p.Doors.Length + p.Outputs.Length; ++i) {
                    if (j < p.Doors.Length &&
                        p.Doors[j].IdOutput == (i + 1)) {
                        byte curStat, curManStat;

                        DoorInfo doorInfo = p.Doors[j];
                        curStat = doorInfo.wStatus;
                        doorInfo.wStatus = (byte)(doorOutStatus & 0x1);

                        curManStat = doorInfo.wStatusManual;
                        doorInfo.wStatusManual = (byte)(doorOutManual & 0x1);

                        if (curStat != doorInfo.wStatus 
                            || curManStat != doorInfo.wStatusManual) {
                            DB.Instance.UpdateDoorStatus(doorInfo);
                            SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + doorInfo.tDesc + "\t" + doorInfo.wStatus.ToString());
                            _statusRaiser.FireDoorStatusEvent(AC215Commands.ActiveInformation, doorInfo);
                        }
                        j++;
                    } else if (k < p.Outputs.Length) {
                        byte curStat, curManStat;

                        InOutInfo outInfo = p.Outputs[k];
                        curStat = outInfo.wStatus;
                        outInfo.wStatus = (byte)(doorOutStatus & 0x1);

                        curManStat = outInfo.wStatusManual;
                        outInfo.wStatusManual = (byte)(doorOutManual & 0x1);

                        if (curStat != outInfo.wStatus
                            || curManStat != outInfo.wStatusManual) {
                            DB.Instance.UpdateOutputStatus(outInfo);
                            SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + outInfo.tDesc + "\t" + ((eInOutStatus)outInfo.wStatus).ToString());
                            _statusRaiser.FireOutputStatusEvent(AC215Commands.ActiveInformation, outInfo);
                        }
                        k++;
                    }

                    // Both bytes shift at every position, so bit 0 always belongs to position i.
                    doorOutStatus >>= 1;
                    doorOutManual >>= 1;
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Takes a 32-bit little-endian word from bytes 12 to 15 that holds one 4-bit field per
        /// reader, of which the low 3 bits are the reader status, and takes the antipassback flag
        /// from bit 0 of byte 16. Up to eight readers are read; a changed status or flag is saved
        /// and reported.
        /// </summary>
        internal void ParseReaderStatus(Panel p, byte[] messageBytes) {
            try {
                byte antipassbackArmed = messageBytes[16];
                byte[] tmpAr = new byte[4];

                Array.Copy(messageBytes, 0x0C, tmpAr, 0, tmpAr.Length);
                if (!(BitConverter.IsLittleEndian)) { Array.Reverse(tmpAr); }
                int readerStatus = BitConverter.ToInt32(tmpAr, 0);

                // readerStatus shifts by 4 bits per reader in the loop header, so reader 2 reads
                // bits 8-10 of the word.
                for (int i = 0; i < 8 && i < p.Readers.Length; ++i, readerStatus >>= 4) {
                    ReaderInfo readerInfo = p.Readers[i];

                    byte nReaderStatus = (byte)(readerStatus & 0x7);
                    byte nAntipassbackStatus = (byte)(antipassbackArmed & 1);
                    bool sendEvent = readerInfo.wStatus != nReaderStatus || readerInfo.wStatusManual != nAntipassbackStatus;

                    readerInfo.wStatus = nReaderStatus;
                    readerInfo.wStatusManual = nAntipassbackStatus;

                    if (sendEvent) {
                        DB.Instance.UpdateReaderStatus(readerInfo);
                        SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + readerInfo.tDesc + "\t" + ((eOperationMode)readerInfo.wStatus).ToString() + "\t" + readerInfo.wStatusManual.ToString());
                        _statusRaiser.FireReaderStatusEvent(AC215Commands.ActiveInformation, readerInfo);
                    }
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Reads the sounder state from byte 17: the low 3 bits, and the 0x80 bit kept in place, so
        /// wSounderManual is 0 or 128 rather than 0 or 1. The panel row is saved only when either
        /// value changed.
        /// </summary>
        internal void ParseSounderStatus(Panel p, IList<byte> messageBytes) {
            try {
                byte panelSounderStatus = (byte)((messageBytes[17] & 0x7) >> 0);
                byte panelSounderManualStatus = (byte)((messageBytes[17] & 0x80) >> 0);

                if (p.Info.wSounder != panelSounderStatus 
                    || p.Info.wSounderManual != panelSounderManualStatus) {
                    p.BaseInfo.wSounder = panelSounderStatus;
                    p.BaseInfo.wSounderManual = panelSounderManualStatus;
                    DB.Instance.UpdatePanelStatus(p.Info);
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Reads every input of a panel model from bit-packed bytes whose start offsets depend on
        /// the panel kind: AC-825 panels use 9, 17 and 21 for circuit, armed and manual fields,
        /// other panels 5, 9 and 11. Unlike ParseInputStatus, it has no 12-input limit and indexes
        /// bytes directly. A panel without inputs returns at once.
        /// </summary>
        internal void ParsePanelInputStatus(PanelModel p, byte[] messageBytes) {
            try {
                if (p.Info.Inputs == null || p.Info.Inputs.Length == 0) {
                    return;
                }

                // inout status indexes
                int i_status_index = p.Info is Ac825PanelInfo ? 9 : 5;
                int i_arm_status_index = p.Info is Ac825PanelInfo ? 17 : 9;
                int i_man_status_index = p.Info is Ac825PanelInfo ? 21 : 11;

                for (int i = 0; i < p.Inputs.Length; ++i) {
                    InOutInfo inputInfo = p.Inputs[i];
                    byte curStat = inputInfo.wStatus;

                    // status
                    switch ((messageBytes[i_status_index + (i >> 2)] >> ((i << 1) & 7)) & 0x3) {
                        case 0: inputInfo.wStatus = (byte)eInOutStatus.CircuitNormal; break;
                        case 1: inputInfo.wStatus = (byte)eInOutStatus.CircuitOpen; break;
                        case 2: inputInfo.wStatus = (byte)eInOutStatus.CircuitShort; break;
                    }

                    // arm status
                    byte curArmStat = inputInfo.wInputArmed;
                    // One bit per input: the byte is offset + i/8 and the bit is i mod 8; for
                    // example, input 9 on a non-825 panel reads bit 1 of byte 10.
                    inputInfo.wInputArmed = (byte)((messageBytes[i_arm_status_index + (i >> 3)] >> (i & 7)) & 0x1);

                    // manual status
                    byte curManStat = inputInfo.wStatusManual;
                    inputInfo.wStatusManual = (byte)((messageBytes[i_man_status_index + (i >> 3)] >> (i & 7)) & 0x1);

                    // All three fields are compared together, so one DB write and one event cover
                    // any mix of changes.
                    if (inputInfo.wStatus != curStat ||
                        inputInfo.wInputArmed != curArmStat || 
                        inputInfo.wStatusManual != curManStat) {
                        DB.Instance.UpdateInputStatus(inputInfo);
                        SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + inputInfo.tDesc + "\t" + ((eInOutStatus)inputInfo.wStatus).ToString());
                        // Gets parent door id, for database handling.
                        inputInfo.DoorId = DB.Instance.GetDoorID(inputInfo.ID);
                        _statusRaiser.FireInputStatusEvent(AC215Commands.ActiveInformation, inputInfo);

                        // Alarm event handling.
                        if (inputInfo.wStatus == (byte)eInOutStatus.CircuitShort) {
                            _GELs.QueueInputAlarmEvent(p, inputInfo);
                        }
                    }
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Uses the same door and output assignment as ParseDoorOutputStatus, but for any number of
        /// positions: the status of position i is bit i mod 8 of byte i/8, and its manual flag is
        /// the same bit of byte i/8 + 4. Example: position 10 reads bit 2 of bytes 1 and 5.
        /// </summary>
        internal void ParsePanelDoorOutputBits(PanelModel p, IList<byte> messageBytes) {
            try {
                for (int i = 0, j = 0, k = 0; i < p.Doors.Length + p.Outputs.Length; ++i) {
                    byte curStat, curManStat;

                    byte panelOutStatus = (byte)((messageBytes[i >> 3] >> ((i) & 7)) & 0x1);
                    byte panelOutManual = (byte)((messageBytes[(i >> 3) + 4] >> ((i) & 7)) & 0x1);

                    // A door takes the position only if it is the next unassigned door and its
                    // IdOutput is i+1.
                    if (j < p.Doors.Length && p.Doors[j].IdOutput == (i + 1)) {
                        DoorInfo doorInfo = p.Doors[j];
                        curStat = doorInfo.wStatus;
                        doorInfo.wStatus = panelOutStatus;

                        curManStat = doorInfo.wStatusManual;
                        doorInfo.wStatusManual = panelOutManual;
                        if (curStat != doorInfo.wStatus || curManStat != doorInfo.wStatusManual) {
                            DB.Instance.UpdateDoorStatus(doorInfo);
                            SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + doorInfo.tDesc + "\t" + doorInfo.wStatus.ToString());
                            _statusRaiser.FireDoorStatusEvent(AC215Commands.ActiveInformation, doorInfo);
                        }
                        j++;
                    } else if (k < p.Outputs.Length) {
                        InOutInfo outInfo = p.Outputs[k];
                        curStat = outInfo.wStatus;
                        outInfo.wStatus = panelOutStatus;

                        curManStat = outInfo.wStatusManual;
                        outInfo.wStatusManual = panelOutManual;
                        if (curStat != outInfo.wStatus || curManStat != outInfo.wStatusManual) {
                            DB.Instance.UpdateOutputStatus(outInfo);
                            SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + outInfo.tDesc + "\t" + ((eInOutStatus)outInfo.wStatus).ToString());
                            _statusRaiser.FireOutputStatusEvent(AC215Commands.ActiveInformation, outInfo);
                        }
                        k++;
                    }
                }
            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Reads reader status nibbles and antipassback bits from offsets that depend on the panel
        /// kind: AC-825 panels use 25 and 30, other panels 13 and 16. A panel without readers
        /// returns at once.
        /// </summary>
        internal void ParsePanelReaderStatus(PanelModel p, byte[] messageBytes) {
            try {
                if (p.Readers == null || p.Readers.Length == 0) {
                    return;
                }

                int i_index_1 = p.Info is Ac825PanelInfo ? 25 : 13;
                int i_index_2 = p.Info is Ac825PanelInfo ? 30 : 16;

                for (int i = 0; i < p.Readers.Length; ++i) {
                    ReaderInfo readerInfo = p.Readers[i];

                    byte curReaderStatus = readerInfo.wStatus;
                    // Two readers share a byte: even readers use the low nibble and odd readers
                    // the high one, keeping 3 bits. Example: reader 3 on a non-825 panel reads
                    // bits 4-6 of byte 14.
                    readerInfo.wStatus = (byte)((messageBytes[i_index_1 + (i >> 1)] >> ((i & 1) << 2)) & 0x7);

                    byte curAntipassbackStatus = readerInfo.wStatusManual;
                    // One bit per reader, read from byte i_index_2 + i/8 at bit i mod 8.
                    readerInfo.wStatusManual = (byte)((messageBytes[i_index_2 + (i >> 3)] >> ((i) & 7)) & 1);

                    if (readerInfo.wStatus != curReaderStatus || readerInfo.wStatusManual != curAntipassbackStatus) {
                        DB.Instance.UpdateReaderStatus(readerInfo);
                        SOLLERACommonDebug.DBG("\n\r" + p.BaseInfo.IdNetwork.ToString() + "\t" + p.BaseInfo.IdHardware.ToString() + "\t" + readerInfo.tDesc + "\t" + ((eOperationMode)readerInfo.wStatus).ToString() + "\t" + readerInfo.wStatusManual.ToString());
                        _statusRaiser.FireReaderStatusEvent(AC215Commands.ActiveInformation, readerInfo);
                    }
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Updates panel-wide state. Extension panels are skipped. For every other panel the
        /// sounder bits are stored on Info, but only AC-825 panels go on to the voltage flags, the
        /// DB save and tamper handling. The general byte sits at offset 30 for AC-825 panels and 16
        /// otherwise, the advanced byte at 8 or 4.
        /// </summary>
        internal void ParsePanelGeneralStatus(PanelModel p, IList<byte> messageBytes) {
            try {
                if (p.Info is PanelExt825Info) {
                    return;
                }

                int i_general_index = p.Info is Ac825PanelInfo ? 30 : 16;
                int i_advanced_index = p.Info is Ac825PanelInfo ? 8 : 4;

                byte curPnlSounder = p.Info.wSounder;
                byte curPnlSounderManual = p.Info.wSounderManual;

                p.Info.wSounder = (byte)(messageBytes[i_general_index] & 0x7);
                // The manual sounder value keeps the 0x80 bit in place, so it is 0 or 128.
                p.Info.wSounderManual = (byte)(messageBytes[i_general_index] & 0x80);

                Ac825PanelInfo p825i = p.Info as Ac825PanelInfo;

                if (p825i != null) {
                    // Advanced voltage status
                    p825i.bAuxStatus = (messageBytes[i_advanced_index] & 0x01) == 0x01;
                    p825i.bVInStatus = (messageBytes[i_advanced_index] & 0x02) == 0x02;
                    p825i.bVexpStatus = (messageBytes[i_advanced_index] & 0x04) == 0x04;
                    p825i.bReadersVoltage = (messageBytes[i_advanced_index] & 0x08) == 0x08;
                    p825i.bSrcOfSystem = (messageBytes[i_advanced_index] & 0x10) == 0x10;
                    p825i.bAuxPowerBoard = (messageBytes[i_advanced_index] & 0x20) == 0x20;
                    p825i.bBatteryStatus = (messageBytes[i_advanced_index] & 0x40) == 0x40;
                    // Within this branch i_advanced_index is 8, so this reads bit 7 of the same
                    // byte.
                    p825i.bCaseTamper = (messageBytes[8] & 0x80) == 0x80;

                    // The sounder change is saved only here, so for a non-825 panel this method
                    // keeps the new sounder values in memory without a DB write.
                    if (p.Info.wSounder != curPnlSounder 
                        || p.Info.wSounderManual != curPnlSounderManual) {
                        DB.Instance.UpdatePanelStatus(p.Info);
                    }

                    // Tamper
                    int panelTamperStatus = messageBytes[0x21] & 1;

                    // CancelTamperAlert receives the new bit either when a tamper change is
                    // pending and the bit is 0, or when the stored tamper value differs from the
                    // bit; otherwise nothing is called.
                    if (p.IsTamperChanged() && panelTamperStatus == 0) {
                        p.CancelTamperAlert(panelTamperStatus);
                        SOLLERACommonDebug.DBG(string.Format("Panel {0} Tamper Status Is - {1}", p825i.ID, p.GetInfoTamper()));
                    } else if (p.GetInfoTamper() != panelTamperStatus) {
                        p.CancelTamperAlert(panelTamperStatus);
                        SOLLERACommonDebug.DBG(string.Format("Panel {0} Tamper Status Is - {1}", p825i.ID, p.GetInfoTamper()));
                    }
                }

            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }

        /// <summary>
        /// Groups the in/out ids by panel, then queues one manual-operation command per panel on
        /// its loaded network, addressed by hardware address and carrying the given type and time.
        /// Panels on unloaded networks are skipped.
        /// </summary>
        internal void SendManualOperations(IEnumerable<InOutPanelInfo> inoutsInfo, DateTime dt, int iType) {
            try {
                // Group the in/outs in order to get them by panel id
                Dictionary<int, List<int>> dicInout = new Dictionary<int, List<int>>();
                // Ids keep their input order, and duplicates within one panel's list are kept.
                foreach (var inout in inoutsInfo) {
                    if (dicInout.ContainsKey(inout.IdPanel)) {
                        dicInout[inout.IdPanel].Add(inout.IdInOut);
                    } else {
                        dicInout.Add(inout.IdPanel, new List<int>() { inout.IdInOut });
                    }
                }
                foreach (int panelId in dicInout.Keys) {
                    // If this lookup throws or returns null, the catch below logs the error and
                    // the remaining panels are not processed.
                    BasePanelInfo panel = DB.Instance.GetPanelsById(panelId);
                    
                    // Make sure polling element is active.
                    if (NetworksManager.Instance.contains(panel.IdNetwork)) {
                        NetworksManager.Instance.Get(panel.IdNetwork).AddManualOperation(
                            new ManualOperaionInfo() {
                                arrId = dicInout[panelId].ToArray(),
                                iType = iType,
                                dtTime = dt,
                                ManualType = eManual.ManualOperationCommands
                            }, panel.IdHardware);
                    }
                }
            } catch (Exception msgE) {
                SOLLERACommonDebug.ErrorLog(msgE, true);
            }
        }
        #endregion
        #endregion
    }
}
