using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX panel's settings are to be updated.
	/// </summary>
	[Serializable]
	public class HlxUpdateEventArgs : EventArgs
	{
	}
}
