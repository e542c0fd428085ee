/*
 * Turns pending download records into AC825 protocol messages, checks received frames, works out
 * network and panel status, picks a reply timeout for each command, and adds or removes panels.
 * InsertPanel and DeletePanel do not touch dctPanels themselves: they put a request into
 * lstPanelBuffer under objPanelBufferLock and call MoveFromBuffer. DoInsertPanel and DoDeletePanel
 * are the methods that change dctPanels, under objDictonaryLock, and they also attach or detach
 * the panel's event handlers. DownloadsFromDatabase serves the main hardware panel first and goes
 * on to extension panels only once that panel reports it is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using BaseAc825ProtocolMessage = Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage;
using RequestFirmwareMessage = Brarenix.Musketeer.Server.Messages.Protocol825.RequestFirmwareMessage;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo, Ac825ByteBuffer>
    {

        #region Methods
        /// <summary>
        /// Returns an empty array when infos is null or empty. Records are grouped by command. Code
        /// and user downloads are fetched from the database in batches per panel, and every other
        /// command goes through CreateMessage one record at a time. Records whose IdPanel matches
        /// no registered panel are skipped. Errors are logged for each panel or entry, so one bad
        /// record does not drop the messages built for the others.
        /// </summary>
        private BaseAc825ProtocolMessage[] CreateMessages(DownloadInfo[] infos)
        {
            var messages = new List<BaseAc825ProtocolMessage>();

            if (infos != null && infos.Length != 0)
            {
                // Panels are keyed by Info.ID here, not by the hardware id that keys dctPanels,
                // because IdPanel on a download record is compared with Info.ID. If two panels
                // share an Info.ID, the first one enumerated is kept.
                var alivePanel = new Dictionary<int, Ac825Panel>();

                foreach (var value in dctPanels.Values)
                {
                    if (!alivePanel.ContainsKey(value.Info.ID))
                    {
                        alivePanel[value.Info.ID] = value;
                    }
                }

                // For example, records with commands [MIF_CodesFromDB, MIF_CodesFromDB,
                // MIF_UsersFromDB] give two groups: one with two records and one with a single
                // record.
                var groupedInfos = infos.GroupBy(d => d.eCommand).ToDictionary(k => k.Key, v => v.ToArray());
                foreach (var group in groupedInfos)
                {
                    switch (group.Key)
                    {
                        case AC215Commands.MIF_CodesFromDB:
                            {
                                foreach (var g in group.Value.GroupBy(d => d.IdPanel))
                                {
                                    try
                                    {
                                        if (!alivePanel.ContainsKey(g.Key))
                                        {
                                            continue;
                                        }

                                        var ids = g.Select(d => d.ID).ToArray();
                                        // The download IDs of all of this panel's records go to
                                        // the database in one call. Each non-empty entry of the
                                        // returned dictionary becomes one UpdateIdCodesMessage,
                                        // and the entry key is passed as the message's first
                                        // argument.
                                        var dctCards = DB.Instance.GetCardsByPanelDownloadIds(ids, g.Key);

                                        foreach (var kv in dctCards)
                                        {
                                            try
                                            {
                                                if (kv.Value != null && kv.Value.Count > 0)
                                                {
                                                    // The reader format is looked up by the card's type
                                                    // for each card. A missing format raises
                                                    // KeyNotFoundException, which the handler below logs
                                                    // together with the entry key.
                                                    var codes = kv.Value.Select(t => new Code(t.Value, ReaderFormats[(int)t.Value.eCardType])).ToArray();
                                                    var message = new Messages.Protocol825.UpdateIdCodesMessage(kv.Key, alivePanel[g.Key].Info.IdNetwork, codes, alivePanel[g.Key].Info.IdHardware);

                                                    if (message != null)
                                                    {
                                                        messages.Add(message);
                                                    }
                                                }
                                            }
                                            catch (KeyNotFoundException exp)
                                            {
                                                // The new exception carries the inner exception of
                                                // the caught one, not the caught exception itself.
                                                var ex = new KeyNotFoundException(string.Format("Key {0} doesn't exist for Reader formats", kv.Key), exp.InnerException);
                                                RILCommonDebug.ErrorLog(ex);
                                            }
                                            catch (Exception ex)
                                            {
                                                RILCommonDebug.ErrorLog(ex);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex);
                                    }
                                }
                            }
                            break;
                        case AC215Commands.MIF_UsersFromDB:
                            {
                                foreach (var info in group.Value.GroupBy(d => d.IdPanel))
                                {
                                    try
                                    {
                                        if (!alivePanel.ContainsKey(info.Key))
                                        {
                                            continue;
                                        }

                                        var ids = info.Select(d => d.ID).ToArray();
                                        var dctEmployees = DB.Instance.GetEmployeesByPanelDownloadIds(ids, info.Key);

                                        foreach (var kv in dctEmployees)
                                        {
                                            if (kv.Value != null && kv.Value.Count > 0)
                                            {
                                                try
                                                {
                                                    // Each UserInfo is built with the panel's Info.ID,
                                                    // which is the group key. All users of one
                                                    // dictionary entry go into a single
                                                    // UpdateUserPropertiesMessage.
                                                    var users = kv.Value.Select(t => new UserInfo(t.Value, info.Key)).ToList();
                                                    var message = new Messages.Protocol825.UpdateUserPropertiesMessage(kv.Key, alivePanel[info.Key].Info.IdNetwork, users, alivePanel[info.Key].Info.IdHardware);

                                                    if (message != null)
                                                    {
                                                        messages.Add(message);
                                                    }
                                                }
                                                catch (KeyNotFoundException exp)
                                                {
                                                    // Unlike the codes branch, this wraps the error in a
                                                    // plain Exception rather than a
                                                    // KeyNotFoundException.
                                                    var ex = new Exception(string.Format("Key {0} doesn't exist for Users formats", kv.Key), exp.InnerException);
                                                    RILCommonDebug.ErrorLog(ex);
                                                }
                                                catch (Exception ex)
                                                {
                                                    RILCommonDebug.ErrorLog(ex);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex);
                                    }
                                }
                            }
                            break;
                        default:
                            {
                                foreach (var info in group.Value)
                                {
                                    try
                                    {
                                        if (!alivePanel.ContainsKey(info.IdPanel))
                                        {
                                            continue;
                                        }

                                        // A null from CreateMessage means no message for that
                                        // record, so it is left out of the result.
                                        var message = CreateMessage(info);
                                        if (message != null)
                                        {
                                            messages.Add(message);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RILCommonDebug.ErrorLog(ex);
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return messages.ToArray();
        }

        /// <summary>
        /// Returns false when no command is awaiting a reply, because the CRC setting comes from
        /// that command. In CRC mode the two bytes after endByte hold the 16-bit checksum, high
        /// byte first: bytes 0x12, 0x34 give 0x1234. The CRC is computed over startByte through
        /// endByte inclusive, so the caller must make sure pdu reaches index endByte + 2. Commands
        /// that do not use CRC fall back to the base check.
        /// </summary>
        protected override bool VerifyChecksum(byte[] pdu, int startByte, int endByte)
        {
            if (msgLastCommand == null)
            {
                return false;
            }
            if (msgLastCommand.IsCRC)
            {
                var sPDUCheckSum = (ushort)((pdu[endByte + 1] << 8) + pdu[endByte + 2]); // Note: high-order byte in pdu comes first
                var sCalcCheckSum = Messages.Protocol.BaseProtocolMessage.GetCRC(pdu.ToArray(), startByte, endByte - startByte + 1);
                return sCalcCheckSum == sPDUCheckSum;
            }
            return base.VerifyChecksum(pdu, startByte, endByte);
        }

        protected override void CheckPanelStatuses()
        {
            // Only panels that are both failed and enabled are counted.
            iFailedPanels =
                dctPanels.Values.Count(
                    pnl =>
                        pnl.Failed && pnl.Info.bEnabled);

            // With no failed panels the network status is left as it is. It is not set back to a
            // healthy value here.
            if (iFailedPanels == 0)
                return;
            
            // The failed count is compared with all panels, disabled ones included. With 3 panels
            // all enabled and failed the network becomes Disabled; with 1 of 3 it becomes Failed.
            Info.wStatus = iFailedPanels == dctPanels.Count ? (byte)eNetworkStatus.Disabled : (byte)eNetworkStatus.Failed;
        }

        protected override bool HasPanel(int id)
        {
            return this[id] != null;
        }

        /// <summary>
        /// Runs a single download pass for the network. A missing main panel key throws and is only
        /// logged. The pass does nothing if the main panel is disabled or still has queued items
        /// outside configuration mode.
        /// </summary>
        protected override void DownloadsFromDatabase()
        {
            try
            {
                var panel825 = dctPanels[Ac825PanelInfo.IdHardware825];
                if (!panel825.Info.bEnabled || panel825.CountWithoutConfigurationMode() > 0)
                {
                    return;
                }

                //download to hardware panel first
                if (DownloadsFromDatabaseByPanel(panel825))
                {
                    // A true result from the main panel ends the pass, so extension panels wait
                    // until the main panel has nothing left to download.
                    return;
                }

                if (!panel825.PanelReadyForDownload())
                {
                    return;
                }

                //download to extension panel
                var panels = dctPanels.Values.Where(p => (p.Info is PanelExt825Info));
                foreach (var panel in panels)
                {
                    DownloadsFromDatabaseByPanel(panel);
                }

                //delete mass download empty if it is a last panel
                var iany = dctPanels.Values.Any(p => p.Count() > 0);
                // When no panel has anything queued, the network's empty mass-download records are
                // removed from the database.
                if (!iany)
                {
                    DB.Instance.DeleteMassDownloadEmptyByNetwork(Info.ID);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Disabling clears the pending and buffered message lists, resets each panel's timeouts
        /// and clears it, then stops polling and closes the connection. Enabling only resets the
        /// timeout and skip counters.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);

            iTimeouts = 0;
            iSkip = 0;
            if (Enabled)
            {
            }
            else
            {
                // Here the queue lock is taken before the buffer lock.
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
                    lock (objDictonaryLock)
                    {
                        foreach (Ac825Panel panel in Panels)
                        {
                            panel.Timeouts = 0;
                            panel.Clear(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                StopPooling(false);
                CloseConnection();
            }
        }

        protected override void OnChangingInfo(Ac825NetworkInfo oldinfo)
        {
            // Reconnects only when the port or IP address has changed, and does so before the base
            // handler runs.
            if (oldinfo.iPort != Info.iPort || oldinfo.IPAddress() != Info.IPAddress())
            {
                TryConnect();
            }

            base.OnChangingInfo(oldinfo);
        }

        /// <summary>
        /// Values are in milliseconds. UploadCodes waits 5 minutes (300000) whether or not the
        /// target is the main panel. RequestFirmware waits 40 s after a firmware upgrade, and
        /// RequestFirmwareNewPanel waits 10 s while a new panel is being initialised. Both of those
        /// casts require the message to be a RequestFirmwareMessage.
        /// </summary>
        protected override int GetMessageTimeout(BaseAc825ProtocolMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.UploadCodes:
                    return msg.PanelId == Ac825PanelInfo.IdHardware825 ? 5 * 60 * 1000 : 5 * 60 * 1000;
                case AC215Commands.RequestFirmware:
                    return ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade ? 40000 : REQUEST_TIMEOUT;
                case AC215Commands.Global_AP_Commands:
                    return GLOBAL_ANTIP_TIMEOUT;
                case AC215Commands.ProgramAC825Extension:
                    return ProgramAC825Extension_TIMEOUT;
                case AC215Commands.RequestFirmwareNewPanel:
                    return ((RequestFirmwareMessage)msg).NewPanelInitilize ? 10000 : REQUEST_TIMEOUT;
                default:
                    return REQUEST_TIMEOUT;
            }
        }

        /// <summary>
        /// When the network is Disabled or Off, every panel is reported as Off. Otherwise a
        /// FirmwareVerifed or ConfigurationMode status is kept unless afterfirmware is set. A main
        /// panel with iFullUploadNum above zero becomes FirmwareVerifed. The final fallback reads
        /// the stored status of the panel registered under pnl.IdHardware and throws if none is
        /// registered.
        /// </summary>
        protected override byte GetPanelStatus(BasePanelInfo pnl, bool afterfirmware = false)
        {
            switch ((eNetworkStatus)Info.wStatus)
            {
                case eNetworkStatus.Disabled:
                case eNetworkStatus.Off:
                    return (byte)ePanelStatus.Off;
                default:
                    if (!afterfirmware && (pnl.wStatus == (byte)ePanelStatus.FirmwareVerifed || pnl.wStatus == (byte)ePanelStatus.ConfigurationMode))
                    {
                        return pnl.wStatus;
                    }
                    if (pnl is Ac825PanelInfo)
                    {
                        if (pnl.iFullUploadNum > 0)
                        {
                            return (byte)ePanelStatus.FirmwareVerifed;
                        }
                    }
                    else if (pnl is PanelExt825Info)
                    {
                        // An extension panel reports NeedConfiguration while the main panel is
                        // Ready, needs configuration, or is downloading cards or time zones. For
                        // example, main panel DownloadCards gives extension NeedConfiguration. Any
                        // other main-panel status falls through to the stored status.
                        var status = (ePanelStatus)dctPanels[Ac825PanelInfo.IdHardware825].Info.wStatus;
                        switch (status)
                        {
                            case ePanelStatus.Ready:
                            case ePanelStatus.NeedConfiguration:
                            case ePanelStatus.DownloadCards:
                            case ePanelStatus.DownloadTimeZones:
                                return (byte)ePanelStatus.NeedConfiguration;
                        }
                    }
                    return dctPanels[pnl.IdHardware].Info.wStatus;
            }
        }

        /// <summary>
        /// The base connection is closed first, and then the receive listener is stopped if it is
        /// connected. A failure while stopping the listener is logged, not thrown.
        /// </summary>
        protected override void CloseConnection()
        {
            base.CloseConnection();
            try
            {
                if (ReceiveConnected)
                {
                    plsReceiveConnection.StopListen();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Maps the numeric extension panel type to its eACType. Any other value gives
        /// AC_Unknown_255.
        /// </summary>
        internal eACType Ext825ACTypebyPanelTypeAC825(int srsys)
        {
            switch ((PanelTypeAC825)srsys)
            {
                case PanelTypeAC825.Ext825_D805:
                    return eACType.Ext_AC825_D;
                case PanelTypeAC825.Ext825_R805:
                    return eACType.Ext_AC825_R;
                case PanelTypeAC825.Ext825_S805:
                    return eACType.Ext_AC825_S;
                case PanelTypeAC825.Ext825_P805:
                    return eACType.Ext_AC825_P;
                default:
                    // Unknown panel types are returned as AC_Unknown_255.
                    return eACType.AC_Unknown_255;
            }
        }

        /// <summary>
        /// The reverse mapping sends any non-extension type, AC_Unknown_255 included, to
        /// PanelTypeAC825.AC825.
        /// </summary>
        internal PanelTypeAC825 PanelTypeAC825byExt825ACType(eACType ACType)
        {
            switch (ACType)
            {
                case eACType.Ext_AC825_D:
                    return PanelTypeAC825.Ext825_D805;
                case eACType.Ext_AC825_R:
                    return PanelTypeAC825.Ext825_R805;
                case eACType.Ext_AC825_S:
                    return PanelTypeAC825.Ext825_S805;
                case eACType.Ext_AC825_P:
                    return PanelTypeAC825.Ext825_P805;
                default:
                    return PanelTypeAC825.AC825;
            }
        }

        /// <summary>
        /// Only queues an insert request. MoveFromBuffer is called while objPanelBufferLock is
        /// still held.
        /// </summary>
        internal void InsertPanel(BasePanelInfo pnl, bool getcounters = false)
        {
            try
            {
                lock (objPanelBufferLock)
                {
                    RILCommonDebug.DBG("InsertPanel " + Standards.ToString(pnl));
                    lstPanelBuffer.Add(new InsertPanelMessage(pnl, getcounters));
                    MoveFromBuffer();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// A panel whose IdHardware is already registered is ignored. A panel that arrives Failed
        /// is switched to Disabled, its enabled flag is cleared, and a status change carrying
        /// Failed is raised. Handlers are attached before the panel is added to dctPanels.
        /// </summary>
        private void DoInsertPanel(BasePanelInfo pi, bool getcounters = false)
        {
            try
            {
                RILCommonDebug.DBG("osdp" + string.Format("DoInsertPanel panel hardware id = {0}", pi.IdHardware));
                if (!dctPanels.ContainsKey(pi.IdHardware))
                {
                    RILCommonDebug.DBG("DoInsertPanel " + pi.tDesc);
                    // The delegate returns the network's Info each time it is called, so the panel
                    // reads the current network settings rather than a copy taken now.
                    var panel = new Ac825Panel(pi, () => (Ac825NetworkInfo)Info);
                    if (panel.Info.wStatus == (byte)ePanelStatus.Failed)
                    {
                        panel.Info.wStatus = (byte)ePanelStatus.Disabled;
                        panel.Info.bEnabled = false;
                        OnPanelStatusChanged(panel, new EntityStatusChangedEventArgs((byte)ePanelStatus.Failed));
                    }
                    panel.PanelFailed += OnPanelFailed;
                    panel.PanelFailCanceled += OnPanelFailCanceled;
                    panel.StatusChanged += OnPanelStatusChanged;
                    panel.EnabledChanged += OnPanelEnabledChanged;
                    panel.NackCount = 0;
                    lock (objDictonaryLock)
                    {
                        RILCommonDebug.DBG("osdp" + string.Format("Add panel with hardware id = {0}", pi.IdHardware));
                        dctPanels.Add(pi.IdHardware, panel);
                    }

                    // A disabled panel is marked Ready unless it is NoPanel, and it returns before
                    // its status is derived and before network statuses are rechecked.
                    if (!panel.Info.bEnabled)
                    {
                        if (panel.Info.wStatus != (byte)ePanelStatus.NoPanel)
                        {
                            panel.Info.wStatus = (byte)ePanelStatus.Ready;
                        }
                        return;
                    }
                    // An enabled panel that is Ready takes the derived status. Any other status is
                    // forced to Off only when the derived status is Off, for example when the
                    // network itself is off.
                    if (panel.Info.wStatus == (byte)ePanelStatus.Ready)
                    {
                        panel.Info.wStatus = GetPanelStatus(panel.Info, false);
                    }
                    else if (GetPanelStatus(panel.Info, false) == (byte)ePanelStatus.Off)
                    {
                        panel.Info.wStatus = (byte)ePanelStatus.Off;
                    }
                    RILCommonDebug.DBG(string.Concat(panel.Info.tDesc, " Status ", ((ePanelStatus)panel.Info.wStatus).ToString()));

                    // Counters are requested only when the caller asked for them.
                    if (getcounters)
                    {
                        InitPanel(panel);
                    }

                    CheckPanelStatuses();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Only queues a delete request, in the same way as InsertPanel.
        /// </summary>
        internal void DeletePanel(int id)
        {
            try
            {
                lock (objPanelBufferLock)
                {
                    RILCommonDebug.DBG("DeletePanel " + id.ToString());
                    lstPanelBuffer.Add(new DeletePanelMessage(id));
                    MoveFromBuffer();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        /// <summary>
        /// An unknown id does nothing. Otherwise, while objDictonaryLock is held, the event
        /// handlers are detached, the panel is marked Removed and taken out of dctPanels, network
        /// statuses are recomputed and a download status change is raised.
        /// </summary>
        private void DoDeletePanel(int id)
        {
            try
            {
                lock (objDictonaryLock)
                {
                    if (dctPanels.ContainsKey(id))
                    {
                        var panel = dctPanels[id];
                        panel.PanelFailed -= OnPanelFailed;
                        panel.PanelFailCanceled -= OnPanelFailCanceled;
                        panel.StatusChanged -= OnPanelStatusChanged;
                        panel.EnabledChanged -= OnPanelEnabledChanged;
                        panel.Removed = true;
                        dctPanels.Remove(id);
                        CheckPanelStatuses();
                        OnDownloadStatusChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        #endregion

    }
}
