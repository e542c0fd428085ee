/*
 * Turns requests and commands raised for HLX panels into protocol messages and queues them on the
 * matching HlxNetwork held in hlxNetworks, keyed by panel id. Each panel handler looks the id up
 * first and does nothing when it is unknown, then builds messages that carry the panel's AuthCode
 * and passes them to AddMessage or AddMessages. Any message the queue hands back, or any single
 * message for which AddMessage returns false, is passed at once to OnHlxTimeOutNow, the path a
 * timed-out message takes. Every handler wraps its work in a catch-all that logs through
 * RILCommonDebug, so no exception leaves an event handler. Two handlers use no panel: one forwards
 * watchdog messages to the event hub, the other rereads settings on all networks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


using System.IO;
using System.Net.Sockets;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.RS232Protocol;
using Brarenix.Musketeer.Server.Controllers;
using Brarenix.Musketeer.Server.NetworkEntities;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Server.Messages.RS485Protocol;
using Brarenix.Musketeer.Server.TcpIpReaderLib;
using Brarenix.Musketeer.Server.Messages.VitraxLibProtocol;
using Brarenix.Musketeer.Server.Messages.ProRFProtocol;
using Brarenix.Musketeer.Shared.RILShared.BackupFile;
using Brarenix.Musketeer.Shared.JavaLock;
using Brarenix.Musketeer.Server.Messages.ProTimeSyncMsg;
using System.Net.NetworkInformation;
using Brarenix.Musketeer.Server.Messages.ProPrinterMsg;
using Brarenix.Musketeer.Server.Messages.Universal;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Maps each requested read action onto a request message, keeping the order of e.Actions,
        /// and queues the whole batch with one AddMessages call. An action with no case in the
        /// switch leaves hlxMessageToAdd null and is dropped without any log entry.
        /// </summary>
        private void OnHlxRequest(object sender, HlxRequestEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxRequestEvent id:" + e.HlxId, false, "m_FrmPort_HlxRequestEvent", "FromServiceFrmPort", 2896);

                // An id missing from hlxNetworks is ignored: no message is built and nothing but
                // the debug line above is logged.
                if (this.hlxNetworks.ContainsKey(e.HlxId))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.HlxId];
                    List<BaseHlxMessage> hlxMessages = new List<BaseHlxMessage>();
                    foreach (eHlxActions hlxRequestedAction in e.Actions)
                    {
                        BaseHlxMessage hlxMessageToAdd = null;
                        // The message class is set by this switch, not by the action's name. For
                        // example, eFirmwareVersionGetRequest builds a
                        // PanelInformationRequestMessage, and eUsersInformationGetRequest builds a
                        // PanelTypeInformationRequestMessage.
                        switch (hlxRequestedAction)
                        {
                            case eHlxActions.eFirmwareVersionGetRequest:
                                hlxMessageToAdd = new PanelInformationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.ePanelInformationGetRequest:
                                // Picks the request format from the stored DB version. fDBVersion
                                // 0 gets PanelInformationRequestMessage, as does a PRO16 panel at
                                // any version other than 2.8 (say 3.0). A PRO16 at 2.8, or any
                                // other panel type with a nonzero version, gets
                                // LegacyPanelInformationRequestMessage.
                                if (Hlx.Info.fDBVersion == 0 || (Hlx.Info.eHLXPanelType == eHLXPanelType.PRO16 && Hlx.Info.fDBVersion != 2.8))
                                {
                                    hlxMessageToAdd = new PanelInformationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                }
                                else
                                {
                                    hlxMessageToAdd = new LegacyPanelInformationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                }
                                break;
                            case eHlxActions.eZoneInformationGet:
                                hlxMessageToAdd = new ZoneInformationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.eUsersInformationGetRequest:
                                // The last argument is true only when the stored info is an
                                // HLX40PanelInfo; every other info type passes false.
                                hlxMessageToAdd = new PanelTypeInformationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray(), Hlx.Info is HLX40PanelInfo);
                                break;
                            case eHlxActions.eSecurityConfigurationGetRequest:
                                hlxMessageToAdd = new SecurityConfigurationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.eOutputConfigurationGetRequest:
                                hlxMessageToAdd = new ZonesConfigurationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.eNetworkConfigurationGetRequest:
                                hlxMessageToAdd = new ActivationConfigurationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                            case eHlxActions.eMessageConfigurationGetRequest:
                                hlxMessageToAdd = new MessagesConfigurationRequestMessage(e.HlxId, Hlx.Info.AuthCode.ToArray());
                                break;
                        }
                        if (hlxMessageToAdd != null)
                            hlxMessages.Add(hlxMessageToAdd);
                    }

                    // Each message in the returned array goes straight to OnHlxTimeOutNow. This is
                    // the same treatment a single message gets when AddMessage returns false.
                    BaseHlxMessage[] TimeOutNow = Hlx.AddMessages(hlxMessages.ToArray());

                    foreach (BaseHlxMessage I_hlxMessage in TimeOutNow)
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(I_hlxMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxRequestEvent", "FromServiceFrmPort", 2951);
            }
        }

        /// <summary>
        /// Mirrors OnHlxRequest for download actions, with one difference: the new panel info from
        /// the event replaces the stored one before any message is built.
        /// </summary>
        private void OnHlxUpdate(object sender, HlxUpdateEventArgs e)
        {
			try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxUpdatedEvent desc:" + e.Hlx.tDesc, false, "m_FrmPort_HlxUpdatedEvent", "FromServiceFrmPort", 2959);

                if (this.hlxNetworks.ContainsKey(e.Hlx.ID))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.Hlx.ID];
                    // The replacement comes first, so every download message below reads the new
                    // Info and its AuthCode. It stays in place even if a later step throws.
                    Hlx.Info = e.Hlx;

                    List<BaseHlxMessage> hlxMessages = new List<BaseHlxMessage>();
                    foreach (eHlxActions hlxRequestedAction in e.Actions)
                    {
                        BaseHlxMessage hlxMessageToAdd = null;
                        switch (hlxRequestedAction)
                        {
                            // This case passes e.Hlx itself; the other cases read the stored
                            // Hlx.Info.
                            case eHlxActions.ePanelInformationDownload:
                                hlxMessageToAdd = new PanelInformationDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), e.Hlx);
                                break;
                            case eHlxActions.eAlarmOutputsConfigurationDownload:
                                hlxMessageToAdd = new PanelConfigurationDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), Hlx.Info);
                                break;
                            case eHlxActions.eSecurityCofigurationDownload:
                                // securityInfo is read from the concrete type. An HLX20PanelInfo
                                // is used as it is, and anything else is cast to HLX40PanelInfo.
                                // Any other info type throws InvalidCastException here, which the
                                // catch logs. Because AddMessages has not run yet, no message from
                                // this batch is queued.
                                hlxMessageToAdd = Hlx.Info is HLX20PanelInfo ? new SecurityInfoDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), ((HLX20PanelInfo)Hlx.Info).securityInfo) : new SecurityInfoDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), ((HLX40PanelInfo)Hlx.Info).securityInfo);
                                break;
                            case eHlxActions.eNetworkCofigurationDownload:
                                hlxMessageToAdd = new ZoneConfigurationDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), Hlx.Info);
                                break;
                            case eHlxActions.eUsersInformationDowload:
                                hlxMessageToAdd = new ActivationConfigurationDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), Hlx.Info);
                                break;
                            case eHlxActions.eMessageConfigurationDownload:
                                // This case passes only the messageInfo part of the info, not the
                                // whole Info object.
                                hlxMessageToAdd = new MessagesConfigurationDownloadMessage(e.Hlx.ID, Hlx.Info.AuthCode.ToArray(), Hlx.Info.messageInfo);
                                break;
                        }
                        if (hlxMessageToAdd != null)
                            hlxMessages.Add(hlxMessageToAdd);
                    }

                    // As in OnHlxRequest, the whole batch is queued together and any messages
                    // returned are timed out at once.
                    BaseHlxMessage[] TimeOutNow = Hlx.AddMessages(hlxMessages.ToArray());

                    foreach (BaseHlxMessage I_hlxMessage in TimeOutNow)
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(I_hlxMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxUpdatedEvent", "FromServiceFrmPort", 3005);
            }
        }

        /// <summary>
        /// Hands the baud rate search to the network itself. No message is built or queued here, so
        /// OnHlxTimeOutNow is never involved.
        /// </summary>
        private void OnBaudrateSearchRequested(object sender, DeviceIdEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxBaudRateDiscoverEvent id:" + e.Id, false, "m_FrmPort_HlxBaudRateDiscoverEvent", "FromServiceFrmPort", 3013);

                if (this.hlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.Id];
                    Hlx.StartSearchBaudrate();
                }

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxBaudRateDiscoverEvent", "FromServiceFrmPort", 3022);
            }
        }

        private void OnEventsLogIndexRequested(object sender, DeviceIdEventArgs e)
        {
			try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxEventsLogDownloadEvent id:" + e.Id, false, "m_FrmPort_HlxEventsLogDownloadEvent", "FromServiceFrmPort", 3030);

                if (this.hlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.Id];
                    EventsLogIndexRequestMessage msgEvI = new EventsLogIndexRequestMessage(Hlx.Info.ID, Hlx.Info.AuthCode.ToArray());

                    // A false return sends the message straight to OnHlxTimeOutNow, the same
                    // handling as a message that timed out.
                    if (!Hlx.AddMessage(msgEvI))
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(msgEvI));
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxEventsLogDownloadEvent", "FromServiceFrmPort", 3043);
            }
        }

        private void OnFirmwareUpgradeRequested(object sender, HlxFirmwareUpgradeEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxFirmwareUpgradeEvent id:" + e.Id, false, "m_FrmPort_HlxFirmwareUpgradeEvent", "FromServiceFrmPort", 3051);

                if (this.hlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.Id];
                    byte[] freader = null;
                    // The firmware file is looked up beside the running assembly. If the assembly
                    // sits in directory D and FirmwareFile is "fw.bin", the path becomes D\fw.bin,
                    // joined with a literal backslash.
                    string sPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    string spath = Path.GetDirectoryName(sPath) + "\\" + e.FirmwareFile;

                    if (File.Exists(spath))
                    {
                        freader = File.ReadAllBytes(spath);
                    }

                    // freader stays null only when the file does not exist. The handler then logs
                    // and returns without queuing a message or reporting a timeout. An existing
                    // empty file gives a zero-length array, not null, and still goes on to build a
                    // message.
                    if (freader == null)
                    {
                        RILCommonDebug.DBG("FrmPort_HlxFirmwareUpgradeEvent(FromServiceFrmPort.cs) array is empty", false, "m_FrmPort_HlxFirmwareUpgradeEvent", "FromServiceFrmPort", 3064);
                        return;
                    }

					// The whole file is passed in one buffer, together with e.BlockLength from the
					// event.
					FirmwareUpgradeMessage hlxMessageToAdd = new FirmwareUpgradeMessage(e.Id, Hlx.Info.AuthCode.ToArray(), freader, e.BlockLength);
                    if (!Hlx.AddMessage(hlxMessageToAdd))
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(hlxMessageToAdd));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading the file, such as one thrown when the file is
                // unreadable, end up here and are logged, and no message is queued.
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxFirmwareUpgradeEvent", "FromServiceFrmPort", 3076);
            }
        }

		private void OnHlxSystemStatus(object sender, HlxSystemStatusEventArgs e)
        {
			try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxSystemStatusEvent id:" + e.ID, false, "m_FrmPort_HlxSystemStatusEventHandler", "FromServiceFrmPort", 3084);

                if (this.hlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.ID];
                    // The target time is local DateTime.Now plus e.Timespan. At 10:00 with a
                    // Timespan of 90 minutes the message carries 11:30; a negative Timespan gives
                    // a time in the past.
                    SystemStatusDownloadMessage msgSysSta = new SystemStatusDownloadMessage(e.ID, Hlx.Info.AuthCode.ToArray(), DateTime.Now + e.Timespan);
					if (!Hlx.AddMessage(msgSysSta))
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(msgSysSta));
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxSystemStatusEventHandler", "FromServiceFrmPort", 3097);
            }
        }


		private void OnHlxCommand(object sender, HlxCommandEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxCommandEvent command:" + e.Command + " id:" + e.ID, false, "m_FrmPort_HlxCommandEvent", "FromServiceFrmPort", 3105);

                if (this.hlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.ID];

                    // Only ePanelArmChange is handled; any other command matches no case and the
                    // handler does nothing after the lookup.
                    switch (e.Command)
                    {
                        case eHlxCommands.ePanelArmChange:
                            List<BaseHlxMessage> hlxMessages = new List<BaseHlxMessage>();
                            BaseHlxMessage msgSysSta;
                            // An HLX20 panel gets four status requests, numbered 1, 2, 3 and 4 (i
                            // + 1). Any other panel type gets a single request built without a
                            // number.
                            if (Hlx.Info is HLX20PanelInfo)
                            {
                                for (Int32 i = 0; i < 4; i++)
                                {
                                    msgSysSta = new SystemStatusRequestMessage(e.ID, Hlx.Info.AuthCode.ToArray(), i + 1);
                                    hlxMessages.Add(msgSysSta);
                                }
                            }
                            else
                            {
                                msgSysSta = new SystemStatusRequestMessage(e.ID, Hlx.Info.AuthCode.ToArray());
                                hlxMessages.Add(msgSysSta);
                            }

                            // The requests are queued as one batch, and any the queue returns are
                            // timed out at once, as in the other batch handlers.
                            BaseHlxMessage[] TimeOutNow = Hlx.AddMessages(hlxMessages.ToArray());

                            foreach (BaseHlxMessage I_hlxMessage in TimeOutNow)
                            {
                                OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(I_hlxMessage));
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxCommandEvent", "FromServiceFrmPort", 3138);
            }
        }

        private void OnRemotePcActivation(object sender, HlxRemotePCActivationEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxRemotePCActivationEvent id:" + e.ID + " activationType:" + e.ActivationType + " zoneNumber:" + e.ZoneNumber, false, "m_FrmPort_HlxRemotePCActivationEvent", "FromServiceFrmPort", 3146);

                if (this.hlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.ID];


                    // HLX40 panels get the message without e.PartitionNumber; every other panel
                    // type also passes the partition number.
                    SystemStatusRemotePcActivationMessage HlxRemotePCActivationMessage =
                            Hlx.Info is HLX40PanelInfo ?
                            new SystemStatusRemotePcActivationMessage(e.ID, Hlx.Info.AuthCode.ToArray(), e.ActivationType, e.ZoneNumber) :
                            new SystemStatusRemotePcActivationMessage(e.ID, Hlx.Info.AuthCode.ToArray(), e.ActivationType, e.ZoneNumber, e.PartitionNumber);

                    if (!Hlx.AddMessage(HlxRemotePCActivationMessage))
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(HlxRemotePCActivationMessage));
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxRemotePCActivationEvent", "FromServiceFrmPort", 3159);
            }
        }

        private void OnRestoreDefaultSettings(object sender, HlxRestoreDefaultSettingsEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.HlxRestoreDefaultSettingsEvent id:" + e.ID + " defaultMode:" + e.DefaultMode, false, "m_FrmPort_HlxRestoreDefaultSettingsEvent", "FromServiceFrmPort", 3167);

                if (this.hlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork Hlx = this.hlxNetworks[e.ID];

                    // e.DefaultMode is passed on without being checked here. The message is queued
                    // the same way as the other single-message requests.
                    RestorePanelToDefaultsMessage HlxRestoreDefaultMessage = new RestorePanelToDefaultsMessage(e.ID, Hlx.Info.AuthCode.ToArray(), e.DefaultMode);

                    if (!Hlx.AddMessage(HlxRestoreDefaultMessage))
                    {
                        OnHlxTimeOutNow(Hlx, new TimeOutNowEventArgs(HlxRestoreDefaultMessage));
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_HlxRestoreDefaultSettingsEvent", "FromServiceFrmPort", 3180);
            }
        }

        /// <summary>
        /// Forwards the event to the hub without change. It needs no panel lookup, so it runs the
        /// same whether or not hlxNetworks holds any panel.
        /// </summary>
        private void OnWatchdogMessage(object sender, WatchdogMessageEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.WatchdogMessageEvent id:" + e.MessageType, false, "m_FrmPort_WatchdogMessageEvent", "FromServiceFrmPort", 3188);
                GetEventHub().FireWatchdogMessage(e);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_WatchdogMessageEvent", "FromServiceFrmPort", 3193);
            }
        }

		/// <summary>
		/// Rereads INI settings on every connection from NetworksManager first, then on every HLX
		/// network, and calls ReadConfigFlag last. One catch surrounds all three steps, so an
		/// exception from any network stops the rest of the pass. Networks later in the order, and
		/// the config flag, then keep their old settings.
		/// </summary>
		private void OnSettingsReloadRequested(object sender, EventArgs e)
        {
			try
            {
                RILCommonDebug.DBG("FromServiceFrmPort.ShortcutRefreshSettingsEvent", false, "m_FrmPort_ShortcutRefreshSettingsEvent", "FromServiceFrmPort", 3201);
                foreach (IPanelNetwork network in NetworksManager.Instance.GetConnectionList())
                {
                    network.ReadIniSettings();
                }

                foreach (HlxNetwork Hlx in this.hlxNetworks.Values)
                {
                    Hlx.ReadIniSettings();
                }
                ReadConfigFlag();

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "m_FrmPort_ShortcutRefreshSettingsEvent", "FromServiceFrmPort", 3215);
            }
        }
    }
}
