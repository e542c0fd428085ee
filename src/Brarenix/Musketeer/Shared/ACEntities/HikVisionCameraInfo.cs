using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A HikVision camera.
	/// </summary>
	[Serializable]
	public class HikVisionCameraInfo : BaseEntityInfo
	{
	}
}
