/*
 * Manages the lifetime of alarm-panel network objects, ViTrax video servers and HikVision and
 * Dahua cameras, each held in its own engine dictionary keyed by database ID. Adding builds the
 * object from database info, hooks the engine's handlers to its events and stores it. Removing
 * panels and the two camera kinds unhooks those same handlers, stops activity and drops the entry.
 * ViTrax servers are rebuilt wholesale, while camera loaders add only IDs not yet held, capped per
 * call by the licensed channel count and serialized by a per-vendor lock.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Properties;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Timers;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Builds a panel network, wires all of its events to engine handlers, loads its links from
        /// the database and registers it under the panel's ID.
        /// </summary>
        private HlxNetwork AddHlxNetwork(AbstractHlxPanelInfo hpi)
        {
            var net = new HlxNetwork(hpi);
            // This subscription list must stay identical to the one in
            // RemoveHlxNetworkEventHandlers, or a removed network keeps references to engine
            // handlers.
            net.AcknowledgeReceived += AddAcknowledgeReceived;
            net.AutomationConfigurationReceived += AddAutomationConfigurationReceived;
            net.AutomationKeyOptionReceived += AddAutomationKeyOptionReceived;
            net.EnrollingReceived += AddEnrollingReceived;
            net.EraseEndedReceived += AddEraseEndedReceived;
            net.GlobalCommunicationSettingsReceived += AddGlobalCommunicationSettingsReceived;
            net.GPRSSettingsReceived += AddGPRSSettingsReceived;
            net.InstallerCodeReceived += AddInstallerCodeReceived;
            net.MessagesConfigurationReceived += AddMessagesConfigurationReceived;
            net.PanelInformationReceived += AddPanelInformationReceived;
            net.RSSIReceived += AddRSSIReceived;
            net.SearchStatusChanged += AddSearchStatusChanged;
            net.StatusChanged += AddHlxStatusChanged;
            net.SystemStatusReceived += AddSystemStatusReceived;
            net.WrongBlockReceived += AddWrongBlockReceived;
            net.WrongDateReceived += AddWrongDateReceived;
            net.ZoneInformationReceived += AddZoneInformationReceived;
            net.CommunicationNumbersAndCodesReceived += AddCommunicationNumbersAndCodesReceived;
            net.SecurityConfigurationReceived += AddSecurityConfigurationReceived;
            net.TimeOutNow += AddHlxTimeoutNow;
            net.LinkedMessageFinished += AddHlxLinkedMessageFinished;
            net.EventsReceived += AddHlxEventsReceived;
            net.WrongTypeDetected += AddHlxWrongTypeDetected;
            net.KeepAliveStatusReceived += AddHlxKeepAliveStatusReceived;
            net.SystemBypassStatusReceived += AddSystemBypassStatusReceived;

            try
            {
                // If loading links fails, the error is only logged and the network is still
                // registered and returned, just without links.
                net.AddLinks(DB.Instance.GetHLXACLinkInfoByHlxPanel(hpi.ID));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // Dictionary.Add throws for an ID already present; that exception leaves this method
            // after the handlers above were attached.
            dctHlxNetworks.Add(hpi.ID, net);

            return net;
        }

        /// <summary>
        /// Unknown IDs are ignored, so calling this twice for the same panel is harmless.
        /// </summary>
        private void RemoveHlxNetwork(int id)
        {
            RILCommonDebug.DBG("RemoveHlxNetwork " + id);
            if (dctHlxNetworks.ContainsKey(id))
            {
                HlxNetwork net = dctHlxNetworks[id];
                // Polling is stopped before the handlers are detached, so nothing raised during
                // shutdown goes unhandled by the engine.
                net.StopPooling(false);
                RemoveHlxNetworkEventHandlers(net);
                dctHlxNetworks.Remove(id);
            }
        }


        /// <summary>
        /// Mirrors the subscriptions made in AddHlxNetwork one for one; unsubscribing a handler
        /// that was never attached is a no-op in C#.
        /// </summary>
        private void RemoveHlxNetworkEventHandlers(HlxNetwork net)
        {
            net.AcknowledgeReceived -= AddAcknowledgeReceived;
            net.AutomationConfigurationReceived -= AddAutomationConfigurationReceived;
            net.AutomationKeyOptionReceived -= AddAutomationKeyOptionReceived;
            net.EnrollingReceived -= AddEnrollingReceived;
            net.EraseEndedReceived -= AddEraseEndedReceived;
            net.GlobalCommunicationSettingsReceived -= AddGlobalCommunicationSettingsReceived;
            net.GPRSSettingsReceived -= AddGPRSSettingsReceived;
            net.InstallerCodeReceived -= AddInstallerCodeReceived;
            net.MessagesConfigurationReceived -= AddMessagesConfigurationReceived;
            net.PanelInformationReceived -= AddPanelInformationReceived;
            net.RSSIReceived -= AddRSSIReceived;
            net.SearchStatusChanged -= AddSearchStatusChanged;
            net.StatusChanged -= AddHlxStatusChanged;
            net.SystemStatusReceived -= AddSystemStatusReceived;
            net.WrongBlockReceived -= AddWrongBlockReceived;
            net.WrongDateReceived -= AddWrongDateReceived;
            net.ZoneInformationReceived -= AddZoneInformationReceived;
            net.CommunicationNumbersAndCodesReceived -= AddCommunicationNumbersAndCodesReceived;
            net.SecurityConfigurationReceived -= AddSecurityConfigurationReceived;
            net.TimeOutNow -= AddHlxTimeoutNow;
            net.LinkedMessageFinished -= AddHlxLinkedMessageFinished;
            net.EventsReceived -= AddHlxEventsReceived;
            net.WrongTypeDetected -= AddHlxWrongTypeDetected;
            net.KeepAliveStatusReceived -= AddHlxKeepAliveStatusReceived;
            net.SystemBypassStatusReceived -= AddSystemBypassStatusReceived;
        }


        /// <summary>
        /// Copies the stored configuration-mode setting into ConfigurationModeEnable.
        /// </summary>
        private void ConfigModeEnable()
        {
            try
            {
                this.ConfigurationModeEnable = Settings.Default.ConfigModeEnable;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Any failure reading settings leaves configuration mode off rather than in an
                // unknown state.
                ConfigurationModeEnable = false;
            }
        }

        /// <summary>
        /// Rebuilds every ViTrax server from the database: all current objects are torn down first,
        /// then each stored server is created and connected afresh.
        /// </summary>
        private void UpdateVitraxServers()
        {
            try
            {
                // Existing server objects are detached and disposed before the dictionary is
                // emptied, so earlier connections are closed here.
                foreach (VitraxServerObject srv in dctVitrax.Values)
                {
                    RemoveVitraxEventHandlers(srv);
                    srv.Dispose();
                }
                dctVitrax.Clear();
                ViTraxServerInfo[] vitraxSrvs = DB.Instance.GetTraxServers();
                if (vitraxSrvs != null)
                {
                    // The dictionary is empty at this point, so the filter only matters for
                    // repeated IDs in the array: the query is lazy and AddVitraxServer adds to the
                    // dictionary, so a second entry with the same ID is skipped.
                    foreach (ViTraxServerInfo info in vitraxSrvs.Where(info => !dctVitrax.ContainsKey(info.ID)))
                    {
                        AddVitraxServer(info);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Creates one ViTrax server object with its cameras, connects it, and registers the
        /// cameras that have LPR enabled with the LPR manager.
        /// </summary>
        private void AddVitraxServer(ViTraxServerInfo info)
        {
            try
            {
                IEnumerable<CameraViTraxInfo> cameras = DB.Instance.GetCameraViTraxByVitraxServerId(info.ID);
                // The factory can return null; that case records a failure message instead of
                // registering a server.
                VitraxServerObject vitraxSrv = VitraxServerObject.CreateVitraxServer(info, cameras);
                if (vitraxSrv != null)
                {

                    // Handlers are attached before Connect below so connection, failure and status
                    // events raised while connecting reach the engine.
                    vitraxSrv.ServerConnected += AddServerConnected;
                    vitraxSrv.ServerDisconnected += AddServerDisconnected;
                    vitraxSrv.MotionStatus += AddMotionStatus;
                    vitraxSrv.ConnectionFailed += AddConnectionFailed;
                    vitraxSrv.RecordStatus += AddRecordStatus;

                    // Server mode is set before Connect so the connection is made in that mode.
                    vitraxSrv.ServerMode = true;
                    dctVitrax.Add(info.ID, vitraxSrv);

                    var camera = DB.Instance.GetCameraViTraxById(info.ID);
                    vitraxSrv.Connect();
                }
                else
                {
                    // Writes the failure entry with both the localized and the English text for
                    // the title and status, using the server description for both description
                    // fields.
                    DB.Instance.InsertMessageForm(Strings.strViTraxServer, Strings.GetEngByName("strViTraxServer"), Strings.strFailed, Strings.GetEngByName("strFailed"), info.tDesc, info.tDesc, 0, "", 0, "", "", "");
                }

                // LPR cameras are registered whether or not the server object was created, since
                // this loop sits outside the null check.
                foreach (var item in cameras)
                {
                    if (item.bLPREnabled)
                    {
                        lprManager.AddLuxLpr(item);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Disposes and forgets one ViTrax server; an unknown ID does nothing.
        /// </summary>
        private void RemoveVitraxServer(int id)
        {
            RILCommonDebug.DBG("RemoveVitraxServer");
            if (dctVitrax.ContainsKey(id))
            {
                dctVitrax[id].Dispose();
                dctVitrax.Remove(id);
            }
        }

        /// <summary>
        /// Detaches the five handlers attached in AddVitraxServer; any exception is logged so the
        /// caller's teardown loop continues.
        /// </summary>
        private void RemoveVitraxEventHandlers(VitraxServerObject srv)
        {
            try
            {
                srv.ServerConnected -= AddServerConnected;
                srv.ServerDisconnected -= AddServerDisconnected;
                srv.MotionStatus -= AddMotionStatus;
                srv.ConnectionFailed -= AddConnectionFailed;
                srv.RecordStatus -= AddRecordStatus;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Adds HikVision cameras from the database that are not yet held, holding objHikVisionLock
        /// while adding.
        /// </summary>
        private void UpdateHikVisionCameras()
        {
            try
            {
                HikVisionCameraInfo[] cameras = DB.Instance.GetHikVisionCameras();
                if (cameras != null)
                {
                    // Skips work when the license still covers the held count and the database
                    // holds exactly as many cameras; e.g. license 8, held 5, database 5 returns
                    // here, while database 6 goes on to add the new one.
                    if (Intellilock.Get_License_Detailed().iHikvisionChannels >= this.dctHikVisionCameras.Count && cameras.Length == this.dctHikVisionCameras.Count)
                    {
                        RILCommonDebug.DBG($"Cannot add hikvision object, allows channels {Intellilock.Get_License_Detailed().iHikvisionChannels}, channels to add {cameras.Length} , Exists channels {this.dctHikVisionCameras.Count} ");
                        return;
                    }

                    lock (objHikVisionLock)
                    {
                        // Take caps how many new cameras this call adds at the licensed channel
                        // count, counted apart from those already held; e.g. license 4, held 2,
                        // five in the database gives three new IDs and Take(4) passes all three.
                        var camerasToAdd = cameras.Where(info => !dctHikVisionCameras.ContainsKey(info.ID)).Take(Intellilock.Get_License_Detailed().iHikvisionChannels);

                        // Count() runs the lazy query once for the log, and the foreach below runs
                        // it again, re-checking the dictionary for each element, so a repeated ID
                        // in the array is skipped once its first copy is added.
                        RILCommonDebug.DBG($"Add {camerasToAdd.Count()} Hikvision channels");
                        foreach (HikVisionCameraInfo info in camerasToAdd)
                        {
                            // A failed camera is logged and the loop moves on to the rest.
                            if (!AddHikVisionCamera(info))
                                RILCommonDebug.DBG($"Fail to add hikvision object {info.ID} {info.tDesc}");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }

        /// <summary>
        /// Creates one HikVision camera object, wires its events, optionally starts motion
        /// detection and stores it; returns true only when it was stored.
        /// </summary>
        private bool AddHikVisionCamera(HikVisionCameraInfo info)
        {
            bool retVal = false;
            try
            {
                var camera = new HikVisionCameraObject(info);
                camera.Connected += AddHikVisionConnected;
                camera.Disconnected += AddHikVisionDisconnected;
                camera.MotionStart += AddHikVisionMotionStart;
                camera.MotionStop += AddHikVisionMotionStop;
                camera.RecordStatusChanged += AddHikVisionRecordStatusChanged;

                // Blocks the calling thread for ten seconds per camera, and when called from
                // UpdateHikVisionCameras this happens while objHikVisionLock is held.
                Thread.Sleep(10000);

                if (info.bMotionDetector)
                {
                    camera.StartMotionDetect();
                }
                // The camera is stored only after setup completes; any exception before this
                // returns false and leaves the dictionary unchanged.
                dctHikVisionCameras.Add(info.ID, camera);
                retVal = true;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Detaches handlers, stops motion detection and live view if running, then disposes and
        /// drops the camera; an unknown ID does nothing.
        /// </summary>
        private void RemoveHikVisionCamera(int id)
        {
            RILCommonDebug.DBG("RemoveHikVisionCamera");
            if (dctHikVisionCameras.ContainsKey(id))
            {
                HikVisionCameraObject camera = dctHikVisionCameras[id];
                camera.Connected -= AddHikVisionConnected;
                camera.Disconnected -= AddHikVisionDisconnected;
                camera.MotionStart -= AddHikVisionMotionStart;
                camera.MotionStop -= AddHikVisionMotionStop;
                camera.RecordStatusChanged -= AddHikVisionRecordStatusChanged;
                // Active operations are stopped before Dispose, so the camera object is shut down
                // in order rather than torn down mid-stream.
                if (camera.MotionDetection)
                {
                    camera.StopMotionDetect();
                }

                if (camera.LiveViewStarted)
                {
                    camera.StopLiveView();
                }

                camera.Dispose();
                dctHikVisionCameras.Remove(id);
            }
        }

        /// <summary>
        /// Dahua counterpart of UpdateHikVisionCameras: same license and count check and per-call
        /// Take cap under objDahuaLock, but nothing is logged for skips or failures.
        /// </summary>
        private void LoadDahuaCamera()
        {
            try
            {
                DahuaCameraInfo[] cameras = DB.Instance.Common.GetEntitys<DahuaCameraInfo>();
                if (cameras != null)
                {
                    // Same early return as the HikVision loader: license covers the held count and
                    // the database count equals the held count.
                    if (Intellilock.Get_License_Detailed().iDahuaChannels >= this.dctDahuaCameras.Count && cameras.Length == this.dctDahuaCameras.Count)
                    {
                        return;
                    }

                    lock (objDahuaLock)
                    {
                        // Lazy like the HikVision query; AddDahuaCamera's own ContainsKey check
                        // also guards against repeated IDs.
                        var camerasToAdd = cameras.Where(info => !dctDahuaCameras.ContainsKey(info.ID)).Take(Intellilock.Get_License_Detailed().iDahuaChannels);

                        foreach (DahuaCameraInfo info in camerasToAdd)
                        {
                            AddDahuaCamera(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Applies the stored motion-detection flag to an already held Dahua camera; cameras not
        /// yet held are ignored, not added.
        /// </summary>
        private void UpdateDahuaCameras(DahuaCameraInfo info)
        {
            try
            {
                if (dctDahuaCameras.ContainsKey(info.ID))
                {
                    var camera = dctDahuaCameras[info.ID];

                    if ((info.IsMotionDetection))
                    {
                        camera.StartMotionDetection();
                    }
                    else
                    {
                        camera.StopMotionDetection();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Creates and stores a Dahua camera only when its ID is not held yet, starting motion
        /// detection when the info asks for it; unlike the HikVision path there is no wait.
        /// </summary>
        private void AddDahuaCamera(DahuaCameraInfo info)
        {
            try
            {
                if (!dctDahuaCameras.ContainsKey(info.ID))
                {
                    var camera = new DahuaCameraObject(info);
                    camera.Connected += AddDahuaConnected;
                    camera.Disconnected += AddDahuaDisconnected;
                    camera.MotionStart += AddDahuaMotionStart;
                    camera.MotionStop += AddDahuaMotionStop;
                    camera.RecordStatusChanged += AddDahuaRecordStatusChanged;
                    if (info.IsMotionDetection)
                    {
                        camera.StartMotionDetection();
                    }

                    dctDahuaCameras.Add(info.ID, camera);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Same teardown order as the HikVision removal; an unknown ID does nothing.
        /// </summary>
        private void RemoveDahuaCamera(int id)
        {
            RILCommonDebug.DBG("RemoveDahuaCamera");
            if (dctDahuaCameras.ContainsKey(id))
            {
                DahuaCameraObject camera = dctDahuaCameras[id];
                camera.Connected -= AddDahuaConnected;
                camera.Disconnected -= AddDahuaDisconnected;
                camera.MotionStart -= AddDahuaMotionStart;
                camera.MotionStop -= AddDahuaMotionStop;
                camera.RecordStatusChanged -= AddDahuaRecordStatusChanged;
                if (camera.MotionDetection)
                {
                    camera.StopMotionDetection();
                }

                if (camera.IsLiveViewStarted())
                {
                    camera.StopLiveView();
                }

                camera.Dispose();
                dctDahuaCameras.Remove(id);
                // Also deletes the camera's stored events from the database, which happens only
                // after the object was removed from the dictionary.
                DB.Instance.DahuaCamera.DeleteCameraEvents(id);
            }
        }
    }
}
