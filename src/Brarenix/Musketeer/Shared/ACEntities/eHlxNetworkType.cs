using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel is connected.
	/// </summary>
	[Serializable]
	public enum eHlxNetworkType : byte
	{
		Serial,
		IP,
		GPRS
	}
}
