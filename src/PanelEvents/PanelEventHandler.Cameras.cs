/*
 * Manages the live objects for three kinds of camera sources: ViTrax servers, HikVision cameras
 * and Dahua cameras. Each object is built from database rows, wired to this handler's event
 * methods and kept in a dictionary keyed by database ID (vitraxServers, hikVisionCameras,
 * dahuaCameras). The sync methods compare database rows with those dictionaries and the licensed
 * channel counts, then add unknown cameras while holding a per-vendor lock. Removal detaches the
 * handlers, stops any motion detection or live view, disposes the object and drops its dictionary
 * entry. Most methods catch every exception and log it through RILCommonDebug.ErrorLog instead of
 * letting it reach the caller.
 */
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using System.Threading;
using Resources;

namespace PanelEvents
{
    internal sealed partial class PanelEventHandler
    {
        #region ViTRox

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(840) is true. The server's camera rows are loaded
        /// once and used twice: to build the server object and to register LPR cameras afterwards.
        /// </summary>
        private void StartVitraxServer(ViTraxServerInfo viTraxInfo)
        {
            if (CryptoHelper.IsEnabled(840))
            {
                try
                {
                    IEnumerable<CameraViTraxInfo> camInfo = ServerDatabase.Instance.GetCameraViTraxByVitraxServerId(viTraxInfo.ID);

                    VitraxServerObject vitraxServer = VitraxServerObject.CreateVitraxServer(viTraxInfo, camInfo);
                    // A null server object is recorded as a failed start through
                    // InsertMessageForm, using the server description. The LPR loop below still
                    // runs in that case.
                    if (vitraxServer != null)
                    {
                        // All five handlers are attached before Connect is called, so events
                        // raised from the connection attempt already have subscribers.
                        vitraxServer.ServerConnected += new EventHandler<EventArgs>(OnVitraxServerConnected);
                        vitraxServer.ServerDisconnected += new EventHandler<EventArgs>(OnVitraxServerDisconnected);
                        vitraxServer.MotionStatus += new EventHandler<MotionStatusEventArgs>(OnMotionStatusChanged);
                        vitraxServer.ConnectionFailed += new EventHandler<EventArgs>(OnVitraxConnectionFailed);
                        vitraxServer.RecordStatus += new EventHandler<RecordStatusEventArgs>(OnRecordStatusChanged);
                        vitraxServer.ServerMode = true;
                        // Dictionary.Add throws ArgumentException when this server ID is already
                        // registered. The outer catch then logs it, Connect is never reached and
                        // the new object is left unconnected.
                        vitraxServers.Add(viTraxInfo.ID, vitraxServer);
                        CameraViTraxInfo cameraInfo = ServerDatabase.Instance.GetCameraViTraxById(viTraxInfo.ID);
                        vitraxServer.Connect();
                    }
                    else
                    {
                        ServerDatabase.Instance.InsertMessageForm(Strings.strViTraxServer, Strings.GetEngByName(Strings.DSP_VTX_START_SERVER), Strings.strFailed, Strings.GetEngByName(Strings.DSP_VTX_Connect_camera), viTraxInfo.tDesc, viTraxInfo.tDesc, 0, "", 0, "", "", "");
                    }

                    // add luxriot lprs
                    foreach (CameraViTraxInfo vInfo in camInfo)
                    {
                        // Only cameras with bLPREnabled set are handed to lprManager. For example,
                        // three cameras with one LPR flag give one AddLuxLpr call.
                        if (vInfo.bLPREnabled)
                        {
                            lprManager.AddLuxLpr(vInfo);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    RILCommonDebug.ErrorLog(Ex, true, "ViTraxAddServer(): " + Strings.DSP_VTX_Connect_camera, "VideoMonitor :", 0x39b);
                }
            }
        }

        /// <summary>
        /// An ID that is not registered is a no-op apart from the debug log line. The server is
        /// disposed before its entry is removed from vitraxServers.
        /// </summary>
        private void RemoveVitraxServer(int id)
        {
            RILCommonDebug.DBG("RemoveViTraxServer", false, "RemoveViTraxServer", "VideoMonitor :", 0x3a2);
            if (vitraxServers.ContainsKey(id))
            {
                vitraxServers[id].Dispose();
                vitraxServers.Remove(id);
            }
        }

        /// <summary>
        /// Each removal builds a new delegate instance and still detaches the original handler,
        /// because C# delegates compare equal when their target and method match.
        /// </summary>
        private void UnsubscribeVitraxEvents(VitraxServerObject vitraxServerObj)
        {
            try
            {
                vitraxServerObj.ServerConnected -= new EventHandler<EventArgs>(OnVitraxServerConnected);
                vitraxServerObj.ServerDisconnected -= new EventHandler<EventArgs>(OnVitraxServerDisconnected);
                vitraxServerObj.MotionStatus -= new EventHandler<MotionStatusEventArgs>(OnMotionStatusChanged);
                vitraxServerObj.ConnectionFailed -= new EventHandler<EventArgs>(OnVitraxConnectionFailed);
                vitraxServerObj.RecordStatus -= new EventHandler<RecordStatusEventArgs>(OnRecordStatusChanged);
            }
            catch (Exception Ex)
            {
                RILCommonDebug.ErrorLog(Ex, true, "RemoveViTraxEvents(): " + Strings.DSP_VTX_Connect_camera, "VideoMonitor :", 0x3b8);
            }
        }

        #endregion

        #region HikVision

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(844) is true. A null array from the database skips
        /// all work.
        /// </summary>
        private void SyncHikVisionCameras()
        {
            if (CryptoHelper.IsEnabled(844))
            {
                try
                {
                    HikVisionCameraInfo[] hikCameras = ServerDatabase.Instance.GetHikVisionCameras();
                    if (hikCameras != null)
                    {
                        // Skips the pass when the licence still covers the tracked cameras and the
                        // database row count matches the tracked count. Example: licence 8,
                        // tracked 5, rows 5 returns here, while rows 6 goes on to add cameras.
                        if (Intellilock.Get_License_Detailed().iHikvisionChannels >= hikVisionCameras.Count &&
                            hikCameras.Length == hikVisionCameras.Count)
                        {
                            return;
                        }

                        lock (hikVisionLock)
                        {
                            // Take caps how many unknown cameras are added in this pass at the
                            // licensed channel count. Example: licence 4 with 6 unknown rows adds
                            // only the first 4 in array order.
                            IEnumerable<HikVisionCameraInfo> query = hikCameras.Where(IsUnknownHikVisionCamera).Take(Intellilock.Get_License_Detailed().iHikvisionChannels);

                            foreach (HikVisionCameraInfo cam in query)
                            {
                                AddHikVisionCamera(cam);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e, true, "AutoAddHikVisionCameras(): " + Strings.DSP_HK_logindevice, "VideoMonitor :", 0x3d6);
                }
            }
        }

        private void AddHikVisionCamera(HikVisionCameraInfo camera)
        {
            if (CryptoHelper.IsEnabled(848))
                return;
            try
            {
                // Returning on a known ID keeps the Add below from throwing on a duplicate key.
                if (hikVisionCameras.ContainsKey(camera.ID))
                    return;

                HikVisionCameraObject ser = new HikVisionCameraObject(camera);

                ser.Connected += new EventHandler<EventArgs>(OnHikVisionConnected);
                ser.Disconnected += new EventHandler<EventArgs>(OnHikVisionDisconnected);
                ser.MotionStart += OnHikVisionMotionStart;
                ser.MotionStop += OnHikVisionMotionStop;
                ser.RecordStatusChanged += OnHikVisionRecordStatus;

                Thread.Sleep(10000);
                // Motion detection is started only for rows with bMotionDetector set. The object
                // is stored in the dictionary after that step, so an exception thrown earlier
                // leaves it untracked.
                if (camera.bMotionDetector)
                {
                    ser.StartMotionDetect();
                }

                hikVisionCameras.Add(camera.ID, ser);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "AddHikVisionCamera(): " + Strings.DSP_HK_logindevice, "VideoMonitor :", 0x3ed);
            }
        }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(852) is true. An ID that is not tracked is
        /// ignored.
        /// </summary>
        private void RemoveHikVisionCamera(int cameraId)
        {
            if (CryptoHelper.IsEnabled(852))
            {
                RILCommonDebug.DBG("RemoveHikVisionCamera", false, "RemoveHikVisionCamera", "VideoMonitor :", 0x3f3);
                if (hikVisionCameras.ContainsKey(cameraId))
                {
                    HikVisionCameraObject obj = hikVisionCameras[cameraId];
                    // The steps mirror AddHikVisionCamera in reverse: detach the handlers, stop
                    // motion detection and live view only if active, dispose, then forget the ID.
                    obj.Connected -= new EventHandler<EventArgs>(OnHikVisionConnected);
                    obj.Disconnected -= new EventHandler<EventArgs>(OnHikVisionDisconnected);
                    obj.MotionStart -= OnHikVisionMotionStart;
                    obj.MotionStop -= OnHikVisionMotionStop;
                    obj.RecordStatusChanged -= OnHikVisionRecordStatus;
                    if (obj.MotionDetection)
                    {
                        obj.StopMotionDetect();
                    }
                    if (obj.LiveViewStarted)
                    {
                        obj.StopLiveView();
                    }
                    obj.Dispose();

                    hikVisionCameras.Remove(cameraId);
                }
            }
        }

        #endregion



        #region DahuaCamera

        /// <summary>
        /// Works like SyncHikVisionCameras, but reads Dahua rows through the generic GetEntitys
        /// call and compares them against iDahuaChannels under dahuaLock.
        /// </summary>
        private void SyncDahuaCameras()
        {
            if (CryptoHelper.IsEnabled(856))
            {
                try
                {
                    DahuaCameraInfo[] dahuaCamerasInfo = ServerDatabase.Instance.Common.GetEntitys<DahuaCameraInfo>();
                    if (dahuaCamerasInfo != null)
                    {
                        // Returns early when the licence still covers the tracked Dahua cameras
                        // and the row count equals the tracked count. Otherwise new cameras are
                        // considered.
                        if (Intellilock.Get_License_Detailed().iDahuaChannels >= dahuaCameras.Count &&
                            dahuaCamerasInfo.Length == dahuaCameras.Count)
                        {
                            return;
                        }

                        lock (dahuaLock)
                        {
                            // At most iDahuaChannels unknown cameras are added per pass, taken in
                            // array order.
                            IEnumerable<DahuaCameraInfo> query =
                                dahuaCamerasInfo.Where(IsUnknownDahuaCamera)
                                    .Take(Intellilock.Get_License_Detailed().iDahuaChannels);

                            foreach (DahuaCameraInfo camera in query)
                            {
                                AddDahuaCamera(camera);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e, true, "AutoAddCameras(): " + Strings.DSP_INVUS_logindevice, "VideoMonitor :", 0x423);
                }
            }
        }

        /// <summary>
        /// Applies a row's IsMotionDetection setting to an already tracked Dahua camera, starting
        /// or stopping detection. An untracked ID is ignored and is not added.
        /// </summary>
        private void UpdateDahuaMotionDetection(DahuaCameraInfo camInfo)
        {
            try
            {
                if (dahuaCameras.ContainsKey(camInfo.ID))
                {
                    DahuaCameraObject ser = dahuaCameras[camInfo.ID];
                    if (camInfo.IsMotionDetection)
                    {
                        ser.StartMotionDetection();
                    }
                    else
                    {
                        ser.StopMotionDetection();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "ChangeMotionDetectionSettings():DahuaCamera " + Strings.DSP_INVUS_logindevice, "VideoMonitor :", 0x43a);
            }
        }

        /// <summary>
        /// Runs only when CryptoHelper.IsEnabled(860) is true. A camera ID that is already tracked
        /// is skipped, so a repeated sync does not create a second object.
        /// </summary>
        private void AddDahuaCamera(DahuaCameraInfo camera)
        {
            if (CryptoHelper.IsEnabled(860))
            {
                try
                {
                    if (!dahuaCameras.ContainsKey(camera.ID))
                    {
                        DahuaCameraObject ser = new DahuaCameraObject(camera);

                        ser.Connected += new EventHandler<EventArgs>(OnDahuaConnected);
                        ser.Disconnected += new EventHandler<EventArgs>(OnDahuaDisconnected);
                        ser.MotionStart += OnDahuaMotionStart;
                        ser.MotionStop += OnDahuaMotionStop;
                        ser.RecordStatusChanged += OnDahuaRecordStatus;


                        // Motion detection follows the row's IsMotionDetection flag when the
                        // camera is created. Later changes go through UpdateDahuaMotionDetection.
                        if (camera.IsMotionDetection)
                        {
                            ser.StartMotionDetection();
                        }

                        // The object is registered only after its handlers and motion detection
                        // are set up. A failure before this line leaves it untracked and logged.
                        dahuaCameras.Add(camera.ID, ser);
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, "AddDahuaCamera(): " + Strings.DSP_INVUS_logindevice, "VideoMonitor :", 0x455);
                }
            }
        }

        private void RemoveDahuaCamera(int camId)
        {
            if (!CryptoHelper.IsEnabled(864))
            {
                RILCommonDebug.DBG("RemoveDahuaCamera", false, "RemoveDahuaCamera", "VideoMonitor :", 0x45b);
                // An ID that is not tracked only produces the debug log line.
                if (dahuaCameras.ContainsKey(camId))
                {
                    DahuaCameraObject obj = dahuaCameras[camId];
                    // Handlers are detached before the object is stopped and disposed, so no
                    // events reach this handler during teardown.
                    obj.Connected -= new EventHandler<EventArgs>(OnDahuaConnected);
                    obj.Disconnected -= new EventHandler<EventArgs>(OnDahuaDisconnected);
                    obj.MotionStart -= OnDahuaMotionStart;
                    obj.MotionStop -= OnDahuaMotionStop;
                    obj.RecordStatusChanged -= OnDahuaRecordStatus;
                    if (obj.MotionDetection)
                    {
                        obj.StopMotionDetection();
                    }
                    // Live view is checked through the IsLiveViewStarted method, whereas the
                    // HikVision path reads a property. It is stopped only when running.
                    if (obj.IsLiveViewStarted())
                    {
                        obj.StopLiveView();
                    }
                    obj.Dispose();

                    dahuaCameras.Remove(camId);

                    // The camera's stored events are deleted only when the camera was tracked,
                    // after its entry has been removed from dahuaCameras.
                    ServerDatabase.Instance.DahuaCamera.DeleteCameraEvents(camId);
                }
            }
        }

        #endregion

    }
}
