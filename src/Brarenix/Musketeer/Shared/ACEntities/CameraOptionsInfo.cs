using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How a client PC shows a camera.
	/// </summary>
	[Serializable]
	public class CameraOptionsInfo : BaseEntityInfo
	{
		/// <summary>
		/// The camera, in the table its eCameraType names.
		/// </summary>
		public int IdCamera;

		public eCameraType eCameraType;

		/// <summary>
		/// The client PC the options are for.
		/// </summary>
		public string tPcName = string.Empty;

		/// <summary>
		/// Whether the client pops the camera up on motion, and whether it shows live video there (else a
		/// snapshot).
		/// </summary>
		public bool bPopupMotion;
		public bool bLiveVideo;
	}
}
