using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A request to an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxRequestEventArgs : EventArgs
	{
	}
}
