using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// How each client PC shows each camera.
	/// </summary>
	public class CameraOptionsDB : BaseDB<CameraOptionsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CameraOptions", "IdCamera INTEGER NOT NULL", "eCameraType INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("CameraOptions");
		}

		public CameraOptionsInfo[] GetCameraOptions()
		{
			return Select<CameraOptionsInfo>("CameraOptions");
		}

		public CameraOptionsInfo GetCameraOptionsById(int id)
		{
			return SelectById<CameraOptionsInfo>("CameraOptions", id);
		}

		/// <summary>
		/// The options of a camera, for every PC.
		/// </summary>
		public CameraOptionsInfo[] GetCameraOptionsByCamera(int camid, eCameraType eCameraType)
		{
			return Select<CameraOptionsInfo>("CameraOptions", "IdCamera = @p0 AND eCameraType = @p1", camid, (int)eCameraType);
		}

		/// <summary>
		/// The options of a camera for one PC (the name compared without case), or null.
		/// </summary>
		public CameraOptionsInfo GetCameraOptionsByCameraAndPC(int camid, string pcname, eCameraType eCameraType)
		{
			return GetCameraOptionsByCamera(camid, eCameraType).FirstOrDefault(o => string.Equals(o.tPcName, pcname, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Stores new options and returns their id.
		/// </summary>
		public int InsertCameraOptions(CameraOptionsInfo info)
		{
			info.ID = 0;
			return Store(info);
		}

		public void UpdateCameraOptions(CameraOptionsInfo info)
		{
			if (GetCameraOptionsById(info.ID) == null)
				throw new ArgumentException("No camera options " + info.ID);
			Store(info);
		}

		private int Store(CameraOptionsInfo info)
		{
			return Save("CameraOptions", info, "IdCamera", info.IdCamera, "eCameraType", (int)info.eCameraType);
		}

		public void DeleteCameraOptions(int camopid)
		{
			Delete("CameraOptions", "ID = @p0", camopid);
		}

		public void DeleteCameraOptionsByCamera(int camid, eCameraType eCameraType)
		{
			Delete("CameraOptions", "IdCamera = @p0 AND eCameraType = @p1", camid, (int)eCameraType);
		}
	}
}
