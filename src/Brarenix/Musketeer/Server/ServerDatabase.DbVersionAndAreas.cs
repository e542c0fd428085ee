/*
 * Checks and upgrades the database schema at startup, applies the stored language, reports server
 * status, refreshes the shared connection strings, flushes buffered panel events and serves
 * access-area queries. CheckDBVersion compares the stored run record with the current version
 * constants and runs a full or minor upgrade through BackupDB when rights allow. It reports each
 * outcome through OnServerStatusChanged, which raises DBStatusChanged for subscribers. The
 * access-area methods each call EnsureReadyAndTrack first, then delegate to the AccAreaDB
 * singleton, and on an exception they log it and may call themselves again.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System.ComponentModel;


namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : 
        IServerDB,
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

        Brarenix.Musketeer.Shared.ACCSInterface.ISite,
        ILprServer, 
        IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup,  IVehicleAccessGrpCameraTZ,
        ILPROutput

    {
        // Hooks entity-change and disconnect notifications of each newly created BaseDB. If sender
        // is not a BaseDB, the cast throws, and the exception is logged instead of propagating.
        private void OnDatabaseInstanceCreated(object sender, EventArgs e)
        {
            try
            {
                ((BaseDB)sender).EntityChanged += new EventHandler<EntitiesChangedEventArgs>(OnEntitiesChanged);
                ((BaseDB)sender).DatabaseDisconnected += new EventHandler<EventArgs>(OnDatabaseDisconnected);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }
        
        // Returns true only when the schema version matches and the server version is current or
        // has been upgraded. Every failure path sets Started to false and raises RunningErrors
        // with a message type: DbSchemaNeedUpgrade or OldSqlServerToUpgrade.
        internal bool CheckDBVersion(RunInfo runInfo)
        {
            // Stays null unless the schema-version branch below runs, so the "upgraded from"
            // message is only written in that case.
            RunInfo oldRun = null;

            if (runInfo == null)
            {
                Started = false;
                OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.DbSchemaNeedUpgrade);
                return false;
            }

            // Uses != rather than <, so a stored schema version newer than iVersionDBCurrent also
            // enters the upgrade path.
            if (runInfo.iVersionDB != RunInfo.iVersionDBCurrent)
            {
                // Without upgrade rights the server stops here and also sends a watchdog message,
                // not just a status change.
                SqlRightsInfo sqlRights = GetSqlRights();
                if (!sqlRights.CanDoUpgrade)
                {
                    Started = false;
                    OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.OldSqlServerToUpgrade);
                    OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.OldSqlServerToUpgrade));
                    return false;
                }

                // Read before UpgradeDB so the old full version can still be quoted after the
                // upgrade changes the run record.
                oldRun = RunDB.Instance.GetRun();

                bool upgraded = BackupDB.Instance.UpgradeDB();

                if (!upgraded)     // no upgrade has been made
                {
                    // Restore rights are checked separately from upgrade rights, so the clear is
                    // skipped for a login that can upgrade but not restore.
                    if (sqlRights.CanDoRestore)
                        BackupDB.Instance.DoClearNow(); // to clear auto-backup, because it's not relevant anyway.
                }

                // Re-read because the upgrade changes the stored version. Without this the checks
                // below would still see the pre-upgrade values.
                runInfo = GetRunWithoutDBChecking();

                if (runInfo != null)
                {
                    // A mismatch after the upgrade attempt means it failed or was not applied, so
                    // startup is refused.
                    if (runInfo.iVersionDB != RunInfo.iVersionDBCurrent)
                    {
                        Started = false;
                        OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.DbSchemaNeedUpgrade);
                        return false;
                    }
                }
                else
                {
                    Started = false;
                    OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.DbSchemaNeedUpgrade);
                    return false;
                }
            }

            // A stored server version equal to or above iVersionServerCurrent skips the minor
            // upgrade. For example, a stored version of 5 against a current version of 7 upgrades,
            // while 7 against 7 does not.
            if (runInfo.iVersionServer < RunInfo.iVersionServerCurrent)
            {
                SqlRightsInfo sqlRights = GetSqlRights();
                if (sqlRights.CanDoUpgrade)
                {
                    if (oldRun != null)
                    {
                        // Formats the localized success text with the old and new full versions.
                        // It is stored as a message under the English "strAdministrative" name.
                        string newMessageFormat = string.Format(Strings.strDatabase_upgraded_successfully_from,
                            oldRun.FullVersion(), new RunInfo().FullVersionCurrent());

                        MessagesDB.Instance.InsertMessageForm(newMessageFormat, Strings.GetEngByName("strAdministrative"));
                    }

                    // Receives the re-read runInfo, so when a schema upgrade ran above, the minor
                    // upgrade starts from the post-upgrade record.
                    BackupDB.Instance.MinorUpgradeDB(runInfo);
                }
                else
                {
                    Started = false;
                    OnServerStatusChanged(eServerStatus.RunningErrors, eWathcdogMessageType.OldSqlServerToUpgrade);
                    OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.OldSqlServerToUpgrade));
                    return false;		// don't have premissions, can't upgrade
                }
            }

            // Reached only when both checks passed, and it is the only success path that raises
            // Running.
            OnServerStatusChanged(eServerStatus.Running, eWathcdogMessageType.None);


            return true;
        }
        internal string GetSqlServerDbVersion()
        {
            return BackupDB.Instance.GetSQLServerDBVersion();
        }
        // Sets the culture only on the calling thread, so other threads keep their own culture.
        // Culture drives formatting and NeitralCulture drives UI resource lookup.
        private void ApplyLanguage(RunInfo runInfo)
        {
            CurLanguage = runInfo.iLanguage;

            Thread.CurrentThread.CurrentCulture = new CultureInfo(runInfo.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(runInfo.NeitralCulture);

            // Copies the delegate into a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = languageChanged;
            if (handler != null)
                handler(this, new LanguageChangedEventArgs(Thread.CurrentThread.CurrentUICulture, Thread.CurrentThread.CurrentCulture));
        }

        // Stores subscribers in m_serverStatusChangedEvent, the same field OnServerStatusChanged
        // reads.
        internal event EventHandler<ServerStatusChangedEventArgs> DBStatusChanged
        {
            add { m_serverStatusChangedEvent += value; }
            remove { m_serverStatusChangedEvent -= value; }
        }
        // Raises the status event synchronously on the caller's thread. It does nothing when there
        // are no subscribers.
        private void OnServerStatusChanged(eServerStatus serverStatus, eWathcdogMessageType messageType)
        {
            var handler = m_serverStatusChangedEvent;
            if (handler != null)
                handler(this, new ServerStatusChangedEventArgs(serverStatus, messageType));
        }

        // Updates static fields on BaseDB and TimeKeeperDB, which every database class instance
        // shares. The configured string is logged only in masked form, and the SQL rights are
        // logged after the new strings are assigned.
        internal static void RenewConnectionStrings()
        {
            RILCommonDebug.DBG(MaskConnectionPassword(GetConfiguredConnectionString()), false);

            BaseDB.Username = ReadSecondaryConfigValue();
            BaseDB.MyConnectionString = GetConfiguredConnectionString();
            BaseDB.MasterConnectionString = GetFallbackConnectionString();
            TimeKeeperDB.TimeKeeperConnectionString = GetConnectionString("mssql_timekeeper_contract");

            // the current sql server rights.
            RILCommonDebug.DBG("SqlRightsInfo=" + BackupDB.Instance.GetSqlRights(), false);
        }

        // Replaces the value of any password or pwd key up to the next semicolon,
        // case-insensitively, keeping the key as written. For example, "Server=s;PWD=abc;Uid=u"
        // becomes "Server=s;PWD=****;Uid=u", and null is treated as an empty string.
        private static string MaskConnectionPassword(string connectionString)
        {
            return Regex.Replace(connectionString ?? string.Empty, @"(?i)\b(password|pwd)\s*=\s*[^;]*", "$1=****");
        }

        // Drains the event buffer in two batches: new events are mass-inserted first, then pending
        // event-number updates are applied. Any exception is logged rather than thrown, so the
        // caller continues.
        internal void SaveEvents()
        {
            try
            {
                DateTime start = DateTime.Now;

                EventPanelInfo[] eventList;
                Dictionary<int, int> eventNums;

                // Pop takes the buffered events out of EventBuffer. Each call handles only what
                // has accumulated since the previous drain.
                eventList = EventBuffer.Instance.Pop();
                if (eventList.Length > 0)
                {
                    MassInsertEvent(eventList);
                }

                eventNums = EventBuffer.Instance.PopEventNums();
                if (eventNums.Count > 0)
                {
                    MassUpdateEventNum(eventNums);
                }

                // Timing is logged only when events were inserted; a run with number updates alone
                // writes no log.
                if (eventList.Length > 0)
                    RILCommonDebug.DBG("**MassInserEvent**=" + eventList.Length + " **MassUpdateEventNum**=" + eventNums.Count + " **TIME**=" + (DateTime.Now - start), false);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
        }

        #region IAccessArea implementation
        // Every method in this region follows the same pattern. On an exception it logs the error
        // and then compares RILCommonDebug.GetCallerFunction at depths 1 and 2. When the two
        // differ it calls itself again with the same arguments; when they match it returns null,
        // or false for bool results.
        public AccAreaInfo[] GetAccessArea()
        {
            EnsureReadyAndTrack("GetAccessArea");
            try
            {
                return AccAreaDB.Instance.GetAccessArea();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                // The nested call made here runs the same check again, so whether a further retry
                // happens depends on what GetCallerFunction reports from inside that call.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAccessArea() : null;
            }
        }

        public AccAreaInfo[] GetCarParkingAccessAreas()
        {
            EnsureReadyAndTrack("GetCarParkingAccessAreas");
            try
            {
                return AccAreaDB.Instance.GetCarParkingAccessAreas();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCarParkingAccessAreas() : null;
            }
        }

        public AccAreaInfo GetAccessAreaByID(int id)
        {
            EnsureReadyAndTrack("GetAccessAreaByID");
            try
            {
                return AccAreaDB.Instance.GetAccessAreaByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAccessAreaByID(id) : null;
            }
        }

        public AccAreaInfo[] GetAccessAreaByParentID(int id)
        {
            EnsureReadyAndTrack("GetAccessAreaByParentID");
            try
            {
                return AccAreaDB.Instance.GetAccessAreaByParentID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAccessAreaByParentID(id) : null;
            }
        }

        // Delegates the walk below the given parent to AccAreaDB; this layer only adds the
        // readiness check and the retry.
        public AccAreaInfo[] GetAccessAreaReqursiveByParentID(int id)
        {
            EnsureReadyAndTrack("GetAccessAreaReqursiveByParentID");
            try
            {
                return AccAreaDB.Instance.GetAccessAreaReqursiveByParentID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAccessAreaReqursiveByParentID(id) : null;
            }
        }

        public AccAreaInfo[] GetAvailableAccessAreasForCarParking()
        {
            EnsureReadyAndTrack("GetAvailableAccessAreasForCarParking");
            try
            {
                return AccAreaDB.Instance.GetAvailableAccessAreasForCarParking();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAvailableAccessAreasForCarParking() : null;
            }
        }

        public bool GetAccessAreaCarParkingExist()
        {
            EnsureReadyAndTrack("GetAccessAreaCarParkingExist");
            try
            {
                return AccAreaDB.Instance.GetAccessAreaCarParkingExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                // The && short-circuits, so when the caller check fails the result is false
                // without another query. Otherwise the result of the repeated call is returned.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && GetAccessAreaCarParkingExist();
            }
        }

        public bool IsAccessAreaWithOldPanel(int areaid)
        {
            EnsureReadyAndTrack("IsAccessAreaWithOldPanel");
            try
            {
                return AccAreaDB.Instance.IsAccessAreaWithOldPanel(areaid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                // Same retry rule as above. A repeated failure that is not retried reports false,
                // which callers cannot tell apart from a real "no old panel" answer.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && IsAccessAreaWithOldPanel(areaid);
            }
        }

        public AccAreaInfo[] GetAccessAreaCarParkingByPanel(int IdPanel)
        {
            EnsureReadyAndTrack("GetAccessAreaCarParkingByPanel");
            try
            {
                return AccAreaDB.Instance.GetAccessAreaCarParkingByPanel(IdPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetAccessAreaCarParkingByPanel(IdPanel) : null;
            }
        }

        public bool IsOccupiedByGlobalApOrCarParking(int id)
        {
            EnsureReadyAndTrack("IsOccupiedByGlobalApOrCarParking");
            try
            {
                return AccAreaDB.Instance.IsOccupiedByGlobalApOrCarParking(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);

                // Returns false both when the area is not occupied and when the query failed
                // without a retry.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && IsOccupiedByGlobalApOrCarParking(id);
            }
        }
        #endregion
    }
}
