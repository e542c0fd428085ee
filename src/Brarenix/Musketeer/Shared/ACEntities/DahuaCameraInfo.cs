using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A camera of a Dahua video recorder.
	/// </summary>
	[Serializable]
	public class DahuaCameraInfo : BaseEntityInfo
	{

		public bool IsMotionDetection;

		/// <summary>
		/// The camera's channel on its recorder.
		/// </summary>
		public int Channel;

		/// <summary>
		/// Whether a snapshot is taken when the camera sees motion.
		/// </summary>
		public bool SaveSnapshot;
	}
}
