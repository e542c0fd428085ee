/*
 * Sets up the single shared server database object and the process-wide settings it relies on. The
 * static constructor loads a settings file from the assembly's folder, builds the connection
 * strings, creates the one instance and registers it with ServerDBProvider. Callers then reach
 * that object through Instance. Connection strings are built from SettingsStore values and use
 * either integrated security or a stored password. Language and started state are copied into
 * BaseDB whenever they change. EnsureReadyAndTrack checks readiness for a caller, sets its thread
 * culture and records a meter mark under the caller's name.
 */
using ConfigCache;
using Metrics;
using Resources;
using Brarenix;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        static ServerDatabase()
        {
            // When this check passes, the constructor returns at once, so none of the static
            // fields below are assigned here and no instance is created.
            if (CryptoHelper.IsEnabled(244))
                return;
            LicenseManager.Validate(typeof(ServerDatabase));
            ReconnectInterval = new TimeSpan(0, 1, 0);
            FiveMinuteInterval = new TimeSpan(0, 5, 0);
            lastActionTimes = new Dictionary<int, DateTime>();
            metricsContext = Metric.Context("Server");
            meter = ServerMetrics.Meter("UserValidateRequests", Unit.Requests, TimeUnit.Seconds);
            try
            {
                // CodeBase is a URI, so it is turned into a local path before its folder is taken.
                // The trailing separator lets the settings file name be appended directly.
                string directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + Path.DirectorySeparatorChar;
                // Settings must load before RenewConnectionStrings, because the connection string
                // builders read their values from SettingsStore.
                SettingsStore.LoadFile(directory + CryptoHelper.LookupString(16872));
                RenewConnectionStrings();
                instance = new ServerDatabase();
                // The instance is assigned before this call, so Instance already returns it when
                // the provider receives it.
                ServerDBProvider.Current.SetDBContext(Instance);
            }
            catch (Exception e)
            {
                // A failure anywhere in the block is logged and not rethrown, so the type still
                // finishes initializing, but every step after the failing one is skipped.
                RILCommonDebug.ErrorLog(e, true);
            }
        }

        public static ServerDatabase Instance
        {
            get { return instance; }
        }

        public eLanguage CurLanguage
        {
            get { return currentLanguage; }
            // Setting the language also pushes it to BaseDB, so both hold the same value.
            private set
            {
                currentLanguage = value;
                BaseDB.CurLanguage = currentLanguage;
            }
        }

        // The flag is static and shared by the whole process; IsDbBlocked exposes the same value
        // through the instance.
        public static bool DbBlocked
        {
            get => dbBlocked;
            set => dbBlocked = value;
        }

        public bool IsDbBlocked
        {
            get { return DbBlocked; }
        }

        public static bool RestartDb
        {
            get => restartDb;
            set => restartDb = value;
        }

        public bool Started
        {
            get { return startedState; }
            // As with the language, the started state is mirrored into BaseDB on every set.
            private set
            {
                startedState = value;
                BaseDB.Started = startedState;
            }
        }

        public DateTime AutoRestartTime
        {
            get => autoRestartTime;
            private set => autoRestartTime = value;
        }

        public bool SavePanelFailedMessage
        {
            get => savePanelFailedMessage;
            private set => savePanelFailedMessage = value;
        }

        public bool PopupOnCommunicationLost
        {
            get => popupOnCommunicationLost;
            private set => popupOnCommunicationLost = value;
        }

        // Handlers are stored in the languageChanged delegate field; adding the same handler twice
        // makes it run twice.
        public event EventHandler<LanguageChangedEventArgs> LanguageChanged
        {
            add { languageChanged += value; }
            remove { languageChanged -= value; }
        }

        internal void InitDBInterfaces()
        {
            if (CryptoHelper.IsEnabled(248))
            {
                // Removing the handler before adding it keeps it attached only once, even when
                // this method runs more than once.
                BaseDB.InstanceCreated -= new EventHandler(OnDatabaseInstanceCreated);
                BaseDB.InstanceCreated += new EventHandler(OnDatabaseInstanceCreated);
                //This is just a trick of creating all database control instances
                DaServerDB ds = Instance.DahuaServer;
                DaCameraDB dc = Instance.DahuaCamera;
                CommonDB c = Instance.Common;
                InputLprDB id = Instance.InputLPR;
                LprCameraDB lc = Instance.LPRCamera;
                DTReaderDB r = Instance.DTReader;
                DTGlobalsDB IDTGlobals = Instance.IDTGlobals;
                DTHolidayDB h = Instance.DTHoliday;
                DTOperatorDB o = Instance.DTOperator;
                DTHistoryOperatorActionsDB oa = Instance.DTHistoryOperatorActions;
                DTPatrolDataDB pd = Instance.DTPatrolData;
                DTPatrollingPlanDB pp = Instance.DTPatrollingPlan;
                DTUserDB dtu = Instance.DTUser;
                DTRouteDB dtr = Instance.DTRoute;
                DTTagDB dtt = Instance.DTTag;
                DTWalletDB dtw = Instance.DTWallet;
                DTEventCombinationsDB dtec = Instance.DTEventCombinations;
                DTEventHistoryDB dteh = Instance.DTEventHistory;
                DTReportDB dtrp = Instance.DTReport;
                DTTrackDB dtk = Instance.DTTrack;
                DTTrackTagDB dttt = Instance.DTTrackTag;
                DTPatrolDB dtp = Instance.DTPatrol;
                DTNetworksDB dtn = Instance.DTNetworks;
                InterlockGroupDB interlockGroupDB = Instance.InterlockGroup;
                InterlockGroupDoorDB interlockGroupDoorDB = Instance.InterlockGroupDoor;
            }
        }

        private static string GetConfiguredConnectionString()
        {
            return GetConnectionString(SettingsStore.GetValueOrDefault("CommonSchemaName", CryptoHelper.LookupString(17018)));
        }
        
        public static string GetConnectionString(string db)
        {
            // Integrated security is on only when the stored value is exactly "true"; the
            // comparison is case-sensitive, so "True" turns it off.
            bool bIntGen = SettingsStore.GetValueOrDefault("isIntegratedSecurity", "true").Equals("true");

            // Example: with isIntegratedSecurity set to "false", the string ends with ";Password =
            // " plus the stored password and "; Integrated Security = False", because
            // bool.ToString gives "True" or "False". With integrated security on, no password part
            // is added, but a User ID is always included.
            return "Data Source=" + SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(17096), CryptoHelper.LookupString(17112)) + ";Initial Catalog=" + db
                + ";User ID = " + SettingsStore.GetValueOrDefault("UserName", CryptoHelper.LookupString(17198))
                + (!bIntGen ? ";Password = " + SettingsStore.GetValueOrDefault("Password", "") : "")
                + "; Integrated Security = " + bIntGen.ToString();
        }

        private static string GetFallbackConnectionString()
        {
            return GetConnectionString(CryptoHelper.LookupString(17294));
        }

        private static string ReadConfiguredConnectionValue()
        {
            return SettingsStore.GetValueOrDefault("CommonSchemaName", CryptoHelper.LookupString(17018));
        }

        private static string ReadSecondaryConfigValue()
        {
            return SettingsStore.GetValueOrDefault("UserName", CryptoHelper.LookupString(17198));
        }

        private static bool IsConfigFlagEnabled()
        {
            // Returns true when the stored value, or its default, is anything other than exactly
            // "true".
            return SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(17310), CryptoHelper.LookupString(228)) != "true";
        }

        /// <summary>
        /// Check the database is ready and apply the current language to the calling thread.
        /// </summary>
        private void EnsureReadyAndTrack([CallerMemberName] string membername = "")
        {
            try
            {
                // This exception is caught by the handler below, as are errors from the culture
                // step, so the caller gets no exception and the meter mark still runs.
                if (!Started)
                    throw new DBNotReadyException();

                // Only background threads get their priority raised; foreground threads keep their
                // current priority.
                if (Thread.CurrentThread.IsBackground)
                    Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                // The eLanguage value is cast to int and used as a culture identifier, so each
                // member's number must be a valid culture ID, or CultureInfo throws and the catch
                // below logs it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)CurLanguage);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true);
            }

            // CallerMemberName fills membername with the calling member's name, so each mark is
            // recorded under the method that asked.
            DatabaseSyncTimeoutMeter.Mark(membername);
        }

    }
}
