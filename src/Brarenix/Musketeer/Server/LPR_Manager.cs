/*
 * Manages license plate recognition agents per camera and turns their plate reads into access
 * decisions. AddLuxLpr, UpdateLuxLpr and the remove methods maintain a dictionary of detection
 * agents keyed by camera ID. Each agent's RecognizedPlateEvent is wrapped by AddLuxLPRCamera into
 * a message and handed to the push delegate given to the constructor. OnPlateDetected passes a
 * sender and plate list to ProcessPlateList. That method finds the camera, loads its LPR outputs,
 * checks the vehicle against its access group and time zone, raises OpenOutput when access is
 * granted, and stores and pushes at most one access event per plate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.PushSDK;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public class LPR_Manager
    {
        /// <summary>
        /// Detection agents keyed by camera entity ID. A key may map to null, and RemoveLuxLpr
        /// still drops such an entry.
        /// </summary>
        private readonly Dictionary<int, IPlateDetectionAgent> _plateDetectorDictionary;

        /// <summary>
        /// Receives a BaseVideoMessage for every plate-detected event from a registered agent, so
        /// the agent's event handler does no processing itself.
        /// </summary>
        private Action<BaseMessage> _push;

        public LPR_Manager(Action<BaseMessage> push)
        {
            this._push = push;
            this._plateDetectorDictionary = new Dictionary<int, IPlateDetectionAgent>();
        }

        /// <summary>
        /// Arguments are the output slot, whole seconds of gate delay, the remaining tenths of a
        /// second, and the panel that owns the output.
        /// </summary>
        internal event Action<int, int, int, BasePanelInfo> OpenOutput;

        internal void ProcessPlateList(IPlateDetectionAgent sender, PlateList e, RemotingServer pushEvent)
        {

            // Returns immediately, without logging, when CryptoHelper.IsEnabled(344) reports true.
            if (Resources.CryptoHelper.IsEnabled(344)) return;

            RILCommonDebug.DBG("LPR_Manager.LuxLpr()", false, "LPR_Manager.LuxLpr()", "LPR_Manager", 28);

            try
            {
                // Only the first plate in the list is evaluated, and any further entries are
                // ignored. An empty list leaves platesInfo null, which leads to the early exit
                // below.
                PlateData platesInfo = e.GetPlates().FirstOrDefault();

                CameraViTraxInfo senderInfo = sender.Info;

                LPROutputInfo[] cameraLpr = null;

                CameraViTraxInfo lprCam = null;

                if (platesInfo != null)
                {

                    //Get cameraLpr and LPROutputInfo[]
                    try
                    {
                        // The camera is looked up by comparing each registered agent's description
                        // with the camera name carried by the plate, not by taking the sender's
                        // own Info. Any exception here is logged and leaves cameraLpr null.
                        lprCam = _plateDetectorDictionary.Values.Where(plate => ((BaseEntityInfo)plate.Info).tDesc == platesInfo.CameraName).Select(plate => plate.Info).FirstOrDefault();
                        if (lprCam != null)
                        {
                            cameraLpr = ServerDatabase.Instance.GetLPROutputByLPRCameraId(((BaseEntityInfo)lprCam).ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex, true, "LPR_Manager.LuxLpr()", "LPR_Manager", 49);
                    }
                }

                //No platesInfo or cameraLpr => no cameras data => exit from method
                if (cameraLpr == null || cameraLpr.Length == 0)
                {
                    RILCommonDebug.DBG(string.Format("No camera was found with desc '{0}'. Check that the driver that sends events has the same name as in camera configuration. ", ((BaseEntityInfo)senderInfo).ID), true, "LPR_Manager.LuxLpr()", "LPR_Manager", 55);
                    return;
                }

                // Each LPR output of the camera is handled independently, so one read can open
                // several panel outputs.
                foreach (LPROutputInfo lprOut in cameraLpr)
                {
                    //check if an event may be fired for this recognized plate
                    if (CreateLprEventLock(platesInfo.RecogniztionDate, ((BaseEntityInfo)lprCam).ID, lprOut.PanelId) == false)
                    {
                        RILCommonDebug.DBG(string.Format("Recognized plate '{0}' on date to '{1}' event doesn't send because the same plate was recognized 3.6sec ago.", platesInfo.RecognizedPlate, platesInfo.RecogniztionDate.ToString()), false, "LPR_Manager.LuxLpr()", "LPR_Manager", 67);
                        continue;
                    }

                    EventPanelInfo eventPanelInfo = new EventPanelInfo
                    {
                        IdPanel = lprOut.PanelId,
                        tDesc = ((BaseEntityInfo)senderInfo).tDesc,
                        CameraId = ((BaseEntityInfo)senderInfo).ID,
                        dtEventReal = platesInfo.RecogniztionDate
                    };

                    // Stays SubReasonERROR unless a later branch names a more specific reason.
                    // This default is also used when the wrong-camera check below overrides a
                    // grant.
                    eEventDetailsAccessDenied subType = eEventDetailsAccessDenied.SubReasonERROR;

                    bool allowAccess = false;

                    // Validate plates
                    if (VehicleInfo.ValidatePlate(platesInfo.RecognizedPlate, sender.PlateCode) == false)
                    {
                        RILCommonDebug.DBG(string.Format("'{0}' Invalid Vehicle", platesInfo.RecognizedPlate), false, "LPR_Manager.LuxLpr()", "LPR_Manager", 82);
                    }
                    else
                    {
                        // Get vehicle info by plate
                        VehicleInfo vehicle = ServerDatabase.Instance.GetVehicleByPlateNumber(platesInfo.RecognizedPlate);

                        if (vehicle == null)
                        {
                            RILCommonDebug.DBG(string.Format("'{0}' Not Associated to User", platesInfo.RecognizedPlate), false, "LPR_Manager.LuxLpr()", "LPR_Manager", 88);
                            subType = eEventDetailsAccessDenied.SubReasonNoEntitesFound;
                        }
                        else
                        {
                            // The AlwaysOpen access group grants access with no time zone or
                            // camera check.
                            if (vehicle.AccessGroup == (int)eSpecialAccesGroup.AlwaysOpen)
                            {
                                allowAccess = true;
                            }
                            else
                            {
                                VehicleAccessGrpCameraTZInfo[] cameraTz = ServerDatabase.Instance.GetCameraTZByAcc(vehicle.AccessGroup);

                                int idTimeZone = 0;

                                if (cameraTz.Length == 0)
                                {
                                    RILCommonDebug.DBG("cameras time zone not exist", false, "LPR_Manager.LuxLpr()", "LPR_Manager", 103);
                                }
                                else
                                {
                                    idTimeZone = cameraTz.First().IdTimeZone; // for the first camera in the list
                                }

                                bool hasAccessByTimeZone = TimezoneChecker.Instance.IsTimezoneNow(idTimeZone);

                                if (hasAccessByTimeZone)
                                {
                                    allowAccess = true;
                                }
                                else
                                {
                                    subType = eEventDetailsAccessDenied.SubReasonTimeZone;
                                }

                                // Only the first camera/time zone row is consulted. A time zone
                                // grant is revoked when that row belongs to a different LPR camera
                                // than the one that read the plate.
                                if (cameraTz.Length == 0 || cameraTz.First().IdLPRCamera != ((BaseEntityInfo)lprCam).ID)
                                {
                                    subType = eEventDetailsAccessDenied.SubReasonERROR;

                                    allowAccess = false; // plate read from wrong camera
                                }
                            }
                        }

                        if (allowAccess)
                        {
                            // cconvert to sec (comes in 1/10th)
                            int delaySec = (int)senderInfo.dOpenGateDelay;
                            // For example, a delay of 2.5 gives delaySec 2 and delayReminder 5. A
                            // delay of 2.37 gives 2 and 4, because Convert.ToInt32 rounds 3.7 to
                            // the nearest integer.
                            int delayReminder = Convert.ToInt32((senderInfo.dOpenGateDelay - delaySec) * 10);

                            BasePanelInfo panelInfo = ServerDatabase.Instance.GetPanelsById(lprOut.PanelId);

                            try
                            {
                                // An exception from an OpenOutput subscriber is logged here, so
                                // the granted event is still recorded and pushed.
                                OpenOutput?.Invoke(lprOut.wOtputSlot, delaySec, delayReminder, panelInfo);
                            }
                            catch (Exception ex)
                            {
                                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager.LuxLpr()", "LPR_Manager", 148);
                            }


                            //push event - Access Granted Vehicle            
                            eventPanelInfo.iEventType = (byte)eEventTypeGranted.AccessGrantedVehicle;
                            eventPanelInfo.iEventSubType = (byte)EventSubSubtypeGranted.GrantedByAccessCard; //default - in access is granted by vehicle => sub type it's a card. 
                        }
                        else
                        {
                            //push event - Access Denied Vehicle
                            eventPanelInfo.iEventType = (byte)eEventTypeDenied.AccessDeniedVehicle;
                            eventPanelInfo.iEventSubType = (byte)subType;
                        }

                        eventPanelInfo.iEventSource = (byte)GlobalVariables.eGroupEventsSrc.LPREvent;

                        // The user's name is appended only when the vehicle is linked to a user ID
                        // above zero. Otherwise the event shows just the plate text.
                        if (vehicle != null && vehicle.UserId > 0)
                        {
                            eventPanelInfo.tFullName = $"{platesInfo.RecognizedPlate} - {vehicle.tUserFullName}";
                            eventPanelInfo.IdEmpNum = vehicle.UserId;
                        }
                        else
                        {
                            eventPanelInfo.tFullName = platesInfo.RecognizedPlate;
                        }

                        // UsedForEvent is set on the shared plate object after the first insert.
                        // When a camera has several outputs, only the first one that reaches this
                        // point creates an event, while later outputs may still open their gates.
                        if (platesInfo.UsedForEvent == false)
                        {
                            // The returned object from InsertEvent replaces the local one before
                            // it is pushed, so subscribers receive the stored version.
                            eventPanelInfo = ServerDatabase.Instance.InsertEvent(eventPanelInfo);
                            pushEvent.FireAccessEvent(AC215Commands.CMD_PUSH_EVENT, eventPanelInfo);

                            platesInfo.UsedForEvent = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager.LuxLpr()", "LPR_Manager", 181);
            }
        }

        /// <summary>
        /// Expects sender to be an IPlateDetectionAgent and e to be a PlateList. A failed cast
        /// throws inside the try and is only logged.
        /// </summary>
        internal void OnPlateDetected(object sender, EventArgs e, RemotingServer pushEvent)
        {
            /*
             * object sender = tag in listinfo (double click LPR hardware camera), 
             * e = it's a PlateList with all recognized plates (MAYBE DUPLICATED PLATES)
            */
            try
            {
                RILCommonDebug.DBG("LPR_Manager.LuxLpr", false, "LPR_Manager.LuxLpr", "LPR_Manager", 196);

                ProcessPlateList((IPlateDetectionAgent)sender, (PlateList)(object)e, pushEvent);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager.LuxLpr", "LPR_Manager", 201);
            }
        }

        public void AddLuxLpr(CameraViTraxInfo info)
        {
            // Unlike ProcessPlateList, this method proceeds only when CryptoHelper.IsEnabled(348)
            // reports true.
            if (!Resources.CryptoHelper.IsEnabled(348)) return;
            try
            {
                // An ID already present is left unchanged, so calling this twice for one camera
                // neither replaces nor resubscribes the agent.
                if (!this._plateDetectorDictionary.ContainsKey(((BaseEntityInfo)info).ID))
                {
                    RILCommonDebug.DBG("AddLuxLpr()", false, "AddLuxLpr()", "LPR_Manager", 215);

                    var serverInfo = new LPRServerInfo();
                    serverInfo.MonitorPath = string.Empty;
                    serverInfo.DataPlatePath = string.Empty;
                    // The agent is built with an empty monitor path taken from a fresh
                    // LPRServerInfo.
                    IPlateDetectionAgent plateDetectionAgentNetw = new DetectionAgentNetw(serverInfo.MonitorPath, ServerDatabase.Instance.LPRCamera, ServerDatabase.Instance.Common);
                    plateDetectionAgentNetw.Info = info;
                    plateDetectionAgentNetw.RecognizedPlateEvent += new EventHandler(AddLuxLPRCamera);

                    this._plateDetectorDictionary.Add(((BaseEntityInfo)info).ID, plateDetectionAgentNetw);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "AddLuxLpr()", "LPR_Manager", 235);
            }
        }

        public void RemoveAllLPRs()
        {
            // The loop terminates because RemoveLuxLpr removes every key taken from Keys,
            // including keys whose agent is null.
            while (this._plateDetectorDictionary.Count > 0)
            {
                RemoveLuxLpr(this._plateDetectorDictionary.Keys.ElementAt(0));
            }
        }
        
        public void AddLuxLPRCamera(object sender, EventArgs args)
        {
          
            // Action separated from related. Lock out of thread 's not relevant. All logic and operation actions uses by separated thread.
            try
            {
                // The sender and args are passed on unchanged and tagged with
                // LuxriotPlateDetected. Any failure in the push delegate is logged rather than
                // raised back into the agent.
                _push(new BaseVideoMessage(sender, args, VideoOperation.LuxriotPlateDetected));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager.AddLuxLPRCamera", "LPR_Manager", 257);
            }

        }

        public void RemoveLuxLpr(int id)
        {
            RILCommonDebug.DBG("RemoveLuxLpr()", false, "RemoveLuxLpr()", "LPR_Manager", 264);
            if (_plateDetectorDictionary.ContainsKey(id))
            {
                // Every removed agent is closed and unsubscribed before it is dropped from the
                // dictionary.
                if (_plateDetectorDictionary[id] != null) // after switch off LPR option 
                {
                    var clear = _plateDetectorDictionary[id];
                    clear.Close();
                    // Unsubscribing with a new EventHandler works because delegates compare equal
                    // when they share the same target and method.
                    clear.RecognizedPlateEvent -= new EventHandler(AddLuxLPRCamera);
                }

                this._plateDetectorDictionary.Remove(id);
            }
        }

        public void UpdateLuxLpr(CameraViTraxInfo infoToUpdate)
        {
            // Returns without changes when CryptoHelper.IsEnabled(352) reports true.
            if (Resources.CryptoHelper.IsEnabled(352)) return;
            try
            {
                // A registered camera is removed only when LPR is now disabled, and an
                // unregistered one is added only when LPR is enabled. A registered, still-enabled
                // camera keeps its existing agent and its old Info.
                if (this._plateDetectorDictionary.ContainsKey(((BaseEntityInfo)infoToUpdate).ID))
                {
                    if (!infoToUpdate.bLPREnabled) // required it's for disable bLPREnabled for any camera. 
                    {
                        RemoveLuxLpr(((BaseEntityInfo)infoToUpdate).ID);
                    }
                }
                else
                {
                    if (infoToUpdate.bLPREnabled) // required it's for enable bLPREnabled for any time. 
                    {
                        AddLuxLpr(infoToUpdate);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager", "LPR_Manager", 300);
            }

        }

        /// <summary>
        /// Decides whether an event may be processed for one panel. The result is true when the
        /// camera has no linked LPR inputs at all, or when at least one of its inputs on this panel
        /// is in OffState. It is false otherwise, including when linked inputs exist only on other
        /// panels or any lookup throws. Example: two inputs on panel 3, one On and one Off, gives
        /// true.
        /// </summary>
        private bool CreateLprEventLock(DateTime dateRecpLpr, int idLprCam, int panelId)
        {

            bool res = false;
            try
            {
                InputLprInfo[] inputsByLprCam;

                inputsByLprCam = ServerDatabase.Instance.Common.GetEntitiesByOtherEntityId<InputLprInfo, CameraViTraxInfo>(idLprCam);

                if (inputsByLprCam == null || inputsByLprCam.Length == 0)
                {
                    res = true;
                }
                else
                {
                    IEnumerable<byte> inputSlotList = inputsByLprCam.Where(p => p.PanelId == panelId).Select(p => p.wOtputSlot);

                    foreach (byte inputSlot in inputSlotList)
                    {

                        // First throws if the panel has no input with this slot. The catch below
                        // then turns that into false.
                        InOutInfo inputInfo = ServerDatabase.Instance.GetInputsByPanel(panelId).Where(p => p.IdInOut == inputSlot).First();

                        if (((BaseEntityInfo)inputInfo).wStatus == (ushort)eInOutStatus.OffState)
                        {
                            res = true; // continue access to gate...
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "LPR_Manager", "LPR_Manager", 348);

                res = false;
            }

            return res;
        }
    }
}
