/*
 * Exposes per-network daylight-saving records and operator records through the server database
 * facade, along with panel-search and modem events. Each data method first calls
 * EnsureReadyAndTrack with a name, then forwards to the NetworksDaylightDB or OperatorsDB
 * singleton and catches any exception, logging it through RILCommonDebug.ErrorLog. Read methods
 * may call themselves again after a failure. Write methods signal failure only by returning null
 * or zero, or by returning normally with nothing changed. Events are kept in handler fields behind
 * explicit add and remove accessors, and the private On methods invoke those fields.
 */
namespace Brarenix.Musketeer.Server
{
    using Brarenix.Musketeer.Server.ACDAL;
    using Brarenix.Musketeer.Shared.ACCSInterface;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
    using System;

    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IACComm, IGeneralCComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region Events

        /// <summary>
        /// The explicit accessors combine and remove subscribers on startedFindPanelHandler, which
        /// OnStartedFindPanel reads. The four events below follow the same pattern with their own
        /// handler fields.
        /// </summary>
        public event EventHandler<EntityEventArgs> StartedFindPanel
        {
            add { startedFindPanelHandler += value; }
            remove { startedFindPanelHandler -= value; }
        }

        public event EventHandler<EntityEventArgs> StoppedFindPanel
        {
            add { stoppedFindPanelHandler += value; }
            remove { stoppedFindPanelHandler -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemInitialize
        {
            add { modemInitializeHandler += value; }
            remove { modemInitializeHandler -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemConnect
        {
            add { modemConnectHandler += value; }
            remove { modemConnectHandler -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemDisconnect
        {
            add { modemDisconnectHandler += value; }
            remove { modemDisconnectHandler -= value; }
        }

        #endregion Events

        #region Event Raise Actions

        /// <summary>
        /// The delegate is copied to a local before the null check. A subscriber removed on another
        /// thread between the check and the call therefore cannot cause a null invocation. A
        /// throwing subscriber is logged and swallowed, so this raiser never throws, but
        /// subscribers later in the invocation list are not reached.
        /// </summary>
        private void OnStartedFindPanel(object sender, EntityEventArgs e)
        {
            try
            {
                EventHandler<EntityEventArgs> handler = startedFindPanelHandler;
                if (handler != null)
                    handler(sender, e);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #endregion Event Raise Actions


        /// <summary>
        /// Same guarded pattern as OnStartedFindPanel: subscriber exceptions are logged and
        /// swallowed.
        /// </summary>
        private void OnStoppedFindPanel(object sender, EntityEventArgs e)
        {
            try
            {
                EventHandler<EntityEventArgs> handler = stoppedFindPanelHandler;
                if (handler != null)
                    handler(sender, e);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        /// <summary>
        /// This uses the same local-copy pattern but has no try block, so an exception thrown by a
        /// subscriber propagates to the code that raised the modem event. OnModemDisconnect and
        /// OnModemInitialize behave the same way.
        /// </summary>
        private void OnModemConnect(object sender, EntityEventArgs e)
        {
            EventHandler<EntityEventArgs> handler = modemConnectHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void OnModemDisconnect(object sender, EntityEventArgs e)
        {
            EventHandler<EntityEventArgs> handler = modemDisconnectHandler;
            if (handler != null)
                handler(sender, e);
        }

        private void OnModemInitialize(object sender, EntityEventArgs e)
        {
            EventHandler<EntityEventArgs> handler = modemInitializeHandler;
            if (handler != null)
                handler(sender, e);
        }




        public NetworksDaylightInfo[] GetNetworksDaylights()
        {
            // EnsureReadyAndTrack runs outside the try, so anything it throws reaches the caller
            // without being logged here.
            EnsureReadyAndTrack("GetNetworksDaylights");

            try
            {
                return NetworksDaylightDB.Instance.GetNetworksDaylights();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "GetNetworksDaylights");

                // After logging, the method calls itself with the same arguments only when
                // GetCallerFunction(1) and GetCallerFunction(2) return different values. When they
                // match, it returns null instead. GetNetworksDaylightById, CheckPassword,
                // GetOperatorById and GetOperators use the same retry shape.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksDaylights();
                else
                    return null;

            }
        }

        public NetworksDaylightInfo GetNetworksDaylightById(int id)
        {
            EnsureReadyAndTrack("GetNetworksDaylightById");

            try
            {
                // A null result can come from this call or from the failure path below, so callers
                // cannot tell a missing id from a failed lookup by the value alone.
                return NetworksDaylightDB.Instance.GetNetworksDaylightById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "GetNetworksDaylightById");

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksDaylightById(id);
                else
                    return null;


            }
        }

        public NetworksDaylightInfo InsertNetworksDaylight(NetworksDaylightInfo info)
        {
            // The tracking name and the log tag below are InsertNetworksDaylightById rather than
            // the method's own name, so log searches for this insert need that string.
            EnsureReadyAndTrack("InsertNetworksDaylightById");

            try
            {
                return NetworksDaylightDB.Instance.InsertNetworksDaylight(info);
            }
            catch (Exception e)
            {
                // There is no retry on the insert path: the exception is logged and null is
                // returned, so null is how a failed insert appears to callers.
                RILCommonDebug.ErrorLog(e, true, "InsertNetworksDaylightById");
                return null;
            }
        }

        public void UpdateNetworksDaylight(NetworksDaylightInfo info)
        {
            EnsureReadyAndTrack("UpdateNetworksDaylight");
            // Failures are logged and swallowed, so the method returns normally whether or not the
            // row changed.
            try
            {
                NetworksDaylightDB.Instance.UpdateNetworksDaylight(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "UpdateNetworksDaylight");
            }

        }

        public void DeleteNetworksDaylight(int id)
        {
            EnsureReadyAndTrack("DeleteNetworksDaylight");
            // As with the update, a failed delete is only logged, and the caller sees a normal
            // return.
            try
            {
                NetworksDaylightDB.Instance.DeleteNetworksDaylight(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "DeleteNetworksDaylight");
            }

        }




        public OperatorInfo CheckPassword(string pass, int id)
        {
            EnsureReadyAndTrack("CheckPassword");

            try
            {
                // The password and id are passed unchanged to OperatorsDB. The value returned here
                // can also be null from the failure path when no retry is made.
                return OperatorsDB.Instance.CheckPassword(pass, id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "CheckPassword");

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return CheckPassword(pass, id);
                else
                    return null;


            }
        }

        public OperatorInfo GetOperatorById(int id)
        {
            EnsureReadyAndTrack("GetOperatorById");

            try
            {
                // Returns the OperatorsDB result directly. On an exception it retries under the
                // same caller comparison or returns null.
                return OperatorsDB.Instance.GetOperatorById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "GetOperatorById");

                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetOperatorById(id);
                else
                    return null;
            }
        }

        public OperatorInfo[] GetOperators()
        {
            EnsureReadyAndTrack("GetOperators");
            try
            {
                // On failure this returns null rather than an empty array, so callers iterating
                // the result need a null check.
                return OperatorsDB.Instance.GetOperators();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "GetOperators");
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetOperators();
                else
                    return null;
            }
        }

        public void DeleteOperator(int id)
        {
            EnsureReadyAndTrack("DeleteOperator");
            try
            {
                // Exceptions are logged and dropped, so a failed delete is indistinguishable from
                // a successful one at the call site.
                OperatorsDB.Instance.DeleteOperator(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "DeleteOperator");
            }
        }

        public int InsertOperator(OperatorInfo info)
        {
            EnsureReadyAndTrack("InsertOperator");

            try
            {
                // Returns whatever OperatorsDB.InsertOperator returns.
                return OperatorsDB.Instance.InsertOperator(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, "InsertOperator");
                // Any exception is logged, and 0 is returned as the failure value.
                return 0;
            }
        }

    }
}
