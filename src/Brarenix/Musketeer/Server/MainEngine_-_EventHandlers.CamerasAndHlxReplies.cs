/*
 * Handles events from the camera integrations (Vitrax servers, HikVision, Dahua), the license key,
 * terminal snapshots and HLX panels for the server engine. Most handlers log a debug line, then
 * may store an event or message through DB.Instance, and then pass the data on to connected
 * clients through ServerRemoting. Nearly every handler wraps its body in a try/catch that sends
 * the exception to RILCommonDebug.ErrorLog, so a failure stays inside the handler. The code shares
 * the camera dictionaries dctHikVisionCameras, dctDahuaCameras and dctVitrax, which are keyed by
 * id. To stop a recording, VerifyRecordIsStopped finds a configured duration, and StopRecording
 * then runs the stop after that many milliseconds.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Timer = System.Timers.Timer;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Management;
using System.Net.NetworkInformation;

using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using System.Reflection.Emit;
using Brarenix.Bio.Data;

namespace Brarenix.Musketeer.Server
{
    using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Returns at once and runs the stop in a Task.Delay continuation on a thread-pool thread.
        /// The camera is looked up only when the delay ends, so a camera removed from its
        /// dictionary in the meantime is skipped. Task.Delay treats -1 as an infinite wait, and a
        /// value below -1 makes it throw ArgumentOutOfRangeException here, before any continuation
        /// is scheduled.
        /// </summary>
        private void StopRecording(int delayTime, int cameraId, eCameraType cameraType)
        {

            Task.Delay(delayTime).ContinueWith((t1) =>
            {
                try
                {
                    switch (cameraType)
                    {
                        case eCameraType.HikVision:
                            HikVisionCameraObject hikVisionCamera = null;
                            // TryGetValue means an unknown or removed id does nothing instead of
                            // throwing KeyNotFoundException.
                            if (dctHikVisionCameras.TryGetValue(cameraId, out hikVisionCamera)) { hikVisionCamera.StopRecord(); }
                            break;

                        case eCameraType.Dahua:
                            DahuaCameraObject dahuaCamera = null;
                            if (dctDahuaCameras.TryGetValue(cameraId, out dahuaCamera)) { dahuaCamera.StopRecording(false); }
                            break;

                        // This exception is thrown inside the continuation, so the catch below
                        // logs it and nothing reaches the caller.
                        default: throw new Exception("unrecognized camera type " + cameraType.ToString());
                    }

                }
                catch (Exception exp)
                {
                    RILCommonDebug.ErrorLog(exp);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the recording duration for the camera and schedules the stop. The reader setting
        /// comes first and the link setting is the fallback, and -1 from either one means no value.
        /// For example, if the reader gives -1 and the link gives 30000, StopRecording runs the
        /// stop 30000 ms later. If both give -1, nothing is scheduled.
        /// </summary>
        private void VerifyRecordIsStopped(int cameraId, eCameraType cameraType)
        {
            try
            {
                int stopRecTime = this.GetCameraRecordingTimeByReader(cameraId);

                if (stopRecTime == -1)
                    stopRecTime = GetCameraRecordingTimeByLink(cameraId);

                // Skipping -1 here matters because passing it to Task.Delay would make the stop
                // wait forever.
                if (stopRecTime != -1)
                    StopRecording(stopRecTime, cameraId, cameraType);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #region HikVision

        #region Dahua
        /// <summary>
        /// Passes the event's entity to clients unchanged as a DAHUA_VIDEO_RECORD pooling event,
        /// with nothing stored.
        /// </summary>
        private void OnDahuaRecording(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaRecording");
               
                ServerRemoting.FirePoolingEvent(AC215Commands.DAHUA_VIDEO_RECORD, args.ent);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnDahuaCommand(object sender, DahuaCommandEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaCommand " + args.Info.tDesc + " " + args.Command.ToString());

                // Commands for a camera id missing from dctDahuaCameras are dropped without a log
                // entry.
                if (dctDahuaCameras.ContainsKey(args.Info.ID))
                {
                    // The camera object gets the latest Info from the command before the command
                    // runs, so the start and stop calls below use these settings.
                    dctDahuaCameras[args.Info.ID].Info = args.Info;

                    switch (args.Command)
                    {
                        case eDahuaCommand.START_MOTION_DETECTION:
                            dctDahuaCameras[args.Info.ID].StartMotionDetection();
                            break;
                        case eDahuaCommand.STOP_MOTION_DETECTION:
                            dctDahuaCameras[args.Info.ID].StopMotionDetection();
                            break;
                        case eDahuaCommand.START_RECORDING:
                            // The recording duration is passed as a DateTime: the TimeSpan is
                            // added to BaseEntityInfo.DEFAULT_DATE, so the offset from that base
                            // date is the duration.
                            StartRecording(args.Info, BaseEntityInfo.DEFAULT_DATE.Add(args.RecordingDuration));
                            break;
                        case eDahuaCommand.STOP_RECORDING:
                            // The stop runs only when the Dahua client is initialised and the
                            // camera is connected. Otherwise nothing is stopped and no event is
                            // fired.
                            if(DahuaNetClient.Instance.IsInit && dctDahuaCameras[args.Info.ID].IsConnected)
                            {
                                dctDahuaCameras[args.Info.ID].StopRecording(false);

                                // The event is stamped with the time read from the camera's own
                                // clock, not the server's clock.
                                SetFireEvent(dctDahuaCameras[args.Info.ID].Info, dctDahuaCameras[args.Info.ID].GetDateTime(), eEventLocation.Dahua, false);
                            }
                            
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

        /// <summary>
        /// Picks the inserted or not-inserted title from args.HaspExists, stores it as a message
        /// together with the English form found by GetEngByName, and then notifies clients.
        /// </summary>
        private void OnHaspChanged(object sender, HaspStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHaspChanged " + args.HaspExists.ToString());

                string strTitle = (args.HaspExists) ? Resources.Strings.strHASPInserted : Resources.Strings.strLicenseKeyNotInserted;

                DB.Instance.InsertMessageForm(strTitle, Resources.Strings.GetEngByName(strTitle), "License Key", "License Key", "");

                ServerRemoting.FireHaspStatusChanged(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }


        /// <summary>
        /// Passes the snapshot arguments straight to clients, with nothing stored.
        /// </summary>
        private void OnTerminalSnapshot(object sender, TerminalSnapshotEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnTerminalSnapshot");
                ServerRemoting.FireTerminalSnapshotMessage(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #region IVL
        /// <summary>
        /// Only logs. The sender is cast to VitraxServerObject, so any other sender type raises
        /// InvalidCastException, which the catch logs.
        /// </summary>
        private void OnServerConnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerConnected " + ((VitraxServerObject)sender).Info.tDesc);

            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnServerDisconnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerDisconnected " + ((VitraxServerObject)sender).Info.tDesc);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Stores a motion or motion-end event and passes it to clients, along with the camera
        /// options and an optional snapshot. The upload time comes from the Vitrax server's clock,
        /// while the real time is the local clock at the moment of handling.
        /// </summary>
        private void OnMotionStatus(object sender, MotionStatusEventArgs args)
        {
            try
            {
                VitraxServerObject server = (VitraxServerObject)sender;

                RILCommonDebug.DBG("OnMotionStatus " + args.Camera.tCameraIdent + " " + args.Motion.ToString());

                EventPanelInfo eventInfo = new EventPanelInfo
                {
                    IdPanel = args.Camera.PanelId,
                    IdNetwork = args.Camera.NetworkId,
                    iEventType = (byte)(args.Motion ? eCameraEventType.Motion : eCameraEventType.MotionEnd),
                    iEventSource = args.Camera.GetEventSource(),
                    tDesc = args.Camera.tDesc,
                    CameraId = args.Camera.ID,
                    dtEventUpload = server.ServerTime,
                    dtEventReal = DateTime.Now
                };

                // A null result becomes an empty array, so the Any call below works and clients
                // always get a non-null options array.
                CameraOptionsInfo[] opts = DB.Instance.GetCameraOptionsByCamera(args.Camera.ID) ?? new CameraOptionsInfo[0];
                // True when at least one option asks for a popup on motion without live video.
                // With no options it is false.
                bool bLiveVideoPopupOnMotion = opts.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);

                // From here on the instance returned by InsertEvent is used, both for the snapshot
                // and for the clients, not the locally built one.
                eventInfo = DB.Instance.InsertEvent(eventInfo);

                CameraSnapshotsInfo snapshotInfo = null;
                // A snapshot is made when the camera asks for motion snapshots or when a popup
                // needs one. Otherwise clients receive a null snapshot.
                if (args.Camera.bMotionSnapshot || bLiveVideoPopupOnMotion)
                {
                    snapshotInfo = CreateSnapshot(eventInfo, args.Camera);
                }

                ServerRemoting.FireMotionStatus(new MotionStatusReceivedEventArgs
                        (
                        args.Camera,
                        args.Motion,
                        opts,
                        eventInfo,
                        snapshotInfo
                        ));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnConnectionFailed(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxConnectionFailed " + ((VitraxServerObject)sender).Info.tDesc);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }

        }

        /// <summary>
        /// Stores the camera, updates cached recording flags, stores a start or stop event, and
        /// notifies clients. The flags cached on the server-side camera change only when DB raised
        /// the event. The flags on the panel change whatever the sender.
        /// </summary>
        private void OnRecordStatus(object sender, RecordStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnRecordStatus " + args.Camera.tCameraIdent + " " + args.Recording.ToString());

                DB.Instance.UpdateCameraViTrax(args.Camera);

                CameraOptionsInfo[] opts = DB.Instance.GetCameraOptionsByCamera(args.Camera.ID);
                VitraxServerObject server = null;

                if (dctVitrax.ContainsKey(args.Camera.ServerVitraxId))
                {
                    server = dctVitrax[args.Camera.ServerVitraxId];

                    // LastRecordStatus is updated only when the sender is DB and the server knows
                    // the camera by tCameraIdent.
                    if ((sender is DB) && server[args.Camera.tCameraIdent] != null)
                    {
                        server[args.Camera.tCameraIdent].LastRecordStatus = args.Recording;
                    }
                }


                // Only a panel of type Panel in an existing network gets its flag. bChanelB
                // chooses the channel B flag, and every other camera sets channel A.
                if (NetworksManager.Instance.IsNetworkExist(args.Camera.NetworkId)
                    && NetworksManager.Instance.GetNetwork(args.Camera.NetworkId)[args.Camera.PanelId] is Panel)
                {
                    Panel panel = NetworksManager.Instance.GetNetwork(args.Camera.NetworkId)[args.Camera.PanelId] as Panel;
                    if (args.Camera.bChanelB)
                    {
                        panel.CameraBRecordingNow = args.Recording;
                    }
                    else
                    {
                        panel.CameraARecordingNow = args.Recording;
                    }
                }

                EventPanelInfo eventCameraStatus = new EventPanelInfo
                {
                    iEventType = (byte)(args.Recording ? eCameraEventType.RecordingStart : eCameraEventType.RecordingStop),
                    CameraId = args.Camera.ID,
                    tDesc = args.Camera.tDesc + "-" + (args.CompName == string.Empty ? ServerRoot.CompanySolution.tSoftwareName + " " + Resources.Strings.strServer : args.CompName),
                    IdPanel = args.Camera.PanelId,
                    IdNetwork = args.Camera.NetworkId,
                    iEventSource = args.Camera.GetEventSource(),
                    dtEventUpload = (server != null && server.Connected) ? server.ServerTime : EventPanelInfo.UNKNOWN_DATE,
                    dtEventReal = args.Real,
                };

                // The returned event replaces the local one, and that instance is the one sent to
                // clients.
                eventCameraStatus = DB.Instance.InsertEvent(eventCameraStatus);

                ServerRemoting.FireRecordStatus(new RecordStatusReceivedEventArgs(args.Camera, args.Recording, opts, eventCameraStatus));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

        #region HikVision
        /// <summary>
        /// Only logs. The sender and args are not read.
        /// </summary>
        private void OnHikVisionConnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionConnected");
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnHikVisionDisconnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionDisconnected");
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp); ;
            }
        }

        /// <summary>
        /// Casts the sender to HikVisionCameraObject and passes its Info to HikVisionMotion with
        /// true for a start. The stop handler below passes false.
        /// </summary>
        private void OnHikVisionMotionStart(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionMotionStart");

                HikVisionMotion(((HikVisionCameraObject)sender).Info, true);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnHikVisionMotionStop(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionMotionStop");
                HikVisionMotion(((HikVisionCameraObject)sender).Info, false);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }

        }

        /// <summary>
        /// Only logs. The record status in args is not read.
        /// </summary>
        private void OnHikVisionRecordStatusChanged(object sender, HikVisionRecordStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionRecordStatusChanged");
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Has no try/catch, and neither does the disconnect handler. Both only log.
        /// </summary>
        private void OnDahuaConnected(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaConnected");
        }

        private void OnDahuaDisconnected(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaDisconnected");
        }

        /// <summary>
        /// Unlike the HikVision handlers, this casts the sender itself to DahuaCameraInfo, not to a
        /// camera object, so a different sender type raises InvalidCastException, which the catch
        /// logs.
        /// </summary>
        private void OnDahuaMotionStart(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaMotionStart");

                DahuaMotion((DahuaCameraInfo)sender, true);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnDahuaMotionStop(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaMotionStop");
                DahuaMotion((DahuaCameraInfo)sender, false);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Has no try/catch, so any exception here goes back to the code that raised the event.
        /// Start or stop is read from camera.Recording, not from args, while the description comes
        /// from args.Camera. The event is stored through the Dahua-specific DB path and is not sent
        /// to clients.
        /// </summary>
        private void OnDahuaRecordStatusChanged(object sender, DhuaRecordStatusEventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaRecordStatusChanged");

            DahuaCameraObject camera = (DahuaCameraObject)sender;

            EventPanelInfo eventCameraStatus = new EventPanelInfo
            {
                iEventType = camera.Recording ? (byte)eCameraEventType.RecordingStart : (byte)eCameraEventType.RecordingStop,
                CameraId = camera.Info.ID,
                tDesc = args.Camera.tDesc + " " + ServerRoot.CompanySolution.tSoftwareName + " " + Resources.Strings.strServer,
                iEventSource = (byte)eEventLocation.Dahua,
                dtEventUpload = camera.GetDateTime(),
                dtEventReal = DateTime.Now,
            };
            DB.Instance.DahuaCamera.InsertEventDahuaRecording(eventCameraStatus);
        }
        #endregion

        #region HLX

        /// <summary>
        /// Writes to the DB only when the DB version or the firmware version differs from
        /// args.PreviousState. Clients are notified every time. The entity is cast to
        /// AbstractHlxPanelInfo, so another entity type throws, the catch logs it, and clients are
        /// not notified.
        /// </summary>
        private void OnPanelInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnPanelInformationReceived " + args.Entity.tDesc);

                if (((AbstractHlxPanelInfo)args.Entity).fDBVersion != args.PreviousState.fDBVersion || ((AbstractHlxPanelInfo)args.Entity).tFWVersion != args.PreviousState.tFWVersion)
                {
                    DB.Instance.UpdateHlxPanelInfoVersion((AbstractHlxPanelInfo)args.Entity);
                }

                ServerRemoting.FireHlxPanelInformationReceived(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }


        private void OnAcknowledgeReceived(object sender, HlxCommandResponseEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAcknowledgeReceived " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command.ToString() + " " + args.Acknowledge.ToString());

                // Any reply other than ACK is stored as a "Download failed" message. Its detail
                // text comes from HlxAcknowledgeResponse called on a clone of the network's panel
                // info.
                if (args.Acknowledge != eHlxAcknowledgeResponse.ACK)
                {
                    AbstractHlxPanelInfo panel = ((HlxNetwork)sender).Info.Clone() as AbstractHlxPanelInfo;

                    DB.Instance.InsertMessage(new MessageInfo(
                        Resources.Strings.strDownload + " " + Resources.Strings.strFailed,
                        "Download failed",
                        0,
                        false,
                        panel.HlxAcknowledgeResponse(args.Acknowledge),
                        "HLX panel",
                        ((HlxNetwork)sender).Info.tDesc,
                        ServerRoot.CompanySolution.tSoftwareName + " " + Resources.Strings.strServer));
                }


                // Clients get the acknowledgement whatever its value. The DB update below runs
                // after this call, so an exception from it does not stop the notification.
                ServerRemoting.FireHlxAcknowledgeReceived(args);
                // The installer-code update runs only for an ACK of Door_Settings_Write. It is
                // stored from the network's live Info, not from the clone.
                if (args.Command == eHlxCommands.Door_Settings_Write && args.Acknowledge == eHlxAcknowledgeResponse.ACK)
                {
                    DB.Instance.UpdateHlxPanelInfoInstallerCodeOld(((HlxNetwork)sender).Info);
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }


        /// <summary>
        /// Only logs and forwards the wrong block number to clients. Nothing is stored.
        /// </summary>
        private void OnWrongBlockReceived(object sender, HlxWrongNumberEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnWrongBlockReceived " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command.ToString() + " " + args.BlockNumber.ToString());

                ServerRemoting.FireHlxWrongBlockReceived(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        /// <summary>
        /// Forwards the automation configuration to clients with no DB write. The key-option
        /// handler below works the same way.
        /// </summary>
        private void OnAutomationConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAutomationConfigurationReceived " + args.Entity.tDesc);
                ServerRemoting.FireHlxAutomationConfigurationReceived(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        private void OnAutomationKeyOptionReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAutomationKeyOptionReceived " + args.Entity.tDesc);
                ServerRemoting.FireHlxAutomationKeyOptionReceived(args);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        #endregion HLX

        #endregion HikVision
    }
}
