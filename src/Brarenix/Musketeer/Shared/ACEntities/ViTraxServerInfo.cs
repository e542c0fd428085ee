using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A ViTrax video server, whose cameras are CameraViTraxInfo.
	/// </summary>
	[Serializable]
	public class ViTraxServerInfo : BaseEntityInfo
	{
	}
}
