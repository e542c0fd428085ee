/*
 * Server-side entity and system events are handled here for the panel event handler: network,
 * link, upload, language, status, time-keeper and ViTrax-server changes. Most handlers first check
 * a CryptoHelper.IsEnabled gate, log through RILCommonDebug.DBG, and then either forward the data
 * to GetEventHub() or act on connections found through NetworksManager.Instance. The handlers
 * share state with the rest of the class: the vitraxServers map keyed by entity id, the
 * hlxNetworks collection and the timeKeeper instance. Where a handler wraps its work in try/catch,
 * exceptions are logged with ErrorLog and not rethrown, so a failure stops only that one handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.PartialLibraries;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Licensing3;
using Ac825Panels;
using PanelProtocol;
using PanelCommands;
using ModemSupport;
using Resources;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace PanelEvents
{
    sealed partial class PanelEventHandler
    {
        // PanelEvents.PanelEventHandler
        void OnNetworkInfoChanged(object sender, EntityEventArgs e)
        {
            // The handler goes on only when IsEnabled(516) returns true; otherwise the event is
            // dropped before anything is logged.
            if (!Resources.CryptoHelper.IsEnabled(516))
                return;
            try
            {
                // The as-cast gives null for any entity that is not a NetworkInfo, so other entity
                // types skip the upload notice.
                NetworkInfo networkInfo2 = e.ent as NetworkInfo;
                if (networkInfo2 != null && networkInfo2.ID != 0)
                {
                    RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64528) + networkInfo2.ID, false, Resources.CryptoHelper.LookupString(64568), Resources.CryptoHelper.LookupString(60434), 1520);
                    // FindConnection is called only after ContainsConnection succeeds. The type
                    // test limits the MsgUploadFinished command to Ac215 receivers, and other
                    // connection types get nothing.
                    if (NetworksManager.Instance.ContainsConnection(networkInfo2.ID) && NetworksManager.Instance.FindConnection(networkInfo2.ID) is Ac215PanelMessageReceiver)
                    {
                        Ac215PanelMessageReceiver receiver = (Ac215PanelMessageReceiver)NetworksManager.Instance.FindConnection(networkInfo2.ID);
                        receiver.SendCommand(NetworkCommand.MsgUploadFinished);
                    }
                }
                // The status refresh runs for every event that reaches the try block, even when
                // the entity was null, had ID 0 or belonged to no Ac215 connection.
                RefreshSystemStatus();
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64568), Resources.CryptoHelper.LookupString(60434), 1531); }
        }

        // PanelEvents.PanelEventHandler
        void RequestPanelManualOperation(int targetId, int seconds, int milliseconds, BasePanelInfo panel)
        {
            // This gate has the opposite sense to OnNetworkInfoChanged: the method returns when
            // IsEnabled(520) is true.
            if (Resources.CryptoHelper.IsEnabled(520))
                return;
            try
            {
                // If the panel's network has no live connection, the request is dropped without a
                // log entry. A null panel throws here, and the catch below logs it.
                if (NetworksManager.Instance.ContainsConnection(panel.IdNetwork))
                {
                    IPanelNetwork network = NetworksManager.Instance.FindConnection(panel.IdNetwork);
                    ManualOperaionInfo manualOperaionInfo2 = new ManualOperaionInfo();
                    // The operation targets exactly one id, wrapped in a one-element array.
                    manualOperaionInfo2.arrId = new int[1] { targetId };
                    manualOperaionInfo2.iType = 2;
                    // Only the time part of this DateTime matters: the date part is fixed, and
                    // seconds and milliseconds become the time of day, so 30 and 500 give
                    // 00:00:30.500. Seconds outside 0-59 or milliseconds outside 0-999 make the
                    // constructor throw, and the catch logs it.
                    manualOperaionInfo2.dtTime = new DateTime(2000, 1, 1, 0, 0, seconds, milliseconds);
                    manualOperaionInfo2.ManualType = eManual.elPCCRequestMuster;

                    // The operation is queued on that network for the panel's hardware id, not for
                    // its database id.
                    network.AddManualOperation(manualOperaionInfo2, panel.IdHardware);
                }
            }
            catch (Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64606), Resources.CryptoHelper.LookupString(60434), 1552); }
        }

        // PanelEvents.PanelEventHandler
        void OnRefreshRequested(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64652));
                // The refresh request is answered by calling BeginShutdown, and an exception from
                // it is logged rather than passed to the raiser.
                BeginShutdown();
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64652)); }
        }

        // PanelEvents.PanelEventHandler
        void OnAlarmsEventUpdated(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64676));
                // The entity is handed to the event hub unchanged. No gate or id check runs first.
                GetEventHub().FireAlarmsEventUpdated(e.ent);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64676)); }
        }

        // PanelEvents.PanelEventHandler
        void OnAntipassEventUpdated(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64708));
                GetEventHub().FireAntipassEventUpdated(e.ent);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64708)); }
        }

        // PanelEvents.PanelEventHandler
        void OnVitraxServerAdded(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64746));
                // The ContainsKey guard stops a repeated add for the same id from starting a
                // second server. The cast throws for a non-ViTraxServerInfo entity, and that is
                // logged.
                if (!vitraxServers.ContainsKey(e.id))
                {
                    StartVitraxServer((ViTraxServerInfo)e.ent);
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64746)); }
        }

        // PanelEvents.PanelEventHandler
        void OnVitraxServerUpdated(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64794));
                if (vitraxServers.ContainsKey(e.id))
                {
                    // Only the Info of an entry already being tracked is replaced. An update for
                    // an unknown id is ignored and does not start a server.
                    vitraxServers[e.id].Info = (ViTraxServerInfo)e.ent;
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64794)); }
        }

        // PanelEvents.PanelEventHandler
        void OnVitraxServerRemoved(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64840));
                if (vitraxServers.ContainsKey(e.id))
                {
                    // Removal is delegated only for ids that vitraxServers tracks, so deleting an
                    // unknown id does nothing.
                    RemoveVitraxServer(e.id);
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(64840)); }
        }

        // PanelEvents.PanelEventHandler
        void OnDatabaseEvent(object sender, EventArgs e)
        {
            // This handler has no gate and no try block, so an exception from logging or from the
            // hub reaches the code that raised the event.
            RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(64964));
            GetEventHub().FireDBEvent(eDataBaseAction.DataBaseChangedSync, false);
        }

        // PanelEvents.PanelEventHandler
        void ApplyRunInfo(RunInfo runInfo)
        {
            // Each state is checked before acting, so the time keeper is started only if it is not
            // already running and stopped only if it is not already stopped, which avoids repeated
            // Start or Stop calls.
            if (runInfo.bTimeKeeper)
            {
                if (timeKeeper.RunningStatus != eTKStatus.ctRunning)
                {
                    timeKeeper.Start();
                }
            }
            else if (timeKeeper.RunningStatus != eTKStatus.ctStop)
            {
                timeKeeper.Stop();
            }
            // The hex card display setting is applied whichever branch the time keeper took.
            CardInfo.HexValue = runInfo.bHEXACardsPresentation;
        }

        // PanelEvents.PanelEventHandler
        void OnEventPanelsChanged(object sender, EntityEventArgs e)
        {
            // The handler returns early when IsEnabled(528) is true.
            if (Resources.CryptoHelper.IsEnabled(528))
                return;
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65012));
                foreach (EventPanelInfo item in e.entArr.Cast<EventPanelInfo>().Where<EventPanelInfo>((Func<EventPanelInfo, bool>)((EventPanelInfo evt) => evt != null && evt.IsAccessEvent())))
                {

                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65012)); }
        }

        // PanelEvents.PanelEventHandler
        void OnPoolingEvent(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65046));
                // The pooling entity goes to the hub together with the Ac215 pooling command
                // constant.
                GetEventHub().FirePoolingEvent(AC215Commands.CMD_215_POOLING, e.ent);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65046)); }
        }

        // PanelEvents.PanelEventHandler
        void OnTimeKeeperStatusChanged(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.TKStatusChangedEventArgs e)
        {
            // Status changes are forwarded only when IsEnabled(532) returns true.
            if (!Resources.CryptoHelper.IsEnabled(532))
                return;
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65090) + e.PrevStatus + Resources.CryptoHelper.LookupString(3388) + e.CurStatus);
                // The original event args object goes to the hub unchanged, after the previous and
                // current statuses have been logged.
                GetEventHub().FireTKStatusChanged(e);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65130)); }
        }

        // PanelEvents.PanelEventHandler
        void OnTimeKeeperStartRequested(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65168));
                // Unlike ApplyRunInfo, this handler calls Start without checking RunningStatus;
                // the only guard is the null check.
                if (timeKeeper != null)
                {
                    timeKeeper.Start();
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65168)); }
        }

        // PanelEvents.PanelEventHandler
        void OnServerStatusChanged(object sender, ServerStatusChangedEventArgs e)
        {
            if (!Resources.CryptoHelper.IsEnabled(536))
                return;
            try
            {
                eServerStatus eServerStatus2 = e.ServerStatus;
                // Only ssOfflineMaintenance is replaced, by the value ComputeServerStatus derives.
                // Every other status passes through as received.
                if (eServerStatus2 == eServerStatus.ssOfflineMaintenance)
                {
                    eServerStatus2 = ComputeServerStatus();
                }
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(59352) + e.ServerStatus + Resources.CryptoHelper.LookupString(3388) + eServerStatus2);
                // A new args object is built so listeners see the recomputed status; DbWork and
                // MessageType are copied from the incoming event.
                GetEventHub().FireServerStatusChanged(new ServerStatusChangedEventArgs(eServerStatus2, e.DbWork, e.MessageType));
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(15562)); }
        }

        // PanelEvents.PanelEventHandler
        void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            if (Resources.CryptoHelper.IsEnabled(540))
                return;
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65222) + e.CurrentCulture.Name + Resources.CryptoHelper.LookupString(3388) + e.CurrentUICulture.Name);
                // The culture change applies only to the thread that handles this event.
                Thread.CurrentThread.CurrentCulture = e.CurrentCulture;
                Thread.CurrentThread.CurrentUICulture = e.CurrentUICulture;
                // Every panel network and every HLX network switches language before the hub
                // fires, so hub listeners run after the networks have changed.
                foreach (IPanelNetwork item in NetworksManager.Instance.GetConnectionList())
                {
                    item.ChangeLanguage(e);
                }
                foreach (HlxNetwork value in hlxNetworks.Values)
                {
                    value.ChangeLanguage(e);
                }
                GetEventHub().FireLanguageChanged(e);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65262)); }
        }

        // PanelEvents.PanelEventHandler
        void OnSystemEvent(object sender, SystemEventArgs e)
        {
            // The handler returns early when IsEnabled(544) is true.
            if (Resources.CryptoHelper.IsEnabled(544))
                return;
            try
            {
                // A null Message throws on tDetailsEng, and the catch logs it.
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65300) + e.Message.tDetailsEng + Resources.CryptoHelper.LookupString(3388) + e.Date);
                GetEventHub().FireSystemEvent(e);
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65340)); }
        }

        // PanelEvents.PanelEventHandler
        void OnLinkChanged(object sender, LinkChangedEventArgs e)
        {
            if (Resources.CryptoHelper.IsEnabled(548))
                return;
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65378) + e.GetAction());
                // The entity is cast to LinksPanelInfo without a type check. The owning panel is
                // found in the database by IdPanel, and if that lookup yields null, the next line
                // throws and the catch logs it.
                LinksPanelInfo linksPanelInfo = (LinksPanelInfo)e.ent;
                PanelInfo info = ServerDatabase.Instance.GetPanelsById(linksPanelInfo.IdPanel);
                if (NetworksManager.Instance.ContainsConnection(info.IdNetwork))
                {
                    // The live panel is matched on the network by hardware id. If no panel
                    // matches, the link change is ignored.
                    Brarenix.Musketeer.Server.IPanel panel = NetworksManager.Instance.FindConnection(info.IdNetwork).Panels.FirstOrDefault((Brarenix.Musketeer.Server.IPanel p) => p.BaseInfo.IdHardware == info.IdHardware);
                    if (panel != null)
                    {
                        switch (e.GetAction())
                        {
                            case EntityAction.ActionAdd:
                                // Only links marked as global output or manual global output are
                                // tracked. The ContainsKey check keeps a repeated add from
                                // reaching Add.
                                if ((linksPanelInfo.bGlobalOutput || linksPanelInfo.bGlobalOutputManual) && !panel.GlobalLinks.ContainsKey(e.ent.ID))
                                {
                                    panel.GlobalLinks.Add(e.ent.ID, (LinksPanelInfo)e.ent);
                                }
                                break;
                            case EntityAction.ActionEdit:
                                if (panel.GlobalLinks.ContainsKey(e.ent.ID))
                                {
                                    if (linksPanelInfo.bGlobalOutput || linksPanelInfo.bGlobalOutputManual)
                                    {
                                        // If the operation, destination type and destination are
                                        // all unchanged, the stored ToggleClose is copied onto the
                                        // new link, so an edit to other fields keeps the toggle
                                        // state. A change to any of the three starts from the
                                        // incoming value.
                                        if (linksPanelInfo.eOperation == panel.GlobalLinks[e.ent.ID].eOperation && linksPanelInfo.eDestinationType == panel.GlobalLinks[e.ent.ID].eDestinationType && linksPanelInfo.wDestination == panel.GlobalLinks[e.ent.ID].wDestination)
                                        {
                                            linksPanelInfo.ToggleClose = panel.GlobalLinks[e.ent.ID].ToggleClose;
                                        }
                                        panel.GlobalLinks[e.ent.ID] = (LinksPanelInfo)e.ent;
                                    }
                                    else
                                    {
                                        // An edit that clears both global-output flags removes a
                                        // link that was tracked.
                                        panel.GlobalLinks.Remove(e.ent.ID);
                                    }
                                }
                                else if (linksPanelInfo.bGlobalOutput || linksPanelInfo.bGlobalOutputManual)
                                {
                                    // An edit that sets a global-output flag on a link not yet
                                    // tracked adds it, just as an add would.
                                    panel.GlobalLinks.Add(e.ent.ID, (LinksPanelInfo)e.ent);
                                }
                                break;
                            case EntityAction.ActionDel:
                                if (panel.GlobalLinks.ContainsKey(e.ent.ID))
                                {
                                    // A deletion removes the link whatever its flags are.
                                    panel.GlobalLinks.Remove(e.ent.ID);
                                }
                                break;
                        }
                    }
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65410)); }
        }

        // PanelEvents.PanelEventHandler
        void OnFullUploadRequested(object sender, FullUploadEventArgs e)
        {
            if (Resources.CryptoHelper.IsEnabled(552))
                return;
            try
            {
                // The description is read null-safely, so a missing panel still gets logged.
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(65440) + (e.Panel != null ? e.Panel.tDesc : null));
                // A missing panel or a network id of 0 ends the handler without any action.
                if (e.Panel != null && e.Panel.IdNetwork != 0)
                {
                    if (NetworksManager.Instance.ContainsConnection(e.Panel.IdNetwork))
                    {
                        IPanelNetwork network = NetworksManager.Instance.FindConnection(e.Panel.IdNetwork);
                        if (network is Ac825PanelNetwork)
                        {
                            // For this panel type a set date takes precedence over an event
                            // number: a date requests an upload from that date, a nonzero number requests an
                            // upload from that number, and with neither a full upload is
                            // requested.
                            if (e.FromDate != BaseEntityInfo.DEFAULT_DATE)
                            {
                                ((Ac825PanelNetwork)network).RequestFullUpload(e.FromDate, e.Panel.IdHardware);
                            }
                            else if (e.FromNum != 0)
                            {
                                ((Ac825PanelNetwork)network).RequestFullUpload(e.FromNum, e.Panel.IdHardware);
                            }
                            else
                            {
                                ((Ac825PanelNetwork)network).RequestFullUpload(e.Panel.IdHardware);
                            }
                        }
                        else
                        {
                            // For other network types the live panel is looked up by hardware id.
                            // Its iFullUploadNum is set to -1, and that value is written to the
                            // database under the panel's database ID.
                            Brarenix.Musketeer.Server.IPanel panel = network[e.Panel.IdHardware];
                            panel.BaseInfo.iFullUploadNum = -1;
                            ServerDatabase.Instance.UpdateEventNum(e.Panel.ID, panel.BaseInfo.iFullUploadNum);
                        }
                    }
                }
            }
            catch (System.Exception e2) { RILCommonDebug.ErrorLog(e2, true, Resources.CryptoHelper.LookupString(65492)); }
        }
    }
}
