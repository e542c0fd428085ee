using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A camera's recording status changed.
	/// </summary>
	[Serializable]
	public class RecordStatusEventArgs : EventArgs
	{
	}
}
