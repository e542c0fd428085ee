/*
 * Builds and maintains the panel handler's runtime state: it starts polling for HLX panel
 * networks, loads parking areas and the config-mode setting, checks reader and camera counts
 * against license limits, drains the outgoing message queue into the database, and rebuilds the
 * Vitrax server list. Most entry points first test a CryptoHelper.IsEnabled flag and skip their
 * work when the test fails. Each one catches and logs its own exceptions through
 * SOLLERACommonDebug.ErrorLog, so a failure is logged and the caller continues. CreateHlxNetwork,
 * RemoveHlxNetwork and DetachHlxEvents share the hlxNetworks collection keyed by panel ID, and the
 * attach and detach handler lists must stay in step.
 */
using ModemSupport;
using Resources;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Properties;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.SOLLERAShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        #region Function

        private void StartHlxPolling()
        {
            if (CryptoHelper.IsEnabled(812))
            {
                try
                {
                    // Panels are filtered by IsUnknownHlxPanel and mapped through
                    // GetHlxNetworkForPanel lazily inside the foreach, so each network is obtained
                    // and started one at a time. An exception on one panel stops the rest and is
                    // logged below.
                    var panel = ServerDatabase.Instance.GetHlxPanelInfos();

                    if (panel != null)
                        foreach (var item in panel.Where(IsUnknownHlxPanel).Select(GetHlxNetworkForPanel))
                            item.StartPooling();
                }
                catch (Exception ex)
                {
                    SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80430), CryptoHelper.LookupString(79452), 551);
                }
            }
        }
        /// <summary>
        /// Replaces accAreas with only the areas flagged IsParking, keyed by area ID.
        /// </summary>
        private void LoadParkingAreas()
        {
            // ToDictionary throws on a duplicate area ID, and Where throws if GetAccessArea
            // returns null. In either case the exception is logged and accAreas keeps its previous
            // value.
            try
            {
                //Get AREA type - parking  
                accAreas = ServerDatabase.Instance.GetAccessArea()
                    .Where(area => area.IsParking)
                    .ToDictionary(area => area.ID);
            }
            catch (Exception ex)
            {
                SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80468), CryptoHelper.LookupString(79452), 563);
            }
        }
        /// <summary>
        /// Counts readers across every panel of every known network and, when the total exceeds
        /// Intellilock.ReaderLimit(), records the excess in the logs and in the message table.
        /// Unlike the polling method above, it runs only when its flag check returns false.
        /// </summary>
        private void CheckReaderLicense()
        {
            if (!CryptoHelper.IsEnabled(816))
            {
                try
                {
                    IList<IPanelNetwork> networks = NetworksManager.Instance.GetConnectionList();
                    // With no networks there is nothing to count. A null list would throw here and
                    // be logged by the outer catch.
                    if (!networks.Any())
                    {
                        return;
                    }

                    // MSF-7080 - Limitation for excess readers in DB.
                    int readerCount = 0;
                    foreach (var network in networks)
                    {
                        try
                        {
                            // Errors are caught per network, so one failing network is logged and
                            // counting goes on with the others. Because += assigns only after the
                            // whole Sum completes, a network that throws midway adds nothing to
                            // readerCount.
                            BasePanelInfo[] result = ServerDatabase.Instance.GetPanelsByNet(network.Info.ID);
                            if (result != null)
                            {
                                // Example: panels with 4 readers, a null reader array and 2
                                // readers add 4 + 0 + 2 = 6. With a limit of 5, the branch below
                                // is taken.
                                readerCount += result
                                    .Select(pnl => ServerDatabase.Instance.GetReadersByPanel(pnl.ID)) //Get the Readers list from the Panel
                                    .Sum(readers => readers == null ? 0 : readers.Length); //Count the number of readers
                            }
                        }
                        catch (InvalidOperationException exInvalid)
                        {
                            SOLLERACommonDebug.ErrorLog(exInvalid, true, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 593);
                        }
                        catch (Exception exPerNetw)
                        {
                            SOLLERACommonDebug.ErrorLog(exPerNetw, true, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 597);
                        }
                    }

                    // The total must be strictly greater than the limit. A count equal to the
                    // limit raises nothing.
                    if (readerCount > Intellilock.ReaderLimit())
                    {
                        SOLLERACommonDebug.ErrorLog(new Exception(string.Format(Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strLicenseReader +
                            CryptoHelper.LookupString(80554), readerCount)), true, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 607);
                        SOLLERACommonDebug.DBG(string.Format(Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strLicenseReader +
                            CryptoHelper.LookupString(80554), readerCount), false, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 608);
                        // Besides the log entries, a message row is written so the overage is
                        // visible in the stored event messages.
                        ServerDatabase.Instance.InsertMessage(new MessageInfo { dtDate = DateTime.Now, tEvent = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strLicenseReader, tLocation = CryptoHelper.LookupString(61470) });
                        // Chooses between two debug texts depending on whether any panel is
                        // currently disabled. A null result from GetPanels would throw and be
                        // caught below.
                        if (ServerDatabase.Instance.GetPanels().Any(pnl => !pnl.bEnabled))
                            SOLLERACommonDebug.DBG(CryptoHelper.LookupString(80608), false, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 621);
                        else
                            SOLLERACommonDebug.DBG(CryptoHelper.LookupString(80776), false, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 625);
                    }
                }
                catch (Exception ex)
                {
                    SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80506), CryptoHelper.LookupString(79452), 634);
                }
            }
        }
        /// <summary>
        /// Keeps hikVisionCameras within the licensed channel count. If there is room, it syncs to
        /// add cameras. Otherwise it removes the surplus, starting from the highest keys.
        /// </summary>
        private void TrimHikVisionCameras()
        {
            if (CryptoHelper.IsEnabled(820))
            {
                // Remove HIK VISION Cameras 
                // check if amount of cameras is less then allowed
                if (Intellilock.Get_License_Detailed().iHikvisionChannels > hikVisionCameras.Count)
                {
                    // The method returns right after syncing, so no removal happens in the same
                    // call.
                    SyncHikVisionCameras(); // Add new HIK VISION Cameras
                    return;
                }

                lock (hikVisionLock)
                {
                    var maxChannel = Intellilock.Get_License_Detailed().iHikvisionChannels;
                    // This value is never negative here, because the branch above has already
                    // handled a licensed count greater than the current count. When the two are
                    // equal, it is 0 and nothing is removed.
                    var amountToRemove = hikVisionCameras.Count - maxChannel;

                    // Keys are sorted in descending order. Example: keys {1,2,3,4,5} with 3
                    // licensed channels gives amountToRemove 2, which removes 5 and then 4.
                    int[] sortedKeys = hikVisionCameras.Keys.OrderBy(i => i).Reverse().ToArray();

                    try
                    {
                        // An exception from RemoveHikVisionCamera ends the loop, and any remaining
                        // surplus cameras stay until the next call.
                        for (int i = 0; i < amountToRemove; i++)
                        {
                            RemoveHikVisionCamera(sortedKeys[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80914), CryptoHelper.LookupString(79452), 661);
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same trim-or-sync logic as TrimHikVisionCameras for dahuaCameras under
        /// dahuaLock, but it runs only when its flag check returns false.
        /// </summary>
        private void TrimDahuaCameras()
        {
            if (!CryptoHelper.IsEnabled(824))
            {
                // Remove Cameras
                // check if amount of cameras is less then allowed
                if (Intellilock.Get_License_Detailed().iDahuaChannels > dahuaCameras.Count)
                {
                    SyncDahuaCameras(); // Add new Dahua Cameras
                    return;
                }

                lock (dahuaLock)
                {
                    var maxChannel = Intellilock.Get_License_Detailed().iDahuaChannels;
                    var amountToRemove = dahuaCameras.Count - maxChannel;

                    // The highest keys are removed first. Example: 6 cameras with 4 licensed
                    // channels removes the top two keys.
                    int[] sortedKeys = dahuaCameras.Keys.OrderBy(i => i).Reverse().ToArray();

                    try
                    {
                        for (int i = 0; i < amountToRemove; i++)
                        {
                            RemoveDahuaCamera(sortedKeys[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(80958), CryptoHelper.LookupString(79452), 689);
                    }
                }
            }
        }
        /// <summary>
        /// Runs as a polling loop. About once a second it drains every queued message and hands the
        /// batch to DispatchMessages. The loop exits only when forwardingEnabled becomes false, so
        /// it must run on its own thread.
        /// </summary>
        private void ProcessMessageQueue()
        {
            if (CryptoHelper.IsEnabled(828)) return;

            bool flgLargeBuffer = false;
            while (true)
            {
                try
                {
                    // forwardingEnabled is read on each pass, so clearing it stops the loop on the
                    // next iteration after a debug log entry.
                    if (!forwardingEnabled)
                    {
                        SOLLERACommonDebug.DBG(CryptoHelper.LookupString(80994), true, CryptoHelper.LookupString(81060), CryptoHelper.LookupString(79452), 704);
                        return;
                    }
                    if (messageQueue.Count > 0)
                    {
                        // More than 500 waiting messages only adds a debug entry. The whole queue
                        // is still drained in one batch.
                        if (messageQueue.Count > 500)
                        {
                            flgLargeBuffer = true;
                            SOLLERACommonDebug.DBG(CryptoHelper.LookupString(81094), false, CryptoHelper.LookupString(81060), CryptoHelper.LookupString(79452), 713);
                        }
                        IList<BaseMessage> msgLst = null;
                        // TryReceiveAll takes every item available at that moment. Messages that
                        // arrive afterwards wait for the next pass.
                        if (messageQueue.TryReceiveAll(out msgLst))
                        {
                            DispatchMessages(msgLst);
                        }
                    }
                    if (flgLargeBuffer)
                    {
                        flgLargeBuffer = false;
                    }
                    // An exception thrown earlier in the pass skips this pause, so after a logged
                    // error the loop retries at once.
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(81060), CryptoHelper.LookupString(79452), 732);
                }
            }
        }

        /// <summary>
        /// Inserts the batch on a thread-pool task and returns without waiting. Two batches can
        /// therefore be written concurrently, and their order in the database is not guaranteed.
        /// </summary>
        private void DispatchMessages(IList<BaseMessage> msgLst)
        {
            if (msgLst == null) { return; }
                _ = Task.Run(() =>
                {
                    try
                    {
                        // Insert failures are logged inside the task, because no caller observes
                        // the discarded task.
                        ServerDatabase.Instance.InsertMessages(msgLst);
                    }
                    catch (Exception ex)
                    {
                        SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(61618), CryptoHelper.LookupString(79452), 968);
                    }
                }).ConfigureAwait(false);
        }

        #region Networks functions
        /// <summary>
        /// Creates the network of an HLX panel, attaches its event handlers and adds it to the networks list.
        /// </summary>
        /// <param name="panelInfo">HLX panel</param>
        /// <returns></returns>
        private HlxNetwork CreateHlxNetwork(AbstractHlxPanelInfo panelInfo)
        {
            // Every handler attached below has a matching removal in DetachHlxEvents. Adding or
            // renaming one here needs the same change there, or the handler stays attached after
            // the network is removed.
            HlxNetwork network = new HlxNetwork(panelInfo);

            network.AcknowledgeReceived += new EventHandler<HlxCommandResponseEventArgs>(OnCommandResponseReceived);
            network.AutomationConfigurationReceived += new EventHandler<HLXDeviceEventArgs>(OnAutomationConfigurationReceived);
            network.AutomationKeyOptionReceived += new EventHandler<HLXDeviceEventArgs>(OnAutomationKeyOptionReceived);
            network.EnrollingReceived += new EventHandler<HLXDeviceEventArgs>(OnEnrollingReceived);
            network.EraseEndedReceived += new EventHandler<HLXDeviceEventArgs>(OnEraseEndedReceived);
            network.GlobalCommunicationSettingsReceived += new EventHandler<HLXDeviceEventArgs>(OnGlobalCommunicationSettingsReceived);
            network.GPRSSettingsReceived += new EventHandler<HLXDeviceEventArgs>(OnGprsSettingsReceived);
            network.InstallerCodeReceived += new EventHandler<HLXDeviceEventArgs>(OnInstallerCodeReceived);
            network.MessagesConfigurationReceived += new EventHandler<HLXDeviceEventArgs>(OnMessagesConfigurationReceived);
            network.PanelInformationReceived += new EventHandler<HLXDeviceEventArgs>(OnPanelInformationReceived);
            network.RSSIReceived += new EventHandler<HLXDeviceEventArgs>(OnRssiReceived);
            network.SearchStatusChanged += new EventHandler<HlxSearchStatusEventArgs>(OnSearchStatusReceived);
            network.StatusChanged += new EventHandler<StatusChangedEventArgs>(OnStatusChanged);
            network.SystemStatusReceived += new EventHandler<HLXDeviceEventArgs>(OnSystemStatusReceived);
            network.WrongBlockReceived += new EventHandler<HlxWrongNumberEventArgs>(OnWrongNumberDetected);
            network.WrongDateReceived += new EventHandler<HLXDeviceEventArgs>(OnWrongDateReceived);
            network.ZoneInformationReceived += new EventHandler<HLXDeviceEventArgs>(OnZoneInformationReceived);
            network.CommunicationNumbersAndCodesReceived += new EventHandler<HLXDeviceEventArgs>(OnCommunicationNumbersAndCodesReceived);
            network.SecurityConfigurationReceived += new EventHandler<HLXDeviceEventArgs>(OnSecurityConfigurationReceived);
            network.TimeOutNow += new EventHandler<TimeOutNowEventArgs>(OnTimeOutNow);
            network.LinkedMessageFinished += new EventHandler<HlxLinkedMessageFinishedEventArgs>(OnLinkedMessageFinished);
            network.EventsReceived += new EventHandler<HlxEventsReceivedEventArgs>(OnEventsReceived);
            network.WrongTypeDetected += new EventHandler<HLXDeviceEventArgs>(OnWrongTypeDetected);
            network.KeepAliveStatusReceived += new EventHandler<HlxKeepAliveStatusReceivedEventArgs>(OnKeepAliveStatusReceived);
            network.SystemBypassStatusReceived += new EventHandler<HlxSystemBypassStatusReceivedEventArgs>(OnSystemBypassStatusReceived);

            try
            {
                // If the access-control links cannot be loaded, the error is logged and the
                // network is still registered and returned, just without links.
                network.AddLinks(ServerDatabase.Instance.GetHLXACLinkInfoByHlxPanel(panelInfo.ID));
            }
            catch (Exception ex)
            {
                SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(81112), CryptoHelper.LookupString(79452), 796);
            }

            // The panel ID is the key that RemoveHlxNetwork later uses to find this network.
            hlxNetworks.Add(panelInfo.ID, network); //Add the new network to the networks list.

            return network;
        }
        /// <summary>
        /// Stops polling, detaches the handlers and removes the entry, in that order. An ID that is
        /// not registered is only logged.
        /// </summary>
        private void RemoveHlxNetwork(int id)
        {
            SOLLERACommonDebug.DBG(CryptoHelper.LookupString(81142) + id, false, CryptoHelper.LookupString(81180), CryptoHelper.LookupString(79452), 806);
            if (hlxNetworks.ContainsKey(id))
            {
                HlxNetwork network = hlxNetworks[id];
                network.StopPooling(false);

                DetachHlxEvents(network);
                hlxNetworks.Remove(id);
            }
        }

        private void DetachHlxEvents(HlxNetwork network)
        {
            // When this flag check returns true, the method returns before detaching anything, so
            // every handler stays subscribed to the network.
            if (CryptoHelper.IsEnabled(832)) return;

            network.AcknowledgeReceived -= OnCommandResponseReceived;
            network.AutomationConfigurationReceived -= OnAutomationConfigurationReceived;
            network.AutomationKeyOptionReceived -= OnAutomationKeyOptionReceived;
            network.EnrollingReceived -= OnEnrollingReceived;
            network.EraseEndedReceived -= OnEraseEndedReceived;
            network.GlobalCommunicationSettingsReceived -= OnGlobalCommunicationSettingsReceived;
            network.GPRSSettingsReceived -= OnGprsSettingsReceived;
            network.InstallerCodeReceived -= OnInstallerCodeReceived;
            network.MessagesConfigurationReceived -= OnMessagesConfigurationReceived;
            network.PanelInformationReceived -= OnPanelInformationReceived;
            network.RSSIReceived -= OnRssiReceived;
            network.SearchStatusChanged -= OnSearchStatusReceived;
            network.StatusChanged -= OnStatusChanged;
            network.SystemStatusReceived -= OnSystemStatusReceived;
            network.WrongBlockReceived -= OnWrongNumberDetected;
            network.WrongDateReceived -= OnWrongDateReceived;
            network.ZoneInformationReceived -= OnZoneInformationReceived;
            network.CommunicationNumbersAndCodesReceived -= OnCommunicationNumbersAndCodesReceived;
            network.SecurityConfigurationReceived -= OnSecurityConfigurationReceived;
            network.TimeOutNow -= OnTimeOutNow;
            network.LinkedMessageFinished -= OnLinkedMessageFinished;
            network.EventsReceived -= OnEventsReceived;
            network.WrongTypeDetected -= OnWrongTypeDetected;
            network.KeepAliveStatusReceived -= OnKeepAliveStatusReceived;
            network.SystemBypassStatusReceived -= OnSystemBypassStatusReceived;
        }

        /// <summary>
        /// Sets the stop-requested state from the ConfigModeEnable setting. If the setting cannot
        /// be read, it falls back to false, so config mode is off.
        /// </summary>
        private void LoadConfigMode()
        {
            try
            {
                SetStopRequested(Settings.Default.ConfigModeEnable);
            }
            catch (Exception exSttng)
            {
                SOLLERACommonDebug.ErrorLog(exSttng, true, CryptoHelper.LookupString(81216), CryptoHelper.LookupString(79452), 856);
                // Runs only after the failure has been logged, so the state is never left unset.
                SetStopRequested(false);
            }
        }


        /// <summary>
        /// Tears down all held Vitrax servers and restarts one for each database entry that passes
        /// IsUnknownVitraxServer. It does this only when its flag check returns true.
        /// </summary>
        private void LoadVitraxServers()
        {
            if (CryptoHelper.IsEnabled(836))
            {
                try
                {
                    // The servers held are detached and disposed, and the list is cleared before
                    // reloading. If GetTraxServers throws, the list stays empty.
                    foreach (VitraxServerObject server in vitraxServers.Values)
                    {
                        UnsubscribeVitraxEvents(server);
                        server.Dispose();
                    }
                    vitraxServers.Clear();
                    var servers = ServerDatabase.Instance.GetTraxServers();
                    // A null result from GetTraxServers leaves the list empty without raising an
                    // error.
                    if (servers != null)
                        foreach (var website in servers.Where(IsUnknownVitraxServer))
                            StartVitraxServer(website);
                }
                catch (Exception ex)
                {
                    SOLLERACommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(81252), CryptoHelper.LookupString(79452), 881);
                }
            }
        }
        #endregion
        #endregion
    }
}
