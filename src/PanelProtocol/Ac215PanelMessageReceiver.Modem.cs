/*
 * Drives a panel network's modem link and applies queued panel changes. The three modem routines
 * follow one pattern. Each detaches the OnDataRead handler, attaches OnDataRead3 and clears the
 * input buffer. Each then sends encoded text commands through SendWithRetry, setting
 * expectedResponses to the accepted replies before each send, and a finally block reattaches
 * OnDataRead on every exit. Queued insert, update and delete messages are applied under a lock on
 * pendingState, then cleared and announced with RaisePanelsUpdated.
 */
using System;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using AccessControlNetworks;
using Resources;
namespace PanelProtocol
{
    internal sealed partial class Ac215PanelMessageReceiver : PanelNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
    {
        /// <summary>
        /// Acts only when IsEnabled(1176) is true; otherwise a disconnect changes nothing here.
        /// </summary>
        protected override void SetNetworkDisconnected()
        {
            if (CryptoHelper.IsEnabled(1176))
            {
                // The network status becomes 4 while Enabled is true and 0 otherwise.
                Info.wStatus = (byte)(Enabled ? 4 : 0);
                // Queued panel changes are applied before the panel status pass below.
                ProcessPendingPanelMessages();
                // Each panel whose status is 3 moves to 5; panels with any other status keep it.
                foreach (var panel in GetPanels().Values.Where(pnl => (pnl.Info.wStatus == 3)))
                {
                    panel.Info.wStatus = 5;
                }
            }
        }
        /// <summary>
        /// Returns true only when the final dial command succeeds. Every checked step that fails,
        /// and any exception, yields false.
        /// </summary>
        private bool InitModem()
        {
            try
            {
                // While the command dialog runs, incoming data goes to OnDataRead3 instead of
                // OnDataRead; the finally block swaps them back.
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead3);
                // The buffer is emptied before the first command is sent.
                bufIn.ClearBuffer(0);
                var cmd = encoder.GetBytes(CryptoHelper.LookupString(88078));
                expectedResponses = new string[] { CryptoHelper.LookupString(88088) };
                // The result here is not checked, so the next command is sent whether or not this
                // one succeeded.
                SendWithRetry(cmd, MODEM_TIMEOUT);
                cmd = encoder.GetBytes(CryptoHelper.LookupString(88096));
                // Either of these two replies counts as success for this command.
                expectedResponses = new string[] { CryptoHelper.LookupString(88088), CryptoHelper.LookupString(88110) };
                if (!SendWithRetry(cmd, MODEM_TIMEOUT))
                {
                    return false;
                }
                cmd = encoder.GetBytes(CryptoHelper.LookupString(88134));
                expectedResponses = new string[] { CryptoHelper.LookupString(88088) };
                // This step and the dial step pass 40000 as the timeout instead of MODEM_TIMEOUT.
                if (!SendWithRetry(cmd, 40000))
                {
                    return false;
                }
                // The dial command is built by joining tNetModDialStr, then tNumPCModem, then a
                // fixed suffix, in that order.
                cmd = encoder.GetBytes(itInfo.tNetModDialStr + itInfo.tNumPCModem + CryptoHelper.LookupString(88146));
                expectedResponses = new string[] { CryptoHelper.LookupString(88154), CryptoHelper.LookupString(88172) };
                return SendWithRetry(cmd, 40000);
            }
            catch (Exception ex)
            {
                // After logging, control passes through the finally block and the method returns
                // false.
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(88184), CryptoHelper.LookupString(87846), 1526);
            }
            finally
            {
                // The finally block runs on success, failure or exception, so OnDataRead is
                // reattached and OnDataRead3 detached on every exit.
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead3);
            }
            return false;
        }
        /// <summary>
        /// Repeats the first two commands of InitModem after a MODEM_WAIT pause and returns the
        /// second command's result.
        /// </summary>
        internal bool ResetModem()
        {
            try
            {
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead3);
                // dialStartTime is stamped before the pause, so it includes the MODEM_WAIT delay.
                dialStartTime = DateTime.Now;
                bufIn.ClearBuffer(0);
                Thread.Sleep(MODEM_WAIT);
                var cmd = encoder.GetBytes(CryptoHelper.LookupString(88078));
                expectedResponses = new string[] { CryptoHelper.LookupString(88088) };
                SendWithRetry(cmd, MODEM_TIMEOUT);
                cmd = encoder.GetBytes(CryptoHelper.LookupString(88096));
                expectedResponses = new string[] { CryptoHelper.LookupString(88088), CryptoHelper.LookupString(88110) };
                return SendWithRetry(cmd, 40000);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(88212), CryptoHelper.LookupString(87846), 1555);
            }
            finally
            {
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead3);
            }
            return false;
        }
        /// <summary>
        /// Sends one command, then an init string and a retry-count command chosen by
        /// eModemCommand. Only PC and Panel are handled; any other value returns false, with the
        /// handlers still restored by finally.
        /// </summary>
        private bool NetLinkInitializationControl()
        {
            try
            {
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead3);
                bufIn.ClearBuffer(0);
                var cmd = encoder.GetBytes(CryptoHelper.LookupString(88134));
                expectedResponses = new string[] { CryptoHelper.LookupString(88088) };
                if (!SendWithRetry(cmd, 40000))
                {
                    return false;
                }
                switch (itInfo.eModemCommand)
                {
                    case eNetworkModemCommand.PC:
                        cmd = encoder.GetBytes(itInfo.tInitStrPC + CryptoHelper.LookupString(88146));
                        break;
                    case eNetworkModemCommand.Panel:
                        cmd = encoder.GetBytes(itInfo.tInitStrPanel + CryptoHelper.LookupString(88146));
                        break;
                    default:
                        return false;
                }
                // expectedResponses is not reassigned, so the init string is judged by the same
                // single reply as the previous command.
                if (!SendWithRetry(cmd, 40000))
                {
                    return false;
                }
                switch (itInfo.eModemCommand)
                {
                    case eNetworkModemCommand.PC:
                        // PC mode places wModRetr between a fixed prefix and suffix; Panel mode
                        // uses wNetRetr at the same position.
                        cmd = encoder.GetBytes(CryptoHelper.LookupString(88246) + itInfo.wModRetr + CryptoHelper.LookupString(88260));
                        break;
                    case eNetworkModemCommand.Panel:
                        cmd = encoder.GetBytes(CryptoHelper.LookupString(88246) + itInfo.wNetRetr + CryptoHelper.LookupString(88260));
                        break;
                    default:
                        return false;
                }
                return SendWithRetry(cmd, 40000);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(88274), CryptoHelper.LookupString(87846), 1609);
            }
            finally
            {
                conConnection.SockRead += new EventHandler<DataReadEventArgs>(OnDataRead);
                conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead3);
            }
            return false;
        }
        /// <summary>
        /// Returns at once, doing nothing, when IsEnabled(1180) is true.
        /// </summary>
        private void ProcessPendingPanelMessages()
        {
            if (CryptoHelper.IsEnabled(1180))
                return;
            try
            {
                // The whole apply-and-clear sequence runs while holding the pendingState lock.
                lock (pendingState)
                {
                    if (GetPendingPanelMessages().Count > 0)
                    {
                        foreach (PanelMessage message in GetPendingPanelMessages())
                        {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(4180) + Standards.ToString(message, 0), false, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(87846), 1631);
                            // Messages of any other type are neither applied nor kept; the Clear
                            // below removes them too.
                            if (message is InsertPanelMessage)
                            {
                                InsertPanelMessage item = (InsertPanelMessage)(message);
                                prInsertPanel(item.Info as PanelInfo, item.GetCounters);
                            }
                            else if (message is UpdatePanelMessage)
                            {
                                UpdatePanelMessage item = (UpdatePanelMessage)(message);
                                prUpdatePanel(item.Info as PanelInfo);
                            }
                            else if (message is DeletePanelMessage)
                            {
                                DeletePanelMessage item = (DeletePanelMessage)(message);
                                prDeletePanel(item.ID);
                            }
                        }
                        // If an exception stops the loop, this Clear and the event are skipped, so
                        // every message stays queued, including those already applied.
                        GetPendingPanelMessages().Clear();
                        // RaisePanelsUpdated fires only when at least one message was queued.
                        RaisePanelsUpdated();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(87846), 1658);
            }
        }
        /// <summary>
        /// Checks, outside the pendingState lock, whether any queued message matches panelId. If
        /// one does, the whole queue is processed, not just that panel's messages.
        /// </summary>
        private void ProcessPanelMessagesFor(int panelId)
        {
            var filter = new PanelIdFilter();
            filter.pnlid = panelId;
            try
            {
                if (GetPendingPanelMessages().Any(filter.MatchesPanel))
                {
                    ProcessPendingPanelMessages();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(4214), CryptoHelper.LookupString(87846), 1673);
            }
        }
    }
}
