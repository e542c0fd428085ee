/*
 * Department and door requests go to the DepartmentDB and DoorsDB singletons. Every request except
 * GetDoorOutputByReader first calls EnsureReadyAndTrack. Each one catches any exception and logs
 * it under the method's name and a code of its own, so no exception reaches the caller. A failed
 * door read is tried once more and then gives null, or 0 for an output. A failed write gives 0 or
 * nothing. Inserting, updating or deleting doors raises DoorsUpdated with the door's panel, but
 * only after DoorsDB has stored the change.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput {

		#region Department Implementation
		
		/// <summary>
		/// Returns the new department's id, or 0 when the store threw, so callers must treat 0 as
		/// failure.
		/// </summary>
		public int InsertDepartment(DepartmentInfo info) {
			EnsureReadyAndTrack("InsertDepartment");
			try {
				return BaseDB<DepartmentDB>.Instance.InsertDepartment(info);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "InsertDepartment", "SQL_BRARENIX", 3201);
				return 0;
			}
		}
		/// <summary>
		/// A failed update is logged and not reported to the caller.
		/// </summary>
		public void UpdateDepartment(DepartmentInfo info) {
			EnsureReadyAndTrack("UpdateDepartment");
			try {
				BaseDB<DepartmentDB>.Instance.UpdateDepartment(info);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "UpdateDepartment", "SQL_BRARENIX", 3218);
			}
		}

		#endregion
		#region Door Implementation
		/// <summary>
		/// On failure the lookup is tried again. The retry calls this same method, so the caller
		/// check below returns null if the retry fails too, instead of recursing again.
		/// </summary>
		public DoorInfo GetDoorById(int id) {
			EnsureReadyAndTrack("GetDoorById");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorById(id);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorById", "SQL_BRARENIX", 3233);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorById(id);
			}
		}
		/// <summary>
		/// DoorsDB gives the same door whatever ReturnReaders is. A failed read is retried through
		/// the single-argument lookup, which gives the same result.
		/// </summary>
		internal DoorInfo GetDoorById(int id, bool ReturnReaders) {
			EnsureReadyAndTrack("GetDoorById");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorById(id, ReturnReaders);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorById", "SQL_BRARENIX", 3247);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorById(id);
			}
		}
		/// <summary>
		/// Finds the door by its number on a panel. It returns null when that panel has no door of
		/// that number, as well as when the read and its retry both fail.
		/// </summary>
		public DoorInfo GetDoorBySlot(byte doornum, int pnlid) {
			EnsureReadyAndTrack("GetDoorBySlot");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorBySlot(doornum, pnlid);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorBySlot", "SQL_BRARENIX", 3261);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorBySlot(doornum, pnlid);
			}
		}
		
		/// <summary>
		/// The value true given as byNumber makes no difference in DoorsDB, because idout is always
		/// taken as the output's number on the panel.
		/// </summary>
		public DoorInfo GetDoorByOutputId(byte idout, int pnlid) {
			EnsureReadyAndTrack("GetDoorByOutputId");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorByOutputId(idout, pnlid, true);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorByOutputId", "SQL_BRARENIX", 3275);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorByOutputId(idout, pnlid);
			}
		}
		/// <summary>
		/// Returns 0 when the reader or its door does not exist. If the read and its retry both
		/// fail, it also returns 0, so a caller cannot tell a failure from no output.
		/// </summary>
		internal int GetDoorOutputByReader(int reader) {
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorOutputByReader(reader);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorOutputByReader", "SQL_BRARENIX", 3287);
				// checking if recursive, if yes, return 0
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return 0;
				return GetDoorOutputByReader(reader);
			}
		}
		/// <summary>
		/// Returns null, not an empty array, when the read and its retry fail, so callers must
		/// check for null.
		/// </summary>
		public DoorInfo[] GetDoors() {
			EnsureReadyAndTrack("GetDoors");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoors();
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoors", "SQL_BRARENIX", 3300);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoors();
			}
		}
		/// <summary>
		/// Gives only doors whose panel is enabled. A door on a disabled panel is left out even
		/// though it is stored.
		/// </summary>
		public DoorInfo[] GetDoorAvailable() {
			EnsureReadyAndTrack("GetDoorAvailable");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorAvailable();
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorAvailable", "SQL_BRARENIX", 3314);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorAvailable();
			}
		}
		/// <summary>
		/// DoorsDB ignores operID here, so every operator gets the doors of the enabled panels.
		/// </summary>
		public DoorInfo[] GetDoorAvailableByOperator(int operID) {
			EnsureReadyAndTrack("GetDoorAvailableByOperator");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorAvailableByOperator(operID);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorAvailableByOperator", "SQL_BRARENIX", 3328);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorAvailableByOperator(operID);
			}
		}
		/// <summary>
		/// Tracked and logged under the GetDoorAvailableByOperator name. A failed read is retried
		/// through GetDoorAvailableByOperator, which gives the same doors.
		/// </summary>
		public DoorInfo[] GetDoorAvailableByOperatorRenewed(int operID) {
			EnsureReadyAndTrack("GetDoorAvailableByOperator");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorAvailableByOperatorRenewed(operID);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorAvailableByOperator", "SQL_BRARENIX", 3342);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorAvailableByOperator(operID);
			}
		}
		/// <summary>
		/// Gives the doors of one panel whose bFirstDelay flag is set.
		/// </summary>
		public DoorInfo[] GetDoorsFirstPersonByPanel(int pnlid) {
			EnsureReadyAndTrack("GetDoorsFirstPersonByPanel");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorsFirstPersonByPanel(pnlid);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorsFirstPersonByPanel", "SQL_BRARENIX", 3356);
				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorsFirstPersonByPanel(pnlid);
			}
		}
		/// <summary>
		/// Doors are matched on their IdPanel column. A panel with no doors gives an empty array,
		/// and null means the read failed twice.
		/// </summary>
		public DoorInfo[] GetDoorsByPanel(int pnlid) {
			EnsureReadyAndTrack("GetDoorsByPanel");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorsByPanel(pnlid);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorsByPanel", "SQL_BRARENIX", 3370);

				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorsByPanel(pnlid);
			}
		}
		/// <summary>
		/// Collects the ids of the network's panels into a set, then filters all stored doors by
		/// that set.
		/// </summary>
		public DoorInfo[] GetDoorsByNetwork(int idnet) {
			EnsureReadyAndTrack("GetDoorsByNetwork");
			try {
				return BaseDB<DoorsDB>.Instance.GetDoorsByNetwork(idnet);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "GetDoorsByNetwork", "SQL_BRARENIX", 3385);

				// checking if recursive, if yes, return null
				if (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2))
					return null;
				return GetDoorsByNetwork(idnet);
			}
		}
		/// <summary>
		/// Copies only wStatus and wStatusManual onto the stored door. An unknown id is ignored,
		/// and neither DoorsUpdated nor a panel download follows.
		/// </summary>
		public void UpdateDoorStatus(DoorInfo info) {
			EnsureReadyAndTrack("UpdateDoor");
			try {
				BaseDB<DoorsDB>.Instance.UpdateDoorStatus(info);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "UpdateDoor", "SQL_BRARENIX", 3402);
			}
		}
		/// <summary>
		/// Reads the door before deleting it, because its IdPanel is needed for DoorsUpdated once
		/// the row is gone.
		/// </summary>
		public void DeleteDoor(int door) {
			EnsureReadyAndTrack("DeleteDoor");
			try {
				var info = GetDoorById(door);
				BaseDB<DoorsDB>.Instance.DeleteDoor(door);
				OnDoorsUpdated(GetPanelsById(info.IdPanel));
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "DeleteDoor", "SQL_BRARENIX", 3421);
			}
		}
		/// <summary>
		/// DoorsDB raises one change event per deleted door. This method then raises a single
		/// DoorsUpdated for the panel.
		/// </summary>
		public void DeleteDoorByPanel(int pnl) {
			EnsureReadyAndTrack("DeleteDoorByPanel");
			try {
				BaseDB<DoorsDB>.Instance.DeleteDoorByPanel(pnl);
				OnDoorsUpdated(GetPanelsById(pnl));
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "DeleteDoorByPanel", "SQL_BRARENIX", 3438);
			}
		}
		/// <summary>
		/// DoorsDB throws when the panel already has a door of that number, and the error is logged
		/// here. For example, a second door 2 on panel 5 returns 0 and raises no DoorsUpdated. On
		/// success DoorsDB resets info.ID and returns the id it stored.
		/// </summary>
		public int InsertDoor(DoorInfo info) {
			EnsureReadyAndTrack("InsertDoor");
			try {
				var num = BaseDB<DoorsDB>.Instance.InsertDoor(info);
				OnDoorsUpdated(GetPanelsById(info.IdPanel));
				return num;
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "InsertDoor", "SQL_BRARENIX", 3457);
				return 0;
			}
		}
		/// <summary>
		/// DoorsDB throws for an unknown door id, so DoorsUpdated is raised only after a stored
		/// update. The update also queues the door's configuration for its panel.
		/// </summary>
		public void UpdateDoor(DoorInfo info) {
			EnsureReadyAndTrack("UpdateDoor");
			try {
				BaseDB<DoorsDB>.Instance.UpdateDoor(info);
				OnDoorsUpdated(GetPanelsById(info.IdPanel));
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "UpdateDoor", "SQL_BRARENIX", 3475);
			}
		}
		/// <summary>
		/// DoorsDB queues the whole panel configuration, which carries the door's interlock.
		/// DoorsUpdated is not raised, and an unknown door number on the panel is ignored.
		/// </summary>
		public void UpdateDoorInterlock(int wDoorNumber, int IdPanel, bool bInterlock) {
			EnsureReadyAndTrack("UpdateDoorInterlock");
			try {
				BaseDB<DoorsDB>.Instance.UpdateDoorInterlock(wDoorNumber, IdPanel, bInterlock);
			} catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex, true, "UpdateDoorInterlock", "SQL_BRARENIX", 3491);
			}
		}
		#endregion
		/// <summary>
		/// The accessors are synchronized, so concurrent subscribes and unsubscribes are
		/// serialized. Delegate.Combine and Delegate.Remove build a new delegate each time rather
		/// than changing the old one.
		/// </summary>
		public event EventHandler<EntityEventArgs> DoorsUpdated {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				doorsUpdatedHandler = (EventHandler<EntityEventArgs>)Delegate.Combine(doorsUpdatedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				doorsUpdatedHandler = (EventHandler<EntityEventArgs>)Delegate.Remove(doorsUpdatedHandler, value);
			}
		}
		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe between the null check and the
		/// call cannot leave it null. Subscribers get the panel entity and its ID, not the door.
		/// </summary>
		private void OnDoorsUpdated(BaseEntityInfo args) {
			var handler = doorsUpdatedHandler;
			if (handler != null) {
				handler(this, new EntityEventArgs(args, args.ID));
			}
		}
	}
}
