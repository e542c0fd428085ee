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
	}
}
