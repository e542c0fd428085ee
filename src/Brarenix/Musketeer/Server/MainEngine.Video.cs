using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.PushSDK;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;
using Wcf_Service;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The engine's work on the cameras: recordings and snapshots asked for by events and links,
    /// motion of HikVision and Dahua cameras, and the recordings a panel's outputs drive.
    /// </summary>
    internal sealed partial class MainEngine
    {
        #region Fields

        private PictureBox pbDummy;
        private bool bNoWindowSystem;

        /// <summary>
        /// The window nobody sees that a HikVision live view draws into when it is opened only to
        /// record. Null where the machine has no window system: the camera then takes the stream
        /// without drawing it.
        /// </summary>
        private PictureBox DummyPictureBox
        {
            get
            {
                if (pbDummy == null && !bNoWindowSystem)
                {
                    try
                    {
                        pbDummy = new PictureBox();
                    }
                    catch (Exception exp)
                    {
                        bNoWindowSystem = true;
                        RILCommonDebug.DBG("No window for the background live view: " + exp.Message);
                    }
                }
                return pbDummy;
            }
        }

        #endregion

        #region Recording

        /// <summary>
        /// Starts a recording of the camera for the length dt gives (its time of day).
        /// </summary>
        private void StartRecording(BaseEntityInfo camera, DateTime dt)
        {
            try
            {
                if (camera is CameraViTraxInfo)
                {
                    CameraViTraxInfo vitraxCamera = (CameraViTraxInfo)camera;

                    // The server reports the start through its record status event.
                    if (dctVitrax.ContainsKey(vitraxCamera.ServerVitraxId) && dctVitrax[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent] != null)
                    {
                        dctVitrax[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent].StartRecord(dt);
                    }
                }
                else if (camera is HikVisionCameraInfo)
                {
                    HikVisionCameraObject hikVisionCamera;
                    if (dctHikVisionCameras.TryGetValue(camera.ID, out hikVisionCamera) && hikVisionCamera.IsConnected)
                    {
                        // Recording needs a live view; the secondary stream is opened first when
                        // none runs.
                        if (!hikVisionCamera.LiveViewStarted)
                            hikVisionCamera.StartLiveView(eLiveViewType.Secondary, DummyPictureBox);

                        hikVisionCamera.StartRecord(VideoEnvironmentSettings.Instance.GetRecordFilePath(camera));
                        SetFireEvent(camera, hikVisionCamera.GetDateTime(), eEventLocation.HikVision);
                    }
                }
                else if (camera is DahuaCameraInfo)
                {
                    DahuaCameraObject dahuaCamera;
                    if (dctDahuaCameras.TryGetValue(camera.ID, out dahuaCamera))
                    {
                        // A camera that lost its login is logged in again, and the new object
                        // takes the old one's place.
                        if (DahuaNetClient.Instance.IsInit && !dahuaCamera.IsConnected)
                        {
                            dahuaCamera = ReloginDahuaCamera(dahuaCamera);
                        }

                        // Only the minutes and seconds of dt are the length. A camera that records
                        // already still gets the start event.
                        if (dahuaCamera.IsConnected && (dahuaCamera.StartRecording(new TimeSpan(0, dt.Minute, dt.Second), VideoEnvironmentSettings.Instance.GetRecordFilePath(camera)) || dahuaCamera.Recording))
                        {
                            SetFireEvent(camera, dahuaCamera.GetDateTime(), eEventLocation.Dahua);
                        }
                    }
                }

                RILCommonDebug.DBG("Send Record Start command to: " + camera.tDesc + " by event " + dt.ToString(" dd/MM/yy hh:mm:ss"));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Logs a Dahua camera in again with its record: the new object, with the engine's handlers,
        /// replaces the old one (the camera's stored events stay, unlike RemoveDahuaCamera).
        /// </summary>
        private DahuaCameraObject ReloginDahuaCamera(DahuaCameraObject oldCamera)
        {
            lock (objDahuaLock)
            {
                DahuaCameraInfo info = (DahuaCameraInfo)oldCamera.Info;
                oldCamera.Connected -= AddDahuaConnected;
                oldCamera.Disconnected -= AddDahuaDisconnected;
                oldCamera.MotionStart -= AddDahuaMotionStart;
                oldCamera.MotionStop -= AddDahuaMotionStop;
                oldCamera.RecordStatusChanged -= AddDahuaRecordStatusChanged;
                oldCamera.Dispose();
                dctDahuaCameras.Remove(info.ID);
                AddDahuaCamera(info);
                DahuaCameraObject camera;
                return dctDahuaCameras.TryGetValue(info.ID, out camera) ? camera : oldCamera;
            }
        }

        /// <summary>
        /// Starts or stops the recording of the ViTrax cameras of a panel's network as the panel's
        /// record outputs say (byte 4 of its status, four bits for each camera in order).
        /// </summary>
        private void SavePanelCameraStatus(Panel panel, byte[] status)
        {
            try
            {
                if (status == null || status.Length <= 4 || !NetworksManager.Instance.IsNetworkExist(panel.Info.IdNetwork))
                    return;

                Network network = NetworksManager.Instance.GetNetwork(panel.Info.IdNetwork) as Network;
                CameraViTraxInfo[] cameras = network?.Cameras;
                if (cameras == null)
                    return;

                // The mask moves four bits for each camera: the first camera reads bit 0, the
                // second bit 4, and a third one's mask is out of the byte.
                int mask = 1;
                foreach (CameraViTraxInfo vitraxCamera in cameras)
                {
                    if (dctVitrax.ContainsKey(vitraxCamera.ServerVitraxId))
                    {
                        VitraxCameraObject camera = dctVitrax[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent];
                        if (camera != null)
                        {
                            bool bRecord = (status[4] & mask) != 0;

                            // Only a change is sent; the stored status changes only when the
                            // camera took it, so a failed send is tried again with the next status.
                            if (vitraxCamera.bRecordStatus != bRecord && (!camera.RecordingWithoutTimelapse || !bRecord) && camera.SetRecording(bRecord, panel.Info.ID))
                            {
                                vitraxCamera.bRecordStatus = bRecord;
                                RILCommonDebug.DBG("Send recording to camera: " + panel.Info.IdNetwork + ":" + panel.Info.IdHardware + ":" + vitraxCamera.tDesc + ":" + bRecord);
                            }
                        }
                    }
                    mask <<= 4;
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion

        #region Snapshots

        /// <summary>
        /// Takes a snapshot of the camera for an event (EventPanelInfo or HlxEventInfo) and stores
        /// it with a snapshot event of its own.
        /// </summary>
        /// <returns>The stored snapshot, null when the camera gave none.</returns>
        private CameraSnapshotsInfo CreateSnapshot(BaseEntityInfo evnt, BaseEntityInfo camera)
        {
            CameraSnapshotsInfo snapshotInfo = null;
            try
            {
                string location = VideoEnvironmentSettings.Instance.GetSnapShotFilePath(camera);
                byte[] snap = null;
                byte bSource = 0;
                eCameraType cameraType = eCameraType.Vitrax;

                if (camera is CameraViTraxInfo)
                {
                    CameraViTraxInfo vitraxCamera = (CameraViTraxInfo)camera;
                    if (dctVitrax.ContainsKey(vitraxCamera.ServerVitraxId) && dctVitrax[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent] != null)
                    {
                        snap = dctVitrax[vitraxCamera.ServerVitraxId][vitraxCamera.tCameraIdent].SnapshotNow(location);
                        bSource = vitraxCamera.GetEventSource();
                    }
                    else
                    {
                        RILCommonDebug.DBG("Snapshot fails for camera : " + camera.tDesc);
                    }
                }
                else if (camera is HikVisionCameraInfo)
                {
                    cameraType = eCameraType.HikVision;
                    HikVisionCameraObject hikVisionCamera;
                    if (dctHikVisionCameras.TryGetValue(camera.ID, out hikVisionCamera))
                    {
                        // A snapshot needs a live view; a background one is opened when none runs.
                        if (hikVisionCamera.LiveViewStarted || hikVisionCamera.StartBackgroundLiveView())
                        {
                            snap = hikVisionCamera.SnapshotNow(location);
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
                else if (camera is DahuaCameraInfo)
                {
                    cameraType = eCameraType.Dahua;
                    DahuaCameraObject dahuaCamera;
                    if (dctDahuaCameras.TryGetValue(camera.ID, out dahuaCamera))
                    {
                        if (DahuaNetClient.Instance.IsInit && !dahuaCamera.IsConnected)
                        {
                            dahuaCamera = ReloginDahuaCamera(dahuaCamera);
                        }

                        if (DahuaNetClient.Instance.IsInit && dahuaCamera.IsConnected &&
                            DahuaNetClient.Instance.SnapshotNow((uint)((DahuaCameraInfo)dahuaCamera.Info).Channel, dahuaCamera.LoginID, location))
                        {
                            // The picture comes back on its own: wait for it at most about five
                            // seconds.
                            for (int i = 0; i < 5 && DahuaNetClient.Instance.SnapshotProcessing; i++)
                            {
                                Thread.Sleep(1000);
                            }
                            snap = DahuaNetClient.Instance.SnapshotArray;
                            if (snap == null)
                            {
                                RILCommonDebug.DBG("Dahua snapshot taken - but file not created!");
                            }
                            bSource = (byte)eEventLocation.Dahua;
                        }
                        else
                        {
                            RILCommonDebug.DBG("Dahua snapshot not taken! " + camera.tDesc);
                        }
                    }
                    else
                    {
                        RILCommonDebug.DBG("Dahua snapshot not taken! " + camera.tDesc);
                    }
                }

                if (snap != null)
                {
                    RILCommonDebug.DBG("saved camera snapshot to location: " + location);

                    if (evnt is EventPanelInfo)
                    {
                        EventPanelInfo panelEvent = (EventPanelInfo)evnt;
                        InsertSnapshotEvent(bSource, evnt.tDesc, camera.ID, panelEvent.dtEventUpload, panelEvent.dtEventReal, panelEvent.IdPanel, panelEvent.IdNetwork);
                        snapshotInfo = SaveSnapshot(snap, location, camera.ID, cameraType, evnt.ID, 0);
                    }
                    else if (evnt is HlxEventInfo)
                    {
                        HlxEventInfo hlxEvent = (HlxEventInfo)evnt;
                        EventPanelInfo snapshotEvent = InsertSnapshotEvent(bSource, evnt.tDesc, camera.ID, hlxEvent.EventDate, hlxEvent.EventDate, 0, 0);
                        snapshotInfo = SaveSnapshot(snap, location, camera.ID, cameraType, snapshotEvent != null ? snapshotEvent.ID : 0, evnt.ID);
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }

            return snapshotInfo;
        }

        /// <summary>
        /// Stores the event that tells a snapshot was saved.
        /// </summary>
        private EventPanelInfo InsertSnapshotEvent(byte bSource, string tDesc, int cameraId, DateTime dtUpload, DateTime dtReal, int panelId, int networkId)
        {
            try
            {
                return DB.Instance.InsertEvent(new EventPanelInfo
                {
                    iEventType = 3,
                    iEventSubType = 1,
                    iEventSource = bSource,
                    tDesc = tDesc,
                    tFullName = Strings.strSave_current_snapshot,
                    CameraId = cameraId,
                    dtEventUpload = dtUpload,
                    dtEventReal = dtReal,
                    IdPanel = panelId,
                    IdNetwork = networkId,
                });
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return null;
            }
        }

        /// <summary>
        /// Stores a snapshot of an access event (idEvent) or of an HLX event (idHlxEvent). The
        /// snapshot is returned even when storing it failed.
        /// </summary>
        private CameraSnapshotsInfo SaveSnapshot(byte[] snap, string location, int cameraId, eCameraType cameraType, int idEvent, int idHlxEvent)
        {
            CameraSnapshotsInfo snapshotInfo = new CameraSnapshotsInfo
            {
                Snapshot = snap,
                tSnapLocation = location,
                IdCamera = cameraId,
                eCameraType = cameraType,
                IdEvent = idEvent,
                IdHlxEvent = idHlxEvent,
                dtDate = DateTime.Now,
            };
            try
            {
                DB.Instance.InsertCameraSnapshots(snapshotInfo);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
            return snapshotInfo;
        }

        #endregion

        #region Motion

        /// <summary>
        /// Stores a HikVision camera's motion start or end and sends it to the clients, with a
        /// snapshot when the camera or a client's pop-up wants one.
        /// </summary>
        private void HikVisionMotion(HikVisionCameraInfo camera, bool bStart)
        {
            CameraOptionsInfo[] opts = DB.Instance.GetCameraOptionsByCamera(camera.ID, eCameraType.HikVision) ?? new CameraOptionsInfo[0];
            CameraMotion(camera, bStart, eEventLocation.HikVision, opts, camera.bMotionSnapshot);
        }

        /// <summary>
        /// The same for a Dahua camera.
        /// </summary>
        private void DahuaMotion(DahuaCameraInfo camera, bool bStart)
        {
            CameraOptionsInfo[] opts = DB.Instance.GetCameraOptionsByCamera(camera.ID, eCameraType.Dahua) ?? new CameraOptionsInfo[0];
            CameraMotion(camera, bStart, eEventLocation.Dahua, opts, camera.SaveSnapshot);
        }

        private void CameraMotion(BaseEntityInfo camera, bool bStart, eEventLocation location, CameraOptionsInfo[] opts, bool bMotionSnapshot)
        {
            EventPanelInfo eventInfo = new EventPanelInfo
            {
                iEventType = (byte)(bStart ? eCameraEventType.Motion : eCameraEventType.MotionEnd),
                iEventSource = (byte)location,
                tDesc = camera.tDesc,
                CameraId = camera.ID,
                dtEventUpload = DateTime.Now,
                dtEventReal = DateTime.Now,
            };

            // A motion pop-up without live video shows a still picture, so it takes a snapshot
            // even when the camera's own flag is off.
            bool bLiveVideoPopupOnMotion = opts.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);

            eventInfo = DB.Instance.InsertEvent(eventInfo);

            CameraSnapshotsInfo snapshotInfo = null;
            if (bMotionSnapshot || bLiveVideoPopupOnMotion)
            {
                snapshotInfo = CreateSnapshot(eventInfo, camera);
            }

            ServerRemoting.FireMotionStatus(new MotionStatusReceivedEventArgs(camera, bStart, opts, eventInfo, snapshotInfo));
        }

        #endregion

        #region Plate readers of LprService

        /// <summary>
        /// The plate-code format a plate reader last sent through LprService.
        /// </summary>
        private string strLprServicePlateCode;

        /// <summary>
        /// What a plate reader sent through LprService (LprService.DataReceived): plate data
        /// (camera name, plate, and the time of recognition, now when left out) goes to the LPR
        /// manager as a plate the camera's agent recognised; a plate-code format is kept for the
        /// plates after it.
        /// </summary>
        private void AddLprServiceData(object sender, LprDataEventArgs args)
        {
            try
            {
                if (args.FormatCode != null)
                    strLprServicePlateCode = args.FormatCode;
                if (args.Args == null || args.Args.Length < 2)
                    return;

                CameraViTraxInfo camera = DB.Instance.GetCamerasLPR()?.FirstOrDefault(cam => cam.tDesc == args.Args[0]);
                if (camera == null)
                {
                    RILCommonDebug.DBG("LprService: no plate camera " + args.Args[0]);
                    return;
                }
                DateTime dtRecognized;
                if (args.Args.Length < 3 || !DateTime.TryParse(args.Args[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out dtRecognized))
                    dtRecognized = DateTime.Now;

                Push(new BaseVideoMessage(new LprServiceAgent { Info = camera, PlateCode = strLprServicePlateCode },
                    new PlateList(new[] { new PlateData(args.Args[0], args.Args[1], dtRecognized) }), VideoOperation.LuxriotPlateDetected));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// The camera a plate reader of LprService named, as the sender of its plates.
        /// </summary>
        private sealed class LprServiceAgent : IPlateDetectionAgent
        {
            public dynamic Info { get; set; }

            public string PlateCode { get; set; }

            public event EventHandler RecognizedPlateEvent { add { } remove { } }

            public void Close()
            {
            }
        }

        #endregion
    }
}
