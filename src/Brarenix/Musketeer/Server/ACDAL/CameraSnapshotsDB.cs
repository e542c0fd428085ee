using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The pictures the cameras took for events.
	/// </summary>
	public class CameraSnapshotsDB : BaseDB<CameraSnapshotsDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("CameraSnapshots", "IdCamera INTEGER NOT NULL", "eCameraType INTEGER NOT NULL", "IdEvent INTEGER NOT NULL", "tPcName TEXT", "dtDate INTEGER NOT NULL"),
					"CREATE INDEX IF NOT EXISTS CameraSnapshotsByEvent ON CameraSnapshots (IdEvent)"
				};
			}
		}

		public CameraSnapshotsInfo[] GetCameraSnapshots()
		{
			return Select<CameraSnapshotsInfo>("CameraSnapshots");
		}

		public CameraSnapshotsInfo GetCameraSnapshotsById(int id)
		{
			return SelectById<CameraSnapshotsInfo>("CameraSnapshots", id);
		}

		public CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int camid, eCameraType eCameraType)
		{
			return Select<CameraSnapshotsInfo>("CameraSnapshots", "IdCamera = @p0 AND eCameraType = @p1", camid, (int)eCameraType);
		}

		/// <summary>
		/// The pictures of a camera taken from dfrom to dto, both included.
		/// </summary>
		public CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int camid, DateTime dfrom, DateTime dto, eCameraType eCameraType)
		{
			return Select<CameraSnapshotsInfo>("CameraSnapshots", "IdCamera = @p0 AND eCameraType = @p1 AND dtDate >= @p2 AND dtDate <= @p3",
				camid, (int)eCameraType, dfrom.Ticks, dto.Ticks);
		}

		/// <summary>
		/// The pictures of an access event, first taken first.
		/// </summary>
		public CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int evntid)
		{
			return Select<CameraSnapshotsInfo>("CameraSnapshots", "IdEvent = @p0 AND @p0 <> 0", evntid).OrderBy(s => s.dtDate).ToArray();
		}

		/// <summary>
		/// The first picture of an access event, or null.
		/// </summary>
		public CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int evntid)
		{
			return GetCameraSnapshotsByEventId(evntid).FirstOrDefault();
		}

		/// <summary>
		/// The first picture of an access event, or null.
		/// </summary>
		public CameraSnapshotsInfo GetCameraSnapshotByAccessEventId(int IdEvent)
		{
			return GetFirstCameraSnapshotByEventId(IdEvent);
		}

		/// <summary>
		/// The first picture of an access event that a PC took (the name compared without case), or null.
		/// </summary>
		public CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int evntid, string pcname)
		{
			return GetCameraSnapshotsByEventId(evntid).FirstOrDefault(s => string.Equals(s.tPcName, pcname, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Stores a new picture; its id is written into info.
		/// </summary>
		public void InsertCameraSnapshots(CameraSnapshotsInfo info)
		{
			info.ID = 0;
			Save("CameraSnapshots", info, "IdCamera", info.IdCamera, "eCameraType", (int)info.eCameraType, "IdEvent", info.IdEvent,
				"tPcName", info.tPcName, "dtDate", info.dtDate.Ticks);
		}

		public void DeleteCameraSnapshots(int camopid)
		{
			Delete("CameraSnapshots", "ID = @p0", camopid);
		}
	}
}
