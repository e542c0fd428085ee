/*
 * Turns panel alarms, camera motion and panel record-output data into camera snapshots,
 * recordings, stored events and hub notifications, and works out the server status. An alarm first
 * gets its link settings from the database; these decide whether to take a snapshot, start a
 * recording or fire an input link. Snapshots and recordings are sent to the Vitrax server,
 * HikVision or Dahua camera object held in this handler's dictionaries, then written back as
 * events and snapshot records. The status methods read the network and Hlx connection lists.
 * Almost every method checks IsDisposed first and logs exceptions instead of throwing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System.Timers;
using Brarenix.Musketeer.Server.Server_State;
using System.Reflection;
using System.Management;
using System.Runtime.CompilerServices;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.VitraxLib;
using System.Collections.Concurrent;
using Brarenix.Musketeer.Shared.DahuaCamera;
using ModemSupport;
using PanelProtocol;
using Panel = Brarenix.Musketeer.Server.Panel;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Gives HikVision live view a picture box to draw into; recording needs live view running
        /// first.
        /// </summary>
        private PictureBox GetPreviewBox() => previewPictureBox;

        #region Server Status Del
        /// <summary>
        /// Fills in the alarm's description from its link settings, runs the camera action for that
        /// link, and then fires the alarm on the event hub. The camera step has its own try block,
        /// so a camera failure is only logged and the alarm is still published.
        /// </summary>
        private void ProcessPanelAlarm(IPanel panel, EventPanelInfo panelEvent)
        {
            if (!this.IsDisposed)
            {
                try
                {
                    // The link handler returned here carries every setting used below:
                    // description, camera type and ID, popup option, and link source, destination
                    // and operation.
                    AlarmInfo alarm = ServerDatabase.Instance.GetAlarmsLinkHandler(panelEvent, string.Empty);
                    panelEvent.tFullName = alarm.EventInfo.LinksInfo.tEventDesc;
                    try
                    {
                        // A camera ID of zero or less means no camera is linked, so the snapshot
                        // and recording options are skipped.
                        if (alarm.EventInfo.LinksInfo.iCamera > 0)
                        {
                            BaseEntityInfo camera = ServerDatabase.Instance.GetCameraByTypeAndID(alarm.EventInfo.LinksInfo.eCameraType, alarm.EventInfo.LinksInfo.iCamera);
                            switch (alarm.EventInfo.LinksInfo.eCameraPopupOption)
                            {
                                case eCameraPopupOption.SnapShotNow:
                                    // The snapshot is taken only if the alarm has none yet.
                                    // CameraId is set only when a snapshot came back, so it never
                                    // points at a camera that failed.
                                    if (alarm.EventInfo.CameraSnapshot == null)
                                    {
                                        alarm.EventInfo.CameraSnapshot = TakeCameraSnapshot(panelEvent, camera);
                                        if (alarm.EventInfo.CameraSnapshot != null)
                                        {
                                            alarm.EventInfo.CameraId = camera.ID;
                                        }
                                    }
                                    break;

                                case eCameraPopupOption.RecordVideo10Sec: // Start Record 10 Sec
                                    // The link's dtVitraxRecording time is passed as the recording
                                    // length. For Dahua only its minute and second parts are used.
                                    StartCameraRecording(camera, alarm.EventInfo.LinksInfo.dtVitraxRecording);
                                    break;
                            }
                        }
                    }
                    catch (Exception excep01)
                    {
                        RILCommonDebug.ErrorLog(excep01);
                    }

                    // Only an alarm-port-to-relay link whose operation is ClosePC with the global
                    // output flag, or ClosePCManual with the manual global output flag, drives the
                    // input link.
                    if (alarm.EventInfo.LinksInfo.eSourceType == eLinkSorce.AlarmPort && alarm.EventInfo.LinksInfo.eDestinationType == eLinkDest.Relay && ((alarm.EventInfo.LinksInfo.eOperation == eOperationLink.ClosePC &&
                                                                                                                                                                                                  alarm.EventInfo.LinksInfo.bGlobalOutput) ||
                                                                                                                                                                                                 (alarm.EventInfo.LinksInfo.eOperation == eOperationLink.ClosePCManual &&
                                                                                                                                                                                                  alarm.EventInfo.LinksInfo.bGlobalOutputManual)))
                    {
                        // Takes the absolute gap between the event's real time and now, so events
                        // stamped slightly ahead of the clock count the same as past ones. For
                        // example, an event 5 seconds old gives -5 s, which is negated to 5 s
                        // before being compared with realTimeWindow.
                        TimeSpan diff = panelEvent.dtEventReal - DateTime.Now;
                        if (diff.TotalSeconds < 0)
                            diff = diff.Negate();
                        // Old events, such as ones replayed from the panel's buffer, are still
                        // published but do not operate outputs again.
                        if (diff < realTimeWindow)
                            ProcessFireInputLink(panel, alarm.EventInfo.LinksInfo, alarm.EventInfo.LinksInfo.eOperation);
                    }

                    GetEventHub().FireAlarmsEvent(AC215Commands.ACGetEvents, alarm);
                }
                catch (Exception excep03)
                {
                    RILCommonDebug.ErrorLog(excep03);
                }
            }
        }

        /// <summary>
        /// Stores a recording start or stop event for a camera and pushes it to pooling listeners.
        /// cameraTime is the camera's own clock and goes into dtEventUpload; the server's time goes
        /// into dtEventReal.
        /// </summary>
        private void RecordCameraEvent(BaseEntityInfo camera, DateTime cameraTime, eEventLocation location, bool bStart = true)
        {
            if (!this.IsDisposed)
            {
                // A year of 1000 or less is treated as the camera failing to report its time. The
                // event is then dropped and an error is logged.
                if (cameraTime.Year > 1000)
                {
                    // Event type 1 marks a recording start and 2 a stop. The source byte is the
                    // camera's location enum.
                    EventPanelInfo newEvent = new EventPanelInfo()
                    {
                        iEventType = bStart ? (byte)1 : (byte)2,
                        CameraId = camera.ID,
                        tDesc = camera.tDesc + ":" + ServerRoot.CompanySolution.tSoftwareName + ":" + Strings.strServer,
                        iEventSource = (byte)location,
                        dtEventUpload = cameraTime,
                        dtEventReal = DateTime.Now,
                    };
                    ServerDatabase.Instance.InsertEvent(newEvent);
                    GetEventHub().FirePoolingEvent(AC215Commands.ACGetEvents, newEvent);
                }
                else
                {
                    RILCommonDebug.ErrorLog(new Exception(string.Format("Camera returned an invalid date: {0}", cameraTime)));
                }
            }
        }

        /// <summary>
        /// Returns false on any failure, such as null args or a lookup failure. The cause is
        /// logged, not thrown.
        /// </summary>
        public bool IsHikVisionRecording(EntityEventArgs args)
        {
            bool recording = false;
            try
            {
                if (args == null)
                    throw new NullReferenceException("Entity event args are null");
                HikVisionCameraObject hikObj = hikVisionCameras[args.id];
                if (hikObj == null)
                    throw new NullReferenceException("HikVision camera object is null");
                recording = hikObj.Recording;
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
            }

            return recording;
        }

        /// <summary>
        /// Starts a recording on the camera's vendor back end. Cameras of other types, and cameras
        /// with no live object, are skipped without an error, though the debug line below is still
        /// written.
        /// </summary>
        private void StartCameraRecording(BaseEntityInfo camera, DateTime dt)
        {
            if (!this.IsDisposed)
            {
                try
                {
                    if (camera is CameraViTraxInfo)
                    {
                        CameraViTraxInfo vitraxCamera = ((CameraViTraxInfo)camera);

                        // A Vitrax camera is reached through its server and then its identifier.
                        // The server must be registered, and that server must return an object for
                        // the identifier.
                        if (this.vitraxServers.ContainsKey(vitraxCamera.ServerVitraxId) && this.vitraxServers[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent] != null)
                        {
                            this.vitraxServers[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent].StartRecord(dt);
                        }
                    }
                    else if(camera is HikVisionCameraInfo)
                    {
                        if (hikVisionCameras.ContainsKey(camera.ID))
                        {
                            HikVisionCameraObject hikObj = hikVisionCameras[camera.ID];
                            // A disconnected HikVision camera is skipped. Live view is started
                            // into the preview box first if needed, and only then is the recording
                            // started and the start event stored with the camera's clock.
                            if (hikObj.IsConnected)
                            {
                                if (!hikObj.LiveViewStarted)
                                    hikObj.StartLiveView(eLiveViewType.MainCamera, GetPreviewBox());
                                hikObj.StartRecord(VideoEnvironmentSettings.Instance.GetRecordFilePath(camera));
                                RecordCameraEvent(camera, hikObj.GetDateTime(), eEventLocation.HikVision, true);
                            }
                        }
                    }
                    else if (camera is DahuaCameraInfo)
                    {
                        if (this.dahuaCameras.ContainsKey(camera.ID))
                        {
                            DahuaCameraObject dahuaObj = dahuaCameras[camera.ID];

                            // If the Dahua client is initialised but this camera has dropped its
                            // connection, a new camera object is built from the old one's Info and
                            // replaces the entry, so later calls use the new login.
                            if (DahuaNetClient.Instance.IsInit && !dahuaObj.IsConnected)
                            {
                                // lets try to relogin
                                dahuaObj = new DahuaCameraObject(dahuaCameras[camera.ID].Info);
                                dahuaCameras[camera.ID] = dahuaObj;
                            }

                            // The start event is stored when StartRecording succeeds, or when the
                            // camera is already recording, so a repeat trigger still logs an
                            // event. The duration is built from dt's minute and second, so a time
                            // of 00:01:30 gives 90 seconds.
                            if (dahuaObj.IsConnected && (dahuaObj.StartRecording(new TimeSpan(0, dt.Minute, dt.Second), VideoEnvironmentSettings.Instance.GetRecordFilePath(camera)) || dahuaObj.Recording))
                            {
                                RecordCameraEvent(camera, dahuaObj.GetDateTime(), eEventLocation.Dahua, true);
                            }
                        }
                    }

                    RILCommonDebug.DBG("Send Record Start command to: " + camera.tDesc + " by event " + dt.ToString(" dd/MM/yy hh:mm:ss"));
                }
                catch (Exception excp)
                {
                    RILCommonDebug.ErrorLog(excp);
                }
            }
        }

        /// <summary>
        /// Inserts a snapshot event (type 3, subtype 1) and returns the row the database gives
        /// back, which carries the ID used to link the snapshot record. On failure the error is
        /// logged and the return is null, or the unsaved object if it was built before the insert
        /// failed.
        /// </summary>
        private EventPanelInfo CreateSnapshotEvent(byte bEventSource, string tDesc, int iCameraId, DateTime dtEventUpload, DateTime dtEventReal, int iPanelId)
        {
            EventPanelInfo panelInfo = null;
            try
            {
                panelInfo = new EventPanelInfo()
                {
                    iEventType = 3,
                    iEventSubType = 1,
                    iEventSource = bEventSource,
                    tDesc = tDesc,
                    tFullName = Strings.strSave_current_snapshot,
                    CameraId = iCameraId,
                    dtEventUpload = dtEventUpload,
                    dtEventReal = dtEventReal,
                    IdPanel = iPanelId,
                };
                panelInfo = ServerDatabase.Instance.InsertEvent(panelInfo);
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
            }

            return panelInfo;
        }

        /// <summary>
        /// The snapshot record links the image bytes and file location to the snapshot event, the
        /// camera, and either the Hlx event or the access event that caused it. Insert failures are
        /// logged, and the unsaved object is still returned.
        /// </summary>
        private CameraSnapshotsInfo SaveSnapshotRecord(byte[] bSnapShot, string tLocation, int iIDEvent, int iIDCamera, int iIDHlxEvent, int iAccessEvID)
        {
            CameraSnapshotsInfo shotInfo = null;
            try
            {
                shotInfo = new CameraSnapshotsInfo()
                {
                    Snapshot = bSnapShot,
                    tCompName = "",
                    tSnapLocation = tLocation,
                    IdEvent = iIDEvent,
                    CameraId = iIDCamera,
                    IdHlxEvent = iIDHlxEvent,
                    AccessEventID = iAccessEvID,
                };
                ServerDatabase.Instance.InsertCameraSnapshots(shotInfo);
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
            }

            return shotInfo;
        }

        /// <summary>
        ///  Snap and save only local snapshot. no pooling mode.
        /// </summary>
        /// <param name="camera">camera to take snapshot from.</param>
        /// <returns>
        /// the saved snapshot info for a successful snapshot, otherwise null.
        /// </returns>
        private CameraSnapshotsInfo TakeCameraSnapshot(BaseEntityInfo baseEvent, BaseEntityInfo camera)
        {
            // Stays null unless an image was captured and baseEvent is a panel or Hlx event. Any
            // exception along the way also leaves it null.
            CameraSnapshotsInfo snapshotInfo = null;
            try
            {
                /////////////////////////////////////////////////////
                // First Create File Name
                /////////////////////////////////////////////////////
                string location = VideoEnvironmentSettings.Instance.GetSnapShotFilePath(camera);

                /////////////////////////////////////////////////////
                // Now Allocate and Load snapshot
                /////////////////////////////////////////////////////
                byte[] snap = null;
                // Set to the back end's event source only when that back end produces an image. It
                // is then copied into the snapshot event.
                byte bSource = 0;
                if (camera is CameraViTraxInfo)
                {
                    CameraViTraxInfo vitraxCamera = ((CameraViTraxInfo)camera);

                    if (this.vitraxServers.ContainsKey(vitraxCamera.ServerVitraxId) && this.vitraxServers[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent] != null)
                    {
                        snap = this.vitraxServers[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent].SnapshotNow(location);
                        bSource = vitraxCamera.GetEventSource();
                    }
                    else
                    {
                        RILCommonDebug.DBG("Snapshot fails for camera : " + camera.tDesc);
                    }
                }
                else if(camera is HikVisionCameraInfo)
                {
                    if (hikVisionCameras.ContainsKey(camera.ID))
                    {
                        HikVisionCameraObject hikObj = hikVisionCameras[camera.ID];
                        // HikVision can only grab a frame from a running live view. If none is
                        // running, a background live view is started; if that fails, no snapshot
                        // is taken.
                        if (hikObj.LiveViewStarted || hikObj.StartBackgroundLiveView())
                        {
                            snap = hikObj.SnapshotNow(location);
                            bSource = (byte)eEventLocation.HikVision;
                        }
                        else
                        {
                            RILCommonDebug.DBG("Hik Vision background live view is not set, no snapshot can be taken! " + camera.tDesc);
                        }
                    }
                    else
                    {
                        RILCommonDebug.DBG("Snapshot fails for camera : " + camera.tDesc);
                    }
                }

                // This check is not chained to the else-ifs above. Vitrax and HikVision cameras
                // fail the type test, so only a Dahua camera reaches this block.
                if (camera is DahuaCameraInfo)
                {
                    var dahuaObj = dahuaCameras.ContainsKey(camera.ID) ? dahuaCameras[camera.ID] : null;
                    // lets try to relogin
                    if (dahuaObj != null && DahuaNetClient.Instance.IsInit && !dahuaObj.IsConnected)
                    {
                       dahuaObj = new DahuaCameraObject(dahuaCameras[camera.ID].Info);
                    }
                    // SnapshotNow runs on the shared Dahua client by channel and login ID. Success
                    // here only means the request was accepted; the image arrives later.
                    if (dahuaCameras.ContainsKey(camera.ID) && DahuaNetClient.Instance.IsInit && 
                        dahuaObj.IsConnected && DahuaNetClient.Instance.SnapshotNow((uint)dahuaObj.Info.Channel, dahuaObj.LoginID, location))                         
                    {
                        // Polls the client's SnapshotProcessing flag once a second for at most
                        // five tries, so the caller's thread blocks for up to about 5 seconds.
                        // SnapshotArray is read afterwards even if processing has not finished.
                        for (int i = 0; i < 5; i++)
                        {
                            if (!DahuaNetClient.Instance.SnapshotProcessing)
                                break;
                            Thread.Sleep(1000);
                        }
                        snap = DahuaNetClient.Instance.SnapshotArray;
                        if (snap == null)
                        {
                           RILCommonDebug.DBG("Dahua snapshot taken - but file not created!");
                        }
                        // bSource is set even when no image arrived, but it only matters if snap
                        // is not null.
                        bSource = (byte)eEventLocation.Dahua;
                    }
                    else
                    {
                        RILCommonDebug.DBG("Dahua snapshot not taken! " + camera.tDesc);
                    }

                }
                /////////////////////////////////////////////////////
                // Now Save Snapshot and Create Event
                /////////////////////////////////////////////////////
                if (snap != null)
                {
                     RILCommonDebug.DBG("saved camera snapshot to location: ");

                    EventPanelInfo @event;
                    // For a panel event, the Hlx event ID is 0 and the access event ID is the
                    // panel event's ID. For an Hlx event, the Hlx and access IDs are both its ID.
                    // For any other base event type, the image is captured but nothing is saved
                    // and null is returned.
                    if (baseEvent is EventPanelInfo)
                    {
                        //Create panelEvent Object
                        @event = CreateSnapshotEvent(bSource, baseEvent.tDesc, camera.ID, ((EventPanelInfo)baseEvent).dtEventUpload, ((EventPanelInfo)baseEvent).dtEventReal, ((EventPanelInfo)baseEvent).IdPanel);
                        // Save Snapshot Object
                        snapshotInfo = this.SaveSnapshotRecord(snap, location, @event.ID, camera.ID, 0, baseEvent.ID);
                    }
                    else if (baseEvent is HlxEventInfo)
                    {
                        //Create panelEvent Object
                        @event = CreateSnapshotEvent(bSource, baseEvent.tDesc, camera.ID, ((HlxEventInfo)baseEvent).EventSaved, ((HlxEventInfo)baseEvent).EventDate, 0);
                        // Save Snapshot Object
                        snapshotInfo = this.SaveSnapshotRecord(snap, location, @event.ID, camera.ID, baseEvent.ID, baseEvent.ID);
                    }
                }             
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
            }

            return snapshotInfo;
        }


        /// <summary>
        /// Reads the record-output bits the panel reports for each Vitrax camera attached to its
        /// AC215 connection, and switches each camera's recording on or off to match. Byte 4 of
        /// recordOutputData holds the camera bits.
        /// </summary>
        internal void UpdateRecordingStatus(Panel panel, IList<byte> recordOutputData)
        {
            if (this.IsDisposed)
                return;
            try
            {
                // Only panels whose network connection is registered and is an
                // Ac215PanelMessageReceiver are handled. Other connection types have no camera
                // list here.
                if (NetworksManager.Instance.ContainsHardware(panel.NetInfo.ID) && NetworksManager.Instance.FindConnection(panel.NetInfo.ID) is Ac215PanelMessageReceiver)
                {
                    Ac215PanelMessageReceiver receiver = (Ac215PanelMessageReceiver)NetworksManager.Instance.FindConnection(panel.NetInfo.ID);
                    // The mask starts at DefaultEventCode and shifts left 4 bits for each camera,
                    // so camera i is tested against DefaultEventCode << (4 * i) in byte 4.
                    for (int i = 0, val = DefaultEventCode; i < receiver.GetCameras().Length; i++, val <<= 4)
                    {
                        CameraViTraxInfo vitraxCamera = receiver.GetCameras()[i];
                        if (this.vitraxServers.ContainsKey(vitraxCamera.ServerVitraxId))
                        {
                            Ac525CameraObject camera = (this.vitraxServers[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent] as Ac525CameraObject);
                            if (camera != null)
                            {
                                bool newValue = (recordOutputData[4] & val) != 0;
                                // A command is sent only when the bit differs from the stored
                                // bRecordStatus. Turning recording on is skipped while the camera
                                // records without timelapse; turning it off is always tried. The
                                // stored status changes only if SetRecording succeeds, so a failed
                                // command is sent again on the next update.
                                if (vitraxCamera.bRecordStatus != newValue)
                                    if (!camera.RecordingWithoutTimelapse || !newValue)
                                        if (camera.SetRecording(newValue, panel.BaseInfo.ID))
                                        {
                                            vitraxCamera.bRecordStatus = newValue;
                                            RILCommonDebug.DBG("Send recording to camera: " + panel.BaseInfo.IdNetwork + ":" + panel.BaseInfo.IdHardware + ":" + vitraxCamera.tDesc + ":" + newValue);
                                        }
                            }
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
            }
        }

        /// <summary>
        /// Works out the server status from database and connection state. A blocked database, or a
        /// started database with no panel connections and no Hlx networks, gives
        /// WaitingForConfiguration. Licence and Trial are kept as they are. Otherwise the status is
        /// NormalRun unless a connection status below turns it into IssueDetected.
        /// </summary>
        private eServerStatus ComputeServerStatus()
        {
            try
            {
                eServerStatus newStatus = eServerStatus.NormalRun;
                if (ServerDatabase.DbBlocked)
                {
                    newStatus = eServerStatus.WaitingForConfiguration;
                }
                else if (ServerDatabase.Instance.Started && NetworksManager.Instance.GetConnectionCount() == 0 && ((this.hlxNetworks == null) || (this.hlxNetworks.Count == 0)))
                {
                    newStatus = eServerStatus.WaitingForConfiguration;
                }
                else
                {
                    eServerStatus oldStatus = SystemState.ServerStatus;
                    switch (oldStatus)
                    {
                        case eServerStatus.Licence:
                        case eServerStatus.Trial:
                            return oldStatus;

                        default:
                            foreach (IPanelNetwork hw in NetworksManager.Instance.GetConnectionList())
                            {
                                // Each network whose status is MainRun, MainNotRun or InTrial
                                // leaves the switch and sets IssueDetected. Any other status
                                // continues to the next network without changing the result.
                                switch ((eNetworkStatus)hw.Info.wStatus)
                                {
                                    case eNetworkStatus.MainRun:
                                    case eNetworkStatus.MainNotRun:
                                    case eNetworkStatus.InTrial:
                                        {
                                            break;
                                        }
                                    default:
                                        {
                                            continue;
                                        }
                                }
                                newStatus = eServerStatus.IssueDetected;
                            }
                            foreach (HlxNetwork hlx in this.hlxNetworks.Values)
                            {
                                // Each Hlx network in status MainStatusRun or MainStatusStop sets
                                // IssueDetected. Other statuses leave the result as it is.
                                switch ((eHlxStatus)hlx.Info.wStatus)
                                {
                                    case eHlxStatus.MainStatusRun:
                                    case eHlxStatus.MainStatusStop:
                                        {
                                            newStatus = eServerStatus.IssueDetected;
                                            break;
                                        }
                                }
                            }
                            return newStatus;
                    }
                }
                return newStatus;
            }
            catch (Exception excep)
            {
                RILCommonDebug.ErrorLog(excep);
                // Any exception falls back to NormalRun, so a failed check never reports a problem
                // state.
                return eServerStatus.NormalRun;
            }
        }

        /// <summary>
        /// Recomputes and publishes the status only while the current status is one of the four
        /// values ComputeServerStatus itself produces. Other states, such as Licence or Trial, are
        /// not overwritten here. After the event is fired, the system status is refreshed.
        /// </summary>
        internal void RefreshServerStatus()
        {
            if (SystemState.ServerStatus == eServerStatus.Unknown || SystemState.ServerStatus == eServerStatus.NormalRun || SystemState.ServerStatus == eServerStatus.WaitingForConfiguration || SystemState.ServerStatus == eServerStatus.IssueDetected)
            {
                GetEventHub().FireServerStatusChanged(new ServerStatusChangedEventArgs(ComputeServerStatus()));
                this.RefreshSystemStatus();
            }
        }

        /// <summary>
        /// Stores a motion start (type 4) or stop (type 5) event for a HikVision camera, takes a
        /// snapshot if the camera or a linked option asks for one, and fires the motion status with
        /// the linked options.
        /// </summary>
        private void NotifyHikVisionMotion(HikVisionCameraInfo camera, bool bStart)
        {
            if (this.IsDisposed)
                return;
            EventPanelInfo newEvnt = new EventPanelInfo()
            {
                iEventType = bStart ? (byte)4 : (byte)5,
                iEventSource = (byte)eEventLocation.HikVision,
                tDesc = camera.tDesc,
                CameraId = camera.ID,
                dtEventUpload = DateTime.Now,
                dtEventReal = DateTime.Now,
            };
            // A null result becomes an empty array so the Any check below works. With no linked
            // options, CameraWindow is false.
            CameraOptionsInfo[] linked = ServerDatabase.Instance.GetCameraOptionsByCamera(camera.ID, eCameraType.HIKVISION) ?? new CameraOptionsInfo[0];
            // True when a linked option asks for a motion popup without live video, which needs a
            // still image to show.
            bool CameraWindow = linked.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);
            // The event is inserted before the snapshot so the returned row has an ID. The
            // snapshot record stores that ID as its access event.
            newEvnt = ServerDatabase.Instance.InsertEvent(newEvnt);

            CameraSnapshotsInfo snapshot = null; // F130 saves snapshot
            if (camera.bMotionSnapshot || CameraWindow)
            {
                snapshot = this.TakeCameraSnapshot(newEvnt, camera);                
            }
            GetEventHub().FireMotionStatus(new MotionStatusReceivedEventArgs(camera, bStart, linked, newEvnt, snapshot));
        }

        /// <summary>
        /// Same flow as the HikVision motion handler, but for Dahua: the source is Dahua, the
        /// options are looked up by the Dahua camera type, and the camera's own flag is
        /// SaveSnapshot. The snapshot step can block for up to about 5 seconds while the Dahua
        /// image is polled.
        /// </summary>
        private void NotifyDahuaMotion(DahuaCameraInfo camera, bool bStart)
        {
            if (this.IsDisposed)
                return;
            EventPanelInfo newEvnt = new EventPanelInfo()
            {
                iEventType = bStart ? (byte)4 : (byte)5,
                iEventSource = (byte)eEventLocation.Dahua,
                tDesc = camera.tDesc,
                CameraId = camera.ID,
                dtEventUpload = DateTime.Now,
                dtEventReal = DateTime.Now,
            };
            CameraOptionsInfo[] linked = ServerDatabase.Instance.GetCameraOptionsByCamera(camera.ID, eCameraType.Dahua) ?? new CameraOptionsInfo[0];
            bool CameraWindow = linked.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);
            newEvnt = ServerDatabase.Instance.InsertEvent(newEvnt);

            CameraSnapshotsInfo snapshot = null; // F130 saves snapshot
            if (camera.SaveSnapshot || CameraWindow)
            {
                snapshot = this.TakeCameraSnapshot(newEvnt, camera);
            }
            GetEventHub().FireMotionStatus(new MotionStatusReceivedEventArgs(camera, bStart, linked, newEvnt, snapshot));
        }
        #endregion Server Status Del

    }
}
