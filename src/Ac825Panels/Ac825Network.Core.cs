/*
 * Keeps the dictionary of AC825 panel controllers for one network, keyed by hardware id. AddPanel
 * and UpdatePanel2 create or refresh controllers and set their starting status, and
 * RemovePanelEntity drops them. Deletion requests go through the pending-message queue, which is
 * guarded by syncLock. Changes to the dictionary itself are made under PanelPoolingLock. Most
 * methods are gated by CryptoHelper.IsEnabled: some return when it is true, others run only when
 * it is true. Exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.RILShared;
using ACLib;
using AccessControlNetworks;
using Network;
using PanelEvents;
using Resources;

namespace Ac825Panels
{
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
       #region Misc

       /// <summary>
       /// Builds a controller only for a hardware id not yet in the dictionary, so a duplicate id
       /// is ignored. It hooks up four events and settles the initial status.
       /// </summary>
       private void AddPanel(BasePanelInfo bPanelInfo, bool syncState = false)
       {
           // Returns without action when CryptoHelper.IsEnabled(124) is true.
           if (CryptoHelper.IsEnabled(124)) return;
           try
           {
               RILCommonDebug.DBG("bPanelInfo.IdHardware:" + String.Format("0x{0:X}", bPanelInfo.IdHardware)); 

               if (!GetPanelsById().ContainsKey(bPanelInfo.IdHardware))
               {
                   RILCommonDebug.DBG("adding Panel with tDesc: " + bPanelInfo.tDesc);
                   Ac825PanelController panel = new Ac825PanelController(bPanelInfo, new NetworkInfoGetter<Ac825NetworkInfo>(GetNetworkInfoSource));
                   
                   // An Undefined status is turned into NotSyncronized and the panel is disabled.
                   // The status-changed handler is then invoked with Undefined in its event args.
                   if (panel.Info.wStatus ==(byte)ePanelStatus.Undefined)
                   {
                       panel.Info.wStatus = (byte)ePanelStatus.NotSyncronized;
                       panel.Info.bEnabled = false;
                       OnPanelStatusChanged(panel, new EntityStatusChangedEventArgs((byte)ePanelStatus.Undefined));
                   }

                   // These four handlers are attached before the panel becomes visible in the
                   // dictionary. RemovePanelEntity detaches exactly the same four.
                   panel.PanelFailed += new EventHandler<PanelFailedEventArgs>(OnPanelFailed);
                   panel.PanelFailCanceled += new EventHandler(OnPanelFailureCleared);
                   panel.StatusChanged += new EventHandler<EntityStatusChangedEventArgs>(OnPanelStatusChanged);
                   panel.EnabledChanged += new EventHandler(OnPanelEnableChanged);
                   lock (this.PanelPoolingLock())
                   {
                       RILCommonDebug.DBG("adding Panel to dictionary:" + String.Format("0x{0:X}", bPanelInfo.IdHardware));
                       GetPanelsById().Add(bPanelInfo.IdHardware, panel);
                   }

                   // For a disabled panel, any status other than NotSyncronized becomes Unreached.
                   // A panel just forced to NotSyncronized above therefore keeps that status.
                   if (!panel.Info.bEnabled)
                   {
                       if (panel.Info.wStatus != (byte)ePanelStatus.NotSyncronized)
                       {
                           panel.Info.wStatus = (byte)ePanelStatus.Unreached; //initial status colored grey
                       }
                   }
                   else 
                   {
                       // For an enabled panel, Unreached is replaced by the computed status. Any
                       // other status is overridden only when the computed status is
                       // NoCommunication.
                       if (panel.Info.wStatus == (byte)ePanelStatus.Unreached)
                       {
                           panel.Info.wStatus = GetPanelStatus(panel.Info, false); 
                       }
                       else if (GetPanelStatus(panel.Info, false) == (byte)ePanelStatus.NoCommunication)
                       {
                           panel.Info.wStatus = (byte)ePanelStatus.NoCommunication;  
                       }

                       RILCommonDebug.DBG(panel.Info.tDesc + " status: " + ((ePanelStatus)panel.Info.wStatus).ToString());
                       
                       // A firmware download is queued only on request; UpdatePanel2 always passes
                       // false.
                       if (syncState)
                       {
                           QueueFirmwareDownload(panel);
                       }

                       CheckPanelStatuses();
                   }                  
               }
           }
           catch (Exception ex)
           {
               RILCommonDebug.ErrorLog(ex, true);
           }
       }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(128) is true. The panel is not removed here; a
        /// DeletePanelMessage is appended and ProcessPanelMessages is called while syncLock is
        /// still held.
        /// </summary>
        internal void QueueDeletePanel(int idHardware)
        {
            if (CryptoHelper.IsEnabled(128))
            {
                try
                {
                    lock (syncLock)
                    {
                        RILCommonDebug.DBG("Delete " + idHardware);
                        GetPendingMessages().Add((PanelMessage)new DeletePanelMessage(idHardware));
                        ProcessPanelMessages();
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true);
                }
            }
        }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(132) is true. An unknown id does nothing.
        /// Unsubscribing, removal and the status and download recalculations all happen inside
        /// PanelPoolingLock.
        /// </summary>
        private void RemovePanelEntity(int idHardware)
        {
            if (CryptoHelper.IsEnabled(132))
            {
                try
                {
                    lock (PanelPoolingLock())
                    {
                        if (GetPanelsById().ContainsKey(idHardware))
                        {
                            var panel = GetPanelsById()[idHardware];
                            // Removing a freshly created delegate works because delegates compare
                            // equal when they share target and method.
                            panel.PanelFailed -= new EventHandler<PanelFailedEventArgs>(OnPanelFailed);
                            panel.PanelFailCanceled -= new EventHandler(OnPanelFailureCleared);
                            panel.StatusChanged -= new EventHandler<EntityStatusChangedEventArgs>(OnPanelStatusChanged);
                            panel.EnabledChanged -= new EventHandler(OnPanelEnableChanged);
                            panel.SetFirmwareUpdating(true);
                            GetPanelsById().Remove(idHardware);
                            CheckPanelStatuses();
                            RecalculateDownloadStats();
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
        /// Continues only when CryptoHelper.IsEnabled(136) is false and a stop has been requested.
        /// If the dictionary has no entry for IdHardware825, the indexer throws and the exception
        /// is only logged.
        /// </summary>
        private void Check825ConfigurationMode()
        {
            if (CryptoHelper.IsEnabled(136)) return;
            if (!PanelEventHandler.GetInstance().GetStopRequested()) return;
            try
            {
                var ac825PanelBusy = GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].GetMessagesPending();
                var ac825Configuration = GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].GetSkipCounter();
                configurationModeActive = ServerDatabase.Instance.GetDownloadsExistsByNetwork(Info.ID);

                // Example: downloads exist for this network and the panel has no pending messages,
                // so configuration mode is switched on. If no downloads exist and the panel is
                // busy, it is switched off. Otherwise nothing is sent.
                if (configurationModeActive && (!ac825PanelBusy || ac825Configuration == (byte)targetMode.NormalMode))
                {
                    AddConfigurationModeAC825(true);
                }
                else if (!configurationModeActive && (ac825PanelBusy || ac825Configuration == (byte)targetMode.ConfigurationMode))
                {
                    AddConfigurationModeAC825(false);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(140) is true. It swaps in the new info for a known
        /// panel, or adds an unknown one without a firmware sync.
        /// </summary>
        private void UpdatePanel2(BasePanelInfo bPanelInfo)
        {
            if (CryptoHelper.IsEnabled(140))
            {
                RefreshPanelStatus(bPanelInfo);
                if (GetPanelsById().ContainsKey(bPanelInfo.IdHardware))
                {
                    Ac825PanelController panel = GetPanelsById()[bPanelInfo.IdHardware];
                    int iEventNum = panel.Info.iEventNum;
                    int iFullUploadNum = panel.Info.iFullUploadNum;

                    // The disable hook fires only on an enabled-to-disabled transition, and only
                    // when the current info is an Ac825PanelInfo.
                    if (panel.Info as Ac825PanelInfo != null && panel.Info.bEnabled && !bPanelInfo.bEnabled)
                    {
                        panel.DoSomethingAfterDisable();
                    }


                    // The event and full-upload counters were saved from the old info and are
                    // written onto the incoming object, so they survive the swap. This also
                    // changes the caller's bPanelInfo.
                    panel.Info = bPanelInfo;
                    panel.Info.iEventNum = iEventNum;
                    panel.Info.iFullUploadNum = iFullUploadNum;
                    panel.SetFirmwareData(null);
                }
                else
                {                
                    AddPanel(bPanelInfo, false);
                }
                CheckPanelStatuses();
            }
        }

        /// <summary>
        /// Skipped when CryptoHelper.IsEnabled(144) is true. It logs the buffer slice alongside the
        /// network and panel descriptions.
        /// </summary>
        private void LogProtocolMessage(Ac825ByteBuffer buffer, int offset, int length, int flags)
        {
            if (CryptoHelper.IsEnabled(144)) return;
            try
            {
                RILCommonDebug.DBG("Network " + Info.tDesc + " panel " + GetPanelsById()[(int)Ac825PanelInfo.IdHardware825].BaseInfo.tDesc + ": " + buffer.GetString(offset, length));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        private void RunPollLoop() => PollLoop(GetCancellationSource().Token);

        private Ac825NetworkInfo GetNetworkInfo2() => (Ac825NetworkInfo)Info;

        /// <summary>
        /// AddPanel passes this method to each controller as its NetworkInfoGetter, so every call
        /// reads Info as it is at that moment.
        /// </summary>
        private Ac825NetworkInfo GetNetworkInfoSource() => (Ac825NetworkInfo)Info;

        #endregion

     
    }
}
