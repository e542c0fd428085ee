/*
 * Part of a panel network class for one panel protocol. It turns database download records into
 * protocol messages, batching card PIN and extended group permission downloads per panel and
 * building one message per download for other commands. It checks reply checksums with a CRC when
 * the last command sent used one, and derives network and panel statuses from the panels' states.
 * It sends database downloads to the master panel first and to the extenders after it, and it
 * clears queues and resets panels when the network is disabled. It also maps panel type codes to
 * and from the shared type enum and queues panel inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessControlNetworks;
using Ac825Messages;
using AcTypes;
using App.Access.Cards;
using App.Access.Employees;
using Cards2;
using Employees;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Ronbo.Accs.Extensions;

namespace Ac825Panels
{
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        #region Methods

        #region Override

        /// <summary>
        /// Builds the protocol messages for the given downloads
        /// </summary>
        /// <param name="lstDownloadInfos"></param>
        /// <returns></returns>
        private BaseAc825ProtocolMessage[] CreateDownloadMessages(DownloadInfo[] lstDownloadInfos)
        {
          // The result is returned as an array, which is empty when the input is null or empty or
          // when no message could be built.
          List<BaseAc825ProtocolMessage> lstReturn = new List<BaseAc825ProtocolMessage>();
          if (lstDownloadInfos != null && lstDownloadInfos.Length > 0)
          {
            // Panels are indexed by Info.ID, and the first panel with a given ID is kept. In every
            // branch below, a download whose IdPanel is not in this map is skipped without a
            // message.
            Dictionary<int, Ac825PanelController> dicPanels = new Dictionary<int, Ac825PanelController>();
            foreach (Ac825PanelController p in GetPanelsById().Values)
            {
              if (!dicPanels.ContainsKey(p.Info.ID))
              {
                dicPanels[p.Info.ID] = p;
              }
            }

            // Downloads are grouped by command so the card PIN and group permission kinds can be
            // batched. GroupBy keys are unique, so ToDictionary cannot hit a duplicate key.
            var dicGrouping =
              (from d in lstDownloadInfos
               group d by d.eCommand
                 into k
                 select k).ToDictionary(v => v.Key, v => v.ToArray());
            foreach (var pair in dicGrouping)
            {
              switch (pair.Key)
              {
                // Card PIN downloads are sub-grouped by panel. The IDs of each group go to
                // FillCardsDicPinCode in one call; for example, three downloads for panel 5 become
                // one query for panel 5. Each non-empty card collection it returns becomes one
                // CardAccessMessage.
                case AC215Commands.SET_CARD_PIN_244:
                  {
                    // CARD PIN
                    foreach (var pairPanel in pair.Value.GroupBy(d => d.IdPanel))
                    {
                      // A failure for one panel group is logged, and the loop goes on to the next
                      // panel.
                      try
                      {
                        if (!dicPanels.ContainsKey(pairPanel.Key)) continue;
                        int[] iListOfUISerialNumber = pairPanel.Select(d => d.ID).ToArray();

                        var cardSet = ServerDatabase.Instance.FillCardsDicPinCode(iListOfUISerialNumber, pairPanel.Key);
                        foreach (var card in cardSet)
                        {
                          try
                          {
                            // Entries with a null or empty card collection produce no message.
                            if (card.Value!=null && card.Value.Count > 0)
                            {
                              // Each card is paired with the reader format found by indexing
                              // GetReaderFormats with the card type's numeric value. A type with
                              // no format throws, and the catches below log it.
                              CardEntry[] cardInfo =
                              (from t in card.Value select new CardEntry(t.Value,
                                NetworkBase.GetReaderFormats()[(int) t.Value.eCardType])).ToArray();
                              // prepare multi submit message
                              CardAccessMessage msg = new CardAccessMessage(card.Key,
                                dicPanels[pairPanel.Key].Info.IdNetwork,
                                cardInfo,
                                dicPanels[pairPanel.Key].Info.IdHardware);
                              if (msg != null)
                                lstReturn.Add(msg);
                            }

                          }
                          catch (KeyNotFoundException e)
                          {
                            // The exception is rebuilt with the card key in its message but
                            // carries e.InnerException, not e itself, as its inner exception.
                            KeyNotFoundException e1 =
                              new KeyNotFoundException(string.Format(@"FillCardsDicPinCode Fail {0} : ", card.Key),
                                e.InnerException);
                            RILCommonDebug.ErrorLog(e1, true);
                          }
                          catch (Exception exception)
                          {
                            RILCommonDebug.ErrorLog(exception, true);
                          }
                        }
                      }
                      catch (Exception exception)
                      {
                        RILCommonDebug.ErrorLog(exception, true);
                      }
                    }
                    break;
                  }
                // Extended group permission downloads are batched per panel in the same way. Each
                // non-empty employee collection is converted with DataPacketBroadcastGroup into
                // one EmployeeMessage addressed with the panel's network and hardware IDs.
                case AC215Commands.SET_EXTENDED_EMPLOYEE_GROUP_PERMISSION_243:
                  {
                    // Extended group EXPLICIT permissions
                    foreach (var pairPanel in pair.Value.GroupBy(d => d.IdPanel))
                    {
                      try
                      {
                        if (!dicPanels.ContainsKey(pairPanel.Key)) continue;
                        int[] iListOfUISerialNumber = pairPanel.Select(d => d.ID).ToArray();

                        var employeeSet = ServerDatabase.Instance.FillEmployeesDicGroupPermissions(iListOfUISerialNumber,
                          pairPanel.Key);
                        foreach (var pair1 in employeeSet)
                        {
                          if (pair1.Value!=null&&pair1.Value.Count>0)
                          {
                            // The try sits inside the emptiness check, so a failure while building
                            // one message skips only that entry.
                            try
                            {
                              var enmployeeValues = pair1.Value.Select(q => { return q.DataPacketBroadcastGroup(); }).ToList();

                              EmployeeMessage msg = new EmployeeMessage(pair1.Key,
                              dicPanels[pairPanel.Key].Info.IdNetwork, enmployeeValues, dicPanels[pairPanel.Key].Info.IdHardware);
                              if (msg != null)
                                lstReturn.Add(msg);
                            }
                            catch (KeyNotFoundException e)
                            {
                              Exception e1 = new Exception(
                                string.Format(@"FillCardsDicPinCode Fail {0} : ", pair1.Key),
                                e.InnerException);
                              RILCommonDebug.ErrorLog(e1, true);
                            }
                            catch (Exception exception)
                            {
                              RILCommonDebug.ErrorLog(exception, true);
                            }
                          }
                        }
                      }
                      catch (Exception exception)
                      {
                        RILCommonDebug.ErrorLog(exception, true);
                      }
                    }
                    break;
                  }
                // Every other command builds one message per download with CreateDownloadMessage.
                // Null results are dropped, and an exception affects only that download.
                default:
                  {
                    foreach (DownloadInfo d in pair.Value)
                    {
                      try
                      {
                        if (!dicPanels.ContainsKey(d.IdPanel)) continue;
                        var msg = CreateDownloadMessage(d);
                        if (msg != null)
                          lstReturn.Add(msg);
                      }
                      catch (Exception exception)
                      {
                        RILCommonDebug.ErrorLog(exception, true);
                      }
                    }
                    break;
                  }
              }

            }
          }
          return lstReturn.ToArray();
        }

        /// <summary>
        /// verify the checksum of the received messge and if it's not vaild reqest whole message from panel
        /// </summary>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        protected override bool VerifyChecksum(Byte[] b, int c, int d)
        {
            // Without a record of the last command sent, the checksum scheme is unknown, so the
            // reply is rejected.
            if (msgLastCommand == null) return false;
            // if the last command sent to the panle with CRC => verify communication with the CRC
            if (msgLastCommand.IsCRC)
            {
                // The received CRC is read big-endian from the two bytes after index d, for
                // example bytes 0x12 and 0x34 give 0x1234.
                ushort crc = (ushort)((b[d + 1] << 8) + b[d + 2]);
                // The CRC is computed over bytes c through d inclusive, for example c=0 and d=9
                // gives a length of 10.
                ushort calcCRC = BaseProtocolMessage.GetCRC(b.ToArray(), c, d - c + 1);
                return calcCRC == crc;
            }
            // Replies to commands sent without a CRC use the base class check.
            return base.VerifyChecksum(b, c, d);
        }

        /// <summary>
        /// Checking change status in all panlents
        /// </summary>
        /// <returns></returns>
        protected override void CheckPanelStatuses()
        {
            // Only panels that are both failed and enabled are counted.
            FailedPanelCount = GetPanelsById().Values.Count((pnl => pnl.Failed && ((BaseEntityInfo)pnl.Info).bEnabled));
            // When no panel has failed, the network status is left unchanged here. The failed
            // count is compared with the total panel count, disabled panels included; equal gives
            // offline, anything less gives partial communication.
            if (FailedPanelCount != 0)
                ((BaseEntityInfo)Info).wStatus = FailedPanelCount == GetPanelsById().Count
                  ? (byte)eNetworkStatus.NET_STATUS_OFFLINE_3
                  : (byte)eNetworkStatus.NET_STATUS_PARTIAL_COMMUNICATION_2;
        }

        protected override bool HasPanel(int b)
        {
            // Relies on the indexer returning null for an unknown panel.
            return this[b] != null;
        }

        protected override void DownloadsFromDatabase()
        {
            try
            {
                // The master is looked up under the fixed IdHardware825 key. If it is missing, the
                // dictionary throws, and the catch below logs the error.
                Ac825PanelController pMaster = GetPanelsById()[(int)Ac825PanelInfo.IdHardware825];
                // Nothing is sent while the master is disabled or still has queued messages.
                if (!pMaster.Info.bEnabled || pMaster.GetQueueCount() > 0) return;
                // The master's own downloads come first. When TrySendPanelDownloads returns true,
                // the extenders wait for a later call.
                if (TrySendPanelDownloads(pMaster))
                {
                    return;
                }
                // Extenders are served only after the master reports IsReadyForFirmware.
                if (!pMaster.IsReadyForFirmware())
                {
                    return;
                }
                // downloads for the extenders
                foreach (Ac825PanelController panelExtender in from p in GetPanelsById().Values where p.Info.bEnabled && p.GetQueueCount() == 0 && p.Info is PanelExt825Info select p)
                {
                    // Each enabled extender with an empty queue gets a download attempt, and the
                    // result is ignored.
                    TrySendPanelDownloads(panelExtender);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
            }
        }

        protected override void OnEnabledChanged(object sender, EventArgs e)
        {
            // The poll tick and open attempts are reset on both enable and disable.
            base.OnEnabledChanged(sender, e);
            lastPollTick = 0;
            openAttempts = 0;
            if (Enabled == true) return;
            // The buffer lock is taken inside the queue lock, and both message lists are cleared
            // under them.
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
                // Panel timeouts and states are reset under the pooling lock. A failure is logged,
                // so polling is still stopped and the connection still closed.
                lock (PanelPoolingLock)
                {
                    foreach (Ac825PanelController pnl in Panels)
                    {
                        pnl.Timeouts = 0;
                        pnl.ResetPanelState(false);
                    }
                }
            }
            catch (Exception exe)
            {
                RILCommonDebug.ErrorLog(exe, true);
            }

            StopPooling(false);
            CloseConnection();
        }

        protected override void OnChangingInfo(Ac825NetworkInfo b)
        {
            // ConnectPanel runs when the port or IP address differs, and it is called before
            // base.OnChangingInfo(b).
            if (b.iPort != Info.iPort || b.IPAddress() != Info.IPAddress())
            {
                ConnectPanel();
            }
            base.OnChangingInfo(b);
        }

        protected override int GetMessageTimeout(BaseAc825ProtocolMessage b)
        {
            switch (b.Command)
            {
                case AC215Commands.GET_PASSBACK_STATUS_64:
                    // Passback status gets 300 seconds, that is 300000 ms.
                    return 300 * 1000;

                case AC215Commands.PANEL_PING_12:
                    return HeartbeatTimeoutMs;

                case AC215Commands.LINUX_SettingTime_54:
                    return MediumTimeout;

                case AC215Commands.NEGATIVE_OR_CONFIRM_ACK_6A:
                    // An acknowledgment carrying a full names list gets 40 seconds; otherwise it
                    // gets REQUEST_TIMEOUT.
                    return ((Ac825ControlMessage)b).HasFullNamesList() ? 40 * 1000 : REQUEST_TIMEOUT;

                case AC215Commands.DOWNLOD_NEW_PLATES_6B:
                    // A plate download with a photo gets 10 seconds; otherwise it gets
                    // REQUEST_TIMEOUT.
                    return ((Ac825ControlMessage)b).HasPhoto() ? 10 * 1000 : REQUEST_TIMEOUT;

                default:
                    return (int)REQUEST_TIMEOUT;
            }
        }

        /// <summary>
        /// Get statuses
        /// </summary>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        protected override byte GetPanelStatus(BasePanelInfo b, bool c)
        {
            switch ((eNetworkStatus)((BaseEntityInfo)Info).wStatus)
            {
                // When the network status is 0 or 4, every panel is reported as in service,
                // whatever its own status.
                case eNetworkStatus.NET_STATUS_ERROR_OFFLINE_0:
                case eNetworkStatus.NET_STATUS_WARNING_OFFLINE_4:
                    return (byte)ePanelStatus.ePanelService;

                default:
                    // When c is true, or the panel is time-down or critical, its own status is
                    // returned unchanged.
                    if (c || ((ePanelStatus)((BaseEntityInfo)b).wStatus == ePanelStatus.ePanelTimeDown ||
                      (ePanelStatus)((BaseEntityInfo)b).wStatus == ePanelStatus.ePanelCritical))
                        return ((BaseEntityInfo)b).wStatus;

                    // A main panel info with a full upload count above zero is reported as in full
                    // upload.
                    if (b is Ac825PanelInfo && ((Ac825PanelInfo)b).iFullUploadNum > 0)
                    {
                        return (byte)ePanelStatus.ePanelInFullUpload;
                    }
                    // Extender status
                    if (b is PanelExt825Info)
                    {
                        // if Extender available
                        switch (
                          (ePanelStatus)
                            ((BaseEntityInfo)GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].Info).wStatus)
                        {
                            // An extender reports upload while the master is on, uploading, in
                            // diagnostic or resetting. For any other master status it falls
                            // through to the lookup below.
                            case ePanelStatus.ePanelOn:
                            case ePanelStatus.ePanelUpload:
                            case ePanelStatus.ePanelDiagnostic:
                            case ePanelStatus.ePanelResetting:
                                return (byte)ePanelStatus.ePanelUpload;
                        }
                    }
                    // The status comes from the panel stored under b.IdHardware, and the
                    // dictionary throws if no such key exists.
                    return ((BaseEntityInfo)GetPanelsById()[(int)b.IdHardware].Info).wStatus;
            }
        }

        protected override void CloseConnection()
        {
            base.CloseConnection();
            try
            {
                // The listener is stopped only while the receive side is connected, and errors are
                // logged, not rethrown.
                if (ReceiveConnected)
                {
                    portListener.StopListen();
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
            }

        }

            #endregion

        internal eACType ToAcType(int byAC825ACType)
        {
            // Codes One to Four map to the four known types, and any other value maps to unknown.
            switch ((AcTypeCode)byAC825ACType)
            {
                case AcTypeCode.One:
                    return eACType.AC_8250_25;
                case AcTypeCode.Two:
                    return eACType.AC_8255_26;
                case AcTypeCode.Three:
                    return eACType.AC_8260_27;
                case AcTypeCode.Four:
                    return eACType.AC_8265_28;
                default:
                    return eACType.AC_Unknown_255;
            }
        }

        internal AcTypeCode ToCommandCode(eACType eAcType)
        {
            // This is the inverse of ToAcType, except that unknown maps to Zero. So a round trip
            // of code Zero gives unknown and then Zero again.
            switch (eAcType)
            {
                case eACType.AC_8250_25:
                    return AcTypeCode.One;
                case eACType.AC_8255_26:
                    return AcTypeCode.Two;
                case eACType.AC_8260_27:
                    return AcTypeCode.Three;
                case eACType.AC_8265_28:
                    return AcTypeCode.Four;
                default:
                    return AcTypeCode.Zero;
            }
        }

        internal void QueuePanelInsert(BasePanelInfo bpInfo, bool isExtender)
        {
            try
            {
              // The insert message is added to the pending list and the pending messages are
              // processed at once, both under syncLock. A failure is logged, not rethrown.
              lock (syncLock)
              {
                RILCommonDebug.DBG(@"InsertPanel: " + Standards.ToString(bpInfo, 0), false);
                GetPendingMessages().Add(new InsertPanelMessage(bpInfo, isExtender));
                ProcessPanelMessages();
              }
            }
            catch (Exception e)
            {
              RILCommonDebug.ErrorLog(e, true);
            }
        }

        #endregion
    }
}
