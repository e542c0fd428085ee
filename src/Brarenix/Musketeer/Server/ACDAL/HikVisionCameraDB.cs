/*
 * Keeps the HikVision cameras in HikVisionCameras, with each camera's recorder id in its own
 * column so that a recorder's cameras can be listed. Insert, update and delete each store the
 * change and then raise an entity-changed event of type HikVisionCamera through Changed.
 * HikVisionServerDB deletes a recorder's cameras one by one through DeleteHikVisionCamera, so each
 * of those cameras raises its own Delete event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The HikVision cameras, each a channel of a recorder (HikVisionServerDB).
	/// </summary>
	public class HikVisionCameraDB : BaseDB<HikVisionCameraDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HikVisionCameras", "IdHikVisionServer INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HikVisionCameras");
		}

		public HikVisionCameraInfo[] GetHikVisionCameras()
		{
			return Select<HikVisionCameraInfo>("HikVisionCameras");
		}

		public int GetHikVisionCamerasCount()
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM HikVisionCameras"));
		}

		public bool HasHikVisionCameras()
		{
			// True once at least one camera is stored; an empty table gives a count of 0 and so
			// false.
			return GetHikVisionCamerasCount() > 0;
		}

		public HikVisionCameraInfo GetHikVisionCameraById(int id)
		{
			return SelectById<HikVisionCameraInfo>("HikVisionCameras", id);
		}

		public HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int IdHikVisionServer)
		{
			return Select<HikVisionCameraInfo>("HikVisionCameras", "IdHikVisionServer = @p0", IdHikVisionServer);
		}

		/// <summary>
		/// The file a camera's video is recorded to; null when there is no such camera.
		/// </summary>
		public string GetHikVisionCameraVideoFileName(int id)
		{
			HikVisionCameraInfo info = GetHikVisionCameraById(id);
			return info == null ? null : info.tVideoFileName;
		}

		/// <summary>
		/// Stores a new camera and returns its id.
		/// </summary>
		public int InsertHikVisionCamera(HikVisionCameraInfo info)
		{
			info.ID = 0;
			// The id returned below is the one Save leaves in info, so the Insert event carries
			// the camera with its stored id.
			Save("HikVisionCameras", info, "IdHikVisionServer", info.IdHikVisionServer);
			Changed(info, EntityAction.Insert);
			return info.ID;
		}

		public void UpdateHikVisionCamera(HikVisionCameraInfo info)
		{
			if (GetHikVisionCameraById(info.ID) == null)
				throw new ArgumentException("No HikVision camera " + info.ID);
			Save("HikVisionCameras", info, "IdHikVisionServer", info.IdHikVisionServer);
			Changed(info, EntityAction.Update);
		}

		public void DeleteHikVisionCamera(int id)
		{
			// The camera is read before its row is deleted so the Delete event can carry it. An
			// unknown id deletes nothing and raises no event.
			HikVisionCameraInfo info = GetHikVisionCameraById(id);
			Delete("HikVisionCameras", "ID = @p0", id);
			if (info != null)
				Changed(info, EntityAction.Delete);
		}

		private void Changed(HikVisionCameraInfo info, EntityAction action)
		{
			// Each event carries a single camera, wrapped in an array.
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HikVisionCamera, action));
		}
	}
}
