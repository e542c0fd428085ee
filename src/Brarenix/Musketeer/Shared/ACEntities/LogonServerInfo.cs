using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One run of the server: when it logged on and when it was last seen alive.
	/// </summary>
	[Serializable]
	public class LogonServerInfo : BaseEntityInfo
	{
		public DateTime LogonTime;

		public DateTime LastInLiveTime;
	}
}
