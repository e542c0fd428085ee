using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The HikVision recorders.
	/// </summary>
	public class HikVisionServerDB : BaseDB<HikVisionServerDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HikVisionServers") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HikVisionServers");
		}

		public HikVisionServerInfo[] GetHikVisionServers()
		{
			return Select<HikVisionServerInfo>("HikVisionServers");
		}

		public int GetHikVisionServersCount()
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM HikVisionServers"));
		}

		public HikVisionServerInfo GetHikVisionServerById(int id)
		{
			return SelectById<HikVisionServerInfo>("HikVisionServers", id);
		}

		/// <summary>
		/// Stores a new recorder; returns it with its id.
		/// </summary>
		public HikVisionServerInfo InsertHikVisionServer(HikVisionServerInfo info)
		{
			info.ID = 0;
			Save("HikVisionServers", info);
			return info;
		}

		public void UpdateHikVisionServer(HikVisionServerInfo info)
		{
			if (GetHikVisionServerById(info.ID) == null)
				throw new ArgumentException("No HikVision server " + info.ID);
			Save("HikVisionServers", info);
		}

		/// <summary>
		/// Deletes a recorder with its cameras.
		/// </summary>
		public void DeleteHikVisionServer(int id)
		{
			foreach (HikVisionCameraInfo camera in HikVisionCameraDB.Instance.GetHikVisionCameraByIdHikVisionServer(id))
				HikVisionCameraDB.Instance.DeleteHikVisionCamera(camera.ID);
			Delete("HikVisionServers", "ID = @p0", id);
		}

		/// <summary>
		/// Whether no other recorder has the address and port of this one (the address compared
		/// without regard to case).
		/// </summary>
		public bool IsHikvisionAddressUnique(HikVisionServerInfo info)
		{
			return !GetHikVisionServers().Any(s => s.ID != info.ID && s.iPort == info.iPort
				&& string.Equals((s.tIPAddress ?? string.Empty).Trim(), (info.tIPAddress ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
		}
	}
}
