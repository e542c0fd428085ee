/*
 * Passes camera lookups and changes, and card automation records, from server callers to singleton
 * data-access objects, and tells subscribers which networks and camera servers a camera change
 * touched. Each method first calls EnsureReadyAndTrack, then runs the data-access call inside a
 * try block. A failed read is logged and then retried by calling the same method again, unless the
 * two caller-frame names reported by RILCommonDebug are equal, in which case it returns null.
 * Failed writes are logged and are not retried. Camera inserts, updates and deletes end by raising
 * CamerasUpdated through a lock-free handler field; card automation changes raise no event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data.SqlTypes;
using System.Reflection;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Collections.Generic;

using Brarenix.Musketeer.Shared.RILShared;
using Resources;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Database access mechanism
    /// </summary>
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders,
        ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel,
        ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
        IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings,
        IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting,
        IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
        IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat,
        IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite,
        ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region IViTraxServer Members

        public Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByReaderId(int IdReader)
        {
            // This call sits outside the try block, so an exception it throws reaches the caller
            // directly instead of being logged or retried.
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByReaderId(IdReader);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                // The retry goes back through the whole method, including EnsureReadyAndTrack. A
                // second failure returns null only if the caller-frame names compare equal on that
                // pass, so callers must handle a null array.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByReaderId(IdReader);
            }
        }

        public CameraViTraxInfo[] GetCamerasLPR()
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CameraViTraxDB.Instance.GetCamerasLPR();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                // Reads use the same retry-or-null rule, so null here means the failure was logged
                // and the retry was not taken.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCamerasLPR();
            }
        }

        public Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByPanelId(int PanelId)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByPanelId(PanelId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByPanelId(PanelId);
            }
        }

        public Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int IdServer)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByVitraxServerId(IdServer);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByVitraxServerId(IdServer);
            }
        }

        public Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo InsertCameraViTrax(Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo CameraViTrax)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                var res = CameraViTraxDB.Instance.InsertCameraViTrax(CameraViTrax);
                // The network and server sent in the event are looked up from the argument's ID
                // and ServerVitraxId, not from res. If a lookup or an event handler throws, the
                // catch returns null even though the insert already ran.
                OnCamerasUpdated(GetNetworkByCamera(CameraViTrax.ID), GetTraxServerByID(CameraViTrax.ServerVitraxId));
                return res;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                // An insert is not retried, unlike the reads above, because running it again could
                // insert the row twice.
                return null;
            }
        }

        public void UpdateCameraViTrax(Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo CameraViTrax)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                CameraViTraxDB.Instance.UpdateCameraViTrax(CameraViTrax);
                // The event is raised only when the update succeeds. An exception from the lookups
                // or a handler is logged and swallowed like a failed update.
                OnCamerasUpdated(GetNetworkByCamera(CameraViTrax.ID), GetTraxServerByID(CameraViTrax.ServerVitraxId));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
            }
        }

        public void DeleteCameraViTrax(int IdCamera)
        {
            // The delete runs only when CryptoHelper.IsEnabled returns true for this flag.
            // Otherwise the method does nothing at all, not even the readiness tracking.
            if (CryptoHelper.IsEnabled(264))
            {
                EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
                try
                {

                    // The camera is read before the delete because its network and server can't be
                    // resolved once the row is gone. If no camera is found, the dereference below
                    // throws and is logged, and nothing is deleted.
                    var cam = CameraViTraxDB.Instance.GetCameraViTraxById(IdCamera);
                    // The cast makes the implicitly typed array a BaseEntityInfo[], so it can hold
                    // both a network entity and a server entity.
                    var tosend = new[] { (BaseEntityInfo)GetNetworkByCamera(cam.ID), GetTraxServerByID(cam.ServerVitraxId) };
                    CameraViTraxDB.Instance.DeleteCameraViTrax(IdCamera);
                    // The event is raised only after the delete succeeds, using the entities
                    // captured before it.
                    OnCamerasUpdated(tosend);
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                }
            }
        }

        public void DeleteCameraViTraxByPanel(int PanelNum)
        {
            if (CryptoHelper.IsEnabled(268))
            {
                EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
                try
                {
                    List<BaseEntityInfo> send = new List<BaseEntityInfo>();
                    List<int> srvs = new List<int>();
                    send.Add(GetNetworkByCamera(PanelNum));
                    // Where is evaluated lazily during the foreach, so the srvs.Add calls inside
                    // the loop filter out later cameras on the same server. For example, cameras
                    // on servers 3, 3 and 5 yield servers 3 and 5 once each. The cameras come
                    // through the public wrapper, which can return null; Where then throws, the
                    // exception is logged, and nothing is deleted.
                    var cameras = GetCameraViTraxByPanelId(PanelNum).Where(x => !srvs.Contains(x.ServerVitraxId));
                    foreach (CameraViTraxInfo s in cameras)
                    {
                        srvs.Add(s.ServerVitraxId);
                        send.Add(GetTraxServerByID(s.ServerVitraxId));
                    }

                    // The servers are collected before this delete, because the panel's cameras
                    // can no longer be listed afterwards.
                    CameraViTraxDB.Instance.DeleteCameraViTraxByPanel(PanelNum);
                    OnCamerasUpdated(send.ToArray());
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                }
            }
        }

        public void DeleteCameraViTraxByVitraxServer(int ServerVitraxId)
        {
            if (CryptoHelper.IsEnabled(272))
            {
                EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
                try
                {
                    // The camera array is fetched before the delete. The later query enumerates
                    // these in-memory objects and does not go back to the database.
                    var cameras = CameraViTraxDB.Instance.GetCameraViTraxByVitraxServerId(ServerVitraxId);
                    CameraViTraxDB.Instance.DeleteCameraViTraxByVitraxServer(ServerVitraxId);

                    List<int> panels = new List<int>();
                    List<BaseEntityInfo> send = new List<BaseEntityInfo>() { GetTraxServerByID(ServerVitraxId) };
                    // Panels are de-duplicated lazily by ID as the query is enumerated, so each
                    // affected panel appears once after the server in the event payload. A camera
                    // that is no network's camera adds none.
                    foreach (NetworkInfo n in cameras.Select(x => GetNetworkByCamera(x.ID)).Where(x => x != null && !panels.Contains(x.ID)))
                    {
                        panels.Add(n.ID);
                        send.Add(n);
                    }
                    // The payload is the server followed by each affected network. If no camera
                    // maps to a network, only the server is sent.
                    OnCamerasUpdated(send.ToArray());
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                }
            }
        }

        //event hanlders added here
        // Declare the event.
        public event EventHandler<EntityEventArgs> CamerasUpdated
        {
            // This is a lock-free subscribe. The loop builds a combined delegate from the value it
            // last read and stores it only if the field still holds that value. If another thread
            // changed the field in between, CompareExchange returns the newer value and the loop
            // tries again.
            add
            {
                EventHandler<EntityEventArgs> current, previous = camerasUpdatedHandler;
                do
                {
                    current = previous;
                    previous = Interlocked.CompareExchange(ref camerasUpdatedHandler, (EventHandler<EntityEventArgs>)Delegate.Combine(current, value), current);
                } while (previous != current);
            }
            // Unsubscribing uses the same compare-and-retry loop with Delegate.Remove. Removing a
            // handler that was never added leaves the invocation list as it was.
            remove
            {
                EventHandler<EntityEventArgs> current, previous = camerasUpdatedHandler;
                do
                {
                    current = previous;
                    previous = Interlocked.CompareExchange(ref camerasUpdatedHandler, (EventHandler<EntityEventArgs>)Delegate.Remove(current, value), current);
                } while (previous != current);
            }
        }

        /// <summary>
        /// For fast refresh, light alerts to certain groups in UI
        /// </summary>
        private void OnCamerasUpdated(params BaseEntityInfo[] ids)
        {
            // The field is copied to a local first, so a concurrent unsubscribe that sets it to
            // null between the check and the call can't cause a null invocation. Handlers run
            // synchronously on the calling thread. Any exception they throw ends up in the calling
            // write method's catch block.
            EventHandler<EntityEventArgs> handler = camerasUpdatedHandler;
            if (handler != null) handler(this, new EntityEventArgs(ids));
        }

        #endregion

        #region "ICardAutomation"

        public CardAutomationInfo GetCardAutomationById(int id)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CardAutomationsDB.Instance.GetCardAutomationById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                // Card automation reads follow the same logged retry-or-null rule as the camera
                // reads.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCardAutomationById(id);
            }
        }

        public CardAutomationInfo[] GetCardAutomations()
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CardAutomationsDB.Instance.GetCardAutomations();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCardAutomations();
            }
        }

        public CardAutomationInfo[] GetCardAutomationsWithCards(bool exceptShown)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CardAutomationsDB.Instance.GetCardAutomationsWithCards(exceptShown);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCardAutomationsWithCards(exceptShown);
            }
        }

        public void DeleteCardAutomation(int id)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Unlike the camera deletes, this one has no CryptoHelper flag check and raises no
                // event. A failure is visible only in the log.
                CardAutomationsDB.Instance.DeleteCardAutomation(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
            }
        }

        public int InsertCardAutomation(CardAutomationInfo info)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                return CardAutomationsDB.Instance.InsertCardAutomation(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
                // A failed insert is reported to the caller only as 0, plus a log entry. It is not
                // retried.
                return 0;
            }
        }

        public void UpdateCardAutomation(CardAutomationInfo info)
        {
            EnsureReadyAndTrack(MethodInfo.GetCurrentMethod().Name);
            try
            {
                // A failed update is logged and swallowed, so the caller gets no sign that it
                // failed.
                CardAutomationsDB.Instance.UpdateCardAutomation(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
            }
        }

        #endregion
    }
}
