using System;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The level of an HLX restore to defaults; its low byte is sent. The panel knows its levels
	/// by number only, so they are named by it.
	/// </summary>
	[Serializable]
	public enum eHlxDefault
	{
		Level0,
		Level1
	}
}
