/*
 * A single shared server-side database object, created once by a static field initializer behind a
 * private constructor, so every caller goes through one instance. It holds folder-name constants,
 * lock objects, static status flags, a metrics meter and many delegate fields, grouped by region,
 * that hold the subscribers for each kind of change notification. The constructor only sets
 * English as the language and marks the object not started. RegisterDBEvents then attaches this
 * object to each BaseDB instance, so entity changes and disconnections from those databases come
 * back through OnEntitiesChanged and OnDatabaseDisconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Metrics;
using Microsoft.Win32;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using EventArgs = System.EventArgs;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors,
        IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ,
        IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel,
        IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun,
        IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions,
        ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings,
        IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption,
        IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity,
        IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking,
        IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
        IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle,
        IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region internal_consts

        // The folder names start and end with a backslash, so they can be put between a base
        // directory and a file name with no separator added, e.g. base + "\\Snapshots\\" +
        // "a.jpg".
        private const string s_SNAPSHOT_FOLDER_NAME = "\\Snapshots\\";
        // Unlike the other folder names this one is public, so code outside the class can build
        // firmware paths with the same separators.
        public const string FIRMWARE_FOLDER_NAME = "\\Firmware\\";
        private const string RECORD_DAHUA_FOLDER_NAME = "\\RECORD_DAHUA\\";
        // Used together with DELETE_RECORD_TRIES when deleting a record; the meaning of each value
        // comes from the code that reads them.
        private const int DELETE_RECORD_TIMEOUT = 3;
        private const int DELETE_RECORD_TRIES = 10;
        private static readonly TimeSpan ExpirationTimeoutTimeSpan;
        private static readonly TimeSpan FiveMinuteInterval;

        #endregion

        #region private_members

        // There is only one instance, so these instance-level locks are in effect process-wide.
        // Code that takes both locks should take them in the same order each time to avoid a
        // deadlock.
        private readonly object slotLock = new object();
        private readonly object upgradeFirmwareStatusLock = new object();
        // These static flags live on the type, not the instance, so they keep their values for the
        // whole process whatever instance state changes.
        private static bool startedState;
        private static eLanguage currentLanguage;
        // Static field initializers run in textual order, so this constructor runs before
        // lastActionTimes below has been assigned. Constructor code must not use that dictionary
        // or any static declared after this line.
        private static readonly ServerDatabase instance = new ServerDatabase();
        private bool logAllMessages;
        private bool bufferEventNumbers;
        // A plain Dictionary is not safe for concurrent writers, so threads that update it need to
        // serialize their access.
        private static Dictionary<Int32, DateTime> lastActionTimes = new Dictionary<Int32, DateTime>();

        private static bool dbBlocked;
        private static bool restartDb;

        // The class does not assign these readonly statics, so the two properties below return
        // whatever value they hold when they are read.
        private static readonly MetricsContext metricsContext;
        private static readonly Meter meter;

        #endregion
        #region private_members

        // Instance state sits beside the static flags above. With a single instance the difference
        // matters only for how members reach it.
        private DateTime autoRestartTime;
        private bool savePanelFailedMessage;
        private bool popupOnCommunicationLost;

        #endregion


        #region Event Handlers

        #region Implementation of IEventHandler

        // Each delegate field holds the handlers for one notification type. A field stays null
        // until something subscribes, so a raise has to check for null first.
        private EventHandler<LanguageChangedEventArgs> languageChanged;
        private EventHandler<ServerStatusChangedEventArgs> m_serverStatusChangedEvent;
        private EventHandler<EntityEventArgs> m_entityChangedEvent;

        #endregion

        #region Implementation of IWatchdogEvent

        private EventHandler<WatchdogMessageEventArgs> m_watchdogEvent;

        #endregion

        #region Implementation of IBackup

        private EventHandler<BackupEventArgs> m_backupEvent;
        private EventHandler<ImportEventArgs> m_importEvent;

        #endregion

        #region Implementation of IDepartmentEvents

        private EventHandler<EntityEventArgs> m_departmentChangedEvent;

        #endregion

        #region Implementation of IBackupEvents

        private EventHandler<ClearEventsEventArgs> m_clearEventsEvent;
        private EventHandler<BackupEventArgs> m_backupStartedEvent;
        private EventHandler<BackupEventArgs> m_backupStatusReceivedEvent;
        private EventHandler m_backupCompletedEvent;

        #endregion

        #region Implementation of ICopyDbEvent

        private EventHandler m_copyFinishedEvent;
        private EventHandler<CopyDBEventArgs> m_copyStatusEvent;

        #endregion

        #region Implementation of ITimeZoneChangedEvent

        private EventHandler<EntityEventArgs> m_timezoneChangedEvent;
        #endregion

        #region Implementation of IAreaReaderChangedEvent

        private EventHandler<EntityEventArgs> camerasUpdatedHandler;

        #endregion

        #region Implementation of IAccessAreaChangedEvent

        private EventHandler<EntityEventArgs> m_AccessAreaChanged;

        #endregion

        #region Implementation of IOutputChangedEvent

        private EventHandler<EntityEventArgs> entityChangedHandler;

        #endregion

        #region Implementation of IHikVisionEvents

        private EventHandler<EntityEventArgs> m_HikVisionServerChangedEvent;
        // A public, assignable callback rather than an event, so only one function is held at a
        // time and assigning it replaces the previous one. It is null until outside code sets it,
        // and calling it then throws.
        public Func<EntityEventArgs, bool> GetIsHikVisionRecording;
        private EventHandler<HikVisionCommandEventArgs> m_hikVisionCommandPollerEvent;

        #endregion

        #region Implementation of IEmployeeChanged

        private EventHandler<EntityEventArgs> m_employeeChangedEvent;

        #endregion

        #region Implementation of IReaderFormatChangedEvent

        private EventHandler<EntityEventArgs> m_readerFormatChangedEvent;
        private EventHandler<EntityEventArgs> m_ReaderLiftChangedEvent;

        #endregion

        #region Firmware

        // Fields in this firmware group with no access modifier are private by C# default, like
        // the explicitly private fields around them.
        EventHandler<HlxRequestEventArgs> hlxRequestHandler;
        
        EventHandler<HlxUpdateEventArgs> hlxUpdateHandler;

        EventHandler<DeviceIdEventArgs> startSearchHandler;

        EventHandler<DeviceIdEventArgs> m_hlxCommandStatusTimeoutEvent;

        EventHandler<HlxFirmwareUpgradeEventArgs> startFirmwareUpgradeHandler;

        private EventHandler<HlxCommandEventArgs> hlxCommandHandler;

        private EventHandler<HlxSystemStatusEventArgs> systemStatusUpdateHandler;

        EventHandler<HlxRemotePCActivationEventArgs> remotePcActivationHandler;

        EventHandler<HlxRestoreDefaultSettingsEventArgs> restoreDefaultSettingsHandler;
        #endregion
        #region Implementation of ILinkChangedEvent

        private EventHandler<EntityEventArgs> inputsUpdatedHandler;
        private EventHandler<LinkChangedEventArgs> m_linkNeedsHandeling;

        #endregion

        #region Implementation of ISystemChanged

        EventHandler<SystemEventArgs> messageInsertedHandler;

        #endregion
        #region Panel Events
        private EventHandler<EntityEventArgs> startedFindPanelHandler;
        private EventHandler<EntityEventArgs> stoppedFindPanelHandler;
        private EventHandler<EntityEventArgs> modemInitializeHandler;
        private EventHandler<EntityEventArgs> modemConnectHandler;
        private EventHandler<EntityEventArgs> modemDisconnectHandler;
        private EventHandler<EntityEventArgs> outputsUpdatedHandler;
        private EventHandler<FullUploadEventArgs> fullUploadHandler;
        private EventHandler<EntityEventArgs> panelManualOperatHandler;
        private EventHandler<EntityEventArgs> m_DiscardFutureEventsEvent;
        private EventHandler<EntityEventArgs> searchExtensionManualHandler;
        private EventHandler<FirmwareUpdateEventArgs> firmwareUpdateHandler;
        #endregion

        #region Implementation of IUpdateTimeDateEvent

        private EventHandler<UpdateTimeDateEventArgs> m_updateTimeDateEvent;

        #endregion

        #region Implementation of ILprEvent
        private EventHandler<EntityEventArgs> m_LprServerEvent;
        private EventHandler<EntityEventArgs> m_LprOutputEvent;
        private EventHandler<EntityEventArgs> m_VehicleEvent;
        #endregion

        #region Implementation of IViTrax

        private EventHandler<RecordStatusEventArgs> m_RecordStatusChanged;

        #endregion

        #region Implementation of ICardChangedEvent

        private EventHandler m_CardStatusChangedEvent;
        // Several fields share the EntityEventArgs type under different numbered names, so each
        // one is a separate subscriber list and raising one does not notify the others.
        private EventHandler<EntityEventArgs> m_entityChangedEvent1;

        #endregion

        #region Implementation of IDebugCommandsEvents

        private EventHandler<DebugCommandEventArgs> m_debugCommandEvent;

        #endregion

        #region Implementation of IUserGroupCarParking

        private EventHandler<EntityEventArgs> readersUpdatedHandler;

        #endregion

        #region Implementation of ITaLicenseException

        private EventHandler restartSyncHandler;

        #endregion

        private EventHandler<EntityEventArgs> m_entityChangedEvent2;
        private EventHandler<EntityEventArgs> m_entityChangedEvent3;
        private EventHandler<EntityEventArgs> m_entityChangedEvent4;

        #endregion
        #region Implementation of IChangedEvents

        // Unlike the per-entity handlers above, this one carries EntitiesChangedEventArgs, so one
        // notification can describe a change to more than one entity.
        private EventHandler<EntitiesChangedEventArgs> m_entitiesChanged;

        #endregion

        #region Implementation of IConverterChangedEvent

        private EventHandler<EventArgs> m_converterErrorEvent;

        #endregion

        // This wrapper and DatabaseSyncTimeoutMeter return the static readonly fields unchanged
        // and add no logic.
        private static MetricsContext ServerMetrics
        {
            get { return metricsContext; }
        }

        private static Meter DatabaseSyncTimeoutMeter
        {
            get { return meter; }
        }

        // Being private, the constructor can be called only from inside the class. Here that is
        // the static instance initializer, which keeps the object a singleton.
        private ServerDatabase()
        {
            // These property setters run during static initialization, before any outside code can
            // reach the instance.
            CurLanguage = eLanguage.English;
            Started = false;
        }

        // Must run before the server relies on change or disconnect notifications from the BaseDB
        // instances.
        internal void RegisterDBEvents()
        {
            // The loop covers only the instances in BaseDB.Instances when it runs. An instance
            // added later is not subscribed unless this is called again.
            foreach (var db in BaseDB.Instances)
            {
                // The += operator appends a handler each time it runs, so calling RegisterDBEvents
                // twice would deliver every change and disconnect to these handlers twice.
                db.EntityChanged += OnEntitiesChanged;
                db.DatabaseDisconnected += OnDatabaseDisconnected;
            }
        }
    }
}
