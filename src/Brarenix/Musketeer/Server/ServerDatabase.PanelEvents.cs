/*
 * Forwards server requests about employee user fields, event filters, panel events and alarm links
 * to singleton data-access objects, wrapping each call in the same guard. Every method first calls
 * EnsureReadyAndTrack with its own name; the event and alarm methods other than EventLocation,
 * InsertEvent and MassInsertEvent then call UpdateState before the data-access call. Failures are
 * logged through RILCommonDebug; two methods rethrow, while the others return a default or, for
 * most getters, may call themselves once more. Single inserts hand notification to
 * InsertEventState.NotifyInserted on the thread pool, while bulk inserts raise EventInserted
 * directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{

	public sealed partial class ServerDatabase : ACDAL.IServerDB, ACCSInterface.IAccessGrp, ACCSInterface.IGeneralCComm, ACCSInterface.IACComm, ACCSInterface.ICards, ACCSInterface.IDepartment, ACCSInterface.IDoors, ACCSInterface.IHasAlarm, ACCSInterface.IEmployees, ACCSInterface.IEvent, ACCSInterface.IHoliday, ACCSInterface.IMessage, ACCSInterface.INetworks, ACCSInterface.IPanels, ACCSInterface.IReaders, ACCSInterface.ITimeZone, ACCSInterface.IOperator, ACCSInterface.IAccReaderTZ, ACCSInterface.IProtocol, ACCSInterface.IAreaReader, ACCSInterface.IAccessArea, ACCSInterface.IStatusMap, ACCSInterface.ISiteCode, ACCSInterface.IInput, ACCSInterface.IOutput, ACCSInterface.IInputGroup, ACCSInterface.IOutputGroup, ACCSInterface.IInputPanel, ACCSInterface.IOutputPanel, ACCSInterface.ILinksPanel, ACCSInterface.ILinkAlarmPC, ACCSInterface.IAntipReader, ACCSInterface.IGlobalAp, ACCSInterface.ISlot, ACCSInterface.IDownload, ACCSInterface.IEmployeeUserField, ACCSInterface.IBackup, ACCSInterface.IRun, ACCSInterface.IColor, ACCSInterface.IUserField, ACCSInterface.IUserFieldList, ACCSInterface.ICompanyDetails, ACCSInterface.IPanelFilter, ACCSInterface.IAlarm, ACCSInterface.IViTraxServer, ACCSInterface.ICameraViTrax, ACCSInterface.ICameraOptions, ACCSInterface.ICameraSnapshots, ACCSInterface.IReaderAccess, ACCSInterface.IDoorWarning, ACCSInterface.INetworksDaylight, ACCSInterface.IEventFilter, ACCSInterface.IHlxPanel, ACCSInterface.IHlxAutomationSettings, ACCSInterface.IHlxMessage, ACCSInterface.IHlxZone, ACCSInterface.IHlxEnrollment, ACCSInterface.IHlxDelays, ACCSInterface.IHlxAutoArming, ACCSInterface.IHlxSirens, ACCSInterface.IHlxGeneralSecurity, ACCSInterface.IHlxExtendedOption, ACCSInterface.IHlxCommunication, ACCSInterface.IHlxGprs, ACCSInterface.IHlxPrivateReporting, ACCSInterface.IHlxCentralStation, ACCSInterface.IHlxMiscellaneous, ACCSInterface.IHlxProtocol, ACCSInterface.IHlxSecurity, ACCSInterface.IHlxEvent, ACCSInterface.IHLXACLink, ACCSInterface.IHLXACLinkVideoPopup, ACCSInterface.IHLXDoorRemoteActivation, ACCSInterface.IHLXReaderRemoteActivation, ACCSInterface.IUserGroupCarParking, ACCSInterface.IExtraAction, ACCSInterface.ITASchedule, ACCSInterface.ITAPayment, ACCSInterface.ITABreak, ACCSInterface.ITATimegroup, ACCSInterface.ITAReaders, ACCSInterface.ITAReport, ACCSInterface.ITAPreview, ACCSInterface.ITAEvents, ACCSInterface.ITADetails, ACCSInterface.IReaderRuleData, ACCSInterface.IReaderFormat, ACCSInterface.IReaderFormatRules, ACCSInterface.IUserCardAndCardGroup, ACCSInterface.ICardAutomations, ACCSInterface.ICardClubDesign, ACCSInterface.IUserStatus, ACCSInterface.IHikVisionServer, ACCSInterface.IHikVisionCamera, ACCSInterface.IInterlink, ACCSInterface.ICardDesignField, ACCSInterface.ITimeKeeper, ACCSInterface.ISite, ACCSInterface.ILprServer, ACCSInterface.IVehicle, ACCSInterface.IVehicleManufactor, ACCSInterface.IVehicleType, ACCSInterface.IVehicleAccessGroup, ACCSInterface.IVehicleAccessGrpCameraTZ, ACCSInterface.ILPROutput
	{

		// A failed update is logged and reaches the caller, so it is not taken for saved.
		public void UpdateEmployeeUserField(EmployeeUserFieldInfo field)
		{
			// EnsureReadyAndTrack runs before the try, here and in every method below, so an
			// exception it throws is not logged by this catch and goes straight to the caller.
			EnsureReadyAndTrack("UpdateEmployeeUserField");
			try
			{
				EmployeeUserFieldDB.Instance.UpdateEmployeeUserField(field);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "UpdateEmployeeUserField", "Brarenix.Server.DB.cs", 4475);
				throw;
			}
		}

		
		// Unlike UpdateEmployeeUserField, errors here are logged and not rethrown, so the caller
		// returns normally whether or not the delete succeeded.
		public void DeleteEmployeeUserFieldByFieldId(int FieldId)
		{
			EnsureReadyAndTrack("DeleteEmployeeUserFieldByFieldId");
			try
			{
				EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByFieldId(FieldId);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "DeleteEmployeeUserFieldByFieldId", "Brarenix.Server.DB.cs", 4491);
			}
		}

		
		// Filters are looked up by the PC name passed in; insert and delete use the same name to
		// address them.
		public EventFilterInfo[] GetEventFilters(string pcname)
		{
			EnsureReadyAndTrack("GetEventFilters");
			try
			{
				return EventFilterDB.Instance.GetEventFilters(pcname);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventFilters", "Brarenix.Server.DB.cs", 4506);
			}
			// After a logged failure, the method calls itself again with the same argument when
			// the names GetCallerFunction reports for stack depths 1 and 2 differ, and returns
			// null when they match. The other getters below share this fallback shape.
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventFilters(pcname) : null;
		}
		
		// Addressed by both panel id and PC name; failures are logged and swallowed, so the caller
		// cannot tell whether a row was removed.
		public void DeleteEventFilter(int pnlid, string pcname)
		{
			EnsureReadyAndTrack("DeleteEventFilter");
			try
			{
				EventFilterDB.Instance.DeleteEventFilter(pnlid, pcname);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "DeleteEventFilter", "Brarenix.Server.DB.cs", 4523);
			}
		}

		// A rejected insert is only logged, so the caller gets no signal that the filter was not
		// stored.
		public void InsertEventFilter(EventFilterInfo info)
		{
			EnsureReadyAndTrack("InsertEventFilter");
			try
			{
				EventFilterDB.Instance.InsertEventFilter(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "InsertEventFilter", "Brarenix.Server.DB.cs", 4539);
			}
		}

		
		// hasdate and dt go to EventDB unchanged; any failure, including one from UpdateState, is
		// logged and rethrown, unlike the filter methods above.
		public void DeleteEvent(bool hasdate, DateTime dt)
		{
			EnsureReadyAndTrack("DeleteEvent");
			try
			{
				UpdateState();
				EventDB.Instance.DeleteEvent(hasdate, dt);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "DeleteEvent", "Brarenix.Server.DB.cs", 4558);
				throw;
			}
		}

		
		public EventPanelInfo GetEvent(int id)
		{
			EnsureReadyAndTrack("GetEvent");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEvent(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEvent", "Brarenix.Server.DB.cs", 4572);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEvent(id) : null;
		}
		
		// The limit defaults to 5000 rows and is forwarded as is; the from and to values are not
		// compared here, so EventDB decides what an inverted range returns.
		public EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsAccess");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsAccess(from, to, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsAccess", "Brarenix.Server.DB.cs", 4587);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsAccess(from, to, limit) : null;
		}

		
		public EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsArchive");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsArchive(from, to, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsArchive", "Brarenix.Server.DB.cs", 4602);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsArchive(from, to, limit) : null;
		}
		
		public EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsCameras");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsCameras(from, to, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsCameras", "Brarenix.Server.DB.cs", 4617);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsCameras(from, to, limit) : null;
		}

		public EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsAlarms");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsAlarms(from, to, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsAlarms", "Brarenix.Server.DB.cs", 4632);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsAlarms(from, to, limit) : null;
		}
		
		// Takes no date range, only the employee number and the row limit.
		public EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsAccessByUserID");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsAccessByUserID(IdEmpNum, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsAccessByUserID", "Brarenix.Server.DB.cs", 4647);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsAccessByUserID(IdEmpNum, limit) : null;
		}
		
		public EventPanelInfo[] GetEventsAll(DateTime from, DateTime to, int limit = 5000)
		{
			EnsureReadyAndTrack("GetEventsAll");
			try
			{
				UpdateState();
				return EventDB.Instance.GetEventsAll(from, to, limit);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetEventsAll", "Brarenix.Server.DB.cs", 4662);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetEventsAll(from, to, limit) : null;
		}
		
		// EventDB receives the panel's ID and tDesc as separate arguments and may replace evnt_pnl
		// through the ref parameter.
		public BaseEntityInfo EventLocation(byte evnts, BaseEntityInfo pnl, ref EventPanelInfo evnt_pnl)
		{
			EnsureReadyAndTrack("EventLocation");
			try
			{
				// If pnl is null, reading ID throws inside the try, so the error is logged and the
				// empty entity below is returned.
				return EventDB.Instance.EventLocation(evnts, pnl.ID, ref evnt_pnl, pnl.tDesc);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "EventLocation", "Brarenix.Server.DB.cs", 4676);
			}
			// A fresh BaseEntityInfo rather than null, so callers get a non-null result even on
			// failure and must tell it apart by its contents.
			return new BaseEntityInfo();
		}
		
		public DateTime GetDateOfLastEvent(int pnlid)
		{
			EnsureReadyAndTrack("GetDateOfLastEvent");
			try
			{
				UpdateState();
				return EventDB.Instance.GetDateOfLastEvent(pnlid);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetDateOfLastEvent", "Brarenix.Server.DB.cs", 4691);
			}
			// DateTime cannot be null, so the fallback is EventPanelInfo.UNKNOWN_DATE; callers
			// detect failure by comparing against that constant.
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetDateOfLastEvent(pnlid) : EventPanelInfo.UNKNOWN_DATE;
		}
		
		// tpc is forwarded with the event to AlarmDB; on failure the same retry-or-null fallback
		// as the event getters applies.
		public AlarmInfo GetAlarmsLinkHandler(EventPanelInfo info, string tpc)
		{
			EnsureReadyAndTrack("GetAlarmsLinkHandler");
			try
			{
				UpdateState();
				return AlarmDB.Instance.GetAlarmsLinkHandler(info, tpc);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetAlarmsLinkHandler", "Brarenix.Server.DB.cs", 4706);
			}
			return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) ? GetAlarmsLinkHandler(info, tpc) : null;
		}

		
		public EventPanelInfo InsertEvent(EventPanelInfo info)
		{
			// NotifyInserted reads owner and info from this object when it later runs on the
			// thread pool.
			InsertEventState state = new InsertEventState();
			state.owner = this;
			state.info = info;
			EnsureReadyAndTrack("InsertEvent");
			try
			{
				// The event returned by EventDB replaces the argument, so the notification and the
				// return value both refer to the returned object.
				state.info = EventDB.Instance.InsertEvent(state.info);
				// Runs before the notification is queued, so a listener sees the event with the
				// full name filled in.
				state.info.FillFullName();
				// The task is started and not awaited, so InsertEvent returns without waiting for
				// notification, and an exception inside NotifyInserted is not caught by this try
				// block.
				Task.Run(new Action(state.NotifyInserted)).ConfigureAwait(continueOnCapturedContext: false);
				return state.info;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "InsertEvent", "Brarenix.Server.DB.cs", 4728);
			}
			// null tells the caller that something between EnsureReadyAndTrack's return and
			// queuing the notification threw.
			return null;
		}

		
		public void MassInsertEvent(EventPanelInfo[] evnts)
		{
			EnsureReadyAndTrack("MassInsertEvent");
			try
			{
				EventDB.Instance.MassInsertEvent(evnts);
				// Copying the delegate to a local keeps a concurrent unsubscribe from making it
				// null between the check and the call.
				EventHandler<EntityEventArgs> handler = EventInserted;
				// Runs synchronously on the caller's thread, passing every inserted event as
				// BaseEntityInfo in one array with 0 as the second argument; a handler exception
				// is caught below and logged like a database failure.
				handler?.Invoke(this, new EntityEventArgs(evnts.Cast<BaseEntityInfo>().ToArray(), 0));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "MassInsertEvent", "Brarenix.Server.DB.cs", 4750);
			}
		}

		// Raised only by MassInsertEvent among the methods shown here, so its subscribers run on
		// the thread that performed the bulk insert.
		public event EventHandler<EntityEventArgs> EventInserted;
		
	}
}
