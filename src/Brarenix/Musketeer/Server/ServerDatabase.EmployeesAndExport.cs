/*
 * Forwards employee, auto-open, export and employee user-field requests from ServerDatabase to the
 * singleton data objects BaseDB<EmployeesDB>, BaseDB<AutoOpenDB> and BaseDB<EmployeeUserFieldDB>,
 * which do the actual work. Every method first calls EnsureReadyAndTrack with a name fetched by
 * CryptoHelper.LookupString (UpdateAutoOpen uses a literal), then delegates inside a try block. On
 * an exception the error is logged with RILCommonDebug.ErrorLog. Most read methods then retry
 * through recursion, guarded by a comparison of two caller frames. Write and export methods
 * instead return a fixed default (0, null or false) or, when void, swallow the exception.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server {
	public sealed partial class ServerDatabase : IServerDB,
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
		ISite,
		ILprServer,
		IVehicle,
		IVehicleManufactor,
		IVehicleType,
		IVehicleAccessGroup,
		IVehicleAccessGrpCameraTZ,
		ILPROutput {

		#region GetEmployeesByPanelDownloadIds

		// Internal and not among the interface members above. It passes pnl and dwn straight to
		// EmployeesDB and returns its nested dictionary as is, with no reshaping here.
		internal Dictionary<int, Dictionary<int, EmployeeInfo>> GetEmployeesByPanelDownloadIds(IEnumerable<int> pnl, int dwn) {
			// This call sits outside the try, so anything it throws reaches the caller directly
			// and skips the log-and-retry path below.
			EnsureReadyAndTrack(CryptoHelper.LookupString(28556));
			try {
				return BaseDB<EmployeesDB>.Instance.GetEmployeesByPanelDownloadIds(pnl, dwn);
			}
			catch (Exception exc) {
				// The first and second arguments repeat the tracking name and a string shared by
				// every method here. The trailing number (4144) differs in each method, so the log
				// entry identifies which wrapper failed.
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28556),
					CryptoHelper.LookupString(16914), 4144);

				// Retry guard: when RILCommonDebug.GetCallerFunction(1) and (2) differ, the method
				// calls itself once more with the same arguments. When they match, it returns
				// null. For example, an outside caller that hits a database error gets a second
				// attempt, and that attempt's own failure is then compared against itself as
				// caller.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetEmployeesByPanelDownloadIds(pnl, dwn)
					: null;
			}
		}

		#endregion

		#region GetEmployeesByDownloadId

		public IEnumerable<EmployeeInfo> GetEmployeesByDownloadId(int dwn, int pnl) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28620));
			try {
				return BaseDB<EmployeesDB>.Instance.GetEmployeesByDownloadId(dwn, pnl);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28620),
					CryptoHelper.LookupString(16914), 4158);
				// Same guard as above. Note the argument order here is (dwn, pnl), the reverse of
				// GetEmployeesByPanelDownloadIds, and it must stay in that order when forwarded.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetEmployeesByDownloadId(dwn, pnl)
					: null;
			}
		}

		#endregion

		#region GetFreeEmpCompany

		public int GetFreeEmpCompany() {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28672));
			try {
				return BaseDB<EmployeesDB>.Instance.GetFreeEmpCompany();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28672),
					CryptoHelper.LookupString(16914), 4172);
				// When the retry is not taken, 0 is returned. A caller cannot tell this apart from
				// a genuine 0 coming from EmployeesDB.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetFreeEmpCompany()
					: 0;
			}
		}

		#endregion

		#region GetAutoOpenByEmployee

		public AutoOpenInfo GetAutoOpenByEmployee(int empid) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28710));
			try {
				return BaseDB<AutoOpenDB>.Instance.GetAutoOpenByEmployee(empid);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28710),
					CryptoHelper.LookupString(16914), 4186);

				// Null from this path means the AutoOpenDB lookup failed. It is the same value the
				// caller sees if AutoOpenDB itself returns null.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetAutoOpenByEmployee(empid)
					: null;
			}
		}

		#endregion

		#region UpdateAutoOpen

		/// <summary>
		/// Stores the auto open of a user (info.IdEmployee), which GetAutoOpenByEmployee reads.
		/// </summary>
		public void UpdateAutoOpen(AutoOpenInfo info) {
			// A literal string is used here rather than CryptoHelper.LookupString, and the catch
			// below logs with only that name.
			EnsureReadyAndTrack("UpdateAutoOpen");
			try {
				BaseDB<AutoOpenDB>.Instance.UpdateAutoOpen(info);
			}
			catch (Exception exc) {
				// No retry and no rethrow. A failed update is only logged, so the caller gets no
				// sign that nothing was stored.
				RILCommonDebug.ErrorLog(exc, true, "UpdateAutoOpen");
			}
		}

		#endregion

		#region GetFreeEmpCompanySecond

		public int GetFreeEmpCompanySecond() {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28756));
			try {
				return BaseDB<EmployeesDB>.Instance.GetFreeEmpCompanySecond();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28756),
					CryptoHelper.LookupString(16914), 4200);
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetFreeEmpCompanySecond()
					: 0;
			}
		}

		#endregion

		#region GetMinEmpCompanyFree

		public int GetMinEmpCompanyFree(int start) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28806));
			try {
				return BaseDB<EmployeesDB>.Instance.GetMinEmpCompanyFree(start);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28806),
					CryptoHelper.LookupString(16914), 4214);
				// The start value is forwarded unchanged on both the first attempt and the retry.
				// If the retry is not taken, the result is 0.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetMinEmpCompanyFree(start)
					: 0;
			}
		}

		#endregion

		#region GetUserByPanel

		public EmployeeInfo GetUserByPanel(int usr, int pnl) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28850));
			try {
				return BaseDB<EmployeesDB>.Instance.GetUserByPanel(usr, pnl);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28850),
					CryptoHelper.LookupString(16914), 4228);

				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetUserByPanel(usr, pnl)
					: null;
			}
		}

		#endregion

		#region IsFreeEmpCompany

		public bool IsFreeEmpCompany(int com) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28882));
			try {
				return BaseDB<EmployeesDB>.Instance.IsFreeEmpCompany(com);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28882),
					CryptoHelper.LookupString(16914), 4242);
				// Boolean form of the retry guard: when the frames match, && short-circuits to
				// false without calling again. A failing retry also ends as false, so false covers
				// both "not free" and "failed".
				return
					RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					&& IsFreeEmpCompany(com);
			}
		}

		#endregion

		#region GetEmployeesDSForExport

		public DataSet GetEmployeesDSForExport() {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28918));
			try {
				return BaseDB<EmployeesDB>.Instance.GetEmployeesDSForExport();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28918),
					CryptoHelper.LookupString(16914), 4256);

				// A null DataSet means the export query failed. Callers must check for null before
				// reading its tables.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetEmployeesDSForExport()
					: null;
			}
		}

		#endregion

		#region IsValidDate

		public bool IsValidDate(int date) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28968));
			try {
				return BaseDB<EmployeesDB>.Instance.IsValidDate(date);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28968),
					CryptoHelper.LookupString(16914), 4270);

				// A failure here yields false, indistinguishable from EmployeesDB reporting the
				// date as invalid.
				return
					RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					&& IsValidDate(date);
			}
		}

		#endregion

		#region ExportPhotos

		public bool ExportPhotos() {
			EnsureReadyAndTrack(CryptoHelper.LookupString(28994));
			try {
				return BaseDB<EmployeesDB>.Instance.ExportPhotos();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(28994),
					CryptoHelper.LookupString(16914), 4284);

				// Unlike the read methods, no retry is attempted, and false is returned straight
				// after logging.
				return false;
			}
		}

		#endregion

		#region ExportVisitors

		public void ExportVisitors(string path) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29022));
			try {
				BaseDB<EmployeesDB>.Instance.ExportVisitors(path);
			}
			catch (Exception exc) {
				// The path is forwarded untouched. Any exception, including one raised while
				// writing to that path, is logged and not rethrown.
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29022),
					CryptoHelper.LookupString(16914), 4298);
			}
		}

		#endregion

		#region PinCodeRangeExist

		public bool PinCodeRangeExist(long from, long to) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29054));
			try {
				return BaseDB<EmployeesDB>.Instance.PinCodeRangeExist(from, to);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29054),
					CryptoHelper.LookupString(16914), 4311);
				// False means either that EmployeesDB found no PIN code in from..to or that both
				// attempts failed.
				return
					RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					&& PinCodeRangeExist(from, to);
			}
		}

		#endregion

		#region DeleteEmployee

		public void DeleteEmployee(int id) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29092));
			try {
				// PrepareEmployeeDeletion runs before the delete inside the same try. If it
				// throws, DeleteEmployee is never called and only the log records it.
				PrepareEmployeeDeletion();
				BaseDB<EmployeesDB>.Instance.DeleteEmployee(id);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29092),
					CryptoHelper.LookupString(16914), 4329);
			}
		}

		#endregion

		#region Employee CRUD

		public int InsertEmployee(EmployeeInfo info) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29124));
			try {
				return BaseDB<EmployeesDB>.Instance.InsertEmployee(info);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29124),
					CryptoHelper.LookupString(16914), 4345);
				// 0 stands for failure here. The insert is not retried, so a failed call is never
				// repeated against the data layer.
				return 0;
			}
		}

		public int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29156));
			try {
				return BaseDB<EmployeesDB>.Instance.MassInsertEmployees(employees, accgrp);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29156),
					CryptoHelper.LookupString(16914), 4362);
				// Null rather than an empty array signals failure, and the accgrp value plays no
				// part in this path.
				return null;
			}
		}

		public bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups, List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29198));

			try {
				// All five lists go to EmployeesDB in one call. Any exception turns into false
				// with no retry.
				return BaseDB<EmployeesDB>.Instance.ImportEmloyees(lstEmployees, lstDepartments, lstAccessGroups, lstCardInfo, lstCardCard);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29198),
					CryptoHelper.LookupString(16914), 4379);
				return false;
			}
		}

		public void UpdateEmployee(EmployeeInfo info) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29230));
			try {
				// Failures are logged and swallowed, so the caller cannot tell whether the update
				// was applied.
				BaseDB<EmployeesDB>.Instance.UpdateEmployee(info);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29230),
					CryptoHelper.LookupString(16914), 4396);
			}
		}

		public void DownloadUser(EmployeeInfo info) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29262));
			try {
				// Like UpdateEmployee, errors from EmployeesDB.DownloadUser stop here and are
				// never reported back.
				BaseDB<EmployeesDB>.Instance.DownloadUser(info);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29262),
					CryptoHelper.LookupString(16914), 4409);
			}
		}

		#endregion 

		#region EmployeeUserField

		public EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29290));
			try {
				return BaseDB<EmployeeUserFieldDB>.Instance.GetEmployeeUserFieldByUserId(IdUser);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29290),
					CryptoHelper.LookupString(16914), 4424);
				// Uses the same caller-frame retry guard as the employee lookups, returning null
				// when it is not taken.
				return
					RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
					? GetEmployeeUserFieldByUserId(IdUser)
					: null;
			}
		}

		public EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29350));
			try {
				return BaseDB<EmployeeUserFieldDB>.Instance.InsertEmployeeUserFields(field);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29350),
					CryptoHelper.LookupString(16914), 4441);
				// Null on failure, with no retry, unlike GetEmployeeUserFieldByUserId above.
				return null;
			}
		}

		public int InsertEmployeeUserField(EmployeeUserFieldInfo field) {
			EnsureReadyAndTrack(CryptoHelper.LookupString(29402));
			try {
				return BaseDB<EmployeeUserFieldDB>.Instance.InsertEmployeeUserField(field);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(29402),
					CryptoHelper.LookupString(16914), 4458);
				// 0 on failure. The single-field insert does not retry either.
				return 0;
			}
		}

		#endregion
	}
}
