/*
 * Turns a record-kind value from LastInterfaces into the next free identifier for that kind of
 * record by handing the request to the matching singleton data-access store. The partial
 * ServerDatabase class implements a long list of interfaces, and this method is the shared entry
 * point for getting a free ID across them. Control runs in a fixed order: a debug prefix is
 * fetched, a readiness check runs, then a single switch picks one store and returns its answer
 * directly. Kinds that the switch does not map, and any exception raised while a store is queried,
 * are logged with the same prefix and produce 0 rather than an exception.
 */
using System;
using System.Data.Common;
using System.ComponentModel;
using System.Diagnostics;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase
            : IServerDB,


        IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees,
        IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders,
        ITimeZone, IOperator, IAccReaderTZ, IProtocol,
        IAreaReader, IAccessArea, IStatusMap, ISiteCode,
        IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp,
        ISlot, IDownload, IEmployeeUserField, IBackup, IRun,
        IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
        IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter,
        IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting,
        IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent,
        IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules,IUserCardAndCardGroup,

        ICardAutomations, ICardClubDesign, 
        IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {

        // Each case makes exactly one store call and returns straight away, so one call never
        // touches more than one store. Adding a new record kind means adding both the enum member
        // and a case here; otherwise the request falls to the default branch and the caller gets
        // 0. A result of 0 can come from an unmapped kind, a caught exception, or the store's own
        // return value, and the caller cannot tell these apart.
        public int GetFreeID(LastInterfaces lastInterfaceEnum)
        {


            #region Debug Info
            // The prefix comes from an indexed resource lookup. It is used for the readiness
            // tracking below and for both error-log calls, so every message from one call carries
            // the same tag.
            string debugPrefix = Resources.CryptoHelper.LookupString(54142);
            #endregion Debug Info
            // This runs before the try block, so any exception it throws reaches the caller
            // unlogged instead of being turned into a 0 return. That ordering means a server that
            // is not ready fails loudly rather than looking like it has no free ID.
            EnsureReadyAndTrack(debugPrefix);
            // The try covers only the store dispatch, so failures inside any BaseDB store are
            // caught and logged by the handler below.
            try
            {
                // The switch has no fall-through and no shared work after it: each matched case
                // leaves the method through its own return. Only the default branch reaches a
                // return without asking a store.
                switch (lastInterfaceEnum)
                {
                    // Most cases call the non-generic GetFreeID on a BaseDB<T>.Instance singleton,
                    // where T names the store for that record kind. No arguments are passed, so
                    // the free ID depends only on what that store holds at the moment of the call.
                    case LastInterfaces.AccAreaGrp:
                        return BaseDB<AccAreaDB>.Instance.GetFreeID();

                    case LastInterfaces.AccGroup:
                        return BaseDB<AccGrpDB>.Instance.GetFreeID();

                    case LastInterfaces.Cards:
                        return BaseDB<CardsDB>.Instance.GetFreeID();

                    case LastInterfaces.Department:
                        return BaseDB<DepartmentDB>.Instance.GetFreeID();

                    case LastInterfaces.Doors:
                        return BaseDB<DoorsDB>.Instance.GetFreeID();

                    case LastInterfaces.Employees:
                        return BaseDB<EmployeesDB>.Instance.GetFreeID();

                    case LastInterfaces.Holiday:
                        return BaseDB<HolidayDB>.Instance.GetFreeID();

                    case LastInterfaces.Networks:
                        return BaseDB<NetworksDB>.Instance.GetFreeID();

                    case LastInterfaces.Panels:
                        return BaseDB<PanelsDB>.Instance.GetFreeID();

                    case LastInterfaces.Readers:
                        return BaseDB<ReaderDB>.Instance.GetFreeID();

                    case LastInterfaces.LprServer:
                        return BaseDB<LprServerDB>.Instance.GetFreeID();

                    case LastInterfaces.Vehicle:
                        return BaseDB<VehicleDB>.Instance.GetFreeID();

                    case LastInterfaces.VehicleManufactor:
                        return BaseDB<VehicleManufatorDB>.Instance.GetFreeID();

                    case LastInterfaces.VehicleType:
                        return BaseDB<VehiclTypeDB>.Instance.GetFreeID();

                    // These stores use the generic overload GetFreeID<TInfo>, which passes an
                    // entity info type along with the store. The entity type is given in the call
                    // itself, so changing a case means checking both type arguments.
                    case LastInterfaces.DaCamera:
                        return BaseDB<DaCameraDB>.Instance.GetFreeID<DahuaCameraInfo>();

                    case LastInterfaces.DaServer:
                        return BaseDB<DaServerDB>.Instance.GetFreeID<DahuaServerInfo>();

                    case LastInterfaces.TimeZone:
                        return BaseDB<TimezonesDB>.Instance.GetFreeID();

                    case LastInterfaces.Operators:
                        return BaseDB<OperatorsDB>.Instance.GetFreeID();

                    case LastInterfaces.InputGroup:
                        return BaseDB<InputGroupDB>.Instance.GetFreeID();

                    case LastInterfaces.OutputGroup:
                        return BaseDB<OutputGroupDB>.Instance.GetFreeID();

                    case LastInterfaces.LinksPanel:
                        return BaseDB<LinksPanelDB>.Instance.GetFreeID();

                    case LastInterfaces.LinkAlarmPC:
                        return BaseDB<LinkAlarmPCDB>.Instance.GetFreeID();

                    case LastInterfaces.GlobalAP:
                        return BaseDB<GlobalApDB>.Instance.GetFreeID();

                    case LastInterfaces.EmployeeUserField:
                        return BaseDB<EmployeeUserFieldDB>.Instance.GetFreeID();

                    case LastInterfaces.UserField:
                        return BaseDB<UserFieldDB>.Instance.GetFreeID();

                    case LastInterfaces.UserFieldList:
                        return BaseDB<UserFieldListDB>.Instance.GetFreeID();

                    case LastInterfaces.PanelFilter:
                        return BaseDB<PanelFilterDB>.Instance.GetFreeID();

                    case LastInterfaces.ViTraxServer:
                        return BaseDB<ViTraxServerDB>.Instance.GetFreeID();

                    case LastInterfaces.CameraViTrax:
                        return BaseDB<CameraViTraxDB>.Instance.GetFreeID();

                    case LastInterfaces.CameraOptions:
                        return BaseDB<CameraOptionsDB>.Instance.GetFreeID();


                    // Status maps are the only kind here that uses a dedicated method,
                    // GetFreeIdStatusMap, in place of either GetFreeID overload. Its result is
                    // returned unchanged, like every other case.
                    case LastInterfaces.AccessStatusMap:
                        return BaseDB<StatusMapsDB>.Instance.GetFreeIdStatusMap();

                    case LastInterfaces.HlxPanel:
                        return BaseDB<HlxPanelDB>.Instance.GetFreeID();

                    case LastInterfaces.HLXACLink:
                        return BaseDB<HLXACLinkDB>.Instance.GetFreeID();

                    case LastInterfaces.HLXACLinkVideoPopup:
                        return BaseDB<HLXACLinkVideoPopupDB>.Instance.GetFreeID();

                    case LastInterfaces.HLXDoorRemoteActivation:
                        return BaseDB<HLXDoorRemoteActivationDB>.Instance.GetFreeID();

                    case LastInterfaces.HLXReaderRemoteActivation:
                        return BaseDB<HLXReaderRemoteActivationDB>.Instance.GetFreeID();
                    case LastInterfaces.UserGroupCarParking:
                        return BaseDB<UserGroupCarParkingDB>.Instance.GetFreeID();

                    // The time-attendance kinds (break, payment, preview, readers, report,
                    // schedule, timegroup) all use the non-generic call on their own stores.
                    case LastInterfaces.TABreak:
                        return BaseDB<TABreakDB>.Instance.GetFreeID();
                    case LastInterfaces.TAPayment:
                        return BaseDB<TAPaymentDB>.Instance.GetFreeID();
                    case LastInterfaces.TAPreview:
                        return BaseDB<TAPreviewDB>.Instance.GetFreeID();
                    case LastInterfaces.TAReaders:
                        return BaseDB<TAReadersDB>.Instance.GetFreeID();
                    case LastInterfaces.TAReport:
                        return BaseDB<TAReportDB>.Instance.GetFreeID();
                    case LastInterfaces.TASchedule:
                        return BaseDB<TAScheduleDB>.Instance.GetFreeID();
                    case LastInterfaces.TATimegroup:
                        return BaseDB<TATimegroupDB>.Instance.GetFreeID();
                    
                    case LastInterfaces.ReaderRuleData:
                        return BaseDB<ReaderRuleDataDB>.Instance.GetFreeID();
                    
                    case LastInterfaces.ReaderFormat:
                        return BaseDB<ReaderFormatDB>.Instance.GetFreeID();
                    
                    case LastInterfaces.ReaderFormatRules:
                        return BaseDB<ReaderFormatRulesDB>.Instance.GetFreeID();

                    case LastInterfaces.UserCardAndCardGroup:
                        return BaseDB<UserCardAndCardGroupDB>.Instance.GetFreeID();

                    case LastInterfaces.CardClubDesign:
                        return BaseDB<CardClubDesignDB>.Instance.GetFreeID();

                    case LastInterfaces.HikVisionServer:
                        return BaseDB<HikVisionServerDB>.Instance.GetFreeID();
                    case LastInterfaces.HikVisionCamera:
                        return BaseDB<HikVisionCameraDB>.Instance.GetFreeID();

                    case LastInterfaces.Interlink:
                        return BaseDB<InterlinkDB>.Instance.GetFreeID();

                    case LastInterfaces.CardDesignField:
                        return BaseDB<CardDesignFieldDB>.Instance.GetFreeID();

                    case LastInterfaces.Site:
                        return BaseDB<SiteDB>.Instance.GetFreeID();

                    case LastInterfaces.VehilceAccessGroup:
                        return BaseDB<VehicleAccessGroupDB>.Instance.GetFreeID();

                    // From this case onward most entries use the generic overload with an Info
                    // type. A few cases share one store singleton and differ only in the entity
                    // type argument, so the type argument decides which record set is searched.
                    case LastInterfaces.InputLpr:
                        return BaseDB<InputLprDB>.Instance.GetFreeID<InputLprInfo>();
 
                    case LastInterfaces.ReaderGroup:
                        return BaseDB<ReaderGroupDB>.Instance.GetFreeID<ReaderGroupInfo>();

                    case LastInterfaces.ReaderPanel:
                        return BaseDB<ReaderGroupDB>.Instance.GetFreeID<ReaderPanelInfo>();

                    case LastInterfaces.DTHoliday:
                        return BaseDB<DTHolidayDB>.Instance.GetFreeID<DTHolidayInfo>();

                    case LastInterfaces.DTCamera:
                        return BaseDB<DaCameraDB>.Instance.GetFreeID<DahuaCameraInfo>();

                    case LastInterfaces.DTOperator:
                        return BaseDB<DTOperatorDB>.Instance.GetFreeID<DTOperatorInfo>();

                    case LastInterfaces.DTPatrolData:
                        return BaseDB<DTPatrolDataDB>.Instance.GetFreeID<DTPatrolDataInfo>();

                    case LastInterfaces.DTPatrollingPlan:
                        return BaseDB<DTPatrollingPlanDB>.Instance.GetFreeID<DTPatrollingPlanInfo>();

                    case LastInterfaces.DTUser:
                        return BaseDB<DTUserDB>.Instance.GetFreeID<DTUserInfo>();

                    case LastInterfaces.DTReader:
                        return BaseDB<DTReaderDB>.Instance.GetFreeID<DTReaderInfo>();

                    case LastInterfaces.DTRoute:
                        return BaseDB<DTRouteDB>.Instance.GetFreeID<DTRouteInfo>();

                    case LastInterfaces.DTReport:
                        return BaseDB<DTTagDB>.Instance.GetFreeID<DTReportInfo>();

                    case LastInterfaces.DTTag:
                        return BaseDB<DTTagDB>.Instance.GetFreeID<DTTagInfo>();

                    case LastInterfaces.DTWallet:
                        return BaseDB<DTWalletDB>.Instance.GetFreeID<DTWalletInfo>();

                    case LastInterfaces.DTEventCombinations:
                        return BaseDB<DTEventCombinationsDB>.Instance.GetFreeID<DTEventCombinationsInfo>();

                    case LastInterfaces.DTEventHistory:
                        return BaseDB<DTWalletDB>.Instance.GetFreeID<DTEventHistoryInfo>();

                    case LastInterfaces.DTTrack:
                        return BaseDB<DTTrackDB>.Instance.GetFreeID<DTTrackInfo>();

                    case LastInterfaces.DTTrackTag:
                        return BaseDB<DTTrackTagDB>.Instance.GetFreeID<DTTrackTagInfo>();

                    case LastInterfaces.DTNetworks:
                        return BaseDB<DTNetworksDB>.Instance.GetFreeID<DTNetworksInfo>();

                    // InterlockGroup uses the non-generic call, while InterlockGroupDoor below
                    // uses the generic one. The two related kinds therefore go through different
                    // overloads.
                    case LastInterfaces.InterlockGroup:
                        return BaseDB<InterlockGroupDB>.Instance.GetFreeID();

                    case LastInterfaces.InterlockGroupDoor:
                        return BaseDB<InterlockGroupDoorDB>.Instance.GetFreeID<InterlockGroupDoorInfo>();

                    // Any enum value without a case ends here. That includes kinds that are valid
                    // elsewhere in the interface list but have no free-ID store mapped.
                    default:
                        // The unmapped enum value is written into the message through
                        // string.Format with a looked-up format string. The exception is built
                        // only to be logged and is never thrown, so the caller sees no error.
                        RILCommonDebug.ErrorLog(new Exception(string.Format(Resources.CryptoHelper.LookupString(54164), lastInterfaceEnum.ToString())), prefix: debugPrefix);
                        return 0;
                }
            }
            catch (Exception ex)
            {
                // Every exception from a store call is swallowed here after logging. Control then
                // drops to the final return, so a store failure looks to the caller exactly like
                // an unmapped kind.
                RILCommonDebug.ErrorLog(ex, prefix: debugPrefix);
            }
            // This is reached only after the catch handler runs, since every path through the
            // switch already returns. The 0 here is therefore the failure result for exceptions
            // thrown by a store.
            return 0;
        }
    }
}
