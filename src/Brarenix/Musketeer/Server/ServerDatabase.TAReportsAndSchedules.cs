/*
 * Exposes time-and-attendance readers, reports, schedules and timegroups on the server database
 * object by forwarding each call to the shared instance of TAReadersDB, TAReportDB, TAScheduleDB
 * or TATimegroupDB. Every method first calls EnsureReadyAndTrack with its own "DB." label and then
 * delegates inside a try block. Exceptions from the delegated call are caught and logged through
 * RILCommonDebug.ErrorLog. After logging, Get methods either call themselves once more or return
 * null, Insert methods return 0, and the void methods just return.
 */
using System;
using System.Data;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday,
		IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea,
		IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC,
        IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList,
		ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots,
        IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone,
		IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication,
		IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
        IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign,
        IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor,
        IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
		#region ITime

        public TAReadersInfo[] GetTAReadersByTimegroup(int IdTimegroup)
        {
            // This call sits outside the try block, so anything it throws goes straight to the
            // caller and skips the logging path below. The label passed here is the same one used
            // in the error log.
            EnsureReadyAndTrack("DB.GetTAReadersByTimegroup");
            try
            {
                // BaseDB<TAReadersDB>.Instance supplies the shared data object. No filtering is
                // added here, so the caller gets exactly what that object returns for this
                // timegroup id, including an empty array.
                return BaseDB<TAReadersDB>.Instance.GetTAReadersByTimegroup(IdTimegroup);
            }
            catch (Exception ex)
            {
                // The true flag and the number are passed through unchanged. Each method in this
                // file passes a different number, and the numbers rise in file order from 12492 to
                // 12801.
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAReadersByTimegroup", ApplicationName, 12492);
                // If GetCallerFunction returns different names for levels 1 and 2, the method
                // calls itself again with the same argument; otherwise it returns null. When the
                // levels mean this method and its caller, the retry is called from this method
                // itself, so the names match there and a second failure yields null instead of
                // recursing further.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAReadersByTimegroup(IdTimegroup) : null;
            }
        }

        public void DeleteTAReaders(int IdTimegroup)
        {
            EnsureReadyAndTrack("DB.DeleteTAReaders");
            try
            {
                // If this throws, the error is only logged. The caller receives no signal and
                // cannot tell whether the readers of the timegroup were removed.
                BaseDB<TAReadersDB>.Instance.DeleteTAReaders(IdTimegroup);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteTAReaders", ApplicationName, 12509);
            }
        }

        public int InsertTAReaders(TAReadersInfo TAReaders)
        {
            EnsureReadyAndTrack("DB.InsertTAReaders");
            try
            {
                // The id returned by TAReadersDB is passed back unchanged.
                return BaseDB<TAReadersDB>.Instance.InsertTAReaders(TAReaders);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertTAReaders", ApplicationName, 12525);
                // On failure the caller sees 0 instead of an exception, so callers must treat 0 as
                // "nothing inserted".
                return 0;
            }
        }

        public TAReportInfo[] GetTAReports()
        {
            EnsureReadyAndTrack("DB.GetTAReports");
            try
            {
                return BaseDB<TAReportDB>.Instance.GetTAReports();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAReports", ApplicationName, 12541);
                // This uses the same one-retry rule as GetTAReadersByTimegroup, so a caller must
                // still handle null.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAReports() : null;
            }
        }

        public TAReportInfo[] GetTAReportsAndExcept(bool bExcept)
        {
            EnsureReadyAndTrack("DB.GetTAReportsAndExcept");
            try
            {
                // bExcept is forwarded unchanged; what it includes or leaves out is decided inside
                // TAReportDB.
                return BaseDB<TAReportDB>.Instance.GetTAReportsAndExcept(bExcept);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAReportsAndExcept", ApplicationName, 12555);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAReportsAndExcept(bExcept) : null;
            }
        }

        public TAReportInfo[] GetTAReportsByType(eTAReportType etypeRpt)
        {
            EnsureReadyAndTrack("DB.GetTAReportsByType");
            try
            {
                // The report type enum is passed as given, with no range check in this wrapper.
                return BaseDB<TAReportDB>.Instance.GetTAReportsByType(etypeRpt);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAReportsByType", ApplicationName, 12568);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAReportsByType(etypeRpt) : null;
            }
        }

        public TAReportInfo GetTAReportById(int IdReport)
        {
            EnsureReadyAndTrack("DB.GetTAReportById");
            try
            {
                // A single report is returned. Null can come from TAReportDB itself or from the
                // failure path below, and callers cannot tell these two cases apart.
                return BaseDB<TAReportDB>.Instance.GetTAReportById(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAReportById", ApplicationName, 12582);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAReportById(IdReport) : null;
            }
        }

        public EmployeeInfo[] GetEmployeesTAReport()
        {
            EnsureReadyAndTrack("DB.GetEmployeesTAReport");
            try
            {
                // The employee list for reports comes from TAReportDB rather than from an employee
                // data class, so any change to its selection belongs there.
                return BaseDB<TAReportDB>.Instance.GetEmployeesTAReport();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetEmployeesTAReport", ApplicationName, 12596);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetEmployeesTAReport() : null;
            }
        }

        public EmployeeInfo[] GetEmployeesByReport(TAReportInfo ReportInfo)
        {
            EnsureReadyAndTrack("DB.GetEmployeesByReport");
            try
            {
                // The whole report object is handed over, and a null ReportInfo is not checked
                // here. Any exception it causes inside TAReportDB takes the log-and-retry path.
                return BaseDB<TAReportDB>.Instance.GetEmployeesByReport(ReportInfo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetEmployeesByReport", ApplicationName, 12610);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetEmployeesByReport(ReportInfo) : null;
            }
        }

        public DepartmentInfo[] GetDepartmentsTAReport()
        {
            EnsureReadyAndTrack("DB.GetDepartmentsTAReport");
            try
            {
                // Departments are read through TAReportDB, just as the employees above are.
                return BaseDB<TAReportDB>.Instance.GetDepartmentsTAReport();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetDepartmentsTAReport", ApplicationName, 12624);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetDepartmentsTAReport() : null;
            }
        }

        public void DeleteTAReport(int IdReport)
        {
            EnsureReadyAndTrack("DB.DeleteTAReport");
            try
            {
                // As with DeleteTAReaders, a failure is only logged, and the report row may remain
                // without the caller knowing.
                BaseDB<TAReportDB>.Instance.DeleteTAReport(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteTAReport", ApplicationName, 12638);
            }
        }

        public int InsertTAReport(TAReportInfo info)
        {
            EnsureReadyAndTrack("DB.InsertTAReport");
            try
            {
                // The new report's id comes from TAReportDB.
                return BaseDB<TAReportDB>.Instance.InsertTAReport(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertTAReport", ApplicationName, 12651);
                // Here 0 is the failure value, just as it is in InsertTAReaders and
                // InsertSchedule.
                return 0;
            }
        }

        public void UpdateTAReport(TAReportInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateTAReport");
            try
            {
                // The update is forwarded whole. A failure leaves the stored report unchanged from
                // the caller's view and is only visible in the log.
                BaseDB<TAReportDB>.Instance.UpdateTAReport(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateTAReport", ApplicationName, 12665);
            }
        }

        public TAScheduleInfo[] GetSchedule()
        {
            EnsureReadyAndTrack("DB.GetSchedule");
            try
            {
                // GetSchedule and GetScheduleWork both read from TAScheduleDB, and how their
                // results differ is decided in that class.
                return BaseDB<TAScheduleDB>.Instance.GetSchedule();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetSchedule", ApplicationName, 12680);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetSchedule() : null;
            }
        }

        public TAScheduleInfo[] GetScheduleWork()
        {
            EnsureReadyAndTrack("DB.GetScheduleWork");
            try
            {
                // Returns an array, or null after a failed retry, under the same rule as
                // GetSchedule.
                return BaseDB<TAScheduleDB>.Instance.GetScheduleWork();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetScheduleWork", ApplicationName, 12694);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetScheduleWork() : null;
            }
        }

        public TAScheduleInfo GetScheduleById(int IdSchedule)
        {
            EnsureReadyAndTrack("DB.GetScheduleById");
            try
            {
                // Null here can mean either that no schedule was found or that the lookup failed
                // twice.
                return BaseDB<TAScheduleDB>.Instance.GetScheduleById(IdSchedule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetScheduleById", ApplicationName, 12708);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetScheduleById(IdSchedule) : null;
            }
        }

        public void DeleteSchedule(int info)
        {
            EnsureReadyAndTrack("DB.DeleteSchedule");
            try
            {
                // The int parameter, named info, is forwarded as-is to
                // TAScheduleDB.DeleteSchedule.
                BaseDB<TAScheduleDB>.Instance.DeleteSchedule(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.DeleteSchedule", ApplicationName, 12725);
            }
        }

        public int InsertSchedule(TAScheduleInfo info)
        {
            EnsureReadyAndTrack("DB.InsertSchedule");
            try
            {
                // The value returned by TAScheduleDB is passed back unchanged when no exception
                // occurs.
                return BaseDB<TAScheduleDB>.Instance.InsertSchedule(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.InsertSchedule", ApplicationName, 12741);
                // Returns 0 on any exception, so this case matches the insert methods above.
                return 0;
            }
        }

        public void UpdateSchedule(TAScheduleInfo info)
        {
            EnsureReadyAndTrack("DB.UpdateSchedule");
            try
            {
                // Errors are swallowed after logging, so callers that need confirmation must read
                // the schedule back.
                BaseDB<TAScheduleDB>.Instance.UpdateSchedule(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.UpdateSchedule", ApplicationName, 12758);
            }
        }

        public DataSet GetTAUsersDSByDep(int IdDep)
        {
            EnsureReadyAndTrack("DB.GetTAUsersDSByDep");
            try
            {
                // This method returns an ADO.NET DataSet rather than an info array, and it comes
                // from TATimegroupDB even though the lookup key is a department id.
                return BaseDB<TATimegroupDB>.Instance.GetTAUsersDSByDep(IdDep);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTAUsersDSByDep", ApplicationName, 12773);
                // The retry rule also applies to the DataSet result, so a caller may receive null
                // and must check for it before reading any tables.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTAUsersDSByDep(IdDep) : null;
            }
        }

        public TATimegroupInfo[] GetTimegroups()
        {
            EnsureReadyAndTrack("DB.GetTimegroups");
            try
            {
                // Returns every timegroup that TATimegroupDB yields, with no filtering in this
                // wrapper.
                return BaseDB<TATimegroupDB>.Instance.GetTimegroups();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTimegroups", ApplicationName, 12787);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTimegroups() : null;
            }
        }

        public TATimegroupInfo GetTimegroupById(int IdBreak)
        {
            EnsureReadyAndTrack("DB.GetTimegroupById");
            try
            {
                // The parameter IdBreak is passed as the timegroup id to look up.
                return BaseDB<TATimegroupDB>.Instance.GetTimegroupById(IdBreak);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "DB.GetTimegroupById", ApplicationName, 12801);
                // This last method follows the same pattern as the others: it logs, retries at
                // most once, and then returns null.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTimegroupById(IdBreak) : null;
            }
        }

		#endregion ITime
	}
}
