/*
 * Event handlers on the server engine that turn requests into work on HLX panels, car-park
 * counters and HikVision cameras. The HLX handlers look up the panel's network in dctHlxNetworks
 * by id and do nothing if the id is missing. They build protocol messages that carry the panel's
 * current auth code and queue them with AddMessage or AddMessages. A message is passed straight to
 * OnHlxTimeoutNow when AddMessage returns false, or when AddMessages hands it back. The other
 * handlers forward watchdog and snapshot events to ServerRemoting, reload INI settings, reset
 * counters, drive cameras and work out a recording time from reader or link settings. Every method
 * catches its own exceptions and logs them through ErrorLog, so no exception reaches the event
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Server.ACDAL;

using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace Brarenix.Musketeer.Server
{
    using Wcf_Service;

    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Replaces the network's stored panel info with the update, then turns each requested
        /// action into one download message. Actions are handled in the order given, and all
        /// resulting messages are queued together as one batch.
        /// </summary>
        private void OnHlxUpdate(object sender, HlxUpdateEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxUpdate " + e.Hlx.tDesc);

                // An update for a panel with no network entry is dropped without a log beyond the
                // debug line above.
                if (dctHlxNetworks.ContainsKey(e.Hlx.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.Hlx.ID];

                    // This must run before the switch, because the messages below read the auth
                    // code and configuration from hlxNetwork.Info, so they carry the updated data.
                    hlxNetwork.Info = e.Hlx;

                    List<BaseHlxMessage> hlxMessagesToSend = new List<BaseHlxMessage>();

                    foreach (eHlxActions action in e.Actions)
                    {
                        BaseHlxMessage message = null;

                        switch (action)
                        {
                            case eHlxActions.DownloadInfo:
                                message = new PanelInformationDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), e.Hlx);
                                break;
                            case eHlxActions.EnrollingDownload:
                                message = new FullEnrollingDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), hlxNetwork.Info);
                                break;
                            case eHlxActions.SecurityInfoDownload:
                                // The security info type depends on the panel model:
                                // HLX20PanelInfo is used directly, and any other info type is cast
                                // to HLX40PanelInfo. A failing cast jumps to the catch before the
                                // batch is queued, so nothing from this update is sent.
                                message = (hlxNetwork.Info is HLX20PanelInfo) ? new SecurityInfoDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), ((HLX20PanelInfo)hlxNetwork.Info).securityInfo)
                                                                              : new SecurityInfoDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), ((HLX40PanelInfo)hlxNetwork.Info).securityInfo);
                                break;
                            case eHlxActions.CommDownload:
                                message = new FullCommunicationDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), hlxNetwork.Info);
                                break;
                            case eHlxActions.AutomationConfig:
                                message = new FullAutomationConfigurationDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), hlxNetwork.Info);
                                break;
                            case eHlxActions.MessagesConfig:
                                message = new MessagesConfigurationDownloadMessage(e.Hlx.ID, hlxNetwork.Info.AuthCode.ToArray(), hlxNetwork.Info.messageInfo);
                                break;
                        }

                        // An action with no case above leaves message null and adds nothing.
                        if (message != null) hlxMessagesToSend.Add(message);
                    }

                    // Each message that AddMessages returns goes through the same immediate
                    // timeout path as a rejected single message.
                    foreach (var message in hlxNetwork.AddMessages(hlxMessagesToSend.ToArray()))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Starts the baud-rate search on the panel's network; an unknown id is ignored.
        /// </summary>
        private void OnStartSearchHlx(object sender, DeviceIdEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnStartSearchHlx " + e.Id.ToString());

                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.Id];

                    hlxNetwork.StartSearchBaudrate();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        
        private void OnStartReceiveEventsHlx(object sender, DeviceIdEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnStartReceiveEventsHlx " + e.Id.ToString());

                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.Id];

                    // Requests the events log index. The panel ID comes from the stored info,
                    // which is the entry found under e.Id.
                    EventsLogIndexRequestMessage message = new EventsLogIndexRequestMessage(hlxNetwork.Info.ID, hlxNetwork.Info.AuthCode.ToArray());
                    // When the queue does not accept the message, it is handed to OnHlxTimeoutNow
                    // at once instead of waiting.
                    if (!hlxNetwork.AddMessage(message))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Loads a firmware image from the Firmware folder beside the server assembly and queues it
        /// as one upgrade message split by e.BlockLength. A missing or out-of-folder file ends the
        /// request with only a debug log.
        /// </summary>
        private void OnStartFirmwareUpgradeHlx(object sender, HlxFirmwareUpgradeEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnStartFirmwareUpgradeHlx " + e.Id.ToString());

                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.Id];

                    byte[] firmwareData = null;
                    string apppath = typeof(MainEngine).Assembly.Location;
                    // The trailing separator makes the prefix check below match only paths inside
                    // the folder, not a sibling such as FirmwareOld.
                    string firmwareFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(apppath), "Firmware") + System.IO.Path.DirectorySeparatorChar);
                    // GetFullPath resolves relative segments. For example, with folder
                    // C:\App\Firmware\, the name "v2.bin" gives C:\App\Firmware\v2.bin and passes,
                    // while "..\cfg.ini" gives C:\App\cfg.ini and fails the check on the next
                    // line.
                    string filepath = System.IO.Path.GetFullPath(firmwareFolder + e.FirmwareFile);
                    if (filepath.StartsWith(firmwareFolder, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(filepath))
                    {
                        firmwareData = System.IO.File.ReadAllBytes(filepath);
                    }
                    // Either a failed folder check or a missing file leaves firmwareData null.
                    if (firmwareData == null)
                    {
                        RILCommonDebug.DBG("Cannot load firmware file, aborted");
                        return;
                    }

                    FullFirmwareUpgradeMessage message = new FullFirmwareUpgradeMessage(e.Id, hlxNetwork.Info.AuthCode.ToArray(), firmwareData, e.BlockLength);
                    if (!hlxNetwork.AddMessage(message))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Sends the panel a status download that sets its clock.
        /// </summary>
        private void OnHlxSystemStatusUpdate(object sender, HlxSystemStatusEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxSystemStatusUpdate " + e.ID.ToString());

                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.ID];

                    // The time sent is the server's local time shifted by e.Timespan. For example,
                    // at 10:00 with a one-hour span, the panel receives 11:00.
                    SystemStatusDownloadMessage message = new SystemStatusDownloadMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), DateTime.Now + e.Timespan);
                    if (!hlxNetwork.AddMessage(message))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Only StatusRequest is handled; any other command value passes through the switch and
        /// queues nothing.
        /// </summary>
        private void OnHlxCommand(object sender, HlxCommandEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxCommand " + e.Command.ToString() + " " + e.ID.ToString());

                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.ID];

                    switch (e.Command)
                    {
                        case eHlxCommands.StatusRequest:
                            {
                                List<BaseHlxMessage> hlxMessagesToSend = new List<BaseHlxMessage>();

                                // An HLX20 panel is polled once per partition, and the loop sends
                                // partition numbers 1 to 4. Any other panel type gets a single
                                // request without a partition argument.
                                if (hlxNetwork.Info is HLX20PanelInfo)
                                {
                                    for (int partition = 0; partition < 4; partition++)
                                    {
                                        SystemStatusRequestMessage message = new SystemStatusRequestMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), partition + 1);
                                        hlxMessagesToSend.Add(message);
                                    }
                                }
                                else 
                                {
                                    SystemStatusRequestMessage message = new SystemStatusRequestMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray());
                                    hlxMessagesToSend.Add(message);
                                }

                                foreach (var message in hlxNetwork.AddMessages(hlxMessagesToSend.ToArray()))
                                {
                                    OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                                }
                            } break;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Sends a remote PC activation for a zone. HLX40 panels get no partition number, while all
        /// other panel types also get e.PartitionNumber.
        /// </summary>
        private void OnHlxRemotePCActivation(object sender, HlxRemotePCActivationEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxRemotePCActivation " + e.ID.ToString() + " " + e.ActivationType.ToString() + " " + e.ZoneNumber.ToString());

                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.ID];

                    SystemStatusRemotePcActivationMessage message = (hlxNetwork.Info is HLX40PanelInfo) ? new SystemStatusRemotePcActivationMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), e.ActivationType, e.ZoneNumber)
                                                                                                        : new SystemStatusRemotePcActivationMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), e.ActivationType, e.ZoneNumber, e.PartitionNumber);
                    if (!hlxNetwork.AddMessage(message))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Queues a restore-to-defaults message with the requested mode for the panel.
        /// </summary>
        private void OnHlxRestoreDefaultSettings(object sender, HlxRestoreDefaultSettingsEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxRestoreDefaultSettings " + e.ID.ToString() + " " + e.DefaultMode.ToString());

                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.ID];

                    RestorePanelToDefaultsMessage message = new RestorePanelToDefaultsMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), e.DefaultMode);
                    if (!hlxNetwork.AddMessage(message))
                    {
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(message));
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        private void OnWatchdogMessage(object sender, WatchdogMessageEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnWatchdogMessage " + args.MessageType.ToString());
                
                // Forwards the watchdog event unchanged to the remoting layer.
                ServerRemoting.FireWatchdogMessage(args);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Reloads INI settings everywhere: first on each access-control network, then on each HLX
        /// network, and last on the engine itself.
        /// </summary>
        private void OnIniSettingsChanged(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnIniSettingsChanged");

                foreach (var acNet in NetworksManager.Instance.GetNetworks())
                {
                    acNet.ReadIniSettings();
                }
                foreach (var hlxNet in dctHlxNetworks.Values)
                {
                    hlxNet.ReadIniSettings();
                }

                ReadIniSettings();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Resets a car-park counter to zero, stores it through DB and sends a full-area message to
        /// the networks. An AccAreaInfo resets the whole area's counter. A UserGroupCarParkingInfo
        /// resets one user group's count inside the area named by iAccessAreaId. Other entity types
        /// and unknown ids are ignored.
        /// </summary>
        private void OnResetCounter(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnResetCounter " + args.ent.tDesc);

                if (args.ent is AccAreaInfo)
                {
                    if (dctCarParkings.ContainsKey(args.ent.ID))
                    {
                        dctCarParkings[args.ent.ID].iCarParkingCurrCounter = 0;
                        DB.Instance.UpdateAccessAreaCounter(dctCarParkings[args.ent.ID]);

                        // The 0 passed here stands for the whole area, next to the group id passed
                        // in the other branch.
                        _networkManagment.SendFullAreaMessage(dctCarParkings[args.ent.ID], 0);
                    }
                }
                else if (args.ent is UserGroupCarParkingInfo)
                {
                    UserGroupCarParkingInfo info = (UserGroupCarParkingInfo)args.ent;

                    if (dctCarParkings.ContainsKey(info.iAccessAreaId))
                    {
                        // The group is matched by ID within that area's list; if no group matches,
                        // nothing is reset or sent.
                        var userGroupCarParking = dctCarParkings[info.iAccessAreaId].UserGroupCarParkings.FirstOrDefault(g => g.ID == info.ID);
                        if (userGroupCarParking != null)
                        {
                            userGroupCarParking.iCarParkingCurrCount = 0;

                            DB.Instance.UpdateUserGroupCarParkingCounter(userGroupCarParking);

                            // The group ID is cast to byte, which keeps only the low 8 bits; for
                            // example, ID 300 is sent as 44.
                            _networkManagment.SendFullAreaMessage(dctCarParkings[info.iAccessAreaId], (byte)info.ID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Handles debug commands. ChangeBaudrate logs each access-control network's status.
        /// </summary>
        private void OnDebugCommand(object sender, DebugCommandEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDebugCommand " + args.Command.ToString() + " " + args.Param?.ToString());

                switch (args.Command)
                {
                    case eDebugCommand.ChangeBaudrate:
                        {
                            // Param must hold a boxed int. A null Param or any other type throws
                            // here, and the exception is logged by the catch.
                            int baudrateIndex = (int)args.Param;
                            foreach (var net in NetworksManager.Instance.GetNetworks())
                            {
                                RILCommonDebug.DBG(args.Command.ToString() + " " + net.GetStatus());
                            }
                        } break;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        
        /// <summary>
        /// Publishes a new camera snapshot together with the event it belongs to.
        /// </summary>
        private void OnSnapshotAdded(object sender, EntityEventArgs args)
        {
            try
            {
                CameraSnapshotsInfo info = (CameraSnapshotsInfo)args.ent;
                RILCommonDebug.DBG("OnSnapshotAdded " + info.tSnapLocation + " " + info.IdEvent.ToString() + " " + info.IdHlxEvent.ToString());

                // A nonzero IdEvent selects an access-control event. Otherwise the snapshot is
                // tied to an HLX event through IdHlxEvent.
                ServerRemoting.FireSnapshotReceived(info.IdEvent != 0 ? new SnapshotReceivedEventArgs(info, DB.Instance.GetEvent(info.IdEvent)) 
                                                                      : new SnapshotReceivedEventArgs(info, DB.Instance.GetHlxEvent(info.IdHlxEvent)));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Returns the camera's Recording flag. It returns false for an unknown camera or when
        /// reading the flag throws.
        /// </summary>
        public bool GetHikVisionRecordState(HikVisionCameraInfo info)
        {
            bool state = false;

            try
            {
                if (dctHikVisionCameras.ContainsKey(info.ID))
                    state = dctHikVisionCameras[info.ID].Recording;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }

            return state;
        }

        /// <summary>
        /// Runs a motion-detect or record command on a known HikVision camera. Unknown cameras and
        /// commands without a case are ignored.
        /// </summary>
        private void OnHikVisionCommand(object sender, HikVisionCommandEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionCommand " + args.Info.tDesc + " " + args.Command.ToString());

                if (dctHikVisionCameras.ContainsKey(args.Info.ID))
                {
                    switch (args.Command)
                    {
                        case eHikVisionCommand.StartMotionDetect:
                            dctHikVisionCameras[args.Info.ID].StartMotionDetect();
                            break;
                        case eHikVisionCommand.StopMotionDetect:
                            dctHikVisionCameras[args.Info.ID].StopMotionDetect();
                            break;
                        case eHikVisionCommand.StartRecord:
                            // Recording starts only on a connected camera. Stop and motion
                            // commands are issued whether or not the camera is connected.
                            if (dctHikVisionCameras[args.Info.ID].IsConnected)
                            {
                                // Recording needs a live view, so a secondary stream is first
                                // opened into DummyPictureBox if none is running yet.
                                if (!dctHikVisionCameras[args.Info.ID].LiveViewStarted)
                                    dctHikVisionCameras[args.Info.ID].StartLiveView(eLiveViewType.Secondary, DummyPictureBox);

                                dctHikVisionCameras[args.Info.ID].StartRecord(VideoEnvironmentSettings.Instance.GetRecordFilePath(args.Info));
                            }
                            break;
                        case eHikVisionCommand.StopRecord:
                            dctHikVisionCameras[args.Info.ID].StopRecord();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// Gives the recording length in milliseconds for the first reader linked to the camera, or
        /// -1. It returns -1 when no reader uses the camera, when a client is connected and the
        /// popup is enabled, or when any step throws.
        /// </summary>
        private int GetCameraRecordingTimeByReader(int cameraId)
        {
            int recordingTime = -1;
            try
            {
                var reader = Brarenix.Musketeer.Server.ACDAL.ReaderDB.Instance.GetReaders().FirstOrDefault(x => x.iCamera == cameraId);
                if (reader == null)
                    return recordingTime;

                // Only the first access record of the reader is read. If the reader has none,
                // FirstOrDefault yields null, the property access throws, and the result stays -1.
                bool bPopupEnabled = Brarenix.Musketeer.Server.ACDAL.ReaderAccessDB.Instance.GetReaderAccessByReader(reader.ID).FirstOrDefault().bPopupEnabled;
                // The length is computed only when no WCF client is connected or the popup is off.
                if (!WCFCommService.AnyClientConnected || !bPopupEnabled)
                {
                    DateTime dateTime = reader.dtVitraxRecording;
                    // Only the minute, second and millisecond parts of the stored time count, and
                    // hours are ignored. For example, 00:01:30.250 gives 30*1000 + 250 + 1*60*1000
                    // = 90250.
                    recordingTime = dateTime.Second * 1000 + dateTime.Millisecond + dateTime.Minute * 60 * 1000;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
            return recordingTime;
        }

        /// <summary>
        /// Works like the reader version, but uses the first link panel tied to the camera. It also
        /// returns -1 when that link is disabled, or when a client is connected and the link's
        /// first alarm record has camera activation set.
        /// </summary>
        private int GetCameraRecordingTimeByLink(int cameraId)
        {
            int recordingTime = -1;
            try
            {
                var linkPanel = Brarenix.Musketeer.Server.ACDAL.LinksPanelDB.Instance.GetLinksPanel().FirstOrDefault(x => x.iCamera == cameraId);
                if (linkPanel == null || !linkPanel.bEnabled)
                    return recordingTime;

                // If the link has no alarm record, FirstOrDefault yields null, the access throws
                // into the catch, and -1 is returned.
                bool bCameraActivation = Brarenix.Musketeer.Server.ACDAL.LinkAlarmPCDB.Instance.GetLinksAlarmPCByLinkId(linkPanel.ID).FirstOrDefault().bCamera;
                if (!WCFCommService.AnyClientConnected || !bCameraActivation)
                {
                    DateTime dateTime = linkPanel.dtVitraxRecording;
                    // Same minute, second and millisecond conversion as above. For example,
                    // 00:00:45.000 gives 45000.
                    recordingTime = dateTime.Second * 1000 + dateTime.Millisecond + dateTime.Minute * 60 * 1000;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
            return recordingTime;
        }
    }
}
