#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Resources;

#endregion

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Database class singleton
    /// </summary>
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone,
        IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup,
        IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails,
        IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage,
        IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation,
        IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink,
        ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region DB INTERFACE MEMBERS
        #region IEntities
        #region IReaders

        /// <summary>
        /// Returns the information on all "ReaderInfo" entities with the specific reader format from the database
        /// </summary>
        /// <returns>Return the requested All "ReaderInfo" entities</returns>
        public ReaderInfo[] GetReadersByReaderFormat(int id)
        {
            // Every public member first calls EnsureReadyAndTrack with its own lookup key, and
            // that key is passed again to ErrorLog. The same key must be used in both places so
            // log entries match the tracked call.
            EnsureReadyAndTrack(CryptoHelper.LookupString(45496));
            try
            {
                return ReaderDB.Instance.GetReadersByReaderFormat(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45496), CryptoHelper.LookupString(16914), 11090);
                // Inside this retry, the caller at depth 1 and the caller at depth 2 are this same
                // method, so the check fails and null is returned. A failing call is therefore
                // retried at most once before it gives up.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReadersByReaderFormat(id)
                    : null;
            }
        }

        /// <summary>
        /// Returns the information on all "ReaderInfo" entities from the database
        /// </summary>
        /// <returns>Return the requested All "ReaderInfo" entities</returns>
        public ReaderInfo[] GetReaders()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45548));
            try
            {
                return ReaderDB.Instance.GetReaders();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45548), CryptoHelper.LookupString(16914), 11104);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReaders()
                    : null;
            }
        }

        /// <summary>
        /// Returns the number of readers in db
        /// </summary>
        /// <returns>Return the int value</returns>
        public int GetReadersNum()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45572));
            try
            {
                return ReaderDB.Instance.GetReadersNum();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45572), CryptoHelper.LookupString(16914), 11118);
                // On a second failure this returns 0. Callers see an empty reader table instead of
                // an error.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReadersNum()
                    : 0;
            }
        }

        /// <summary>
        /// Returns the information on all "ReaderInfo" entities for a specified door ID from the database
        /// <param name="door">Door ID</param>
        /// </summary>		
        /// <returns>Return the requested All "ReaderInfo" entities</returns>
        public ReaderInfo[] GetReadersByDoor(int door)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45602));
            try
            {
                return ReaderDB.Instance.GetReadersByDoor(door);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45602), CryptoHelper.LookupString(16914), 11132);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReadersByDoor(door)
                    : null;
            }
        }

        /// <summary>
        /// Returns the information on all "ReaderInfo" entities for a specified panel ID from the database
        /// <param name="pnlid">panel ID</param>
        /// </summary>		
        /// <returns>Return the requested All "ReaderInfo" entities</returns>
        public ReaderInfo[] GetReadersByPanel(int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45638));
            try
            {
                return ReaderDB.Instance.GetReadersByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45638), CryptoHelper.LookupString(16914), 11146);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReadersByPanel(pnlid)
                    : null;
            }
        }

        /// <summary>
        /// Returns the information on "ReaderInfo" entity by specified for reader ID and Panel ID from the database
        /// <param name="rdr">Reader ID</param>
        /// <param name="pnlid">Panel ID</param>
        /// </summary>		
        /// <returns>Return the requested "ReaderInfo" entity</returns>
        public ReaderInfo GetReaderBySlot(byte rdr, int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45676));
            try
            {
                // A reader is identified here by its slot number on a panel, not by its database
                // ID.
                return ReaderDB.Instance.GetReaderBySlot(rdr, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45676), CryptoHelper.LookupString(16914), 11160);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReaderBySlot(rdr, pnlid)
                    : null;
            }
        }

        /// <summary>
        /// Returns the information on all "ReaderInfo" free entities for a specified access ID from the database
        /// <param name="acc">Access ID</param>
        /// </summary>		
        /// <returns>Return the requested All "ReaderInfo" entities</returns>
        public ReaderInfo[] GetReadersFreeByAcc(int acc)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45710));
            try
            {
                return ReaderDB.Instance.GetReadersFreeByAcc(acc);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45710), CryptoHelper.LookupString(16914), 11174);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetReadersFreeByAcc(acc)
                    : null;
            }
        }

        /// <summary>
        /// Returns the information the readers and the Access group by reader according to the Access Group ID.
        /// </summary>
        public AccessGroupReadersInfo GetAllReadersAndAccessGroups(int IdAccGrp)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45752));
            try
            {
                return ReaderDB.Instance.GetAllReadersAndAccessGroups(IdAccGrp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45752), CryptoHelper.LookupString(16914), 11188);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetAllReadersAndAccessGroups(IdAccGrp)
                    : null;
            }
        }
        /// <summary>
        /// Update the information reader status on the database
        /// <param name="rdr">ReaderInfo</param>
        /// </summary>
        public void UpdateReaderStatus(ReaderInfo rdr)
        {
            // Status updates raise no ReadersUpdated event. Only UpdateReader notifies
            // subscribers.
            EnsureReadyAndTrack(CryptoHelper.LookupString(45812));
            try
            {
                // Update methods with no return value never retry. A failure is only logged, and
                // the caller gets no sign of it.
                ReaderDB.Instance.UpdateReaderStatus(rdr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45812), CryptoHelper.LookupString(16914), 11205);
            }
        }
        /// <summary>
        /// Update the information reader on the database
        /// <param name="info">Reader Info</param>
        /// </summary>
        public void UpdateReader(ReaderInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45852));
            try
            {
                ReaderDB.Instance.UpdateReader(info);
                // Subscribers receive the reader's panel, looked up by info.IdPanel, not the
                // reader itself. If the panel lookup throws after the write, the row stays updated
                // but no event is raised.
                OnEntityUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45852), CryptoHelper.LookupString(16914), 11222);
            }
        }

        /// <summary>
        /// Update the information readers by reader format id on the database
        /// <param name="id">Reader Format ID</param>
        /// </summary>
        public void UpdateReadersByReaderFormat(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45880));
            try
            {
                // Same rule as the other updates: an exception is logged and swallowed, and no
                // retry is made.
                ReaderDB.Instance.UpdateReadersByReaderFormat(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45880), CryptoHelper.LookupString(16914), 11238);
            }
        }

        /// <summary>
        /// Update the information reader on the database
        /// <param name="wReader">Reader Index</param>
        /// <param name="IdPanel">Panel Id</param>
        /// <param name="bAntipassEnabled">Antipass Enabled</param>
        /// </summary>
        public void UpdateDoorAntipassEnabled(int wReader, int IdPanel, bool bAntipassEnabled)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45938));
            try
            {
                // Only the reader addressed by wReader on IdPanel is changed. The array overload
                // below updates all doors of one panel in a single call.
                ReaderDB.Instance.UpdateDoorAntipassEnabled(wReader, IdPanel, bAntipassEnabled);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45938), CryptoHelper.LookupString(16914), 11254);
            }
        }

        /// <summary>
        /// This function updates the antipass status of all doors
        /// </summary>
        public void UpdateDoorsAntipassEnabled(int IdPanel, bool[] bAntipassEnabled)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(45992));
            try
            {
                // Each element of bAntipassEnabled holds the flag for one door of this panel. How
                // elements map to readers is decided by ReaderDB.
                ReaderDB.Instance.UpdateDoorsAntipassEnabled(IdPanel, bAntipassEnabled);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(45992), CryptoHelper.LookupString(16914), 11270);
            }
        }
        /// <summary>
        /// Get from Reader table bHasAntipass 
        /// <param name="ID">Reader Id</param>
        /// </summary>		
        /// <returns>bHasAntipass</returns>
        public bool HasAntipass(long ID)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(46048));
            try
            {
                return ReaderDB.Instance.HasAntipass(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46048), CryptoHelper.LookupString(16914), 11283);
                // On a failure that repeats, the short-circuit returns false without calling
                // again. Callers cannot tell "no antipassback" apart from "lookup failed twice".
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && HasAntipass(ID);
            }
        }
        /// <summary>
        /// Get from Reader table Alarms or Antipass Configuration
        /// <param name="ID">Reader Id</param>
        /// </summary>		
        /// <returns>Alarms or antipass configuration</returns>
        public byte HasAlarmsOrAntipass(long ID)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(46074));
            try
            {
                return ReaderDB.Instance.HasAlarmsOrAntipass(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46074), CryptoHelper.LookupString(16914), 11297);
                // On a second failure this returns 0, which cannot be told apart from a stored
                // configuration of 0.
                return (byte)(RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? HasAlarmsOrAntipass(ID)
                    : 0);

            }
        }
        #endregion
        #region Event Reader Sync

        /// <summary>
        /// Generates Event when the reader table has been updated
        /// </summary>
        public event EventHandler<EntityEventArgs> ReadersUpdated
        {
            // Subscribing swaps in a combined delegate with compare-and-exchange instead of a
            // lock. If another thread changed readersUpdatedHandler between the read and the swap,
            // the exchange fails and the loop retries with the newer list, so no concurrent
            // subscription is lost.
            add
            {
                EventHandler<EntityEventArgs> current;
                EventHandler<EntityEventArgs> updated;
                do
                {
                    current = readersUpdatedHandler;
                    updated = (EventHandler<EntityEventArgs>)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref readersUpdatedHandler, updated, current) != current);
            }
            // Unsubscribing uses the same compare-and-exchange loop. Removing a handler that was
            // never added leaves the list unchanged, and the loop still ends after one pass.
            remove
            {
                EventHandler<EntityEventArgs> current;
                EventHandler<EntityEventArgs> updated;
                do
                {
                    current = readersUpdatedHandler;
                    updated = (EventHandler<EntityEventArgs>)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref readersUpdatedHandler, updated, current) != current);
            }
        }

        private void OnEntityUpdated(BaseEntityInfo info)
        {
            // The handler is copied to a local before the null check. A concurrent unsubscribe
            // that empties the list after the check then cannot cause the invocation to hit null.
            var handler = readersUpdatedHandler;
            if (handler != null)
            {
                // Handlers run on the calling thread, inside the caller's try block. In
                // UpdateReader, an exception thrown by a subscriber is logged as a failure of that
                // update even though the database write has already finished.
                handler(this, new EntityEventArgs(info, info.ID));
            }
        }
        #endregion
        #region IRun 
        /// <summary>
        /// Updates the run entity info in the db
        /// <param name="info">Run info</param>
        /// <param name="pcname">PC name</param>
        /// </summary>		
        public void UpdateRun(RunInfo info, string pcname)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(46116));
            try
            {
                // The external-photos flag is applied to EmployeesDB before the run row is
                // written. If RunDB.UpdateRun then throws, the in-memory flag already holds the
                // new value while the database keeps the old one.
                EmployeesDB.Instance.bExternalFiles = info.bExternalPhotos;
                RunDB.Instance.UpdateRun(info, pcname);
                // SetParams runs only after the database write succeeds, so in-memory parameters
                // never get ahead of a failed write.
                ApplyRunInfo(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46116), CryptoHelper.LookupString(16914), 11329);
            }
        }
        /// <summary>
        /// Returns the info of the run entity on the db
        /// </summary>		
        /// <returns>Run info</returns>
        public RunInfo GetRun()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(46138));
            try
            {
                // On a second failure this returns null, so callers must check the result before
                // reading fields.
                return RunDB.Instance.GetRun();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46138), CryptoHelper.LookupString(16914), 11342);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetRun()
                    : null;
            }
        }
        /// <summary>
        /// Returns the info of the run entity on the db without the readiness check
        /// </summary>		
        /// <returns>Run info</returns>
        internal static RunInfo GetRunWithoutDBChecking()
        {
            try
            {
                // This is static and skips EnsureReadyAndTrack, so it can be called without an
                // instance. It also never retries and returns null on any failure.
                return RunDB.Instance.GetRun();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46154), CryptoHelper.LookupString(16914), 11355);
                return null;
            }
        }

        /// <summary>
        /// Returns the info of the run entity on the db by pc name
        /// </summary>		
        /// <returns>Run info</returns>
        public RunInfo GetRunWithPcName(string pcname)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(46204));
            try
            {
                // Same single-retry rule as GetRun. A missing or failing pcname lookup ends in
                // null.
                return RunDB.Instance.GetRunWithPcName(pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46204), CryptoHelper.LookupString(16914), 11369);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetRunWithPcName(pcname)
                    : null;
            }
        }
        #endregion IRun
        #endregion IEntities
        #region
        private void OnRunInfoChanged(object sender, EntityEventArgs args)
        {
            try
            {
                // GetRun can return null after two failures. The field reads below would then
                // throw, and that exception is caught here, so the three flags keep their earlier
                // values.
                RunInfo run = GetRun();
                logAllMessages = run.bShowdownloadSucceed;
                SavePanelFailedMessage = run.bSavePanelFailedMessages;
                PopupOnCommunicationLost = run.bPopupOnCommunicationLost;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(46240), CryptoHelper.LookupString(16914), 11385);
            }
        }
        #endregion
        #endregion DB INTERFACE MEMBERS
    }
}
