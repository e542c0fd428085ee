/*
 * Turns panel input changes into global output commands and records what the server sends to and
 * hears from the panels. OnInputStatusChanged picks the panel's applicable input-to-panel links,
 * works out an open or close command for each (with CheckSource for the high/low operations), and
 * hands the output group to the network manager. SendSystemStatus counts networks, panels and Hlx
 * units by status and broadcasts the totals. SaveMessage writes one download-log row per sent
 * command. CameraGranted, AlarmEventHandle, SetFireEvent and GetIsHikVisionRecording tie access
 * and alarm events to camera snapshots, recordings and pooled events. Toggle state is kept on each
 * link object, and the last status send time is kept in dLastStatusSent.
 */
using System;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Bio.Core;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Bio.Data;


using Brarenix.Bio.SDK9000;
using Brarenix.Bio.SDK9000.Network;

using Brarenix.Bio.SDK8000;

using Timer = System.Threading.Timer;
using SendSpecialRequestsMessage = Brarenix.Musketeer.Server.Messages.Protocol825.SendSpecialRequestsMessage;

namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
   partial class MainEngine
   {
      /// <summary>
      /// Runs the whole link pass for a single input change. A link is used only when all of these
      /// hold: its source is an input, its destination is a panel output group, its timezone is
      /// active now, and its source index minus FIRST_INPUT equals the input's IdInOut. For
      /// example, a link with wSource = FIRST_INPUT + 2 reacts to the input whose IdInOut is 2.
      /// Each matching link is handled on its own, so one input change can drive several output
      /// groups.
      /// </summary>
      internal void OnInputStatusChanged(IPanel pnl, InOutInfo input)
      {
         // for all links whith source in     
         foreach (LinksPanelInfo link in pnl.GlobalLinks.Values.Where(link => link.eSourceType == eLinkSorce.eLinkSource_InOut &&
            link.wSource - (int)eLinkSource.FIRST_INPUT == input.IdInOut && // and source is the same
            link.eDestinationType == eLinkDestination.eLinkDest_Panel && // and destination is panel
            TimezoneChecker.Instance.IsTimezoneNow(link.IdTimeZone)))  // and current link is applicable
         {
            // This value stays 0 when no case matches, so the link sends nothing.
            int statusOut = 0; // 0 - no changes, 1 - close, 3 - open
            // This is default(DateTime), and it is passed unchanged to OpenOutputs on every call
            // from here.
            DateTime openTime = new DateTime();
            switch (link.eOperation)
            {
               // The copy operation maps a closed input to an open command and an opened input to
               // a close command. Any other input status, such as shunted, leaves statusOut at 0.
               case eOperationLink.eOperation_CopySatus:
                  {
                     switch (input.wStatus)
                     {
                        case (int)eInOutStatus.eInOutSatus_Closed:
                           statusOut = (int)eOutputStatus.eOutputStatus_Open;
                           break;
                        case (int)eInOutStatus.eInOutSatus_Opened:
                           statusOut = (int)eOutputStatus.eOutputStatus_Close;
                           break;
                     }
                     break;
                  }
               // The negation operation maps the other way round: closed gives close, opened gives
               // open. Other input statuses send nothing.
               case eOperationLink.eOperation_NegationStatus:
                  {
                     switch (input.wStatus)
                     {
                        case (int)eInOutStatus.eInOutSatus_Closed:
                           statusOut = (int)eOutputStatus.eOutputStatus_Close;
                           break;
                        case (int)eInOutStatus.eInOutSatus_Opened:
                           statusOut = (int)eOutputStatus.eOutputStatus_Open;
                           break;
                     }
                     break;
                  }
               // These cases fire only when the input's new status is the one named by the link's
               // eEvent. The check is done in CheckSource.
               case eOperationLink.eOPeration_GlobalOutputHigh: // Source output, destination panel
                  {
                     if (CheckSource(input, link))
                     {
                        statusOut = (int)eOutputStatus.eOutputStatus_Open;// high = Open
                     }
                     break;
                  }
               case eOperationLink.eOperation_GlobalOutputLow:
                  {
                     if (CheckSource(input, link))
                     {
                        statusOut = (int)eOutputStatus.eOutputStatus_Close;// low = Close
                     }
                     break;
                  }
               // Toggle fires on the status that matches the link's event. Each firing sends the
               // opposite of the previous command.
               case eOperationLink.eOperation_GlobalOutputToggle:
                  {
                     if (input.wStatus == (int)eInOutStatus.eInOutSatus_Closed && link.eEvent == eEventType.eEvent_InputClosed ||
                        input.wStatus == (int)eInOutStatus.eInOutSatus_Opened && link.eEvent == eEventType.eEvent_InputOpened ||
                        input.wStatus == (int)eInOutStatus.eInOutSatus_Shunted && link.eEvent == eEventType.eEvent_InputShunted)
                     {
                        // With ToggleClose false, the first matching event sends Open and flips
                        // the flag to true, so the next one sends Close. The flag lives on the
                        // link object in pnl.GlobalLinks, so it carries over between calls.
                        statusOut = link.ToggleClose
                               ? (int)eOutputStatus.eOutputStatus_Close
                               : (int)eOutputStatus.eOutputStatus_Open;// change status on every input change
                        link.ToggleClose = !link.ToggleClose; // toggle between open/close commands
                     }
                     break;
                  }
            } // end switch
            //wDestination is group -> to select all outputs that should be changed for this link
            if (statusOut != 0)
            {
               // wDestination is treated as an output group ID here. The database expands it to
               // the panel outputs that the command is sent to.
               var _outputs = DB.Instance.GetOutputPanelByGroup(link.wDestination);
               _networkManagment.OpenOutputs(_outputs, openTime, statusOut);
            }
         } // end foraech link                
      } // end OnInputStatusChanged     

      /// <summary>
      /// Returns true only when the source is an InOutInfo whose status equals the state named by
      /// the link's event. For example, an eEvent_InputClosed link needs a closed input. Any other
      /// event type returns false, so the high and low operations never fire for non-input events.
      /// </summary>
      private static bool CheckSource(BaseEntityInfo src, LinksPanelInfo link)
      {
         switch (link.eEvent)
         {
            case eEventType.eEvent_InputOpened:
               return src is InOutInfo && src.wStatus == (int)eInOutStatus.eInOutSatus_Opened;
            case eEventType.eEvent_InputClosed:
               return src is InOutInfo && src.wStatus == (int)eInOutStatus.eInOutSatus_Closed;
            case eEventType.eEvent_InputShunted:
               return src is InOutInfo && src.wStatus == (int)eInOutStatus.eInOutSatus_Shunted;
            default:
               return false;
         }// end - case
      } // end CheckSource    

      /// <summary>
      /// Builds three histograms and pushes them to clients together with the download count. Each
      /// array has one slot per member of its status enum. Each entity's status, cast to byte, is
      /// used as the index into its array.
      /// </summary>
      public void SendSystemStatus()
      {
         try
         {
            // The cast-to-index counting works only while status values run from 0 up to the
            // member count minus 1. A larger value throws IndexOutOfRange, which is caught below.
            // In that case nothing is sent and dLastStatusSent keeps its old value.
            int[] nets = new int[Enum.GetValues(typeof(eNetworkStatus)).Length];
            int[] pnls = new int[Enum.GetValues(typeof(ePanelStatus)).Length];
            int[] hlxs = new int[Enum.GetValues(typeof(eHlxStatus)).Length];
            //Update Networks and panels statuses
            var _nets = NetworksManager.Instance.GetNetworks();
            // This tests the length of the local array, not the network collection. It only guards
            // against a null network list.
            if (_nets != null && nets.Count() > 0)
            {
               foreach (IAcNetwork net in _nets)
               {
                  // Panel counts are gathered per network, so panels on networks missing from
                  // GetNetworks are not counted.
                  nets[(byte)net.Info.wStatus]++;
                  foreach (IPanel pnl in net.Panels)
                     pnls[(byte)pnl.BaseInfo.wStatus]++;
               }
            }
            //Update Hlx stats            
            foreach (var hlx in dctHlxNetworks.Values)
               hlxs[(byte)hlx.Info.wStatus]++;
            //Update Dowanload number            

            ServerRemoting.FireSystemStatus(DB.Instance.GetDownloadsNumber(""), nets, pnls, hlxs);

            //temp method trace to log
            RILCommonDebug.DBG("SendSystemStatus nets=" + nets.Sum().ToString() + " pnls=" +
                  pnls.Sum().ToString() + " hlxs=" + hlxs.Sum().ToString());

            // This is set only after FireSystemStatus returns without throwing, so it marks the
            // last broadcast that actually went out.
            dLastStatusSent = DateTime.Now;
         }
         catch (Exception ex)
         {
            RILCommonDebug.ErrorLog(ex);
         }
      } // end SendSystemStatus           

      /// <summary>
      /// Logs each sent command to the download table. Every row carries a localized text and an
      /// English text built from GetEngByName, plus the panel description and ID. Command codes not
      /// listed here write nothing. A failure in any case is logged and swallowed, so the caller
      /// never sees it.
      /// </summary>
      static private void SaveMessage(IPanel pnl, BaseAcProtocolMessage msg, bool success)
      {
         try
         {
            // The command is compared as an int, because the 825-protocol variants share the same
            // handling as the older codes.
            switch ((int)(msg.Command))
            {
               case ((int)AC215Commands.AC_AddUpdateDoor):
                  // This reads msg.Infos[0]. An empty Infos list throws, is caught below, and no
                  // row is written. The timezone and reader cases further down work the same way.
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strDoor + " " + msg.Infos[0].tDesc,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strDoor") + " " + msg.Infos[0].tDesc,
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUserCards):
               case ((int)AC215Commands.AC_AddUserCards825):
                  // One row is written per card info, so a batch of N cards gives N log rows.
                  foreach (BaseEntityInfo info in msg.Infos)
                  {
                     DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strCard + " " + info.tDesc,
                                                                 Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strCard") + " " + info.tDesc,
                                                                 pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  }
                  break;
               case ((int)AC215Commands.AC_AddUpdateInputExtended):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputs,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputs"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateInOutGroup):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strOutputGroups,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strOutputGroups"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdatePanelIOLinks):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strLinks,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strLinks"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateUserPrivilege):
               case ((int)AC215Commands.AC_AddUpdateUserPrivilege825):
                  // A privilege message with no infos is logged as a user deletion. Otherwise one
                  // row is written per user.
                  if (!msg.Infos.Any())
                  {
                     DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strDeleteUser,
                                                                 Strings.GetEngByName("strDownload") + " - " + Strings.GetEngByName("strDeleteUser"),
                                                                 pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  }
                  else
                  {
                     foreach (BaseEntityInfo info in msg.Infos)
                     {
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strUser + " " + info.tDesc,
                                                                    Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strUser") + " " + info.tDesc,
                                                                    pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                     }
                  }
                  break;
               case ((int)AC215Commands.AC_SetPanelAdministration):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanel + " " + Strings.strPassword,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanel") + " " + Strings.GetEngByName("strPassword"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.ACModifyDateCardExpiration):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanelEventFilter,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanelEventFilter"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateAntipassBack):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strAntipassbackForgiveManually,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strAntipassbackForgiveManually"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateHoliday):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strHolidays,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strHolidays"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateManualReaderControl):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strReaderManual,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strReaderManual"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateInOutStatusGroup):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputGroups,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputGroups"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_ReleaseInOutStatus):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputManual,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputManual"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_UpdateSounderManual):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strSounderManual,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strSounderManual"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_SendSpecialRequests):
                  {
                     // Only special requests that reset the panel are logged. A failed cast or any
                     // other request leaves no row.
                     SendSpecialRequestsMessage ssrMsg = msg as SendSpecialRequestsMessage;
                     if (ssrMsg != null && ssrMsg.PanelReset)
                     {
                        DB.Instance.InsertMessageDownload(success, Strings.strResetPanelManual,
                                                                    Strings.GetEngByName("strResetPanelManual"),
                                                                    pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                     }
                     break;
                  }
               case ((int)AC215Commands.AC_AddUpdateTimeZone):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strTimeZone + " " + msg.Infos[0].tDesc,
                                                              Strings.GetEngByName("strDownload") + " " +
                                                              Strings.GetEngByName("strTimeZone") + " " + msg.Infos[0].tDesc,
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdatePanel):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanel,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanel"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_UploadPanelDownloadStatus):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strReader + " " + msg.Infos[0].tDesc,
                                                              Strings.GetEngByName("strDownload") + " " +
                                                              Strings.GetEngByName("strReader") + " " + msg.Infos[0].tDesc,
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
               case ((int)AC215Commands.AC_AddUpdateGlobalAntipassBack):
                  DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strGlobalAntipassback,
                                                              Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strGlobalAntipassbacks"),
                                                              pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                  break;
            }
         }
         catch (Exception ex)
         {
            RILCommonDebug.ErrorLog(ex);
         }
      }// end SaveMessage 
      /// <summary>
      /// Sets the caller's flags when the event's reader has a camera assigned and camera-on-grant
      /// turned on. Option 1 sets createsnap, option 2 sets startrecord, and any other option
      /// changes neither. The flags are only ever set to true here, so any true value the caller
      /// passed in stays true.
      /// </summary>
      private void CameraGranted(EventPanelInfo evnt_pnl, ref bool createsnap, ref bool startrecord)
      {
         try
         {
            if ((evnt_pnl.ReaderInfo != null) && (evnt_pnl.ReaderInfo.iCamera != 0) &&
                 (evnt_pnl.ReaderInfo.bCameraGranted))
            {
               switch (evnt_pnl.ReaderInfo.iCameraOption)
               {
                  case 1:
                     createsnap = true;
                     break;
                  case 2:
                     startrecord = true;
                     break;
               } //end switch
            }
         }
         catch (Exception ex)
         {
            RILCommonDebug.ErrorLog(ex);
         }
      }         

      /// <summary>
      /// Resolves the alarm link for a panel event, then does three things in turn: the optional
      /// camera action, the optional global output link, and the broadcast of the alarm to clients.
      /// If GetAlarmsLinkHandler returns null, the first member access throws into the outer catch,
      /// and no alarm is fired.
      /// </summary>
      private void AlarmEventHandle(IPanel pnl, EventPanelInfo evnt_pnl)
      {
         try
         {
            AlarmInfo alarm = DB.Instance.GetAlarmsLinkHandler(evnt_pnl, "");
            // The event's full name is overwritten with the link's event description before
            // clients see it.
            evnt_pnl.tFullName = alarm.EventInfo.LinksInfo.tEventDesc;
            // The camera step has its own try, so a failed snapshot or recording is logged without
            // stopping the global link and the alarm broadcast below.
            try
            {
               if (alarm.EventInfo.LinksInfo.iCamera > 0)
               {
                  BaseEntityInfo camera = DB.Instance.GetCameraByTypeAndID(alarm.EventInfo.LinksInfo.eCameraType, alarm.EventInfo.LinksInfo.iCamera);
                  switch (alarm.EventInfo.LinksInfo.eCameraPopupOption)
                  {
                     case eCameraPopupOption.eCameraPopupSnapshot:
                        // A snapshot is taken only when the alarm has none yet. CameraId is set
                        // only when CreateSnapshot returned an image, so a failed capture leaves
                        // no camera ID.
                        if (alarm.EventInfo.CameraSnapshot == null)
                        {
                           alarm.EventInfo.CameraSnapshot = CreateSnapshot(evnt_pnl, camera);
                           if (alarm.EventInfo.CameraSnapshot != null)
                              alarm.EventInfo.CameraId = camera.ID;
                        }
                        break;

                     case eCameraPopupOption.eCameraPopupVideoRecording:
                        StartRecording(camera, alarm.EventInfo.LinksInfo.dtVitraxRecording);
                        break;
                  }
               }
            }
            catch (Exception ex)
            {
               RILCommonDebug.ErrorLog(ex);
            }

         // The global output path is taken only for input-to-panel links. A high operation also
         // needs bGlobalOutput, and a low operation also needs bGlobalOutputManual.
         if (alarm.EventInfo.LinksInfo.eSourceType == eLinkSorce.eLinkSource_InOut &&
            alarm.EventInfo.LinksInfo.eDestinationType == eLinkDestination.eLinkDest_Panel &&
            (alarm.EventInfo.LinksInfo.eOperation == eOperationLink.eOperation_GlobalOutputHigh && alarm.EventInfo.LinksInfo.bGlobalOutput ||
            alarm.EventInfo.LinksInfo.eOperation == eOperationLink.eOperation_GlobalOutputLow && alarm.EventInfo.LinksInfo.bGlobalOutputManual)) // if this link is a global output link and its a manual operation
         {
            // This is the absolute gap between the event time and now. For example, an event 5
            // seconds old gives -5 s, which is negated to 5 s.
            TimeSpan td = evnt_pnl.dtEventReal - DateTime.Now;
            if (td.TotalSeconds < 0)
               td = td.Negate();

            // Events older or newer than LINK_PERIOD are still broadcast as alarms, but they do
            // not drive outputs.
            if (td < LINK_PERIOD)
               SendGlobalLink(pnl, alarm.EventInfo.LinksInfo, alarm.EventInfo.LinksInfo.eOperation);
         }        
         ServerRemoting.FireAlarmsEvent(AC215Commands.AC_NewAlarms, alarm);
         }
         catch (Exception ex)
         {
            RILCommonDebug.ErrorLog(ex);
         }
      }// end AlarmEventHandle       

      /// <summary>
      /// Records a start or stop event from a video source for the given camera. It stores the
      /// event in the database and then pools it to clients. iEventType is 1 for start and 2 for
      /// stop. The upload time is the source's timestamp, and the real time is the server clock.
      /// </summary>
      private void SetFireEvent(BaseEntityInfo pCameraInfo,DateTime pDateTime, eEventLocation pEventLoaction, bool start = true)
      {
         // The year check rejects an unset timestamp, such as default(DateTime) with year 1. Such
         // a call only logs an error and stores no event.
         if (pDateTime.Year > 1000)
         {
            BaseEntityInfo fireEvent = new EventPanelInfo
            {
               iEventType = (byte)(start ? 1 : 2),
               CameraId = pCameraInfo.ID,
               tDesc = pCameraInfo.tDesc + " " + ServerRoot.CompanySolution.tSoftwareName + " " + Resources.Strings.strServer,
               iEventSource = (byte)pEventLoaction,
               dtEventUpload = pDateTime,
               dtEventReal = DateTime.Now
            };
            // The event is written before it is pooled, so clients receive an event that is
            // already persisted.
            DB.Instance.InsertEvent((EventPanelInfo)fireEvent);

            ServerRemoting.FirePoolingEvent(AC215Commands.AC_NewEvents, fireEvent);
         }else
         {
            RILCommonDebug.ErrorLog(new Exception(string.Format("Wrong Date of Video Server  - {0} ", pDateTime)));
         }
      }

      /// <summary>
      /// Reports whether the HikVision camera keyed by the event's id is recording. A null
      /// argument, a lookup that throws, or a null camera entry is logged, and the method returns
      /// false, so callers cannot tell "not recording" from "unknown".
      /// </summary>
      public bool GetIsHikVisionRecording(EntityEventArgs evntsArgs)
      {
         bool retVal = false;

         try
         {
            if (evntsArgs == null) throw new NullReferenceException("EntityEventArgs is null");
            // A dictionary indexer throws for a missing id. That exception is caught below like
            // the null cases.
            HikVisionCameraObject hikVisionCamera = dctHikVisionCameras[evntsArgs.id];  
            if (hikVisionCamera == null) throw new NullReferenceException("HiVisionCameraObject is null");
            retVal = hikVisionCamera.Recording;
         }
         catch (Exception ex)
         {
            RILCommonDebug.ErrorLog(ex);
         }

         return retVal;
      }
   } // end class MainEngine
} // end namespace
