/*
 * Exposes the backup and database-maintenance operations of ServerDatabase, plus two events whose
 * subscriptions are updated without locks. Most query methods first call EnsureReadyAndTrack with
 * a looked-up name, then forward to the shared BaseDB<BackupDB>.Instance. On an exception they log
 * it and may rerun themselves before falling back to a default value. Most action methods forward
 * to the same instance and then call a matching Raise method inside the same try, so the
 * notification happens only when the database step returned normally. Exceptions inside the try
 * blocks are logged and never rethrown, so callers see either a default value or silent
 * completion.
 */
using System;
using System.ComponentModel;
using System.Threading;
using ConfigCache;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB,IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming
        , IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent,  IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules
        , IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        // Custom accessors let subscribe and unsubscribe run concurrently on the m_watchdogEvent
        // field without taking a lock.
        public event EventHandler<WatchdogMessageEventArgs> WatchdogMessage
        {
            add
            {
                // Takes a snapshot of the current invocation list; the loop below re-reads it
                // whenever another thread changed the field in between.
                EventHandler<WatchdogMessageEventArgs> eventHandler = m_watchdogEvent;
                EventHandler<WatchdogMessageEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Combine builds a new delegate and leaves the snapshot untouched, so
                    // a failed exchange loses nothing.
                    EventHandler<WatchdogMessageEventArgs> value2 = (EventHandler<WatchdogMessageEventArgs>)
                        Delegate.Combine(eventHandler2, value);
                    // CompareExchange stores value2 only if the field still equals the snapshot,
                    // and returns what the field actually held. Example: threads A and B both read
                    // null; A stores its handler first; B's exchange returns A's handler, which is
                    // not null, so B loops and combines onto A's handler, keeping both.
                    eventHandler = Interlocked.CompareExchange(ref m_watchdogEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                // Same retry loop as add; only the delegate operation differs.
                EventHandler<WatchdogMessageEventArgs> eventHandler = m_watchdogEvent;
                EventHandler<WatchdogMessageEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Remove returns the list unchanged when the handler is not in it,
                    // and null when the last handler is removed.
                    EventHandler<WatchdogMessageEventArgs> value2 = (EventHandler<WatchdogMessageEventArgs>)
                        Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref m_watchdogEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        // Raises WatchdogMessage to the current subscribers, with the sender passed through
        // unchanged.
        private void OnWatchdogMessage(object sender, WatchdogMessageEventArgs args)
        {
            try
            {
                // Reading the field into a local first means a concurrent unsubscribe cannot turn
                // it null between the check and the call.
                EventHandler<WatchdogMessageEventArgs> eventHandler = m_watchdogEvent;
                if (eventHandler != null)
                {
                    // Handlers run in subscription order; if one throws, the handlers after it in
                    // the list are not called for this message.
                    eventHandler(sender, args);
                }
            }
            catch (Exception exception)
            {
                // A failing handler is only logged, so the code that raised the message continues
                // normally.
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21404), CryptoHelper.LookupString(16914), 1422);
            }
        }

        // Backup uses the same compare-exchange subscription pattern as WatchdogMessage, on the
        // m_backupEvent field.
        public event EventHandler<BackupEventArgs> Backup
        {
            add
            {
                EventHandler<BackupEventArgs> eventHandler = m_backupEvent;
                EventHandler<BackupEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<BackupEventArgs> value2 = (EventHandler<BackupEventArgs>)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref m_backupEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<BackupEventArgs> eventHandler = m_backupEvent;
                EventHandler<BackupEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<BackupEventArgs> value2 = (EventHandler<BackupEventArgs>)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref m_backupEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        #region BackupDB

        // Returns the stored backup records from BackupDB, or null when the query fails and no
        // retry is taken.
        public BackupInfo[] GetBackups()
        {
            // Sits outside the try, so anything this check throws reaches the caller instead of
            // being logged here.
            EnsureReadyAndTrack(CryptoHelper.LookupString(21448));
            try
            {
                return BaseDB<BackupDB>.Instance.GetBackups();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21448), CryptoHelper.LookupString(16914), 1435);
                // When the caller names at depths 1 and 2 differ, the whole method, including the
                // readiness check, runs again recursively and its result is returned. Otherwise
                // control falls through to the default return below. The getters that follow use
                // the same check.
                if(RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                return GetBackups();
            }

            // Reached only when the query threw and the retry condition was false.
            return null;
        }

        // Looks up the single backup record for the given database action; act is passed unchanged
        // to the retry.
        public BackupInfo GetBackup(eDataBaseAction act)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21472));
            try
            {
                return BaseDB<BackupDB>.Instance.GetBackup(act);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21472), CryptoHelper.LookupString(16914), 1449);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetBackup(act);
            }

            return null;
        }

        // Internal, so it serves code inside this assembly rather than the public interfaces; same
        // log-and-retry shape.
        internal BackupInfo[] GetNextDataBaseActions()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21494));
            try
            {
                return BaseDB<BackupDB>.Instance.GetNextDataBaseActions();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21494), CryptoHelper.LookupString(16914), 1463);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetNextDataBaseActions();
            }

            return null;
        }

        // A failure yields null, not an empty name.
        public string GetServerPCName()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21542));
            try
            {
                return BaseDB<BackupDB>.Instance.GetServerPCName();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21542), CryptoHelper.LookupString(16914), 1477);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetServerPCName();
            }

            return null;
        }

        // Same shape as GetServerPCName: null after a failure without retry.
        public string GetServerDirectory()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21576));
            try
            {
                return BaseDB<BackupDB>.Instance.GetServerDirectory();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21576), CryptoHelper.LookupString(16914), 1491);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetServerDirectory();
            }

            return null;
        }

        // 0 is returned when the query fails and no retry runs.
        public int GetDataBaseVersion()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21616));
            try
            {
                return BaseDB<BackupDB>.Instance.GetDataBaseVersion();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21616), CryptoHelper.LookupString(16914), 1519);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDataBaseVersion();
            }

            return 0;
        }
        
        // Failure collapses to false, the same value as a successful "not created" answer.
        public bool GetConnectionCreated()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21656));
            try
            {
                return BaseDB<BackupDB>.Instance.GetConnectionCreated();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21656), CryptoHelper.LookupString(16914), 1533);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetConnectionCreated();
            }

            return false;
        }

        // The size comes back as a string; on failure without retry an empty string is returned.
        public string GetDBSize()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21700));
            try
            {
                return BaseDB<BackupDB>.Instance.GetDBSize();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21700), CryptoHelper.LookupString(16914), 1547);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDBSize();
            }
            return "";
        }


        // Unlike the getters above, no EnsureReadyAndTrack call precedes the query.
        public SqlRightsInfo GetSqlRights()
        {
            try
            {
                return BaseDB<BackupDB>.Instance.GetSqlRights();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21722), CryptoHelper.LookupString(16914), 1560);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSqlRights();
            }

            return null;
        }

        // Both connection strings go to BackupDB unchanged, and the retry reuses the same pair.
        public SqlRightsInfo GetSqlRightsWithMaster(string constr, string masterconstr)
        {
            try
            {
                return BaseDB<BackupDB>.Instance.GetSqlRightsWithMaster(constr, masterconstr);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21750), CryptoHelper.LookupString(16914), 1573);
                if(RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                return GetSqlRightsWithMaster(constr, masterconstr);
            }

            return null;
        }

        // Void methods have no retry: a failed update is logged and the caller gets no signal.
        public void UpdateBackup(BackupInfo Backup)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21798));
            try
            {
                BaseDB<BackupDB>.Instance.UpdateBackup(Backup);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21798), CryptoHelper.LookupString(16914), 1590);
            }
        }

        // Runs the backup synchronously, then notifies with the same path and prefix.
        public void BackupNow(string tBackupPath, string filepref)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21826));
            try
            {
                BaseDB<BackupDB>.Instance.BackupNow(tBackupPath, filepref);
                // Because this follows BackupNow inside the try, a failed backup skips the
                // notification.
                RaiseImportBackground(tBackupPath, filepref);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21826), CryptoHelper.LookupString(16914), 1604);
            }
        }

        // Shrinks through BackupDB, then raises the shrink notification only if that call returned
        // normally.
        public void ShrinkNow()
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21848));
            try
            {
                BaseDB<BackupDB>.Instance.ShrinkNow();
                RaiseShrink();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21848), CryptoHelper.LookupString(16914), 1618);
            }
        }

        // until and path are passed identically to the database step and to the notification.
        public void ClearEventsNow(DateTime until, string path)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21870));
            try
            {
                BaseDB<BackupDB>.Instance.ClearEventsNow(until, path);
                RaiseClearEvents(until, path);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21870), CryptoHelper.LookupString(16914), 1632);
            }
        }

        // ConfigOnly and bNoMessage are forwarded unchanged to both ImportNow and RaiseImport.
        public void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21902));
            try
            {
                BaseDB<BackupDB>.Instance.ImportNow(tBakPath, ConfigOnly, bNoMessage);
                RaiseImport(tBakPath, ConfigOnly, bNoMessage);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21902), CryptoHelper.LookupString(16914), 1646);
            }
        }

        // Skips EnsureReadyAndTrack, so it can run before the server has started.
        public void ClearNow()
        {
            try
            {
                // When started, clears through BackupDB and raises the clear notification. When
                // not started, it writes a setting and restarts instead.
                if (Started)
                {
                    BaseDB<BackupDB>.Instance.ClearNow();
                    RaiseClear();
                }
                else
                {
                    // SaveFile must follow SetValue so the stored value is on disk before
                    // RestartServer runs.
                    SettingsStore.SetValue(CryptoHelper.LookupString(17510), CryptoHelper.LookupString(228));
                    SettingsStore.SaveFile();
                    // RestartServer has its own try/catch, so a failed restart is logged there and
                    // does not reach this catch.
                    RestartServer();
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21924), CryptoHelper.LookupString(16914), 1668);
            }
        }

        // The path and photo folder go to BackupDB and then, on success, to RaiseImportOld.
        public void ImportEarlierDBAS525(string path, string photofolder)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21944));
            try
            {
                BaseDB<BackupDB>.Instance.ImportEarlierDBAS525(path, photofolder);
                RaiseImportOld(path, photofolder);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21944), CryptoHelper.LookupString(16914), 1682);
            }
        }

        // Same sequence as ImportEarlierDBAS525, but it calls the AxTraxNG import and
        // RaiseImportEarlier.
        public void ImportEarlierDBAxTraxNG(string path, string photofolder)
        {
            EnsureReadyAndTrack(CryptoHelper.LookupString(21988));
            try
            {
                BaseDB<BackupDB>.Instance.ImportEarlierDBAxTraxNG(path, photofolder);
                RaiseImportEarlier(path, photofolder);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(21988), CryptoHelper.LookupString(16914), 1696);
            }
        }

        // Without a readiness check; the restart notification is raised only after
        // BackupDB.RestartServer returns.
        public void RestartServer()
        {
            try
            {
                BaseDB<BackupDB>.Instance.RestartServer();
                RaiseRestart();
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(22038), CryptoHelper.LookupString(16914), 1709);
            }
        }

        // No BackupDB call is made here; the work is only the RaiseCopyDB notification, with any
        // exception logged.
        public void CopyDBNow(string newdb)
        {
            try
            {
                RaiseCopyDB(newdb);
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, CryptoHelper.LookupString(22068), CryptoHelper.LookupString(16914), 1724);
            }
        }

        #endregion
    }
}
