/*
 * Connects HLX panel traffic to the server database in two ways. The first part exposes HLX events
 * whose add and remove accessors store subscribers in private handler fields, together with public
 * methods that raise those events with a new event-args object. The second part wraps
 * HLXReaderRemoteActivationDB.Instance queries. Each wrapper first calls EnsureReadyAndTrack and
 * logs any exception through RILCommonDebug. After a failed query, each getter may call itself
 * again depending on a caller-name check, and the insert returns null.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using System.Resources;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.SharedResources;
using Enumerable = System.Linq.Enumerable;


namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors
		, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders
		, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea
		, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel
		, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload
		, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter
		, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess
		, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage
		, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity
		, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation
		, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent
		, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation
        , IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment
        , ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails
        , IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup
        , ICardAutomations , ICardClubDesign, IUserStatus , IHikVisionServer, IHikVisionCamera
        , IInterlink, ICardDesignField , ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle
        , IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ
        , ILPROutput
    {
        #region HLX Events

        // Stores subscribers in hlxUpdateHandler, which SendUpdate raises.
        public event EventHandler<HlxUpdateEventArgs> HlxUpdate
        {
            add { hlxUpdateHandler += value; }
            remove { hlxUpdateHandler -= value; }
        }

        // Stores subscribers in startSearchHandler, which StartSearchBaudrate raises.
        public event EventHandler<DeviceIdEventArgs> StartSearchHlx
        {
            add { startSearchHandler += value; }
            remove { startSearchHandler -= value; }
        }

        // Backed by startReceiveEventsHandler, which StartReceiveEvents raises.
        public event EventHandler<DeviceIdEventArgs> StartReceiveEventsHlx
        {
            add { startReceiveEventsHandler += value; }
            remove { startReceiveEventsHandler -= value; }
        }

        // Stores subscribers in startFirmwareUpgradeHandler, which StartFirmwareUpgrade raises.
        public event EventHandler<HlxFirmwareUpgradeEventArgs> StartFirmwareUpgradeHlx
        {
            add { startFirmwareUpgradeHandler += value; }
            remove { startFirmwareUpgradeHandler -= value; }
        }

        // Stores subscribers in hlxCommandHandler, which is raised only through the private
        // OnRequestHlxCommand.
        public event EventHandler<HlxCommandEventArgs> HlxCommand
        {
            add { hlxCommandHandler += value; }
            remove { hlxCommandHandler -= value; }
        }

        // Stores subscribers in systemStatusUpdateHandler, which SendSystemStatus raises.
        public event EventHandler<HlxSystemStatusEventArgs> HlxSystemStatusUpdate
        {
            add { systemStatusUpdateHandler += value; }
            remove { systemStatusUpdateHandler -= value; }
        }

        // Stores subscribers in remotePcActivationHandler, which SendRemotePCActivation raises.
        public event EventHandler<HlxRemotePCActivationEventArgs> HlxRemotePCActivation
        {
            add { remotePcActivationHandler += value; }
            remove { remotePcActivationHandler -= value; }
        }

        // Stores subscribers in restoreDefaultSettingsHandler, which RestoreDefaultSettings
        // raises.
        public event EventHandler<HlxRestoreDefaultSettingsEventArgs> HlxRestoreDefaultSettings
        {
            add { restoreDefaultSettingsHandler += value; }
            remove { restoreDefaultSettingsHandler -= value; }
        }

        // Raises hlxRequestHandler with the panel id and the requested actions; with no
        // subscribers the request is dropped without any error.
        public void SendRequest(int hlxid, eHlxActions[] actions)
        {
            // Reading the field into a local first means a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException; the raise methods below
            // all follow this pattern.
            EventHandler<HlxRequestEventArgs> handle = hlxRequestHandler;
            if (handle != null)
            {
                handle(this, new HlxRequestEventArgs(hlxid, actions));
            }
        }

        // Unlike SendRequest, this passes the whole panel info object instead of only an id.
        public void SendUpdate(AbstractHlxPanelInfo hlx, eHlxActions[] actions)
        {
            EventHandler<HlxUpdateEventArgs> handle = hlxUpdateHandler;
            if (handle != null)
            {
                handle(this, new HlxUpdateEventArgs(hlx, actions));
            }
        }

        // Despite its name, it only raises StartSearchHlx with the panel id; no search is done
        // here.
        public void StartSearchBaudrate(int hlxid)
        {
            EventHandler<DeviceIdEventArgs> handle = startSearchHandler;
            if (handle != null)
            {
                handle(this, new DeviceIdEventArgs(hlxid));
            }
        }

        // Passes the zone and partition numbers through unchanged, with no range check.
        public void SendRemotePCActivation(int hlxid, eRemoteActivationType type, int zonenum, int partnumber)
        {
            EventHandler<HlxRemotePCActivationEventArgs> handle = remotePcActivationHandler;
            if (handle != null)
            {
                handle(this, new HlxRemotePCActivationEventArgs(hlxid, type, zonenum, partnumber));
            }
        }

        public void RestoreDefaultSettings(int hlxid, eHlxDefault defmode)
        {
            EventHandler<HlxRestoreDefaultSettingsEventArgs> handle = restoreDefaultSettingsHandler;
            if (handle != null)
            {
                handle(this, new HlxRestoreDefaultSettingsEventArgs(hlxid, defmode));
            }
        }

        // Subscribers are registered through StartReceiveEventsHlx, whose accessors store them in
        // startReceiveEventsHandler.
        public void StartReceiveEvents(int hlxid)
        {
            EventHandler<DeviceIdEventArgs> handle = startReceiveEventsHandler;

            if (handle != null)
            {
                handle(this, new DeviceIdEventArgs(hlxid));
            }
        }

        // The block length is a byte, so callers can pass only 0 to 255; the file path is not
        // checked here.
        public void StartFirmwareUpgrade(int hlxid, string firmwareFile, byte bloclLen)
        {
            EventHandler<HlxFirmwareUpgradeEventArgs> handle = startFirmwareUpgradeHandler;

            if (handle != null)
            {
                handle(this, new HlxFirmwareUpgradeEventArgs(hlxid, firmwareFile, bloclLen));
            }
        }

        // A status request has no event of its own; it goes out as an HlxCommand carrying
        // eHlxCommands.RequestStatus.
        public void RequestSystemStatus(int hlxid)
        {
            OnRequestHlxCommand(hlxid, eHlxCommands.RequestStatus);
        }

        // The TimeSpan is forwarded as given in the event args.
        public void SendSystemStatus(int hlxid, TimeSpan ts)
        {
            EventHandler<HlxSystemStatusEventArgs> handle = systemStatusUpdateHandler;

            if (handle != null)
            {
                handle(this, new HlxSystemStatusEventArgs(hlxid, ts));
            }
        }

        // This is the single place where HlxCommand is raised, so any new command request should
        // go through it.
        private void OnRequestHlxCommand(int hlxid, eHlxCommands op)
        {
            EventHandler<HlxCommandEventArgs> handle = hlxCommandHandler;
            if (handle != null)
            {
                handle(this, new HlxCommandEventArgs(op, hlxid));
            }
        }

        #endregion //HLX Events

#pragma warning disable 612, 618

        #region HLXReaderRemoteActivation

        // Returns the remote activation records the DB layer finds for one HLX panel, or null if
        // the query fails and the caller check does not lead to another attempt.
        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoByHLX(int id)
        {
            // The "ClassName.MethodName" string serves both for tracking and as the location in
            // the error log.
            string strFunction= $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}";
            // Called outside the try block, so anything it throws reaches the caller instead of
            // being logged here.
            EnsureReadyAndTrack(strFunction);

            try
            {
                return HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoByHLX(id);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and control falls through to the caller
                // check.
                RILCommonDebug.ErrorLog(ex, true, strFunction);
            }

            // When RILCommonDebug.GetCallerFunction reports different names for depths 1 and 2,
            // the method calls itself again with the same id; when they match, it gives up.
            if (Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(1) != Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(2))
            {
                return GetHLXReaderRemoteActivationInfoByHLX(id);
            }
            // Callers must treat null as a failed lookup, not as an empty result.
            return null;
        }

        // Looks up records by reader id, with the same tracking, logging and caller-check fallback
        // as the lookup by panel.
        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoLinkByReader(int id)
        {
            string strFunction = $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}";
            EnsureReadyAndTrack(strFunction);

            try
            {
                return HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, strFunction);
            }

            if (Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(1) != Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(2))
            {
                return GetHLXReaderRemoteActivationInfoLinkByReader(id);
            }
            return null;
        }

        // Returns a single record for the given id, or null after a failure that does not lead to
        // another attempt.
        public HLXReaderRemoteActivationInfo GetHLXReaderRemoteActivationInfoLinkByID(int id)
        {
            string strFunction = $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}";
            EnsureReadyAndTrack(strFunction);

            try
            {
                return HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoLinkByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, strFunction);
            }

            if (Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(1) != Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.GetCallerFunction(2))
            {
                return GetHLXReaderRemoteActivationInfoLinkByID(id);
            }
            return null;
        }

        // Inserts the record and returns the object the DB layer gives back; unlike the getters,
        // it never calls itself again after a failure.
        public HLXReaderRemoteActivationInfo InsertHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
        {
            string strFunction = $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}";
            EnsureReadyAndTrack(strFunction);

            try
            {
                // Only the parameter is reassigned, so the caller's own reference is unchanged and
                // callers should use the return value.
                info = HLXReaderRemoteActivationDB.Instance.InsertHLXReaderRemoteActivationInfo(info);
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, strFunction);
            }
            // Null tells the caller that the insert failed and the error was logged.
            return null;
        }

        #endregion

#pragma warning restore 612, 618
	}
}
