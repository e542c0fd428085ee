/*
 * Gives the server database its access-area, access-group and access-group reader/time-zone
 * operations by forwarding each call to the matching data class (AccAreaDB, AccGrpDB or
 * AccReaderTZDB) through its Instance property. Every method first calls EnsureReadyAndTrack with
 * an entry message, then makes the data call inside a try/catch. The catch logs the exception
 * through RILCommonDebug.ErrorLog and does not rethrow it. Query methods may then retry themselves
 * once and otherwise return null or 0. Insert methods return 0 on failure, and void methods simply
 * return, so callers learn of failures only through those values.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using Brarenix.Musketeer.Server.ACDAL;
using Microsoft.Win32;
using Brarenix.Musketeer.Shared.AppCommon;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase :
        IServerDB,
        IAccessGrp,
        IGeneralCComm,
        IACComm,
        ICards,
        IDepartment,
        IDoors,
        IHasAlarm,
        IEmployees,
        IEvent,
        IHoliday,
        IMessage,
        INetworks,
        IPanels,
        IReaders,
        ITimeZone,
        IOperator,
        IAccReaderTZ,
        IProtocol,
        IAreaReader,
        IAccessArea,
        IStatusMap,
        ISiteCode,
        IInput,
        IOutput,
        IInputGroup,
        IOutputGroup,
        IInputPanel,
        IOutputPanel,
        ILinksPanel,
        ILinkAlarmPC,
        IAntipReader,
        IGlobalAp,
        ISlot,
        IDownload,
        IEmployeeUserField,
        IBackup,
        IRun,
        IColor,
        IUserField,
        IUserFieldList,
        ICompanyDetails,
        IPanelFilter,
        IAlarm,
        IViTraxServer,
        ICameraViTrax,
        ICameraOptions,
        ICameraSnapshots,
        IReaderAccess,
        IDoorWarning,
        INetworksDaylight,
        IEventFilter,
        IHlxPanel,
        IHlxAutomationSettings,
        IHlxMessage,
        IHlxZone,
        IHlxEnrollment,
        IHlxDelays,
        IHlxAutoArming,
        IHlxSirens,
        IHlxGeneralSecurity,
        IHlxExtendedOption,
        IHlxCommunication,
        IHlxGprs,
        IHlxPrivateReporting,
        IHlxCentralStation,
        IHlxMiscellaneous,
        IHlxProtocol,
        IHlxSecurity,
        IHlxEvent,
        IHLXACLink,
        IHLXACLinkVideoPopup,
        IHLXDoorRemoteActivation,
        IHLXReaderRemoteActivation,
        IUserGroupCarParking,
        IExtraAction,
        ITASchedule,
        ITAPayment,
        ITABreak,
        ITATimegroup,
        ITAReaders,
        ITAReport,
        ITAPreview,
        ITAEvents,
        ITADetails,
        IReaderRuleData,
        IReaderFormat,
        IReaderFormatRules,
        IUserCardAndCardGroup,
        ICardAutomations,
        ICardClubDesign,
        IUserStatus,
        IHikVisionServer,
        IHikVisionCamera,
        IInterlink,
        ICardDesignField,
        ITimeKeeper,
        Brarenix.Musketeer.Shared.ACCSInterface.ISite,
        ILprServer,
        IVehicle,
        IVehicleManufactor,
        IVehicleType,
        IVehicleAccessGroup,
        IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region AccessArea

        // Removes an access area identified by a whole AccAreaInfo rather than by an id; which
        // fields of info matter is up to AccAreaDB. An exception is logged and swallowed, so the
        // caller gets no signal that the delete failed.
        public void DeleteAccessAreaWithAccInfo(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info)
        {
            // This call sits outside the try block, so an exception thrown by the readiness check
            // reaches the caller instead of being logged here; the same holds in every method
            // below.
            EnsureReadyAndTrack("About to enter function DeleteAccessAreaWithAccInfo");
            try
            {
                AccAreaDB.Instance.DeleteAccessAreaWithAccInfo(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteAccessAreaWithAccInfo", BuildNumber.VersionStr, 771);
            }
        }

        // Id-based counterpart of DeleteAccessAreaWithAccInfo; a failure is likewise only logged.
        public void DeleteAccessArea(int id)
        {
            EnsureReadyAndTrack("About to enter function DeleteAccessArea");
            try
            {
                AccAreaDB.Instance.DeleteAccessArea(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteAccessArea", BuildNumber.VersionStr, 787);
            }
        }

        // On success it returns whatever AccAreaDB.InsertAccessArea produces for the new area.
        public int InsertAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info)
        {
            EnsureReadyAndTrack("About to enter function InsertAccessArea");
            try
            {
                return AccAreaDB.Instance.InsertAccessArea(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function InsertAccessArea", BuildNumber.VersionStr, 804);
            }
            // Reached only when the insert threw. A caller can detect failure by testing for 0
            // only if the data layer never returns 0 for a successful insert.
            return 0;
        }

        // Convenience overload that passes noevents as false to the two-argument form.
        public void UpdateAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info)
        {
            UpdateAccessArea(info, false);
        }

        // The noevents flag goes unchanged to AccAreaDB.UpdateAccessArea, which decides what it
        // affects.
        public void UpdateAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info, bool noevents)
        {
            EnsureReadyAndTrack("About to enter function UpdateAccessArea");
            try
            {
                AccAreaDB.Instance.UpdateAccessArea(info, noevents);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function UpdateAccessArea", BuildNumber.VersionStr, 826);
            }
        }

        // Public entry for the counter update; it always passes noevents as false to the internal
        // overload, so only code inside this assembly can pass true.
        public void UpdateAccessAreaCounter(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info)
        {
            UpdateAccessAreaCounter(info, false);
        }

        // Unlike the counter update, this maximum-counter update has no noevents parameter and
        // goes straight to AccAreaDB.
        public void UpdateAccessAreaMaxCounter(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info)
        {
            EnsureReadyAndTrack("About to enter function UpdateAccessAreaMaxCounter");
            try
            {
                AccAreaDB.Instance.UpdateAccessAreaMaxCounter(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function UpdateAccessAreaMaxCounter", BuildNumber.VersionStr, 847);
            }
        }

        // Declared internal, so callers outside the assembly reach it only through the public
        // overload with noevents false.
        internal void UpdateAccessAreaCounter(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info, bool noevents)
        {
            EnsureReadyAndTrack("About to enter function UpdateAccessAreaCounter");
            try
            {
                AccAreaDB.Instance.UpdateAccessAreaCounter(info, noevents);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function UpdateAccessAreaCounter", BuildNumber.VersionStr, 863);
            }
        }

        #endregion

        #region AccessGrp

        // Returns every access group as AccGrpInfo entries taken from AccGrpDB.
        public Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo[] GetAccessGrp()
        {
            EnsureReadyAndTrack("About to enter function GetAccessGrp");
            try
            {
                return AccGrpDB.Instance.GetAccessGrp();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetAccessGrp", BuildNumber.VersionStr, 878);
                // Retry rule shared by the query methods here. After logging, the names
                // GetCallerFunction reports for stack depths one and two are compared. If they
                // differ, the method calls itself once more with the same arguments and returns
                // that result. If they match, control falls through to the null return. The retry
                // runs inside the catch block, so an exception escaping EnsureReadyAndTrack during
                // the retry goes to the original caller.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccessGrp();
            }
            // Reached when the data call threw and no retry was made; callers receive null, not an
            // exception, and must check for it.
            return null;
        }

        // Looks up one access group by id, with the same log-and-retry handling; null can mean
        // either a failure or whatever AccGrpDB returns for an unknown id.
        public Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo GetAccessGrpById(int id)
        {
            EnsureReadyAndTrack("About to enter function GetAccessGrpById");
            try
            {
                return AccGrpDB.Instance.GetAccessGrpById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetAccessGrpById", BuildNumber.VersionStr, 892);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccessGrpById(id);
            }
            return null;
        }

        // Same data as GetAccessGrp but as a DataSet, for callers that bind to tables.
        public System.Data.DataSet GetAccessGrpDS()
        {
            EnsureReadyAndTrack("About to enter function GetAccessGrpDS");
            try
            {
                return AccGrpDB.Instance.GetAccessGrpDS();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetAccessGrpDS", BuildNumber.VersionStr, 906);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccessGrpDS();
            }
            return null;
        }

        // On failure it returns 0, just like InsertAccessArea.
        public int InsertAccGrp(Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo info)
        {
            EnsureReadyAndTrack("About to enter function InsertAccGrp");
            try
            {
                return AccGrpDB.Instance.InsertAccGrp(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function InsertAccGrp", BuildNumber.VersionStr, 924);
            }
            return 0;
        }

        // Writes the changed group through AccGrpDB; a failure is logged and the method returns
        // normally.
        public void UpdateAccGrp(Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo info)
        {
            EnsureReadyAndTrack("About to enter function UpdateAccGrp");
            try
            {
                AccGrpDB.Instance.UpdateAccGrp(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function UpdateAccGrp", BuildNumber.VersionStr, 941);
            }
        }

        // Deletes by id; a failure is only logged, so a group that still exists afterwards gives
        // the caller no error.
        public void DeleteAccGrp(int id)
        {
            EnsureReadyAndTrack("About to enter function DeleteAccGrp");
            try
            {
                AccGrpDB.Instance.DeleteAccGrp(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteAccGrp", BuildNumber.VersionStr, 957);
            }
        }
        #endregion

        #region AccReaderTZ

        // Returns all access-group reader/time-zone rows from AccReaderTZDB.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetAccReaderTZ()
        {
            EnsureReadyAndTrack("About to enter function GetAccessGrp");
            try
            {
                return AccReaderTZDB.Instance.GetAccReaderTZ();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetAccReaderTZ", BuildNumber.VersionStr, 972);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccReaderTZ();
            }
            return null;
        }

        // Forwards the id unchanged; which rows count as "not never" is decided inside
        // AccReaderTZDB.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id)
        {
            EnsureReadyAndTrack("About to enter function GetAccReaderTZ");
            try
            {
                return AccReaderTZDB.Instance.GetAccReadresNotNeverByAccTZ(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetAccReaderTZ", BuildNumber.VersionStr, 986);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccReadresNotNeverByAccTZ(id);
            }
            return null;
        }

        // Rows for one access group id, with the same null-on-failure and one-retry handling.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAcc(int id)
        {
            EnsureReadyAndTrack("About to enter function GetReadresTZByAcc");
            try
            {
                return AccReaderTZDB.Instance.GetReadresTZByAcc(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetReadresTZByAcc", BuildNumber.VersionStr, 1000);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByAcc(id);
            }
            return null;
        }

        // Narrows the rows by both the group id and the time zone tz.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz)
        {
            EnsureReadyAndTrack("About to enter function GetReadresTZByAccTZ");
            try
            {
                return AccReaderTZDB.Instance.GetReadresTZByAccTZ(id, tz);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetReadresTZByAccTZ", BuildNumber.VersionStr, 1014);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByAccTZ(id, tz);
            }
            return null;
        }

        // Narrows by group id, time zone tz and reader rdr together.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr)
        {
            EnsureReadyAndTrack("About to enter function GetReadresTZByAllParam");
            try
            {
                return AccReaderTZDB.Instance.GetReadresTZByAllParam(id, tz, rdr);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetReadresTZByAllParam", BuildNumber.VersionStr, 1028);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByAllParam(id, tz, rdr);
            }
            return null;
        }

        // Returns a count, not rows. On failure it gives 0 when no retry is made, so a failed
        // query and a group/reader pair with no rows return the same value. For example, id 5 with
        // reader 2 yields 0 in both cases.
        public int GetReadresTZNumByAccessGroupReader(int id, int rdr)
        {
            EnsureReadyAndTrack("About to enter function GetReadresTZByAllParam");
            try
            {
                return AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(id, rdr);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetReadresTZByAllParam", BuildNumber.VersionStr, 1043);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZNumByAccessGroupReader(id, rdr);
            }
            // Count fallback used when the data call threw and the caller check blocked a retry.
            return 0;
        }

        // Looks up rows by a single id and returns an array, so several rows may come back for it.
        public Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByID(int id)
        {
            EnsureReadyAndTrack("About to enter function GetReadresTZByAccTZ");
            try
            {
                return AccReaderTZDB.Instance.GetReadresTZByID(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function GetReadresTZByAccTZ", BuildNumber.VersionStr, 1057);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByID(id);
            }
            return null;
        }

        // Deletes using a whole AccReaderTZInfo; which fields select the rows is up to
        // AccReaderTZDB.DeleteAccReaderTZByTZ.
        public void DeleteAccReaderTZByTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo info)
        {
            EnsureReadyAndTrack("About to enter function DeleteAccReaderTZByTZ");
            try
            {
                AccReaderTZDB.Instance.DeleteAccReaderTZByTZ(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteAccReaderTZByTZ", BuildNumber.VersionStr, 1074);
            }
        }

        // Id-based delete; errors are logged and swallowed.
        public void DeleteAccReaderTZById(int id)
        {
            EnsureReadyAndTrack("About to enter function DeleteAccReaderTZById");
            try
            {
                AccReaderTZDB.Instance.DeleteAccReaderTZById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteAccReaderTZById", BuildNumber.VersionStr, 1090);
            }
        }

        // Passes the whole array to the data layer in one call. An exception therefore ends the
        // call with a single log entry, and what was deleted before it depends on AccReaderTZDB.
        public void DeleteMassAccReaderTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] artz)
        {
            EnsureReadyAndTrack("About to enter function DeleteMassAccReaderTZ");
            try
            {
                AccReaderTZDB.Instance.DeleteMassAccReaderTZ(artz);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function DeleteMassAccReaderTZ", BuildNumber.VersionStr, 1106);
            }
        }

        // Returns the data layer's result on success and 0 after a logged failure.
        public int InsertAccReaderTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo info)
        {
            EnsureReadyAndTrack("About to enter function InsertAccReaderTZ");
            try
            {
                return AccReaderTZDB.Instance.InsertAccReaderTZ(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "About to exit function InsertAccReaderTZ", BuildNumber.VersionStr, 1122);
            }
            return 0;
        }
        #endregion



    }
}
