/*
 * Decides, before messages go out, whether the main AC825 panel should be told to enter or leave
 * configuration mode, based on whether the database holds downloads for this network. It also
 * refreshes a panel's info object while carrying its event and full-upload counters over, and
 * routes text log records sent by the panel to the debug log and the messages table. The
 * configuration-mode and log paths both use the dctPanels entry keyed by
 * Ac825PanelInfo.IdHardware825, and they log their exceptions instead of throwing them.
 */
#region Usings
using System;
using System.Text;
using System.Net.Sockets;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages;
using System.Xml.Serialization;
using Brarenix.Musketeer.Server.ACDAL;
using Metrics;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System.Collections.Concurrent;
using Microsoft.VisualBasic;
using System.Windows.Forms;
#endregion



namespace Brarenix.Musketeer.Server
{
    sealed partial class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, BasePanelInfo,
                                               Ac825ByteBuffer>
    {
        #region Methods
        /// <summary>
        /// Does nothing unless the engine has configuration mode enabled. Otherwise it stores in
        /// hasDownloadMessage whether downloads exist for this network. It asks the panel to enter
        /// the mode when downloads wait but the panel is out of it or reports Closed, and to leave
        /// it when nothing waits but the panel is in it or reports Openned. Any other combination
        /// queues nothing.
        /// </summary>
        private void ConfiguratinModeBeforeSendMessages()
        {
            if (!MainEngine.Instance.ConfigurationModeEnable)
            {
                return;
            }

            try
            {
                bool configurationMode = dctPanels[Ac825PanelInfo.IdHardware825].ConfigurationMode;
                int panelStatus = dctPanels[Ac825PanelInfo.IdHardware825].ConfigurationModePanelStatus;

                hasDownloadMessage = DB.Instance.GetDownloadsExistsByNetwork(Info.ID);

                if (hasDownloadMessage && (!configurationMode || panelStatus == (int)ConfigurationModeState.Closed))
                {
                    AddConfigurationModeAC825(true);
                } else if (!hasDownloadMessage && (configurationMode || panelStatus == (int)ConfigurationModeState.Openned))
                {
                    AddConfigurationModeAC825(false);
                }

            } catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        

        /// <summary>
        /// Unknown hardware ids are inserted as new panels and known ones get the incoming info
        /// object; CheckPanelStatuses runs afterwards in both cases.
        /// </summary>
        private void DoUpdatePanel(BasePanelInfo info)
        {
            CorrectPanelInfo(info);
            if (dctPanels.ContainsKey(info.IdHardware))
            {
                Ac825Panel cp = dctPanels[info.IdHardware];
                int oldEventNum = cp.Info.iEventNum;
                int oldFullUploadNum = cp.Info.iFullUploadNum;

                // This check reads the old info before it is replaced: a main panel going from
                // enabled to disabled has its queued configuration-mode commands dropped.
                if (cp.Info is Ac825PanelInfo && cp.Info.bEnabled && !info.bEnabled) {
                    cp.DeleteConfigurationModeAC825Message();
                }

                cp.Info = info;
                // The counters captured above are written back, so the panel keeps its own event
                // and full-upload numbers whatever the incoming info holds.
                cp.Info.iEventNum = oldEventNum;
                cp.Info.iFullUploadNum = oldFullUploadNum;
                // With no last saved status, NeedSaveStatus returns true for the next status
                // received.
                cp.LastSavedStatus = null;
                cp.NackCount = 0;

            } else {
                DoInsertPanel(info,false);
            }

            CheckPanelStatuses();
        }

        private void SendLogMessageFromPanelHandling(Ac825ByteBuffer buff, int datapos, int size)
        {
            try {
                // The payload holds destination flags at datapos, severity at datapos + 1, then
                // size - 2 bytes of text with NUL and 0x01 to 0x03 trimmed from both ends; for
                // size 10 the text is 8 bytes starting at datapos + 2.
                eEmbeddedLogDestination destination = (eEmbeddedLogDestination)buff[datapos];
                eEmbeddedLogSeverity severity = (eEmbeddedLogSeverity)buff[datapos + 1];
                BasePanelInfo bpi = dctPanels[Ac825PanelInfo.IdHardware825].Info;
                string text = buff.GetString(datapos + 2, size - 2).Trim(new Char[] { '\0', '\x01', '\x02', '\x03' });

                // The destination is a flag set, so one record can go to both the debug output and
                // the messages table.
                if (destination.HasFlag(eEmbeddedLogDestination.DebugUtility)) {
                    RILCommonDebug.DBG(string.Format("{0} {1} | Network {2}, Panel {3}, {4}", "SendLogMessage", severity, Info.tDesc, bpi.tDesc, text));
                }

                if (destination.HasFlag(eEmbeddedLogDestination.MessagesTable)) {
                    MessagesDB.Instance.InsertMessageForm(Strings.strSendLogMessage, Strings.GetEngByName("strSendLogMessage"),
                                                                  Strings.strPanel, Strings.GetEngByName("strPanel"),
                                                                  bpi.tDesc, 
                                                                  bpi.tDesc, bpi.IdHardware, string.Empty, 0, 
                                                                  Info.tDesc, text, text);
                }
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion Methods

        #region Properties
        private Ac825NetworkInfo Ac825NetInfo => (Ac825NetworkInfo)Info;

        private Ac825NetworkInfo Ac825Info => (Ac825NetworkInfo)Info;
        #endregion Properties
    }
}
