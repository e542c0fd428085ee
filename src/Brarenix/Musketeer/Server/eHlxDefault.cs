using System;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The level of an HLX restore to defaults; its low byte is sent.
	/// </summary>
	[Serializable]
	public enum eHlxDefault
	{

	}
}
