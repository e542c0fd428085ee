/*
 * Passes server-side entity events to the per-network connections held by NetworksManager. Each
 * handler casts the event's entity, logs it and checks that the network is registered. It then
 * either queues a request (firmware, manual operation, search extension, downloads) or tells the
 * panel object to refresh its doors, inputs, readers or outputs. Every handler except the audit
 * trail one does nothing when the company solution is AC-only, and each wraps its work in a
 * try/catch that logs the exception instead of passing it to the event's raiser. Enabling a
 * network creates and starts polling a receiver when none exists; enable and disable then set that
 * receiver's hang-up flag to true or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PanelProtocol;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace PanelEvents
{
    /// <summary>
    ///     server class, holds and manages events handling.
    /// </summary>
    internal sealed partial class PanelEventHandler
    {
        #region Private Events Handlers

        #region IManager Events Handlers

        #region Uploads Events Handlers
        /// <summary>
        ///     Handles the full upload event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">full upload event args.</param>
        private void HandleFullUpload(object sender, FullUploadEventArgs e)
        {
            // When bIsACOnly is true the whole handler is skipped, so no message row is written
            // for either the start or the finish of the upload.
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    RILCommonDebug.DBG("DHEventsHandler::OnFullUploadEvent: panel CCID =" + e.Panel.tDesc +
                                        " finished: " + e.Finished, false);
                    // Duplicate events are cleared only on the finishing notification, and before
                    // the message row is written; a starting notification leaves the stored events
                    // untouched.
                    if (e.Finished)
                        ServerDatabase.Instance.ClearDuplicateEvents();
                    string status;
                    string eng_Status;
                    // Picks a matching pair of texts, one localized and one English, for the
                    // message row. For example, Finished true gives strFinish plus the English
                    // text found by the name strFinish2, while false gives strStart plus the
                    // English of strStart2.
                    if (e.Finished)
                    {
                        status = Strings.strFinish;
                        eng_Status = Strings.GetEngByName(Strings.strFinish2);
                    }
                    else
                    {
                        status = Strings.strStart;
                        eng_Status = Strings.GetEngByName(Strings.strStart2);
                    }
                    // A start notification and a finish notification each add their own row. The
                    // panel description is passed in two positions and the panel ID follows; the
                    // zero and the three empty strings fill the remaining arguments.
                    ServerDatabase.Instance.InsertMessageForm(Strings.strReupload_all_events_from_panel_memory,
                        Strings.GetEngByName(Strings.strReupload_all_events_from_panel_memory2), status, eng_Status, e.Panel.tDesc,
                        e.Panel.tDesc, e.Panel.ID, ServerRoot.CompanySolution.tSoftwareName, 0, "", "", "");
                }
                catch (Exception ex)
                {
                    // Exceptions are logged rather than rethrown, so a database failure here does
                    // not reach the code that raised the upload event.
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }
        #endregion //Uploads Events Handlers
        

        /// <summary>
        ///     Handles the rebuild client audit trail event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnRebuildClientAuditTrailEvent(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("DHEventsHandler::OnRebuildClientAuditTrailEvent", false, "OnRebuildClientAuditTrailEvent");
                // Unlike the other handlers here, this one has no AC-only check, so the system
                // status is refreshed in every solution type.
                RefreshSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        ///     Handles the manual operation event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity array left(panel) manual operation.</param>
        private void HandleManualOperation(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    BasePanelInfo panel;
                    ManualOperaionInfo info;
                    // The entity array is read by position: element 0 must be the panel and
                    // element 1 the manual operation info. If either cast fails nothing is queued.
                    // An array shorter than two elements throws, and the catch below logs it.
                    if (((panel = e.entArr[0] as BasePanelInfo) != null) &&
                        ((info = e.entArr[1] as ManualOperaionInfo) != null))
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnManualOperationEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware + ", , manualType: " + info.ManualType,
                            false, "OnManualOperationEvent");
                        // Contains is checked before FindConnection, so an event for a network
                        // that has no registered connection is dropped silently.
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            // The operation is queued on the network's connection together with
                            // the panel's hardware ID, which tells the connection which panel on
                            // that network to address.
                            NetworksManager.Instance.FindConnection(panel.IdNetwork).AddManualOperation(info, panel.IdHardware);

                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the panel updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity array panel updated.</param>
        private void OnPanelUpdatedEvent(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    // A network ID of 0 is treated as "no network" and the event is ignored, as it
                    // is when the entity is not a panel.
                    if ((panel != null) && (panel.IdNetwork != 0))
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnPanelUpdatedEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false, "OnPanelUpdatedEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            // The firmware request carries the double-panel flag and the AC type
                            // along with the hardware ID, so the connection can tell the panel
                            // variants apart.
                            NetworksManager.Instance.FindConnection(panel.IdNetwork).AddFirmwareRequest(panel.IdHardware,
                                panel.bDoublePanel, panel.wACType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the search extention manual event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">Entity array panel, activate search extension manually event.</param>
        private void HandleSearchExtensionRequest(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    // Same filter as the panel-updated handler: a panel entity with a non-zero
                    // network ID is required before anything is queued.
                    if ((panel != null) && (panel.IdNetwork != 0))
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnSearchExtentionManualEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false,
                            "OnSearchExtentionManualEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            // Only the hardware ID is passed; the request goes to the connection
                            // of the panel's network.
                            NetworksManager.Instance.FindConnection(panel.IdNetwork).AddSearchExtensionManualRequset(panel.IdHardware);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the network enabled event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity - NetworkInfo, network enabled.</param>
        private void HandleNetworkEnabled(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var network = e.ent as NetworkInfo;
                    // A network entity with ID 0 is ignored, so no connection is ever created for
                    // it.
                    if ((network != null) && (network.ID != 0))
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnNetworkEnabledEvent: networkId: " + network.ID,
                            false, "OnNetworkEnabledEvent");
                        Ac215PanelMessageReceiver receiver;
                        // When no connection exists yet, a new receiver is built through
                        // networkEventHandler and its polling is started right away. An existing
                        // connection is reused without being restarted.
                        if (!NetworksManager.Instance.Contains(network.ID))
                        {
                            receiver = networkEventHandler.CreateNetwork(network);
                            receiver.StartPooling();
                        }
                        else
                        {
                            // The `as` cast yields null when the existing connection is some other
                            // type, and then the hang-up flag is left alone.
                            receiver = NetworksManager.Instance.FindConnection(network.ID) as Ac215PanelMessageReceiver;
                        }
                        if (receiver != null)
                        {
                            // Enabling sets the hang-up flag to true; the disabled handler below
                            // sets it back to false on the same receiver type.
                            receiver.SetIsHangingUp(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the network disabled event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity - NetworkInfo, network disabled.</param>
        private void HandleNetworkDisabled(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var network = e.ent as NetworkInfo;
                    if ((network != null) && (network.ID != 0))
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnNetworkDisabledEvent: networkId: " + network.ID,
                            false, "OnNetworkDisabledEvent");
                        // Disabling never creates or removes a connection: an unknown network is
                        // ignored and a known one only has its flag changed.
                        if (NetworksManager.Instance.Contains(network.ID))
                        {
                            var receiver = NetworksManager.Instance.FindConnection(network.ID) as Ac215PanelMessageReceiver;
                            if (receiver != null)
                            {
                                // Mirrors the enabled handler, which sets this flag to true.
                                receiver.SetIsHangingUp(false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the panel doors updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity - PanelInfo, panel doors updated.</param>
        private void OnPanelDoorsUpdatedEvent(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    // Unlike the panel-updated handler, network ID 0 is not filtered here; the
                    // Contains check alone decides whether anything happens.
                    if (panel != null)
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnPanelDoorsUpdatedEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false, "OnPanelDoorsUpdatedEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            var network = NetworksManager.Instance.FindConnection(panel.IdNetwork);
                            // The connection is indexed by hardware ID, and the null-conditional
                            // call skips the update when that index returns no panel.
                            network[panel.IdHardware]?.UpdateDoors();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the panel inputs updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">Entity array panel, panel inputs(alarms) updated.</param>
        private void OnPanelInputsUpdatedEvent(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    if (panel != null)
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnPanelInputsUpdatedEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false, "OnPanelInputsUpdatedEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            var network = NetworksManager.Instance.FindConnection(panel.IdNetwork);
                            // Same lookup as the doors handler; only the refresh method differs.
                            network[panel.IdHardware]?.UpdateInputs();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the panel readers updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity - PanelInfo, panel readers updated.</param>
        private void HandleReadersUpdate(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    if (panel != null)
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnPanelReadersUpdatedEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false, "OnPanelReadersUpdatedEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            var network = NetworksManager.Instance.FindConnection(panel.IdNetwork);
                            // Same lookup as the doors handler; the readers of the matching panel
                            // are refreshed.
                            network[panel.IdHardware]?.UpdateReaders();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the panel outputs updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity - PanelInfo, panel outputs updated.</param>
        private void HandleOutputsUpdate(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    var panel = e.ent as BasePanelInfo;
                    if (panel != null)
                    {
                        RILCommonDebug.DBG("DHEventsHandler::OnPanelOutputsUpdatedEvent: networkId: " + panel.IdNetwork +
                                            ", panelId: " + panel.IdHardware, false,
                            "OnPanelOutputsUpdatedEvent");
                        if (NetworksManager.Instance.Contains(panel.IdNetwork))
                        {
                            var network = NetworksManager.Instance.FindConnection(panel.IdNetwork);
                            // Same lookup as the doors handler; the outputs of the matching panel
                            // are refreshed.
                            network[panel.IdHardware]?.UpdateOutputs();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the cameras updated event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">The <see cref="EntityEventArgs" /> instance containing the event data.</param>
        private void OnCamerasUpdatedEvent(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    RILCommonDebug.DBG("DHEventsHandler::OnCamerasUpdatedEvent", false, "OnCamerasUpdatedEvent");
                    // The array can mix network and ViTrax server entities, and each element is
                    // handled by its runtime type; entities of other derived types fall through
                    // both branches.
                    foreach (BaseEntityInfo ent in e.entArr)
                    {
                        if (ent is NetworkInfo)
                        {
                            // Only a connection of the Ac215PanelMessageReceiver type takes camera
                            // updates; its camera list is reloaded from the database by network
                            // ID.
                            if (NetworksManager.Instance.Contains(ent.ID)
                                && NetworksManager.Instance.FindConnection(ent.ID) is Ac215PanelMessageReceiver)
                            {
                                ((Ac215PanelMessageReceiver)NetworksManager.Instance.FindConnection(ent.ID))
                                    .UpdateCameraInfos(ServerDatabase.Instance.GetCameraViTraxByNetworkId(ent.ID));

                            }
                        }
                        else if (ent is ViTraxServerInfo)
                        {
                            // vitraxServers is the handler's dictionary keyed by server ID; a
                            // server that is not in it gets no update.
                            if (vitraxServers.ContainsKey(ent.ID))
                            {
                                vitraxServers[ent.ID].UpdateCameraInfos(
                                    ServerDatabase.Instance.GetCameraViTraxByVitraxServerId(ent.ID));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        ///     Handles the downloads requested event.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">entity array - downloads (transactions from panel to server) requested.</param>
        private void HandleDownloadMessages(object sender, EntityEventArgs e)
        {
            if (ServerRoot.CompanySolution.bIsACOnly is false)
            {
                try
                {
                    // OfType drops every element that is not a DownloadInfo.
                    IEnumerable<DownloadInfo> info = e.entArr.OfType<DownloadInfo>();
                    // Entries with a zero panel or network ID are dropped, and the rest are
                    // grouped by network so each connection receives one batch. For example,
                    // downloads with network IDs 3, 3 and 5 form two groups: two items for network
                    // 3 and one for network 5.
                    foreach (IGrouping<int, DownloadInfo> group in info.Where(info1 => info1 != null && info1.IdPanel != 0 && info1.IdNetwork != 0)
                        .GroupBy(info2 => info2.IdNetwork))
                    {
                        RILCommonDebug.DBG(
                            "DHEventsHandler::OnDownloadsRequestedEvent: networkId: " + group.Key, false,
                            "OnDownloadsRequestedEvent");
                        // Groups for unregistered networks are skipped, and so are groups whose
                        // connection is not enabled; the other groups are still processed.
                        if (!NetworksManager.Instance.Contains(@group.Key)) continue;
                        var nManager = NetworksManager.Instance.FindConnection(@group.Key);
                        if (!nManager.Enabled) continue;
                        // When the connection rejects the batch, only its size and the network
                        // description are logged; the batch is not retried here.
                        if (!nManager.AddMessages(@group.ToArray()))
                        {
                            RILCommonDebug.DBG(
                                $"DHEventsHandler::OnDownloadsRequestedEvent: count: {@group.Count()}, networkId: {nManager.Info.tDesc}!",
                                false,
                                "OnDownloadsRequestedEvent");
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }
        #endregion //IManager Events Handlers

        #endregion //Private Events Handlers
    }
}
