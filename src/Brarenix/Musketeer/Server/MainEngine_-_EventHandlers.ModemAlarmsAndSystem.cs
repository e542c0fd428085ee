/*
 * Event handlers of the server engine that react to entity and system notifications: modem
 * commands, an output-opening request, alarm and antipass updates, Vitrax server changes,
 * timekeeper and status changes, language switches, global link edits, full-upload requests and
 * HLX panel queries. Most handlers either forward the incoming arguments to remote clients through
 * ServerRemoting or update live state the engine holds: networks in NetworksManager, the dctVitrax
 * and dctHlxNetworks dictionaries, tksSync and panels' GlobalLinks. Nearly every handler wraps its
 * body in try/catch and hands exceptions to RILCommonDebug.ErrorLog; OnDatabaseDisconnected and
 * UpdateRunInfo have no such guard. Handlers that look up a network by ID first check
 * IsNetworkExist and do nothing when it is unknown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;

#pragma warning disable 169, 219, 414

namespace Brarenix.Musketeer.Server
{
    partial class MainEngine
    {


        #region Modem
        /// <summary>
        /// MainEngine.OnModemInitialize(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnModemInitialize(object sender, EntityEventArgs args)
        {
            // The whole body, SendSystemStatus included, sits in the try, so an exception from any
            // step skips the status broadcast and is only logged.
            try
            {
                // The as cast yields null for any entity that is not a NetworkInfo; otherwise it
                // is the caller's own object, so the assignments below change it in place.
                NetworkInfo networkInfo = args.ent as NetworkInfo;

                if (networkInfo != null)
                {
                    // The modem network is always registered under ID 0, enabled and typed as
                    // Modem, whatever values arrived in the entity.
                    networkInfo.ID = 0;
                    networkInfo.bEnabled = true;
                    networkInfo.wType = eNetworkType.Modem;

                    // The trace always shows ID 0, since it is written after the reassignment
                    // above.
                    RILCommonDebug.DBG("OnModemInitialize " + networkInfo.ID, false, "OnModemInitialize", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1500);

                    // The modem is added and initialised only when no network with ID 0 exists
                    // yet, so a second initialize event leaves the existing network and its modem
                    // state untouched.
                    if (!NetworksManager.Instance.IsNetworkExist(networkInfo.ID))
                    {
                        Network network = _networkManagment.AddNetwork(networkInfo);
                        // The Initialize command is queued on the network AddNetwork returns; a
                        // null return would throw here and be logged by the catch.
                        network.SetModemCommand(ModemCommand.Initialize);
                    }
                }

                // Runs whether or not a network was added, so clients get a fresh status even for
                // a null entity or an already present modem.
                SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnModemInitialize", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1511);
            }
        }
        /// <summary>
        /// MainEngine.OnModemConnect(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnModemConnect(object sender, EntityEventArgs args)
        {
            try
            {
                NetworkInfo networkInfo = args.ent as NetworkInfo;

                // An entity with ID 0 is ignored, as is any entity that is not a NetworkInfo; only
                // the status broadcast below still happens.
                if (networkInfo != null  && networkInfo.ID != 0)
                {
                    RILCommonDebug.DBG("OnModemConnect " + networkInfo.ID, false, "OnModemConnect", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1522);

                    if (NetworksManager.Instance.IsNetworkExist(networkInfo.ID))
                    {
                        // GetNetwork is called only after IsNetworkExist has confirmed the ID.
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(networkInfo.ID);

                        // Only the concrete Network type takes modem commands here; any other
                        // IAcNetwork implementation under this ID is left alone.
                        if (network is Network)
                        {
                            Network thisNetwork = (Network)network;
                            // Connect is the only modem handler in this class that sets
                            // ManualModem; the disconnect handler leaves the flag as it is.
                            thisNetwork.ManualModem = true;
                            thisNetwork.SetModemCommand(ModemCommand.Connect);
                        }
                    }
                }

                SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnModemConnect", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1534);
            }
        }
        /// <summary>
        /// MainEngine.OnModemDisconnect(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnModemDisconnect(object sender, EntityEventArgs args)
        {
            try
            {
                NetworkInfo networkInfo = args.ent as NetworkInfo;

                // Same filter as OnModemConnect: null, non-NetworkInfo and ID 0 entities are
                // skipped.
                if (networkInfo != null  && networkInfo.ID != 0)
                {
                    RILCommonDebug.DBG("OnModemDisconnect " + networkInfo.ID, false, "OnModemDisconnect", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1545);

                    if (NetworksManager.Instance.IsNetworkExist(networkInfo.ID))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(networkInfo.ID);

                        if (network is Network)
                        {
                            Network thisNetwork = (Network)network;
                            thisNetwork.SetModemCommand(ModemCommand.Disconnect);
                        }
                    }
                }

                // Broadcast even when nothing was disconnected.
                SendSystemStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnModemDisconnect", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1556);
            }
        }
        #endregion
        #region LPR
        /// <summary>
        /// MainEngine.lprManager_OpenOutput(int idPlate, int sec, int ms, BasePanelInfo info).
        /// </summary>
        /// <param name="idPlate">The output id.</param>
        /// <param name="sec">Seconds to keep the output open.</param>
        /// <param name="ms">Milliseconds to keep the output open.</param>
        /// <param name="info">The panel.</param>
        private void lprManager_OpenOutput(int idPlate, int sec, int ms, BasePanelInfo info)
        {
            try
            {
                // An unknown network makes the call do nothing; a null info throws inside the try
                // and is logged.
                if (NetworksManager.Instance.IsNetworkExist(info.IdNetwork))
                {
                    IAcNetwork network = NetworksManager.Instance.GetNetwork(info.IdNetwork);
                    ManualOperaionInfo manualOperation = new ManualOperaionInfo();
                    // One call targets a single output, the one given by idPlate.
                    manualOperation.arrId = new int[]{idPlate};
                    manualOperation.iType = 2;//PANEL
                    // The open duration travels as the time of day on a fixed date. With sec = 5
                    // and ms = 200 the value is 1 Jan 2000 00:00:05.200. Seconds above 59 or
                    // milliseconds above 999 make the DateTime constructor throw
                    // ArgumentOutOfRangeException, which the catch logs, and no operation is
                    // queued.
                    manualOperation.dtTime = new DateTime(2000, 01, 01, 00, 00, sec, ms);
                    manualOperation.ManualType = eManual.FORCE_OPEN_OUTPUT;
                    // The operation is queued on the network for the panel given by
                    // info.IdHardware.
                    network.AddManualOperation(manualOperation, info.IdHardware);//insert to list.            
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "lprManager_OpenOutput", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1577);
            }
        }
        #endregion
        #region Alarms manager
        /// <summary>
        /// MainEngine.OnFullStop(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnFullStop(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnFullStop", false, "OnFullStop", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1585);
                // Stopping is left entirely to AsyncStopEngine; this handler adds only the trace
                // and the exception log.
                AsyncStopEngine();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnFullStop", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1592);
            }
        }
        /// <summary>
        /// MainEngine.OnAlarmUpdated(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnAlarmUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAlarmUpdated", false, "OnAlarmUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1600);
                // The alarm entity is passed to remote clients unchanged; nothing is stored here.
                ServerRemoting.FireAlarmsEventUpdated(args.ent);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnAlarmUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1605);
            }
        }
        /// <summary>
        /// MainEngine.OnAntipassUpdated(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnAntipassUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAntipassUpdated", false, "OnAntipassUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1613);
                // Same pass-through as OnAlarmUpdated, for antipass entities.
                ServerRemoting.FireAntipassEventUpdated(args.ent);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnAntipassUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1618);
            }
        }
        #endregion
        #region Vitrax
        /// <summary>
        /// MainEngine.OnVitraxServerInserted(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnVitraxServerInserted(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerInserted", false, "OnVitraxServerInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1626);
                // dctVitrax is keyed by args.id; a repeated insert for an existing key is ignored
                // and the current server entry stays.
                if (!dctVitrax.ContainsKey(args.id))
                {
                    // The cast throws InvalidCastException if the entity is not a
                    // ViTraxServerInfo; the catch logs it and nothing is added.
                    AddVitraxServer((ViTraxServerInfo)args.ent);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnVitraxServerInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1634);
            }
        }
        /// <summary>
        /// MainEngine.OnVitraxServerUpdated(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnVitraxServerUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerUpdated", false, "OnVitraxServerUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1642);
                // Updates for an unknown ID are dropped rather than creating a server, so an
                // insert must arrive first.
                if (dctVitrax.ContainsKey(args.id))
                {
                    // Only the Info of the existing entry is replaced; the entry object itself
                    // stays in the dictionary.
                    dctVitrax[args.id].Info = (ViTraxServerInfo)args.ent;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnVitraxServerUpdated", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1650);
            }
        }
        /// <summary>
        /// MainEngine.OnVitraxServerDeleted(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnVitraxServerDeleted(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerDeleted", false, "OnVitraxServerDeleted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1658);
                // Deleting an ID that is not present does nothing, so repeated deletes have no
                // further effect.
                if (dctVitrax.ContainsKey(args.id))
                {
                    RemoveVitraxServer(args.id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnVitraxServerDeleted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 1666);
            }
        }
        #endregion


        /// <summary>
        /// MainEngine.OnDatabaseDisconnected(object sender, EventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnDatabaseDisconnected(object sender, EventArgs args)
        {
            // No try/catch here, so an exception from tracing or from FireDBEvent reaches whoever
            // raised the event.
            RILCommonDebug.DBG("OnDatabaseDisconnected", false, "OnDatabaseDisconnected", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2667);
            ServerRemoting.FireDBEvent(eDataBaseAction.Disconnected, false);
        }
        /// <summary>
        /// MainEngine.UpdateRunInfo(RunInfo run).
        /// </summary>
        /// <param name="run">RunInfo object.</param>
        private void UpdateRunInfo(RunInfo run)
        {
            // tksSync follows run.bTimeKeeper: on true it is started unless already Running, on
            // false stopped unless already Disabled. For example, a status of Disabled with
            // bTimeKeeper true runs Start, and Running with bTimeKeeper false runs Stop.
            if (run.bTimeKeeper)
            {
                if (tksSync.RunningStatus != eTKStatus.Running)
                {
                    tksSync.Start();
                }
            }
            else
            {
                if (tksSync.RunningStatus != eTKStatus.Disabled)
                {
                    tksSync.Stop();
                }
            }

            // Set on every call, independent of the timekeeper branch; tksSync is used above
            // without a null check, so a null tksSync throws before this line is reached.
            CardInfo.HexValue = run.bHEXACardsPresentation;
        }
        /// <summary>
        /// MainEngine.OnEventInserted(object sender, EntityEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnEventInserted(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnEventInserted", false, "OnEventInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2696);
                // Cast is lazy, so each element is converted as the loop advances; null entries
                // pass Cast and are then dropped by the filter, while an element of another type
                // throws InvalidCastException, which the catch logs.
                foreach (EventPanelInfo info in args.entArr.Cast<EventPanelInfo>().Where(evt => evt != null && evt.IsAccessEvent()))
                {
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnEventInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2704);
            }
        }
        /// <summary>
        /// Mainengine.OnHikVisionRecording(object sender, EntityEventArgs args)
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnHikVisionRecording(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionRecording", false, "OnHikVisionRecording", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2712);
                // The entity is sent to clients as a polling event tagged with the RECORDING
                // command.
                ServerRemoting.FirePoolingEvent(AC215Commands.RECORDING, args.ent);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnHikVisionRecording", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2717);
            }
        }
        /// <summary>
        /// MainEngine.OnTKStatusChanged(object sender, TKStatusChangedEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnTKStatusChanged(object sender, TKStatusChangedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnTKStatusChanged " + args.PrevStatus + " " + args.CurStatus, false, "OnTKStatusChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2727);
                // The arguments, carrying previous and current status, are forwarded to clients
                // unchanged.
                ServerRemoting.FireTKStatusChanged(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnTKStatusChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2733);
            }
        }
        /// <summary>
        /// MainEngine.OnTKRestartSyncronization(object sender, EventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnTKRestartSyncronization(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnTKRestartSyncronization", false, "OnTKRestartSyncronization", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2741);
                // Unlike UpdateRunInfo, Start is called without checking RunningStatus, and a null
                // tksSync is simply skipped.
                if (tksSync != null)
                {
                    tksSync.Start();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnTKRestartSyncronization", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2749);
            }
        }
        /// <summary>
        /// MainEngine.OnStatusChanged(object sender, ServerStatusChangedEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnStatusChanged(object sender, ServerStatusChangedEventArgs args)
        {
            try
            {
                eServerStatus status = args.ServerStatus;

                // AppExit is not forwarded as it is: it is replaced with whatever
                // CheckServerStatus computes, and any other status passes straight through. The
                // trace below shows both the incoming and the resolved value.
                if (status == eServerStatus.AppExit)
                {
                    status = CheckServerStatus();
                }

                RILCommonDebug.DBG("OnStatusChanged " + args.ServerStatus + " " + status, false, "OnStatusChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2762);

                // A new args object is built so the resolved status is sent while DbWork and
                // MessageType are kept from the incoming event.
                ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(status, args.DbWork, args.MessageType));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnStatusChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2767);
            }
        }
        /// <summary>
        /// MainEngine.OnLanguageChanged(object sender, LanguageChangedEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs args)
        {
            try
            {
                // The trace reads both culture names, so a null culture throws here, before
                // anything has changed.
                RILCommonDebug.DBG("OnLanguageChanged " + args.CurrentCulture.Name + " " + args.CurrentUICulture.Name, false, "OnLanguageChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2775);

                // Only the thread running this handler gets the new cultures; other threads keep
                // theirs.
                System.Threading.Thread.CurrentThread.CurrentCulture = args.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = args.CurrentUICulture;

                // Each access-control network is told first, then each HLX network, then clients;
                // an exception from any network skips the rest of the sequence, client
                // notification included.
                foreach (IAcNetwork network in NetworksManager.Instance.GetNetworks())
                {
                    network.ChangeLanguage(args);
                }

                foreach (HlxNetwork network in dctHlxNetworks.Values)
                {
                    network.ChangeLanguage(args);
                }

                ServerRemoting.FireLanguageChanged(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnLanguageChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2791);
            }
        }
        /// <summary>
        /// MainEngine.OnMessageInserted(object sender, SystemEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnMessageInserted(object sender, SystemEventArgs args)
        {
            try
            {
                // args.Message must be non-null for this trace; otherwise the catch logs and
                // clients are not notified.
                RILCommonDebug.DBG("OnMessageInserted " + args.Message.tDetailsEng + " " + args.Date, false, "OnMessageInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2799);
                ServerRemoting.FireSystemEvent(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnMessageInserted", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2804);
            }
        }
        /// <summary>
        /// MainEngine.OnLinkChanged(object sender, LinkChangedEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnLinkChanged(object sender, LinkChangedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnLinkChanged " + args.GetAction(), false, "OnLinkChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2812);

                // The direct cast throws for any entity that is not a LinksPanelInfo. linkInfo and
                // args.ent are the same object, so the ToggleClose assignment below also changes
                // the object that gets stored.
                LinksPanelInfo linkInfo = (LinksPanelInfo)args.ent;
                // The panel record comes from the database by linkInfo.IdPanel; its IdNetwork
                // picks the live network and its ID selects the live panel. A null record throws
                // and is logged.
                BasePanelInfo panelInfo = DB.Instance.GetPanelsById(linkInfo.IdPanel);

                if (NetworksManager.Instance.IsNetworkExist(panelInfo.IdNetwork))
                {
                    // The live panel is found by matching BaseInfo.ID; if none matches, the link
                    // change is ignored.
                    IPanel panel = NetworksManager.Instance.GetNetwork(panelInfo.IdNetwork).Panels.FirstOrDefault(p => p.BaseInfo.ID == panelInfo.ID);

                    if (panel != null)
                    {
                        // GlobalLinks, keyed by link ID, holds only links with bGlobalOutput or
                        // bGlobalOutputManual set, and each case below keeps that rule.
                        switch (args.GetAction())
                        {
                            case EntityAction.Insert:
                                // An insert of a non-global link, or of an ID already cached,
                                // changes nothing.
                                if ((linkInfo.bGlobalOutput || linkInfo.bGlobalOutputManual) && !panel.GlobalLinks.ContainsKey(args.ent.ID))
                                {
                                    panel.GlobalLinks.Add(args.ent.ID, (LinksPanelInfo)args.ent);
                                }
                                break;
                            case EntityAction.Update:
                                // Update has three outcomes: a cached link that is still global is
                                // replaced, a cached link that is no longer global is removed, and
                                // an uncached link that has become global is added.
                                if (panel.GlobalLinks.ContainsKey(args.ent.ID))
                                {
                                    if (linkInfo.bGlobalOutput || linkInfo.bGlobalOutputManual)
                                    {
                                        // When operation, destination type and destination are all
                                        // unchanged, the cached ToggleClose is carried onto the
                                        // new object so the toggle state survives the replacement.
                                        // For example, editing only the description of link 7
                                        // keeps its ToggleClose, while changing its wDestination
                                        // from 3 to 4 stores the new object with its own
                                        // ToggleClose.
                                        if (linkInfo.eOperation == panel.GlobalLinks[args.ent.ID].eOperation && linkInfo.eDestinationType == panel.GlobalLinks[args.ent.ID].eDestinationType && linkInfo.wDestination == panel.GlobalLinks[args.ent.ID].wDestination)
                                        {
                                            linkInfo.ToggleClose = panel.GlobalLinks[args.ent.ID].ToggleClose;
                                        }
                                        panel.GlobalLinks[args.ent.ID] = (LinksPanelInfo)args.ent;
                                    }
                                    else
                                    {
                                        panel.GlobalLinks.Remove(args.ent.ID);
                                    }
                                }
                                else if (linkInfo.bGlobalOutput || linkInfo.bGlobalOutputManual)
                                {
                                    panel.GlobalLinks.Add(args.ent.ID, (LinksPanelInfo)args.ent);
                                }
                                break;
                            case EntityAction.Delete:
                                // Deleting an uncached link does nothing.
                                if (panel.GlobalLinks.ContainsKey(args.ent.ID))
                                {
                                    panel.GlobalLinks.Remove(args.ent.ID);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnLinkChanged", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2861);
            }
        }
        /// <summary>
        /// MainEngine.OnFullUploadInitialized(object sender, FullUploadEventArgs args).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">Event parameters.</param>
        private void OnFullUploadInitialized(object sender, FullUploadEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnFullUploadInitialized " + args.Panel.tDesc, false, "OnFullUploadInitialized", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2869);
                // A null panel or network ID 0 is skipped, as is a network that is not registered.
                if (args.Panel != null && args.Panel.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.IsNetworkExist(args.Panel.IdNetwork))
                    {
                        IAcNetwork network = NetworksManager.Instance.GetNetwork(args.Panel.IdNetwork);
                        if (network is Ac825Network)
                        {
                            // Ac825 networks pick an AddStartFullUpload overload: a FromDate other
                            // than DEFAULT_DATE wins, otherwise a non-zero FromNum is used,
                            // otherwise only the hardware ID is passed. For example, FromDate at
                            // the default and FromNum 150 start from number 150; if both are set,
                            // only the date is used.
                            if (args.FromDate != BaseEntityInfo.DEFAULT_DATE)
                            {
                                ((Ac825Network)network).AddStartFullUpload(args.FromDate, args.Panel.IdHardware);
                            }
                            else if (args.FromNum != 0)
                            {
                                ((Ac825Network)network).AddStartFullUpload(args.FromNum, args.Panel.IdHardware);
                            }
                            else
                            {
                                ((Ac825Network)network).AddStartFullUpload(args.Panel.IdHardware);
                            }
                        }
                        else
                        {
                            // Other networks look the panel up by IdHardware through the network
                            // indexer, set iFullUploadNum to -1, then store that value in the
                            // database under the panel's ID rather than its hardware ID.
                            IPanel panel = network[args.Panel.IdHardware];
                            panel.BaseInfo.iFullUploadNum = -1;
                            DB.Instance.UpdateEventNum(args.Panel.ID, panel.BaseInfo.iFullUploadNum);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnFullUploadInitialized", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2901);
            }
        }
        /// <summary>
        /// MainEngine.OnHlxRequest(object sender, HlxRequestEventArgs e).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event parameters.</param>
        private void OnHlxRequest(object sender, HlxRequestEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxRequest " + e.HlxId, false, "OnHlxRequest", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2909);
                // Requests for an HLX ID not in dctHlxNetworks are ignored.
                if (dctHlxNetworks.ContainsKey(e.HlxId))
                {
                    HlxNetwork network = dctHlxNetworks[e.HlxId];
                    List<Messages.HlxProtocol.BaseHlxMessage> lstMessages = new List<Messages.HlxProtocol.BaseHlxMessage>();

                    Messages.HlxProtocol.BaseHlxMessage[] retMessages;

                    // Each requested action becomes one request message carrying the HLX ID and a
                    // new array copied from the network's AuthCode; an action not listed in the
                    // switch hits continue, which moves on to the next action without adding
                    // anything.
                    foreach (eHlxActions action in e.Actions)
                    {
                        Messages.HlxProtocol.BaseHlxMessage message;
                        switch (action)
                        {
                            case eHlxActions.PathwayInformation:
                                message = new Messages.HlxProtocol.PanelInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.FullPanelInformation:
                                // The full information request is sent only when fDBVersion is
                                // non-zero and, for a Plug210 panel, exactly 2.8; otherwise the
                                // basic information request goes out. A Plug210 at 2.8 gets the
                                // full request, one at 2.7 the basic one, and any panel at 0 the
                                // basic one.
                                if (network.Info.fDBVersion == 0d || (network.Info.eHLXPanelType == eHLXPanelType.Plug210 && network.Info.fDBVersion != 2.8))
                                {
                                    message = new Messages.HlxProtocol.PanelInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                }
                                else
                                {
                                    message = new Messages.HlxProtocol.FullPanelInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                }
                                break;
                            case eHlxActions.ZoneInformation:
                                message = new Messages.HlxProtocol.ZoneInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.EnrollingInformation:
                                // The extra argument passes whether the network's Info is an
                                // HLX40PanelInfo.
                                message = new Messages.HlxProtocol.FullEnrollingRequestMessage(e.HlxId, network.Info.AuthCode.ToArray(), network.Info is HLX40PanelInfo);
                                break;
                            case eHlxActions.SecurityConfiguration:
                                message = new Messages.HlxProtocol.SecurityConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.CommunicationConfiguration:
                                message = new Messages.HlxProtocol.FullCommunicationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.AutomationConfiguration:
                                message = new Messages.HlxProtocol.FullAutomationConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.MessagesConfiguration:
                                message = new Messages.HlxProtocol.MessagesConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray());
                                break;
                            default:
                                continue;
                        }
                        lstMessages.Add(message);
                    }
                    // All messages go to the network in one call, an empty array when no action
                    // matched; each message AddMessages returns is handed at once to
                    // OnHlxTimeoutNow with the network as sender.
                    retMessages = network.AddMessages(lstMessages.ToArray());
                    foreach (Messages.HlxProtocol.BaseHlxMessage message in retMessages)
                    {
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "OnHlxRequest", "S:\\AxTrax\\src\\Server\\Server\\MainEngine - EventHandlers.cs", 2964);
            }
        }
    }
}
