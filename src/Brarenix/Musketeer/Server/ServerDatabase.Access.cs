using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The facade members of access rules, cards and video that the other pieces call and no piece
	/// holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// Backing fields of the events Clear, ImportOld, ImportEarlier, Restart and Shrink
		/// (ServerDatabase.BackupEventsAndCameraOptions.cs), under the names that piece reads them by.
		/// </summary>
		private EventHandler<EntityEventArgs> m_clearEvent;
		private EventHandler<BackupEventArgs> m_importOldEvent;
		private EventHandler<BackupEventArgs> m_importEarlierEvent;
		private EventHandler m_restartEvent;
		private EventHandler m_shrinkEvent;

		/// <summary>
		/// The ViTrax video servers.
		/// </summary>
		public ViTraxServerInfo[] GetTraxServers()
		{
			EnsureReadyAndTrack();
			try
			{
				return ViTraxServerDB.Instance.GetTraxServers();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
				return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetTraxServers();
			}
		}

		/// <summary>
		/// A ViTrax video server, or null.
		/// </summary>
		public ViTraxServerInfo GetTraxServerByID(int id)
		{
			EnsureReadyAndTrack();
			try
			{
				return ViTraxServerDB.Instance.GetTraxServerById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
				return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetTraxServerByID(id);
			}
		}

		/// <summary>
		/// Stores a new ViTrax video server and tells the engine (VitraxServerInserted); returns it
		/// with its id, or null when the insert failed.
		/// </summary>
		public ViTraxServerInfo InsertTraxServer(ViTraxServerInfo info)
		{
			EnsureReadyAndTrack();
			try
			{
				ViTraxServerDB.Instance.InsertTraxServer(info);
				Raise(vitraxServerInsertedHandler, new EntityEventArgs(info, info.ID));
				return info;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
				return null;
			}
		}

		public void UpdateTraxServer(ViTraxServerInfo info)
		{
			EnsureReadyAndTrack();
			try
			{
				ViTraxServerDB.Instance.UpdateTraxServer(info);
				Raise(vitraxServerUpdatedHandler, new EntityEventArgs(info, info.ID));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
			}
		}

		public void DeleteTraxServer(int id)
		{
			EnsureReadyAndTrack();
			try
			{
				ViTraxServerInfo info = ViTraxServerDB.Instance.GetTraxServerById(id);
				ViTraxServerDB.Instance.DeleteTraxServer(id);
				Raise(vitraxServerDeletedHandler, new EntityEventArgs(info, id));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
			}
		}

		/// <summary>
		/// The options of a ViTrax camera, for every PC.
		/// </summary>
		public CameraOptionsInfo[] GetCameraOptionsByCamera(int camid)
		{
			return GetCameraOptionsByCamera(camid, eCameraType.Vitrax);
		}

		/// <summary>
		/// A client's command to a HikVision camera (motion detection on or off, recording): the
		/// engine runs it (HikVisionCommand).
		/// </summary>
		public void SendHikVisionCommand(HikVisionCameraInfo info, eHikVisionCommand cmd, TimeSpan dur)
		{
			Raise(m_hikVisionCommandPollerEvent, new HikVisionCommandEventArgs(info, cmd, dur));
		}

		/// <summary>
		/// A client's command to a Dahua camera: the engine runs it (DahuaCamera.DahuaCommand).
		/// </summary>
		public void SendDahuaCommand(DahuaCameraInfo info, eDahuaCommand cmd, TimeSpan dur)
		{
			DaCameraDB.Instance.SendDahuaCommand(new DahuaCommandEventArgs(info, cmd, dur));
		}
	}
}
