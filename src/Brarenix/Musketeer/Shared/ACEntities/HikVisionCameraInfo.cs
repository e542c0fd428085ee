using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A HikVision camera.
	/// </summary>
	[Serializable]
	public class HikVisionCameraInfo : BaseEntityInfo
	{
		/// <summary>
		/// The recorder (HikVisionServerInfo) the camera is a channel of.
		/// </summary>
		public int IdHikVisionServer;

		/// <summary>
		/// The file the camera's video is recorded to.
		/// </summary>
		public string tVideoFileName = string.Empty;

		public bool bEnabled;

		public byte wStatus;

		public bool bMotionDetector;

		/// <summary>
		/// Whether a snapshot is taken when the camera sees motion.
		/// </summary>
		public bool bMotionSnapshot;
	}
}
