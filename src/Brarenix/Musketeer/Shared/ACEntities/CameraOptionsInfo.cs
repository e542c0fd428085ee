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
	}
}
