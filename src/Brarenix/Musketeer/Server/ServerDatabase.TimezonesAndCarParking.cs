/*
 * Forwards timekeeper reader and event writes, timezone reads and writes, user card and card group
 * records, and user group car parking records to shared BaseDB<T>.Instance stores. Each method
 * except the one-argument counter update first calls EnsureReadyAndTrack with its own name, and
 * that call sits outside the try block. Exceptions from a store are logged through
 * RILCommonDebug.ErrorLog and not rethrown. After a failure, reads may call themselves again
 * depending on caller names, inserts return 0, and void writes just return. Timezone writes
 * refresh TimezoneChecker after every attempt, whether it succeeded or not.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
		/// <summary>
		/// Passes the reader record unchanged to TimeKeeperDB. A failure is logged and swallowed,
		/// so a caller gets no sign that the update did not happen.
		/// </summary>
		public void TKUpdateReader(ReaderInfo info)
		{
			// Runs before the try block, so an exception raised here is not logged by this method
			// and goes straight to the caller.
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<TimeKeeperDB>.Instance.UpdateReader(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33A9);
			}
		}

		public void TKDeleteReader(int id)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<TimeKeeperDB>.Instance.DeleteReader(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33B9);
			}
		}

		/// <summary>
		/// Hands the panel event, employee and card to TimeKeeperDB as one call. Any null handling
		/// for these arguments is left to the store.
		/// </summary>
		public void TKInsertEvent(EventPanelInfo info, EmployeeInfo emp, CardInfo card)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<TimeKeeperDB>.Instance.InsertEvent(info, emp, card);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33C9);
			}
		}

		/// <summary>
		/// Returns the store's array as is; this layer makes no copy and applies no filter.
		/// </summary>
		public TimezoneInfo[] GetTimezones()
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<TimezonesDB>.Instance.GetTimezones();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33D8);
				// On failure this compares the caller names at levels 1 and 2. If they differ, the
				// method calls itself again with the same state. If they match, it returns null,
				// so a null result can mean a logged failure rather than an empty store.
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTimezones() : null;
			}
		}

		public TimezoneInfo GetTimezoneById(int id)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<TimezonesDB>.Instance.GetTimezoneById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33E6);
				// Uses the same caller-name check as GetTimezones. The retry passes the same id,
				// and null is returned when the names match.
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetTimezoneById(id) : null;
			}
		}

		public bool CheckTimeZone(int id)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<TimezonesDB>.Instance.CheckTimeZone(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x33F4);
				// Because && short-circuits, matching caller names give false without a retry. A
				// false here can therefore mean either that the check failed or that the store's
				// answer was false.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && this.CheckTimeZone(id);
			}
		}

		/// <summary>
		/// Delete, insert and update all follow the same pattern. The store call is guarded, and
		/// the TimezoneChecker refresh runs in finally.
		/// </summary>
		public void DeleteTimezone(int id)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<TimezonesDB>.Instance.DeleteTimezone(id);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3405);
			}
			finally
			{
				// Runs after both a successful delete and a logged failure, so the checker reloads
				// whatever the store now holds. An exception thrown by the refresh itself is not
				// caught here.
				TimezoneChecker.UpdateTimezones();
			}
		}

		public int InsertTimezone(TimezoneInfo info)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			int result;
			try
			{
				// The store's return value is passed back unchanged once the finally block has
				// finished.
				result = BaseDB<TimezonesDB>.Instance.InsertTimezone(info);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3419);
				// A logged failure yields 0, so callers should treat 0 as meaning no row was
				// inserted.
				result = 0;
			}
			finally
			{
				// The refresh happens before the return, even when result is the failure value 0.
				TimezoneChecker.UpdateTimezones();
			}
			return result;
		}

		public void UpdateTimezone(TimezoneInfo info)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<TimezonesDB>.Instance.UpdateTimezone(info);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x342E);
			}
			finally
			{
				TimezoneChecker.UpdateTimezones();
			}
		}

		/// <summary>
		/// The user card and card group methods go through the same guard, but unlike the timezone
		/// writes they trigger no TimezoneChecker refresh.
		/// </summary>
		public UserCardAndCardGroupInfo[] GetUserCardAndCardGroups()
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<UserCardAndCardGroupDB>.Instance.GetUserCardAndCardGroups();
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3441);
				// Same retry rule as the timezone reads: the method calls itself again when the
				// caller names differ, and returns null when they match.
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetUserCardAndCardGroups() : null;
			}
		}

		public int InsertUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			int result;
			try
			{
				// The store's return value is returned unchanged; a logged failure becomes 0
				// instead.
				result = BaseDB<UserCardAndCardGroupDB>.Instance.InsertUserCardAndCardGroup(UserCardAndCardGroup);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3452);
				result = 0;
			}
			return result;
		}

		public void UpdateUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserCardAndCardGroupDB>.Instance.UpdateUserCardAndCardGroup(UserCardAndCardGroup);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3463);
			}
		}

		public void DeleteUserCardAndCardGroup(int idUserCardAndCardGroup)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserCardAndCardGroupDB>.Instance.DeleteUserCardAndCardGroup(idUserCardAndCardGroup);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3473);
			}
		}

		/// <summary>
		/// The car parking group methods use UserGroupCarParkingDB, except GetUsersByCarParking
		/// below.
		/// </summary>
		public UserGroupCarParkingInfo[] GetUserGroupCarParking()
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<UserGroupCarParkingDB>.Instance.GetUserGroupCarParking();
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3482);
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetUserGroupCarParking() : null;
			}
		}

		/// <summary>
		/// Asks AccAreaDB, not the car parking group store, for a yes/no answer about the given
		/// access area.
		/// </summary>
		public bool GetUsersByCarParking(int IdAccessArea)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetUsersByCarParking(IdAccessArea);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x3490);
				// Short-circuit form of the retry rule: matching caller names give false without a
				// second attempt.
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && this.GetUsersByCarParking(IdAccessArea);
			}
		}

		public UserGroupCarParkingInfo GetUserGroupCarParkingById(int IdGrp)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<UserGroupCarParkingDB>.Instance.GetUserGroupCarParkingById(IdGrp);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x349E);
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetUserGroupCarParkingById(IdGrp) : null;
			}
		}

		/// <summary>
		/// The argument is passed to the store as the access area id, and the result can hold
		/// several groups.
		/// </summary>
		public UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int IdGrp)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<UserGroupCarParkingDB>.Instance.GetUserGroupCarParkingByAccAreaId(IdGrp);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34AC);
				return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? this.GetUserGroupCarParkingByAccAreaId(IdGrp) : null;
			}
		}

		public int GetUserGroupCarParkingNum()
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				return BaseDB<UserGroupCarParkingDB>.Instance.GetUserGroupCarParkingNum();
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34BA);
				// The test is written the other way round from the reads above, but has the same
				// effect. Matching names return 0, and differing names retry. After a failure, 0
				// looks the same as an empty table.
				return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? 0 : this.GetUserGroupCarParkingNum();
			}
		}

		public void DeleteUserGroupCarParkingById(int grpinfoID)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserGroupCarParkingDB>.Instance.DeleteUserGroupCarParkingById(grpinfoID);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34CB);
			}
		}

		/// <summary>
		/// Removes the groups tied to the given access area, whereas DeleteUserGroupCarParkingById
		/// removes a single group by its own id.
		/// </summary>
		public void DeleteUserGroupCarParkingByAccArea(int accID)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserGroupCarParkingDB>.Instance.DeleteUserGroupCarParkingByAccArea(accID);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34DB);
			}
		}

		public int InsertUserGroupCarParking(UserGroupCarParkingInfo grp)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			int result;
			try
			{
				// A logged failure gives 0, the same as the other inserts in this class.
				result = BaseDB<UserGroupCarParkingDB>.Instance.InsertUserGroupCarParking(grp);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34EB);
				result = 0;
			}
			return result;
		}

		public void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserGroupCarParkingDB>.Instance.UpdateUserGroupCarParking(grp);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x34FC);
			}
		}

		/// <summary>
		/// Updates only through the store's max-counter method, which is separate from the full
		/// record update in UpdateUserGroupCarParking.
		/// </summary>
		public void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp)
		{
			EnsureReadyAndTrack(RILCommonDebug.GetCurrentMethod());
			try
			{
				BaseDB<UserGroupCarParkingDB>.Instance.UpdateUserGroupCarParkingMaxCounter(grp);
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, RILCommonDebug.GetCurrentMethod(), "DB_Server.cs", 0x350C);
			}
		}

		/// <summary>
		/// Runs no readiness check and no error handling of its own. It forwards to the
		/// two-argument overload with false, so that overload decides what happens.
		/// </summary>
		public void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp)
		{
			this.UpdateUserGroupCarParkingCounter(grp, false);
		}
	}
}
