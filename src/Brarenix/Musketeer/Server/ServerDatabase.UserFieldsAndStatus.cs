/*
 * Forwards user-field, user-field-list, user-status and car-parking counter operations from the
 * ServerDatabase facade to per-table data objects reached through BaseDB<T>.Instance. Every method
 * first calls EnsureReadyAndTrack with a looked-up operation name, then makes a single call to the
 * matching data object inside a try block. No exception leaves these methods: the catch logs it
 * through RILCommonDebug.ErrorLog with the same operation name, a shared second looked-up string
 * and a numeric code, then returns a fallback of nothing, 0 or null. The reading methods differ in
 * one step: from the catch block they call themselves again when GetCallerFunction(1) and
 * GetCallerFunction(2) differ, and return null when they match.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System. Data.Common;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Resources;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : ACDAL.IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
        #region UserGroupCarParking
		/// <summary>
		/// The increase flag goes to the data layer unchanged, so the caller picks the direction of
		/// the counter change. Any failure is logged and swallowed, and the method returns
		/// normally, so the caller learns nothing of it. Being internal, it is reachable only from
		/// inside this assembly.
		/// </summary>
		internal void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo info, bool increase) { EnsureReadyAndTrack(CryptoHelper.LookupString(51664)); try { BaseDB<UserGroupCarParkingDB>.Instance.UpdateUserGroupCarParkingCounter(info, increase); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51664), CryptoHelper.LookupString(16914), 13601); } }
        #endregion

       #region Userfieldlist

        /// <summary>
        /// If the data layer throws, the catch compares the two caller names. When they differ, the
        /// method runs again from the start, including a second EnsureReadyAndTrack and a second
        /// log entry if that attempt also fails, and its result is returned as is. When they match,
        /// null is returned, so callers must check for null before using the array.
        /// </summary>
        public UserFieldListInfo[] GetUserFieldListByField(int field) { EnsureReadyAndTrack(CryptoHelper.LookupString(51732)); try { return BaseDB<UserFieldListDB>.Instance.GetUserFieldListByField(field); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51732), CryptoHelper.LookupString(16914), 13616); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserFieldListByField(field); return null; } }
        /// <summary>
        /// Same guarded read-and-retry sequence as GetUserFieldListByField, but with no filter
        /// argument. A null result means the read failed and was logged, not merely that there were
        /// no rows.
        /// </summary>
        public UserFieldListInfo[] GetUserFieldList() { EnsureReadyAndTrack(CryptoHelper.LookupString(51782)); try { return BaseDB<UserFieldListDB>.Instance.GetUserFieldList(); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51782), CryptoHelper.LookupString(16914), 13630); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserFieldList(); return null; } }
        /// <summary>
        /// Takes no argument, so no filter is passed to the data layer. A failure is only logged,
        /// so callers continue as if the delete had succeeded.
        /// </summary>
        public void DeleteUserFieldList() { EnsureReadyAndTrack(CryptoHelper.LookupString(51818)); try { BaseDB<UserFieldListDB>.Instance.DeleteUserFieldList(); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51818), CryptoHelper.LookupString(16914), 13647); } }
        /// <summary>
        /// Deletes by the id given here. DeleteUserFieldListByFieldId below also takes a plain int,
        /// so passing one id where the other is meant compiles without complaint.
        /// </summary>
        public void DeleteUserFieldListByID(int id) { EnsureReadyAndTrack(CryptoHelper.LookupString(51860)); try { BaseDB<UserFieldListDB>.Instance.DeleteUserFieldListByID(id); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51860), CryptoHelper.LookupString(16914), 13663); } }
        /// <summary>
        /// Passes the field id straight through. As with the other deletes, errors are logged and
        /// not rethrown.
        /// </summary>
        public void DeleteUserFieldListByFieldId(int id) { EnsureReadyAndTrack(CryptoHelper.LookupString(51910)); try { BaseDB<UserFieldListDB>.Instance.DeleteUserFieldListByFieldId(id); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51910), CryptoHelper.LookupString(16914), 13679); } }
        /// <summary>
        /// Returns whatever int the data layer gives back. On failure it returns 0, so a caller
        /// cannot tell a logged failure apart from a real 0 result.
        /// </summary>
        public int InsertUserFieldList(UserFieldListInfo info) { EnsureReadyAndTrack(CryptoHelper.LookupString(51970)); try { return BaseDB<UserFieldListDB>.Instance.InsertUserFieldList(info); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(51970), CryptoHelper.LookupString(16914), 13695); return 0; } }
        /// <summary>
        /// Hands the whole array to the data layer in one call and returns the array it gets back.
        /// Unlike the readers, it never calls itself again from the catch, so a failed batch is
        /// logged once and null is returned.
        /// </summary>
        public UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos) { EnsureReadyAndTrack(CryptoHelper.LookupString(52012)); try { return BaseDB<UserFieldListDB>.Instance.InsertUserFieldListList(infos); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52012), CryptoHelper.LookupString(16914), 13712); return null; } }

        /// <summary>
        /// The info object is passed through unchanged. A failed update is logged and swallowed,
        /// and the method returns normally.
        /// </summary>
        public void UpdateUserFieldList(UserFieldListInfo info) { EnsureReadyAndTrack(CryptoHelper.LookupString(52062)); try { BaseDB<UserFieldListDB>.Instance.UpdateUserFieldList(info); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52062), CryptoHelper.LookupString(16914), 13729); } }

        /// <summary>
        /// Reads from UserFieldDB rather than UserFieldListDB, with the same catch logic. The
        /// caller-name test decides between one retry and a null result.
        /// </summary>
        public UserFieldInfo[] GetUserFields() { EnsureReadyAndTrack(CryptoHelper.LookupString(52104)); try { return BaseDB<UserFieldDB>.Instance.GetUserFields(); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52104), CryptoHelper.LookupString(16914), 13744); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserFields(); return null; } }
        /// <summary>
        /// Returns a single object, not an array. A null result can therefore come from a logged
        /// failure where no retry ran, or directly from the data layer, and the two look the same
        /// to callers.
        /// </summary>
        public UserFieldInfo GetUserFieldByFieldID(int id) { EnsureReadyAndTrack(CryptoHelper.LookupString(52134)); try { return BaseDB<UserFieldDB>.Instance.GetUserFieldByFieldID(id); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52134), CryptoHelper.LookupString(16914), 13758); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserFieldByFieldID(id); return null; } }
        /// <summary>
        /// Takes no argument, so no filter is passed to UserFieldDB. As with the list delete above,
        /// failures do not reach the caller.
        /// </summary>
        public void DeleteUserFields() { EnsureReadyAndTrack(CryptoHelper.LookupString(52180)); try { BaseDB<UserFieldDB>.Instance.DeleteUserFields(); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52180), CryptoHelper.LookupString(16914), 13775); } }
        /// <summary>
        /// Deletes by a field's id in UserFieldDB. This is a separate table object from the list
        /// deletes above, so removing a field here does not touch UserFieldListDB in this code.
        /// </summary>
        public void DeleteUserFieldByID(int id) { EnsureReadyAndTrack(CryptoHelper.LookupString(52216)); try { BaseDB<UserFieldDB>.Instance.DeleteUserFieldByID(id); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52216), CryptoHelper.LookupString(16914), 13791); } }
        /// <summary>
        /// Passes the whole info object to the data layer. On error it logs under its own operation
        /// name and returns normally.
        /// </summary>
        public void UpdateUserField(UserFieldInfo info) { EnsureReadyAndTrack(CryptoHelper.LookupString(52258)); try { BaseDB<UserFieldDB>.Instance.UpdateUserField(info); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52258), CryptoHelper.LookupString(16914), 13807); } }
        /// <summary>
        /// The three arrays go to the data layer in one call. Any splitting into inserts, updates
        /// and deletes happens there. If anything throws, there is a single log entry and no signal
        /// to the caller, and how much was applied depends on the data layer.
        /// </summary>
        public void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete) { EnsureReadyAndTrack(CryptoHelper.LookupString(52292)); try { BaseDB<UserFieldDB>.Instance.MassUpdateUserFields(toinsert, toupdate, todelete); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52292), CryptoHelper.LookupString(16914), 13823); } }
        /// <summary>
        /// Mirrors InsertUserFieldList but targets UserFieldDB. The int comes from the data layer,
        /// and 0 is returned after a logged failure.
        /// </summary>
        public int InsertUserField(UserFieldInfo info) { EnsureReadyAndTrack(CryptoHelper.LookupString(52336)); try { return BaseDB<UserFieldDB>.Instance.InsertUserField(info); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52336), CryptoHelper.LookupString(16914), 13839); return 0; } }
        #endregion  

        #region UserStatus
        /// <summary>
        /// Gets the user status info
        /// </summary>
        /// <returns>The matching list of UserStatusInfo</returns>
        public UserStatusInfo[] GetUserStatus() { EnsureReadyAndTrack(CryptoHelper.LookupString(52370)); try { return BaseDB<UserStatusDB>.Instance.GetUserStatus(); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52370), CryptoHelper.LookupString(16914), 13855); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserStatus(); return null; } }
        /// <summary>
        /// Gets the user status info by panel where PANEL_ID = pnlid
        /// </summary>
        /// <param name="pnlid">The requested pnlid</param>
        /// <returns>The matching list of UserStatusInfo</returns>
        public UserStatusInfo[] GetUserStatusByPanel(int pnlid) { EnsureReadyAndTrack(CryptoHelper.LookupString(52400)); try { return BaseDB<UserStatusDB>.Instance.GetUserStatusByPanel(pnlid); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52400), CryptoHelper.LookupString(16914), 13869); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserStatusByPanel(pnlid); return null; } }
        /// <summary>
        /// Gets the user status info by user where EMP_ID = empid
        /// </summary>
        /// <param name="empid">The requested empid</param>
        /// <returns>The matching list of UserStatusInfo</returns>
        public UserStatusInfo[] GetUserStatusByUser(int empid) { EnsureReadyAndTrack(CryptoHelper.LookupString(52444)); try { return BaseDB<UserStatusDB>.Instance.GetUserStatusByUser(empid); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52444), CryptoHelper.LookupString(16914), 13883); if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetUserStatusByUser(empid); return null; } }
        /// <summary>
        /// Inserts a UserStatusInfo
        /// </summary>
        /// <param name="des">the UserStatusInfo to insert</param>
        public void InsertUserStatus(UserStatusInfo des) { EnsureReadyAndTrack(CryptoHelper.LookupString(52486)); try { BaseDB<UserStatusDB>.Instance.InsertUserStatus(des); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52486), CryptoHelper.LookupString(16914), 13900); } }
        /// <summary>
        /// Updates a UserStatusInfo
        /// </summary>
        /// <param name="des">the UserStatusInfo to Update</param>
        public void UpdateUserStatus(UserStatusInfo des) { EnsureReadyAndTrack(CryptoHelper.LookupString(52522)); try { BaseDB<UserStatusDB>.Instance.UpdateUserStatus(des); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52522), CryptoHelper.LookupString(16914), 13916); } }
        /// <summary>
        /// Updates a group of UserStatusInfo
        /// </summary>
        /// <param name="des">the UserStatusInfo to Update</param>
        public void UpdateUserStatuses(UserStatusInfo[] des) { EnsureReadyAndTrack(CryptoHelper.LookupString(52558)); try { BaseDB<UserStatusDB>.Instance.UpdateUserStatuses(des); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52558), CryptoHelper.LookupString(16914), 13932); } }
        /// <summary>
        /// Deletes a the specified UserStatusInfo
        /// </summary>
        /// <param name="info">the UserStatusInfo to Delete</param>
        public void DeleteUserStatus(UserStatusInfo info) { EnsureReadyAndTrack(CryptoHelper.LookupString(52598)); try { BaseDB<UserStatusDB>.Instance.DeleteUserStatus(info); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52598), CryptoHelper.LookupString(16914), 13948); } }
        /// <summary>
        /// Deletes a the specified UserStatusInfo with panel id
        /// </summary>
        /// <param name="pnlid">the PanelId to delete</param>
        public void DeleteUserStatusByPanel(int pnlid) { EnsureReadyAndTrack(CryptoHelper.LookupString(52634)); try { BaseDB<UserStatusDB>.Instance.DeleteUserStatusByPanel(pnlid); } catch (Exception e) { RILCommonDebug.ErrorLog(e, true, CryptoHelper.LookupString(52634), CryptoHelper.LookupString(16914), 13964); } }
		#endregion
    }
}
