/*
 * Gives callers access to stored door warnings and pending downloads by passing each call to the
 * DoorWarningDB or DownloadDB singleton. Every method first calls EnsureReadyAndTrack, then
 * delegates inside a try block, and logs any exception with RILCommonDebug.ErrorLog instead of
 * rethrowing it. Most read methods call themselves again after a failure when two
 * GetCallerFunction results differ, and otherwise return a fallback: null, 0, -1 or false. Write
 * methods only log and swallow failures. The DownloadInserted event stores its handlers in the
 * entityChangedHandler delegate rather than in storage of its own.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Interfaces all external access to the DB through a singleton object and an interface contract
    /// </summary>
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels,
        IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea,
        IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot,
        IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots,
        IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming,
        IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity,
        IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
        IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ,
		ILPROutput
    {
        #region Door Warning Start

        // Returns every door warning that DoorWarningDB holds, or null if the lookup fails and the
        // retry guard stops further attempts.
        public DoorWarningInfo[] GetDoorWarning()
        {
            // Called before the try block, so any exception thrown here goes to the caller instead
            // of being logged.
            EnsureReadyAndTrack();
            try
            {
                return DoorWarningDB.Instance.GetDoorWarning();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                // The self-call is guarded by comparing the callers at depths 1 and 2; the
                // recursion ends only when they compare equal.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDoorWarning();
                // For an array type the default is null, so callers must handle null as well as an
                // empty array.
                return default(DoorWarningInfo[]);
            }
        }

        // Fetches one warning by id. After a logged failure it uses the same retry guard and then
        // returns default(DoorWarningInfo).
        public DoorWarningInfo GetDoorWarningById(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                return DoorWarningDB.Instance.GetDoorWarningById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDoorWarningById(id);
                return default(DoorWarningInfo);
            }
        }

        // The camid argument is passed unchanged to DoorWarningDB as the door filter, and the
        // method returns all matching warnings.
        public DoorWarningInfo[] GetDoorWarningByDoor(int camid)
        {
            EnsureReadyAndTrack();
            try
            {
                return DoorWarningDB.Instance.GetDoorWarningByDoor(camid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDoorWarningByDoor(camid);
                return default(DoorWarningInfo[]);
            }
        }

        // Narrows the lookup to one door and one PC name and returns a single warning, not an
        // array.
        public DoorWarningInfo GetDoorWarningByDoorAndPC(int camid, string pcname)
        {
            EnsureReadyAndTrack();
            try
            {
                return DoorWarningDB.Instance.GetDoorWarningByDoorAndPC(camid, pcname);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDoorWarningByDoorAndPC(camid, pcname);
                return default(DoorWarningInfo);
            }
        }

        // Removes the warnings for a door. A failure is only logged, so the caller gets no sign
        // that nothing was deleted.
        public void DeleteDoorWarningByDoor(int doorid)
        {
            EnsureReadyAndTrack();
            try
            {
                DoorWarningDB.Instance.DeleteDoorWarningByDoor(doorid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Deletes one warning by the given key. Like the other void methods, it logs and swallows
        // exceptions and makes no retry.
        public void DeleteDoorWarning(int camopid)
        {
            EnsureReadyAndTrack();
            try
            {
                DoorWarningDB.Instance.DeleteDoorWarning(camopid);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Writes the changed warning through DoorWarningDB. If the write throws, the stored data
        // stays as it was and no error reaches the caller.
        public void UpdateDoorWarning(DoorWarningInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                DoorWarningDB.Instance.UpdateDoorWarning(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Returns the value produced by DoorWarningDB.InsertDoorWarning.
        public int InsertDoorWarning(DoorWarningInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                return DoorWarningDB.Instance.InsertDoorWarning(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                // A return of 0 here means the insert threw and was logged. This path has no
                // retry.
                return 0;
            }
        }

        #endregion


        #region Downloads Start

        /// <summary>
        /// Gets list of downloads
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <returns>Downloads list</returns>
        public IEnumerable<DownloadInfo> GetDownloads(string filter)
        {
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloads(filter);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                // Same self-retry guard as the door warning reads. A successful retry returns the
                // live query result.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDownloads(filter);
                return default(IEnumerable<DownloadInfo>);
            }
        }

        // Returns the number of downloads matching the same filter that GetDownloads accepts.
        public int GetDownloadsNumber(string filter)
        {
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloadsNumber(filter);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDownloadsNumber(filter);
                // After a failure the result is -1, so callers can tell it apart from a real count
                // of zero.
                return -1;
            }
        }

        /// <summary>
        /// Returns all downloads with selected command
        /// </summary>
        /// <param name="pnlid">Panel ID</param>
        /// <param name="command">Command</param>
        /// <returns>Downloads</returns>
        public DownloadInfo[] GetDownloadsByCommand(int pnlid, AC215Commands command)
        {
            // Fetches the downloads for one panel and one command, e.g. panel 3 and a given
            // AC215Commands value, through DownloadDB.
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloadsByCommand(pnlid, command);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDownloadsByCommand(pnlid, command);
                return default(DownloadInfo[]);
            }
        }

        /// <summary>
        /// Gets downloads by network
        /// </summary>
        /// <param name="net">Network ID</param>
        /// <returns>Downloads</returns>
        public DownloadInfo[] GetDownloadsByNetwork(int net)
        {
            // Returns null rather than an empty array when both the query and the guarded retry
            // fail.
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloadsByNetwork(net);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDownloadsByNetwork(net);
                return default(DownloadInfo[]);
            }
        }

        /// <summary>
        /// Gets downloads of a panel by count.
        /// </summary>
        /// <param name="idpan">ID panel</param>
        /// <param name="count">Count of downloads</param>
        /// <returns>Downloads of the panel</returns>
        public DownloadInfo[] GetDownloadsPerPanelByCount(int idpan, int count = 100)
        {
            // The count, 100 when not given, is passed straight to DownloadDB as the limit on how
            // many downloads of the panel are returned.
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloadsPerPanelByCount(idpan, count);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetDownloadsPerPanelByCount(idpan, count);
                return default(DownloadInfo[]);
            }
        }

        #region GetSumDownloadsPerPanel

        /// <summary>
        /// Returns the sum of downloads per panel
        /// </summary>
        /// <returns>Count of downloads per panel</returns>
        internal Dictionary<int, int> GetSumDownloadsPerPanel()
        {
            // The returned dictionary maps each panel id to its number of downloads. It is null
            // when the query fails and no retry follows.
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetSumDownloadsPerPanel();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSumDownloadsPerPanel();
                return default(Dictionary<int, int>);
            }
        }

        #endregion


        // Unlike the other reads, this method has no retry path.
        public bool GetDownloadsExistsByNetwork(int IdNetwork)
        {
            EnsureReadyAndTrack();
            try
            {
                return DownloadDB.Instance.GetDownloadsExistsByNetwork(IdNetwork);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                // A failure returns false, which looks the same as a network with no downloads.
                return false;
            }
        }

        // The event has no storage of its own: handlers added here are combined into
        // entityChangedHandler and run whenever that delegate is invoked.
        public event EventHandler<EntityEventArgs> DownloadInserted
        {
            // Delegate += and -= build new combined delegates, so removing a handler that was
            // never added leaves the list unchanged.
            add { entityChangedHandler += value; }
            remove { entityChangedHandler -= value; }
        }

        /// <summary>
        /// Inserts new download
        /// </summary>
        /// <param name="info">Download data</param>
        public void InsertDownload(DownloadInfo info)
        {
            EnsureReadyAndTrack();
            try
            {
                // A download whose command, network and panel are all zero is silently skipped.
                // For example, command 0, network 0, panel 5 is still inserted. The
                // non-short-circuit & evaluates all three tests but gives the same result as &&.
                if ((info.eCommand == 0) & (info.IdNetwork == 0) & (info.IdPanel == 0))
                    return;
                else
                    DownloadDB.Instance.InsertDownload(info);
            }
            catch (Exception e) { RILCommonDebug.ErrorLog(e); }
        }

        /// <summary>
        /// Updates the download data of one or all networks.
        /// </summary>
        /// <param name="netid">Network ID, -1 by default</param>
        public void UpdateDownloadData(int netid = -1)
        {
            // The netid value is passed through unchanged, so DownloadDB decides how -1 selects
            // all networks.
            EnsureReadyAndTrack();
            try
            {
                DownloadDB.Instance.UpdateDownloadData(netid);
            }
            catch (Exception e) { RILCommonDebug.ErrorLog(e); }
        }

        /// <summary>
        /// Deletes certain download.
        /// </summary>
        /// <param name="id">Download ID</param>
        public void DeleteDownload(int id)
        {
            // Deletes one download by id. Failures are logged only.
            EnsureReadyAndTrack();
            try
            {
                DownloadDB.Instance.DeleteDownload(id);
            }
            catch (Exception e) { RILCommonDebug.ErrorLog(e); }
        }

        /// <summary>
        /// Deletes all the downloads of a certain panel.
        /// </summary>
        /// <param name="id">Panel ID</param>
        public void DeleteDownloadByPanel(int id)
        {
            // Removes every download of the given panel in one DownloadDB call.
            EnsureReadyAndTrack();
            try
            {
                DownloadDB.Instance.DeleteDownloadByPanel(id);
            }
            catch (Exception e) { RILCommonDebug.ErrorLog(e); }
        }

        // Same as the panel variant, but it clears the downloads queued for a whole network.
        public void DeleteDownloadByNetwork(int id)
        {
            EnsureReadyAndTrack();
            try
            {
                DownloadDB.Instance.DeleteDownloadByNetwork(id);
            }
            catch (Exception e) { RILCommonDebug.ErrorLog(e); }
        }

        /// <summary>
        /// Deletes all downloads older than DateTime
        /// </summary>
        public void DeleteDownloadsOlderThanDate(DateTime dtDate)
        {
            // Entries are compared with dtDate inside DownloadDB. A failure leaves the old
            // downloads in place, and the caller is not told.
            EnsureReadyAndTrack();
            try
            {
                DownloadDB.Instance.DeleteDownloadsOlderThanDate(dtDate);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion//Downloads
    }
}
