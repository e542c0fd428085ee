using System;
using System.Collections.Generic;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : ACDAL.IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
        #region Global AntiPassback Zones

        /// <summary>
        /// Gets the global antiPassback zone information for specified zone identifier.
        /// </summary>
        /// <param name="id">The global antiPassback zone identifier.</param>
        /// <returns>Return Global antiPassback zone information.</returns>
        public GlobalApInfo GetGlobalApByID(int id)
		{
			// EnsureReadyAndTrack runs before the try, so anything it throws is not logged or
			// retried here and goes straight to the caller.
			EnsureReadyAndTrack(CryptoHelper.LookupString(30658));
			try
			{
				return BaseDB<GlobalApDB>.Instance.GetGlobalApByID(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30658), CryptoHelper.LookupString(16914), 5020);
				// Retries once: the call repeats only when the immediate caller is not this same
				// method, so a failing retry logs and falls through to the null return instead of
				// recursing again.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					// The retry re-runs EnsureReadyAndTrack and logs a second time if it also
					// fails, so one failed lookup can produce two log entries.
					return GetGlobalApByID(id);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the AntiPassback user slot information.
		/// </summary>
		/// <param name="idrdr">The reader identifier.</param>
		/// <param name="idusr">The user identifier.</param>
		/// <returns>Returns AntiPassback user slot information.</returns>
		public IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30692));
			try
			{
				return BaseDB<GlobalAntipReaderDB>.Instance.CheckGlobalAnitpassback(idrdr, idusr);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30692), CryptoHelper.LookupString(16914), 5034);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return CheckGlobalAnitpassback(idrdr, idusr);
				}
				// On the final failure the caller gets an empty array, never null, so it can
				// enumerate the result without a null check.
				return new GlobalAntipUserSlotInfo[0];
			}
		}

		/// <summary>
		/// Deletes the specified global AP regions.
		/// </summary>
		/// <param name="id">The identifier of global AP region.</param>
		public void DeleteGlobalAp(int id)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30742));
			try
			{
				BaseDB<GlobalApDB>.Instance.DeleteGlobalAp(id);
			}
			catch (Exception ex)
			{
				// Delete and update failures are logged and swallowed with no retry, so callers
				// get no sign that nothing changed.
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30742), CryptoHelper.LookupString(16914), 5051);
			}
		}

		/// <summary>
		/// Inserts new global antiPassback region to database.
		/// </summary>
		/// <param name="info">The information about the antiPassback region.</param>
		/// <returns>The id of inserted region if process success. Otherwise zero.</returns>
		public int InsertGlobalAp(GlobalApInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30774));
			try
			{
				return BaseDB<GlobalApDB>.Instance.InsertGlobalAp(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30774), CryptoHelper.LookupString(16914), 5067);
				// Zero means the insert failed; callers must treat an id of 0 as a failure, not as
				// a new row.
				return 0;
			}
		}

		/// <summary>
		/// Updates existing global antiPassback region.
		/// </summary>
		/// <param name="info">The info about the updated antiPassback region.</param>
		public void UpdateGlobalAp(GlobalApInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30806));
			try
			{
				BaseDB<GlobalApDB>.Instance.UpdateGlobalAp(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30806), CryptoHelper.LookupString(16914), 5084);
			}
		}
		#endregion

		#region Hik Vision Servers Info

		/// <summary>
		/// Gets all the hik vision servers in the database.
		/// </summary>
		/// <returns>All the hik vision servers in the database.</returns>
		public HikVisionServerInfo[] GetHikVisionServers()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30838));
			try
			{
				return BaseDB<HikVisionServerDB>.Instance.GetHikVisionServers();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30838), CryptoHelper.LookupString(16914), 5099);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionServers();
				}
				// Unlike the camera reads, a failed server list returns null, so callers must
				// check for null before iterating.
				return null;
			}
		}

		/// <summary>
		/// Gets all the hik vision servers count in the database.
		/// </summary>
		/// <returns>All the hik vision servers count in the database.</returns>
		public int GetHikVisionServersCount()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30880));
			try
			{
				return BaseDB<HikVisionServerDB>.Instance.GetHikVisionServersCount();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30880), CryptoHelper.LookupString(16914), 5113);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionServersCount();
				}
				// Zero here can mean no servers or a failed count; the log entry is the only way
				// to tell which.
				return 0;
			}
		}

		/// <summary>
		/// Gets the hik vision server by identifier.
		/// </summary>
		/// <param name="id">The identifier of the hik vision server.</param>
		/// <returns>The hik vision server that have the same identifier if exists</returns>
		public HikVisionServerInfo GetHikVisionServerById(int id)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30932));
			try
			{
				return BaseDB<HikVisionServerDB>.Instance.GetHikVisionServerById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30932), CryptoHelper.LookupString(16914), 5127);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionServerById(id);
				}
				return null;
			}
		}

		/// <summary>
		/// Deletes the hik vision server.
		/// </summary>
		/// <param name="camopid">The identifier of the hik vision server.</param>
		public void DeleteHikVisionServer(int camopid)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(30980));
			try
			{
				BaseDB<HikVisionServerDB>.Instance.DeleteHikVisionServer(camopid);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(30980), CryptoHelper.LookupString(16914), 5144);
			}
		}

		/// <summary>
		/// Updates the hik vision server.
		/// </summary>
		/// <param name="info">The upated hik vision server information.</param>
		public void UpdateHikVisionServer(HikVisionServerInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31026));
			try
			{
				BaseDB<HikVisionServerDB>.Instance.UpdateHikVisionServer(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31026), CryptoHelper.LookupString(16914), 5160);
			}
		}
		/// <summary>
		/// Determines whether hikvision address is unique or not.
		/// </summary>
		/// <param name="info">The hik vision server information.</param>
		/// <returns>
		///   <c>true</c> if unique otherwise; <c>false</c>.
		/// </returns>
		public bool IsHikvisionAddressUnique(HikVisionServerInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31072));
			try
			{
				return BaseDB<HikVisionServerDB>.Instance.IsHikvisionAddressUnique(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31072), CryptoHelper.LookupString(16914), 5173);
				// Any failure reports the address as not unique, so an error blocks saving rather
				// than letting a possible duplicate through.
				return false;
			}
		}


		/// <summary>
		/// On failure this returns a new, default HikVisionServerInfo rather than null, so callers
		/// cannot test for null to detect a failed insert.
		/// </summary>
		public HikVisionServerInfo InsertHikVisionServer(HikVisionServerInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31124));
			try
			{
				return BaseDB<HikVisionServerDB>.Instance.InsertHikVisionServer(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31124), CryptoHelper.LookupString(16914), 5192);
				// The returned object is only default-constructed; check its fields, not whether
				// it is null, to tell a failure apart.
				return new HikVisionServerInfo();
			}
		}
		#endregion

		#region Hik Vision Cameras

		public string GetHikVisionCameraVideoFileName(int id)
		{
			// Unlike its neighbours, this skips EnsureReadyAndTrack and has no catch, so any
			// exception from the lookup reaches the caller.
			return BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameraVideoFileName(id);
		}

		/// <summary>
		/// Gets the hik vision cameras.
		/// </summary>
		/// <returns>The table of all the hik vision cameras information.</returns>
		public HikVisionCameraInfo[] GetHikVisionCameras()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31170));
			try
			{
				HikVisionCameraInfo[] allHikVisionCamerasInfo = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameras();
				// The licence check runs once per call, and every camera in the array gets the
				// same flag from it, so cameras are never enabled or disabled one by one.
				bool primaryIsLicenseExist = Intellilock.Is_License_File_Exist();
				foreach (HikVisionCameraInfo camera in allHikVisionCamerasInfo)
				{
					camera.bEnabled = primaryIsLicenseExist;
					// wStatus mirrors bEnabled: 0 when the licence file exists, 1 when it does
					// not. Any value stored in the database is overwritten here on every read.
					camera.wStatus = (byte)(primaryIsLicenseExist ? 0 : 1);
				}
				return allHikVisionCamerasInfo;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31170), CryptoHelper.LookupString(16914), 5226);
				// A failure in the licence check or the flag loop is caught here too, so it is
				// logged and retried just like a database failure.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionCameras();
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the count of hik vision cameras.
		/// </summary>
		/// <returns>The count of all the hik vision cameras.</returns>
		public int GetHikVisionCamerasCount()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31212));
			try
			{
				return BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCamerasCount();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31212), CryptoHelper.LookupString(16914), 5240);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionCamerasCount();
				}
				return 0;
			}
		}

		/// <summary>
		/// Gets the hik vision camera by identifier.
		/// </summary>
		/// <param name="id">The identifier of hik vision camera.</param>
		/// <returns>The hik vision camera that have the same identifier if exists.</returns>
		public HikVisionCameraInfo GetHikVisionCameraById(int id)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31264));
			try
			{
				// If the lookup returns null, setting bEnabled throws; the catch then logs it and
				// retries once, and the caller gets null either way.
				HikVisionCameraInfo info = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameraById(id);
				bool primaryIsLicenseExist = Intellilock.Is_License_File_Exist();
				// The licence flags are applied on read only, so a camera saved through
				// UpdateHikVisionCamera carries whatever flags the caller sent back.
				info.bEnabled = primaryIsLicenseExist;
				info.wStatus = (byte)(primaryIsLicenseExist ? 0 : 1);
				return info;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31264), CryptoHelper.LookupString(16914), 5258);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionCameraById(id);
				}
				return null;
			}
		}

		/// <summary>
		/// Determines whether there are hik vision cameras in the database.
		/// </summary>
		/// <returns>
		///   <c>true</c> if there are hik vision cameras in the database; otherwise, <c>false</c>.
		/// </returns>
		public bool HasHikVisionCameras()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31312));
			try
			{
				return BaseDB<HikVisionCameraDB>.Instance.HasHikVisionCameras();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31312), CryptoHelper.LookupString(16914), 5272);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return HasHikVisionCameras();
				}
				// A failure reads as "no cameras", so callers may hide camera features while the
				// database is unavailable.
				return false;
			}
		}

		/// <summary>
		/// Gets the hik vision cameras by hik vision server identifier.
		/// </summary>
		/// <param name="IdHikVisionServer">The identifier hik vision server.</param>
		/// <returns>The hik vision camera that have the same hik vision server identifier.</returns>
		public HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int IdHikVisionServer)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31354));
			try
			{
				HikVisionCameraInfo[] allHikVisionCamerasInfo = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameraByIdHikVisionServer(IdHikVisionServer);
				bool primaryIsLicenseExist = Intellilock.Is_License_File_Exist();
				// If the database returns a null array, the foreach throws; that path is logged,
				// retried once, and ends in null.
				foreach (HikVisionCameraInfo camera in allHikVisionCamerasInfo)
				{
					camera.bEnabled = primaryIsLicenseExist;
					camera.wStatus = (byte)(primaryIsLicenseExist ? 0 : 1);
				}
				return allHikVisionCamerasInfo;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31354), CryptoHelper.LookupString(16914), 5293);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetHikVisionCameraByIdHikVisionServer(IdHikVisionServer);
				}
				return null;
			}
		}

		/// <summary>
		/// Deletes the hik vision camera.
		/// </summary>
		/// <param name="camopid">The identifier of the hik visiona camera.</param>
		public void DeleteHikVisionCamera(int camopid)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31432));
			try
			{
				BaseDB<HikVisionCameraDB>.Instance.DeleteHikVisionCamera(camopid);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31432), CryptoHelper.LookupString(16914), 5310);
			}
		}

		/// <summary>
		/// Updates the hik vision camera.
		/// </summary>
		/// <param name="info">The hik vision camera information.</param>
		public void UpdateHikVisionCamera(HikVisionCameraInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31478));
			try
			{
				BaseDB<HikVisionCameraDB>.Instance.UpdateHikVisionCamera(info);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31478), CryptoHelper.LookupString(16914), 5326);
			}
		}

		/// <summary>
		/// Inserts the hik vision camera.
		/// </summary>
		/// <param name="info">The hik vision camera information.</param>
		/// <returns>The identifier of inserted camera.</returns>
		public int InsertHikVisionCamera(HikVisionCameraInfo info)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(31524));
			try
			{
				int newID = BaseDB<HikVisionCameraDB>.Instance.InsertHikVisionCamera(info);
				return newID;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(31524), CryptoHelper.LookupString(16914), 5344);
				// As with zones, 0 is the failure value, so a failed insert and an id of 0 cannot
				// be told apart.
				return 0;
			}
		}
		#endregion
	}
}
