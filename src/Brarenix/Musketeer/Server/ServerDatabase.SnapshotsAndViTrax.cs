/*
 * Camera snapshot and ViTrax camera queries on the server database, each passed straight to the
 * CameraSnapshotsDB or CameraViTraxDB singleton instance. Every public method calls
 * EnsureReadyAndTrack before its try block and then makes one data-layer call. Methods that return
 * a value log any exception through RILCommonDebug.ErrorLog. They then compare two
 * GetCallerFunction results to choose between calling themselves again and returning null, false
 * or zero. The two void methods log and swallow the exception without retrying.
 * InsertCameraSnapshots raises SnapshotAdded after a successful insert.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Database class
    /// </summary>
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors,
        IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator,
        IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup,
        IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload,
        IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
        IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
        INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment,
        IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
        IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent,
        IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking,
        IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents,
        ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations,
        ICardClubDesign, IUserStatus,
        IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle,
        IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        #region Camera Snapshots

        // CameraSnapshots
        /// <summary>
        /// Gets the camera snapshot by camera ID and date range from database
        /// </summary>
        public CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int camid, DateTime dfrom, DateTime dto, eCameraType eCameraType)
        {
            // This call sits outside the try block, so anything it throws reaches the caller
            // directly and is neither logged nor retried here.
            EnsureReadyAndTrack("~");

            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByCameraAndDate(camid, dfrom, dto, eCameraType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 1978);
                // The retry is a recursive call with the same arguments. When GetCallerFunction(1)
                // and GetCallerFunction(2) report the same name, the method gives up and returns
                // null. When they differ, it calls itself once more, and that call's own catch
                // applies the same test.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraSnapshotsByCameraAndDate(camid, dfrom, dto, eCameraType);
            }
        }

        /// <summary>
        /// Gets the camera snapshot by id from database
        /// </summary>
        public CameraSnapshotsInfo GetCameraSnapshotsById(int id)
        {
            EnsureReadyAndTrack("~");

            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 1992);
                // Same fallback as the other lookups: null when the two caller names match,
                // otherwise one recursive retry by the same id.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsById(id);
            }
        }

        /// <summary>
        /// Gets the camera snapshot by event id from database
        /// </summary>
        public CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int evntid)
        {
            EnsureReadyAndTrack("~");

            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByEventId(evntid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2006);
                // A null result here can mean either that a retry was refused after an error or
                // that the data layer itself returned null. Callers cannot tell these apart.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraSnapshotsByEventId(evntid);
            }
        }

        // Returns the single snapshot linked to the given access event id. It uses the same
        // readiness check, logging and retry-or-null handling as the other snapshot lookups.
        public CameraSnapshotsInfo GetCameraSnapshotByAccessEventId(int IdEvent)
        {
            EnsureReadyAndTrack("~");

            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotByAccessEventId(IdEvent);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2020);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraSnapshotByAccessEventId(IdEvent);
            }
        }

        /// <summary>
        /// Gets the first camera snapshot by event id from database
        /// </summary>
        public CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int evntid)
        {
            // Unlike GetCameraSnapshotsByEventId, which returns an array, this returns one
            // snapshot or null. The choice of "first" is made entirely inside CameraSnapshotsDB.
            EnsureReadyAndTrack("~");

            try
            {
                return CameraSnapshotsDB.Instance.GetFirstCameraSnapshotByEventId(evntid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2034);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetFirstCameraSnapshotByEventId(evntid);
            }
        }

        /// <summary>
        /// Gets the camera snapshot by event id and PC name from database
        /// </summary>
        public CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int evntid, string pcname)
        {
            // Unlike the other lookups, this method also rewrites one of its arguments before
            // querying.
            EnsureReadyAndTrack("~");

            try
            {
                // Only an exact empty string is replaced. A null pcname fails this equality test
                // and is passed to the data layer unchanged.
                if (pcname == string.Empty)
                {
                    // An empty pcname becomes the fixed name "Face Recognition". So
                    // GetCameraSnapshotsByEventIdAndPcName(7, "") queries event 7 under that name
                    // rather than under an empty name.
                    pcname = "Face Recognition";
                }
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByEventIdAndPcName(evntid, pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2052);
                // The retry passes the pcname that may already have been replaced. A retried
                // empty-name call therefore queries "Face Recognition" again instead of repeating
                // the empty string.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraSnapshotsByEventIdAndPcName(evntid, pcname);
            }
        }

        /// <summary>
        /// deletes camera snapshots from database
        /// </summary>
        public void DeleteCameraSnapshots(int camopid)
        {
            // camopid is passed through untouched. Which rows count as matching is decided by
            // CameraSnapshotsDB.
            EnsureReadyAndTrack("~");

            try
            {
                // There is no retry for deletes. A failure is logged and the method returns
                // normally, so the caller gets no signal that nothing was deleted.
                CameraSnapshotsDB.Instance.DeleteCameraSnapshots(camopid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2069);
            }
        }

        /// <summary>
        /// insert camera snapshot info into database
        /// </summary>
        public void InsertCameraSnapshots(CameraSnapshotsInfo info)
        {
            // Unlike the other methods, there is no blank line before the try block, but the order
            // is the same: the readiness check runs unguarded and the insert runs guarded.
            EnsureReadyAndTrack("~");
            try
            {
                CameraSnapshotsDB.Instance.InsertCameraSnapshots(info);
                // The event fires only after the insert returns without throwing, so subscribers
                // never hear about a row that failed to save. Because the invoke is inside the try
                // block, an exception thrown by a subscriber is also caught and logged here rather
                // than reaching the inserter.
                SnapshotAdded?.Invoke(this, new EntityEventArgs(info));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2090);
            }
        }

        /// <summary>
        /// Triggered when a snapshot is added
        /// </summary>
        public event EventHandler<EntityEventArgs> SnapshotAdded;
        #endregion

        #region Vitrax

        // Vitrax
        /// <summary>
        /// Gets the camera vitraxs from database
        /// </summary>
        /// <returns> CameraViTraxInfo[] </returns>
        public CameraViTraxInfo[] GetCameraViTraxs()
        {
            EnsureReadyAndTrack("~");
            try
            {
                // Returns every ViTrax camera row the data layer provides. No filtering is applied
                // at this level.
                return CameraViTraxDB.Instance.GetCameraViTraxs();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2107);
                // Same rule as the snapshot lookups: one recursive retry unless the two reported
                // caller names match, in which case the result is null.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxs();
            }
        }

        /// <summary>
        /// Gets the free licence plate recognition cameras for access group from database
        /// </summary>
        /// <returns> CameraViTraxInfo[] </returns>
        public CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGRP)
        {
            EnsureReadyAndTrack("~");
            try
            {
                // idGRP is forwarded unchanged. Which LPR cameras count as free for that access
                // group is decided in CameraViTraxDB.
                return CameraViTraxDB.Instance.GetFreeLPRCamerasForAccessGroup(idGRP);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2121);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetFreeLPRCamerasForAccessGroup(idGRP);
            }
        }

        /// <summary>
        /// Checks if camera vitraxs exist in database
        /// </summary>
        /// <returns> bool </returns>
        public bool HasCamerasVitrax()
        {
            EnsureReadyAndTrack("~");
            try
            {
                return CameraViTraxDB.Instance.HasCamerasVitrax();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2135);
                // With &&, matching caller names short-circuit to false without recursing.
                // Otherwise the result is whatever the retried call returns. An error can
                // therefore look the same as "no cameras".
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) &&
                       HasCamerasVitrax();
            }
        }

        /// <summary>
        /// Checks if free cameras exist from database
        /// </summary>
        /// <returns> bool </returns>
        public bool IfFreeCamerasExist()
        {
            EnsureReadyAndTrack("~");
            try
            {
                return CameraViTraxDB.Instance.IfFreeCamerasExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2149);
                // Same short-circuit pattern as HasCamerasVitrax: false when the caller names
                // match, otherwise the result of one recursive retry.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) &&
                       IfFreeCamerasExist();
            }
        }

        /// <summary>
        /// Gets the count of licence plate recognition cameras from database
        /// </summary>
        /// <returns> int </returns>
        public int GetCamerasLPRCount()
        {
            EnsureReadyAndTrack("~");
            try
            {
                return CameraViTraxDB.Instance.GetCamerasLPRCount();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2163);
                // The ternary is written the other way round from the array lookups, but the
                // effect is the same. Differing caller names retry, and matching names yield 0,
                // which is indistinguishable from a real count of zero.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetCamerasLPRCount()
                    : 0;
            }
        }

        /// <summary>
        /// Gets the camera vitraxs by operator from database
        /// </summary>
        /// <returns> CameraViTraxInfo[] </returns>
        public CameraViTraxInfo[] GetCameraViTraxsByOperator(int operID)
        {
            EnsureReadyAndTrack("~");
            try
            {
                // operID is forwarded unchanged. Any per-operator filtering happens in the data
                // layer.
                return CameraViTraxDB.Instance.GetCameraViTraxsByOperator(operID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2177);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxsByOperator(operID);
            }
        }

        /// <summary>
        /// Gets the camera vitraxs by operator renewed from database
        /// </summary>
        /// <returns> CameraViTraxInfo[] </returns>
        public CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int operID)
        {
            EnsureReadyAndTrack("~");
            try
            {
                // This is a separate data-layer query from GetCameraViTraxsByOperator with the
                // same argument. The two are not interchangeable at this level, and each has its
                // own retry path.
                return CameraViTraxDB.Instance.GetCameraViTraxsByOperatorRenewed(operID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2191);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxsByOperatorRenewed(operID);
            }
        }

        /// <summary>
        /// Gets the camera vitrax by id from database
        /// </summary>
        /// <returns> CameraViTraxInfo </returns>
        public CameraViTraxInfo GetCameraViTraxById(int IdCamera)
        {
            EnsureReadyAndTrack("~");
            try
            {
                // Returns one camera or null. Null also comes back when an error stops the retry.
                return CameraViTraxDB.Instance.GetCameraViTraxById(IdCamera);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2205);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxById(IdCamera);
            }
        }

        // Returns all ViTrax cameras attached to the given network id as an array, with the same
        // readiness check, logging and retry-or-null handling as the other camera lookups.
        public CameraViTraxInfo[] GetCameraViTraxByNetworkId(int IdNetwork)
        {
            EnsureReadyAndTrack("~");
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByNetworkId(IdNetwork);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2219);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxByNetworkId(IdNetwork);
            }
        }

        // Returns at most one camera for the network id, selected by the boolean bChanel as
        // interpreted by CameraViTraxDB. The null fallback and recursive retry are the same as in
        // the other lookups.
        public CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int IdNetwork, bool bChanel)
        {
            EnsureReadyAndTrack("~");
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByNetworkIdAndChanel(IdNetwork, bChanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "~", RILCommonDebug.GetCurrentNamespace() + ".cs", 2233);
                // The retry repeats both arguments exactly, so a failure tied to one network and
                // flag combination is tried once more with that same combination.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetCameraViTraxByNetworkIdAndChanel(IdNetwork, bChanel);
            }
        }

        #endregion
    }
}
