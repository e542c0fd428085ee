using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel shows the time; the value is sent as one byte.
	/// </summary>
	[Serializable]
	public enum eHlxTimeFormat : byte
	{
		Hours24,
		Hours12
	}
}
