using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A full upload of a panel's events was started.
	/// </summary>
	[Serializable]
	public class FullUploadEventArgs : EventArgs
	{
	}
}
