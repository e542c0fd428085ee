using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A firmware upgrade of an HLX panel was asked for.
	/// </summary>
	[Serializable]
	public class HlxFirmwareUpgradeEventArgs : EventArgs
	{
	}
}
