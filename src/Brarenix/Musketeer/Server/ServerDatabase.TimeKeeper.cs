/*
 * Exposes the time-keeper operations of the server database as thin wrappers over data-layer
 * singletons reached through BaseDB<T>.Instance, which are TATimegroupDB for time groups and
 * TimeKeeperDB for everything else. Most methods first call EnsureReadyAndTrack with a label and
 * then forward their arguments unchanged. Most of them catch any exception, log it through
 * RILCommonDebug.ErrorLog under the "TimeKeeper" category, and return a default value (nothing, 0
 * or false), so callers cannot tell a failure apart from that default. The exceptions are the five
 * array-returning fetch methods, which let errors propagate. A restart-synchronization event is
 * kept in the restartSyncHandler delegate field, updated without locks and raised on demand.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using System.ComponentModel;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards,
                            IDepartment, IDoors, IEmployees, IHasAlarm, IEvent, IHoliday, IMessage, 
                            INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol,
                            IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup,
                            IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload,
                            IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter,
                            IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
                            INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment,
                            IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
                            IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
                            IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
                            ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
                            IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
                            IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor,
                            IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region ITimeKeeper Members

        // Deletes a time group by id through TATimegroupDB. A failure is logged and swallowed, so
        // the method returns normally whether or not the row was removed.
        public void DeleteTimegroup(int info)
        {
            // This call sits outside the try block, so anything it throws reaches the caller
            // instead of being logged here; the same holds in every method below.
            EnsureReadyAndTrack("DB.DeleteTimegroup");

            try
            {
                BaseDB<TATimegroupDB>.Instance.DeleteTimegroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteTimegroup", "TimeKeeper", 12818);
                return;
            }
        }

        // Returns whatever TATimegroupDB.InsertTimegroup returns. When an exception is caught the
        // result is 0, so callers see 0 on failure.
        public int InsertTimegroup(TATimegroupInfo info)
        {
            EnsureReadyAndTrack("DB.InsertTimegroup");

            try
            {
                return BaseDB<TATimegroupDB>.Instance.InsertTimegroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertTimegroup", "TimeKeeper", 12834);
                return 0;
            }
        }

        // Updates a time group from the given info; errors are logged and not rethrown.
        public void UpdateTimegroup(TATimegroupInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateTimegroup");

            try
            {
                BaseDB<TATimegroupDB>.Instance.UpdateTimegroup(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateTimegroup", "TimeKeeper", 12851);
                return;
            }
        }

        // Runs the time-keeper import with both flags passed straight through and returns the data
        // layer's result.
        public bool ImportToTimeKeeper(bool bEx, bool bNoData)
        {
            EnsureReadyAndTrack("DB.ImportToTimeKeeper");

            try
            {
              return  BaseDB<TimeKeeperDB>.Instance.ImportToTimeKeeper(bEx, bNoData);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.ImportToTimeKeeper", "TimeKeeper", 12869);
                // After logging, this compares the caller names at depths 1 and 2. If they match,
                // it returns false; otherwise it calls itself again with the same flags. Whether a
                // second attempt happens therefore depends on which frames sit above this catch.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? false : ImportToTimeKeeper(bEx, bNoData);
            }
        }

        // Raises DoRestartSyncronization synchronously on the calling thread. Unlike the other
        // members, it does no readiness check.
        public void RestartSyncronization()
        {
            // Copying the field into a local first means a concurrent unsubscribe between the null
            // test and the call cannot leave a null delegate to invoke.
            EventHandler handler = restartSyncHandler;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        // Custom accessors replace the compiler-generated ones, so every change to
        // restartSyncHandler goes through the compare-and-swap loops below.
        public event EventHandler DoRestartSyncronization
        {
            add
            {
                EventHandler current;
                EventHandler updated;
                // Delegates are immutable, so Combine builds a new instance. CompareExchange
                // stores it only if the field still holds the value read at the start of the pass.
                // If another thread changed the field in between, the comparison fails and the
                // loop rereads and retries. For example, with two subscribers racing, one wins the
                // swap and the other loops once and combines onto the winner's delegate.
                do
                {
                    current = restartSyncHandler;
                    updated = (EventHandler)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref restartSyncHandler, updated, current) != current);
            }
            remove
            {
                EventHandler current;
                EventHandler updated;
                // Same retry pattern as add. Delegate.Remove returns the original delegate when
                // value is not subscribed, and returns null when the last handler is removed. A
                // null field is what RestartSyncronization's null check guards against.
                do
                {
                    current = restartSyncHandler;
                    updated = (EventHandler)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref restartSyncHandler, updated, current) != current);
            }
        }

        // Asks TimeKeeperDB whether the time-keeper database exists. On an exception it logs and
        // applies the same caller-name comparison as ImportToTimeKeeper to choose between
        // returning false and asking again.
        public bool IsTimeKeeperDBExists()
        {
            EnsureReadyAndTrack("DB.IsTimeKeeperDBExists");

            try
            {
               return BaseDB<TimeKeeperDB>.Instance.IsTimeKeeperDBExists();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.IsTimeKeeperDBExists", "TimeKeeper", 12894);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? false : IsTimeKeeperDBExists();
            }
        }

        // Checks validity rather than existence, but both the tracking label and the log entry use
        // "DB.IsTimeKeeperDBExists", so its activity appears under that name. Failures follow the
        // same return-false-or-retry rule.
        public bool IsTimeKeeperDBValid()
        {
            EnsureReadyAndTrack("DB.IsTimeKeeperDBExists");

            try
            {
                return BaseDB<TimeKeeperDB>.Instance.IsTimeKeeperDBValid();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.IsTimeKeeperDBExists", "TimeKeeper", 12908);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? false : IsTimeKeeperDBValid();
            }
        }

        // Returns the employees the data layer reports as added or edited on the time-keeper side.
        // There is no try/catch here or in the next four fetch methods, so database errors
        // propagate to the caller.
        public EmployeeInfo[] EmployeesAddEditByTK()
        {
            EnsureReadyAndTrack("DB.EmployeesAddEditByTK");

            return BaseDB<TimeKeeperDB>.Instance.EmployeesAddEditByTK();
        }

        // Returns the employees the data layer reports as deleted on the time-keeper side.
        public EmployeeInfo[] EmployeesDeleteByTK()
        {
            EnsureReadyAndTrack("DB.EmployeesDeleteByTK");

            return BaseDB<TimeKeeperDB>.Instance.EmployeesDeleteByTK();
        }

               // Returns the cards the data layer reports as added or edited on the time-keeper
               // side.
               public CardInfo[] CardsAddEditByTK()
        {
            EnsureReadyAndTrack("DB.CardsAddEditByTK");

            return BaseDB<TimeKeeperDB>.Instance.CardsAddEditByTK();
        }

        // Returns the cards reported as deleted; like the other fetch methods, any exception
        // passes through.
        public CardInfo[] CardsDeleteByTK()
        {
            EnsureReadyAndTrack("DB.CardsDeleteByTK");

            return BaseDB<TimeKeeperDB>.Instance.CardsDeleteByTK();
        }

        // Returns the cards reported as detached from their user on the time-keeper side.
        public CardInfo[] CardsDetachFromUserByTK()
        {
            EnsureReadyAndTrack("DB.CardsDetachFromUserByTK");

            return BaseDB<TimeKeeperDB>.Instance.CardsDetachFromUserByTK();
        }

        // The public name carries a TK prefix, but the tracking label, the log label and the
        // data-layer call use plain InsertAccGrp. Returns the data layer's result, or 0 if an
        // exception was caught.
        public int TKInsertAccGrp(BaseEntityInfo info)
        {
            EnsureReadyAndTrack("DB.InsertAccGrp");

            try
            {
                return BaseDB<TimeKeeperDB>.Instance.InsertAccGrp(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertAccGrp", "TimeKeeper", 12967);
                return 0;
            }
        }

        // Forwards an access-group update to TimeKeeperDB; errors are logged and swallowed.
        public void TKUpdateAccGrp(BaseEntityInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateAccGrp");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.UpdateAccGrp(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateAccGrp", "TimeKeeper", 12984);
                return;
            }
        }

        // Deletes an access group by id on the time-keeper side; a failure leaves no trace beyond
        // the log.
        public void TKDeleteAccGrp(int id)
        {
            EnsureReadyAndTrack("DB.DeleteAccGrp");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.DeleteAccGrp(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteAccGrp", "TimeKeeper", 13000);
                return;
            }
        }

        // Returns the data layer's result for a department insert, or 0 when an exception was
        // caught.
        public int TKInsertDepartment(BaseEntityInfo info)
        {
            EnsureReadyAndTrack("DB.InsertDepartment");

            try
            {
                return BaseDB<TimeKeeperDB>.Instance.InsertDepartment(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertDepartment", "TimeKeeper", 13016);
                return 0;
            }
        }

        // Forwards a department update; exceptions are logged, not rethrown.
        public void TKUpdateDepartment(BaseEntityInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateDepartment");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.UpdateDepartment(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateDepartment", "TimeKeeper", 13033);
                return;
            }
        }

        // Deletes a department by id through TimeKeeperDB, logging instead of throwing on failure.
        public void TKDeleteDepartment(int id)
        {
            EnsureReadyAndTrack("DB.DeleteDepartment");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.DeleteDepartment(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteDepartment", "TimeKeeper", 13049);
                return;
            }
        }

        // Unlike the access-group and department inserts, this card insert returns nothing, so the
        // caller receives no result from the data layer.
        public void TKInsertATCard(CardInfo info)
        {
            EnsureReadyAndTrack("DB.InsertATCard");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.InsertATCard(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertATCard", "TimeKeeper", 13065);
                return;
            }
        }

        // Forwards a card update; failures are logged only.
        public void TKUpdateATCard(CardInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateATCard");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.UpdateATCard(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateATCard", "TimeKeeper", 13081);
                return;
            }
        }

        // Deletes a card by id on the time-keeper side; errors are swallowed after logging.
        public void TKDeleteATCard(int id)
        {
            EnsureReadyAndTrack("DB.DeleteATCard");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.DeleteATCard(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteATCard", "TimeKeeper", 13097);
                return;
            }
        }

        // Inserts a user from the given EmployeeInfo; like the card insert, it returns no value.
        public void TKInsertATUser(EmployeeInfo info)
        {
            EnsureReadyAndTrack("DB.InsertATUser");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.InsertATUser(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertATUser", "TimeKeeper", 13113);
                return;
            }
        }

        // Forwards a user update to TimeKeeperDB; exceptions are logged and not rethrown.
        public void TKUpdateATUser(EmployeeInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateATUser");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.UpdateATUser(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateATUser", "TimeKeeper", 13129);
                return;
            }
        }

        // Deletes a user by id; a failed delete is only visible in the log.
        public void TKDeleteATUser(int id)
        {
            EnsureReadyAndTrack("DB.DeleteATUser");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.DeleteATUser(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteATUser", "TimeKeeper", 13145);
                return;
            }
        }

        // Inserts a panel from BasePanelInfo; no value comes back and errors are logged.
        public void TKInsertPanel(BasePanelInfo info)
        {
            EnsureReadyAndTrack("DB.InsertPanel");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.InsertPanel(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertPanel", "TimeKeeper", 13161);
                return;
            }
        }

        // Forwards a panel update; exceptions end at the log call.
        public void TKUpdatePanel(BasePanelInfo info)
        {
            EnsureReadyAndTrack("DB.UpdatePanel");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.UpdatePanel(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdatePanel", "TimeKeeper", 13177);
                return;
            }
        }

        // Deletes a panel by id through TimeKeeperDB, swallowing any exception after logging it.
        public void TKDeletePanel(int id)
        {
            EnsureReadyAndTrack("DB.DeletePanel");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.DeletePanel(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeletePanel", "TimeKeeper", 13193);
                return;
            }
        }

        // Inserts a reader; like the other void inserts, the caller learns nothing of success or
        // failure.
        public void TKInsertReader(ReaderInfo info)
        {
            EnsureReadyAndTrack("DB.InsertReader");

            try
            {
                BaseDB<TimeKeeperDB>.Instance.InsertReader(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertReader", "TimeKeeper", 13209);
                return;
            }
        }
        #endregion
    }
}
