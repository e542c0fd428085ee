using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of a network, kept in BaseNetworkInfo.wStatus.
	/// </summary>
	[Serializable]
	public enum eNetworkStatus : byte
	{
		Normal,
		Disabled
	}
}
