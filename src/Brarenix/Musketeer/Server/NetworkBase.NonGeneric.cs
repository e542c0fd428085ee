/*
 * Shared static services for the server's network classes: a periodic timer that raises a tick
 * event carrying an alternating flag, reporting of bad data uploaded by a panel, and caches of
 * reader formats and credential types. The static constructor creates the empty reader-format
 * cache and starts the timer, so both exist once any member of NetworkBase is first used. Faulty
 * uploads flow through ReceivingUnsuitablePanelInformationMessages, which stores a failed message
 * in the server database and writes debug and protocol-trace lines. UserCounterCheck is one caller
 * that feeds it. Each cache is refilled wholesale by its Update method and read through an
 * internal property.
 */
namespace Brarenix.Musketeer.Server
{
    using Brarenix.Musketeer.Shared;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Brarenix.Musketeer.Shared.SharedResources.Resources;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public abstract class NetworkBase
    {
        /// <summary>
        /// Period of the network tick in milliseconds. It is also the delay before the first tick
        /// at startup, and the period that stays in force after a pause.
        /// </summary>
        private const int TimerIntervalMs = 250;
        /// <summary>
        /// Due time used by PauseNetworks: the next tick comes this many milliseconds later, and
        /// ticks then resume every TimerIntervalMs.
        /// </summary>
        private const int PauseDelayMs = 3000;
        /// <summary>
        /// Held in a static field for the life of the process so the timer keeps firing; this class
        /// only reschedules it and never stops it.
        /// </summary>
        private static Timer networkTimer;
        /// <summary>
        /// Flipped on every tick, so consecutive ticks carry Even values of true, false, true and
        /// so on.
        /// </summary>
        private static bool tickToggle;
        private static Dictionary<int, ReaderFormatInfo> readerFormats;
        /// <summary>
        /// Raised on a thread-pool thread by the timer, so subscribers in derived classes run
        /// outside any caller's thread.
        /// </summary>
        protected static event EventHandler<NetworkTimerEventArgs> NetworkTimerTick;
        protected NetworkBase()
        {
        }

        /// <summary>
        /// Runs once, before the first use of NetworkBase, so the timer starts at that point rather
        /// than at process start. The first tick comes after 250 ms and then one every 250 ms.
        /// </summary>
        static NetworkBase()
        {
            SetReaderFormats(new Dictionary<int, ReaderFormatInfo>());
            networkTimer = new Timer(RaiseNetworkTimerTick);
            networkTimer.Change(TimerIntervalMs, TimerIntervalMs);
        }

        /// <summary>
        /// Timer callback that first flips tickToggle and then invokes every subscriber with the
        /// new value, so a handler that acts only when Even is true runs every 500 ms. An exception
        /// from a handler is logged instead of escaping the thread-pool thread. Handlers later in
        /// the invocation list are skipped for that tick.
        /// </summary>
        private static void RaiseNetworkTimerTick(object state)
        {
            try
            {
                tickToggle = !tickToggle;
                NetworkTimerTick?.Invoke(null, new NetworkTimerEventArgs(tickToggle));
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, nameof(RaiseNetworkTimerTick), nameof(NetworkBase), 708);
            }
        }

        public static void PauseNetworks()
        {
            RILCommonDebug.DBG(nameof(PauseNetworks), false, nameof(PauseNetworks), nameof(NetworkBase), 590);
            // Resets the due time to 3000 ms, so calling this repeatedly keeps postponing the next
            // tick; the period stays at 250 ms.
            networkTimer.Change(PauseDelayMs, TimerIntervalMs);
        }

        /// <summary>
        /// Records a failed panel upload. The switch picks a localized text and its English
        /// counterpart for type; both are stored so the entry can be shown in the user's language
        /// and logged in English. panup must not be null, since its ID and description are read.
        /// val, when given, appears as the wrong value, and userId goes onto the stored message.
        /// </summary>
        public static void ReceivingUnsuitablePanelInformationMessages(BasePanelInfo panup, eWrongUploadDataType type, string val, string tDetailes = "", int userId = 0)
        {
            string str = "";
            string tEventEng = "";
            switch (type)
            {
                case eWrongUploadDataType.PanelHardware:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalidHardwareType_received;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalidHardwareType_received));
                    break;

                case eWrongUploadDataType.EventType:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalidEventType_received;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalidEventType_received));
                    break;

                case eWrongUploadDataType.EventSource:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalidEventSource_received;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalidEventSource_received));
                    break;

                case eWrongUploadDataType.EventNumber:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalid_Event_Number_received;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalid_Event_Number_received));
                    break;

                case eWrongUploadDataType.FirmwareInvalid:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalidFirmware;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalidFirmware));
                    break;

                case eWrongUploadDataType.FirmwareNone:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strNoFirmware;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strNoFirmware));
                    break;

                case eWrongUploadDataType.FirmwareOld:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strOldFirmware;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strOldFirmware));
                    break;

                case eWrongUploadDataType.UserCounter:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUserCounter + " " + Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strWrongConfiguration;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strUserCounter)) + " " + Strings.GetEngByName(nameof(Strings.strWrongConfiguration));
                    break;

                case eWrongUploadDataType.UserCounterUserData:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUserCounter + " " + Brarenix.Musketeer.Shared.SharedResources.Resources.ErrorMessagesStrings.errInvaldData;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strUserCounter)) + " " + Strings.GetEngByName(nameof(ErrorMessagesStrings.errInvaldData));
                    break;

                case eWrongUploadDataType.EventWrongData:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strEvent + " " + Brarenix.Musketeer.Shared.SharedResources.Resources.ErrorMessagesStrings.errInvaldData;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strEvent)) + " " + Strings.GetEngByName(nameof(ErrorMessagesStrings.errInvaldData));
                    break;

                case eWrongUploadDataType.UserSlotUnknownInDatabase:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUserSlotUnknownInDatabase;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strUserSlotUnknownInDatabase));
                    break;

                case eWrongUploadDataType.UserIDUnknownInDatabase:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strUserIDUnknownInDatabase;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strUserIDUnknownInDatabase));
                    break;

                case eWrongUploadDataType.EventDateTime:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalid_Date_or_Time_of_the_event;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalid_Date_or_Time_of_the_event));
                    break;

                case eWrongUploadDataType.RealTimeClock:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strEvent + " " + Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strInvalidRealTimeClock;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strInvalidRealTimeClock));
                    break;

                case eWrongUploadDataType.CardCode:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strEvent + " " + Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strWrongCode;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strWrongCode));
                    break;

                case eWrongUploadDataType.AnswerFirmwareAck:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.ErrorMessagesStrings.strProgrammingFailed;
                    tEventEng = Strings.GetEngByName(nameof(ErrorMessagesStrings.strProgrammingFailed));
                    break;

                case eWrongUploadDataType.DownloadHEXfileAC825Extensions:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strDownload_HEX_file_failed;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strDownload_HEX_file_failed));
                    break;

                case eWrongUploadDataType.Bootloader:
                    str = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings.strWrong_bootloader;
                    tEventEng = Strings.GetEngByName(nameof(Strings.strWrong_bootloader));
                    break;                
            }
            // The separator is always appended, so an empty tDetailes yields, for example, the
            // old-firmware text followed by " - ". A type without a case leaves str empty, giving
            // " - " plus the details and an empty English text.
            str = str + " - " + tDetailes;
            // bSucceed false marks the entry as a failure. The location falls back to the panel's
            // default description when tDesc is empty.
            MessageInfo msgInfo = new MessageInfo
            {
                tEvent = str,
                tEventEng = tEventEng,
                bSucceed = false,
                IdPanel = panup.ID,
                tDetails = string.IsNullOrEmpty(val) ? "" : Strings.strWrong_value_is + " " + val,
                tOperator = Strings.strServer,
                tLocation = string.IsNullOrEmpty(panup.tDesc) ? panup.SetDefaultDescription() : panup.tDesc,
                IdUser = userId
            };
            // The message is stored before any logging, so the debug and trace lines are written
            // only if the insert returns normally.
            ServerDatabase.Instance.InsertMessage(msgInfo);
            RILCommonDebug.DBG(msgInfo.tEventEng + " - " + panup.tDesc + ": " + msgInfo.tDetails, true, nameof(ReceivingUnsuitablePanelInformationMessages), nameof(NetworkBase), 689);
            // Tab-separated trace line holding the error marker, network id, panel description,
            // English event text and details.
            RILCommonDebug.ProtocolTracing(
                $"{ePROTOCOL_TRACING.eERROR}\t{panup.IdNetwork}\t{panup.tDesc}\t{msgInfo.tEventEng}\t{msgInfo.tDetails}",
                nameof(ReceivingUnsuitablePanelInformationMessages), nameof(NetworkBase), 690);
        }

        public static void UpdateReaderFormats(IEnumerable<ReaderFormatInfo> infos)
        {
            try
            {
                // The shared dictionary is cleared and refilled in place rather than replaced, so
                // readers holding the reference from ReaderFormats see the change. A null
                // argument leaves the cache empty.
                ReaderFormats.Clear();
                if (infos != null)
                {
                    foreach (ReaderFormatInfo info in infos)
                    {
                        // Add throws on a repeated ID. The catch logs it, and the cache keeps only
                        // the entries added before the duplicate.
                        ReaderFormats.Add(info.ID, info);
                    }
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception, true, nameof(UpdateReaderFormats), nameof(NetworkBase), 584);
            }
        }

        /// <summary>
        /// Reports a panel's user counter when UserCounerInvalid says it is bad. userId only
        /// chooses the branch. Above zero, the details name the employee looked up by
        /// userStatus.IdEmp and the type is UserCounter. Otherwise the details are empty and the
        /// type is UserCounterUserData. The counter value is reported as the wrong value, and the
        /// stored message always has user id 0.
        /// </summary>
        internal static void UserCounterCheck(UserStatusInfo userStatus, BasePanelInfo panel, int userId)
        {
            try
            {
                if (userStatus.UserCounerInvalid())
                {
                    string tDetailes = (userId > 0) ? ServerDatabase.Instance.GetEmployeeByNumber(userStatus.IdEmp, false).tDesc : "";
                    eWrongUploadDataType type = (userId > 0) ? eWrongUploadDataType.UserCounter : eWrongUploadDataType.UserCounterUserData;
                    ReceivingUnsuitablePanelInformationMessages(panel, type, userStatus.iCounter.ToString(), tDetailes, 0);
                }
            }
            catch (Exception exception)
            {
                // Any failure, such as in the employee lookup, is still reported as a UserCounter
                // problem, with the exception text as details and no value; an exception thrown by
                // this call escapes.
                ReceivingUnsuitablePanelInformationMessages(panel, eWrongUploadDataType.UserCounter, "", exception.Message, 0);
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so callers see UpdateReaderFormats' in-place
        /// refills; no lock guards it.
        /// </summary>
        internal static Dictionary<int, ReaderFormatInfo> ReaderFormats => readerFormats;

        private static void SetReaderFormats(Dictionary<int, ReaderFormatInfo> value) => readerFormats = value;

        /// <summary>
        /// The credential types by id, as UpdateCredentialTypes last loaded them.
        /// </summary>
        internal static Dictionary<int, CredentialTypeInfo> CredentialTypes { get; } = new Dictionary<int, CredentialTypeInfo>();

        /// <summary>
        /// Unlike UpdateReaderFormats, the indexer keeps the last entry for a repeated ID instead
        /// of throwing, and there is no catch. The lock serializes updates, but readers get a
        /// consistent view only if they also lock CredentialTypes.
        /// </summary>
        public static void UpdateCredentialTypes(IEnumerable<CredentialTypeInfo> infos)
        {
            lock (CredentialTypes)
            {
                CredentialTypes.Clear();
                if (infos != null)
                    foreach (CredentialTypeInfo info in infos)
                        CredentialTypes[info.ID] = info;
            }
        }

        /// <summary>
        /// Whether the SD-card events (type 160) have a meter of their own, so the Total meter
        /// leaves them out. Off: they count in Total.
        /// </summary>
        internal static bool MetricsIncludeSDCardType { get; set; }

        /// <summary>
        /// Payload of NetworkTimerTick; Even is that tick's toggled flag.
        /// </summary>
        protected class NetworkTimerEventArgs : EventArgs
        {
            public NetworkTimerEventArgs(bool even)
            {
                this.Even = even;
            }

            public bool Even { get; private set; }
        }

        /// <summary>
        /// Kinds of bad upload data passed to ReceivingUnsuitablePanelInformationMessages.
        /// Numbering starts at 1, so the default value 0 names no member.
        /// </summary>
        public enum eWrongUploadDataType
        {
            PanelHardware = 1,
            EventType = 2,
            EventSource = 3,
            EventNumber = 4,
            Bootloader = 5,
            FirmwareNone = 6,
            FirmwareOld = 7,
            FirmwareInvalid = 8,
            UserCounter = 9,
            UserCounterUserData = 10,
            EventWrongData = 11,
            UserSlotUnknownInDatabase = 12,
            UserIDUnknownInDatabase = 13,
            EventDateTime = 14,
            RealTimeClock = 15,
            CardCode = 16,
            AnswerFirmwareAck = 17,
            DownloadHEXfileAC825Extensions = 18,
            MCU_Type = 19
        }
    }
}
