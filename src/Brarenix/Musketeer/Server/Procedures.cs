using System;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Net.NetworkInformation;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

#pragma warning disable 1591

namespace Brarenix.Musketeer.Server
    {
    /// <summary>
    /// EventArgs for FirmwareUpdate event
    /// </summary>
    public sealed class FirmwareUpdateEventArgs : EntityEventArgs
        {
        private string firmware;
        private int[] extensionIds;
        private string firmwareVersion;

        /// <summary>
        /// Only the firmware is set here; the extension ids and the firmware version stay null, so
        /// readers of GetExtensionIds and GetFirmwareVersion must allow for null.
        /// </summary>
        internal FirmwareUpdateEventArgs (BaseEntityInfo info, string firm) : base(info)
            {
            firmware = firm;
            }
        /// <summary>
        /// Every value is stored as passed. The array is kept by reference, so later changes by the
        /// caller show through GetExtensionIds.
        /// </summary>
        internal FirmwareUpdateEventArgs(BaseEntityInfo info, string firm, int[] extIds, string frmVer) : base(info)
            {
            extensionIds = extIds;
            firmware = firm;
            firmwareVersion = frmVer;
            }
        internal string GetFirmware()
            {
            return firmware;
            }
        internal int[] GetExtensionIds()
            {
            return extensionIds;
            }
        internal string GetFirmwareVersion()
            {
            return firmwareVersion;
            }
        }

    /// <summary>
    /// EventArgs for CopyDB event
    /// </summary>
    public sealed class CopyDBEventArgs : EntityEventArgs
        {
        private string newDatabase;

        /// <summary>
        /// No entity info goes to the base here, unlike FirmwareUpdateEventArgs and
        /// LinkChangedEventArgs; only the new database name is carried.
        /// </summary>
        internal CopyDBEventArgs(string newdb)
            {
            newDatabase = newdb;
            }
        internal string GetNewDatabase()
            {
            return newDatabase;
            }
        }

    /// <summary>
    /// EventArgs for DoBackup event
    /// </summary>
    public sealed class BackupEventArgs : EntityEventArgs
        {
        private string backupPath;
        private bool isPeriodic;
        private string photoFolder;
        private string filePrefix;

        internal BackupEventArgs(string path, bool periodic)
            {
            backupPath = path;
            isPeriodic=periodic;
            }
        /// <summary>
        /// This chains to the two-argument constructor for the path and the periodic flag, then
        /// sets the photo folder. The file prefix stays null.
        /// </summary>
        internal BackupEventArgs(string path, bool periodic, string photofolder):this(path, periodic)
            {
            photoFolder = photofolder;
            }
        /// <summary>
        /// The parameter order differs from the photo-folder overload: the string comes before the
        /// bool. That order is the only thing that picks this overload over the (string, bool,
        /// string) one, so swapping the arguments changes which field is filled.
        /// </summary>
        internal BackupEventArgs(string path, string filepref, bool periodic):this(path, periodic)
            {
            filePrefix = filepref;
            }
        internal string GetBackupPath()
            {
            return backupPath;
            }
        internal bool GetIsPeriodic()
            {
            return isPeriodic;
            }
        internal string GetPhotoFolder()
            {
            return photoFolder;
            }
        /// <summary>
        /// This is null unless the (path, filepref, periodic) constructor was used.
        /// </summary>
        internal string GetFilePrefix()
            {
            return filePrefix;
            }
        }

    /// <summary>
    /// EventArgs for ClearEvents event
    /// </summary>
    public sealed class ClearEventsEventArgs : EntityEventArgs
        {
        private DateTime until;
        private string path;
        private bool clearAll;

        /// <summary>
        /// Clearing up to a date keeps clearAll at its default of false. The path is stored as
        /// given.
        /// </summary>
        internal ClearEventsEventArgs(DateTime until, string path)
            {
            this.until = until;
            this.path = path;
            }
        /// <summary>
        /// Clear-all mode leaves until at DateTime.MinValue and path at null. Check GetClearAll
        /// before reading either of them.
        /// </summary>
        internal ClearEventsEventArgs()
            {
            clearAll = true;
            }
        internal DateTime GetUntil()
            {
            return until;
            }
        internal string GetPath()
            {
            return path;
            }
        internal bool GetClearAll()
            {
            return clearAll;
            }
        }

    /// <summary>
    /// EventArgs for Import event
    /// </summary>
    public sealed class ImportEventArgs : EntityEventArgs
        {
        private string path;
        private bool configOnly;
        private bool noMessage;

        /// <summary>
        /// The three values are stored as passed, with no check. The meaning of configOnly and
        /// noMessage is left to the code that handles the import.
        /// </summary>
        internal ImportEventArgs (string path, bool configonly, bool nomessage)
            {
            this.path = path;
            configOnly = configonly;
            noMessage = nomessage;
            }
        internal string GetPath()
            {
            return path;
            }
        internal bool GetConfigOnly()
            {
            return configOnly;
            }
        internal bool PreserveEventNumber { get; set; }
        internal bool GetNoMessage()
            {
            return noMessage;
            }
        }
    }

#pragma warning restore

namespace Musketeer.Events
    {
    /// <summary>
    /// This is a generic carrier of one string and three flags. What each flag means is decided by
    /// the code that raises and handles the event, not here.
    /// </summary>
    internal sealed class DeviceEventArgs : EntityEventArgs
        {
        private string value;
        private bool firstOption;
        private bool secondOption;
        private bool thirdOption;

        internal DeviceEventArgs(string value, bool firstOption, bool secondOption, bool thirdOption)
            {
            this.value = value;
            this.firstOption = firstOption;
            this.secondOption = secondOption;
            this.thirdOption = thirdOption;
            }
        internal string GetValue()
            {
            return value;
            }
        internal bool GetFirstOption()
            {
            return firstOption;
            }
        internal bool GetSecondOption()
            {
            return secondOption;
            }
        internal bool GetThirdOption()
            {
            return thirdOption;
            }
        }
    }

namespace Brarenix.Musketeer.Server
    {
    #pragma warning disable 1591

    /// <summary>
    /// EventArgs for modem status changed event
    /// </summary>
    public sealed class ModemCommandEventArgs : EventArgs
        {
        /// <summary>
        /// The command is only set in this constructor. The private setter keeps it fixed after
        /// construction.
        /// </summary>
        internal ModemCommandEventArgs(eModemStatus cmd)
            {
            Command = cmd;
            }
        internal eModemStatus Command
            {
            get; private set;
            }
        }

    /// <summary>
    /// EventArgs fot modem programming event
    /// </summary>
    public sealed class FirmwareProgrammingEventArgs : EventArgs
        {
        private eDownloadFirmwareStatus status;
        private string problem;

        /// <summary>
        /// Problem defaults to an empty string rather than null, so GetProblem returns empty when
        /// no problem text is given. An explicit null argument is still stored as null.
        /// </summary>
        internal FirmwareProgrammingEventArgs(eDownloadFirmwareStatus status, string problem="")
            {
            this.status = status;
            this.problem = problem;
            }
        internal eDownloadFirmwareStatus GetStatus()
            {
            return status;
            }
        internal string GetProblem()
            {
            return problem;
            }
        }

    public sealed class LinkChangedEventArgs : EntityEventArgs
        {
        private EntityAction linkAction;

        /// <summary>
        /// The single-entity and the array overloads differ only in what goes to the base. The
        /// action applies to whichever was passed.
        /// </summary>
        internal LinkChangedEventArgs (BaseEntityInfo entity, EntityAction action) : base(entity)
            {
            linkAction = action;
            }
        /// <summary>
        /// The same action is recorded once for the whole array of entities.
        /// </summary>
        internal LinkChangedEventArgs(BaseEntityInfo[] entities, EntityAction action):base(entities)
            {
            linkAction = action;
            }
        internal EntityAction GetAction()
            {
            return linkAction;
            }
        }
    /// <summary>
    /// EventArgs of CommandReceived event of HlxCommandsClass
    /// </summary>
    public class HlxCommandEventArgs : EventArgs
        {
        /// <summary>
        /// Initializes a new instance of <see cref="HlxCommandEventArgs"/> class.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="id"></param>
        public HlxCommandEventArgs(eHlxCommands cmd, int id)
            {
            Command = cmd;
            ID = id;
            }
        /// <summary>
        /// Gets the command code received.
        /// </summary>
        public eHlxCommands Command
            {
            get; private set;
            }
        /// <summary>
        /// Gets the serial number of the Hlx panel
        /// </summary>
        public int ID
            {
            get; private set;
            }
        }
    
    /// <summary>
    /// EventArgs for hlx panel's clock status
    /// </summary>
    public sealed class HlxSystemStatusEventArgs : HlxCommandEventArgs
        {
        /// <summary>
        /// Initializes a new instance of <see cref="HlxSystemStatusEventArgs"/> class.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ts"></param>
        public HlxSystemStatusEventArgs(int id, TimeSpan ts) : base(eHlxCommands.SystemStatus, id)
            {
            // This is the difference between the panel clock and the server clock. The sign
            // convention is set by the code that builds this object.
            Timespan = ts;
            }
        /// <summary>
        /// Gets the the difference between the panel's and the server's system clock.
        /// </summary>
        public TimeSpan Timespan
            {
            get; private set;
            }
        }

    /// <summary>
    /// EventArgs for HLX remote PC activation event
    /// </summary>
    public sealed class HlxRemotePCActivationEventArgs : HlxCommandEventArgs
        {
        /// <summary>
        /// Initializes a new instance of <see cref="HlxRemotePCActivationEventArgs"/> class.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="zonenum"></param>
        /// <param name="partnum"></param>
        public HlxRemotePCActivationEventArgs(int id, eRemoteActivationType type, int zonenum, int partnum) : base(eHlxCommands.RemoteActivation, id)
            {
            ActivationType = type;
            ZoneNumber = zonenum;
            PartitionNumber = partnum;
            }
        /// <summary>
        /// Gets the type of the remote activation
        /// </summary>
        public eRemoteActivationType ActivationType
            {
            get; private set;
            }

        public int ZoneNumber
            {
            get; private set;
            }
        /// <summary>
        /// Gets the partition number where the remote activation was performed.
        /// </summary>
        public int PartitionNumber
            {
            get; private set;
            }
        }

    /// <summary>
    /// EventArgs for HLX restore default settings events
    /// </summary>
    public sealed class HlxRestoreDefaultSettingsEventArgs : HlxCommandEventArgs
        {
        /// <summary>
        /// Inizitializes a new instance of <see cref="HlxRestoreDefaultSettingsEventArgs"/> class.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defmode"></param>
        public HlxRestoreDefaultSettingsEventArgs(int id, eHlxDefault defmode) : base(eHlxCommands.SetDefault, id)
            {
            DefaultMode = defmode;
            }
        /// <summary>
        /// Gets the type of the default settings
        /// </summary>
        public eHlxDefault DefaultMode
            {
            get; private set;
            }
        }
    #pragma warning restore
    }

namespace Brarenix.Musketeer.Server
    {
    #pragma warning disable 1591
    /// <summary>
    /// EventArgs for HikVisionCommandReceived event when use <see cref="HikVisionRecordingControlClass"/>
    /// </summary>
    public sealed class HikVisionCommandEventArgs : EventArgs
        {
        /// <summary>
        /// Initializes a new instance of <see cref="HikVisionCommandEventArgs"/>.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cmd"></param>
        /// <param name="dur"></param>
        public HikVisionCommandEventArgs(HikVisionCameraInfo info, eHikVisionCommand cmd, TimeSpan dur)
            {
            Info = info;
            Command = cmd;
            RecordingDuration = dur;
            }
        /// <summary>
        /// Gets the <see cref="HikVisionCameraInfo"/>
        /// </summary>
        public HikVisionCameraInfo Info
            {
            get; private set;
            }
        /// <summary>
        /// Gets a command code
        /// </summary>
        public eHikVisionCommand Command
            {
            get; private set;
            }
        /// <summary>
        /// Gets a recording duration
        /// </summary>
        public TimeSpan RecordingDuration
            {
            get; private set;
            }
        }

    }
