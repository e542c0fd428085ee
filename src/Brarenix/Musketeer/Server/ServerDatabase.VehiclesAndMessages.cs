/*
 * Exposes vehicle, manufacturer, logon-server and message operations by handing each call to a
 * singleton data class: VehicleDB, VehicleManufatorDB, LogonServerDB or MessagesDB. Every method
 * first calls EnsureReadyAndTrack with a looked-up string, then makes the singleton call inside a
 * try block. Exceptions are never rethrown. They go to RILCommonDebug.ErrorLog, after which read
 * methods may retry by calling themselves and otherwise return a default (0, false or null), while
 * write methods simply return. The only shared state touched here is the logAllMessages flag and
 * the messageInsertedHandler delegate behind the MessageInserted event.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using Resources;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, 
        IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots,
        IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation,
        IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        // Returns whatever VehicleDB reports as a free second ID, or 0 after a failure whose retry
        // is not taken.
        public int GetFreeIDSecond()
        {
            // The same lookup key goes to EnsureReadyAndTrack and, as the third argument, to
            // ErrorLog, so readiness tracking and error logs are tied to one string per method.
            EnsureReadyAndTrack(CryptoHelper.LookupString(38608));
            try
            {
                return VehicleDB.Instance.GetFreeIDSecond();
            }
            catch (Exception value)
            {
                // Key 16914 is the shared fourth argument for every method here, while the last
                // number differs in each method so log entries can be told apart.
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38608), CryptoHelper.LookupString(16914), 7998);
                // A retry happens only when the two GetCallerFunction frames differ, and this
                // comparison is the only thing that ends the recursion. If the frames stayed
                // different on every failure, each failure would recurse again.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetFreeIDSecond();
                }
            }
            // Reached only after a logged failure with no retry, so callers cannot tell this 0
            // apart from a real 0 returned by VehicleDB.
            return 0;
        }

        // Returns the VehicleDB array unchanged, or null after a failure, so callers must check
        // for null as well as for an empty array.
        public VehicleInfo[] GetVehicles()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38642));
            try
            {
                return VehicleDB.Instance.GetVehicles();
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38642), CryptoHelper.LookupString(16914), 8012);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetVehicles();
                }
            }
            // Null here means the read failed, not that no vehicles exist.
            return null;
        }

        // Looks up one vehicle by its ID and follows the same log-then-retry path as the other
        // reads. A null result can mean either a failure or whatever VehicleDB returns for an
        // unknown ID.
        public VehicleInfo GetVehicleById(int vehicle)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38668));
            try
            {
                return VehicleDB.Instance.GetVehicleById(vehicle);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38668), CryptoHelper.LookupString(16914), 8026);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetVehicleById(vehicle);
                }
            }
            return null;
        }

        // The plate string is passed through unchanged. Any trimming, case handling or null
        // handling is left to VehicleDB.
        public VehicleInfo GetVehicleByPlateNumber(string plate)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38700));
            try
            {
                return VehicleDB.Instance.GetVehicleByPlateNumber(plate);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38700), CryptoHelper.LookupString(16914), 8040);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetVehicleByPlateNumber(plate);
                }
            }
            return null;
        }

        // Asks VehicleDB whether the vehicle type is in use by a vehicle.
        public bool GetIfVehicleInType(int vehicleType)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38750));
            try
            {
                return VehicleDB.Instance.GetIfVehicleInType(vehicleType);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38750), CryptoHelper.LookupString(16914), 8054);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetIfVehicleInType(vehicleType);
                }
            }
            // A failed check reports false, the same answer as "no vehicle of this type", so a
            // caller that deletes a type on false would go ahead after an error.
            return false;
        }

        // Returns the vehicles of one type, or null after a failure that is not retried.
        public VehicleInfo[] GetVehicleByType(int vehicleType)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38790));
            try
            {
                return VehicleDB.Instance.GetVehicleByType(vehicleType);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38790), CryptoHelper.LookupString(16914), 8068);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetVehicleByType(vehicleType);
                }
            }
            return null;
        }

        // Writes do not retry, so a failed insert is attempted only once. The result is the value
        // from VehicleDB.InsertVehicle.
        public int InsertVehicle(VehicleInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38826));
            try
            {
                return VehicleDB.Instance.InsertVehicle(info);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38826), CryptoHelper.LookupString(16914), 8082);
            }
            // Callers get 0 when the insert throws. The exception itself is only logged.
            return 0;
        }

        // Updates and deletes return nothing, so a failure is visible only in the error log.
        // Callers cannot detect it.
        public void UpdateVehicle(VehicleInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38856));
            try
            {
                VehicleDB.Instance.UpdateVehicle(info);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38856), CryptoHelper.LookupString(16914), 8096);
            }
        }

        // Deletes by ID with one attempt. An exception is logged and swallowed.
        public void DeleteVehicle(int id)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38886));
            try
            {
                VehicleDB.Instance.DeleteVehicle(id);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38886), CryptoHelper.LookupString(16914), 8109);
            }
        }

        // Manufacturer calls go to the VehicleManufatorDB singleton. The class is named as it
        // stands, and reads follow the same retry rule as the vehicle reads.
        public string[] GetManufactorsName()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38916));
            try
            {
                return VehicleManufatorDB.Instance.GetManufactorsName();
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38916), CryptoHelper.LookupString(16914), 8122);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetManufactorsName();
                }
            }
            return null;
        }

        // Manufacturers are looked up by name here, and DeleteManufactor also takes a name.
        // Whether names must be unique is up to VehicleManufatorDB.
        public VehicleManufactorInfo GetManufactorByName(string pName)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38956));
            try
            {
                return VehicleManufatorDB.Instance.GetManufactorByName(pName);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38956), CryptoHelper.LookupString(16914), 8136);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetManufactorByName(pName);
                }
            }
            return null;
        }

        // Single-attempt insert. The outcome is not reported back to the caller.
        public void InsertMaufactor(VehicleManufactorInfo pManufactor)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(38998));
            try
            {
                VehicleManufatorDB.Instance.InsertMaufactor(pManufactor);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(38998), CryptoHelper.LookupString(16914), 8151);
            }
        }

        public void DeleteManufactor(string pName)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39032));
            try
            {
                VehicleManufatorDB.Instance.DeleteManufactor(pName);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39032), CryptoHelper.LookupString(16914), 8164);
            }
        }

        public void UpdateManufactor(VehicleManufactorInfo pManufactor)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39068));
            try
            {
                VehicleManufatorDB.Instance.UpdateManufactor(pManufactor);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39068), CryptoHelper.LookupString(16914), 8177);
            }
        }

        // Logon-server records can be inserted and updated here but not read. The insert returns
        // LogonServerDB's value.
        public int InsertLogonServer(LogonServerInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39104));
            try
            {
                return LogonServerDB.Instance.InsertLogonServer(info);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39104), CryptoHelper.LookupString(16914), 8195);
            }
            // 0 is returned after a failed insert.
            return 0;
        }

        public void UpdateLogonServer(LogonServerInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39142));
            try
            {
                LogonServerDB.Instance.UpdateLogonServer(info);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39142), CryptoHelper.LookupString(16914), 8212);
            }
        }

        // Both arguments go unchanged to MessagesDB.DeleteMessage, which alone decides how hasdate
        // and dt select the messages to delete.
        public void DeleteMessage(bool hasdate, DateTime dt)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39180));
            try
            {
                MessagesDB.Instance.DeleteMessage(hasdate, dt);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39180), CryptoHelper.LookupString(16914), 8227);
            }
        }

        // Returns messages between from and to as MessagesDB reports them. Whether the bounds are
        // inclusive is decided there, and null is returned after a failure.
        public MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39210));
            try
            {
                return MessagesDB.Instance.GetSystemEventsByDate(from, to);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39210), CryptoHelper.LookupString(16914), 8240);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetSystemEventsByDate(from, to);
                }
            }
            return null;
        }

        // Records the outcome of a download to panel pnlid. The message text is passed as
        // act/acteng and desc.
        public void InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39256));
            try
            {
                // Failures are always stored. Successes are stored only when logAllMessages is
                // set. For example, success=true with logAllMessages=false writes nothing.
                if (logAllMessages || !success)
                {
                    MessagesDB.Instance.InsertMessageDownload(success, act, acteng, desc, pnlid);
                }
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39256), CryptoHelper.LookupString(16914), 8257);
            }
        }

        // Stores a prebuilt MessageInfo in one attempt. Errors are logged only.
        public void InsertMessage(MessageInfo info)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39302));
            try
            {
                MessagesDB.Instance.InsertMessage(info);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39302), CryptoHelper.LookupString(16914), 8270);
            }
        }

        // Full form overload, which adds operator name and ID, location and details text to the
        // fields of the shorter overload.
        public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl, string op, int idop, string location, string details, string detailseng)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39332));
            try
            {
                MessagesDB.Instance.InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl, op, idop, location, details, detailseng);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39332), CryptoHelper.LookupString(16914), 8283);
            }
        }

        // Short overload, which shares its lookup key with the longer one but passes a different
        // number to ErrorLog.
        public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(39332));
            try
            {
                MessagesDB.Instance.InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl);
            }
            catch (Exception value)
            {
                RILCommonDebug.ErrorLog(value, true, CryptoHelper.LookupString(39332), CryptoHelper.LookupString(16914), 8296);
            }
        }

        // Custom accessors store subscribers in messageInsertedHandler. Raising the event is not
        // done in these accessors.
        public event EventHandler<SystemEventArgs> MessageInserted
        {
            // Synchronized locks on this instance for each add and remove. Concurrent subscribes
            // therefore cannot lose a handler during the read-combine-write sequence.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Combine builds a new delegate list that includes value. When the field is null,
                // the result is just value.
                messageInsertedHandler = (EventHandler<SystemEventArgs>)Delegate.Combine(messageInsertedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Remove leaves the list unchanged if value was never added. Removing the last
                // handler sets the field to null, so whatever raises the event must check for null
                // first.
                messageInsertedHandler = (EventHandler<SystemEventArgs>)Delegate.Remove(messageInsertedHandler, value);
            }
        }
    }
}
