using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A camera of a ViTrax video server.
	/// </summary>
	[Serializable]
	public class CameraViTraxInfo : BaseEntityInfo
	{
	}
}
