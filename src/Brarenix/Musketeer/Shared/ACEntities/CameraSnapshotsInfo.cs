using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A picture a camera took for an event.
	/// </summary>
	[Serializable]
	public class CameraSnapshotsInfo : BaseEntityInfo
	{
		/// <summary>
		/// The camera, in the table its eCameraType names.
		/// </summary>
		public int IdCamera;

		public eCameraType eCameraType;

		/// <summary>
		/// The access-control event the picture is of, 0 for none.
		/// </summary>
		public int IdEvent;

		/// <summary>
		/// The alarm-panel (HLX) event the picture is of, 0 for none.
		/// </summary>
		public int IdHlxEvent;

		/// <summary>
		/// The PC that took the picture.
		/// </summary>
		public string tPcName = string.Empty;

		/// <summary>
		/// When the picture was taken.
		/// </summary>
		public DateTime dtDate;

		/// <summary>
		/// Where the picture is stored.
		/// </summary>
		public string tSnapLocation = string.Empty;

		/// <summary>
		/// The picture itself, when the read that made this loaded it.
		/// </summary>
		public byte[] Snapshot;
	}
}
