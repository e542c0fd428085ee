/*
 * Partial event handlers that react to car-park resets, camera snapshots, HikVision and Dahua
 * commands, licence-key status changes and ViTrax motion, recording and health-check
 * notifications. Most handlers are gated on a CryptoHelper.IsEnabled check with a handler-specific
 * number: some return early when it is true, others run only when it is true. Their work goes
 * through shared state on the class: the accAreas, hikVisionCameras, dahuaCameras and
 * vitraxServers dictionaries keyed by entity ID. Results are persisted through
 * ServerDatabase.Instance, pushed out through networkEventHandler or GetEventHub(), and any
 * exception is written to the error log instead of reaching the event raiser.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.DahuaCamera;
using ModemSupport;
using Resources;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        #region Car Park Events

        /// <summary>
        /// Resets a car-park counter to zero, persists it and sends an area message; it does
        /// nothing when CryptoHelper.IsEnabled(596) is true.
        /// </summary>
        private void HandleCarParkingReset(object sender, EntityEventArgs e)
        {
            if (CryptoHelper.IsEnabled(596))
                return;
            try
            {
                RILCommonDebug.DBG("Clear AccessArea Counter: " + e.ent.tDesc, false, "CarParkClearMessageHandler", "SystemManager", 3223);
                // Two entity kinds are handled: an AccAreaInfo resets the whole area counter, and
                // a UserGroupCarParkingInfo resets one user group's counter inside its area. Any
                // other entity type, or an ID not present in accAreas, is ignored.
                if (e.ent is AccAreaInfo)
                {
                    //CLear full count for car park
                    if (accAreas.ContainsKey(e.ent.ID))
                    {
                        accAreas[e.ent.ID].iCarParkingCurrCounter = 0;
                        ServerDatabase.Instance.UpdateAccessAreaCounter(accAreas[e.ent.ID]);
                        // The second argument is 0 for a whole-area reset, while a group reset
                        // passes the group entry's ID narrowed to a byte.
                        networkEventHandler.SendAreaMessage(accAreas[e.ent.ID], 0, false);
                    }
                }
                else if (e.ent is UserGroupCarParkingInfo)
                {
                    var userGroupCarParkingInfo = (UserGroupCarParkingInfo)e.ent;
                    if (accAreas.ContainsKey(userGroupCarParkingInfo.iAccessAreaId))
                    {
                        // The group entry is found by user group ID within the area's list; if no
                        // entry matches, nothing is reset or sent.
                        var carPark = accAreas[userGroupCarParkingInfo.iAccessAreaId].UserGroupCarParkings.FirstOrDefault(x => x.iUserGroupId == userGroupCarParkingInfo.iUserGroupId);
                        if (carPark != null)
                        {
                            carPark.iCarParkingCurrCount = 0;
                            // The in-memory count is cleared before it is written, so the database
                            // and the message both carry the zero.
                            ServerDatabase.Instance.UpdateUserGroupCarParkingCounter(carPark);
                            networkEventHandler.SendAreaMessage(accAreas[userGroupCarParkingInfo.iAccessAreaId], (byte)userGroupCarParkingInfo.ID, false);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Catching here keeps a failed reset from propagating back to whoever raised the
                // event.
                RILCommonDebug.ErrorLog(x, true, "CarParkClearMessageHandler", "SystemManager", 3250);
            }
        }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(600) is true, and only the SendGetDataCommands
        /// command does anything: it logs the status of each connection returned by
        /// NetworksManager. Any other command falls through the switch with no effect.
        /// </summary>
        private void HandleDebugCommand(object sender, DebugCommandEventArgs e)
        {
            if (CryptoHelper.IsEnabled(600))
            {
                try
                {
                    RILCommonDebug.DBG("Command:" + e.Command + " Param:" + e.Param, false, "CarParkDebugMessageHandler", "SystemManager", 3258);
                    switch (e.Command)
                    {
                        case eDebugCommand.SendGetDataCommands:
                            int disableCarToAccessIdsIteration = (int)e.Param;
                            foreach (IPanelNetwork network in NetworksManager.Instance.GetConnectionList())
                            {
                                RILCommonDebug.DBG(e.Command.ToString() + ":" + network.GetStatus(), false, "CarParkDebugMessageHandler", "SystemManager", 3265);
                            }
                            break;
                    }
                }
                catch (Exception x)
                {
                    RILCommonDebug.ErrorLog(x, true, "CarParkDebugMessageHandler", "SystemManager", 3272);
                }
            }
        }
        #endregion

        #region Snapshot Received Events

        /// <summary>
        /// Forwards a received camera snapshot to hub clients together with the event it belongs
        /// to; skipped when CryptoHelper.IsEnabled(604) is true.
        /// </summary>
        private void HandleSnapshotReceived(object sender, EntityEventArgs e)
        {
            if (CryptoHelper.IsEnabled(604))
                return;
            try
            {
                // The cast throws an InvalidCastException for any other entity type, and that
                // exception is caught and logged below.
                CameraSnapshotsInfo camSS = (CameraSnapshotsInfo)e.ent;
                RILCommonDebug.DBG("Snapshot Received:" + camSS.tSnapLocation + ": ID:" + camSS.IdEvent + ": HLXID:" + camSS.IdHlxEvent, false, "SnapshotReceivedMessageHandler", "SystemManager", 3281);
                //Get the event associated with this snapshot and fire an event
                GetEventHub().FireSnapshotReceived(camSS.IdEvent != 0 ? new SnapshotReceivedEventArgs(camSS, ServerDatabase.Instance.GetEvent(camSS.IdEvent)) : new SnapshotReceivedEventArgs(camSS, ServerDatabase.Instance.GetHlxEvent(camSS.IdHlxEvent)));
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "SnapshotReceivedMessageHandler", "SystemManager", 3286);
            }
        }

        #endregion

        #region HikVision Commands

        /// <summary>
        /// Returns false when the camera's ID is not in hikVisionCameras or when reading the
        /// Recording flag throws; otherwise it returns that flag.
        /// </summary>
        public bool IsHikVisionRecording(HikVisionCameraInfo camInfo)
        {
            bool recordingStarted = false;
            try
            {
                if (hikVisionCameras.ContainsKey(camInfo.ID))
                    recordingStarted = hikVisionCameras[camInfo.ID].Recording;
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "IsHikVisionWasStartedRecording", "SystemManager", 3301);
            }
            return recordingStarted;
        }

        /// <summary>
        /// Dispatches a HikVision command to the registered camera object, only when
        /// CryptoHelper.IsEnabled(608) is true and the camera's ID is in hikVisionCameras.
        /// </summary>
        private void HandleHikVisionCommand(object sender, HikVisionCommandEventArgs e)
        {
            if (CryptoHelper.IsEnabled(608))
            {
                try
                {
                    RILCommonDebug.DBG("HikVision Command:" + e.Info.tDesc + "Command:" + e.Command, false, "HikVisionCommandMessageHandler", "SystemManager", 3311);
                    if (hikVisionCameras.ContainsKey(e.Info.ID))
                    {
                        switch (e.Command)
                        {
                            case eHikVisionCommand.MotionDetectStart:
                                hikVisionCameras[e.Info.ID].StartMotionDetect();
                                break;

                            case eHikVisionCommand.MotionDetectStop:
                                hikVisionCameras[e.Info.ID].StopMotionDetect();
                                break;

                            case eHikVisionCommand.StandAloneRecordingStart:
                                // Standalone recording starts only on a connected camera. Live
                                // view is started first if it is not already running, then
                                // recording goes to the path VideoEnvironmentSettings gives for
                                // this camera.
                                if (hikVisionCameras[e.Info.ID].IsConnected)
                                {
                                    //start preview
                                    if (!hikVisionCameras[e.Info.ID].LiveViewStarted)
                                        hikVisionCameras[e.Info.ID].StartLiveView(eLiveViewType.LiveView, GetPreviewBox());

                                    //start recording
                                    hikVisionCameras[e.Info.ID].StartRecord(VideoEnvironmentSettings.Instance.GetRecordFilePath(e.Info));
                                }
                                break;

                            case eHikVisionCommand.StandAloneRecordingStop:
                                // Stop is sent without the connection check that start uses.
                                hikVisionCameras[e.Info.ID].StopRecord();
                                break;
                        }
                    }
                }
                catch (Exception x)
                {
                    RILCommonDebug.ErrorLog(x, true, "HikVisionCommandMessageHandler", "SystemManager", 3341);
                }
            }
        }
        #endregion

        #region Standalone Recording Status Events

        /// <summary>
        /// Runs without any CryptoHelper gate and passes the entity to hub clients under the
        /// Msg_CameraMonitoringStandalone command.
        /// </summary>
        private void HandlePoolingEvent(object sender, EntityEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("VitraxStatusStandaloneMessageHandler", false, "VitraxStatusStandaloneMessageHandler", "SystemManager", 3355);
                //Send to registered clients
                GetEventHub().FirePoolingEvent(AC215Commands.Msg_CameraMonitoringStandalone, e.ent);
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "VitraxStatusStandaloneMessageHandler", "SystemManager", 3360);
            }
        }

        #endregion

        #region Dahua Commands
        /// <summary>
        /// Dispatches a Dahua command to the registered camera; skipped when
        /// CryptoHelper.IsEnabled(612) is true, and ignored when the camera ID is not in
        /// dahuaCameras.
        /// </summary>
        private void HandleDahuaCommand(object sender, DahuaCommandEventArgs e)
        {
            if (CryptoHelper.IsEnabled(612))
                return;
            try
            {
                RILCommonDebug.DBG("Dahua Command:" + e.Info.tDesc + "Command:" + e.Command, false, "DahuaCommandMessageHandler", "SystemManager", 3368);
                if (dahuaCameras.ContainsKey(e.Info.ID))
                {
                    // The stored camera Info is replaced with the command's Info before the
                    // switch, so the stop branch logs the event with the updated data.
                    dahuaCameras[e.Info.ID].Info = e.Info;
                    switch (e.Command)
                    {
                        case eDahuaCommand.MotionDetectStart:
                            dahuaCameras[e.Info.ID].StartMotionDetection();
                            break;

                        case eDahuaCommand.MotionDetectStop:
                            dahuaCameras[e.Info.ID].StopMotionDetection();
                            break;
                        case eDahuaCommand.StandAloneRecodingStart:
                            // The duration is passed as DEFAULT_DATE plus the requested span; for
                            // example, a five-minute duration becomes DEFAULT_DATE advanced by
                            // five minutes.
                            StartCameraRecording(e.Info, BaseEntityInfo.DEFAULT_DATE.Add(e.RecordingDuration));
                            break;
                        case eDahuaCommand.StandAloneRecodingStop:
                            // Stopping requires both an initialised DahuaNetClient and a connected
                            // camera. The stop event is then recorded with the camera's own clock
                            // time from GetDateTime, not the server's.
                            if (DahuaNetClient.Instance.IsInit && dahuaCameras[e.Info.ID].IsConnected)
                            {
                                dahuaCameras[e.Info.ID].StopRecording(false);
                                RecordCameraEvent(dahuaCameras[e.Info.ID].Info, dahuaCameras[e.Info.ID].GetDateTime(), eEventLocation.Dahua_StandAloneRecording, false);
                            }
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "DahuaCommandMessageHandler", "SystemManager", 3395);
            }
        }
        #endregion

        #region Hasp Notification Events

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(616) is true: it stores a licence-key message and
        /// then forwards the same arguments to hub clients.
        /// </summary>
        private void HandleHaspStatusChanged(object sender, HaspStatusEventArgs e)
        {
            if (CryptoHelper.IsEnabled(616))
            {
                try
                {
                    RILCommonDebug.DBG("Hasp Status:" + e.HaspExists.ToString(), false, "HaspStatusChangedMessageHandler", "SystemManager", 3404);
                    // HaspExists true picks the inserted message, and false picks the not-inserted
                    // one.
                    string strMsgName = e.HaspExists ? Strings.strHASPInserted : Strings.strLicenseKeyNotInserted;
                    // Both the localised text and its English form are stored, with
                    // CurrentDateTime used for both date fields.
                    ServerDatabase.Instance.InsertMessageForm(strMsgName, Strings.GetEngByName(strMsgName), CurrentDateTime, CurrentDateTime, string.Empty, string.Empty, eMessageStatus.UnknownType);

                    GetEventHub().FireHaspStatusChanged(e);
                }
                catch (Exception x)
                {
                    RILCommonDebug.ErrorLog(x, true, "HaspStatusChangedMessageHandler", "SystemManager", 3411);
                }
            }
        }

        #endregion

        #region ViTrax Events

        /// <summary>
        /// The three health-check log handlers only write the server's description; a sender that
        /// is not a VitraxServerObject makes the cast throw, and that exception goes to the error
        /// log.
        /// </summary>
        private void LogVitraxServerEvent(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("HealthCheckStartMessageHandler:" + ((VitraxServerObject)sender).Info.tDesc, false, "HealthCheckStartMessageHandler", "SystemManager", 3423);
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "HealthCheckStartMessageHandler", "SystemManager", 3427);
            }
        }

        private void LogVitraxServerStatus(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("HealthCheckStopMessageHandler:" + ((VitraxServerObject)sender).Info.tDesc, false, "HealthCheckStopMessageHandler", "SystemManager", 3437);
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "HealthCheckStopMessageHandler", "SystemManager", 3441);
            }
        }

        /// <summary>
        /// Turns a ViTrax motion change into a stored panel event, optionally takes a snapshot and
        /// fires it to hub clients; skipped when CryptoHelper.IsEnabled(620) is true.
        /// </summary>
        private void HandleVitraxMotionStatus(object sender, MotionStatusEventArgs e)
        {
            if (CryptoHelper.IsEnabled(620))
                return;
            try
            {
                var viTrax = (VitraxServerObject)sender;
                RILCommonDebug.DBG("MotionStatusMessageHandler:" + e.Camera.tCameraIdent + ":" + e.Motion.ToString(), false, "MotionStatusMessageHandler", "SystemManager", 3452);
                // Motion true maps to VitraxMotionStart and false to VitraxMotionStop. The upload
                // time comes from the ViTrax server clock, while the real time is the local
                // DateTime.Now.
                var motionEvent = new EventPanelInfo()

                {
                    IdPanel = e.Camera.PanelId,
                    IdNetwork = e.Camera.NetworkId,
                    iEventType = (byte)(e.Motion ? eHLXEventType.VitraxMotionStart : eHLXEventType.VitraxMotionStop),
                    iEventSource = e.Camera.GetEventSource(),
                    tDesc = e.Camera.tDesc,
                    CameraId = e.Camera.ID,
                    dtEventUpload = viTrax.ServerTime,
                    dtEventReal = DateTime.Now
                };

                // A null result from the database becomes an empty array, so Any below and the
                // clients always receive a non-null options array.
                var camOptions = ServerDatabase.Instance.GetCameraOptionsByCamera(e.Camera.ID, eCameraType.VitraxCamera) ?? new CameraOptionsInfo[0];
                var isAnyPopupMotion = camOptions.Any(opt => opt.bPopupMotion && !opt.bLiveVideo); //Show only in recording view or not view type

                //save to db
                motionEvent = ServerDatabase.Instance.InsertEvent(motionEvent);

                CameraSnapshotsInfo snapShotInfo = null;

                // A snapshot is taken when the camera itself asks for motion snapshots or when any
                // option wants a motion popup; otherwise null is sent to clients.
                if (e.Camera.bMotionSnapshot | isAnyPopupMotion)
                {
                    snapShotInfo = TakeCameraSnapshot(motionEvent, e.Camera); //snapshot for motion detection for e.Info (camera)
                }

                //Fire to registered clients 
                GetEventHub().FireMotionStatus(new MotionStatusReceivedEventArgs(e.Camera, e.Motion, camOptions, motionEvent, snapShotInfo));
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "MotionStatusMessageHandler", "SystemManager", 3486);
            }
        }

        private void LogVitraxServerUpdate(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("HealthCheckComplitMessageHandler:" + ((VitraxServerObject)sender).Info.tDesc, false, "HealthCheckComplitMessageHandler", "SystemManager", 3496);
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "HealthCheckComplitMessageHandler", "SystemManager", 3500);
            }
        }

        /// <summary>
        /// Persists a ViTrax camera's record state, updates the panel's flags, stores a start or
        /// stop event and fires it to hub clients; skipped when CryptoHelper.IsEnabled(624) is
        /// true.
        /// </summary>
        private void HandleVitraxRecordStatus(object sender, RecordStatusEventArgs e)
        {
            if (CryptoHelper.IsEnabled(624))
                return;
            try
            {
                RILCommonDebug.DBG("RecordStatusMessageHandler:" + e.Camera.tCameraIdent + ":" + e.Recording.ToString(), false, "RecordStatusMessageHandler", "SystemManager", 3510);
                ServerDatabase.Instance.UpdateCameraViTrax(e.Camera);
                // These options are passed to clients as returned, without the empty-array
                // fallback that the motion handler applies.
                var camOptions = ServerDatabase.Instance.GetCameraOptionsByCamera(e.Camera.ID, eCameraType.VitraxCamera);
                VitraxServerObject serverObject = null;
                if (vitraxServers.ContainsKey(e.Camera.ServerVitraxId))
                {
                    serverObject = vitraxServers[e.Camera.ServerVitraxId];
                    // The server object's cached LastRecordStatus for this camera is updated only
                    // when the event was raised by ServerDatabase and the server object knows the
                    // camera's identifier.
                    if (sender is ServerDatabase && serverObject[e.Camera.tCameraIdent] != null)
                    {
                        serverObject[e.Camera.tCameraIdent].LastRecordStatus = e.Recording;
                    }
                }

                //Update the Record Status for Panel State
                if (NetworksManager.Instance.IsNetworkIdValid(e.Camera.NetworkId))
                {
                    // The connection's indexer is looked up by panel ID, and only a result that is
                    // a Panel gets its flags changed.
                    var panelItem = NetworksManager.Instance.FindConnection(e.Camera.NetworkId)[e.Camera.PanelId];
                    if (panelItem is Panel)
                    {
                        var thisPanel = (Panel)panelItem;
                        // Channel-B cameras pass the recording state to SetMessagesRefreshNeeded,
                        // while other cameras pass it to SetStatusReported.
                        if (e.Camera.bChanelB)
                            thisPanel.SetMessagesRefreshNeeded(e.Recording);
                        else
                            thisPanel.SetStatusReported(e.Recording);
                    }
                }

                // The description is the camera description, the delimiter, then either the
                // CompName or, when CompName equals String.Empty, the software name, the delimiter
                // and the server string. For example, camera "Gate" with an empty CompName gives
                // "Gate" + delimiter + software name + delimiter + server text.
                var recordEvent = new EventPanelInfo()
                {
                    iEventType = (byte)(e.Recording ? eHLXEventType.VitraxRecStart : eHLXEventType.VitraxRecStop),
                    CameraId = e.Camera.ID,
                    tDesc = e.Camera.tDesc + CDefinitions.TITLE_DELIMITER + ((e.CompName == String.Empty) ? ServerRoot.CompanySolution.tSoftwareName + CDefinitions.TITLE_DELIMITER + Strings.strServer : e.CompName),
                    IdPanel = e.Camera.PanelId,
                    IdNetwork = e.Camera.NetworkId,
                    iEventSource = e.Camera.GetEventSource(),
                    dtEventUpload = (serverObject != null && serverObject.Connected) ? serverObject.ServerTime : EventPanelInfo.UNKNOWN_DATE,
                    dtEventReal = e.Real,
                };

                //save to db
                recordEvent = ServerDatabase.Instance.InsertEvent(recordEvent);

                //Fire to registered clients
                GetEventHub().FireRecordStatus(new RecordStatusReceivedEventArgs(e.Camera, e.Recording, camOptions, recordEvent));
            }
            catch (Exception x)
            {
                RILCommonDebug.ErrorLog(x, true, "RecordStatusMessageHandler", "SystemManager", 3563);
            }
        }
        #endregion
    }
}
