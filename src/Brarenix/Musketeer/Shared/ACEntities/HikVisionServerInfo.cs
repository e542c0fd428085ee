using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A HikVision video recorder (NVR/DVR) the server links cameras of.
	/// </summary>
	[Serializable]
	public class HikVisionServerInfo : BaseEntityInfo
	{
		/// <summary>
		/// The recorder's address (name or IP address).
		/// </summary>
		public string tIPAddress = string.Empty;

		public int iPort;
	}
}
