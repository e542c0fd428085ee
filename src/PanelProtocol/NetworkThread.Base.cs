/*
 * Turns queued download requests into AC215 protocol messages and keeps the network's state in
 * step with its panels. BuildDownloadMessages groups requests by command and then by panel. Card
 * and employee requests are loaded from ServerDatabase in one batch per panel; every other command
 * becomes one message per request through CreateCommandMessage. The overridden hooks set the
 * network status from panel failures, pick per-command send timeouts, and tear down queues, panel
 * state, modem and connection when the network is disabled or its transport settings change. Most
 * hooks return at once unless Resources.CryptoHelper.IsEnabled passes for their own number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace PanelProtocol
{
    internal sealed partial class Ac215PanelMessageReceiver : AccessControlNetworks.PanelNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
    {
        /// <summary>
        /// Converts array of download items to network protocol messages
        /// </summary>
        /// <param name="requests">Download items to convert</param>
        /// <returns>The protocol messages</returns>
        private BaseAcProtocolMessage[] BuildDownloadMessages(DownloadInfo[] requests)
        {
            // The outer catch returns null instead of an empty array, so a caller can tell a
            // failed build from "nothing to send". Errors for a single panel or request are logged
            // inside and do not end the build.
            try
            {
                var messages = new List<BaseAcProtocolMessage>();

                if (requests != null && requests.Length != 0)
                {
                    // Indexes panels by Info.ID so each request's IdPanel can be resolved. If two
                    // panels share an ID, the first one enumerated is kept. Requests whose panel
                    // is not in this network are skipped silently.
                    var dicPanels = new Dictionary<int, Panel>();

                    foreach (var pnl in GetPanels().Values)
                    {
                        if (!dicPanels.ContainsKey(pnl.Info.ID))
                            dicPanels[pnl.Info.ID] = pnl;
                    }

                    // Groups by command so that cards and employees are fetched from the database
                    // in batches rather than per request. For example, five CMD_SET_CARDS requests
                    // for panel 3 give one database call with five IDs.
                    var dicItms = requests.GroupBy(d => d.eCommand).ToDictionary(k => k.Key, v => v.ToArray());

                    foreach (var itm in dicItms)
                    {
                        switch (itm.Key)
                        {
                            case AC215Commands.CMD_SET_CARDS:
                            {
                                // A failure in one panel group is logged and the loop moves on to
                                // the next panel.
                                foreach (var grp in itm.Value.GroupBy(d => d.IdPanel))
                                {
                                    try
                                    {
                                        if (!dicPanels.ContainsKey(grp.Key)) continue;

                                        var cardIds = grp.Select(d => d.ID).ToArray();

                                        // The result is enumerated as key/value pairs. The key is
                                        // passed as the first constructor argument of the upload
                                        // command, and an empty or null value list yields no
                                        // message.
                                        var cards = ServerDatabase.Instance.GetCardsByPanelDownloadIds(cardIds, grp.Key);

                                        foreach (var crdIds in cards)
                                        {
                                            try
                                            {
                                                if (crdIds.Value != null && crdIds.Value.Count > 0)
                                                {
                                                    // The reader format is looked up by the card type's
                                                    // integer value, so each card type must be a valid
                                                    // index into the array from GetReaderFormats.
                                                    var cardsArr = crdIds.Value.Select(t => new Cards2.CardEntry(t.Value, NetworkBase.GetReaderFormats()[(int)t.Value.eCardType])).ToArray();

                                                    // Network and hardware IDs come from the panel
                                                    // matched by the request's IdPanel, not from the
                                                    // result key.
                                                    var setCards = new h7Gd7lPdBTPp0GvJHeO.CardUploadCommand(crdIds.Key, dicPanels[grp.Key].Info.IdNetwork, dicPanels[grp.Key].Info.IdHardware, cardsArr);

                                                    if (setCards != null)
                                                        messages.Add(setCards);
                                                }
                                            }
                                            catch (KeyNotFoundException kex)
                                            {
                                                // A missing key here is reported as a wrong panel ID
                                                // for the result key, and processing goes on with
                                                // the next entry.
                                                var ex = new Exception($"Wrong Panel ID({crdIds.Key}) after receiving Cards from DB.", kex.InnerException);

                                                RILCommonDebug.ErrorLog(ex, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                RILCommonDebug.ErrorLog(ex, true);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex, true);
                                    }
                                }
                            }
                                break;

                            case AC215Commands.CMD_SET_EMPLOYEES:
                            {
                                foreach (var grp in itm.Value.GroupBy(d => d.IdPanel))
                                {
                                    try
                                    {
                                        if (!dicPanels.ContainsKey(grp.Key)) continue;

                                        var empIds = grp.Select(d => d.ID).ToArray();

                                        // Same batching as the card branch: one database call per
                                        // panel, one EmployeeCommand per non-empty result entry.
                                        var emps = ServerDatabase.Instance.GetEmployeesByPanelDownloadIds(empIds, grp.Key);

                                        foreach (var emp in emps)
                                        {
                                            try
                                            {
                                                if (emp.Value != null && emp.Value.Count > 0)
                                                {
                                                    var setEmps = new AcEmployeeMessages.EmployeeCommand(emp.Key, dicPanels[grp.Key].Info.IdNetwork, dicPanels[grp.Key].Info.IdHardware, emp.Value.Select(e => new Employees.EmployeeEntry(e.Value)).ToList());

                                                    if (setEmps != null)
                                                        messages.Add(setEmps);
                                                }
                                            }
                                            catch (KeyNotFoundException kex)
                                            {
                                                var ex = new Exception($"Wrong Panel ID({emp.Key}) after receiving Employees from DB", kex.InnerException);

                                                RILCommonDebug.ErrorLog(ex, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                RILCommonDebug.ErrorLog(ex, true);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex, true);
                                    }
                                }
                            }
                                break;

                            default:
                            {
                                foreach (var id in itm.Value)
                                {
                                    try
                                    {
                                        // Any other command is built one request at a time for its
                                        // panel; a null result from CreateCommandMessage adds
                                        // nothing.
                                        if (!dicPanels.ContainsKey(id.IdPanel)) continue;

                                        var messageForPanel = CreateCommandMessage(id, dicPanels[id.IdPanel]);

                                        if (messageForPanel != null)
                                            messages.Add(messageForPanel);
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex, true);
                                    }
                                }
                            }
                                break;
                        }
                    }
                }

                return messages.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override void CheckPanelStatuses()
        {
            // The status update happens only when the IsEnabled check for this number passes.
            if (!Resources.CryptoHelper.IsEnabled(1196)) return;

            try
            {
                // Counts only panels that are both failed and enabled. The comparison below uses
                // the count of all panels, disabled ones included.
                FailedPanelCount = GetPanels().Values.Count(pnl => pnl.Failed && pnl.Info.bEnabled);

                //if failed panels not found, the network status is OK
                if (FailedPanelCount == 0 && Info.bEnabled)
                    Info.wStatus = (byte)1;
                else
                    //if all existing panels have failed, set network status to Failed, in other case status in DemoMode
                    Info.wStatus = FailedPanelCount == GetPanels().Count ? (byte)3 : (byte)2;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Checks existence of panel with ID given as a parameter.
        /// </summary>
        /// <param name="panelId">BC215 panel unique ID.</param>
        /// <returns>True if the panel exists</returns>
        protected override bool HasPanel(int panelId)
        {
            // Checks only the keys of GetPanels, which are panel IDs.
            return GetPanels().ContainsKey(panelId);
        }

        #region downloads

        /// <summary>
        /// Extracts somekind of panel downloads from database
        /// </summary>
        protected override void DownloadsFromDatabase()
        {
            if (Resources.CryptoHelper.IsEnabled(1200)) return;

            try
            {
                // Only enabled panels with an empty send queue get new downloads. A panel still
                // working through earlier messages is left until a later pass.
                foreach (var pnl in GetPanels().Values.Where(p => p.Info.bEnabled && p.GetQueueCount() == 0))
                {
                    TrySendPanelDownloads(pnl);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion

        /// <summary>
        /// When Enabled property changed - do next actions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnEnabledChanged(object sender, EventArgs e)
        {
            if (!Resources.CryptoHelper.IsEnabled(1204)) return;

            try
            {
                // The base handler runs first, so Enabled already holds its new value for the
                // check below.
                base.OnEnabledChanged(sender, e);

                if (!Enabled)
                {
                    //when disabling networks set network state to NetworkStateDisconnected
                    SetNetworkDisconnected();

                    SetIsConnecting(false);

                    // The queue lock is taken before the buffer lock. Any other code that takes
                    // both should use the same order so the two cannot deadlock.
                    lock (objQueueLock)
                    {
                        lock (objBufferLock)
                        {
                            lstBufferMessages.Clear();
                        }

                        lstMessages.Clear();
                    }

                    try
                    {
                        // Resets timeouts and state under the polling lock, so a panel is never
                        // reset while a polling pass is using it.
                        lock (PanelPoolingLock)
                        {
                            foreach (Panel child in Panels)
                            {
                                child.Timeouts = 0;
                                child.ResetPanelState(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex, true);
                    }

                    // The modem is reset only while still connected, and this comes before polling
                    // stops and the connection closes.
                    if (Connected && IsModemNetwork())
                    {
                        ResetModem();
                    }

                    StopPooling(false);

                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Action performed when association to network parameters is requested
        /// </summary>
        /// <param name="net">New parameter values</param>
        protected override void OnChangingInfo(NetworkInfo net)
        {
            if (!Resources.CryptoHelper.IsEnabled(1208)) return;

            try
            {
                // The connection is dropped only when the network type, COM port, port or speed
                // differs from the current settings; other field changes keep it open.
                if (net.wType != itInfo.wType || net.iComPort != itInfo.iComPort || net.iPort != itInfo.iPort || net.iSpeed != itInfo.iSpeed)
                {
                    SetIsConnecting(false);

                    // Redial ticks are wired to StatusRefreshed only for modem networks:
                    // subscribed when switching to a modem type, unsubscribed when leaving one.
                    if (net.wType != itInfo.wType)
                    {
                        if (net.IsModemNetwork)
                        {
                            PanelEvents.PanelEventHandler.GetInstance().StatusRefreshed += OnRedialTimerTick;
                        }
                        else
                        {
                            if (IsModemNetwork())
                            {
                                PanelEvents.PanelEventHandler.GetInstance().StatusRefreshed -= OnRedialTimerTick;
                            }
                        }
                    }

                    CloseConnection();
                }

                // The base handler runs after the comparisons, because they need the old values in
                // itInfo.
                base.OnChangingInfo(net);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #region IBC215NetworkDataExchange Members

        /// <summary>
        /// get timeout for sending AcProtocolMessage to network
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override int GetMessageTimeout(BaseAcProtocolMessage message)
        {
            // Timeouts are in milliseconds, so 40000 is 40 seconds.
            switch (message.Command)
            {
                //Get Access Cards message - return timeout 40 seconds
                case AC215Commands.CMD_GET_CARDS:
                    {
                        return 40000;
                    }
                case AC215Commands.CMD_GET_MEMORY:
                    {
                        // For a memory request the 40 s timeout applies only when GetAfterFirmwareUpgrade()
                        // returns true on the firmware request; otherwise the standard timeout is
                        // used.
                        return ((dAMM9pPoe6IJIAmNkkx.FirmwareRequestMessage)message).GetAfterFirmwareUpgrade() ? 40000 : REQUEST_TIMEOUT;
                    }
                default:
                    {
                        return REQUEST_TIMEOUT;
                    }
            }
        }

        /// <summary>
        /// Clears flags for each panels
        /// </summary>
        internal override void ClearPanelsMessages()
        {
            try
            {
                // Unlike OnEnabledChanged, this neither takes PanelPoolingLock nor resets panel
                // timeouts.
                foreach (var child in GetPanels().Values)
                {
                    child.ResetPanelState(false);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion

        #region getters/setters

        /// <summary>
        /// Returns objInfo network information object
        /// </summary>
        /// <returns>Network information object (e.x. IP address, POrt ..)</returns>
        private NetworkInfo GetNetworkInfo()
        {
            // The cast throws if Info holds a different type.
            return (NetworkInfo)Info;
        }

        /// <summary>
        /// Runs the polling loop with the token of the cancellation source
        /// </summary>
        private void RunPollLoop()
        {
            // The token is read from the current cancellation source when the loop starts, so
            // cancelling that source stops this loop.
            PollLoop(GetCancellationSource().Token);
        }
        #endregion
    }
}
